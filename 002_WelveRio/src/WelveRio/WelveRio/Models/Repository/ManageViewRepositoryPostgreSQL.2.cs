/*
 * Serves a view-building screen backed by PostgreSQL. It can save or create a view's basic record,
 * list one table's columns for a join ON clause, suggest foreign-key joins between tables, and
 * load an imported view with the queries that use it. Each method opens its own context from the
 * shared factory. It first checks that the calling user exists and is not lockout-enabled and that
 * the chosen database is active, and it throws a plain Exception with a user-facing message when a
 * check fails. The writing methods map the binding model to a tQQSQLView with AutoMapper, stamp
 * user name and time, and set a status by matching the description of a Constants.Status value.
 * The lookup methods call functions in the public schema through the shared executor with named
 * input parameters.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Maps the model onto a detached tQQSQLView, attaches it as Modified so SaveChanges writes
        /// every mapped column, and returns whether any row changed along with the resulting status
        /// text. No explicit transaction is opened, so atomicity rests on the single SaveChanges
        /// call.
        /// </summary>
        private UpdateBasicInformationViewModel UpdateBasicInformationPostgreSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                //Check length of view name if greater than 64, return error
                if (model.SQLName.Length > 64)
                {
                    // The check runs before any query, so an overlong name fails without touching
                    // the database; SQLName must not be null here, since .Length is read directly.
                    throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                }
                // Check UserID existed or not
                var user = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                // The lookup filters on LockoutEnabled == false, so a lockout-enabled account is
                // reported the same way as a missing one.
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // Check DatabaseName existed or not
                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // Check ViewId existed or not
                var updatedObj = Mapper.Map<tQQSQLView>(model);
                var currView = db.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (currView == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                // Check ViewName existed or not
                var existingObj = db.tQQSQLViews.FirstOrDefault(a => a.SQLName == updatedObj.SQLName
                                                                        && a.SQLViewId != updatedObj.SQLViewId);
                // The duplicate test excludes the view's own id, so saving a view under its
                // current name passes while taking another view's name fails.
                if (existingObj != null)
                {
                    throw new Exception("View name is in used.");
                }

                // Find User for changed By
                var foundUser = db.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                // When no user row matches, ChangedBy keeps whatever value the mapper copied from
                // the model.
                if (foundUser != null)
                {
                    updatedObj.ChangedBy = foundUser.UserName;
                }
                // DateTime.Now stores the server's local time, not UTC.
                updatedObj.DateLastChanged = DateTime.Now;

                //Update into database
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    // A view is marked AllSaved only when both controlling tables and selected
                    // columns are non-empty; for example, 2 tables and 0 columns fall to the
                    // InProcess branch. The status row is found by its description text, and if
                    // none matches, StatusId keeps the mapped value.
                    var stt = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var foundStt = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == stt);
                    if (foundStt != null)
                    {
                        updatedObj.StatusId = foundStt.StatusId;
                    }
                }
                else
                {
                    var stt = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var foundStt = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == stt);
                    if (foundStt != null)
                    {
                        updatedObj.StatusId = foundStt.StatusId;
                    }
                }
                // Attaching and then setting the state to Modified turns the whole entity into one
                // UPDATE keyed on SQLViewId, with no prior read of the stored row.
                db.tQQSQLViews.Attach(updatedObj);
                db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                UpdateBasicInformationViewModel res = new UpdateBasicInformationViewModel();
                // SaveChanges returns the number of written state entries, so any value above zero
                // counts as success.
                res.IsSuccess = db.SaveChanges() > 0;
                // The status text is read through the entity's tQQStatus navigation after the
                // save, not from the foundStt lookup above.
                res.ViewStatus = updatedObj.tQQStatus.StatusDescription;
                return res;
            }
        }

        /// <summary>
        /// Creates a view record inside an explicit transaction. When IsUnionAll is set, it also
        /// runs the union step before the record is added. Any exception, including the validation
        /// throws, reaches the catch, which rolls back and rethrows the original exception.
        /// </summary>
        private AddCreatedViewViewModel CreateBasicInformationPostgreSQL(AddCreatedViewBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                using (var tran = db.Database.BeginTransaction())
                {
                    try
                    {
                        //Check length of view name if greater than 64, return error
                        if (model.SQLName.Length > 64)
                        {
                            throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                        }
                        // Check UserID existed or not
                        var user = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                        if (user == null)
                        {
                            throw new Exception("User Id is not found or inactive.");
                        }
                        // Check DatabaseName existed or not
                        var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                        if (database == null)
                        {
                            throw new Exception("Database Id is not found or inactive.");
                        }

                        // Mapping Model DataControllerModels.AddCreatedViewBindingModel To Model
                        var newObj = Mapper.Map<tQQSQLView>(model);

                        // Check ViewName existed or not
                        var existingObj = db.tQQSQLViews.FirstOrDefault(a => a.SQLName == model.SQLName);
                        // Unlike the update path, any existing view with this name blocks
                        // creation, because the new record has no id to exclude yet.
                        if (existingObj != null)
                        {
                            throw new Exception("View name is in used.");
                        }
                        // Status in process
                        var stt = Utility.GetEnumDescription(Constants.Status.InProcess);
                        // A new view starts at InProcess when that status row exists; otherwise
                        // StatusId keeps the value from the mapper.
                        var foundStt = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == stt);
                        if (foundStt != null)
                        {
                            newObj.StatusId = foundStt.StatusId;
                        }
                        // Find User for created By and changed By
                        var foundUser = db.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                        if (foundUser != null)
                        {
                            newObj.CreatedBy = foundUser.UserName;
                            newObj.ChangedBy = foundUser.UserName;
                        }
                        newObj.DateCreated = DateTime.Now;
                        newObj.DateLastChanged = DateTime.Now;
                        // IsCreatedView is the inverse of IsUnionAll: true for a plain view and
                        // false for a union-all view.
                        newObj.IsCreatedView = model.IsUnionAll ? false : true;
                        // Copies the server instance, catalog and schema from the chosen database
                        // row, so the view record carries where its source lives; this lookup
                        // drops the IsActive filter used in the check above.
                        var foundDatabase = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId);
                        if (foundDatabase != null)
                        {
                            newObj.SourceServerName = foundDatabase.ServerInstance;
                            newObj.SQLCatalog = foundDatabase.Database;
                            newObj.SQLSchema = foundDatabase.Schema;
                        }

                        // Create Union
                        if (model.IsUnionAll)
                        {
                            // Runs before newObj is added to the context and saved, so it receives
                            // the entity before its id is saved, together with the source views,
                            // the union type and the user.
                            var unionResult = UnionAllAnyViewPostgreSQL(newObj, model.ViewsUnionAll, model.UnionType, userId);
                        }

                        //Add into database
                        db.tQQSQLViews.Add(newObj);
                        // The SQLViewId returned below is read only after this save and the
                        // commit, so it refers to a committed row.
                        db.SaveChanges();

                        tran.Commit();

                        return new AddCreatedViewViewModel
                        {
                            SQLViewId = newObj.SQLViewId,
                        };
                    }
                    catch (Exception)
                    {
                        // Rolling back before the bare throw leaves no partial rows and keeps the
                        // original stack trace for the caller.
                        tran.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the columns of one table through fQQGetTableInformation for building an ON clause.
        /// It echoes ItemIndex so the client can match the response to the row that asked for it.
        /// If the database row is not found, an empty result with unset Columns is returned.
        /// </summary>
        private GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClausePostgreSQL(GetColumnForTableDefineOnClauseBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                GetColumnsForTableDefineOnClauseViewModel res = new GetColumnsForTableDefineOnClauseViewModel();
                // Check UserID existed or not
                var user = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // Check DatabaseName existed or not
                var isDbActive = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (isDbActive == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // Get DBName from DatabaseId
                var dbName = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId);
                if (dbName != null)
                {
                    // The function name is double-quoted because it is mixed-case; unquoted
                    // identifiers in PostgreSQL fold to lowercase.
                    var sql = @"SELECT * FROM public.""fQQGetTableInformation""(@TableName, @database, @UserId, @IsRightTable)";
                    var parameters = new[] {
                        new NpgsqlParameter
                        {
                            // Each ParameterName matches a placeholder in the SQL, so values are
                            // bound rather than spliced into the text; @database gets the catalog
                            // name from tQQDatabases, not the numeric id.
                            ParameterName = "@TableName",
                            Value = model.TableName,
                            Direction = ParameterDirection.Input,
                        },
                        new NpgsqlParameter
                        {
                            ParameterName = "@database",
                            Value = dbName.Database,
                            Direction = ParameterDirection.Input,
                        },
                        new NpgsqlParameter
                        {
                            ParameterName = "@UserId",
                            Value = userId,
                            Direction = ParameterDirection.Input,
                        },
                        new NpgsqlParameter
                        {
                            ParameterName = "@IsRightTable",
                            Value = model.IsRightTable,
                            Direction = ParameterDirection.Input,
                        },
                    };

                    // The shared executor runs the raw SQL with these parameters and returns the
                    // rows as a list of the requested view-model type.
                    List<GetColumnForTableDefineOnClauseViewModel> result = _executor.ExecuteRawQuery<GetColumnForTableDefineOnClauseViewModel>(sql, parameters);
                    res.Columns = result;
                    res.ItemIndex = model.ItemIndex;
                }
                return res;
            }
        }

        /// <summary>
        /// Asks fQQSearchingFKRelationShip for foreign-key relationships between a target table and
        /// the tables already in the query, and returns them as candidate ON clauses. TableIndex is
        /// echoed whenever the database row is found, even when no function call is made.
        /// </summary>
        private GetOnClauseRelationshipsViewModel GetOnClausesForTablePostgreSQL(GetOnClauseBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                GetOnClauseRelationshipsViewModel res = new GetOnClauseRelationshipsViewModel();

                // Check UserID existed or not
                var user = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // Check DatabaseName existed or not
                var isDbActive = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (isDbActive == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // Get DBName from DatabaseId
                var dbName = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId);
                if (dbName != null)
                {
                    // With no relating tables, OnClauses stays unset and only the index goes back
                    // to the caller.
                    if (!string.IsNullOrEmpty(model.RelatingTables))
                    {
                        // Strips an N'...' literal wrapper when present: "N'Orders'" has length 9,
                        // so Substring(2, 6) yields "Orders". Any other form passes through
                        // unchanged.
                        string thisTable = model.TargetTable.StartsWith("N'") && model.TargetTable.EndsWith("'") ? model.TargetTable.Substring(2, model.TargetTable.Length - 3) : model.TargetTable;
                        // The same unwrapping is applied to the relating-tables string, while the
                        // target alias and relating aliases are passed exactly as received.
                        string relTables = model.RelatingTables.StartsWith("N'") && model.RelatingTables.EndsWith("'") ? model.RelatingTables.Substring(2, model.RelatingTables.Length - 3) : model.RelatingTables;

                        var sql = @"SELECT * FROM public.""fQQSearchingFKRelationShip""(@databaseName, @targetTable, @targetAlias, @relatingTables, @relatingAliases);";
                        var parameters = new[] {
                            new NpgsqlParameter
                            {
                                ParameterName = "@databaseName",
                                Value = dbName.Database,
                                Direction = ParameterDirection.Input,
                            },
                            new NpgsqlParameter
                            {
                                ParameterName = "@targetTable",
                                Value = thisTable,
                                Direction = ParameterDirection.Input,
                            },
                            new NpgsqlParameter
                            {
                                ParameterName = "@targetAlias",
                                Value = model.TargetAlias,
                                Direction = ParameterDirection.Input,
                            },
                            new NpgsqlParameter
                            {
                                ParameterName = "@relatingTables",
                                Value = relTables,
                                Direction = ParameterDirection.Input,
                            },
                            new NpgsqlParameter
                            {
                                ParameterName = "@relatingAliases",
                                Value = model.RelatingAliases,
                                Direction = ParameterDirection.Input,
                            },
                        };

                        // Each row the function returns becomes one suggested ON clause in the
                        // response.
                        List<GetOnClauseRelationshipViewModel> result = _executor.ExecuteRawQuery<GetOnClauseRelationshipViewModel>(sql, parameters);
                        res.OnClauses = result;
                    }
                    res.TableIndex = model.TableIndex;
                }
                return res;
            }
        }

        /// <summary>
        /// Loads one view by id with its status text and every tQQSQLExec whose FromObjectName
        /// equals the view's SQLName, each with its own status text. The database check uses
        /// model.DatabaseId, but the view lookup itself filters only by id.
        /// </summary>
        private GetImportedViewDetailViewModel GetDetailImportedViewPostgreSQL(int id, CommonEQQRequestModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                // Check UserID existed or not
                var user = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // Check DatabaseName existed or not
                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // Check ViewId existed or not
                var currView = db.tQQSQLViews.FirstOrDefault(s => s.SQLViewId == id);
                if (currView == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var vm = Mapper.Map<GetImportedViewDetailViewModel>(currView);
                // The status is resolved with a separate query and is null when no status row has
                // this id.
                vm.Status = db.tQQStatuses.Where(a => a.StatusId == vm.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                
                // Query Using View
                var foundViews = db.tQQSQLExecs.Where(a => a.FromObjectName.Equals(vm.SQLName)).AsEnumerable();
                vm.QueryUsingViewList = foundViews.Select(f => Mapper.Map<GetQueryUsingViewViewModel>(f)).ToList();

                //Mapping Status
                foreach (var item in vm.QueryUsingViewList)
                {
                    // Issues one status query per query row, giving a null Status when no status
                    // row matches.
                    item.Status = db.tQQStatuses.Where(a => a.StatusId == item.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                }
                return vm;
            }
        }
    }
}
