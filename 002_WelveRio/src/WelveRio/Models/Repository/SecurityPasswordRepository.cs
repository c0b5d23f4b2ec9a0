/*
 * Two repositories, one for MySQL and one for SQL Server, serve the default password settings
 * through the same SecurityPasswordRepositoryBase contract. Reads and updates first ask
 * Utility.VerifyUserRole whether the user holds SecurityAdmin, at View level to read and at Use
 * level to update, and throw with a formatted message if not. They then pass the work to a
 * database-specific helper kept in a field. GetDefaultSecurityPassword does no role check and
 * returns the first row of the full list, while create and delete throw NotSupportedException.
 * Each class also has private Entity Framework routines that query the settings table directly,
 * build dynamic ordering and filter strings, and page the rows.
 */
namespace WelveRio.Models.Repository
{
    using Helpers;
    using WelveRio.RepositoryHelpers;
    using static WelveRio.Helpers.Constants;
    using IRepositoryHelpers;
    using Models.DataControllerModels;
    using Models.IRepository;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using System.Reflection;
    using System.Transactions;
    using WelveRio.Models.ModelContexts.MySQLContext;
    using System.Data.Entity;
    using AutoMapper;
    using System.Data.Entity.Validation;
    using AutoMapper.QueryableExtensions;
    using WelveRio.Models.ModelContexts.SQLServerContext;

    /// <summary>
    /// MySQL variant: the public methods reach the table through the MySQL helper, and the private
    /// region below works on MySQLEQQueryEntities contexts that it opens and disposes per call.
    /// </summary>
    public class SecurityPasswordRepositoryMySQL : SecurityPasswordRepositoryBase
    {
        /// <summary>
        /// The helper and its MySQLEQQDbContext are created once per repository instance, so they
        /// live as long as this repository object and are shared by all its calls.
        /// </summary>
        private readonly ISecurityPasswordRepositoryMySQLHelper _securityPasswordHelper = new SecurityPasswordRepositoryMySQLHelper(new MySQLEQQDbContext());

        // As in SecurityPasswordRepositoryPostgreSQL, the password settings row is neither created nor deleted.
        public override CreateSecurityPasswordViewModel CreateSecurityPassword(CreateSecurityPasswordBindingModel model, string userId)
        {
            // Callers that reach this through the base type get a NotSupportedException and no
            // database access.
            throw new NotSupportedException();
        }

        public override BooleanViewModel DeleteSecurityPassword(int Id, string userId)
        {
            // Deletion is rejected the same way, before any role check or database work.
            throw new NotSupportedException();
        }

        public override GetSecurityPasswordViewModel GetSecurityPassword(int Id, string userId)
        {
            try
            {
                var requireRole = EQQRole.SecurityAdmin;
                var requirePermissionLevel = EQQPermissionLevel.View;
                // Reading a single setting needs SecurityAdmin at View level, and the check runs
                // before the helper is touched.
                var hasRequiredRole = Utility.VerifyUserRole(userId, requireRole, requirePermissionLevel);

                // On failure the message is built from the role's enum description and the
                // permission level's name, so it names the exact role and level the caller lacks.
                if (hasRequiredRole == false)
                {
                    var msg = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(requireRole), requirePermissionLevel.ToString());
                    throw new Exception(msg);
                }

                // The helper does the lookup, and any exception it raises passes unchanged through
                // the catch below.
                return _securityPasswordHelper.GetSecurityPasswordMySQL(Id, userId);
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the caught exception with its original stack trace, so
                // this try/catch does not change what the caller sees.
                throw;
            }
        }

        /// <summary>
        /// Returns a page of settings rows, or all of them when the query model asks for that,
        /// after the same SecurityAdmin View check as the single-row read.
        /// </summary>
        public override GetSecurityPasswordsViewModel GetSecurityPasswords(QueryModel model, string userId)
        {
            try
            {
                var requireRole = EQQRole.SecurityAdmin;
                var requirePermissionLevel = EQQPermissionLevel.View;
                var hasRequiredRole = Utility.VerifyUserRole(userId, requireRole, requirePermissionLevel);

                if (hasRequiredRole == false)
                {
                    var msg = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(requireRole), requirePermissionLevel.ToString());
                    throw new Exception(msg);
                }

                // With GetAll set, Order, Filters, Page and Count are ignored, and the whole table
                // comes back as one page whose ItemPerPage and TotalItems both equal the row
                // count.
                if (model.GetAll)
                {
                    return GetAllSecurityPasswords();
                }

                // Otherwise ordering, filtering and paging are left to the helper.
                return _securityPasswordHelper.GetSecurityPasswordsMySQL(model, userId);
            }
            catch (Exception ex)
            {
                throw;
            }
            
        }

        /// <summary>
        /// Gives the first settings row without any role check, so callers without SecurityAdmin
        /// can still read the default settings this way.
        /// </summary>
        public override GetSecurityPasswordViewModel GetDefaultSecurityPassword()
        {
            try
            {
                // The full list is loaded here, and the null check guards only against the helper
                // returning no view model at all.
                var allSettings = GetAllSecurityPasswords();
                if (allSettings != null)
                {
                    // The list is fetched a second time, and FirstOrDefault returns null when the
                    // table has no rows.
                    return GetAllSecurityPasswords().Data.FirstOrDefault();
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Changing settings needs a higher level than reading: SecurityAdmin with Use permission.
        /// </summary>
        public override BooleanViewModel UpdateSecurityPassword(UpdateSecurityPasswordBindingModel model, string userId)
        {
            try
            {
                var requireRole = EQQRole.SecurityAdmin;
                var requirePermissionLevel = EQQPermissionLevel.Use;
                var hasRequiredRole = Utility.VerifyUserRole(userId, requireRole, requirePermissionLevel);

                if (hasRequiredRole == false)
                {
                    var msg = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(requireRole), requirePermissionLevel.ToString());
                    throw new Exception(msg);
                }

                // The helper returns a BooleanViewModel that the caller gets unchanged.
                return _securityPasswordHelper.UpdateSecurityPasswordMySQL(model, userId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Thin wrapper that lets GetSecurityPasswords and GetDefaultSecurityPassword share one
        /// call to the helper's full-list read.
        /// </summary>
        private GetSecurityPasswordsViewModel GetAllSecurityPasswords()
        {
            try
            {
                return _securityPasswordHelper.GetAllSecurityPasswordsMySQL();
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        #region MySQL
        /// <summary>
        /// Loads every row of tqqdefaultpasswordsettings and wraps it as a single page, so
        /// CurrentPage is 1 and ItemPerPage equals TotalItems.
        /// </summary>
        private GetSecurityPasswordsViewModel GetAllSecurityPasswordsMySQL()
        {
            using (var MySQLEQQEntities = new MySQLEQQueryEntities())
            {
                // AsEnumerable moves the mapping into memory after the rows load, because
                // Mapper.Map cannot be translated into SQL by the query provider.
                var securityPasswords = MySQLEQQEntities.tqqdefaultpasswordsettings.AsEnumerable().Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f)).ToList();

                return new GetSecurityPasswordsViewModel
                {
                    Data = securityPasswords,
                    ItemPerPage = securityPasswords.Count,
                    TotalItems = securityPasswords.Count,
                    CurrentPage = 1
                };
            }
        }

        /// <summary>
        /// Overwrites a settings row with values mapped from the binding model, after
        /// ValidatePassword accepts the model's default password.
        /// </summary>
        private BooleanViewModel UpdateSecurityPasswordMySQL(UpdateSecurityPasswordBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities MySQLEQQEntities = new MySQLEQQueryEntities())
            {
                // The entity is built straight from the model, so every mapped column, the key
                // included, comes from the caller's input rather than from the stored row.
                var updatedObj = Mapper.Map<tqqdefaultpasswordsetting>(model);

                var currentObj = MySQLEQQEntities.tqqdefaultpasswordsettings.Where(s => s.Id == updatedObj.Id);
                if (currentObj == null)
                {
                    throw new Exception("tQQDefaultPasswordSettings is not found.");
                }

                // ValidatePassword is given the proposed default password and the whole model, and
                // a false result throws before anything is attached or saved.
                var isValidatePassword = ValidatePassword(model.PasswordDefault, model);
                if (!isValidatePassword)
                {
                    throw new Exception("Can't update Default Password Setting.");
                }
                // The requested number of effective days is kept only when ApplyPasswordExpiration
                // is set, and otherwise -1 is stored in its place.
                if (model.ApplyPasswordExpiration)
                {
                    updatedObj.PasswordEffectiveDays = model.PasswordEffectiveDays;
                }
                else
                {
                    updatedObj.PasswordEffectiveDays = -1;
                }

                // Attach starts tracking the new entity as unchanged, keyed by its Id, without
                // loading the stored row.
                MySQLEQQEntities.tqqdefaultpasswordsettings.Attach(updatedObj);

                // Setting the state to Modified marks every property as changed, so SaveChanges
                // writes all columns of the row from the mapped object.
                MySQLEQQEntities.Entry(updatedObj).State = EntityState.Modified;

                // SaveChanges returns the number of affected rows, so the result is true when at
                // least one row was written.
                var result = MySQLEQQEntities.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Builds one page of rows from the query model: ordering first, then filters, then a count
        /// of matches, then Skip and Take.
        /// </summary>
        private GetSecurityPasswordsViewModel GetSecurityPasswordsMySQL(QueryModel model, string userId)
        {
            using (MySQLEQQueryEntities MySQLEQQEntities = new MySQLEQQueryEntities())
            {
                // AsQueryable keeps the query on the database side, so ordering, filtering,
                // counting and paging all run as SQL.
                var source = MySQLEQQEntities.tqqdefaultpasswordsettings.AsQueryable();
                if (model.Order != null)
                {
                    // The ordering string comes from BuildOrdering, and System.Linq.Dynamic.Core
                    // parses it, for example "Id descending".
                    source = source.OrderBy(BuildOrdering(typeof(tqqdefaultpasswordsetting), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    // With no order given the rows are sorted by Id, because Entity Framework
                    // needs a sorted query before Skip can be applied.
                    source = source.OrderBy(s => s.Id);
                }

                // add Filter
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> filters = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        // Filters with a null or empty value are dropped, and each remaining one
                        // becomes a condition string from Utility.GetWhereConditionString.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            var filterString = Utility.GetWhereConditionString(typeof(tqqdefaultpasswordsetting), filter.FieldName, filter.FilterValue);
                            filters.Add(filterString);
                        }
                    }
                    // When no usable filters remain, no Where is added. Two or more conditions are
                    // joined with " AND ", so conditions A and B become "A AND B", and every
                    // condition has to hold.
                    if(filters.Count > 0){
                        if(filters.Count > 1){
                            string filtersString = string.Join(" AND ", filters);
                            source = source.Where(filtersString);
                        } else {
                            source = source.Where(filters[0]);
                        }
                    }
                }

                // The count is taken after filtering but before paging, so TotalItems is the
                // number of all matching rows and not just the size of this page.
                int total = source.Count();
                // The page is one-based. For Page 3 and Count 10, Skip(20) drops the first twenty
                // matches and Take(10) returns rows 21 to 30.
                source = source.Skip((model.Page - 1) * model.Count).Take(model.Count); // need count: ItemPerPage, Page: CurrentPage
                // Only the rows of this page are loaded, and then they are mapped in memory.
                var securityPasswords = source.AsEnumerable().Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f)).ToList();

                return new GetSecurityPasswordsViewModel
                {
                    Data = securityPasswords,
                    ItemPerPage = model.Count,
                    TotalItems = total,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Turns a requested field and direction into a Dynamic LINQ ordering string, and throws
        /// when the field is not a public instance property of the entity type or the direction is
        /// not recognised.
        /// </summary>
        private static string BuildOrdering(Type entityType, string fieldName, string direction)
        {
            // The lookup ignores case and surrounding spaces, and a null name becomes empty and
            // matches no property. For example, " id " finds the property Id.
            var property = entityType.GetProperty((fieldName ?? string.Empty).Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new Exception("Invalid order field.");
            }
            // Direction matching also ignores case and spaces. "DESC" and "Descending" give a
            // descending sort, while null, empty, "asc" and "ascending" give an ascending one.
            var dir = (direction ?? string.Empty).Trim().ToLowerInvariant();
            if (dir == "desc" || dir == "descending")
            {
                // The property's declared name is used in place of the caller's text, so the
                // parsed string holds only a real property name and a fixed keyword.
                return property.Name + " descending";
            }
            if (dir == string.Empty || dir == "asc" || dir == "ascending")
            {
                return property.Name + " ascending";
            }
            // Any other direction text, such as "up", throws instead of falling back to a default.
            throw new Exception("Invalid order type.");
        }

        /// <summary>
        /// Fetches one row by Id and maps it to the view model, and throws when no row has that Id.
        /// </summary>
        private GetSecurityPasswordViewModel GetSecurityPasswordMySQL(int Id, string userId)
        {
            using (var MySQLEQQEntities = new MySQLEQQueryEntities())
            {
                // FirstOrDefault turns a missing row into null, which the check below changes into
                // an exception.
                var currentObj = MySQLEQQEntities.tqqdefaultpasswordsettings.Where(s => s.Id == Id).FirstOrDefault();
                if (currentObj == null)
                {
                    throw new Exception("tQQDefaultPasswordSettings is not found.");
                }

                var result = Mapper.Map<GetSecurityPasswordViewModel>(currentObj);

                return result;
            }
        }
        #endregion MySQL
    }

    /// <summary>
    /// SQL Server variant: the same role checks, the same delegation and the same private routines
    /// as the MySQL class, but it works on SQLServerEQQueryEntities and the
    /// tQQDefaultPasswordSettings set.
    /// </summary>
    public class SecurityPasswordRepositoryMSSQL : SecurityPasswordRepositoryBase
    {
        /// <summary>
        /// As in the MySQL class, one helper and its SQLServerEQQDbContext live for the lifetime of
        /// this repository instance.
        /// </summary>
        private readonly ISecurityPasswordRepositoryMSSQLHelper _securityPasswordHelper = new SecurityPasswordRepositoryMSSQLHelper(new SQLServerEQQDbContext());

        // As in SecurityPasswordRepositoryPostgreSQL, the password settings row is neither created nor deleted.
        public override CreateSecurityPasswordViewModel CreateSecurityPassword(CreateSecurityPasswordBindingModel model, string userId)
        {
            throw new NotSupportedException();
        }

        public override BooleanViewModel DeleteSecurityPassword(int Id, string userId)
        {
            throw new NotSupportedException();
        }

        public override GetSecurityPasswordViewModel GetSecurityPassword(int Id, string userId)
        {
            try
            {
                var requireRole = EQQRole.SecurityAdmin;
                var requirePermissionLevel = EQQPermissionLevel.View;
                // Reading needs SecurityAdmin at View level, and the message on failure names the
                // role description and the level.
                var hasRequiredRole = Utility.VerifyUserRole(userId, requireRole, requirePermissionLevel);

                if (hasRequiredRole == false)
                {
                    var msg = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(requireRole), requirePermissionLevel.ToString());
                    throw new Exception(msg);
                }

                return _securityPasswordHelper.GetSecurityPasswordMSSQL(Id, userId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        public override GetSecurityPasswordsViewModel GetSecurityPasswords(QueryModel model, string userId)
        {
            try
            {
                var requireRole = EQQRole.SecurityAdmin;
                var requirePermissionLevel = EQQPermissionLevel.View;
                var hasRequiredRole = Utility.VerifyUserRole(userId, requireRole, requirePermissionLevel);

                if (hasRequiredRole == false)
                {
                    var msg = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(requireRole), requirePermissionLevel.ToString());
                    throw new Exception(msg);
                }

                // GetAll returns the whole table as one page and ignores ordering, filters and
                // paging.
                if (model.GetAll)
                {
                    return GetAllSecurityPasswords();
                }

                return _securityPasswordHelper.GetSecurityPasswordsMSSQL(model, userId);
            }
            catch (Exception ex)
            {
                throw;
            }
            
        }

        /// <summary>
        /// No role check here, and null is returned when the helper gives no list.
        /// </summary>
        public override GetSecurityPasswordViewModel GetDefaultSecurityPassword()
        {
            try
            {
                var allSettings = GetAllSecurityPasswords();
                if (allSettings != null)
                {
                    // The full list is fetched again, and the first row is returned, or null if
                    // the table is empty.
                    return GetAllSecurityPasswords().Data.FirstOrDefault();
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override BooleanViewModel UpdateSecurityPassword(UpdateSecurityPasswordBindingModel model, string userId)
        {
            try
            {
                var requireRole = EQQRole.SecurityAdmin;
                // Updates need Use permission, not View.
                var requirePermissionLevel = EQQPermissionLevel.Use;
                var hasRequiredRole = Utility.VerifyUserRole(userId, requireRole, requirePermissionLevel);

                if (hasRequiredRole == false)
                {
                    var msg = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(requireRole), requirePermissionLevel.ToString());
                    throw new Exception(msg);
                }

                return _securityPasswordHelper.UpdateSecurityPasswordMSSQL(model, userId);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private GetSecurityPasswordsViewModel GetAllSecurityPasswords()
        {
            try
            {
                return _securityPasswordHelper.GetAllSecurityPasswordsMSSQL();
            }
            catch (Exception)
            {
                throw;
            }
            
        }

        #region SQL Server
        /// <summary>
        /// Loads the whole table and maps each row in memory, so the result is one page holding all
        /// rows.
        /// </summary>
        private GetSecurityPasswordsViewModel GetAllSecurityPasswordsMSSQL()
        {
            using (var SQLServerEQQEntities = new SQLServerEQQueryEntities())
            {
                var securityPasswords = SQLServerEQQEntities.tQQDefaultPasswordSettings.AsEnumerable().Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f)).ToList();

                return new GetSecurityPasswordsViewModel
                {
                    Data = securityPasswords,
                    ItemPerPage = securityPasswords.Count,
                    TotalItems = securityPasswords.Count,
                    CurrentPage = 1
                };
            }
        }

        private BooleanViewModel UpdateSecurityPasswordMSSQL(UpdateSecurityPasswordBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities SQLServerEQQEntities = new SQLServerEQQueryEntities())
            {
                // The entity comes entirely from the binding model, key included.
                var updatedObj = Mapper.Map<tQQDefaultPasswordSetting>(model);

                var currentObj = SQLServerEQQEntities.tQQDefaultPasswordSettings.Where(s => s.Id == updatedObj.Id);
                if (currentObj == null)
                {
                    throw new Exception("tQQDefaultPasswordSettings is not found.");
                }

                // The model's default password must pass ValidatePassword before anything is
                // saved.
                var isValidatePassword = ValidatePassword(model.PasswordDefault, model);
                if (!isValidatePassword)
                {
                    throw new Exception("Can't update Default Password Setting.");
                }
                if (model.ApplyPasswordExpiration)
                {
                    updatedObj.PasswordEffectiveDays = model.PasswordEffectiveDays;
                }
                else
                {
                    // With expiration turned off, -1 is stored in place of the requested days.
                    updatedObj.PasswordEffectiveDays = -1;
                }

                SQLServerEQQEntities.tQQDefaultPasswordSettings.Attach(updatedObj);

                // All properties are marked modified, so the whole row is rewritten from the
                // model.
                SQLServerEQQEntities.Entry(updatedObj).State = EntityState.Modified;

                // True when SaveChanges reports at least one affected row.
                var result = SQLServerEQQEntities.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Same pipeline as the MySQL version: sort, filter, count, then Skip and Take over the SQL
        /// Server table.
        /// </summary>
        private GetSecurityPasswordsViewModel GetSecurityPasswordsMSSQL(QueryModel model, string userId)
        {
            using (SQLServerEQQueryEntities SQLServerEQQEntities = new SQLServerEQQueryEntities())
            {
                var source = SQLServerEQQEntities.tQQDefaultPasswordSettings.AsQueryable();
                if (model.Order != null)
                {
                    source = source.OrderBy(BuildOrdering(typeof(tQQDefaultPasswordSetting), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    // The default sort by Id keeps Skip valid when no order is given.
                    source = source.OrderBy(s => s.Id);
                }

                // add Filter
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> filters = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            var filterString = Utility.GetWhereConditionString(typeof(tQQDefaultPasswordSetting), filter.FieldName, filter.FilterValue);
                            filters.Add(filterString);
                        }
                    }
                    if(filters.Count > 0){
                        if(filters.Count > 1){
                            string filtersString = string.Join(" AND ", filters);
                            // Conditions joined with " AND " must all match.
                            source = source.Where(filtersString);
                        } else {
                            source = source.Where(filters[0]);
                        }
                    }
                }

                int total = source.Count();
                // With Page 1 and Count 25, Skip(0) and Take(25) return the first 25 matches, and
                // TotalItems still counts every match.
                source = source.Skip((model.Page - 1) * model.Count).Take(model.Count); // need count: ItemPerPage, Page: CurrentPage
                var securityPasswords = source.AsEnumerable().Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f)).ToList();

                return new GetSecurityPasswordsViewModel
                {
                    Data = securityPasswords,
                    ItemPerPage = model.Count,
                    TotalItems = total,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Identical to the MySQL version: a case-insensitive property lookup, with "desc" or
        /// "descending" sorting descending and empty, "asc" or "ascending" sorting ascending.
        /// </summary>
        private static string BuildOrdering(Type entityType, string fieldName, string direction)
        {
            var property = entityType.GetProperty((fieldName ?? string.Empty).Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new Exception("Invalid order field.");
            }
            var dir = (direction ?? string.Empty).Trim().ToLowerInvariant();
            if (dir == "desc" || dir == "descending")
            {
                return property.Name + " descending";
            }
            if (dir == string.Empty || dir == "asc" || dir == "ascending")
            {
                return property.Name + " ascending";
            }
            throw new Exception("Invalid order type.");
        }

        /// <summary>
        /// Single-row read by Id, which throws when the row is absent and otherwise maps the entity
        /// to the view model.
        /// </summary>
        private GetSecurityPasswordViewModel GetSecurityPasswordMSSQL(int Id, string userId)
        {
            using (var SQLServerEQQEntities = new SQLServerEQQueryEntities())
            {
                var currentObj = SQLServerEQQEntities.tQQDefaultPasswordSettings.Where(s => s.Id == Id).FirstOrDefault();
                if (currentObj == null)
                {
                    throw new Exception("tQQDefaultPasswordSettings is not found.");
                }

                var result = Mapper.Map<GetSecurityPasswordViewModel>(currentObj);

                return result;
            }
        }
        #endregion SQL Server
    }
}
