/*
 * Manages the registry of client PostgreSQL databases kept in tQQDatabases: registering, updating,
 * deleting, listing and reading single entries, plus listing distinct active server instances.
 * Most public overrides first check the caller's SettingsAdmin level through the utility wrapper.
 * They then apply license and server-instance rules and delegate to a private PostgreSQL-specific
 * method. Each private method opens a fresh context from the injected factory inside a using
 * block, so no context state carries over between calls. Work on the target server goes through
 * the repository helper (connection checks, grants, certificate setup) or the query executor
 * (stored procedures and functions).
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Properties;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// PostgreSQL implementation of the base repository; the public overrides hold the permission
    /// rules and the private region holds the data work.
    /// </summary>
    public class DatabaseRepositoryPostgreSQL : DatabaseRepositoryBase
    {
        /// <summary>
        /// Context factory: every private method calls Create() and disposes the result, so each
        /// call gets its own change tracker.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        private readonly IUtilityWrapper _utilityWrapper;
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;
        private readonly IDatabaseRepositoryPostgreSQLHelper _repositoryPostgreSQLHelper;
        /// <summary>
        /// Runs raw SQL against the application database; used for the delete procedure and the two
        /// setup calls made when a database is registered.
        /// </summary>
        private readonly IQueryExecutor _executor;
        /// <summary>
        /// Only stores the dependencies; nothing is validated here, so a null dependency fails only
        /// when a method first uses it.
        /// </summary>
        public DatabaseRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext, IUtilityWrapper utilityWrapper, ILicenseHelperWrapper licenseHelperWrapper, IDatabaseRepositoryPostgreSQLHelper repositoryPostgreSQLHelper, IQueryExecutor executor)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
            _licenseHelperWrapper = licenseHelperWrapper;
            _repositoryPostgreSQLHelper = repositoryPostgreSQLHelper;
            _executor = executor;
        }

        /// <summary>
        /// Checks run in a fixed order: role, then license, then server match. Only when all pass
        /// does the insert path run, so a rejected request touches neither the registry nor the
        /// target server.
        /// </summary>
        public override CreateDatabaseViewModel CreateDatabase(CreateDatabaseBindingModel model, string userId)
        {
            try
            {
                //verify current user has proper privilege
                EQQRole role = EQQRole.SettingsAdmin;
                // Registering needs the Use level; the read methods further down ask only for
                // View.
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.Use;
                var isVerifiedRole = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!isVerifiedRole)
                {
                    throw new Exception($"Requires role level '{Utility.GetEnumDescription(role)} - {permissionLevel.ToString()}' for this action.");
                }
                //check if license active is not set
                if (model.IsActive && !model.Database.Equals("EQQDemo"))
                {
                    var isExceeded = _licenseHelperWrapper.IsExceedDatabase();
                    if (isExceeded)
                    {
                        throw new Exception("Number of active databases is exceeded license limitation.");
                    }
                }
                // Both sides are trimmed and upper-cased, so "host1:5432 " matches "HOST1:5432". A
                // request may only register databases on the instance given as
                // UsingServerInstance.
                if (!model.UsingServerInstance.Trim().ToUpper().Equals(model.ServerInstance.Trim().ToUpper()))
                {
                    throw new Exception($"You only can access to databases on {model.UsingServerInstance} server.");
                }
                return CreateDatabasePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                // Rethrows unchanged, keeping the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Role failures thrown inside the try also reach the catch below, but they carry no inner
        /// exception and are rethrown as is.
        /// </summary>
        public override BooleanViewModel DeleteDatabase(DeleteDatabaseBindingModel model, string userId)
        {
            try
            {
                //verify current user has proper privilege
                EQQRole role = EQQRole.SettingsAdmin;
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.Use;
                var isVerifiedRole = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!isVerifiedRole)
                {
                    throw new Exception($"Requires role level '{Utility.GetEnumDescription(role)} - {permissionLevel.ToString()}' for this action.");
                }
                return DeleteDatabasePostgreSQL(model, userId);
            }
            catch (Exception ex)
            {
                // The number is inspected only when the second-level inner exception is a
                // SqlException; any other shape of error is rethrown untouched.
                if (ex.InnerException != null && ex.InnerException.InnerException != null && ex.InnerException.InnerException is SqlException)
                {
                    //check sqlexception for FK error (547)
                    if (((SqlException)ex.InnerException.InnerException).Number == 547)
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
        /// Unlike GetSettingDatabase, no role check is made before reading the entry.
        /// </summary>
        public override GetDatabaseViewModel GetDatabaseForAnonymous(int Id)
        {
            try
            {
                return GetDatabaseForAnonymousPostgreSQL(Id);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetDatabasesViewModel GetDatabases(QueryModel model, string userId)
        {
            try
            {
                // A null or empty userId skips the role check entirely, so only calls that carry a
                // user id are gated.
                if (!string.IsNullOrEmpty(userId))
                {
                    //verify current user has proper privilege
                    EQQRole role = EQQRole.SettingsAdmin;
                    EQQPermissionLevel permissionLevel = EQQPermissionLevel.View;
                    var isVerifiedRole = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                    if (!isVerifiedRole)
                    {
                        throw new Exception($"Requires role level '{Utility.GetEnumDescription(role)} - {permissionLevel.ToString()}' for this action.");
                    }
                }

                // GetAll returns every row ordered by DatabaseId and ignores Order, Filters, Page
                // and Count.
                if (model.GetAll)
                {
                    return GetAllDatabasesPostgreSQL();
                }
                else
                {
                    return GetDatabasesPostgreSQL(model, userId);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// No role verification is done for this listing.
        /// </summary>
        public override GetServerInstancesViewModel GetServerInstances()
        {
            try
            {
                return GetServerInstancesPostgreSQL();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetDatabaseViewModel GetSettingDatabase(int Id, string userId)
        {
            try
            {
                //verify current user has proper privilege
                EQQRole role = EQQRole.SettingsAdmin;
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.View;
                var isVerifiedRole = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!isVerifiedRole)
                {
                    throw new Exception($"Requires role level '{Utility.GetEnumDescription(role)} - {permissionLevel.ToString()}' for this action.");
                }
                return GetSettingDatabasePostgreSQL(Id, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Update needs the Use level; the license and server checks live in
        /// UpdateDatabasePostgreSQL because they need the stored record.
        /// </summary>
        public override BooleanViewModel UpdateDatabase(UpdateDatabaseBindingModel model, string userId)
        {
            try
            {
                //verify current user has proper privilege
                EQQRole role = EQQRole.SettingsAdmin;
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.Use;
                var isVerifiedRole = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!isVerifiedRole)
                {
                    throw new Exception($"Requires role level '{Utility.GetEnumDescription(role)} - {permissionLevel.ToString()}' for this action.");
                }
                return UpdateDatabasePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Private functions
        private GetServerInstancesViewModel GetServerInstancesPostgreSQL()
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                // Only active rows count. Grouping by ServerInstance, keeping one row per group
                // and projecting back to the name yields each instance once, sorted ascending. For
                // example, active rows on "a:5432", "b:5432", "a:5432" give ["a:5432", "b:5432"].
                List<string> list = context.tQQDatabases.Where(s => s.IsActive).GroupBy(s => s.ServerInstance).Select(s => s.FirstOrDefault()).OrderBy(f => f.ServerInstance).Select(s => s.ServerInstance).ToList();
                List<GetServerInstanceViewModel> data = new List<GetServerInstanceViewModel>();
                foreach (var item in list)
                {
                    data.Add(new GetServerInstanceViewModel()
                    {
                        ServerInstance = item
                    });
                }
                return new GetServerInstancesViewModel()
                {
                    Data = data
                };
            }
        }

        /// <summary>
        /// Verifies the entry and the request credentials, clears its login history, then leaves
        /// the actual removal to a stored procedure. Success is judged by re-reading the registry
        /// afterwards.
        /// </summary>
        private BooleanViewModel DeleteDatabasePostgreSQL(DeleteDatabaseBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                // A missing id throws "tQQDatabase is not found." before any connection attempt is
                // made.
                var existingDatabase = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (existingDatabase == null)
                {
                    throw new Exception($"{typeof(tQQDatabase).Name} is not found.");
                }

                // ServerInstance is expected as "host:port". "db1:5432" gives server "db1" and
                // port "5432", "db1" alone leaves port empty, and anything after a second colon is
                // dropped.
                string[] arr = model.ServerInstance.Split(':');
                string server = arr.Length > 0 ? arr[0] : string.Empty;
                string port = arr.Length > 1 ? arr[1] : string.Empty;

                // The request credentials are tested against the EQQuery database on that host,
                // not against the registered database; model.Database only names the
                // ConnectionStringSettings entry.
                var cnns = $"Host={server};Port={port};Username={model.SQLServerUser};Password={model.SQLServerPassword};Database=EQQuery";

                ConnectionStringSettings cnn = new ConnectionStringSettings(model.Database, cnns, "Npgsql");
                var checkConnection = _repositoryPostgreSQLHelper.CheckConnectionStringSettings(cnn);
                // A failed connection aborts before any row is removed.
                if (!checkConnection)
                {
                    throw new Exception("Cannot connect to database. Please make sure username or password entered correctly or database exists.");
                }
                // History rows for this database are removed and saved in their own SaveChanges
                // before the procedure runs, so they stay deleted even if the procedure call then
                // throws.
                List<tQQLoginHistory> lstHis = context.tQQLoginHistories.Where(a => a.DatabaseId == existingDatabase.DatabaseId).ToList();
                context.tQQLoginHistories.RemoveRange(lstHis);
                context.SaveChanges();

                // This method never removes the tQQDatabase entity itself; the result computed
                // below depends on the procedure having done so.
                var name = $"call public.\"pQQRemoveViewAndQuery\"(@MyDatabaseId)";

                var lstParam = new NpgsqlParameter[]
                    {
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@MyDatabaseId",
                                    Value = existingDatabase.DatabaseId
                                }
                    };
                // The returned rows are not read; only the procedure's side effects matter here.
                var lstTemp = _executor.ExecuteStoredProcedure<object>(name, lstParam);

                // True only when no row with this id can be found after the procedure has run.
                bool result = context.tQQDatabases.Where(e => e.DatabaseId == model.DatabaseId).FirstOrDefault() == null;

                return new BooleanViewModel(result);
            }
        }

        private BooleanViewModel UpdateDatabasePostgreSQL(UpdateDatabaseBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                // UsingDatabaseId must point to an existing entry. The name comparison below is
                // exact and case-sensitive, and it stops the caller from editing the database they
                // are using.
                var usingDatabase = context.tQQDatabases.Where(e => e.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                if (usingDatabase == null)
                {
                    throw new Exception($"{typeof(tQQDatabase).Name}s is not found.");
                }

                if (model.Database.Equals(usingDatabase.Database))
                {
                    throw new Exception($"Cannot update database that you are using.");
                }

                // This mapped copy is only used to read DatabaseId for the lookup; the tracked
                // entity is changed by the second Map call further down.
                tQQDatabase updatedObj = Mapper.Map<tQQDatabase>(model);

                var existingDatabase = context.tQQDatabases.Where(s => s.DatabaseId == updatedObj.DatabaseId).FirstOrDefault();
                if (existingDatabase == null)
                {
                    throw new Exception($"{typeof(tQQDatabase).Name} is not found.");
                }

                //check if license active is not set
                if (!existingDatabase.IsActive && model.IsActive && !model.Database.Equals("EQQDemo"))
                {
                    var isExceeded = _licenseHelperWrapper.IsExceedDatabase();
                    if (isExceeded)
                    {
                        throw new Exception("Number of active databases is exceeded license limitation.");
                    }
                }
                
                //verify server name of settings.
                var setting = context.tQQControls.FirstOrDefault();
                if(!setting.SourceServerName.ToUpper().Equals(model.ServerInstance.Trim().ToUpper()))
                {
                    throw new Exception($"You only can access to databases on {setting.SourceServerName} server.");
                }


                // Forward slashes in the configured folder become backslashes, so "C:/eqq/control"
                // is passed as "C:\eqq\control".
                string path = Settings.Default.EQQControlFolder.Replace("/", "\\");
                // If the helper returns false, the update ends with false and nothing is saved;
                // exceptions from the helper propagate to the caller.
                bool verify = _repositoryPostgreSQLHelper.ExecuteCertificate(model.ServerInstance, model.Schema, "EQQuery", model.SQLServerUser, model.SQLServerPassword, "pQQCreateCertificateAndUserOnClientDbSeparately", model.Database, path);
                if (!verify)
                {
                    return new BooleanViewModel(false);
                }
                // AutoMapper writes the request fields onto the entity already loaded by this
                // context, so that same object is saved.
                Mapper.Map<UpdateDatabaseBindingModel, tQQDatabase>(model, existingDatabase);

                context.tQQDatabases.Attach(existingDatabase);
                // Marking the entry Modified makes EF write every mapped column. SaveChanges
                // therefore reports a change even when no value actually differs.
                context.Entry(existingDatabase).State = System.Data.Entity.EntityState.Modified;

                return new BooleanViewModel(context.SaveChanges() > 0);
            }
        }

        /// <summary>
        /// Registers a database: grants access on the target server, inserts the registry row,
        /// links it to two query types and the creating user, then runs two setup routines on the
        /// application database.
        /// </summary>
        private CreateDatabaseViewModel CreateDatabasePostgreSQL(CreateDatabaseBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                // The duplicate check matches ServerInstance and Database together, so the same
                // database name on another instance is accepted.
                bool isAlreadyExisting = context.tQQDatabases.Where(e => e.ServerInstance.Equals(model.ServerInstance) && e.Database.Equals(model.Database)).AsEnumerable().ToList().Count > 0;
                if (isAlreadyExisting)
                {
                    throw new Exception("Database is already existing. Please choose another one.");
                }
                string[] arr = model.ServerInstance.Split(':');
                string server = arr.Length > 0 ? arr[0] : string.Empty;
                string port = arr.Length > 1 ? arr[1] : string.Empty;

                // Grants happen before anything is written to the registry, so a missing database
                // or a refused grant stops the call with no rows added.
                _repositoryPostgreSQLHelper.GrantPermissionToPostgreSQLDatabase(server, port, model.Database, model.SQLServerUser, model.SQLServerPassword);

                //Insert to tQQDatabase
                tQQDatabase newDatabase = new tQQDatabase();
                // Both query types "Who or What" and "Data Audit" must exist, because each new
                // database is linked to exactly these two.
                var whoOrWhat = context.tQQTypeQueries.Where(e => e.QuickQueryType.Equals("Who or What")).FirstOrDefault();
                var dataAudit = context.tQQTypeQueries.Where(e => e.QuickQueryType.Equals("Data Audit")).FirstOrDefault();
                if (whoOrWhat == null || dataAudit == null)
                {
                    // The message names the table as "tQQTypeQueries" by replacing "Query" in the
                    // type name.
                    throw new Exception($"{typeof(tQQTypeQuery).Name.Replace("Query", "Queries")} is not found.");
                }
                newDatabase.ServerInstance = model.ServerInstance;
                newDatabase.Database = model.Database;
                // The schema is always stored as "public", whatever the request holds.
                newDatabase.Schema = "public";
                newDatabase.IsActive = model.IsActive;
                context.tQQDatabases.Add(newDatabase);
                // This save commits the registry row on its own, so its generated DatabaseId
                // exists for the link rows and key checks that follow.
                context.SaveChanges();
                // Re-reads the row by instance and name to get its id for the two link rows. Later
                // steps use newDatabase.DatabaseId, which EF fills in after the save.
                var newDB = context.tQQDatabases.FirstOrDefault(db => db.ServerInstance == model.ServerInstance && db.Database == model.Database);
                context.tQQTypeQueryByDatabases.Add(new tQQTypeQueryByDatabase() { DatabaseId = newDB.DatabaseId, QuickQueryTypeKey = whoOrWhat.QuickQueryTypeKey });
                context.tQQTypeQueryByDatabases.Add(new tQQTypeQueryByDatabase() { DatabaseId = newDB.DatabaseId, QuickQueryTypeKey = dataAudit.QuickQueryTypeKey });
                // Each entry gives a quoted table, a quoted key column and a value. ValueQuoteWrap
                // is true for the user id string and false for the numeric DatabaseId.
                var verifyDatas = new List<KeyWithTwoValuesPair>();
                verifyDatas.Add(new KeyWithTwoValuesPair()
                {
                    Key = "\"tQQAspNetUser\"",
                    Value1 = "\"Id\"",
                    Value2 = userId,
                    ValueQuoteWrap = true
                });
                verifyDatas.Add(new KeyWithTwoValuesPair()
                {
                    Key = "\"tQQDatabase\"",
                    Value1 = "\"DatabaseId\"",
                    Value2 = newDatabase.DatabaseId.ToString(),
                    ValueQuoteWrap = false
                });
                var verifyResult = _utilityWrapper.VerifyForeignKeys(verifyDatas);
                // Any keys VerifyForeignKeys reports are listed in the message, joined by commas.
                // At this point the registry row is already saved, while the two type-query links
                // are still pending.
                if (verifyResult.Count > 0)
                {
                    var stringBuilder = $"Foreign Key(s) does not exist: {String.Join(", ", verifyResult)}";
                    throw new Exception(stringBuilder);
                }
                var existingUserDB = context.tQQUserDatabases.Where(e => e.DatabaseId == newDatabase.DatabaseId && e.UserId == userId).FirstOrDefault();
                if (existingUserDB != null)
                {
                }
                // Links the creating user to the new database. This SaveChanges also stores the
                // two type-query links added earlier.
                var newWrapUserDB = new tQQUserDatabase();
                newWrapUserDB.DatabaseId = newDatabase.DatabaseId;
                newWrapUserDB.UserId = userId;
                context.tQQUserDatabases.Add(newWrapUserDB);
                context.SaveChanges();
                // The function is called with the fixed login "EQQLogin", the request password,
                // target database, host, port and schema "public". ExecuteNonQuery discards
                // whatever it returns.
                string query = "SELECT public.\"fQQ_SetupFDWConnection\"(@p_username, @p_password, @p_target_db, @p_host, @p_port, @p_schema);";
                var lstParam = new NpgsqlParameter[]
                {
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@p_username",
                                    Value = "EQQLogin",
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@p_password",
                                    Value = model.SQLServerPassword,
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@p_target_db",
                                    Value = model.Database,
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@p_host",
                                    Value = server,
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@p_port",
                                    Value = port,
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@p_schema",
                                    Value = "public",
                                    Direction = System.Data.ParameterDirection.Input
                                }
                };
                _executor.ExecuteNonQuery(query, lstParam);

                // The instance is rebuilt from host and port. An input without a port, such as
                // "db1", is sent as "db1:" rather than as the stored ServerInstance.
                var name = "call public.\"pQQFillOutTableInformation\"(@ServerInstance, @DatabaseName);";
                var lstParam1 = new NpgsqlParameter[]
                    {
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@ServerInstance",
                                    Value = string.Format("{0}:{1}", server,port),
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new NpgsqlParameter()
                                {
                                    ParameterName = "@DatabaseName",
                                    Value = model.Database,
                                    Direction = System.Data.ParameterDirection.Input
                                }
                    };
                _executor.ExecuteNonQuery(name, lstParam1);

                return new CreateDatabaseViewModel()
                {
                    DatabaseId = newDatabase.DatabaseId
                };
            }
        }

        /// <summary>
        /// Loads and maps every registry row into memory, then sorts, filters and pages that list
        /// in memory rather than in SQL.
        /// </summary>
        private GetDatabasesViewModel GetDatabasesPostgreSQL(QueryModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var query = context.tQQDatabases.AsQueryable();
                List<GetDatabaseViewModel> data = query.AsEnumerable().Select(f => Mapper.Map<GetDatabaseViewModel>(f)).ToList();
                if (model.Order != null)
                {
                    //order by how often the user logged in to each database
                    if (model.Order.FieldName == "UserName")
                    {
                        try
                        {
                            // For "UserName" ordering, Order.Type carries the user name, not a
                            // sort direction.
                            var username = model.Order.Type;
                            var user = context.tQQAspNetUsers.Where(s => s.UserName == username).FirstOrDefault();
                            if (user != null)
                            {
                                // Counts this user's logins per DatabaseId.
                                var historyDBs = context.tQQLoginHistories.Where(s => s.UserId == user.Id).GroupBy(s => s.DatabaseId).Select(s => new
                                {
                                    DatabaseId = s.Key,
                                    Frequence = s.Count()
                                });
                                var listDBsHistory = historyDBs.OrderBy(s => s.Frequence).Select(s => s.DatabaseId).ToList();
                                // The list is ascending by login count and data is sorted by index
                                // descending, so the most-used databases come first and those
                                // never used (index -1) come last. Example: A=5, B=2 gives list
                                // [B, A], so the order is A, B, then the rest.
                                data = data.OrderByDescending(s => listDBsHistory.IndexOf(s.DatabaseId)).ToList();
                            }

                        }
                        catch
                        {
                        }
                    }
                    else
                        data = data.AsQueryable().OrderBy($"{model.Order.FieldName} {model.Order.Type}").ToList();
                }
                else
                {
                    data = data.OrderBy(s => s.DatabaseId).ToList();
                }
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> conditions = new List<string>();
                    foreach (var filter in model.Filters)
                    {
                        // Filters with an empty value are skipped; each remaining filter becomes a
                        // Dynamic LINQ condition built by Utility.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            string condition = Utility.GetWhereConditionString(typeof(GetDatabaseViewModel), filter.FieldName, filter.FilterValue, filter.Comparision);
                            conditions.Add(condition);
                        }
                    }

                    // All conditions are combined with AND; the single-condition branch gives the
                    // same result as the joined form.
                    if (conditions.Count > 0)
                    {
                        if (conditions.Count > 1)
                        {
                            string fnConditions = String.Join(" AND ", conditions);
                            data = data.AsQueryable().Where(fnConditions).ToList();
                        }
                        else
                        {
                            string fnConditions = conditions[0];
                            data = data.AsQueryable().Where(fnConditions).ToList();
                        }
                    }
                }


                // Counted after filtering and before paging, so TotalItems reflects all matching
                // rows.
                int totalItems = data.Count();
                // Page is 1-based: Page 3 with Count 10 skips 20 rows and takes 10.
                data = data.Skip((model.Page - 1) * model.Count).Take(model.Count).ToList();

                return new GetDatabasesViewModel()
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Returns one page holding every row, so ItemPerPage and TotalItems are both the row
        /// count.
        /// </summary>
        private GetDatabasesViewModel GetAllDatabasesPostgreSQL()
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var query = context.tQQDatabases.AsEnumerable();
                List<GetDatabaseViewModel> data = query.AsEnumerable().Select(f => Mapper.Map<GetDatabaseViewModel>(f)).ToList();
                data = data.OrderBy(s => s.DatabaseId).ToList();

                return new GetDatabasesViewModel()
                {
                    Data = data,
                    ItemPerPage = data.Count,
                    TotalItems = data.Count,
                    CurrentPage = 1
                };
            }
        }

        private GetDatabaseViewModel GetDatabaseForAnonymousPostgreSQL(int Id)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var database = context.tQQDatabases.Where(s => s.DatabaseId == Id).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception($"{typeof(tQQDatabase).Name}s is not found.");
                }
                // After mapping, SQLServerUser is overwritten with "root" whatever the stored data
                // holds.
                var model = Mapper.Map<GetDatabaseViewModel>(database);
                model.SQLServerUser = "root";
                return model;
            }
        }

        /// <summary>
        /// Same body as the anonymous read; the role check for this path is done by
        /// GetSettingDatabase.
        /// </summary>
        private GetDatabaseViewModel GetSettingDatabasePostgreSQL(int Id, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var database = context.tQQDatabases.Where(s => s.DatabaseId == Id).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception($"{typeof(tQQDatabase).Name}s is not found.");
                }
                var model = Mapper.Map<GetDatabaseViewModel>(database);
                model.SQLServerUser = "root";
                return model;
            }
        }
        
        /// <summary>
        /// Connects to EQQuery with the given credentials, then checks that the target database and
        /// the schema exist. Each failed step throws its own message, and true is returned only
        /// when all checks pass.
        /// </summary>
        private bool ExecuteCertificate(
            string server, string schema, string database, string userid, string password, string spCertificate, string targetDatabase, string path)
        {
            try
            {
                string stringConnection = string.Empty;
                string provider = string.Empty;
                string[] arr = server.Split(':');
                string sv = arr.Length > 0 ? arr[0] : string.Empty;
                string port = arr.Length > 1 ? arr[1] : string.Empty;

                stringConnection = $"Host={sv};Port={port};Username={userid};Password={password};Database=EQQuery";
                provider = "Npgsql";
                ConnectionStringSettings appConnectionString =
                    new ConnectionStringSettings(database, stringConnection, provider);
                if (this.CheckConnectionStringSettings(appConnectionString))
                {
                    bool targetDatabaseExist = this.CheckTargetDatabaseExist(appConnectionString, targetDatabase);
                    if (!targetDatabaseExist)
                    {
                        throw new Exception("Database does not exist. Please check it again.");
                    }

                    // The schema query filters only by schema name and runs over the same
                    // connection settings as the database check.
                    bool schemaExist = this.CheckSchemaExist(appConnectionString, schema, targetDatabase);
                    if (!schemaExist)
                    {
                        throw new Exception("Schema does not exist. Please check it again.");
                    }
                }
                else
                {
                    throw new Exception("Cannot connect to database. Please make sure username or password entered correctly or database exists.");
                }
                return (true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refuses the core database or a missing one, then grants the fixed role EQQLogin rights
        /// on the named database and on the public schema and its tables.
        /// </summary>
        private bool GrantPermissionToPostgreSQLDatabase(
            string server, string port, string database, string userid, string password)
        {
            try
            {
                string stringConnection = $"Host={server};Port={port};Username={userid};Password={password};Database=EQQuery";
                string provider = "Npgsql";

                ConnectionStringSettings appConnectionString =
                    new ConnectionStringSettings(database, stringConnection, provider);

                using (NpgsqlConnection sqlConnection = new NpgsqlConnection(appConnectionString.ToString()))
                {
                    sqlConnection.Open();
                    using (NpgsqlCommand command = sqlConnection.CreateCommand())
                    {
                        var checkEQQuery = database.Equals("EQQuery");
                        var message = checkEQQuery ? "This database cannot being added because it is core database of the application."
                            : "Database does not exist. Please check it again.";
                        // The expected lookup result doubles as the failure trigger. For "EQQuery"
                        // it is that name, so finding it fails; for any other name it is null, so
                        // not finding it fails.
                        var result = checkEQQuery ? "EQQuery" : null;
                        //Check target database exist
                        command.CommandText = "SELECT datname FROM pg_database WHERE datname = @datname";
                        command.CommandType = System.Data.CommandType.Text;
                        command.Parameters.AddWithValue("@datname", database);

                        object existingDatabase = command.ExecuteScalar();
                        // Example: "Sales" missing gives null, which equals null, so "does not
                        // exist" is thrown. "EQQuery" present matches and is refused. Any other
                        // existing name returns a value that differs from null and passes.
                        if (string.Equals(existingDatabase as string, result))
                        {
                            throw new Exception(message);
                        }
                        //Grant permission to target database
                        command.Parameters.Clear();
                        // Embedded double quotes are doubled so the name stays one quoted
                        // identifier: my"db becomes "my""db".
                        var quotedDatabase = database.Replace("\"", "\"\"");
                        // Three GRANT statements are sent as one batch through a single
                        // ExecuteNonQuery.
                        command.CommandText = $"GRANT ALL PRIVILEGES ON DATABASE \"{quotedDatabase}\" TO \"EQQLogin\";" +
                          $"GRANT ALL PRIVILEGES ON SCHEMA \"public\" TO \"EQQLogin\";" +
                          $"GRANT ALL ON ALL TABLES IN SCHEMA \"public\" TO \"EQQLogin\";";
                        command.CommandType = System.Data.CommandType.Text;

                        command.ExecuteNonQuery();
                    }
                }
                return (true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns true only when Open succeeds; any exception, such as bad credentials or an
        /// unreachable host, yields false instead of propagating.
        /// </summary>
        private bool CheckConnectionStringSettings(ConnectionStringSettings connectionStringSettings)
        {
            try
            {
                NpgsqlConnection conn = new NpgsqlConnection(connectionStringSettings.ToString());
                conn.Open();
                conn.Close();
                return (true);
            }
            catch
            {
                return (false);
            }
        }

        private bool CheckTargetDatabaseExist(ConnectionStringSettings connectionStringSettings, string targetDatabase)
        {
            try
            {
                string query = "SELECT datname FROM pg_database WHERE datname = @datname";
                // A null name is sent as DBNull, which matches no row; any error is reported as
                // false.
                return this.ExecuteQuery(connectionStringSettings, query, new NpgsqlParameter("@datname", (object)targetDatabase ?? DBNull.Value));
            }
            catch
            {
                return (false);
            }
        }

        private bool CheckSchemaExist(ConnectionStringSettings connectionStringSettings, string schema, string targetDatabase)
        {
            try
            {
                string query = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @schema";
                return this.ExecuteQuery(connectionStringSettings, query, new NpgsqlParameter("@schema", (object)schema ?? DBNull.Value));
            }
            catch
            {
                return (false);
            }
        }

        private bool ExecuteQuery(ConnectionStringSettings stringSettings, string query, params NpgsqlParameter[] parameters)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(stringSettings.ToString()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand(query, connection))
                {
                    command.Parameters.AddRange(parameters);
                    connection.Open();
                    // True when the query returns at least one row; parameters are bound before
                    // the connection opens.
                    return (command.ExecuteReader().HasRows);
                }
            }
        }
        
        #endregion
    }
}
