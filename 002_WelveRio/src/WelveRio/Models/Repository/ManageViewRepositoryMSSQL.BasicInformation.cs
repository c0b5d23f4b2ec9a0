/*
 * Reads and writes the view records behind the view editor, using an Entity Framework context for
 * SQL Server. Every method opens its own context from the factory and first checks two things: the
 * user must exist with lockout not enabled, and the database id must match an active record.
 * Create and update map the binding model onto a tQQSQLView with AutoMapper, enforce a unique
 * SQLName, stamp the user name and time, and find a status id by matching enum description text.
 * The two lookup methods call stored procedures through the shared _executor. The detail method
 * maps a stored view and adds the executions whose FromObjectName equals its SQLName.
 */
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Linq;
using WelveRio.Models.IRepositoryHelpers;
using System.Data.SqlClient;
using System.Data;
using Unity;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Update basic information for created view
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        private UpdateBasicInformationViewModel UpdateBasicInformationMSSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            // The context is created per call and disposed when the using block ends, so no entity
            // stays tracked between calls.
            using (SQLServerEQQueryEntities dbContext = _sQLServerEQQDbContext.Create())
            {
                // A user who exists but has LockoutEnabled set is rejected with the same message
                // as a missing id.
                tQQAspNetUser user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // An inactive database is treated the same as an unknown id.
                tQQDatabase database = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // This is a new, detached object built only from the binding model. Properties the
                // mapping does not fill keep their type defaults, and those are the values saved
                // once the whole entity is marked Modified below.
                tQQSQLView updatedObj = AutoMapper.Mapper.Map<tQQSQLView>(model);
                // Only the existence check runs here; the row is never loaded. If it were loaded,
                // the context would already track an entity with this key, and attaching
                // updatedObj later would then fail.
                var viewEntity = dbContext.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);

                if(!viewEntity.Any())
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                
                // The view's own id is excluded, so keeping the current name passes. Renaming view
                // 5 to a name that view 8 holds throws.
                tQQSQLView checkSameSQLNameEntity = dbContext.tQQSQLViews.Where(a => a.SQLName == updatedObj.SQLName && a.SQLViewId != updatedObj.SQLViewId).FirstOrDefault();

                if (checkSameSQLNameEntity != null)
                {
                    throw new Exception("View name is in used.");
                }

                //UpdateWhoId
                tQQAspNetUser creator = dbContext.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                // This repeats the user query without the lockout filter. Since the user was found
                // above, it finds the same row.
                if (creator != null)
                {
                    updatedObj.ChangedBy = creator.UserName;
                }

                //Update modified date
                updatedObj.DateLastChanged = DateTime.Now;

                //Update Status
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    // With, say, 2 controlling tables and 3 selected columns the status is
                    // AllSaved; with 2 tables and 0 columns the else branch picks InProcess. If no
                    // status row has the matching description, StatusId keeps whatever the mapping
                    // gave it.
                    string status = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    tQQStatu saveStatus = dbContext.tQQStatus.Where(a => a.StatusDescription == status).FirstOrDefault();
                    if (saveStatus != null)
                    {
                        updatedObj.StatusId = saveStatus.StatusId;
                    }
                }
                else
                {
                    // The view has no controlling table or no selected column yet, so it is marked
                    // as still in process.
                    string status = Utility.GetEnumDescription(Constants.Status.InProcess);
                    tQQStatu saveStatus = dbContext.tQQStatus.Where(a => a.StatusDescription == status).FirstOrDefault();
                    if (saveStatus != null)
                    {
                        updatedObj.StatusId = saveStatus.StatusId;
                    }
                }

                // Attaching and then forcing Modified makes SaveChanges issue an UPDATE covering
                // all scalar columns, without first reading the stored row.
                dbContext.tQQSQLViews.Attach(updatedObj);
                dbContext.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                // SaveChanges returns the number of affected rows, so success means at least one
                // row was written. ViewStatus reads the tQQStatu navigation property after the
                // save. This depends on the context resolving it from StatusId, so it must stay
                // inside the using block.
                return new UpdateBasicInformationViewModel { IsSuccess = dbContext.SaveChanges() > 0, ViewStatus = updatedObj.tQQStatu.StatusDescription };
            }
        }

        /// <summary>
        /// Create basic information for created view
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        private AddCreatedViewViewModel CreateBasicInformationMSSQL(AddCreatedViewBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = _sQLServerEQQDbContext.Create())
            {
                // The transaction wraps this context's SaveChanges. Validation failures thrown
                // before any write still go through the rollback in the catch.
                using (var dbContextTransaction = dbContext.Database.BeginTransaction())
                {
                    try
                    {
                        tQQAspNetUser user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                        if (user == null)
                        {
                            throw new Exception("User Id is not found or inactive.");
                        }

                        tQQDatabase database = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                        if (database == null)
                        {
                            throw new Exception("Database Id is not found or inactive.");
                        }

                        tQQSQLView result = AutoMapper.Mapper.Map<tQQSQLView>(model);
                        // Unlike the update, no id is excluded here: any existing view with this
                        // SQLName blocks the insert.
                        tQQSQLView checkSameSQLNameEntity = dbContext.tQQSQLViews.Where(a => a.SQLName == model.SQLName).FirstOrDefault();

                        if (checkSameSQLNameEntity != null)
                        {
                            throw new Exception("View name is in used.");
                        }

                        //Update Status
                        string status = Utility.GetEnumDescription(Constants.Status.InProcess);
                        tQQStatu saveStatus = dbContext.tQQStatus.Where(a => a.StatusDescription == status).FirstOrDefault();
                        if (saveStatus != null)
                        {
                            result.StatusId = saveStatus.StatusId;
                        }

                        //UpdateWhoId
                        tQQAspNetUser creator = dbContext.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                        if (creator != null)
                        {
                            result.CreatedBy = creator.UserName;
                            result.ChangedBy = creator.UserName;
                        }

                        result.DateCreated = DateTime.Now;
                        result.DateLastChanged = DateTime.Now;
                        // A union-all view is not flagged as a created view, and every other view
                        // is.
                        result.IsCreatedView = !model.IsUnionAll;

                        // This is the same database row validated above, queried again to copy its
                        // server instance, catalog and schema onto the view.
                        var targetDatabase = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                        if (targetDatabase != null)
                        {
                            result.SourceServerName = targetDatabase.ServerInstance;
                            result.SQLCatalog = targetDatabase.Database;
                            result.SQLSchema = targetDatabase.Schema;
                        }

                        if (model.IsUnionAll)
                        {
                            // The unsaved entity is passed here, before it is added to this
                            // context, along with the views to combine and the union type.
                            var unionAllAnyViewResult = UnionAllAnyViewMSSQL(result, model.ViewsUnionAll, model.UnionType, userId);
                        }

                        dbContext.tQQSQLViews.Add(result);

                        // Saving before the commit lets the insert roll back if the commit is not
                        // reached. The SQLViewId read below is the value on result after the save.
                        dbContext.SaveChanges();
                        dbContextTransaction.Commit();

                        // reinint data for return
                        AddCreatedViewViewModel returnEntity = new AddCreatedViewViewModel
                        {
                            SQLViewId = result.SQLViewId,
                        };
                        // The caller gets only the id of the new view, not the entity.
                        return returnEntity;
                    }
                    catch (Exception)
                    {
                        // Rollback is followed by a bare throw, so the caller sees the original
                        // exception and stack trace.
                        dbContextTransaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Get columns for table define on clause of created view
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        private GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClauseMSSQL(GetColumnForTableDefineOnClauseBindingModel model, string userId)
        {
            // Here the context is used only for validation; the column data comes from the stored
            // procedure via _executor.
            using (SQLServerEQQueryEntities dbContext = _sQLServerEQQDbContext.Create())
            {
                GetColumnsForTableDefineOnClauseViewModel _result = new GetColumnsForTableDefineOnClauseViewModel();

                tQQAspNetUser user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                tQQDatabase database = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Always true at this point, because a null database has already thrown.
                if (database != null)
                {
                    // The EXEC text names its parameters, and the values are bound through the
                    // SqlParameter array rather than placed into the string.
                    string storeProceduceName = "pQQGetTableInformation @TableName, @database, @UserId, @IsRightTable";

                    SqlParameter[] parms = new SqlParameter[]
                    {
                            new SqlParameter() {ParameterName= "@TableName",Value=model.TableName, Direction = ParameterDirection.Input},
                            new SqlParameter() {ParameterName= "@database",Value=database.Database, Direction = ParameterDirection.Input},
                            new SqlParameter() {ParameterName= "@UserId",Value=userId, Direction = ParameterDirection.Input},
                            new SqlParameter() {ParameterName= "@IsRightTable", Value= model.IsRightTable, Direction = ParameterDirection.Input},
                    };

                    // The procedure receives the catalog name from the database record, not the
                    // DatabaseId, together with the user id and the left/right side flag.
                    var columnsForTable = _executor.ExecuteStoredProcedure<GetColumnForTableDefineOnClauseViewModel>(storeProceduceName, parms);
                    _result.Columns = columnsForTable;
                    // ItemIndex is echoed back so the caller can match the returned columns to the
                    // clause row that asked for them.
                    _result.ItemIndex = model.ItemIndex;
                }

                return _result;
            }
        }

        /// <summary>
        /// Get on clauses for table of created view
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        private GetOnClauseRelationshipsViewModel GetOnClausesForTableMSSQL(GetOnClauseBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities dbContext = _sQLServerEQQDbContext.Create())
            {
                GetOnClauseRelationshipsViewModel _result = new GetOnClauseRelationshipsViewModel();
                #region Validate

                tQQAspNetUser user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                tQQDatabase database = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                #endregion

                // This re-reads the row already validated as active; only its Database name is
                // used.
                var targetDatabase = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (targetDatabase != null)
                {
                    // When RelatingTables is null or empty no procedure runs, and OnClauses keeps
                    // the value the new view model starts with. TableIndex is still set.
                    if (!string.IsNullOrEmpty(model.RelatingTables))
                    {
                        string storeProceduceName = "pQQSearchingFKRelationShip @Database, @targetTable, @targetAlias, @relatingTables, @relatingAliases";

                        SqlParameter[] parms = new SqlParameter[]
                        {
                            new SqlParameter() {ParameterName= "@Database",Value=targetDatabase.Database, Direction = ParameterDirection.Input},
                            new SqlParameter() {ParameterName= "@targetTable", Value= model.TargetTable, Direction = ParameterDirection.Input},
                            new SqlParameter() {ParameterName= "@targetAlias", Value= model.TargetAlias, Direction = ParameterDirection.Input},
                            new SqlParameter() {ParameterName= "@relatingTables", Value= model.RelatingTables, Direction = ParameterDirection.Input},
                            new SqlParameter() {ParameterName= "@relatingAliases", Value= model.RelatingAliases, Direction = ParameterDirection.Input},
                        };

                        // The procedure receives the target table and alias plus the relating
                        // tables and aliases exactly as the caller sent them.
                        var onClauses = _executor.ExecuteStoredProcedure<GetOnClauseRelationshipViewModel>(storeProceduceName, parms);
                        _result.OnClauses = onClauses;
                    }
                    // TableIndex is echoed so the caller knows which table in its list these
                    // clauses belong to.
                    _result.TableIndex = model.TableIndex;
                }

                return _result;
            }
        }

        /// <summary>
        /// Get detail view
        /// </summary>
        /// <param name="id"></param>
        private GetImportedViewDetailViewModel GetDetailImportedViewMSSQL(int id, CommonEQQRequestModel model, string userId)
        {
            // The id argument selects the view; the request model supplies only the DatabaseId to
            // validate.
            using (SQLServerEQQueryEntities dbContext = _sQLServerEQQDbContext.Create())
            {
                #region Validate
                tQQAspNetUser user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                tQQDatabase database = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                #endregion

                // The view is looked up by id alone, with no filter on database or status.
                var result = dbContext.tQQSQLViews.Where(s => s.SQLViewId == id).FirstOrDefault();
                if (result == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Status is filled in separately because only StatusId comes over from the entity.
                // It is null when no status row matches.
                var returnResult = AutoMapper.Mapper.Map<GetImportedViewDetailViewModel>(result);
                returnResult.Status = dbContext.tQQStatus.Where(a => a.StatusId == returnResult.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                // Get query using view
                var lstExe = dbContext.tQQSQLExecs.Where(a => a.FromObjectName.Equals(returnResult.SQLName)).AsEnumerable();
                returnResult.QueryUsingViewList = lstExe.Select(f => AutoMapper.Mapper.Map<GetQueryUsingViewViewModel>(f)).ToList();

                // This sends one status query per related execution, so a view used by 10
                // executions costs 10 extra round trips.
                foreach (var item in returnResult.QueryUsingViewList)
                {
                    item.Status = dbContext.tQQStatus.Where(a => a.StatusId == item.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                }

                return returnResult;
            }
        }
    }
}
