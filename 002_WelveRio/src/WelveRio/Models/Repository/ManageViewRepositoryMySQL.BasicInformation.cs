/*
 * Stores the basic details of SQL view records in a MySQL-backed store, and fetches column and
 * join data through stored procedures. Each method opens and disposes its own context from
 * _mySQLEQQDbContext. Each first checks that the user exists with lockout disabled and that the
 * database id is active, throwing a plain Exception with a readable message otherwise. Create and
 * update map the binding model to a tqqsqlview with AutoMapper, keep SQLName unique, stamp user
 * and time, and set a status id found by its description text. The two lookup methods pass
 * parameters to stored procedures through _executor and echo the caller's index back.
 */
using AutoMapper;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        #region MySQL

        /// <summary>
        /// Validates the edit, then overwrites the existing view row with the mapped model and
        /// reports whether anything was saved, plus the resulting status text.
        /// </summary>
        private UpdateBasicInformationViewModel UpdateBasicInformationMySQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (var _ = _mySQLEQQDbContext.Create())
            {
                // The name is checked before any query runs, so an over-long name fails without
                // touching the database; MySQL identifiers are limited to 64 characters.
                if (model.SQLName.Length > 64)
                {
                    throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                }

                // A user whose LockoutEnabled flag is set is treated the same as a missing user.
                var existUser = _.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (existUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existDB = _.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (existDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                #region life cycle
                var updatedObj = Mapper.Map<ModelContexts.MySQLContext.tqqsqlview>(model);
                var oldData = _.tqqsqlviews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (oldData == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The view's own id is excluded, so keeping an unchanged name passes. Renaming
                // view 5 to "Sales" while view 7 is already named "Sales" throws.
                var entityExist = _.tqqsqlviews.Where(a => a.SQLName == updatedObj.SQLName && a.SQLViewId != updatedObj.SQLViewId).FirstOrDefault();
                if (entityExist != null)
                {
                    throw new Exception("View name is in used.");
                }

                // ChangedBy is replaced only when the user row is found; otherwise it keeps
                // whatever the mapping produced.
                var existChangedUser = _.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                if (existChangedUser != null)
                {
                    updatedObj.ChangedBy = existChangedUser.UserName;
                }
                updatedObj.DateLastChanged = DateTime.Now;

                // Both lists must be non-null. A view with at least one controlling table and at
                // least one selected column gets AllSaved; otherwise it gets InProcess. For
                // example, 2 tables and 0 columns yields InProcess. If no status row has the
                // matching description, StatusId keeps the mapped value.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    string inProcessStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var inProcess = _.tqqstatus.Where(a => a.StatusDescription == inProcessStr).FirstOrDefault();
                    if (inProcess != null)
                    {
                        updatedObj.StatusId = inProcess.StatusId;
                    }
                }
                else
                {
                    string inProcessStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var inProcess = _.tqqstatus.Where(a => a.StatusDescription == inProcessStr).FirstOrDefault();
                    if (inProcess != null)
                    {
                        updatedObj.StatusId = inProcess.StatusId;
                    }
                }

                // Attaching and then marking the entity Modified makes the save write every mapped
                // property, so the binding model must carry the full row, not just the changed
                // fields.
                _.tqqsqlviews.Attach(updatedObj);
                _.Entry(updatedObj).State = EntityState.Modified;   
                var result = new UpdateBasicInformationViewModel();
                // SaveChanges returns the number of rows written, so IsSuccess is false only when
                // the save wrote nothing.
                result.IsSuccess = _.SaveChanges() > 0;
                // The status text is read through the entity's tqqstatu navigation property after
                // the save.
                result.ViewStatus = updatedObj.tqqstatu.StatusDescription;

                return result;
                #endregion
            }
        }

        /// <summary>
        /// Inserts a new view record and returns its id. Validation, the union-all step and the
        /// insert all share one transaction.
        /// </summary>
        private AddCreatedViewViewModel CreateBasicInformationMySQL(AddCreatedViewBindingModel model, string userId)
        {
            using (var _ = _mySQLEQQDbContext.Create())
            {

                // Every check below throws inside the try, so any failure rolls back the
                // transaction before the exception reaches the caller.
                using (var transaction = _.Database.BeginTransaction())
                {
                    try
                    {
                        if (model.SQLName.Length > 64)
                        {
                            throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                        }

                        var existUser = _.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                        if (existUser == null)
                        {
                            throw new Exception("User Id is not found or inactive.");
                        }

                        var existDB = _.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                        if (existDB == null)
                        {
                            throw new Exception("Database Id is not found or inactive.");
                        }

                        #region life cycle
                        var newData = Mapper.Map<ModelContexts.MySQLContext.tqqsqlview>(model);
                        // On create, any existing view with the same SQLName is a conflict,
                        // because there is no own id to exclude.
                        var entityExist = _.tqqsqlviews.Where(a => a.SQLName == model.SQLName).FirstOrDefault();
                        if (entityExist != null)
                        {
                            throw new Exception("View name is in used.");
                        }

                        // A new view always starts in the InProcess status, provided a status row
                        // with that description exists.
                        string inProcessStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                        var inProcess = _.tqqstatus.Where(a => a.StatusDescription == inProcessStr).FirstOrDefault();
                        if (inProcess != null)
                        {
                            newData.StatusId = inProcess.StatusId;
                        }

                        var currentUser = _.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                        if (currentUser != null)
                        {
                            newData.CreatedBy = currentUser.UserName;
                            newData.ChangedBy = currentUser.UserName;
                        }
                        // Both timestamps come from separate DateTime.Now calls, so they can
                        // differ by a few ticks.
                        newData.DateCreated = DateTime.Now;
                        newData.DateLastChanged = DateTime.Now;
                        // IsCreatedView is the inverse of IsUnionAll: a union-all request produces
                        // a record flagged as not created.
                        newData.IsCreatedView = !model.IsUnionAll;

                        // The server instance, catalog and schema are copied from the database
                        // record, so the view keeps its own copy of these values.
                        var existedDB = _.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                        if (existedDB != null)
                        {
                            newData.SourceServerName = existedDB.ServerInstance;
                            newData.SQLCatalog = existedDB.Database;
                            newData.SQLSchema = existedDB.Schema;
                        }

                        // UnionAllAnyViewMySQL receives the entity before it is added or saved,
                        // while the transaction is still open.
                        if (model.IsUnionAll)
                        {
                            var unionAllAnyResult = UnionAllAnyViewMySQL(newData, model.ViewsUnionAll, model.UnionType, userId);
                        }

                        _.tqqsqlviews.Add(newData);
                        _.SaveChanges();
                        // The commit happens only after SaveChanges succeeds. SQLViewId is read
                        // afterwards, so any store-generated key is already filled in.
                        transaction.Commit();

                        return new AddCreatedViewViewModel()
                        {
                            SQLViewId = newData.SQLViewId
                        };
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // The bare throw rethrows the original exception with its stack trace
                        // unchanged.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the column list for one table, for use when defining an on clause, tagged with
        /// the caller's ItemIndex so the response can be matched to the row that asked for it.
        /// </summary>
        private GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClauseMySQL(GetColumnForTableDefineOnClauseBindingModel model, string userId)
        {
            using (var _ = _mySQLEQQDbContext.Create())
            {
                var result = new GetColumnsForTableDefineOnClauseViewModel();
                var existUser = _.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (existUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existEnvironment = _.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (existEnvironment == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var existedDB = _.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (existedDB != null)
                {
                    // The procedure receives the table name, the catalog name taken from the
                    // database record, the user id and the IsRightTable flag, in that positional
                    // order.
                    string sqlCommand = "call pQQGetTableInformation (@TableName, @database, @UserId, @IsRightTable)";

                    var parameter = new MySqlParameter[]{
                        new MySqlParameter()
                        {
                            // Null strings are sent as DBNull.Value because a parameter with a
                            // null Value is not passed as SQL NULL.
                            ParameterName = $"@TableName",
                            Value = (object)model.TableName ?? DBNull.Value,
                            Direction = ParameterDirection.Input,
                        },
                        new MySqlParameter()
                        {
                            ParameterName = $"@database",
                            Value = (object)existedDB.Database ?? DBNull.Value,
                            Direction = ParameterDirection.Input
                        },
                        new MySqlParameter()
                        {
                            ParameterName = $"@UserId",
                            Value = (object)userId ?? DBNull.Value,
                            Direction = ParameterDirection.Input
                        },
                        new MySqlParameter()
                        {
                            ParameterName = "@IsRightTable",
                            Value = model.IsRightTable,
                            Direction = ParameterDirection.Input
                        }
                    };

                    // The rows the procedure returns are mapped to
                    // GetColumnForTableDefineOnClauseViewModel and assigned as they are. If the
                    // database record is not found, Columns stays unset.
                    var queryResult = _executor.ExecuteStoredProcedure<GetColumnForTableDefineOnClauseViewModel>(sqlCommand, parameter);
                    result.Columns = queryResult;
                    result.ItemIndex = model.ItemIndex;
                }

                return result;
            }
        }

        /// <summary>
        /// Looks up join conditions between a target table and the tables it can relate to, passing
        /// the aliases along so the returned clauses refer to the caller's aliases.
        /// </summary>
        private GetOnClauseRelationshipsViewModel GetOnClausesForTableMySQL(GetOnClauseBindingModel model, string userId)
        {
            using (var _ = _mySQLEQQDbContext.Create())
            {
                var result = new GetOnClauseRelationshipsViewModel();

                var existUser = _.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (existUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existEnvironment = _.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (existEnvironment == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var existedDB = _.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();

                if (existedDB != null)
                {
                    // The procedure runs only when RelatingTables is non-empty. For a first table
                    // with nothing to join to, OnClauses stays unset while TableIndex is still
                    // echoed.
                    if (!string.IsNullOrEmpty(model.RelatingTables))
                    {
                        // The relating tables and aliases are each passed as a single string
                        // parameter, so the procedure parses them itself; the two strings must
                        // line up in order.
                        string sqlCommand = "call pQQSearchingFKRelationShip (@databaseName, @targetTable, @targetAlias, @relatingTables, @relatingAliases);";
                        var parameter = new MySqlParameter[]{
                            new MySqlParameter()
                            {
                                ParameterName = $"@databaseName",
                                Value = (object)existedDB.Database ?? DBNull.Value,
                                Direction = ParameterDirection.Input,
                            },
                            new MySqlParameter()
                            {
                                ParameterName = $"@targetTable",
                                Value = (object)model.TargetTable ?? DBNull.Value,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter()
                            {
                                ParameterName = $"@targetAlias",
                                Value = (object)model.TargetAlias ?? DBNull.Value,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter()
                            {
                                ParameterName = "@relatingTables",
                                Value =  (object)model.RelatingTables ?? DBNull.Value,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter()
                            {
                                ParameterName = "@relatingAliases",
                                Value = (object)model.RelatingAliases ?? DBNull.Value,
                                Direction = ParameterDirection.Input
                            }
                        };
                        // Each returned row becomes a GetOnClauseRelationshipViewModel, and the
                        // full result list is placed in OnClauses.
                        var queryResult = _executor.ExecuteStoredProcedure<GetOnClauseRelationshipViewModel>(sqlCommand, parameter);
                        result.OnClauses = queryResult;
                    }
                    // TableIndex is echoed whenever the database record exists, so the caller can
                    // place the result even when no clauses were searched.
                    result.TableIndex = model.TableIndex;
                }

                return result;
            }
        }

        #endregion

    }
}
