/*
 * Manages query types stored in PostgreSQL through an Entity Framework 6 context. Each public
 * override first checks the caller's SettingsAdmin role through the utility wrapper, then hands
 * off to a private method that opens a new context from the factory and disposes it when done. A
 * query type is linked to databases through tQQTypeQueryByDatabase join rows, which the assign and
 * unassign methods add and remove. The private mapper turns an entity plus its join rows into a
 * view model that lists the linked databases. Names in Constants.DefaultQueryType are marked
 * IsDefault on read, and update and delete refuse them.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Web;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Implements the base repository's operations for the PostgreSQL store. It keeps no per-call
    /// state beyond the two injected services.
    /// </summary>
    public class SettingQueryTypeRepositoryPostgreSQL : SettingQueryTypeRepositoryBase
    {
        /// <summary>
        /// Factory for short-lived contexts. Every operation calls Create() inside a using block,
        /// so no tracked entities survive between calls.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        /// <summary>
        /// Used here only for VerifyUserRole before reads and writes.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;

        public SettingQueryTypeRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext,
                                    IUtilityWrapper utilityWrapper)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }

        /// <summary>
        /// Needs SettingsAdmin at Use level. The catch rethrows the original exception unchanged,
        /// so callers see either the authorization error or whatever the assignment throws.
        /// </summary>
        public override BooleanViewModel AssignQueryType(AssignQueryTypeBindingModel model, string userId)
        {

            try
            {
                var permissionRole = Constants.EQQRole.SettingsAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                // The role check runs before any database work. A failure becomes a plain
                // Exception whose message names the role's enum description and the permission
                // level.
                var isAuthorized = _utilityWrapper.VerifyUserRole(userId, permissionRole, permissionLevel);
                if (!isAuthorized)
                {
                    var candRoleDescription = Utility.GetEnumDescription(permissionRole);
                    var err = string.Format("Requires role level '{0} - {1}' for this action.", candRoleDescription, permissionLevel.ToString());
                    throw new Exception(err);
                }

                return AssignQueryTypePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs SettingsAdmin at Use level, then creates the type. A duplicate name surfaces as an
        /// exception from the private method.
        /// </summary>
        public override CreateSettingQueryTypeViewModel CreateSettingQueryType(CreateSettingQueryTypeBindingModel model, string userId)
        {
            try
            {
                var permissionRole = Constants.EQQRole.SettingsAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                var isAuthorized = _utilityWrapper.VerifyUserRole(userId, permissionRole, permissionLevel);
                if (!isAuthorized)
                {
                    var candRoleDescription = Utility.GetEnumDescription(permissionRole);
                    var err = string.Format("Requires role level '{0} - {1}' for this action.", candRoleDescription, permissionLevel.ToString());
                    throw new Exception(err);
                }

                return CreateSettingQueryTypePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Needs Use level. This catch is the only one that rewrites an error: a foreign-key
        /// failure while deleting becomes a friendlier message, and every other exception is
        /// rethrown as is.
        /// </summary>
        public override BooleanViewModel DeleteSettingQueryType(int Id, string userId)
        {

            try
            {
                var permissionRole = Constants.EQQRole.SettingsAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                var isAuthorized = _utilityWrapper.VerifyUserRole(userId, permissionRole, permissionLevel);
                if (!isAuthorized)
                {
                    var candRoleDescription = Utility.GetEnumDescription(permissionRole);
                    var err = string.Format("Requires role level '{0} - {1}' for this action.", candRoleDescription, permissionLevel.ToString());
                    throw new Exception(err);
                }

                return DeleteSettingQueryTypePostgreSQL(Id, userId);
            }
            catch (Exception ex)
            {
                // Looks two levels down the InnerException chain for the PostgresException raised
                // by SaveChanges. Shallower or different nesting falls through to the plain
                // rethrow.
                if(ex.InnerException != null && ex.InnerException.InnerException != null && ex.InnerException.InnerException is PostgresException)
                {
                    // SQLSTATE 23503 is PostgreSQL's foreign_key_violation, meaning other rows
                    // still reference this query type.
                    if (((PostgresException)ex.InnerException.InnerException).SqlState == "23503")
                    {
                        throw new Exception("You cannot delete this record because it is used in other places.");
                    }
                    throw;
                }
                throw;
            }
        }
        /// <summary>
        /// Reading needs only View level, where changes need Use level.
        /// </summary>
        public override GetSettingQueryTypeViewModel GetSettingQueryType(int Id, string userId)
        {

            try
            {
                var permissionRole = Constants.EQQRole.SettingsAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.View;
                var isAuthorized = _utilityWrapper.VerifyUserRole(userId, permissionRole, permissionLevel);
                if (!isAuthorized)
                {
                    var candRoleDescription = Utility.GetEnumDescription(permissionRole);
                    var err = string.Format("Requires role level '{0} - {1}' for this action.", candRoleDescription, permissionLevel.ToString());
                    throw new Exception(err);
                }

                return GetSettingQueryTypePostgreSQL(Id, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Performs no role check and takes no user id. It returns the query types linked to
        /// model.DatabaseId.
        /// </summary>
        public override GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabase(CommonEQQRequestModel model)
        {
            try
            {
                return GetSettingQueryTypeByDatabasePostgreSQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The role check is skipped when userId is null or empty. GetAll returns every row as one
        /// unpaged page and ignores Order, Filters and paging.
        /// </summary>
        public override GetSettingQueryTypesViewModel GetSettingQueryTypes(QueryModel model, string userId)
        {
            try
            {
                if (!string.IsNullOrEmpty(userId))
                {
                    var permissionRole = Constants.EQQRole.SettingsAdmin;
                    var permissionLevel = Constants.EQQPermissionLevel.View;
                    var isAuthorized = _utilityWrapper.VerifyUserRole(userId, permissionRole, permissionLevel);
                    if (!isAuthorized)
                    {
                        var candRoleDescription = Utility.GetEnumDescription(permissionRole);
                        var err = string.Format("Requires role level '{0} - {1}' for this action.", candRoleDescription, permissionLevel.ToString());
                        throw new Exception(err);
                    }
                }
                if (model.GetAll)
                    return GetAllSettingQueryTypesPostgreSQL();

                return GetSettingQueryTypesPostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs Use level, then removes the link between a query type and a database.
        /// </summary>
        public override BooleanViewModel UnassignQueryType(UnAssignQueryTypeBindingModel model, string userId)
        {

            try
            {
                var permissionRole = Constants.EQQRole.SettingsAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                var isAuthorized = _utilityWrapper.VerifyUserRole(userId, permissionRole, permissionLevel);
                if (!isAuthorized)
                {
                    var candRoleDescription = Utility.GetEnumDescription(permissionRole);
                    var err = string.Format("Requires role level '{0} - {1}' for this action.", candRoleDescription, permissionLevel.ToString());
                    throw new Exception(err);
                }

                return UnassignQueryTypePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Needs Use level, then renames or activates or deactivates a type.
        /// </summary>
        public override BooleanViewModel UpdateSettingQueryType(UpdateSettingQueryTypeBindingModel model, string userId)
        {

            try
            {
                var permissionRole = Constants.EQQRole.SettingsAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                var isAuthorized = _utilityWrapper.VerifyUserRole(userId, permissionRole, permissionLevel);
                if (!isAuthorized)
                {
                    var candRoleDescription = Utility.GetEnumDescription(permissionRole);
                    var err = string.Format("Requires role level '{0} - {1}' for this action.", candRoleDescription, permissionLevel.ToString());
                    throw new Exception(err);
                }

                return UpdateSettingQueryTypePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the query types linked to one database as a single page that holds every match.
        /// </summary>
        private GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabasePostgreSQL(CommonEQQRequestModel model)
        {
            using(var db = _postgreSQLEQQDbContext.Create())
            {
                // The Any filter runs in SQL. AsEnumerable then moves the work into memory,
                // because the mapping method opens its own context and cannot be translated into a
                // query.
                var lst = db.tQQTypeQueries.Include(e => e.tQQTypeQueryByDatabases).Where(a => a.tQQTypeQueryByDatabases.Any(i => i.DatabaseId == model.DatabaseId)).AsEnumerable().Select(f => GetSettingQueryTypeViewModelPostgreSQL(f)).ToList();

                foreach (var q in lst)
                {
                    q.IsDefault = Constants.DefaultQueryType.Contains(q.QuickQueryType);
                }

                // ItemPerPage and TotalItems both equal the match count and CurrentPage is 1, so
                // the client sees one full page.
                var rv = new GetSettingQueryTypesViewModel
                {
                    Data = lst,
                    ItemPerPage = lst.Count,
                    TotalItems = lst.Count,
                    CurrentPage = 1
                };

                return rv;
            }
        }
        /// <summary>
        /// Refuses to unlink when the type is missing, when it is not linked to the database, or
        /// when any tQQSQLExecs row uses the type in that database.
        /// </summary>
        private BooleanViewModel UnassignQueryTypePostgreSQL(UnAssignQueryTypeBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var targetQueryType = db.tQQTypeQueries.Include(e => e.tQQTypeQueryByDatabases).Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey).FirstOrDefault();
                if (targetQueryType == null)
                    throw new Exception(string.Format("{0} is not found.", nameof(db.tQQTypeQueries)));

                var settingQueryType = GetSettingQueryTypeViewModelPostgreSQL(targetQueryType);

                // Linkage is checked against the mapped view model's database list, which is built
                // from the loaded join rows.
                var targetDatabase = settingQueryType.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);
                if (targetDatabase == null)
                    throw new Exception(string.Format("{0} is not found.", nameof(db.tQQDatabases)));

                // Queries are matched to the database by catalog name (SQLCatalog against the
                // database's Database value), not by DatabaseId.
                var queries = db.tQQSQLExecs.Where(e => e.QuickQueryTypeKey == targetQueryType.QuickQueryTypeKey && e.SQLCatalog == targetDatabase.Database).AsEnumerable();
                if (queries.Count() > 0)
                    throw new Exception("You can not unassign selected query type which is used in some queries of current database.");

                // The join row is fetched by database id and type key, then removed from the
                // loaded navigation collection so SaveChanges applies the change.
                var deletingQueryTypeDatabase = db.tQQTypeQueryByDatabases.FirstOrDefault(t => t.DatabaseId == targetDatabase.DatabaseId && t.QuickQueryTypeKey == settingQueryType.QuickQueryTypeKey);
                targetQueryType.tQQTypeQueryByDatabases.Remove(deletingQueryTypeDatabase);
                // true only when SaveChanges reports at least one affected row.
                var result = db.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }
        /// <summary>
        /// Links a query type to a database. The order is: the type must exist, it must not already
        /// be linked, and the database must exist.
        /// </summary>
        private BooleanViewModel AssignQueryTypePostgreSQL(AssignQueryTypeBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var targetQueryType = db.tQQTypeQueries.Include(e => e.tQQTypeQueryByDatabases).FirstOrDefault(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey);

                if (targetQueryType == null)
                    throw new Exception(string.Format("{0} is not found.", nameof(db.tQQTypeQueries)));

                var settingQueryType = GetSettingQueryTypeViewModelPostgreSQL(targetQueryType);
                var selectedDatabase = settingQueryType.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);

                // The duplicate check comes before the database lookup, so an already-linked pair
                // is rejected without touching tQQDatabases.
                if (selectedDatabase != null)
                    throw new Exception("Target query type is already being assigned.");

                var targetDatabase = db.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);

                if (targetDatabase == null)
                    throw new Exception(string.Format("{0} is not found.", nameof(db.tQQDatabases)));

                // The new join row is added through the type's collection with both keys set
                // explicitly. SaveChanges then inserts it.
                targetQueryType.tQQTypeQueryByDatabases.Add(new tQQTypeQueryByDatabase { DatabaseId = targetDatabase.DatabaseId, QuickQueryTypeKey = settingQueryType.QuickQueryTypeKey });
                var result = db.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }
        /// <summary>
        /// Loads every query type with its join rows. No ordering is applied, so rows come back in
        /// whatever order the database returns them.
        /// </summary>
        private GetSettingQueryTypesViewModel GetAllSettingQueryTypesPostgreSQL()
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var lst = db.tQQTypeQueries.Include(e => e.tQQTypeQueryByDatabases).AsEnumerable().Select(f => GetSettingQueryTypeViewModelPostgreSQL(f)).ToList();

                foreach (var q in lst)
                {
                    q.IsDefault = Constants.DefaultQueryType.Contains(q.QuickQueryType);
                }

                var rv = new GetSettingQueryTypesViewModel
                {
                    Data = lst,
                    ItemPerPage = lst.Count,
                    TotalItems = lst.Count,
                    CurrentPage = 1
                };

                return rv;
            }
        }
        /// <summary>
        /// Id is matched against QuickQueryTypeKey. Default types are blocked here, and a
        /// foreign-key failure from SaveChanges is translated by DeleteSettingQueryType.
        /// </summary>
        private BooleanViewModel DeleteSettingQueryTypePostgreSQL(int Id, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var targetTypeQuery = db.tQQTypeQueries.FirstOrDefault(s => s.QuickQueryTypeKey == Id);
                if (targetTypeQuery == null)
                    throw new Exception(string.Format("{0} is not found.", nameof(db.tQQTypeQueries)));

                // Delete reuses the "not allowed to modify" message for default types.
                if (Constants.DefaultQueryType.Contains(targetTypeQuery.QuickQueryType))
                    throw new Exception("Default query type is not allowed to modify.");

                db.tQQTypeQueries.Remove(targetTypeQuery);
                var result = db.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }
        /// <summary>
        /// The name must be unique among the other types. The check excludes the target's own key,
        /// so saving a type under its current name passes.
        /// </summary>
        private BooleanViewModel UpdateSettingQueryTypePostgreSQL(UpdateSettingQueryTypeBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var targetTypeQuery = db.tQQTypeQueries.FirstOrDefault(s => s.QuickQueryTypeKey == model.QuickQueryTypeKey);
                if (targetTypeQuery == null)
                    throw new Exception(string.Format("{0} is not found.", nameof(db.tQQTypeQueries)));

                // The check uses the stored name, so a default type cannot be renamed to escape
                // the rule. A non-default type can still be renamed to a default name if no row
                // already uses it.
                if (Constants.DefaultQueryType.Contains(targetTypeQuery.QuickQueryType))
                    throw new Exception("Default query type is not allowed to modify.");

                var exists = db.tQQTypeQueries.Where(e => e.QuickQueryType.Equals(model.QuickQueryType) && e.QuickQueryTypeKey != model.QuickQueryTypeKey).ToList();
                if (exists.Count > 0)
                    throw new Exception("Query type name already exists. Please use another one.");

                targetTypeQuery.QuickQueryType = model.QuickQueryType;
                targetTypeQuery.IsActive = model.IsActive;

                // The entity is already tracked by this context. Setting its state to Modified
                // marks every scalar property as changed, so all columns are written, not just the
                // two assigned above.
                db.tQQTypeQueries.Attach(targetTypeQuery);
                db.Entry(targetTypeQuery).State = System.Data.Entity.EntityState.Modified;

                var result = db.SaveChanges() > 0;
                return new BooleanViewModel(result);
            }

        }

        /// <summary>
        /// Rejects a name already in use, inserts the row, and returns the new key read back from
        /// newItem after SaveChanges.
        /// </summary>
        private CreateSettingQueryTypeViewModel CreateSettingQueryTypePostgreSQL(CreateSettingQueryTypeBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var exists = db.tQQTypeQueries.Where(e => e.QuickQueryType.Equals(model.QuickQueryType)).ToList();
                if (exists.Count > 0)
                    throw new Exception("Query type name already exists. Please use another one.");

                var newItem = new tQQTypeQuery { QuickQueryType = model.QuickQueryType, IsActive = model.IsActive };
                db.tQQTypeQueries.Add(newItem);
                db.SaveChanges();

                var rv = new CreateSettingQueryTypeViewModel
                {
                    QuickQueryTypeKey = newItem.QuickQueryTypeKey,
                };

                return rv;
            }
        }
        /// <summary>
        /// Builds a paged, sorted and filtered list. All of it runs in memory after the whole table
        /// is loaded.
        /// </summary>
        private GetSettingQueryTypesViewModel GetSettingQueryTypesPostgreSQL(QueryModel model, string userId)
        {

            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var query = db.tQQTypeQueries.AsQueryable();

                // ToList pulls every row before mapping. Ordering and filtering can then use
                // view-model fields such as IsDefault that do not exist in the table.
                IEnumerable<GetSettingQueryTypeViewModel> lst = query.ToList().Select(f => GetSettingQueryTypeViewModelPostgreSQL(f));

                var vmQueryTypeList = lst.ToList();

                foreach (var q in vmQueryTypeList)
                {
                    q.IsDefault = Constants.DefaultQueryType.Contains(q.QuickQueryType);
                }

                lst = vmQueryTypeList;

                #region Order and Filter
                // A caller-supplied order goes through GetOrderingString, so only real view-model
                // properties and known directions reach Dynamic LINQ. With no order given, rows
                // are sorted by key ascending.
                if (model.Order != null)
                {
                    lst = lst.AsQueryable().OrderBy(GetOrderingString(Convert.ToString(model.Order.FieldName), Convert.ToString(model.Order.Type)));
                }
                else
                {
                    lst = lst.OrderBy(s => s.QuickQueryTypeKey);
                }
                // Filters whose value is null or empty are skipped. If every value is empty, no
                // Where is applied.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var whereContions = new List<string>();

                    foreach (FilterModel fil in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(fil.FilterValue))
                        {
                            // Utility produces a Dynamic LINQ predicate string for the named
                            // view-model field.
                            var strConRes = Utility.GetWhereConditionString(typeof(GetSettingQueryTypeViewModel), fil.FieldName, fil.FilterValue, null);
                            whereContions.Add(strConRes);
                        }

                    }

                    if (whereContions.Count > 0)
                    {
                        if (whereContions.Count > 1)
                        {
                            // Conditions are combined with AND, so a row must pass every filter.
                            // For example, two predicates p1 and p2 become "p1 AND p2".
                            var allcontions = string.Join(" AND ", whereContions);
                            lst = lst.AsQueryable().Where(allcontions);
                        }
                        else
                        {
                            lst = lst.AsQueryable().Where(whereContions[0]);

                        }
                    }

                }
                #endregion

                // The total is counted after filtering and before paging, so it reflects all
                // matches.
                int totalItems = lst.Count();
                // Page is 1-based. For example, Page 3 and Count 10 give Skip(20) Take(10), which
                // is items 21–30. A Page of 1 or less skips nothing, and a Count of 0 yields an
                // empty page.
                lst = lst.Skip((model.Page - 1) * model.Count).Take(model.Count);

                var data = lst.ToList();

                var rv = new GetSettingQueryTypesViewModel
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };

                return rv;
            }
        }
        /// <summary>
        /// Turns a client field name and direction into a Dynamic LINQ ordering string. The field
        /// is resolved against the view model's public instance properties ignoring case; the
        /// direction must be blank or asc, ascending, desc or descending in any case. For example,
        /// ("quickquerytype ", "DESC") gives "QuickQueryType DESC".
        /// </summary>
        private static string GetOrderingString(string fieldName, string direction)
        {
            // A null field becomes an empty name, which matches no property and leads to the
            // "Invalid order field" exception.
            var property = typeof(GetSettingQueryTypeViewModel).GetProperty((fieldName ?? string.Empty).Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
                throw new Exception(string.Format("Invalid order field '{0}'.", fieldName));

            var dir = (direction ?? string.Empty).Trim();
            var validDirections = new[] { "asc", "ascending", "desc", "descending" };
            if (dir.Length > 0 && !validDirections.Contains(dir, StringComparer.OrdinalIgnoreCase))
                throw new Exception(string.Format("Invalid order type '{0}'.", direction));

            // The property's declared name is used, not the caller's spelling. Trim drops the
            // trailing space when the direction is blank, leaving the bare name, which Dynamic
            // LINQ sorts ascending.
            return (property.Name + " " + dir).Trim();
        }
        /// <summary>
        /// Loads one type by key with its join rows and sets IsDefault from the type's name. A
        /// missing key throws.
        /// </summary>
        private GetSettingQueryTypeViewModel GetSettingQueryTypePostgreSQL(int Id, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var record = db.tQQTypeQueries.Include(e => e.tQQTypeQueryByDatabases).FirstOrDefault(s => s.QuickQueryTypeKey == Id);
                if (record == null)
                    throw new Exception(string.Format("{0} is not found.", nameof(db.tQQTypeQueries)));
                var rv = GetSettingQueryTypeViewModelPostgreSQL(record);
                rv.IsDefault = Constants.DefaultQueryType.Contains(rv.QuickQueryType);

                return rv;
            }
        }
        /// <summary>
        /// Builds a view model from an entity whose join rows must already be loaded. It opens a
        /// second context and runs one tQQDatabases lookup per join row, mapping each result with
        /// the static AutoMapper Mapper.
        /// </summary>
        private GetSettingQueryTypeViewModel GetSettingQueryTypeViewModelPostgreSQL(tQQTypeQuery typeQuery)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var lstDatabase = new List<GetDatabaseViewModel>();
                foreach (var tq in typeQuery.tQQTypeQueryByDatabases)
                {
                    var db2 = db.tQQDatabases.FirstOrDefault(d => d.DatabaseId == tq.DatabaseId);
                    var vmdb2 = Mapper.Map<GetDatabaseViewModel>(db2);

                    lstDatabase.Add(vmdb2);
                }

                // IsDefault is not set here; each caller sets it after mapping.
                var vm = new GetSettingQueryTypeViewModel
                {
                    QuickQueryTypeKey = typeQuery.QuickQueryTypeKey,
                    QuickQueryType = typeQuery.QuickQueryType,
                    IsActive = typeQuery.IsActive,
                };

                vm.tQQDatabases.AddRange(lstDatabase);

                return vm;

            }
        }
    }
}
