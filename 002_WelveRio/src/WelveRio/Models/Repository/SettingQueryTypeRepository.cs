/*
 * Manages query types and their links to databases, on either SQL Server or MySQL. Most public
 * methods first check that the caller holds the SettingsAdmin role through
 * Helper.Utility.VerifyUserRole, at View level for reads and Use level for writes, and throw a
 * plain Exception carrying the required role if not. They then read the process-wide static
 * Helper.ConnectionSQLModel.DBSystem to pick the MSSQL or MySQL private variant, returning null
 * when it names neither. Each variant opens its own context inside a using block, so no entity or
 * tracking state outlives a single call. IsDefault is never stored: it is recomputed on every read
 * from Helper.Constants.DefaultQueryType, and that same list blocks update and delete.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using Helper = WelveRio.Helpers;
using ViewModel = WelveRio.Models.DataControllerModels;
using Model = WelveRio.Models.ModelContexts;
using Mapper = AutoMapper.Mapper;
using IRepository = WelveRio.Models.IRepository;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System.Data.SqlClient;
using System.Linq.Dynamic;
using WelveRio.Models.ModelContexts.MySQLContext;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// The SQL Server and MySQL regions repeat the same steps against differently named entity sets
    /// (tQQTypeQueries versus tqqtypequeries). Error texts use the SQL Server table names in both
    /// regions, so a caller sees identical messages whichever backend is configured. A rule changed
    /// in one region therefore changes behaviour for one backend only.
    /// </summary>
    public class SettingQueryTypeRepository : IRepository.ISettingQueryTypeRepository
    {
        /// <summary>
        /// Returns one query type by key with IsDefault filled in. A missing key surfaces as the
        /// "is not found" exception from the backend variant, not as null. Null comes back only
        /// when DBSystem names neither backend.
        /// </summary>
        public ViewModel.GetSettingQueryTypeViewModel GetSettingQueryType(int Id, string userId)
        {
            try
            {
                // Reads need only View; the create, update, delete, assign and unassign methods
                // ask for Use on the same SettingsAdmin role.
                Helper.Constants.EQQRole role = Helper.Constants.EQQRole.SettingsAdmin;
                Helper.Constants.EQQPermissionLevel permissionLevel = Helper.Constants.EQQPermissionLevel.View;
                bool isRole = Helper.Utility.VerifyUserRole(userId, role, permissionLevel);
                if (!isRole)
                {
                    // The message shows the role by its enum description and the level by its enum
                    // member name; for example, the View level prints as "View".
                    string errMsg = string.Format("Requires role level '{0} - {1}' for this action.",
                        Helper.Utility.GetEnumDescription(role),
                        permissionLevel.ToString());
                    throw new Exception(errMsg);
                }

                // DBSystem is static, so the backend is chosen on each call rather than fixed per
                // repository instance. Both branches return the same view model type, so callers
                // cannot tell which one ran.
                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return GetSettingQueryTypeMSSQL(Id, userId);
                } 
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return GetSettingQueryTypeMySQL(Id, userId);
                }

                return null;
            }
            catch (Exception e)
            {
                // "throw;" rethrows with the original stack trace, so callers receive the
                // exception from the role check or the variant unchanged.
                throw;
            }
        }
        
        /// <summary>
        /// Returns one page of query types, or every query type when model.GetAll is true.
        /// </summary>
        public ViewModel.GetSettingQueryTypesViewModel GetSettingQueryTypes(ViewModel.QueryModel model, string userId)
        {
            try
            {
                // The role check runs only when a user id is supplied; a null or empty userId
                // skips it and goes straight to the query.
                if (!string.IsNullOrEmpty(userId))
                {
                    Helper.Constants.EQQRole role = Helper.Constants.EQQRole.SettingsAdmin;
                    Helper.Constants.EQQPermissionLevel permissionLevel = Helper.Constants.EQQPermissionLevel.View;
                    bool isRole = Helper.Utility.VerifyUserRole(userId, role, permissionLevel);
                    if (!isRole)
                    {
                        string errMsg = string.Format("Requires role level '{0} - {1}' for this action.",
                            Helper.Utility.GetEnumDescription(role),
                            permissionLevel.ToString());
                        throw new Exception(errMsg);
                    }
                }
                // Get all data
                if (model.GetAll == true)
                {
                    // GetAll returns before any paging. Its result has ItemPerPage and TotalItems
                    // both equal to the row count and CurrentPage 1, and model.Page, Count, Order
                    // and Filters are ignored.
                    return GetAllSettingQueryTypes();
                }

                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return GetSettingQueryTypesMSSQL(model, userId);
                }
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return GetSettingQueryTypesMySQL(model, userId);
                }

                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Creates a query type and returns its new key. Duplicate names are rejected inside the
        /// backend variant, before anything is inserted.
        /// </summary>
        public ViewModel.CreateSettingQueryTypeViewModel CreateSettingQueryType(
            ViewModel.CreateSettingQueryTypeBindingModel model, string userId)
        {
            try
            {
                Helper.Constants.EQQRole role = Helper.Constants.EQQRole.SettingsAdmin;
                Helper.Constants.EQQPermissionLevel permissionLevel = Helper.Constants.EQQPermissionLevel.Use;
                bool isRole = Helper.Utility.VerifyUserRole(userId, role, permissionLevel);
                if (!isRole)
                {
                    string errMsg = string.Format("Requires role level '{0} - {1}' for this action.",
                        Helper.Utility.GetEnumDescription(role),
                        permissionLevel.ToString());
                    throw new Exception(errMsg);
                }

                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return CreateSettingQueryTypeMSSQL(model, userId);
                } 
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return CreateSettingQueryTypeMySQL(model, userId);
                }

                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Renames or activates/deactivates a query type. Default types and names already taken by
        /// another row are rejected in the variant.
        /// </summary>
        public ViewModel.BooleanViewModel UpdateSettingQueryType(
            ViewModel.UpdateSettingQueryTypeBindingModel model, string userId)
        {
            try
            {
                Helper.Constants.EQQRole role = Helper.Constants.EQQRole.SettingsAdmin;
                Helper.Constants.EQQPermissionLevel permissionLevel = Helper.Constants.EQQPermissionLevel.Use;
                bool isRole = Helper.Utility.VerifyUserRole(userId, role, permissionLevel);
                if (!isRole)
                {
                    string errMsg = string.Format("Requires role level '{0} - {1}' for this action.",
                        Helper.Utility.GetEnumDescription(role),
                        permissionLevel.ToString());
                    throw new Exception(errMsg);
                }

                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return UpdateSettingQueryTypeMSSQL(model, userId);
                }
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return UpdateSettingQueryTypeMySQL(model, userId);
                }

                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes a query type by key. Default types are refused in the variant, and a row still
        /// referenced elsewhere fails when the change is saved.
        /// </summary>
        public ViewModel.BooleanViewModel DeleteSettingQueryType(int Id, string userId)
        {
            try
            {
                Helper.Constants.EQQRole role = Helper.Constants.EQQRole.SettingsAdmin;
                Helper.Constants.EQQPermissionLevel permissionLevel = Helper.Constants.EQQPermissionLevel.Use;
                bool isRole = Helper.Utility.VerifyUserRole(userId, role, permissionLevel);
                if (!isRole)
                {
                    string errMsg = string.Format("Requires role level '{0} - {1}' for this action.",
                        Helper.Utility.GetEnumDescription(role),
                        permissionLevel.ToString());
                    throw new Exception(errMsg);
                }

                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return DeleteSettingQueryTypeMSSQL(Id, userId);
                }
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return DeleteSettingQueryTypeMySQL(Id, userId);
                }

                return null;
            }
            catch (Exception e)
            {
                // SaveChanges reports a store failure wrapped inside outer exceptions, so the
                // provider's SqlException is looked for two levels down. A shorter chain, or a
                // different exception type at that depth, is rethrown as is.
                if (e.InnerException != null && e.InnerException.InnerException != null &&
                    e.InnerException.InnerException is SqlException)
                {
                    SqlException x = (SqlException)e.InnerException.InnerException;
                    // Error number 547 is replaced by a message saying the record is used
                    // elsewhere; the original exception is not attached, so its details do not
                    // reach the caller. Any other SqlException number rethrows the original.
                    if (x.Number == 547)
                    {
                        throw new Exception("You cannot delete this record because it is used in other places.");
                    }
                    throw;
                }
                throw;
            }
        }

        /// <summary>
        /// Unpaged read with no role check of its own. It is reached only through
        /// GetSettingQueryTypes, after that method's optional check.
        /// </summary>
        private ViewModel.GetSettingQueryTypesViewModel GetAllSettingQueryTypes()
        {
            try
            {
                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return GetAllSettingQueryTypesMSSQL();
                }
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return GetAllSettingQueryTypesMySQL();
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Links an existing query type to an existing database so the type becomes available
        /// there. Linking an already-linked pair throws rather than returning false.
        /// </summary>
        public ViewModel.BooleanViewModel AssignQueryType(
           ViewModel.AssignQueryTypeBindingModel model, string userId)
        {
            try
            {
                Helper.Constants.EQQRole role = Helper.Constants.EQQRole.SettingsAdmin;
                Helper.Constants.EQQPermissionLevel permissionLevel = Helper.Constants.EQQPermissionLevel.Use;
                bool isRole = Helper.Utility.VerifyUserRole(userId, role, permissionLevel);
                if (!isRole)
                {
                    string errMsg = string.Format("Requires role level '{0} - {1}' for this action.",
                        Helper.Utility.GetEnumDescription(role),
                        permissionLevel.ToString());
                    throw new Exception(errMsg);
                }

                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return AssignQueryTypeMSSQL(model, userId);
                }
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return AssignQueryTypeMySQL(model, userId);
                }

                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes a query type's link to a database. The variant refuses when queries on that
        /// database still use the type.
        /// </summary>
        public ViewModel.BooleanViewModel UnassignQueryType(
           ViewModel.UnAssignQueryTypeBindingModel model, string userId)
        {
            try
            {
                Helper.Constants.EQQRole role = Helper.Constants.EQQRole.SettingsAdmin;
                Helper.Constants.EQQPermissionLevel permissionLevel = Helper.Constants.EQQPermissionLevel.Use;
                bool isRole = Helper.Utility.VerifyUserRole(userId, role, permissionLevel);
                if (!isRole)
                {
                    string errMsg = string.Format("Requires role level '{0} - {1}' for this action.",
                        Helper.Utility.GetEnumDescription(role),
                        permissionLevel.ToString());
                    throw new Exception(errMsg);
                }

                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return UnassignQueryTypeMSSQL(model, userId);
                }
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return UnassignQueryTypeMySQL(model, userId);
                }

                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists the query types linked to model.DatabaseId. Unlike the other public methods it
        /// takes no user id and performs no role check.
        /// </summary>
        public ViewModel.GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabase(
            ViewModel.CommonEQQRequestModel model)
        {
            try
            {
                if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MSSQL)
                {
                    return GetSettingQueryTypeByDatabaseMSSQL(model);
                }
                else if (Helper.ConnectionSQLModel.DBSystem == Helper.Constants.DBSystemName.MySQL)
                {
                    return GetSettingQueryTypeByDatabaseMySQL(model);
                }

                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        #region Microsoft SQL server

        #region Private methods

        private ViewModel.GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabaseMSSQL(
            ViewModel.CommonEQQRequestModel model)
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                // The Any filter runs in the database. AsEnumerable then switches to memory
                // because Mapper.Map cannot be translated into SQL. Include loads each type's
                // databases before the context is disposed at the end of the using block.
                var data = dbContext.tQQTypeQueries
                    .Include(e => e.tQQDatabases)
                    .Where(a => a.tQQDatabases.Any(i => i.DatabaseId == model.DatabaseId))
                    .AsEnumerable()
                    .Select(f => Mapper.Map<ViewModel.GetSettingQueryTypeViewModel>(f)).ToList();
                foreach (var d in data)
                {
                    // A type counts as default when its name appears in
                    // Helper.Constants.DefaultQueryType; the flag exists only on the view model.
                    d.IsDefault = Helper.Constants.DefaultQueryType.Contains(d.QuickQueryType);
                }

                ViewModel.GetSettingQueryTypesViewModel response =
                    new ViewModel.GetSettingQueryTypesViewModel();
                response.Data = data;
                // The whole result is returned as a single page. For example, 5 matching types
                // give ItemPerPage 5, TotalItems 5 and CurrentPage 1.
                response.ItemPerPage = data.Count;
                response.TotalItems = data.Count;
                response.CurrentPage = 1;
                return response;
            }
        }

        /// <summary>
        /// Unlinks a type from a database only when both exist and no saved query on that database
        /// still refers to the type.
        /// </summary>
        private ViewModel.BooleanViewModel UnassignQueryTypeMSSQL(
           ViewModel.UnAssignQueryTypeBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                // Include loads the type's database collection, so the Remove below acts on the
                // loaded link set and the change can be saved as a deleted link row.
                tQQTypeQuery targetQueryType = dbContext.tQQTypeQueries
                    .Include(e => e.tQQDatabases)
                    .Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey)
                    .FirstOrDefault();
                if (targetQueryType == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }

                tQQDatabase targetDatabase = dbContext.tQQDatabases
                    .Where(e => e.DatabaseId == model.DatabaseId)
                    .FirstOrDefault();
                if (targetDatabase == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }

                // Usage is matched on the type key together with SQLCatalog equal to the
                // database's Database value, not on DatabaseId. The matching rows are fetched and
                // then counted in memory.
                var sqlExecs = dbContext.tQQSQLExecs
                    .Where(e => e.QuickQueryTypeKey == targetQueryType.QuickQueryTypeKey &&
                                e.SQLCatalog == targetDatabase.Database)
                    .AsEnumerable();
                if (sqlExecs.Count() > 0)
                {
                    throw new Exception("You can not unassign selected query type which is used in some queries of current database.");
                }

                // If the database was not linked to this type, Remove changes nothing, SaveChanges
                // returns 0 and the result is false rather than an exception.
                targetQueryType.tQQDatabases.Remove(targetDatabase);
                bool result = dbContext.SaveChanges() > 0;
                return new ViewModel.BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Links a type to a database after confirming that the type exists, that the link is
        /// absent and that the database exists, in that order.
        /// </summary>
        private ViewModel.BooleanViewModel AssignQueryTypeMSSQL(
           ViewModel.AssignQueryTypeBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                tQQTypeQuery targetQueryType = dbContext.tQQTypeQueries
                    .Include(e => e.tQQDatabases)
                    .Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey)
                    .FirstOrDefault();
                if (targetQueryType == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }

                // The duplicate check reads the loaded collection before the database lookup. An
                // unknown DatabaseId passes this check and then fails at the not-found check
                // below.
                var relatedDatabase = targetQueryType.tQQDatabases
                    .Where(e => e.DatabaseId == model.DatabaseId)
                    .FirstOrDefault();
                if (relatedDatabase != null)
                {
                    throw new Exception("Target query type is already being assigned.");
                }

                tQQDatabase targetDatabase = dbContext.tQQDatabases
                    .Where(e => e.DatabaseId == model.DatabaseId)
                    .FirstOrDefault();
                if (targetDatabase == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }

                // Adding to the collection makes SaveChanges insert the link row. The count it
                // returns is then at least 1, so a successful link yields true.
                targetQueryType.tQQDatabases.Add(targetDatabase);
                bool result = dbContext.SaveChanges() > 0;
                return new ViewModel.BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Unpaged list of every query type with its linked databases loaded before mapping.
        /// </summary>
        private ViewModel.GetSettingQueryTypesViewModel GetAllSettingQueryTypesMSSQL()
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                var data = dbContext.tQQTypeQueries.Include(e => e.tQQDatabases)
                    .AsEnumerable()
                    .Select(f => Mapper.Map<ViewModel.GetSettingQueryTypeViewModel>(f)).ToList();
                foreach (var d in data)
                {
                    d.IsDefault = Helper.Constants.DefaultQueryType.Contains(d.QuickQueryType);
                }

                ViewModel.GetSettingQueryTypesViewModel response =
                    new ViewModel.GetSettingQueryTypesViewModel();
                response.Data = data;
                response.ItemPerPage = data.Count;
                response.TotalItems = data.Count;
                response.CurrentPage = 1;
                return response;
            }
        }

        /// <summary>
        /// Default types can never be deleted. A row still referenced elsewhere fails at
        /// SaveChanges, and DeleteSettingQueryType turns that failure into a readable message.
        /// </summary>
        private ViewModel.BooleanViewModel DeleteSettingQueryTypeMSSQL(int Id, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                tQQTypeQuery dbEntry = dbContext.tQQTypeQueries.FirstOrDefault(s => s.QuickQueryTypeKey == Id);
                if (dbEntry == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                if (Helper.Constants.DefaultQueryType.Contains(dbEntry.QuickQueryType))
                {
                    throw new Exception("Default query type is not allowed to modify.");
                }
                dbContext.tQQTypeQueries.Remove(dbEntry);
                bool result = dbContext.SaveChanges() > 0;
                return new ViewModel.BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Updates only QuickQueryType and IsActive; every other column keeps its stored value.
        /// </summary>
        private ViewModel.BooleanViewModel UpdateSettingQueryTypeMSSQL(
            ViewModel.UpdateSettingQueryTypeBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                tQQTypeQuery targetEntity =
                    dbContext.tQQTypeQueries.FirstOrDefault(s => s.QuickQueryTypeKey == model.QuickQueryTypeKey);
                if (targetEntity == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                // The default check uses the stored name, read before it is overwritten below.
                if (Helper.Constants.DefaultQueryType.Contains(targetEntity.QuickQueryType))
                {
                    throw new Exception("Default query type is not allowed to modify.");
                }

                // Name uniqueness excludes the row being updated, so a type can be saved under its
                // own current name. Example: with key 4 "Sales" and key 7 "Stock", renaming key 7
                // to "Sales" finds key 4 and throws, while renaming key 7 to "Stock" finds
                // nothing.
                var relatedEntities =
                    dbContext.tQQTypeQueries.Where(e => e.QuickQueryType.Equals(model.QuickQueryType)
                        && e.QuickQueryTypeKey != model.QuickQueryTypeKey).ToList();
                if (relatedEntities.Count > 0)
                {
                    throw new Exception("Query type name already exists. Please use another one.");
                }

                targetEntity.QuickQueryType = model.QuickQueryType;
                targetEntity.IsActive = model.IsActive;

                // The entity is already tracked from the query above. Setting its state to
                // Modified marks every property changed, so an UPDATE is sent even when the values
                // are unchanged, and the result is then true.
                dbContext.tQQTypeQueries.Attach(targetEntity);
                dbContext.Entry(targetEntity).State = EntityState.Modified;
                bool result = dbContext.SaveChanges() > 0;
                return new ViewModel.BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Inserts a new query type after checking that no row of any key already has the requested
        /// name.
        /// </summary>
        private ViewModel.CreateSettingQueryTypeViewModel CreateSettingQueryTypeMSSQL(
            ViewModel.CreateSettingQueryTypeBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                // The name check and the insert are separate steps on the same context. Only rows
                // already saved with that name are detected.
                var relatedEntities =
                    dbContext.tQQTypeQueries.Where(e => e.QuickQueryType.Equals(model.QuickQueryType)).ToList();
                if (relatedEntities.Count > 0)
                {
                    throw new Exception("Query type name already exists. Please use another one.");
                }

                tQQTypeQuery newEntity = new tQQTypeQuery();
                newEntity.QuickQueryType = model.QuickQueryType;
                newEntity.IsActive = model.IsActive;
                dbContext.tQQTypeQueries.Add(newEntity);
                // The return count is not checked; a failed insert throws instead. The key is read
                // only after SaveChanges, so a key generated by the database on insert is the one
                // returned.
                dbContext.SaveChanges();
                return new ViewModel.CreateSettingQueryTypeViewModel
                {
                    QuickQueryTypeKey = newEntity.QuickQueryTypeKey
                };
            }
        }

        /// <summary>
        /// Builds one page of query types from the complete table after in-memory ordering and
        /// filtering.
        /// </summary>
        private ViewModel.GetSettingQueryTypesViewModel GetSettingQueryTypesMSSQL(ViewModel.QueryModel model, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                var entities = dbContext.tQQTypeQueries.AsQueryable();
                // The whole table is loaded and mapped in memory. Ordering, filtering and paging
                // below all run through System.Linq.Dynamic over view models, so field names in
                // Order and Filters must be GetSettingQueryTypeViewModel properties, not column
                // names.
                var baseSelections = entities.AsEnumerable()
                    .Select(f => Mapper.Map<ViewModel.GetSettingQueryTypeViewModel>(f));

                // Materialising is required here. The mapped Select is lazy, and enumerating it
                // again would build fresh view models without the IsDefault values set in this
                // loop. Reassigning baseSelections to the list keeps later steps on these same
                // objects, so IsDefault can also be sorted and filtered on.
                var tempList = baseSelections.ToList();
                foreach (var d in tempList)
                {
                    d.IsDefault = Helper.Constants.DefaultQueryType.Contains(d.QuickQueryType);
                }
                baseSelections = tempList;

                // Ordering
                if (model.Order != null)
                {
                    // The dynamic ordering string is the field name, a space and the direction;
                    // for example, FieldName "QuickQueryType" with Type "desc" gives
                    // "QuickQueryType desc". Without an Order the list is sorted by key ascending,
                    // so the page contents stay stable between requests.
                    baseSelections = baseSelections.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    baseSelections = baseSelections.OrderBy(s => s.QuickQueryTypeKey);
                }

                // generate where statements
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> wheres = new List<string>();
                    foreach (var item in model.Filters)
                    {
                        // Filters whose FilterValue is null or empty are skipped. Each remaining
                        // filter becomes a dynamic predicate string built by
                        // GetWhereConditionString against the view model type.
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            string a = Helper.Utility.GetWhereConditionString(
                                typeof(ViewModel.GetSettingQueryTypeViewModel), item.FieldName, item.FilterValue);
                            wheres.Add(a);
                        }
                    }

                    if (wheres.Count > 0)
                    {
                        // Several predicates are joined with " AND ", so a row must match every
                        // filter; for example, conditions A and B become "A AND B".
                        if (wheres.Count > 1)
                        {
                            string b = String.Join(" AND ", wheres);
                            baseSelections = baseSelections.Where(b);
                        }
                        else
                        {
                            baseSelections = baseSelections.Where(wheres[0]);
                        }
                    }
                }

                // TotalItems is counted after filtering but before paging, so it covers every
                // matching row, not just this page.
                var totalItems = baseSelections.Count();

                // Page is 1-based: Page 3 with Count 10 skips 20 rows and takes the next 10. A
                // page past the end returns an empty Data list while TotalItems is unchanged.
                baseSelections = baseSelections.Skip((model.Page - 1) * model.Count).Take(model.Count);

                var newTempList = baseSelections.ToList();

                ViewModel.GetSettingQueryTypesViewModel response =
                    new ViewModel.GetSettingQueryTypesViewModel();
                response.Data = newTempList;
                // ItemPerPage echoes the requested Count, not the number of rows returned, which
                // is smaller on a partial last page.
                response.ItemPerPage = model.Count;
                response.TotalItems = totalItems;
                response.CurrentPage = model.Page;
                return response;   
            }
        }

        /// <summary>
        /// Loads one type with its linked databases and maps it. A missing key throws instead of
        /// returning null.
        /// </summary>
        private ViewModel.GetSettingQueryTypeViewModel GetSettingQueryTypeMSSQL(int Id, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = new SQLServerEQQueryEntities())
            {
                tQQTypeQuery entity = dbContext.tQQTypeQueries
                    .Include(e => e.tQQDatabases)
                    .Where(s => s.QuickQueryTypeKey == Id).FirstOrDefault();
                if (entity == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                var response = Mapper.Map<ViewModel.GetSettingQueryTypeViewModel>(entity);
                // IsDefault is taken from the mapped name, so it matches the rule the update and
                // delete methods apply to the stored name.
                response.IsDefault = Helper.Constants.DefaultQueryType.Contains(response.QuickQueryType);

                return response;
            }
        }

        #endregion Private methods

        #endregion Microsoft SQL server

        #region MySQL

        #region Private methods

        /// <summary>
        /// Same steps as the SQL Server variant, over the MySQL context's tqqtypequeries and
        /// tqqdatabases sets. AsEnumerable moves mapping into memory after the database-side Any
        /// filter.
        /// </summary>
        private ViewModel.GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabaseMySQL(
            ViewModel.CommonEQQRequestModel model)
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                var data = dbContext.tqqtypequeries
                    .Include(e => e.tqqdatabases)
                    .Where(a => a.tqqdatabases.Any(i => i.DatabaseId == model.DatabaseId))
                    .AsEnumerable()
                    .Select(f => Mapper.Map<ViewModel.GetSettingQueryTypeViewModel>(f)).ToList();
                foreach (var d in data)
                {
                    d.IsDefault = Helper.Constants.DefaultQueryType.Contains(d.QuickQueryType);
                }

                ViewModel.GetSettingQueryTypesViewModel response =
                    new ViewModel.GetSettingQueryTypesViewModel();
                response.Data = data;
                // The result is one page holding every match, so ItemPerPage and TotalItems are
                // both the match count and CurrentPage is 1.
                response.ItemPerPage = data.Count;
                response.TotalItems = data.Count;
                response.CurrentPage = 1;
                return response;
            }
        }

        /// <summary>
        /// Mirrors the SQL Server unassign. It refuses while tqqsqlexecs rows still reference the
        /// type under this database's catalog name, and its error texts keep the SQL Server table
        /// names.
        /// </summary>
        private ViewModel.BooleanViewModel UnassignQueryTypeMySQL(
           ViewModel.UnAssignQueryTypeBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                tqqtypequery targetQueryType = dbContext.tqqtypequeries
                    .Include(e => e.tqqdatabases)
                    .Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey)
                    .FirstOrDefault();
                if (targetQueryType == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }

                tqqdatabase targetDatabase = dbContext.tqqdatabases
                    .Where(e => e.DatabaseId == model.DatabaseId)
                    .FirstOrDefault();
                if (targetDatabase == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }

                // As in the SQL Server variant, usage is matched on the database's Database value
                // against SQLCatalog together with the type key, and the rows are counted in
                // memory.
                var sqlExecs = dbContext.tqqsqlexecs
                    .Where(e => e.QuickQueryTypeKey == targetQueryType.QuickQueryTypeKey &&
                                e.SQLCatalog == targetDatabase.Database)
                    .AsEnumerable();
                if (sqlExecs.Count() > 0)
                {
                    throw new Exception("You can not unassign selected query type which is used in some queries of current database.");
                }

                // An unlinked pair makes Remove a no-op, so SaveChanges returns 0 and the result
                // is false.
                targetQueryType.tqqdatabases.Remove(targetDatabase);
                bool result = dbContext.SaveChanges() > 0;
                return new ViewModel.BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Mirrors the SQL Server assign: type lookup, duplicate-link check on the loaded
        /// collection, then database lookup.
        /// </summary>
        private ViewModel.BooleanViewModel AssignQueryTypeMySQL(
           ViewModel.AssignQueryTypeBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                tqqtypequery targetQueryType = dbContext.tqqtypequeries
                    .Include(e => e.tqqdatabases)
                    .Where(e => e.QuickQueryTypeKey == model.QuickQueryTypeKey)
                    .FirstOrDefault();
                if (targetQueryType == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }

                // An unknown DatabaseId passes this check because the collection has no such
                // entry, and it then fails at the not-found check below.
                var relatedDatabase = targetQueryType.tqqdatabases
                    .Where(e => e.DatabaseId == model.DatabaseId)
                    .FirstOrDefault();
                if (relatedDatabase != null)
                {
                    throw new Exception("Target query type is already being assigned.");
                }

                tqqdatabase targetDatabase = dbContext.tqqdatabases
                    .Where(e => e.DatabaseId == model.DatabaseId)
                    .FirstOrDefault();
                if (targetDatabase == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }

                // The new collection entry is saved as a link row, giving a count of at least 1
                // and a true result.
                targetQueryType.tqqdatabases.Add(targetDatabase);
                bool result = dbContext.SaveChanges() > 0;
                return new ViewModel.BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Unpaged list of every MySQL query type, returned as a single page with CurrentPage 1.
        /// </summary>
        private ViewModel.GetSettingQueryTypesViewModel GetAllSettingQueryTypesMySQL()
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                var data = dbContext.tqqtypequeries.Include(e => e.tqqdatabases)
                   .AsEnumerable()
                   .Select(f => Mapper.Map<ViewModel.GetSettingQueryTypeViewModel>(f)).ToList();
                foreach (var d in data)
                {
                    d.IsDefault = Helper.Constants.DefaultQueryType.Contains(d.QuickQueryType);
                }

                ViewModel.GetSettingQueryTypesViewModel response =
                    new ViewModel.GetSettingQueryTypesViewModel();
                response.Data = data;
                response.ItemPerPage = data.Count;
                response.TotalItems = data.Count;
                response.CurrentPage = 1;
                return response;
            }
        }

        /// <summary>
        /// The failure translation in DeleteSettingQueryType looks only for an SqlException two
        /// levels down. A reference failure raised here reaches the caller without that message
        /// unless its chain holds one.
        /// </summary>
        private ViewModel.BooleanViewModel DeleteSettingQueryTypeMySQL(int Id, string userId)
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                tqqtypequery dbEntry = dbContext.tqqtypequeries.FirstOrDefault(s => s.QuickQueryTypeKey == Id);
                if (dbEntry == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                // The same DefaultQueryType list guards both backends, so a default name can be
                // deleted on neither.
                if (Helper.Constants.DefaultQueryType.Contains(dbEntry.QuickQueryType))
                {
                    throw new Exception("Default query type is not allowed to modify.");
                }
                dbContext.tqqtypequeries.Remove(dbEntry);
                bool result = dbContext.SaveChanges() > 0;
                return new ViewModel.BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Mirrors the SQL Server update: default check on the stored name, a name check that
        /// excludes the row itself, then both fields written.
        /// </summary>
        private ViewModel.BooleanViewModel UpdateSettingQueryTypeMySQL(
            ViewModel.UpdateSettingQueryTypeBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                tqqtypequery targetEntity =
                    dbContext.tqqtypequeries.FirstOrDefault(s => s.QuickQueryTypeKey == model.QuickQueryTypeKey);
                if (targetEntity == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                if (Helper.Constants.DefaultQueryType.Contains(targetEntity.QuickQueryType))
                {
                    throw new Exception("Default query type is not allowed to modify.");
                }

                var relatedEntities =
                    dbContext.tqqtypequeries.Where(e => e.QuickQueryType.Equals(model.QuickQueryType)
                        && e.QuickQueryTypeKey != model.QuickQueryTypeKey).ToList();
                if (relatedEntities.Count > 0)
                {
                    throw new Exception("Query type name already exists. Please use another one.");
                }

                targetEntity.QuickQueryType = model.QuickQueryType;
                targetEntity.IsActive = model.IsActive;

                // Marking the tracked entity Modified forces an UPDATE of every property, so an
                // unchanged save still counts as a success.
                dbContext.tqqtypequeries.Attach(targetEntity);
                dbContext.Entry(targetEntity).State = EntityState.Modified;
                bool result = dbContext.SaveChanges() > 0;
                return new ViewModel.BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Mirrors the SQL Server create: reject an existing name, insert, then return the key.
        /// </summary>
        private ViewModel.CreateSettingQueryTypeViewModel CreateSettingQueryTypeMySQL(
            ViewModel.CreateSettingQueryTypeBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                var relatedEntities =
                    dbContext.tqqtypequeries.Where(e => e.QuickQueryType.Equals(model.QuickQueryType)).ToList();
                if (relatedEntities.Count > 0)
                {
                    throw new Exception("Query type name already exists. Please use another one.");
                }

                tqqtypequery newEntity = new tqqtypequery();
                newEntity.QuickQueryType = model.QuickQueryType;
                newEntity.IsActive = model.IsActive;
                dbContext.tqqtypequeries.Add(newEntity);
                // The key is read after SaveChanges, so a value generated by the database on
                // insert is what the caller receives.
                dbContext.SaveChanges();
                return new ViewModel.CreateSettingQueryTypeViewModel
                {
                    QuickQueryTypeKey = newEntity.QuickQueryTypeKey
                };
            }
        }

        /// <summary>
        /// Paged list for MySQL, with the same ordering, filtering and paging rules as the SQL
        /// Server variant.
        /// </summary>
        private ViewModel.GetSettingQueryTypesViewModel GetSettingQueryTypesMySQL(ViewModel.QueryModel model, string userId)
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                var entities = dbContext.tqqtypequeries.AsQueryable();
                // ToList loads the whole table here, as AsEnumerable does in the SQL Server
                // variant; every later step runs over in-memory view models.
                var baseSelections = entities.ToList()
                    .Select(f => Mapper.Map<ViewModel.GetSettingQueryTypeViewModel>(f));

                // The list keeps the objects whose IsDefault is set below. Re-enumerating the lazy
                // Select would produce new view models without it.
                var tempList = baseSelections.ToList();
                foreach (var d in tempList)
                {
                    d.IsDefault = Helper.Constants.DefaultQueryType.Contains(d.QuickQueryType);
                }
                baseSelections = tempList;

                // Ordering
                if (model.Order != null)
                {
                    // The direction comes from Order.Type, for example "QuickQueryTypeKey asc";
                    // with no Order the list is sorted by key ascending.
                    baseSelections = baseSelections.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    baseSelections = baseSelections.OrderBy(s => s.QuickQueryTypeKey);
                }

                // generate where statements
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> wheres = new List<string>();
                    foreach (var item in model.Filters)
                    {
                        // Empty filter values are ignored, so a filter list holding only empty
                        // values leaves the list unfiltered.
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            string a = Helper.Utility.GetWhereConditionString(
                                typeof(ViewModel.GetSettingQueryTypeViewModel), item.FieldName, item.FilterValue);
                            wheres.Add(a);
                        }
                    }

                    if (wheres.Count > 0)
                    {
                        if (wheres.Count > 1)
                        {
                            string b = String.Join(" AND ", wheres);
                            baseSelections = baseSelections.Where(b);
                        }
                        else
                        {
                            baseSelections = baseSelections.Where(wheres[0]);
                        }
                    }
                }

                // Counted after filtering and before Skip/Take, so TotalItems lets the caller
                // compute the page count, for example 23 matches at Count 10 giving 3 pages.
                var totalItems = baseSelections.Count();

                // With Page 1 nothing is skipped; with Page 2 and Count 10 rows 11 to 20 are
                // returned.
                baseSelections = baseSelections.Skip((model.Page - 1) * model.Count).Take(model.Count);

                var newTempList = baseSelections.ToList();

                ViewModel.GetSettingQueryTypesViewModel response =
                    new ViewModel.GetSettingQueryTypesViewModel();
                response.Data = newTempList;
                response.ItemPerPage = model.Count;
                response.TotalItems = totalItems;
                response.CurrentPage = model.Page;
                return response;
            }
        }

        /// <summary>
        /// Loads one MySQL type with its databases and maps it; a missing key throws with the SQL
        /// Server table name in the message.
        /// </summary>
        private ViewModel.GetSettingQueryTypeViewModel GetSettingQueryTypeMySQL(int Id, string userId)
        {
            using (MySQLEQQueryEntities dbContext = new MySQLEQQueryEntities())
            {
                tqqtypequery entity = dbContext.tqqtypequeries
                    .Include(e => e.tqqdatabases)
                    .Where(s => s.QuickQueryTypeKey == Id).FirstOrDefault();
                if (entity == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }
                var response = Mapper.Map<ViewModel.GetSettingQueryTypeViewModel>(entity);
                // The default flag follows the mapped name, the same rule the list methods use.
                response.IsDefault = Helper.Constants.DefaultQueryType.Contains(response.QuickQueryType);

                return response;
            }
        }

        #endregion Private methods

        #endregion MySQL
    }
}
