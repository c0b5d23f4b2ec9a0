/*
 * Serves the settings screens for query types against the MySQL EQQ store. It reads one type,
 * lists types with sorting, filtering and paging, lists all types or those linked to one database,
 * creates, renames or toggles a type, deletes a type, and links a type to a database or unlinks
 * it. Most public overrides first check the SettingsAdmin role through the utility wrapper, at
 * View level for reads and Use level for writes, and then hand off to a private method with the
 * MySQL suffix. GetSettingQueryTypeByDatabase has no check, and GetSettingQueryTypes skips the
 * check when userId is empty. Each private method opens and disposes its own context. Entities
 * become view models in GetSettingQueryTypeViewModelMySQL, and callers then set IsDefault by
 * testing the name against Constants.DefaultQueryType.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using Npgsql;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Implements the query-type repository contract for MySQL. No context is kept between calls,
    /// so tracked entities never leak from one operation into the next.
    /// </summary>
    public class SettingQueryTypeRepositoryMySQL : SettingQueryTypeRepositoryBase
    {
        /// <summary>
        /// Context factory: each data method calls Create once, and the view-model converter calls
        /// it again for every entity it converts.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;
        /// <summary>
        /// Used here only for VerifyUserRole, which gates each operation on role and permission
        /// level before any data access.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;


        public SettingQueryTypeRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext, IUtilityWrapper utilityWrapper)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }

        /// <summary>
        /// Requires SettingsAdmin at View level. An unknown Id surfaces as the "tQQTypeQueries is
        /// not found." exception thrown by the private reader.
        /// </summary>
        public override GetSettingQueryTypeViewModel GetSettingQueryType(int Id, string userId)
        {
            try
            {
                //user must have at least View permission to use this api
                var requiredRole = Constants.EQQRole.SettingsAdmin;
                var requiredPermission = Constants.EQQPermissionLevel.View;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, requiredRole, requiredPermission);
                if (!hasValidPermission)
                {
                    throw new Exception(string.Format("Requires role level '{0} - {1}' for this action.",
                        Utility.GetEnumDescription(requiredRole), requiredPermission));
                }
                return GetSettingQueryTypeMySQL(Id , userId);
            }
            catch (Exception)
            {
                // The bare throw rethrows the same exception with its stack trace intact; this
                // catch adds no handling.
                throw;
            }
        }

        /// <summary>
        /// Serves both the full list and the paged, sorted and filtered list, depending on
        /// model.GetAll.
        /// </summary>
        public override GetSettingQueryTypesViewModel GetSettingQueryTypes(QueryModel model, string userId)
        {
            try
            {
                // A null or empty userId skips the permission check altogether, so listing then
                // works without any user.
                if (!string.IsNullOrEmpty(userId))
                {
                    //user must have at least View permission to use this api
                    var requiredRole = Constants.EQQRole.SettingsAdmin;
                    var requiredPermission = Constants.EQQPermissionLevel.View;
                    var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, requiredRole, requiredPermission);
                    if (!hasValidPermission)
                    {
                        throw new Exception(string.Format("Requires role level '{0} - {1}' for this action.",
                            Utility.GetEnumDescription(requiredRole), requiredPermission));
                    }
                }

                // GetAll bypasses ordering, filtering and paging. It returns every row, with
                // ItemPerPage and TotalItems both set to the row count and CurrentPage set to 1.
                if (model.GetAll)
                {
                    return GetAllSettingQueryTypes();
                }

                return GetSettingQueryTypesMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requires SettingsAdmin at Use level. On success it returns the store-generated key of
        /// the new row.
        /// </summary>
        public override CreateSettingQueryTypeViewModel CreateSettingQueryType(CreateSettingQueryTypeBindingModel model,
            string userId)
        {
            try
            {
                //user must have at least Use permission to use this api
                var requiredRole = Constants.EQQRole.SettingsAdmin;
                var requiredPermission = Constants.EQQPermissionLevel.Use;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, requiredRole, requiredPermission);
                if (!hasValidPermission)
                {
                    throw new Exception(string.Format("Requires role level '{0} - {1}' for this action.",
                        Utility.GetEnumDescription(requiredRole), requiredPermission));
                }
                return CreateSettingQueryTypeMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requires Use level. The private method rejects default types and duplicate names before
        /// saving.
        /// </summary>
        public override BooleanViewModel UpdateSettingQueryType(UpdateSettingQueryTypeBindingModel model, string userId)
        {
            try
            {
                //user must have at least Use permission to use this api
                var requiredRole = Constants.EQQRole.SettingsAdmin;
                var requiredPermission = Constants.EQQPermissionLevel.Use;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, requiredRole, requiredPermission);
                if (!hasValidPermission)
                {
                    throw new Exception(string.Format("Requires role level '{0} - {1}' for this action.",
                        Utility.GetEnumDescription(requiredRole), requiredPermission));
                }
                return  UpdateSettingQueryTypeMySQL(model,userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requires Use level. Failures from the delete are translated below when they carry a
        /// specific database error.
        /// </summary>
        public override BooleanViewModel DeleteSettingQueryType(int Id, string userId)
        {
            try
            {
                //user must have at least Use permission to use this api
                var requiredRole = Constants.EQQRole.SettingsAdmin;
                var requiredPermission = Constants.EQQPermissionLevel.Use;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, requiredRole, requiredPermission);
                if (!hasValidPermission)
                {
                    throw new Exception(string.Format("Requires role level '{0} - {1}' for this action.",
                        Utility.GetEnumDescription(requiredRole), requiredPermission));
                }
                return  DeleteSettingQueryTypeMySQL(Id,userId);
            }
            catch (Exception e)
            {
                // Looks two levels into the inner exceptions for a SqlException, because the
                // database error reaches this point wrapped inside other exceptions.
                if (e.InnerException?.InnerException is System.Data.SqlClient.SqlException)
                {
                    // Error number 547 becomes a message saying the record is still in use. Any
                    // other number, or any other exception type, is rethrown unchanged.
                    if (((System.Data.SqlClient.SqlException)e.InnerException.InnerException).Number == 547)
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
        /// <summary>
        /// Has no permission check of its own. It is reached only from GetSettingQueryTypes, after
        /// that method has done its optional check.
        /// </summary>
        private GetSettingQueryTypesViewModel GetAllSettingQueryTypes()
        {
            try
            {
                return GetAllSettingQueryTypesMySQL();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requires Use level. It links an existing type to an existing database and refuses a
        /// duplicate link.
        /// </summary>
        public override BooleanViewModel AssignQueryType(AssignQueryTypeBindingModel model, string userId)
        {
            try
            {
                //user must have at least Use permission to use this api
                var requiredRole = Constants.EQQRole.SettingsAdmin;
                var requiredPermission = Constants.EQQPermissionLevel.Use;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, requiredRole, requiredPermission);
                if (!hasValidPermission)
                {
                    throw new Exception(string.Format("Requires role level '{0} - {1}' for this action.",
                        Utility.GetEnumDescription(requiredRole), requiredPermission));
                }
                return  AssignQueryTypeMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requires Use level. It refuses to unlink while the type is still referenced by queries
        /// in that database.
        /// </summary>
        public override BooleanViewModel UnassignQueryType(UnAssignQueryTypeBindingModel model, string userId)
        {
            try
            {
                //user must have at least Use permission to use this api
                var requiredRole = Constants.EQQRole.SettingsAdmin;
                var requiredPermission = Constants.EQQPermissionLevel.Use;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, requiredRole, requiredPermission);
                if (!hasValidPermission)
                {
                    throw new Exception(string.Format("Requires role level '{0} - {1}' for this action.",
                        Utility.GetEnumDescription(requiredRole), requiredPermission));
                }
                return UnassignQueryTypeMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the other public members, this one has no permission check. It returns every type
        /// linked to model.DatabaseId.
        /// </summary>
        public override GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabase(CommonEQQRequestModel model)
        {
            try
            {
                return GetSettingQueryTypeByDatabaseMySQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabaseMySQL(CommonEQQRequestModel model)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                // Include fetches the link rows in the same query. The Any filter keeps only types
                // with at least one link to the requested database. AsEnumerable moves the work
                // into memory, so the view-model converter, which the provider can't translate,
                // runs per row.
                var tqqTypeQueries = db.tqqtypequeries
                    .Include(e => e.tqqtypequerybydatabases)
                    .Where(a => a.tqqtypequerybydatabases.Any(i=>i.DatabaseId == model.DatabaseId))
                    .AsEnumerable()
                    .Select(f => GetSettingQueryTypeViewModelMySQL(f))
                    .ToList();
                // The converter doesn't set IsDefault, so it is set here by name membership in
                // Constants.DefaultQueryType.
                foreach (var tqqTypeQueriesViewModel in tqqTypeQueries)
                {
                    tqqTypeQueriesViewModel.IsDefault =
                        Constants.DefaultQueryType.Contains(tqqTypeQueriesViewModel.QuickQueryType);
                }

                // Returns one unpaged page. For example, 3 matching types give ItemPerPage 3,
                // TotalItems 3 and CurrentPage 1.
                return new GetSettingQueryTypesViewModel()
                {
                    Data = tqqTypeQueries,
                    ItemPerPage = tqqTypeQueries.Count,
                    TotalItems = tqqTypeQueries.Count,
                    CurrentPage = 1
                };
            }
        }
        private BooleanViewModel UnassignQueryTypeMySQL(UnAssignQueryTypeBindingModel model, string userId)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                // Looks up the type by key with its link rows loaded, so the link collection can
                // be edited and saved in this context.
                var targetQueryType = db.tqqtypequeries
                    .Include(e=>e.tqqtypequerybydatabases).Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey)
                    .FirstOrDefault();
                if (targetQueryType == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                // Converts to a view model to get the linked databases with their names. The check
                // for queries still in use further down needs the database name, not just the id.
                var settingQueryType = GetSettingQueryTypeViewModelMySQL(targetQueryType);

                // Succeeds only if the type is currently linked to model.DatabaseId. Otherwise it
                // throws "tQQDatabases is not found.".
                var targetDatabase = settingQueryType.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);
                if (targetDatabase == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }

                // Matches exec rows by type key and by SQLCatalog equal to the database's Database
                // value. The check therefore compares by name rather than by DatabaseId.
                var sqlexecs = db.tqqsqlexecs.Where(e =>
                    e.QuickQueryTypeKey == targetQueryType.QuickQueryTypeKey && e.SQLCatalog == targetDatabase.Database).AsEnumerable();
                // Count runs the query. Any matching exec row blocks the unlink, so queries of
                // that database never point at an unlinked type.
                if(sqlexecs.Count()>0)
                {
                    throw new Exception("You can not unassign selected query type which is used in some queries of current database.");
                }

                // Fetches the link row through the same context, so the entity removed from the
                // navigation collection below is the tracked one.
                var targetTypequerybydatabase = db.tqqtypequerybydatabases.FirstOrDefault(t =>
                    t.DatabaseId == targetDatabase.DatabaseId && t.QuickQueryTypeKey == settingQueryType.QuickQueryTypeKey);

                targetQueryType.tqqtypequerybydatabases.Remove(targetTypequerybydatabase);
                // SaveChanges returns the number of affected rows. The result is true when at
                // least one row changed.
                var result = db.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }
        private BooleanViewModel AssignQueryTypeMySQL(AssignQueryTypeBindingModel model, string userId)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                // Loads the type with its links, so the duplicate check below sees every current
                // link.
                var targetQueryType = db.tqqtypequeries
                    .Include(e=>e.tqqtypequerybydatabases).Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey)
                    .FirstOrDefault();
                if (targetQueryType == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                var settingQueryType = GetSettingQueryTypeViewModelMySQL(targetQueryType);

                // Refuses a second link between the same type and database, so each pair appears
                // at most once.
                var existingDatabase = settingQueryType.tQQDatabases.FirstOrDefault(e => e.DatabaseId == model.DatabaseId);
                if (existingDatabase != null)
                {
                    throw new Exception("Target query type is already being assigned.");
                }
                // The database must exist in tqqdatabases. This check runs after the duplicate
                // check, so a duplicate request fails with the duplicate message first.
                var targetDatabase = db.tqqdatabases.Where(e => e.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (targetDatabase == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }

                // Adding to the tracked type's navigation collection makes SaveChanges insert the
                // new link row.
                targetQueryType.tqqtypequerybydatabases.Add(new tqqtypequerybydatabase()
                {
                    DatabaseId = targetDatabase.DatabaseId,
                    QuickQueryTypeKey = settingQueryType.QuickQueryTypeKey
                });
                var result = db.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }
        private GetSettingQueryTypesViewModel GetAllSettingQueryTypesMySQL()
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                // Loads every type with its links and converts each one in memory. No ordering is
                // applied, so the list comes back in whatever order the store returns.
                var tqqTypeQueries = db.tqqtypequeries
                    .Include(e => e.tqqtypequerybydatabases)
                    .AsEnumerable()
                    .Select(f => GetSettingQueryTypeViewModelMySQL(f))
                    .ToList();
                foreach (var tqqTypeQueriesViewModel in tqqTypeQueries)
                {
                    tqqTypeQueriesViewModel.IsDefault =
                        Constants.DefaultQueryType.Contains(tqqTypeQueriesViewModel.QuickQueryType);
                }

                return new GetSettingQueryTypesViewModel()
                {
                    Data = tqqTypeQueries,
                    ItemPerPage = tqqTypeQueries.Count,
                    TotalItems = tqqTypeQueries.Count,
                    CurrentPage = 1
                };
            }
        }
        private BooleanViewModel DeleteSettingQueryTypeMySQL(int Id, string userId)
        {
            // Id is the QuickQueryTypeKey of the row to delete.
            using (var db = _mySQLEQQDbContext.Create())
            {
                //get exist tqqTypeQuery
                var tqqTypeQuery =
                    db.tqqtypequeries.Where(s => s.QuickQueryTypeKey == Id).FirstOrDefault();

                //make sure that tqqTypeQuery has exists
                if (tqqTypeQuery == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }

                //make default query type not allow to delete
                if(Constants.DefaultQueryType.Contains(tqqTypeQuery.QuickQueryType))
                {
                    throw new Exception("Default query type is not allowed to modify.");
                }

                db.tqqtypequeries.Remove(tqqTypeQuery);

                // True when the delete affected at least one row. A foreign-key failure here is
                // what the public method turns into the in-use message.
                var result = db.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }
        private BooleanViewModel UpdateSettingQueryTypeMySQL(UpdateSettingQueryTypeBindingModel model, string userId)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                //get exist tqqTypeQuery
                var dbModel =
                    db.tqqtypequeries.Where(s => s.QuickQueryTypeKey == model.QuickQueryTypeKey).FirstOrDefault();
                //make sure that tqqTypeQuery has exists
                if (dbModel == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                // Default types can't be renamed or toggled. The check uses the stored name, so a
                // default type can't be renamed out of the list first.
                if (Constants.DefaultQueryType.Contains(dbModel.QuickQueryType))
                {
                    throw new Exception("Default query type is not allowed to modify.");
                }
                // The uniqueness check leaves out the row itself. For example, renaming key 5 to a
                // name held by key 7 fails, while saving key 5 under its own current name passes.
                var checkExists = db.tqqtypequeries.Where(e =>
                    e.QuickQueryType.Equals(model.QuickQueryType) &&
                    e.QuickQueryTypeKey != model.QuickQueryTypeKey).ToList();
                if (checkExists.Count > 0)
                {
                    throw new Exception("Query type name already exists. Please use another one.");
                }
                dbModel.QuickQueryType = model.QuickQueryType;
                dbModel.IsActive = model.IsActive;

                // The entity was loaded and is tracked by this context. Marking it Modified makes
                // SaveChanges update all of its scalar columns.
                db.tqqtypequeries.Attach(dbModel);
                db.Entry(dbModel).State = EntityState.Modified;
                var result = db.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }
        private CreateSettingQueryTypeViewModel CreateSettingQueryTypeMySQL(CreateSettingQueryTypeBindingModel model,
            string userId)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                // Here uniqueness covers every row, since there is no existing key to leave out.
                var checkExists = db.tqqtypequeries.Where(e =>
                    e.QuickQueryType.Equals(model.QuickQueryType)).ToList();
                if (checkExists.Count > 0)
                {
                    throw new Exception("Query type name already exists. Please use another one.");
                }
                var dbModel = new tqqtypequery();
                dbModel.QuickQueryType = model.QuickQueryType;
                dbModel.IsActive = model.IsActive;

                db.tqqtypequeries.Add(dbModel);
                // The key is never set by hand. After SaveChanges the store-generated key is
                // filled in on dbModel, and that value is returned to the caller.
                db.SaveChanges();
                var result =  new CreateSettingQueryTypeViewModel()
                {
                    QuickQueryTypeKey = dbModel.QuickQueryTypeKey
                };
                return result;
            }
        }

        private GetSettingQueryTypesViewModel GetSettingQueryTypesMySQL(QueryModel model, string userId)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                // Loads the whole table and converts each row. Sorting, filtering and paging below
                // then run in memory over view models, not in SQL.
                var result = db.tqqtypequeries.AsQueryable();
                var iResult = result.ToList().Select(f => GetSettingQueryTypeViewModelMySQL(f));
                var sResult = iResult.ToList();
                foreach (var tqqTypeQueriesViewModel in sResult)
                {
                    tqqTypeQueriesViewModel.IsDefault =
                        Constants.DefaultQueryType.Contains(tqqTypeQueriesViewModel.QuickQueryType);
                }

                // The list is reassigned to the enumerable so the sort and filter steps can
                // replace it with wrapped sequences.
                iResult = sResult;
                //Ordering
                if (model.Order != null)
                {
                    // System.Linq.Dynamic.Core parses a string such as "QuickQueryType desc".
                    // FieldName must name a property of GetSettingQueryTypeViewModel.
                    iResult = iResult.AsQueryable().OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    // Without an order from the caller, rows are sorted by key ascending, so
                    // paging stays stable between calls.
                    iResult = iResult.OrderBy(s => s.QuickQueryTypeKey);
                }

                //filter data
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var whereConditions = new List<string>();
                    foreach (var item in model.Filters)
                    {
                        // Filters with a null or empty value are skipped. If every value is blank,
                        // no filtering is done.
                        if (!String.IsNullOrEmpty(item.FilterValue))
                        {
                            //Using refection to get where condition string in which values are asign to properties
                            var whereCondition = Utility.GetWhereConditionString(
                                typeof(GetSettingQueryTypeViewModel), item.FieldName, item.FilterValue);
                            whereConditions.Add(whereCondition);
                        }
                    }

                    //If match filter
                    if (whereConditions.Count > 0)
                    {
                        // Several conditions are joined with AND, so a row must match every
                        // filter. For example, two filters give "c1 AND c2", while a single
                        // condition is used as it is.
                        if (whereConditions.Count > 1)
                        {
                            var sqlQuery = string.Join(" AND ", whereConditions);
                            iResult = iResult.AsQueryable().Where(sqlQuery);
                        }
                        else
                        {
                            iResult = iResult.AsQueryable().Where(whereConditions[0]);
                        }
                    }
                }

                // The count is taken after filtering but before paging, so TotalItems reports
                // every match, not just the size of the current page.
                var totalItems = iResult.Count();

                // Page numbers start at 1. For example, Page 3 with Count 10 skips 20 rows and
                // takes rows 21 to 30. A Count of 0 gives an empty page.
                iResult = iResult
                    .Skip((model.Page - 1) * model.Count)
                    .Take(model.Count);

                var data = iResult.ToList();

                // Echoes the requested Count and Page back, so the caller's pager stays in step
                // even when the last page is short.
                return new GetSettingQueryTypesViewModel()
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };
            }
        }
        private GetSettingQueryTypeViewModel GetSettingQueryTypeMySQL(int Id, string userId)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                //get exist tqqTypeQuery
                var tqqTypeQuery =
                    db.tqqtypequeries.Include(e => e.tqqtypequerybydatabases).Where(s => s.QuickQueryTypeKey == Id).FirstOrDefault();
                //make sure that tqqTypeQuery has exists
                if (tqqTypeQuery == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }

                var result = GetSettingQueryTypeViewModelMySQL(tqqTypeQuery);
                // Set here because the converter leaves IsDefault unset.
                result.IsDefault = Constants.DefaultQueryType.Contains(result.QuickQueryType);

                return result;
            }
        }
        /// <summary>
        /// Builds the view model from the entity's key, name and active flag, plus one database
        /// view model for each link row. Each linked database is looked up by DatabaseId in a
        /// separate context and mapped with AutoMapper's static Mapper. Callers must set IsDefault
        /// themselves.
        /// </summary>
        private GetSettingQueryTypeViewModel GetSettingQueryTypeViewModelMySQL(tqqtypequery typeQuery)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                var tQQDatabases = new List<GetDatabaseViewModel>();
                foreach (var tq in typeQuery.tqqtypequerybydatabases)
                {
                    var database = db.tqqdatabases.FirstOrDefault(d => d.DatabaseId == tq.DatabaseId);
                    var tQQDatabase = Mapper.Map<GetDatabaseViewModel>(database);
                    tQQDatabases.Add(tQQDatabase);
                }
                var result = new GetSettingQueryTypeViewModel()
                {
                    QuickQueryTypeKey = typeQuery.QuickQueryTypeKey,
                    QuickQueryType = typeQuery.QuickQueryType,
                    IsActive = typeQuery.IsActive
                };
                // Appends to the view model's own tQQDatabases list, in the order of the link
                // collection.
                result.tQQDatabases.AddRange(tQQDatabases);
                return result;
            }
        }
    }
}
