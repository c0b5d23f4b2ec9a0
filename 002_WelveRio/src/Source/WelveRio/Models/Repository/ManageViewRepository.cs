/*
 * Implements the MySQL side of a partial repository for saved SQL view definitions. It updates and
 * creates view records and fetches table columns and foreign-key based ON clauses through stored
 * procedures. Each method opens and disposes its own MySQLEQQueryEntities context, so no state is
 * shared between calls. Each method first requires an existing user whose LockoutEnabled flag is
 * false and an active database record, and reports any failure as a plain Exception with a
 * readable message. Only creation runs inside an explicit transaction.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Helpers.ControllerHelpers;
using WelveRio.Migrations;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepository : IManageViewRepository
    {
        /// <summary>
        /// Overwrites an existing view record built from the binding model and returns whether the
        /// save touched any row, plus the resulting status text.
        /// </summary>
        private UpdateBasicInformationViewModel UpdateBasicInformationMySQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (var db = new MySQLEQQueryEntities())
            {
                // MySQL caps identifier names at 64 characters, so a 64-character name passes and
                // a 65-character name throws before any query runs.
                if (model.SQLName.Length > 64)
                {
                    throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                }
                // A user whose LockoutEnabled flag is true is treated the same as a missing user.
                var userDb = db.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (userDb == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The entity is built from the binding model rather than loaded from the database,
                // so its key and every mapped field come from the caller.
                var updatedObj = Mapper.Map<tqqsqlview>(model);

                var viewDb = db.tqqsqlviews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (viewDb == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The uniqueness check skips the record being edited, so view 5 may keep its own
                // name, but renaming view 5 to a name already held by view 7 throws.
                var sqlViewDb = db.tqqsqlviews.Where(a => a.SQLName == updatedObj.SQLName && a.SQLViewId != updatedObj.SQLViewId)
                                .FirstOrDefault();
                if (sqlViewDb != null)
                {
                    throw new Exception("View name is in used.");
                }

                // ChangedBy is set only when the user row is found; otherwise it keeps whatever
                // the mapper produced.
                var userDetail = db.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                if (userDetail != null)
                {
                    updatedObj.ChangedBy = userDetail.UserName;
                }
                updatedObj.DateLastChanged = DateTime.Now;
                // The status depends on completeness: both the controlling-table list and the
                // selected-column list must be non-empty for AllSaved. For example, two tables and
                // zero columns give InProcess.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    var allsaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var firstStt = db.tqqstatus.Where(a => a.StatusDescription == allsaved).FirstOrDefault();
                    // If no status row matches the description, StatusId keeps the mapped value.
                    if (firstStt != null)
                    {
                        updatedObj.StatusId = firstStt.StatusId;
                    }
                }
                else
                {
                    var inProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var firstStt = db.tqqstatus.Where(a => a.StatusDescription == inProcess).FirstOrDefault();
                    if (firstStt != null)
                    {
                        updatedObj.StatusId = firstStt.StatusId;
                    }
                }
                // Attaching the detached entity and marking it Modified makes SaveChanges issue an
                // UPDATE of all its scalar properties without reading the row first.
                db.tqqsqlviews.Attach(updatedObj);
                db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                var result = new UpdateBasicInformationViewModel();
                // SaveChanges returns the number of affected rows, so any count above zero counts
                // as success.
                result.IsSuccess = db.SaveChanges() > 0;
                result.ViewStatus = updatedObj.tqqstatu.StatusDescription;
                return result;
            }
        }

        /// <summary>
        /// Inserts a new view record and returns its generated id. The whole sequence runs in one
        /// transaction that is rolled back on any exception.
        /// </summary>
        private AddCreatedViewViewModel CreateBasicInformationMySQL(AddCreatedViewBindingModel model, string userId)
        {
            using (var db = new MySQLEQQueryEntities())
            using (var dbTransaction = db.Database.BeginTransaction())
            {
                try
                {
                    // The same 64-character name limit as in the update path applies here.
                    if (model.SQLName.Length > 64)
                    {
                        throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                    }
                    var userDb = db.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                    if (userDb == null)
                    {
                        throw new Exception("User Id is not found or inactive.");
                    }

                    var database = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                    if (database == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }

                    var newObj = Mapper.Map<tqqsqlview>(model);
                    // Unlike the update path, any existing record with this name blocks creation,
                    // because the new record has no id to exclude yet.
                    var viewDb = db.tqqsqlviews.Where(a => a.SQLName == model.SQLName)
                                    .FirstOrDefault();
                    if (viewDb != null)
                    {
                        throw new Exception("View name is in used.");
                    }
                    // A new view always starts from the InProcess status when that status row
                    // exists.
                    var inProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var firstStt = db.tqqstatus.Where(a => a.StatusDescription == inProcess).FirstOrDefault();
                    if (firstStt != null)
                    {
                        newObj.StatusId = firstStt.StatusId;
                    }

                    var userDetail = db.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                    if (userDetail != null)
                    {
                        newObj.CreatedBy = userDetail.UserName;
                        newObj.ChangedBy = userDetail.UserName;
                    }
                    // Creation and last-change timestamps both use local server time.
                    newObj.DateCreated = DateTime.Now;
                    newObj.DateLastChanged = DateTime.Now;
                    // IsCreatedView is true exactly when the request is not a union of existing
                    // views.
                    newObj.IsCreatedView = !model.IsUnionAll ? true : false;

                    // The server instance, catalog and schema are copied from the database record
                    // so the view remembers where it was defined.
                    var cfg = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                    if (cfg != null)
                    {
                        newObj.SourceServerName = cfg.ServerInstance;
                        newObj.SQLCatalog = cfg.Database;
                        newObj.SQLSchema = cfg.Schema;
                    }

                    if (model.IsUnionAll)
                    {
                        // The union step runs before the record is added and saved, inside the try
                        // block. If it throws, the catch rolls back the transaction and nothing is
                        // committed.
                        UnionAllAnyViewMySQL(newObj, model.ViewsUnionAll, model.UnionType, userId);
                    }

                    db.tqqsqlviews.Add(newObj);
                    // SaveChanges fills the generated SQLViewId on newObj, which is read after the
                    // commit.
                    db.SaveChanges();
                    dbTransaction.Commit();

                    AddCreatedViewViewModel result = new AddCreatedViewViewModel();
                    result.SQLViewId = newObj.SQLViewId;
                    return result;
                }
                catch (Exception)
                {
                    // Rollback followed by a bare throw keeps the original exception and stack
                    // trace for the caller.
                    dbTransaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the column list of one table, produced by a stored procedure, together with the
        /// caller's ItemIndex.
        /// </summary>
        private GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClauseMySQL(GetColumnForTableDefineOnClauseBindingModel model, string userId)
        {
            using (var db = new MySQLEQQueryEntities())
            {
                GetColumnsForTableDefineOnClauseViewModel result = new GetColumnsForTableDefineOnClauseViewModel();
                var userDb = db.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (userDb == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var sqlDatabase = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (sqlDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var database = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (database != null)
                {
                    // The procedure receives the table name, database name, user id and
                    // right-table flag as bound parameters, so the values are never spliced into
                    // the SQL text.
                    string sp = "call pQQGetTableInformation (@TableName, @database, @UserId, @IsRightTable)";

                    var parms = new[]
                        {
                            new MySqlParameter ()
                            {
                                // Parameter names must match the placeholders in the call text.
                                ParameterName = "@TableName",
                                Value = model.TableName,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter ()
                            {
                                ParameterName = "@database",
                                Value = database.Database,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter ()
                            {
                                ParameterName = "@UserId",
                                Value = userId,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter ()
                            {
                                ParameterName = "@IsRightTable",
                                Value = model.IsRightTable,
                                Direction = ParameterDirection.Input
                            }
                        };
                    // SqlQuery maps each result column to the view-model property of the same
                    // name, and ToList runs the procedure immediately.
                    List<GetColumnForTableDefineOnClauseViewModel> columns = db.Database.SqlQuery<GetColumnForTableDefineOnClauseViewModel>(sp, parms).ToList();
                    result.Columns = columns;
                    // ItemIndex is copied back unchanged into the result alongside the columns.
                    result.ItemIndex = model.ItemIndex;
                }

                return result;
            }
        }

        /// <summary>
        /// Returns candidate ON clauses linking a target table to tables already in the query,
        /// found through foreign-key relationships by a stored procedure.
        /// </summary>
        private GetOnClauseRelationshipsViewModel GetOnClausesForTableMySQL(GetOnClauseBindingModel model, string userId)
        {
            using (var db = new MySQLEQQueryEntities())
            {
                GetOnClauseRelationshipsViewModel result = new GetOnClauseRelationshipsViewModel();
                var userDb = db.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (userDb == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var sqlDatabase = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (sqlDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var database = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (database != null)
                {
                    // With no relating tables there is nothing to join against, so the procedure
                    // is not called and OnClauses is left unset. TableIndex is still returned.
                    if (!string.IsNullOrEmpty(model.RelatingTables))
                    {
                        // Relating tables and their aliases are each passed as a single string
                        // parameter. The procedure receives them exactly as the caller sent them.
                        string sp = "call pQQSearchingFKRelationShip (@databaseName, @targetTable, @targetAlias, @relatingTables, @relatingAliases);";

                        var parms = new[]
                        {
                            new MySqlParameter ()
                            {
                                ParameterName = "@databaseName",
                                Value = database.Database,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter ()
                            {
                                ParameterName = "@targetTable",
                                Value = model.TargetTable,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter ()
                            {
                                ParameterName = "@targetAlias",
                                Value = model.TargetAlias,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter ()
                            {
                                ParameterName = "@relatingTables",
                                Value = model.RelatingTables,
                                Direction = ParameterDirection.Input
                            },
                            new MySqlParameter ()
                            {
                                ParameterName = "@relatingAliases",
                                Value = model.RelatingAliases,
                                Direction = ParameterDirection.Input
                            }
                        };
                        // Each result row is mapped by column name to an ON-clause view model, and
                        // the query runs when ToList enumerates it.
                        List<GetOnClauseRelationshipViewModel> onClauses = db.Database.SqlQuery<GetOnClauseRelationshipViewModel>(sp, parms).ToList();
                        result.OnClauses = onClauses;
                    }

                    // TableIndex is copied back unchanged, whether or not any ON clauses were
                    // found.
                    result.TableIndex = model.TableIndex;
                }

                return result;
            }
        }
    }
}
