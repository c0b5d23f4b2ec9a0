/*
 * Manages function categories stored in a MySQL Entity Framework model: listing, reading,
 * creating, renaming and deleting them, and checking whether a name is taken or a category can be
 * removed. Each async method opens its own context from the injected factory and disposes it
 * before returning. The list method loads every category with its linked functions into memory and
 * then applies dynamic ordering, filtering and paging there. Create and update first call
 * CategoryNameExistsAsync, which opens a separate context, then save and reread the result through
 * GetFunctionCategoryAsync in yet another context. Deletion is refused while any link row ties the
 * category to a function.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Helpers;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public class ManageFunctionCategoryRepositoryMySQL : ManageFunctionCategoryRepositoryBase
    {
        /// <summary>
        /// Factory for contexts; every async method calls Create inside a using block, so no
        /// context is shared between calls.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;

        public ManageFunctionCategoryRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
        }

        public override async Task<GetFunctionCategoriesViewModel> GetFunctionCategoriesAsync(QueryModel model, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // Include loads each category's link rows and their functions in the same query,
                // so the projection below reads everything it needs from this single load.
                var queryAll = context.tqqsqlfunctioncategorys
                    .Include(c => c.tqqsqlfunctioncattags.Select(t => t.tqqsqlfunction)).AsQueryable();
                var allCategories = await queryAll.ToListAsync();

                // ToList().AsQueryable() turns the projected list into an in-memory queryable, so
                // the dynamic OrderBy and Where strings below are evaluated against view model
                // property names in memory, not sent to MySQL.
                var query = allCategories.Select(c => 
                {
                    var m = new GetFunctionCategoryListViewModel();
                    m.FunctionCategoryId = c.FunctionCategoryId;
                    m.FunctionCategory = c.FunctionCategory;
                    // Only active functions are counted here, while CanDelete looks at every link
                    // row; a category linked only to inactive functions shows FunctionCount 0 yet
                    // CanDelete false.
                    m.FunctionCount = c.tqqsqlfunctioncattags.Count(t => t.tqqsqlfunction.IsActive);
                    m.CreatedDate = c.CreatedDate;
                    m.CreatedBy = c.CreatedBy;
                    m.ModifiedDate = c.ModifiedDate;
                    m.ModifiedBy = c.ModifiedBy;
                    m.CanDelete = !c.tqqsqlfunctioncattags.Any(); // Can only delete if no functions are using this category
                    // Lists only active functions, sorted by name, with a null description turned
                    // into an empty string.
                    m.UsedByFunctions = c.tqqsqlfunctioncattags
                        .Where(t => t.tqqsqlfunction.IsActive)
                        .Select(t => 
                        {
                            var n = new FunctionCategoryUsedFunctionViewModel();
                            n.Id = t.tqqsqlfunction.FunctionId;
                            n.Name = t.tqqsqlfunction.FunctionName;
                            n.Description = t.tqqsqlfunction.Description ?? "";
                            return n;
                        })
                        .OrderBy(f => f.Name).ToList();
                    return m;
                }).ToList().AsQueryable();

                // BuildOrdering returns null for an unknown field or direction, which falls back
                // to ascending order by category name.
                string ordering = model.Order != null ? BuildOrdering(model.Order.FieldName, model.Order.Type) : null;

                if (ordering != null)
                {
                    query = query.OrderBy(ordering);
                }
                else
                    query = query.OrderBy(s => s.FunctionCategory);

                // Filters with an empty value are skipped; the rest become condition strings that
                // are combined with AND into one dynamic Where.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> where = new List<string>();
                    foreach (FilterModel f in model.Filters)
                    {
                        if (string.IsNullOrEmpty(f.FilterValue)) continue;

                        string cond = Utility.GetWhereConditionString(typeof(GetFunctionCategoryListViewModel), f.FieldName, f.FilterValue);

                        where.Add(cond);
                    }

                    if (where.Count > 0)
                    {
                        if (where.Count > 1)
                        {
                            string whereStr = string.Join(" AND ", where);
                            query = query.Where(whereStr);
                        }
                        else
                        {
                            string whereStr = where[0];
                            query = query.Where(whereStr);
                        }
                    }
                }

                // The total is counted after filtering but before paging, so it reports all
                // matching categories rather than the size of one page.
                var totalItems = query.Count();

                // Page is 1-based: Page 3 with Count 10 skips 20 rows and takes 10. A Page below 1
                // gives a negative skip, which LINQ treats as skipping nothing; a Count of 0
                // yields an empty page.
                query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);

                List<GetFunctionCategoryListViewModel> listData = query.ToList();

                var result = new GetFunctionCategoriesViewModel();
                result.Data = listData;
                result.ItemPerPage = model.Count;
                result.TotalItems = totalItems;
                result.CurrentPage = model.Page;

                return result;
            }
        }

        /// <summary>
        /// Builds a Dynamic LINQ ordering string only from a real public property of the list view
        /// model, matched case-insensitively, and uses the property's declared name. For example,
        /// "functioncount" with " DESC " gives "FunctionCount desc", while direction "up" gives
        /// null.
        /// </summary>
        private static string BuildOrdering(string fieldName, string orderType)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
                return null;

            PropertyInfo property = typeof(GetFunctionCategoryListViewModel).GetProperty(fieldName.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
                return null;

            // An empty or null direction is allowed; the final Trim then drops the trailing space,
            // so "FunctionCategory " becomes "FunctionCategory", which sorts ascending by default.
            string direction = (orderType ?? "").Trim().ToLowerInvariant();
            if (direction.Length > 0 && direction != "asc" && direction != "ascending" && direction != "desc" && direction != "descending")
                return null;

            return (property.Name + " " + direction).Trim();
        }

        /// <summary>
        /// Returns null when no category has the id. Unlike the list, Functions here includes
        /// inactive functions with their IsActive flag, and Description is passed through without
        /// replacing null.
        /// </summary>
        public override async Task<GetFunctionCategoryDetailViewModel> GetFunctionCategoryAsync(int categoryId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                var category = await context.tqqsqlfunctioncategorys
                    .Include(c => c.tqqsqlfunctioncattags.Select(t => t.tqqsqlfunction))
                    .FirstOrDefaultAsync(c => c.FunctionCategoryId == categoryId);

                if (category == null)
                    return null;

                var result = new GetFunctionCategoryDetailViewModel();
                result.FunctionCategoryId = category.FunctionCategoryId;
                result.FunctionCategory = category.FunctionCategory;
                result.CreatedDate = category.CreatedDate;
                result.CreatedBy = category.CreatedBy;
                result.ModifiedDate = category.ModifiedDate;
                result.ModifiedBy = category.ModifiedBy;
                result.Functions = category.tqqsqlfunctioncattags.Select(t => 
                {
                    var a = new FunctionCategoryFunctionViewModel();
                    a.FunctionId = t.tqqsqlfunction.FunctionId;
                    a.FunctionName = t.tqqsqlfunction.FunctionName;
                    a.Description = t.tqqsqlfunction.Description;
                    a.IsActive = t.tqqsqlfunction.IsActive;
                    a.DatabaseTypes = t.tqqsqlfunction.DatabaseTypes;
                    return a;
                }).OrderBy(f => f.FunctionName).ToList();

                return result;
            }
        }

        public override async Task<CreateFunctionCategoryResultViewModel> CreateFunctionCategoryAsync(CreateFunctionCategoryBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // The name check runs in its own context and compares lower-cased, trimmed input,
                // so "Math " collides with an existing "math".
                bool nameExists = await CategoryNameExistsAsync(model.FunctionCategory);

                if (nameExists)
                {
                    var m = new CreateFunctionCategoryResultViewModel();
                    m.Success = false;
                    m.Message = "A function category with this name already exists";
                    return m;
                }

                var n = new tqqsqlfunctioncategory();
                // The name is stored trimmed, which keeps stored names aligned with the trimmed
                // comparison in CategoryNameExistsAsync.
                n.FunctionCategory = model.FunctionCategory.Trim();
                n.CreatedDate = DateTime.Now;
                n.CreatedBy = userId;
                var newCategory = n;

                context.tqqsqlfunctioncategorys.Add(newCategory);
                // After SaveChangesAsync the store-generated key is populated on newCategory, so
                // its FunctionCategoryId can be used for the reread and the result.
                await context.SaveChangesAsync();

                // Get the created category detail
                var categoryDetail = await GetFunctionCategoryAsync(newCategory.FunctionCategoryId);

                var result = new CreateFunctionCategoryResultViewModel();
                result.Success = true;
                result.Message = "Function category created successfully";
                result.FunctionCategoryId = newCategory.FunctionCategoryId;
                result.CategoryDetail = categoryDetail;
                return result;
            }
        }

        public override async Task<UpdateFunctionCategoryResultViewModel> UpdateFunctionCategoryAsync(UpdateFunctionCategoryBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // No Include is needed because only scalar columns of the category row are
                // changed.
                var category = await context.tqqsqlfunctioncategorys.FirstOrDefaultAsync(c => c.FunctionCategoryId == model.FunctionCategoryId);

                if (category == null)
                {
                    var m = new UpdateFunctionCategoryResultViewModel();
                    m.Success = false;
                    m.Message = "Function category not found";
                    return m;
                }

                // The category's own id is excluded, so renaming "Math" to "MATH" passes: the only
                // matching row is the category being edited.
                bool nameExists = await CategoryNameExistsAsync(model.FunctionCategory, model.FunctionCategoryId);

                if (nameExists)
                {
                    var m = new UpdateFunctionCategoryResultViewModel();
                    m.Success = false;
                    m.Message = "A function category with this name already exists";
                    return m;
                }

                category.FunctionCategory = model.FunctionCategory.Trim();
                category.ModifiedDate = DateTime.Now;
                category.ModifiedBy = userId;

                // The category was loaded by this context and is tracked, so changing its
                // properties and saving issues the update.
                await context.SaveChangesAsync();

                // Get the updated category detail
                var categoryDetail = await GetFunctionCategoryAsync(category.FunctionCategoryId);

                var result = new UpdateFunctionCategoryResultViewModel();
                result.Success = true;
                result.Message = "Function category updated successfully";
                result.CategoryDetail = categoryDetail;
                return result;
            }
        }

        public override async Task<DeleteFunctionCategoryResultViewModel> DeleteFunctionCategoryAsync(int categoryId, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // Only link rows are loaded, since the delete decision depends solely on whether
                // any exist.
                var category = await context.tqqsqlfunctioncategorys
                    .Include(c => c.tqqsqlfunctioncattags)
                    .FirstOrDefaultAsync(c => c.FunctionCategoryId == categoryId);

                if (category == null)
                {
                    var m = new DeleteFunctionCategoryResultViewModel();
                    m.Success = false;
                    m.Message = "Function category not found";
                    return m;
                }

                // Check if category is used by any functions
                if (category.tqqsqlfunctioncattags.Any())
                {
                    var m = new DeleteFunctionCategoryResultViewModel();
                    m.Success = false;
                    m.Message = "Cannot delete category that is used by functions. Please remove or reassign functions first.";
                    return m;
                }

                context.tqqsqlfunctioncategorys.Remove(category);
                await context.SaveChangesAsync();

                var result = new DeleteFunctionCategoryResultViewModel();
                result.Success = true;
                result.Message = "Function category deleted successfully";
                // The id echoed back is the requested one, which equals the removed row's key
                // since it was looked up by that id.
                result.DeletedCategoryId = categoryId;
                return result;
            }
        }

        public override async Task<CanDeleteCategoryResultViewModel> CanDeleteCategoryAsync(int categoryId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                var category = await context.tqqsqlfunctioncategorys
                    .Include(c => c.tqqsqlfunctioncattags.Select(t => t.tqqsqlfunction))
                    .FirstOrDefaultAsync(c => c.FunctionCategoryId == categoryId);

                // A missing category reports CanDelete false with a count of 0 and leaves
                // UsedByFunctions unset.
                if (category == null)
                {
                    var n = new CanDeleteCategoryResultViewModel();
                    n.CanDelete = false;
                    n.Reason = "Category not found";
                    n.FunctionCount = 0;
                    return n;
                }

                // Collects the names of every linked function, active or not, sorted
                // alphabetically; FunctionCount below therefore counts all links, unlike the
                // list's active-only FunctionCount.
                var usedFunctions = category.tqqsqlfunctioncattags.Select(t => t.tqqsqlfunction.FunctionName).OrderBy(name => name).ToList();
                bool canDelete = !usedFunctions.Any();

                var result = new CanDeleteCategoryResultViewModel();
                result.CanDelete = canDelete;
                result.Reason = canDelete ? "Category can be deleted" : "Category is used by functions";
                result.FunctionCount = usedFunctions.Count;
                result.UsedByFunctions = usedFunctions;
                return result;
            }
        }

        public override async Task<bool> CategoryNameExistsAsync(string categoryName, int? excludeCategoryId = null)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // Both sides are lower-cased in the query, making the match case-insensitive; only
                // the input is trimmed, while names written by this repository are already stored
                // trimmed.
                var query = context.tqqsqlfunctioncategorys.Where(c => c.FunctionCategory.ToLower() == categoryName.ToLower().Trim());

                // Update passes its own id here so a category does not collide with itself; create
                // passes nothing and checks every row.
                if (excludeCategoryId.HasValue)
                    query = query.Where(c => c.FunctionCategoryId != excludeCategoryId.Value);

                return await query.AnyAsync();
            }
        }
    }
}
