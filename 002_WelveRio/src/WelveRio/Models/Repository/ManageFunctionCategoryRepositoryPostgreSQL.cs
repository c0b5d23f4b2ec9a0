/*
 * Manages function categories stored in PostgreSQL: a paged, sorted and filtered list, a detail
 * view, create, rename, delete, and a check on whether a category can be deleted. Every method
 * opens its own context from the injected factory and disposes it when it returns. Create and
 * update first call CategoryNameExistsAsync to reject duplicate names, then save, then re-read the
 * result through GetFunctionCategoryAsync. These nested calls each use a separate context. Both
 * deletion and the CanDelete flags treat any function link as blocking, whether or not the linked
 * function is active.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Helpers;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public class ManageFunctionCategoryRepositoryPostgreSQL : ManageFunctionCategoryRepositoryBase
    {
        /// <summary>
        /// Factory whose Create() call supplies the context each method wraps in a using block, so
        /// no context is shared between methods or calls.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;

        public ManageFunctionCategoryRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
        }

        /// <summary>
        /// Reads every category with its links into memory, projects them to list rows, and then
        /// applies ordering, filters and paging in memory. The cost therefore grows with the whole
        /// table, not with the page size.
        /// </summary>
        public override async Task<GetFunctionCategoriesViewModel> GetFunctionCategoriesAsync(QueryModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities context = _postgreSQLEQQDbContext.Create())
            {
                IQueryable<GetFunctionCategoryListViewModel> query;
                List<GetFunctionCategoryListViewModel> listData;
                int totalItems;

                // The Include path loads each category's link rows together with the function each
                // link points to, so the projection below can read function fields from the loaded
                // list.
                var allCategories = await context.tQQSQLFunctionCategorys
                    .Include(c => c.tQQSQLFunctionCatTags.Select(t => t.tQQSQLFunction))
                    .ToListAsync();

                // ToList().AsQueryable() turns the rows into an in-memory query, so the Dynamic
                // LINQ strings below are parsed against the view-model property names.
                // FunctionCount counts only active functions, while CanDelete is false whenever
                // any link exists. A category linked only to inactive functions therefore shows
                // FunctionCount 0 and CanDelete false. A null description becomes an empty string.
                query = allCategories.Select(c => new GetFunctionCategoryListViewModel
                {
                    FunctionCategoryId = c.FunctionCategoryId,
                    FunctionCategory = c.FunctionCategory,
                    FunctionCount = c.tQQSQLFunctionCatTags.Count(t => t.tQQSQLFunction.IsActive),
                    CreatedDate = c.CreatedDate,
                    CreatedBy = c.CreatedBy,
                    ModifiedDate = c.ModifiedDate,
                    ModifiedBy = c.ModifiedBy,
                    CanDelete = !c.tQQSQLFunctionCatTags.Any(),
                    UsedByFunctions = c.tQQSQLFunctionCatTags
                        .Where(t => t.tQQSQLFunction.IsActive)
                        .Select(t => new FunctionCategoryUsedFunctionViewModel
                        {
                            Id = t.tQQSQLFunction.FunctionId,
                            Name = t.tQQSQLFunction.FunctionName,
                            Description = t.tQQSQLFunction.Description ?? ""
                        })
                        .OrderBy(f => f.Name)
                        .ToList()
                }).ToList().AsQueryable();

                if (model.Order != null)
                {
                    // Builds a Dynamic LINQ ordering clause, for example FieldName "FunctionCount"
                    // and Type "desc" give "FunctionCount desc". The field must name a property of
                    // GetFunctionCategoryListViewModel for the string to parse.
                    query = query.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    // Without an explicit order, rows are sorted by category name ascending, which
                    // keeps paging stable between requests.
                    query = query.OrderBy(s => s.FunctionCategory);
                }

                // Filters with a null or empty value are skipped, so a request whose filters are
                // all blank returns the same rows as one with no filters.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> where = new List<string>();
                    foreach (FilterModel item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            // Utility builds each predicate string from the view-model type, the
                            // field name and the value. The text of that string is decided there,
                            // not in this method.
                            string cond = Utility.GetWhereConditionString(typeof(GetFunctionCategoryListViewModel), item.FieldName, item.FilterValue);
                            where.Add(cond);
                        }
                    }
                    if (where.Count > 0)
                    {
                        // All conditions are joined with AND, for example two filters give "condA
                        // AND condB". A row must match every non-empty filter.
                        if (where.Count > 1)
                        {
                            string temp_where_string = string.Join(" AND ", where);
                            query = query.Where(temp_where_string);
                        }
                        else
                        {
                            query = query.Where(where[0]);
                        }
                    }
                }

                // The count is taken after filtering but before paging, so TotalItems is the
                // number of matching rows across all pages.
                totalItems = query.Count();

                // Page is 1-based: Page 3 with Count 10 skips 20 rows and takes rows 21 to 30. A
                // page at or below 1 gives a skip of zero or less, which returns the first rows.
                // Count 0 returns an empty page.
                query = query
                            .Skip((model.Page - 1) * model.Count)
                            .Take(model.Count);

                listData = query.ToList();

                return new GetFunctionCategoriesViewModel
                {
                    Data = listData,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Returns null when no category has the id. Otherwise the detail lists all linked
        /// functions, active and inactive, sorted by function name.
        /// </summary>
        public override async Task<GetFunctionCategoryDetailViewModel> GetFunctionCategoryAsync(int categoryId)
        {
            using (PostgreSQLEQQueryEntities context = _postgreSQLEQQDbContext.Create())
            {
                tQQSQLFunctionCategory category = await context.tQQSQLFunctionCategorys
                    .Include(c => c.tQQSQLFunctionCatTags.Select(t => t.tQQSQLFunction))
                    .FirstOrDefaultAsync(c => c.FunctionCategoryId == categoryId);

                if (category == null)
                    return null;

                return new GetFunctionCategoryDetailViewModel
                {
                    FunctionCategoryId = category.FunctionCategoryId,
                    FunctionCategory = category.FunctionCategory,
                    CreatedDate = category.CreatedDate,
                    CreatedBy = category.CreatedBy,
                    ModifiedDate = category.ModifiedDate,
                    ModifiedBy = category.ModifiedBy,
                    Functions = category.tQQSQLFunctionCatTags
                        .Select(t => new FunctionCategoryFunctionViewModel
                        {
                            FunctionId = t.tQQSQLFunction.FunctionId,
                            FunctionName = t.tQQSQLFunction.FunctionName,
                            Description = t.tQQSQLFunction.Description,
                            IsActive = t.tQQSQLFunction.IsActive,
                            DatabaseTypes = t.tQQSQLFunction.DatabaseTypes
                        })
                        .OrderBy(f => f.FunctionName)
                        .ToList()
                };
            }
        }

        /// <summary>
        /// The duplicate check runs on its own context. The context opened here is used only to
        /// insert and save the new row.
        /// </summary>
        public override async Task<CreateFunctionCategoryResultViewModel> CreateFunctionCategoryAsync(CreateFunctionCategoryBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities context = _postgreSQLEQQDbContext.Create())
            {
                // On a duplicate name the method returns a failure result before anything is
                // written.
                bool nameExists = await CategoryNameExistsAsync(model.FunctionCategory);
                if (nameExists)
                {
                    return new CreateFunctionCategoryResultViewModel
                    {
                        Success = false,
                        Message = "A function category with this name already exists"
                    };
                }

                // The name is trimmed before storage. CategoryNameExistsAsync also trims its
                // input, so " Sales " and "Sales" count as the same name.
                var newCategory = new tQQSQLFunctionCategory
                {
                    FunctionCategory = model.FunctionCategory.Trim(),
                    CreatedDate = DateTime.Now,
                    CreatedBy = userId
                };

                context.tQQSQLFunctionCategorys.Add(newCategory);
                // Entity Framework fills the generated FunctionCategoryId on newCategory after the
                // save, and the next line relies on that value.
                await context.SaveChangesAsync();

                // The new row is re-read through the detail method so callers receive the same
                // shape as a lookup. A new category has no links, so its Functions list is empty.
                var categoryDetail = await GetFunctionCategoryAsync(newCategory.FunctionCategoryId);

                return new CreateFunctionCategoryResultViewModel
                {
                    Success = true,
                    Message = "Function category created successfully",
                    FunctionCategoryId = newCategory.FunctionCategoryId,
                    CategoryDetail = categoryDetail
                };
            }
        }

        /// <summary>
        /// Checks in this order: the category must exist, then the new name must not clash with
        /// another category. Only after both checks pass is the tracked entity changed and saved.
        /// </summary>
        public override async Task<UpdateFunctionCategoryResultViewModel> UpdateFunctionCategoryAsync(UpdateFunctionCategoryBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities context = _postgreSQLEQQDbContext.Create())
            {
                tQQSQLFunctionCategory category = await context.tQQSQLFunctionCategorys
                    .FirstOrDefaultAsync(c => c.FunctionCategoryId == model.FunctionCategoryId);

                if (category == null)
                {
                    return new UpdateFunctionCategoryResultViewModel
                    {
                        Success = false,
                        Message = "Function category not found"
                    };
                }

                // Passing the category's own id excludes it from the check, so renaming "sales" to
                // "Sales" is allowed.
                bool nameExists = await CategoryNameExistsAsync(model.FunctionCategory, model.FunctionCategoryId);
                if (nameExists)
                {
                    return new UpdateFunctionCategoryResultViewModel
                    {
                        Success = false,
                        Message = "A function category with this name already exists"
                    };
                }

                // Only the name and the modified fields change. CreatedDate and CreatedBy keep
                // their original values.
                category.FunctionCategory = model.FunctionCategory.Trim();
                category.ModifiedDate = DateTime.Now;
                category.ModifiedBy = userId;

                await context.SaveChangesAsync();

                var categoryDetail = await GetFunctionCategoryAsync(category.FunctionCategoryId);

                return new UpdateFunctionCategoryResultViewModel
                {
                    Success = true,
                    Message = "Function category updated successfully",
                    CategoryDetail = categoryDetail
                };
            }
        }

        /// <summary>
        /// Loads the category with its link rows so the usage check below reads them from memory
        /// before any delete is attempted.
        /// </summary>
        public override async Task<DeleteFunctionCategoryResultViewModel> DeleteFunctionCategoryAsync(int categoryId, string userId)
        {
            using (PostgreSQLEQQueryEntities context = _postgreSQLEQQDbContext.Create())
            {
                tQQSQLFunctionCategory category = await context.tQQSQLFunctionCategorys
                    .Include(c => c.tQQSQLFunctionCatTags)
                    .FirstOrDefaultAsync(c => c.FunctionCategoryId == categoryId);

                if (category == null)
                {
                    return new DeleteFunctionCategoryResultViewModel
                    {
                        Success = false,
                        Message = "Function category not found"
                    };
                }

                // Any link row blocks deletion, even one that points to an inactive function. This
                // matches CanDelete in the list and in CanDeleteCategoryAsync.
                if (category.tQQSQLFunctionCatTags.Any())
                {
                    return new DeleteFunctionCategoryResultViewModel
                    {
                        Success = false,
                        Message = "Cannot delete category that is used by functions. Please remove or reassign functions first."
                    };
                }

                context.tQQSQLFunctionCategorys.Remove(category);
                await context.SaveChangesAsync();

                return new DeleteFunctionCategoryResultViewModel
                {
                    Success = true,
                    Message = "Function category deleted successfully",
                    DeletedCategoryId = categoryId
                };
            }
        }

        /// <summary>
        /// A missing category is reported as not deletable with FunctionCount 0, and
        /// UsedByFunctions is left unset. For an existing category, the count and names cover every
        /// linked function, active or not.
        /// </summary>
        public override async Task<CanDeleteCategoryResultViewModel> CanDeleteCategoryAsync(int categoryId)
        {
            using (PostgreSQLEQQueryEntities context = _postgreSQLEQQDbContext.Create())
            {
                tQQSQLFunctionCategory category = await context.tQQSQLFunctionCategorys
                    .Include(c => c.tQQSQLFunctionCatTags.Select(t => t.tQQSQLFunction))
                    .FirstOrDefaultAsync(c => c.FunctionCategoryId == categoryId);

                if (category == null)
                {
                    return new CanDeleteCategoryResultViewModel
                    {
                        CanDelete = false,
                        Reason = "Category not found",
                        FunctionCount = 0
                    };
                }

                var usedFunctions = category.tQQSQLFunctionCatTags
                    .Select(t => t.tQQSQLFunction.FunctionName)
                    .OrderBy(name => name)
                    .ToList();

                bool canDelete = !usedFunctions.Any();

                return new CanDeleteCategoryResultViewModel
                {
                    CanDelete = canDelete,
                    Reason = canDelete ? "Category can be deleted" : "Category is used by functions",
                    FunctionCount = usedFunctions.Count,
                    UsedByFunctions = usedFunctions
                };
            }
        }

        /// <summary>
        /// The comparison is case-insensitive. The stored name is lower-cased, and the input is
        /// lower-cased and trimmed, so stored "sales" matches input "  SALES ". The stored side is
        /// not trimmed; names saved by this class are already trimmed.
        /// </summary>
        public override async Task<bool> CategoryNameExistsAsync(string categoryName, int? excludeCategoryId = null)
        {
            using (PostgreSQLEQQueryEntities context = _postgreSQLEQQDbContext.Create())
            {
                var query = context.tQQSQLFunctionCategorys
                    .Where(c => c.FunctionCategory.ToLower() == categoryName.ToLower().Trim());

                // Update uses this to ignore the category being renamed. Create passes no id, so
                // every row is checked.
                if (excludeCategoryId.HasValue)
                    query = query.Where(c => c.FunctionCategoryId != excludeCategoryId.Value);

                return await query.AnyAsync();
            }
        }
    }
}
