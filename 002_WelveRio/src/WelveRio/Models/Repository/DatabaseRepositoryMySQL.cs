/*
 * Manages the catalogue of registered MySQL client databases (the tqqdatabase rows) for listing,
 * viewing, creating, updating and deleting. Each public override first checks the caller's role
 * through the utility wrapper and applies any license or server-instance rule, then hands off to a
 * private MySQL method. Each private method opens its own short-lived context from the context
 * factory. Raw stored procedures go through the query executor outside that context. Direct
 * MySqlConnection work (reachability, schema lookups, grants) is done on connection strings that
 * always name EQQuery as the initial database. Listing loads every row into memory before
 * ordering, filtering and paging with Dynamic LINQ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Configuration;
using MySql.Data.MySqlClient;
using System.Data;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts;
using AutoMapper;
using WelveRio.Properties;
using static WelveRio.Helpers.Constants;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// MySQL implementation of the database repository; the public overrides keep the role and
    /// license rules and the private "MySQL" methods hold the data access.
    /// </summary>
    public class DatabaseRepositoryMySQL : DatabaseRepositoryBase
    {
        /// <summary>
        /// Factory for EF contexts; every private method calls Create() inside a using block, so no
        /// context is shared between calls.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;
        /// <summary>
        /// Supplies role verification and foreign-key verification used by the public entry points
        /// and by creation.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;
        /// <summary>
        /// Used only to ask whether activating one more database would exceed the license's
        /// database limit.
        /// </summary>
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;
        /// <summary>
        /// Performs connection checks, grants and certificate execution against the target MySQL
        /// server.
        /// </summary>
        private readonly IDatabaseRepositoryMySQLHelper _repositoryMySQLHelper;
        /// <summary>
        /// Runs raw stored-procedure calls and non-queries that are not part of the EF change
        /// tracking.
        /// </summary>
        private readonly IQueryExecutor _executor;

        /// <summary>
        /// All dependencies are stored as given; nothing here opens a connection or validates them.
        /// </summary>
        public DatabaseRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext, IUtilityWrapper utilityWrapper, ILicenseHelperWrapper licenseHelperWrapper, IDatabaseRepositoryMySQLHelper repositoryMySQLHelper, IQueryExecutor executor)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
            _licenseHelperWrapper = licenseHelperWrapper;
            _repositoryMySQLHelper = repositoryMySQLHelper;
            _executor = executor;
        }

        /// <summary>
        /// Returns one database's settings, requiring SettingsAdmin at View level before any lookup
        /// is made.
        /// </summary>
        public override GetDatabaseViewModel GetSettingDatabase(int Id, string userId)
        {
            // The catch only rethrows, so permission and not-found exceptions reach the caller
            // unchanged.
            try
            {
                // Check role-level permissions
                EQQRole roleRequire = EQQRole.SettingsAdmin;
                // View level is enough for reads; the create, update and delete methods require
                // Use instead.
                EQQPermissionLevel permissionRequire = EQQPermissionLevel.View;

                // Denied access surfaces as an exception rather than a null or empty result.
                bool isHasPermisson = _utilityWrapper.VerifyUserRole(userId, roleRequire, permissionRequire);

                if (!isHasPermisson)
                {
                    // The role text comes from the enum's description, the permission text from
                    // its plain name, giving e.g. "Requires role level '<role description> - View'
                    // for this action."
                    string roleRequireDescription = roleRequire.GetEnumDescription().ToString();
                    string permissionRequireDescription = permissionRequire.ToString();

                    string mesException = string.Format("Requires role level '{0} - {1}' for this action.",
                                                        roleRequireDescription,
                                                        permissionRequireDescription);
                    throw new Exception(mesException);
                }

                // Only reached after the permission check passes.
                return GetSettingDatabaseMySQL(Id, userId);
            }
            catch (Exception)
            {
                // Bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Same lookup as GetSettingDatabase but with no user and no role check.
        /// </summary>
        public override GetDatabaseViewModel GetDatabaseForAnonymous(int Id)
        {
            try
            {
                return GetDatabaseForAnonymousMySQL(Id);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns every database unpaged; it performs no permission check of its own.
        /// </summary>
        public GetDatabasesViewModel GetAllDatabases()
        {
            try
            {
                return GetAllDatabasesMySQL();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Paged, filtered and sorted listing; the role check runs only when a userId is supplied,
        /// so an empty or null userId skips it.
        /// </summary>
        public override GetDatabasesViewModel GetDatabases(QueryModel model, string userId)
        {
            try
            {
                // Check role-level permissions
                if (!string.IsNullOrEmpty(userId))
                {
                    // Same SettingsAdmin/View requirement as the single-item read.
                    EQQRole roleRequire = EQQRole.SettingsAdmin;
                    EQQPermissionLevel permissionRequire = EQQPermissionLevel.View;

                    bool isHasPermisson = _utilityWrapper.VerifyUserRole(userId, roleRequire, permissionRequire);

                    if (!isHasPermisson)
                    {
                        string roleRequireDescription = roleRequire.GetEnumDescription().ToString();
                        string permissionRequireDescription = permissionRequire.ToString();

                        string mesException = string.Format("Requires role level '{0} - {1}' for this action.",
                                                            roleRequireDescription,
                                                            permissionRequireDescription);
                        throw new Exception(mesException);
                    }
                }

                // GetAll bypasses ordering, filtering and paging and returns all rows as a single
                // page.
                if (model.GetAll)
                {
                    return GetAllDatabases();
                }
                else
                {
                    // Passes the paging, ordering and filter settings from model through
                    // unchanged.
                    return GetDatabasesMySQL(model, userId);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Registers a new database after the role, license and server-instance rules pass; the
        /// checks run in that order and the first failure throws.
        /// </summary>
        public override CreateDatabaseViewModel CreateDatabase(CreateDatabaseBindingModel model, string userId)
        {
            try
            {
                EQQRole roleRequire = EQQRole.SettingsAdmin;
                // Write operations require Use level on SettingsAdmin.
                EQQPermissionLevel permissionRequire = EQQPermissionLevel.Use;

                bool isHasPermisson = _utilityWrapper.VerifyUserRole(userId, roleRequire, permissionRequire);
                if (!isHasPermisson)
                {
                    string roleRequireDescription = roleRequire.GetEnumDescription().ToString();
                    string permissionRequireDescription = permissionRequire.ToString();

                    string mesException = string.Format("Requires role level '{0} - {1}' for this action.",
                                                        roleRequireDescription,
                                                        permissionRequireDescription);
                    throw new Exception(mesException);
                }

                // Make sure that license database exceed
                if (model.IsActive && !model.Database.Equals("EQQDemo"))
                {
                    // Only consulted when the new database starts active and is not EQQDemo;
                    // inactive databases and EQQDemo never count against the license here.
                    bool isExceed = _licenseHelperWrapper.IsExceedDatabase();
                    if (isExceed)
                    {
                        throw new Exception("Number of active databases is exceeded license limitation.");
                    }
                }

                // Both instance names are trimmed and upper-cased, so "db1:3306 " and "DB1:3306"
                // match; any other instance is refused.
                if (!model.UsingServerInstance.Trim().ToUpper().Equals(model.ServerInstance.Trim().ToUpper()))
                {
                    throw new Exception(string.Format("You only can access to databases on {0} server.", 
                                            model.UsingServerInstance));
                }

                // Reached only when all three checks pass.
                return CreateDatabaseMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Updates an existing registration after a SettingsAdmin/Use check; the license and server
        /// rules live in UpdateDatabaseMySQL because they need the stored row.
        /// </summary>
        public override BooleanViewModel UpdateDatabase(UpdateDatabaseBindingModel model, string userId)
        {
            try
            {
                EQQRole roleRequire = EQQRole.SettingsAdmin;
                EQQPermissionLevel permissionRequire = EQQPermissionLevel.Use;

                bool isHasPermisson = _utilityWrapper.VerifyUserRole(userId, roleRequire, permissionRequire);
                if (!isHasPermisson)
                {
                    string roleRequireDescription = roleRequire.GetEnumDescription().ToString();
                    string permissionRequireDescription = permissionRequire.ToString();

                    string mesException = string.Format("Requires role level '{0} - {1}' for this action.",
                                                        roleRequireDescription,
                                                        permissionRequireDescription);
                    throw new Exception(mesException);
                }

                // Returns false rather than throwing when certificate execution reports failure.
                return UpdateDatabaseMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes a registration after a SettingsAdmin/Use check, translating one nested database
        /// error into a friendlier message.
        /// </summary>
        public override BooleanViewModel DeleteDatabase(DeleteDatabaseBindingModel model, string userId)
        {
            try
            {
                // Same Use-level requirement as create and update.
                EQQRole roleRequire = EQQRole.SettingsAdmin;
                EQQPermissionLevel permissionRequire = EQQPermissionLevel.Use;

                bool isHasPermisson = _utilityWrapper.VerifyUserRole(userId, roleRequire, permissionRequire);
                if (!isHasPermisson)
                {
                    string roleRequireDescription = roleRequire.GetEnumDescription().ToString();
                    string permissionRequireDescription = permissionRequire.ToString();

                    string mesException = string.Format("Requires role level '{0} - {1}' for this action.",
                                                        roleRequireDescription,
                                                        permissionRequireDescription);
                    throw new Exception(mesException);
                }

                // Any exception from the delete flow falls into the catch below for inspection.
                return DeleteDatabaseMySQL(model, userId);
            }
            catch (Exception ex)
            {
                // Looks two levels into InnerException for a System.Data.SqlClient.SqlException;
                // any other shape is rethrown untouched.
                if (ex.InnerException != null && ex.InnerException.InnerException != null &&
                    ex.InnerException.InnerException is System.Data.SqlClient.SqlException)
                {
                    // Code of exception when not allow delete because of foreign key constraint conflict
                    if (((System.Data.SqlClient.SqlException)(ex.InnerException.InnerException)).Number == 547)
                    {
                        // Error number 547 is turned into a user-readable message; other numbers
                        // are rethrown as is.
                        throw new Exception("You cannot delete this record because it is used in other places.");
                    }
                    else
                    {
                        // Bare throw keeps the original exception and stack trace.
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
        /// Lists the distinct server instances of active databases; no role check is applied.
        /// </summary>
        public override GetServerInstancesViewModel GetServerInstances()
        {
            try
            {
                return GetServerInstancesMySQL();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds one entry per distinct ServerInstance among active rows, sorted by instance name.
        /// </summary>
        private GetServerInstancesViewModel GetServerInstancesMySQL()
        {
            using (MySQLEQQueryEntities _context = _mySQLEQQDbContext.Create())
            {
                // Grouping by ServerInstance and taking the first row of each group yields each
                // instance once; inactive rows are excluded before grouping, so an instance with
                // only inactive databases is not listed.
                List<string> serverInstances = (from s in _context.tqqdatabases
                                                where s.IsActive
                                                group s by s.ServerInstance into g
                                                select g.FirstOrDefault() into s
                                                orderby s.ServerInstance
                                                select s.ServerInstance).ToList();

                // Wraps each instance string in its own view model; an empty result gives an empty
                // Data list, not null.
                List<GetServerInstanceViewModel> instances = new List<GetServerInstanceViewModel>();
                foreach (var instance in serverInstances)
                {
                    instances.Add(new GetServerInstanceViewModel() { ServerInstance = instance });
                }

                GetServerInstancesViewModel data = new GetServerInstancesViewModel()
                {
                    Data = instances
                };

                return data;
            }
        }

        /// <summary>
        /// Removes a registration: verifies the row exists, proves the caller's credentials reach
        /// the server, clears login history, then calls the removal procedure.
        /// </summary>
        private BooleanViewModel DeleteDatabaseMySQL(DeleteDatabaseBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities _context = _mySQLEQQDbContext.Create())
            {
                // The row must exist before any connection attempt; otherwise a not-found
                // exception is thrown.
                tqqdatabase deletedObj = _context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (deletedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabase"));
                }

                // "host:3307" gives server "host" and port "3307"; "host" alone gives an empty
                // port, which BuildConnectionString then leaves unset.
                string[] strs = model.ServerInstance.Split(':');
                // Split always returns at least one element, so this branch always takes strs[0].
                string server = strs.Length > 0 ? strs[0] : string.Empty;
                string port = strs.Length > 1 ? strs[1] : string.Empty;

                // Uses the credentials supplied in the request, not stored ones, to reach the
                // server.
                string connectionString = BuildConnectionString(server, port, model.SQLServerUser, model.SQLServerPassword);
                // The settings are named after the database being removed and use the MySQL
                // provider name.
                ConnectionStringSettings connectionStringSettings = new ConnectionStringSettings(model.Database,
                                                                                                    connectionString,
                                                                                                    "MySql.Data.MySqlClient");
                // A failed open (bad credentials, unreachable server) stops the delete before
                // anything is changed.
                if (!_repositoryMySQLHelper.CheckConnectionStringSettings(connectionStringSettings))
                {
                    throw new Exception(
                        "Cannot connect to database. Please make sure username or password entered correctly or database exists.");
                }

                //Clean up login history
                List<tqqloginhistory> loginHistories = _context.tqqloginhistories.Where(a => a.DatabaseId == deletedObj.DatabaseId).ToList();
                // Login history rows for this database are removed and saved first, in their own
                // SaveChanges, before the stored procedure runs.
                _context.tqqloginhistories.RemoveRange(loginHistories);
                _context.SaveChanges();

                // Remove all views & queries created by tQQ

                var query = string.Format("call {0} (@MyDatabaseId)", "pQQRemoveViewAndQuery");

                // The database id is passed as a parameter rather than formatted into the call
                // text.
                var parameters = new MySqlParameter[]
                {
                    new MySqlParameter
                    {
                        ParameterName = "@MyDatabaseId",
                        Value = deletedObj.DatabaseId
                    }
                };

                // The procedure result list is not inspected; success is judged only by the check
                // below.
                List<object> objResult = _executor.ExecuteStoredProcedure<object>(query, parameters);
                // This method never removes the tqqdatabase row itself; it reports success only if
                // a fresh query no longer finds that row after the procedure call.
                bool isSuccessful = _context.tqqdatabases.Where(e => e.DatabaseId == model.DatabaseId).FirstOrDefault() == null;

                return new BooleanViewModel(isSuccessful);
            }
        }

        /// <summary>
        /// Applies an update: guards against editing the caller's current database, checks license
        /// and server, runs certificate setup, then overwrites the stored row.
        /// </summary>
        private BooleanViewModel UpdateDatabaseMySQL(UpdateDatabaseBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities _context = _mySQLEQQDbContext.Create())
            {
                // UsingDatabaseId identifies the database the caller is working in; it must exist
                // or the update throws.
                tqqdatabase usingObj = _context.tqqdatabases.Where(e => e.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                if (usingObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }
                else
                {
                    // Refuses when the target database name equals the current one (case-sensitive
                    // comparison), so a caller cannot edit the database they are using.
                    if (model.Database.Equals(usingObj.Database))
                    {
                        throw new Exception("Cannot update database that you are using.");
                    }
                }

                // Mapping to a temporary entity is used here only to obtain the DatabaseId to look
                // up.
                tqqdatabase updatedObj = Mapper.Map<tqqdatabase>(model);

                // The stored row is loaded so the license check can compare its old IsActive with
                // the new value.
                tqqdatabase oldObj = _context.tqqdatabases
                                                .Where(s => s.DatabaseId == updatedObj.DatabaseId)
                                                .FirstOrDefault();
                if (oldObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabase"));
                }

                // Make sure that license database exceed
                if (!oldObj.IsActive && model.IsActive && !model.Database.Equals("EQQDemo"))
                {
                    // Only an inactive-to-active change counts against the license; a row that is
                    // already active, or is EQQDemo, skips the check.
                    bool isExceed = _licenseHelperWrapper.IsExceedDatabase();
                    if (isExceed)
                    {
                        throw new Exception("Number of active databases is exceeded license limitation.");
                    }
                }

                // Update pQQCreateCertificateAndUserOnClientDbSeparately store procedure
                tqqcontrol srcObj = _context.tqqcontrols.FirstOrDefault();

                // The first control row's SourceServerName, upper-cased, must equal the trimmed,
                // upper-cased ServerInstance; only the request side is trimmed.
                if (!srcObj.SourceServerName.ToUpper().Equals(model.ServerInstance.Trim().ToUpper()))
                {
                    throw new Exception(string.Format("You only can access to databases on {0} server.",
                                            srcObj.SourceServerName));
                }

                // Forward slashes in the configured control folder become backslashes before the
                // path is handed to the certificate step.
                string path = Settings.Default.EQQControlFolder.Replace("/", "\\");

                // Runs the named certificate procedure against model.Database on the requested
                // server with the request's credentials, using EQQuery as the connection's
                // database.
                bool isSuccessCertificate = _repositoryMySQLHelper.ExecuteCertificate(model.ServerInstance, model.Schema, "EQQuery",
                                                                            model.SQLServerUser, model.SQLServerPassword,
                                                                            "pQQCreateCertificateAndUserOnClientDbSeparately",
                                                                            model.Database, path);
                // On a false result the stored row is left untouched.
                if (!isSuccessCertificate)
                {
                    return new BooleanViewModel(false);
                }

                // Copies the request values onto the loaded entity; Attach plus Modified state
                // then makes EF write the row's columns.
                Mapper.Map(model, oldObj);
                _context.tqqdatabases.Attach(oldObj);
                _context.Entry(oldObj).State = System.Data.Entity.EntityState.Modified;

                // True only when SaveChanges reports at least one affected row.
                return new BooleanViewModel(_context.SaveChanges() > 0);
            }
        }

        /// <summary>
        /// Creates a registration: rejects duplicates, checks and grants access on the server,
        /// saves the row, links default query types and the user, then fills table information.
        /// </summary>
        private CreateDatabaseViewModel CreateDatabaseMySQL(CreateDatabaseBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities _context = _mySQLEQQDbContext.Create())
            {
                // Check database exist or not
                bool isDuplicate = _context.tqqdatabases.Where(e => e.ServerInstance.Equals(model.ServerInstance)
                                                                    && e.Database.Equals(model.Database)).AsEnumerable().ToList().Count > 0;
                // A duplicate is an existing row with the exact same ServerInstance and Database
                // pair.
                if (isDuplicate)
                {
                    throw new Exception("Database is already existing. Please choose another one.");
                }

                // "host:3307" becomes server "host" and port "3307"; without a colon the port is
                // empty.
                string[] strs = model.ServerInstance.Split(':');
                string server = strs.Length > 0 ? strs[0] : string.Empty;
                string port = strs.Length > 1 ? strs[1] : string.Empty;

                // Runs before any row is added, so a missing database or a refused grant throws
                // with nothing saved.
                _repositoryMySQLHelper.GrantPermissionToMySQLDatabase(server, port, model.Database, model.SQLServerUser, model.SQLServerPassword);

                // Create new database

                tqqdatabase newDatabase = new tqqdatabase();

                // Find default query type
                tqqtypequery defaultTypeWhoOrWhat = _context.tqqtypequeries.Where(e => e.QuickQueryType.Equals("Who or What")).FirstOrDefault();
                // Both default query types must exist; either one missing aborts before the new
                // row is added.
                tqqtypequery defaultTypeDataAudit = _context.tqqtypequeries.Where(e => e.QuickQueryType.Equals("Data Audit")).FirstOrDefault();
                // Checked before Add so the new database row is never saved without its two
                // default types.
                if (defaultTypeWhoOrWhat == null || defaultTypeDataAudit == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQTypeQueries"));
                }

                // Schema is stored as an empty string for MySQL registrations.
                newDatabase.ServerInstance = model.ServerInstance;
                newDatabase.Database = model.Database;
                newDatabase.Schema = string.Empty;
                newDatabase.IsActive = model.IsActive;

                // First SaveChanges persists the row so EF fills in its generated DatabaseId,
                // which the links below need.
                _context.tqqdatabases.Add(newDatabase);

                // Save new database to get saved new database

                _context.SaveChanges();

                // Reloads the saved row by the same ServerInstance and Database pair the duplicate
                // check guarded.
                tqqdatabase recentlySavedDatabase = _context.tqqdatabases.FirstOrDefault(db => db.Database == model.Database
                                                                                              && db.ServerInstance == model.ServerInstance);

                // Add 2 default query type
                _context.tqqtypequerybydatabases.Add(new tqqtypequerybydatabase() { DatabaseId = recentlySavedDatabase.DatabaseId,
                                                                                    QuickQueryTypeKey = defaultTypeWhoOrWhat.QuickQueryTypeKey });
                // The second default type link; both are written by the later SaveChanges.
                _context.tqqtypequerybydatabases.Add(new tqqtypequerybydatabase() { DatabaseId = recentlySavedDatabase.DatabaseId,
                                                                                    QuickQueryTypeKey = defaultTypeDataAudit.QuickQueryTypeKey });

                // Verify foreign keys

                List<KeyWithTwoValuesPair> tableWithPKs = new List<KeyWithTwoValuesPair>();

                // Checks that the creating user exists in tQQAspNetUsers; the id is compared as a
                // quoted value.
                tableWithPKs.Add(new KeyWithTwoValuesPair()
                {
                    Key = "tQQAspNetUsers",
                    Value1 = "Id",
                    Value2 = userId,
                    ValueQuoteWrap = true
                });

                // Checks that the new DatabaseId exists in tQQDatabase; it is numeric, so it is
                // not quoted.
                tableWithPKs.Add(new KeyWithTwoValuesPair()
                {
                    Key = "tQQDatabase",
                    Value1 = "DatabaseId",
                    Value2 = newDatabase.DatabaseId.ToString(),
                    ValueQuoteWrap = false
                });

                // Returns the names of missing keys; an empty list means both checks passed.
                List<string> verifyResult = _utilityWrapper.VerifyForeignKeys(tableWithPKs);
                // On failure the database row from the first SaveChanges stays saved, while the
                // pending type links are not written.
                if (verifyResult.Count > 0)
                {
                    string message = string.Format("Foreign Key(s) does not exist: {0}", string.Join(", ", verifyResult));
                    throw new Exception(message);
                }

                // Fix control table
                tqquserdatabase existedUserDatabase = _context.tqquserdatabases.Where(e => e.DatabaseId == newDatabase.DatabaseId && e.UserId == userId).FirstOrDefault();
                // Links the creating user to the new database.
                tqquserdatabase newUserDatabase = new tqquserdatabase
                {
                    DatabaseId = newDatabase.DatabaseId,
                    UserId = userId,
                };
                _context.tqquserdatabases.Add(newUserDatabase);
                // Writes the two default type links and the user link together.
                _context.SaveChanges();

                // End fix control table

                var query = "call pQQFillOutTableInformation (@ServerInstance, @DatabaseName);";

                // Only the host part of ServerInstance is passed, without the port, along with the
                // database name.
                var parameters = new MySqlParameter[]
                {
                    new MySqlParameter
                    {
                        ParameterName = "@ServerInstance",
                        Value = server,
                        Direction = ParameterDirection.Input
                    },
                    new MySqlParameter
                    {
                        ParameterName = "@DatabaseName",
                        Value = model.Database,
                        Direction = ParameterDirection.Input
                    }
                };

                // Runs through the executor, outside the EF context; its result is not checked.
                _executor.ExecuteNonQuery(query, parameters);
                // Returns the id generated by the first SaveChanges.
                return new CreateDatabaseViewModel() { DatabaseId = newDatabase.DatabaseId };
            }
        }

        /// <summary>
        /// Loads all rows, maps them to view models, then orders, filters and pages them in memory.
        /// </summary>
        private GetDatabasesViewModel GetDatabasesMySQL(QueryModel model, string userId)
        {
            using (MySQLEQQueryEntities _context = _mySQLEQQDbContext.Create())
            {
                // The cast to IEnumerable below makes the mapping run in memory after every row is
                // read.
                IQueryable<tqqdatabase> query = _context.tqqdatabases.AsQueryable();

                // Every registration is loaded before any filter is applied.
                List<GetDatabaseViewModel> queryObj = ((IEnumerable<tqqdatabase>)query).Select(f => Mapper.Map<GetDatabaseViewModel>(f)).ToList();
                
                // With no Order the list is sorted by DatabaseId ascending.
                if (model.Order != null)
                {
                    // "UserName" is special: Order.Type then carries a user name rather than a
                    // direction; any other field goes through GetOrderingExpression and Dynamic
                    // LINQ.
                    if (model.Order.FieldName == "UserName")
                    {
                        try
                        {
                            string username = model.Order.Type;
                            // An unknown user name leaves the list in its loaded order.
                            tqqaspnetuser user = _context.tqqaspnetusers.Where(s => s.UserName == username).FirstOrDefault();
                            if (user != null)
                            {
                                // Counts the user's login history per database.
                                var queryDatabaseHistory = _context.tqqloginhistories
                                                        .Where(s => s.UserId == user.Id)
                                                        .GroupBy(s => s.DatabaseId)
                                                        .Select(s => new { DatabaseId = s.Key, Frequence = s.Count() } );
                                // Database ids sorted by ascending login count, so the most-used
                                // database gets the highest index.
                                List<int> listDBsHistory = queryDatabaseHistory.OrderBy(s => s.Frequence).Select(s => s.DatabaseId).ToList();
                                // Descending by index puts the most-used first; with counts A=1
                                // and B=5 the list is [A,B], so B (index 1) comes before A (0),
                                // and databases never used (index -1) come last.
                                queryObj = queryObj.OrderByDescending(s => listDBsHistory.IndexOf(s.DatabaseId)).ToList();
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        // Using Dynamic Library to sorting passing string ===> needs to install from package manager Console
                        // ===> Install-Package System.Linq.Dynamic ===> Asks to choose project ===> choose WelveRio.
                        queryObj = queryObj.AsQueryable().OrderBy(GetOrderingExpression(model.Order.FieldName, model.Order.Type)).ToList();
                    }
                }
                else
                {
                    // Default ordering when no Order is supplied.
                    queryObj = queryObj.OrderBy(s => s.DatabaseId).ToList();
                }

                // Filters apply after ordering; a null or empty filter list leaves the ordered
                // list as is.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    // Collects one Dynamic LINQ condition string per filter.
                    List<string> filterings = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        // Filters with a null or empty value are ignored.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // The condition is built against GetDatabaseViewModel's properties
                            // using the field, value and comparison.
                            string condition = Utility.GetWhereConditionString(typeof(GetDatabaseViewModel),
                                                                                        filter.FieldName,
                                                                                        filter.FilterValue,
                                                                                        filter.Comparision);
                            filterings.Add(condition);
                        }
                    }
                    // If every filter value was empty, no Where runs.
                    if (filterings.Count > 0)
                    {
                        if (filterings.Count > 1)
                        {
                            // Several conditions are joined so that a row must match all of them.
                            string temp = string.Join(" AND ", filterings);
                            queryObj = queryObj.AsQueryable().Where(temp).ToList();
                        }
                        else
                        {
                            queryObj = queryObj.AsQueryable().Where(filterings[0]).ToList();
                        }
                    }
                }

                // Total is counted after filtering but before paging, so it reflects all matching
                // rows.
                int rowTotal = queryObj.Count();

                // Page is 1-based: Page 3 with Count 10 skips 20 and takes 10; a zero or negative
                // skip returns from the start.
                queryObj = queryObj.Skip((model.Page - 1) * model.Count).Take(model.Count).ToList();

                // Reports the requested page size and number alongside the filtered total.
                GetDatabasesViewModel db = new GetDatabasesViewModel()
                {
                    Data = queryObj,
                    ItemPerPage = model.Count,
                    TotalItems = rowTotal,
                    CurrentPage = model.Page
                };

                return db;
            }
        }

        /// <summary>
        /// Turns a requested field and direction into a Dynamic LINQ ordering string, allowing only
        /// real properties and known directions.
        /// </summary>
        private static string GetOrderingExpression(string fieldName, string type)
        {
            // Case-insensitive lookup of a public instance property; a null field name is looked
            // up as empty and so is not found.
            PropertyInfo property = typeof(GetDatabaseViewModel).GetProperty(fieldName ?? string.Empty,
                                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new Exception(string.Format("Cannot sort by field '{0}'.", fieldName));
            }

            // A null direction is treated as empty, meaning Dynamic LINQ's default ascending
            // order.
            string direction = type == null ? string.Empty : type.Trim();
            // Only asc, ascending, desc and descending (any case) are accepted; anything else
            // throws.
            if (direction.Length > 0 &&
                !direction.Equals("asc", StringComparison.OrdinalIgnoreCase) &&
                !direction.Equals("ascending", StringComparison.OrdinalIgnoreCase) &&
                !direction.Equals("desc", StringComparison.OrdinalIgnoreCase) &&
                !direction.Equals("descending", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("Sort direction '{0}' is not supported.", type));
            }

            // Uses the property's declared name, so ("databaseid", " DESC ") yields "DatabaseId
            // DESC" and an empty direction yields just "DatabaseId".
            return string.Format("{0} {1}", property.Name, direction).Trim();
        }

        /// <summary>
        /// Builds a MySQL connection string whose initial database is always EQQuery.
        /// </summary>
        private static string BuildConnectionString(string server, string port, string userid, string password)
        {
            // PersistSecurityInfo keeps the password in the connection string after the connection
            // opens.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder
            {
                Server = server,
                UserID = userid,
                Password = password,
                PersistSecurityInfo = true,
                Database = "EQQuery"
            };
            // The port is set only when one was given; otherwise the provider's default port
            // applies.
            if (!string.IsNullOrEmpty(port))
            {
                builder["port"] = port;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Returns every registration as one page ordered by DatabaseId.
        /// </summary>
        private GetDatabasesViewModel GetAllDatabasesMySQL()
        {
            using (MySQLEQQueryEntities _context = _mySQLEQQDbContext.Create())
            {
                // Rows are read into memory before mapping.
                List<GetDatabaseViewModel> queryObj = _context.tqqdatabases.AsEnumerable().Select(f => Mapper.Map<GetDatabaseViewModel>(f)).ToList();
                queryObj = queryObj.OrderBy(s => s.DatabaseId).ToList();

                // ItemPerPage and TotalItems are both the full count and CurrentPage is 1; with
                // zero rows both counts are 0.
                GetDatabasesViewModel db = new GetDatabasesViewModel()
                {
                    Data = queryObj,
                    ItemPerPage = queryObj.Count,
                    TotalItems = queryObj.Count,
                    CurrentPage = 1
                };

                return db;
            }
        }

        /// <summary>
        /// Looks up one registration by id with no user context; a missing id throws.
        /// </summary>
        private GetDatabaseViewModel GetDatabaseForAnonymousMySQL(int Id)
        {
            using (MySQLEQQueryEntities _context = _mySQLEQQDbContext.Create())
            {
                tqqdatabase database = _context.tqqdatabases.Where(s => s.DatabaseId == Id).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }

                GetDatabaseViewModel getDatabaseViewModel = Mapper.Map<GetDatabaseViewModel>(database);
                // The returned SQLServerUser is always set to "root", whatever the mapping
                // produced.
                getDatabaseViewModel.SQLServerUser = "root";

                return getDatabaseViewModel;
            }
        }

        /// <summary>
        /// Same lookup and mapping as the anonymous variant; userId is not used here because the
        /// role check happens in the caller.
        /// </summary>
        private GetDatabaseViewModel GetSettingDatabaseMySQL(int Id, string userId)
        {
            using (MySQLEQQueryEntities _context = _mySQLEQQDbContext.Create())
            {
                // A missing id throws a not-found exception.
                tqqdatabase database = _context.tqqdatabases.Where(s => s.DatabaseId == Id).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQDatabases"));
                }

                GetDatabaseViewModel getDatabaseViewModel = Mapper.Map<GetDatabaseViewModel>(database);
                // SQLServerUser is set to "root" after mapping, as in the anonymous variant.
                getDatabaseViewModel.SQLServerUser = "root";

                return getDatabaseViewModel;
            }
        }

        /// <summary>
        /// Verifies the server can be reached, that the target database exists and that the schema
        /// check passes; it either returns true or throws.
        /// </summary>
        private Boolean ExecuteCertificate(string server, string schema, string database,
                                                string userid, string password, string spCertificate,
                                                string targetDatabase, string path)
        {
            try
            {
                string connectionStringVal = string.Empty;
                string providerNameVal = string.Empty;

                // Same host:port split as elsewhere; without a colon the port is empty.
                string[] strs = server.Split(':');
                string serverMySQL = strs.Length > 0 ? strs[0] : string.Empty;
                string port = strs.Length > 1 ? strs[1] : string.Empty;

                // The connection uses the supplied credentials with EQQuery as the initial
                // database.
                connectionStringVal = BuildConnectionString(serverMySQL, port, userid, password);
                providerNameVal = "MySql.Data.MySqlClient";

                ConnectionStringSettings connectionStringSettings = new ConnectionStringSettings()
                {
                    Name = database,
                    ConnectionString = connectionStringVal,
                    ProviderName = providerNameVal
                };

                // Existence checks run only after a successful open; a failed open throws the
                // connection message instead.
                if (_repositoryMySQLHelper.CheckConnectionStringSettings(connectionStringSettings))
                {
                    // A false result, including one from a swallowed query error, is reported as a
                    // missing database.
                    bool isTargetDBExist = CheckTargetDatabaseExist(connectionStringSettings, targetDatabase);
                    if (!isTargetDBExist)
                    {
                        throw new Exception("Database does not exist. Please check it again.");
                    }

                    // Runs the same SCHEMATA lookup keyed by targetDatabase; a false result is
                    // reported as a missing schema.
                    bool isSchemaExist = CheckSchemaExist(connectionStringSettings, schema, targetDatabase);
                    if (!isSchemaExist)
                    {
                        throw new Exception("Schema does not exist. Please check it again.");
                    }
                }
                else
                {
                    throw new Exception("Cannot connect to database. Please make sure username or password entered correctly or database exists.");
                }

                // Reached only when every check passed, so this method never returns false.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks that the target database may be added, then grants EQQLogin data rights on it; it
        /// returns true or throws.
        /// </summary>
        private Boolean GrantPermissionToMySQLDatabase(string server, string port, string database,
                                                string userid, string password)
        {
            try
            {
                // Connects with the supplied credentials, with EQQuery as the initial database.
                string connectionStringVal = BuildConnectionString(server, port, userid, password);
                ConnectionStringSettings connectionStringSettings = new ConnectionStringSettings()
                {
                    Name = database,
                    ConnectionString = connectionStringVal,
                    ProviderName = "MySql.Data.MySqlClient"
                };

                // The connection and command are disposed when the block ends, even if a check
                // throws.
                using (var connection = new MySqlConnection(connectionStringSettings.ToString()))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        // Forbid 'eqquery'
                        bool isEqqueryDMS = database.Equals("eqquery", StringComparison.OrdinalIgnoreCase);
                        // For the core database the lookup targets "eqquery" and is expected to
                        // find it; for others the lookup targets the requested name.
                        string queryDatabase = isEqqueryDMS ? "eqquery" : database;
                        // The message matches the case: core database refused, or requested
                        // database missing.
                        string queryMessage = isEqqueryDMS ? "This database cannot being added because it is core database of the application." 
                                                        : "Database does not exist. Please check it again.";
                        // The value that triggers the error: "eqquery" when adding the core
                        // database (it was found), null otherwise (ExecuteScalar returned no row).
                        string queryIfEmpty = isEqqueryDMS ? "eqquery" : null;

                        // The name is passed as a parameter to the INFORMATION_SCHEMA lookup.
                        command.CommandText = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @SchemaName";
                        command.CommandType = CommandType.Text;
                        command.Parameters.AddWithValue("@SchemaName", queryDatabase);

                        // Returns the first column of the first row, or null when no schema
                        // matches.
                        var scalar = command.ExecuteScalar();

                        // E.g. adding "shop" that does not exist gives null equal to null and
                        // throws "does not exist"; adding "EQQuery" that exists returns "eqquery"
                        // and throws the core-database message.
                        if (string.Equals(scalar as string, queryIfEmpty))
                        {
                            throw new Exception(queryMessage);
                        }

                        // Grant permission
                        command.Parameters.Clear();
                        // GRANT cannot take a parameter for the database name, so it is wrapped in
                        // backticks with any backtick doubled.
                        command.CommandText = string.Format("GRANT select,insert,update,delete ON `{0}`.* TO 'EQQLogin'@'%';", database.Replace("`", "``"));
                        command.CommandType = CommandType.Text;

                        // Any grant failure propagates out through the catch.
                        command.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Tests reachability by opening and closing a connection; any exception becomes false.
        /// </summary>
        private Boolean CheckConnectionStringSettings(ConnectionStringSettings connectionStringSettings)
        {
            try
            {
                // Built from the settings' string form.
                MySqlConnection connection = new MySqlConnection(connectionStringSettings.ToString());
                connection.Open();
                connection.Close();
                return true;
            }
            catch 
            {
                // All failures, including a malformed connection string, are reported as false.
                return false;
            }
        }

        /// <summary>
        /// True when INFORMATION_SCHEMA.SCHEMATA has a row for targetDatabase; any error is
        /// reported as false.
        /// </summary>
        private Boolean CheckTargetDatabaseExist(ConnectionStringSettings connectionStringSettings, string targetDatabase)
        {
            try
            {
                string sql = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @SchemaName";
                // The name is parameterised rather than concatenated into the SQL.
                return ExecuteQuery(connectionStringSettings, sql, new MySqlParameter("@SchemaName", targetDatabase));
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Performs the same SCHEMATA lookup by targetDatabase as CheckTargetDatabaseExist; errors
        /// become false.
        /// </summary>
        private Boolean CheckSchemaExist(ConnectionStringSettings connectionStringSettings, string schema, string targetDatabase)
        {
            try
            {
                string sql = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @SchemaName";
                // The parameter value is targetDatabase, the same as in CheckTargetDatabaseExist.
                return ExecuteQuery(connectionStringSettings, sql, new MySqlParameter("@SchemaName", targetDatabase));
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a query on a new connection and reports whether it returned at least one row;
        /// exceptions propagate to the caller.
        /// </summary>
        private Boolean ExecuteQuery(ConnectionStringSettings stringSettings, string query, params MySqlParameter[] parameters)
        {
            using (var connection = new MySqlConnection(stringSettings.ToString()))
            using (var command = new MySqlCommand(query, connection))
            {
                // Parameters are added before opening; each call needs fresh MySqlParameter
                // objects.
                command.Parameters.AddRange(parameters);
                connection.Open();
                // Only row presence matters; no values are read, and the reader is closed along
                // with the connection when the block ends.
                bool result = command.ExecuteReader().HasRows;
                return result;
            }
        }
    }
}
