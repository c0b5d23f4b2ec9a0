/*
 * Reads and changes query type records and their database assignments in SQL Server through Entity
 * Framework. Most public overrides first check the caller's SettingsAdmin role through
 * VerifyUserRole, at View level for reads and Use level for changes, and then hand off to a
 * private ...MSSQL method. Each of those methods opens its own context from the factory and
 * disposes it before returning. Every read passes entities through
 * GetSettingQueryTypeViewModelMSSQL to resolve assigned databases, then sets IsDefault from the
 * names in Constants.DefaultQueryType; update and delete refuse default types. The paged list is
 * built in memory and then sorted, filtered and paged with dynamic LINQ strings.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Holds no state besides the two injected services, so no tracked entities carry over from one
    /// call to the next.
    /// </summary>
    public class SettingQueryTypeRepositoryMSSQL : SettingQueryTypeRepositoryBase
    {
        /// <summary>
        /// Context factory: each data method calls Create inside a using block, so entities loaded
        /// in one method are tracked only by that method's context.
        /// </summary>
        private readonly ISQLServerEQQDbContext _sQLServerEQQDbContext;
        /// <summary>
        /// Used only by VerifyUserRole to decide whether the user holds the required role level.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;

        public SettingQueryTypeRepositoryMSSQL(ISQLServerEQQDbContext sQLServerEQQDbContext, IUtilityWrapper utilityWrapper)           
        {
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }

        /// <summary>
        /// Needs View level; an unknown Id surfaces as the "not found" exception thrown by
        /// GetSettingQueryTypeMSSQL.
        /// </summary>
        public override GetSettingQueryTypeViewModel GetSettingQueryType(int Id, string userId)
        {
            try
            {
                // VERIFY ROLE
                VerifyUserRole(userId, Constants.EQQRole.SettingsAdmin, Constants.EQQPermissionLevel.View);

                return GetSettingQueryTypeMSSQL(Id, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetSettingQueryTypesViewModel GetSettingQueryTypes(QueryModel model, string userId)
        {
            try
            {
                // VERIFY ROLE
                if (!String.IsNullOrEmpty(userId))
                {
                    VerifyUserRole(userId, Constants.EQQRole.SettingsAdmin, Constants.EQQPermissionLevel.View);
                }

                // GetAll bypasses sorting, filtering and paging and returns every row as a single
                // page.
                if (model.GetAll)
                {
                    return GetAllSettingQueryTypes();
                }
                else
                {
                    return GetSettingQueryTypesMSSQL(model, userId);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs Use level; on success the result carries the key of the newly inserted row.
        /// </summary>
        public override CreateSettingQueryTypeViewModel CreateSettingQueryType(CreateSettingQueryTypeBindingModel model, string userId)
        {
            try
            {
                // VERIFY ROLE
                VerifyUserRole(userId, Constants.EQQRole.SettingsAdmin, Constants.EQQPermissionLevel.Use);

                return CreateSettingQueryTypeMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override BooleanViewModel UpdateSettingQueryType(UpdateSettingQueryTypeBindingModel model, string userId)
        {
            try
            {
                // VERIFY ROLE
                VerifyUserRole(userId, Constants.EQQRole.SettingsAdmin, Constants.EQQPermissionLevel.Use);

                return UpdateSettingQueryTypeMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override BooleanViewModel DeleteSettingQueryType(int Id, string userId)
        {
            try
            {
                // VERIFY ROLE
                VerifyUserRole(userId, Constants.EQQRole.SettingsAdmin, Constants.EQQPermissionLevel.Use);

                return DeleteSettingQueryTypeMSSQL(Id, userId);
            }
            catch (Exception ex)
            {
                // Only a SqlException found exactly two InnerException levels down is inspected,
                // which is the nesting EF's update exceptions place around a provider error.
                if (ex.InnerException != null && ex.InnerException.InnerException != null && ex.InnerException.InnerException is SqlException)
                {
                    var competeEx = ex.InnerException.InnerException as SqlException;
                    // Only Number 547 is replaced by a new Exception with a user-facing message,
                    // which drops the original stack; any other number, and any exception without
                    // that nesting, is rethrown unchanged.
                    if (competeEx.Number == 547)
                    {
                        throw new Exception("You cannot delete this record because it is used in other places.");
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        private GetSettingQueryTypesViewModel GetAllSettingQueryTypes()
        {
            try
            {
                return GetAllSettingQueryTypesMSSQL();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs Use level; duplicate or missing records are rejected inside AssignQueryTypeMSSQL.
        /// </summary>
        public override BooleanViewModel AssignQueryType(AssignQueryTypeBindingModel model, string userId) {
            try
            {
                // VERIFY ROLE
                VerifyUserRole(userId, Constants.EQQRole.SettingsAdmin, Constants.EQQPermissionLevel.Use);

                return AssignQueryTypeMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override BooleanViewModel UnassignQueryType(UnAssignQueryTypeBindingModel model, string userId)
        {
            try
            {
                // VERIFY ROLE
                VerifyUserRole(userId, Constants.EQQRole.SettingsAdmin, Constants.EQQPermissionLevel.Use);

                return UnassignQueryTypeMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Has no role check: it returns every query type that has an assignment row for
        /// model.DatabaseId.
        /// </summary>
        public override GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabase(CommonEQQRequestModel model)
        {
            try
            {
                return GetSettingQueryTypeByDatabaseMSSQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabaseMSSQL(CommonEQQRequestModel model) {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // The Any filter runs in SQL; AsEnumerable switches to in-memory evaluation before
                // Select because GetSettingQueryTypeViewModelMSSQL is a C# method EF cannot
                // translate.
                var query = context.tQQTypeQueries
                            .Include(e => e.tQQTypeQueryByDatabases)
                            .Where(a => a.tQQTypeQueryByDatabases.Any(i => i.DatabaseId == model.DatabaseId))
                            .AsEnumerable()
                            .Select(f => GetSettingQueryTypeViewModelMSSQL(f))
                            .ToList();

                foreach (var item in query)
                {
                    // IsDefault is not stored; it is derived from whether the type's name appears
                    // in Constants.DefaultQueryType.
                    item.IsDefault = Constants.DefaultQueryType.Contains(item.QuickQueryType) ? true : false;
                }

                // Returned as one page holding all matches: with 4 matches, ItemPerPage and
                // TotalItems are both 4 and CurrentPage is 1.
                return new GetSettingQueryTypesViewModel{
                    Data = query,
                    ItemPerPage = query.Count,
                    TotalItems = query.Count,
                    CurrentPage = 1
                };
            }
        }

        private BooleanViewModel UnassignQueryTypeMSSQL(UnAssignQueryTypeBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // Assignments are included because the view model builder reads
                // tQQTypeQueryByDatabases to resolve the linked databases.
                var targetQueryType = context.tQQTypeQueries
                                        .Include(e => e.tQQTypeQueryByDatabases)
                                        .Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey)
                                        .FirstOrDefault();

                if (targetQueryType == null)
                {
                    throw new Exception($"{"tQQTypeQueries"} is not found.");
                }

                var settingQueryType = GetSettingQueryTypeViewModelMSSQL(targetQueryType);

                // Check whether query type is being assigned to specific database
                var targetDatabase = settingQueryType.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);
                // The database must already be among the type's resolved assignments; otherwise
                // there is nothing to unassign.
                if (targetDatabase == null)
                {
                    throw new Exception($"{"tQQDatabases"} is not found.");
                }

                // Check whether query type used in some queries
                var tqqsqlExecs = context.tQQSQLExecs.Where(e => e.QuickQueryTypeKey == targetQueryType.QuickQueryTypeKey && e.SQLCatalog == targetDatabase.Database).AsEnumerable();
                // Executions are matched on the database's Database value in SQLCatalog rather
                // than its id, and a single match blocks the unassignment.
                if (tqqsqlExecs.Count() > 0)
                {
                    throw new Exception("You can not unassign selected query type which is used in some queries of current database.");
                }

                // The link row is fetched from its own set and then removed through the parent's
                // navigation collection, which the context tracks for SaveChanges.
                var targetAssignment = context.tQQTypeQueryByDatabases.FirstOrDefault(t => t.DatabaseId == targetDatabase.DatabaseId && t.QuickQueryTypeKey == settingQueryType.QuickQueryTypeKey);
                targetQueryType.tQQTypeQueryByDatabases.Remove(targetAssignment);

                // success is true when at least one row was written.
                var success = context.SaveChanges() > 0;

                return new BooleanViewModel(success);
            }
        }

        private BooleanViewModel AssignQueryTypeMSSQL(AssignQueryTypeBindingModel model, string userId) {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                var targetQueryType = context.tQQTypeQueries
                                        .Include(e => e.tQQTypeQueryByDatabases)
                                        .Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey)
                                        .FirstOrDefault();

                if (targetQueryType == null)
                {
                    throw new Exception($"{"tQQTypeQueries"} is not found.");
                }

                var settingQueryType = GetSettingQueryTypeViewModelMSSQL(targetQueryType);

                // Check whether query type is already being assigned
                var typeDatabase = settingQueryType.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);
                // Rejects a second link for the same type and database, checked against the
                // resolved assignments before tQQDatabases is queried.
                if (typeDatabase != null)
                {
                    throw new Exception("Target query type is already being assigned.");
                }

                var targetDatabase = context.tQQDatabases.Where(e => e.DatabaseId == model.DatabaseId).FirstOrDefault();
                // The database must exist in tQQDatabases before a link to it is created.
                if (targetDatabase == null)
                {
                    throw new Exception($"{"tQQDatabases"} is not found.");
                }

                // The new link is added through the navigation collection, so SaveChanges inserts
                // it with both ids set.
                targetQueryType.tQQTypeQueryByDatabases.Add(new tQQTypeQueryByDatabase { DatabaseId = targetDatabase.DatabaseId, QuickQueryTypeKey = settingQueryType.QuickQueryTypeKey });

                var success = context.SaveChanges() > 0;

                return new BooleanViewModel(success);
            }
        }

        /// <summary>
        /// Same shaping as the by-database read but without a filter: all types, their resolved
        /// databases and IsDefault, returned as one page.
        /// </summary>
        private GetSettingQueryTypesViewModel GetAllSettingQueryTypesMSSQL()
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // Get the result
                var query = context.tQQTypeQueries
                                   .Include(e => e.tQQTypeQueryByDatabases)
                                   .AsEnumerable()
                                   .Select(f => GetSettingQueryTypeViewModelMSSQL(f))
                                   .ToList();

                foreach (var item in query)
                {
                    item.IsDefault = Constants.DefaultQueryType.Contains(item.QuickQueryType) ? true : false;
                }

                return new GetSettingQueryTypesViewModel
                {
                    Data = query,
                    ItemPerPage = query.Count,
                    TotalItems = query.Count,
                    CurrentPage = 1
                };
            }
        }

        private BooleanViewModel DeleteSettingQueryTypeMSSQL(int Id, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                tQQTypeQuery tqqTypeQuery = context.tQQTypeQueries.Where(s => s.QuickQueryTypeKey == Id).FirstOrDefault();

                if (tqqTypeQuery == null)
                {
                    throw new Exception($"{"tQQTypeQueries"} is not found.");
                }

                // Default types are checked by name before Remove, so this method never deletes
                // them.
                if (Constants.DefaultQueryType.Contains(tqqTypeQuery.QuickQueryType))
                {
                    throw new Exception("Default query type is not allowed to modify.");
                }

                // Any failure from SaveChanges propagates to DeleteSettingQueryType, which
                // inspects it for a nested SqlException.
                context.tQQTypeQueries.Remove(tqqTypeQuery);

                bool success = context.SaveChanges() > 0;

                return new BooleanViewModel(success);
            }
        }

        private BooleanViewModel UpdateSettingQueryTypeMSSQL(UpdateSettingQueryTypeBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                tQQTypeQuery tqqTypeQuery = context.tQQTypeQueries.Where(s => s.QuickQueryTypeKey == model.QuickQueryTypeKey).FirstOrDefault();

                if (tqqTypeQuery == null)
                {
                    throw new Exception($"{"tQQTypeQueries"} is not found.");
                }

                // Default types can be neither renamed nor deactivated through this method.
                if (Constants.DefaultQueryType.Contains(tqqTypeQuery.QuickQueryType))
                {
                    throw new Exception("Default query type is not allowed to modify.");
                }

                // Check whether duplicate name
                var duplicateNames = context.tQQTypeQueries
                                            .Where(e => e.QuickQueryType.Equals(model.QuickQueryType) 
                                                && e.QuickQueryTypeKey != model.QuickQueryTypeKey).AsEnumerable().ToList();
                // The row's own key is excluded, so saving it with its unchanged name does not
                // count as a duplicate.
                if (duplicateNames.Count > 0)
                {
                    throw new Exception("Query type name already exists. Please use another one.");
                }

                tqqTypeQuery.QuickQueryType = model.QuickQueryType;
                tqqTypeQuery.IsActive = model.IsActive;
                context.tQQTypeQueries.Attach(tqqTypeQuery);
                // The entity is already tracked from the query above; marking it Modified makes
                // SaveChanges write every mapped column, so an update with unchanged values still
                // reports success.
                context.Entry(tqqTypeQuery).State = EntityState.Modified;

                var success = context.SaveChanges() > 0;

                return new BooleanViewModel(success);
            }
        }

        private CreateSettingQueryTypeViewModel CreateSettingQueryTypeMSSQL(CreateSettingQueryTypeBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {  
                // Check whether duplicate name
                var duplicateNames = context.tQQTypeQueries.Where(e => e.QuickQueryType.Equals(model.QuickQueryType)).AsEnumerable().ToList();
                // Any existing type with the same name, active or not, blocks creation.
                if (duplicateNames.Count > 0)
                {
                    throw new Exception("Query type name already exists. Please use another one.");
                }

                var tqqTypeQuery = new tQQTypeQuery();
                tqqTypeQuery.QuickQueryType = model.QuickQueryType;
                tqqTypeQuery.IsActive = model.IsActive;

                context.tQQTypeQueries.Add(tqqTypeQuery);
                // SaveChanges must run before the key is read, so that a key generated by the
                // database on insert has been copied into the entity; its return value is not
                // checked.
                context.SaveChanges();

                var result = new CreateSettingQueryTypeViewModel
                {
                    QuickQueryTypeKey = tqqTypeQuery.QuickQueryTypeKey
                };

                return result;
            }
        }

        /// <summary>
        /// Handles the paged, sorted and filtered list request; unlike the other reads, it does not
        /// Include the assignments when it loads the rows.
        /// </summary>
        private GetSettingQueryTypesViewModel GetSettingQueryTypesMSSQL(QueryModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // Get the result  
                var result = context.tQQTypeQueries.AsQueryable()
                                   .ToList()
                                   .Select(f => GetSettingQueryTypeViewModelMSSQL(f));
                // All rows are loaded and mapped first, so sorting, filtering and paging below
                // work on view-model properties, including the derived IsDefault, rather than in
                // SQL.
                var query = result.ToList();

                foreach (var item in query)
                {
                    item.IsDefault = Constants.DefaultQueryType.Contains(item.QuickQueryType) ? true : false;
                }

                // result is pointed at the materialised list because the earlier Select is lazy;
                // enumerating it again would rebuild the view models, reopen contexts and lose the
                // IsDefault flags set above.
                result = query;

                // Set sorting
                if (model.Order != null)
                {
                    // The dynamic LINQ ordering string is built from the request; for example,
                    // FieldName QuickQueryType with Type desc gives "QuickQueryType desc". Without
                    // an Order, rows are sorted by key ascending.
                    result = result.AsQueryable().OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    result = result.OrderBy(s => s.QuickQueryTypeKey);
                }

                // Set filtering
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> filters = new List<string>();
                    string whereClause;
                    foreach (FilterModel filter in model.Filters)
                    {
                        // Filters with an empty value are ignored; each remaining one becomes a
                        // condition string built against GetSettingQueryTypeViewModel's
                        // properties.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            whereClause = Utility.GetWhereConditionString(typeof(GetSettingQueryTypeViewModel), filter.FieldName, filter.FilterValue);
                            filters.Add(whereClause);
                        }
                    }

                    if (filters.Count > 0)
                    {
                        // Several conditions are joined with AND, so conditions A and B become "A
                        // AND B"; a single condition is applied as it is. Where keeps the order
                        // set above.
                        if (filters.Count > 1)
                        {
                            string sbFilter = string.Join(" AND ", filters);
                            result = result.AsQueryable().Where(sbFilter);
                        }
                        else
                        {
                            result = result.AsQueryable().Where(filters[0]);
                        }
                    }
                }

                // Get data to return
                var totalItem = result.Count();
                // totalItem is counted after filtering but before paging. Page is 1-based, so Page
                // 3 with Count 10 skips 20 items and takes items 21 to 30.
                result = result.Skip((model.Page - 1) * model.Count).Take(model.Count);
                var viewResult = result.ToList();

                // ItemPerPage echoes the requested Count, not the number of items returned, so a
                // last page may hold fewer.
                return new GetSettingQueryTypesViewModel
                {
                    Data = viewResult,
                    ItemPerPage = model.Count,
                    TotalItems = totalItem,
                    CurrentPage = model.Page
                };
            }
        }

        private GetSettingQueryTypeViewModel GetSettingQueryTypeMSSQL(int Id, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // Assignments are included so that the view model lists the linked databases; an
                // unknown key throws instead of returning null.
                var query = context.tQQTypeQueries.Where(s => s.QuickQueryTypeKey == Id).Include(e => e.tQQTypeQueryByDatabases).FirstOrDefault();
                if (query == null)
                {
                    throw new Exception($"{"tQQTypeQueries"} is not found.");
                }

                var model = GetSettingQueryTypeViewModelMSSQL(query);
                // IsDefault is set here because the shared builder leaves it unset.
                model.IsDefault = Constants.DefaultQueryType.Contains(model.QuickQueryType) ? true : false;

                return model;
            }
        }

        /// <summary>
        /// Builds the view model with a second context of its own. For each assignment row it runs
        /// a separate lookup in tQQDatabases and maps the result with AutoMapper's static Mapper,
        /// so a type with three assignments costs three queries.
        /// </summary>
        private GetSettingQueryTypeViewModel GetSettingQueryTypeViewModelMSSQL(tQQTypeQuery typeQuery)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                List<GetDatabaseViewModel> tQQDatabases = new List<GetDatabaseViewModel>();
                foreach (var tq in typeQuery.tQQTypeQueryByDatabases)
                {
                    var databaseEntity = context.tQQDatabases.FirstOrDefault(d => d.DatabaseId == tq.DatabaseId);
                    var data = Mapper.Map<GetDatabaseViewModel>(databaseEntity);
                    tQQDatabases.Add(data);
                }

                GetSettingQueryTypeViewModel settingQueryTypeViewModel = new GetSettingQueryTypeViewModel
                {
                    QuickQueryTypeKey = typeQuery.QuickQueryTypeKey,
                    QuickQueryType = typeQuery.QuickQueryType,
                    IsActive = typeQuery.IsActive
                };

                // The databases are listed in the order of the entity's assignment collection.
                settingQueryTypeViewModel.tQQDatabases.AddRange(tQQDatabases);

                return settingQueryTypeViewModel;
            }
        }

        // Throws, as the MySQL/PostgreSQL siblings do, when the role level is not met.
        private void VerifyUserRole(string userId, Constants.EQQRole role, Constants.EQQPermissionLevel level)
        {
            // A false result from the wrapper becomes an exception whose message names the role's
            // description and the level, which stops the calling operation before any data access.
            if (!_utilityWrapper.VerifyUserRole(userId, role, level))
            {
                throw new Exception(string.Format(Constants.MessageString.RequiresRoleLevelMessge, Utility.GetEnumDescription(role), level));
            }
        }
    }
}
