/*
 * Holds the SQL Server helpers behind the manage-view repository. Each helper opens its own
 * SQLServerEQQueryEntities context and first checks two things: that the calling user exists with
 * LockoutEnabled false, and that the requested database record is active. Update and create map
 * the binding model onto a tQQSQLView with AutoMapper, reject a SQL name that another view already
 * uses, stamp user name and local time, and pick a status row by the description of a
 * Constants.Status value. The column and ON-clause lookups run stored procedures through
 * Database.SqlQuery. Only creation runs inside an explicit transaction.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System;
using System.Linq;
using System.Web.Configuration;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Provide methods from manage views
    /// </summary>
    public partial class ManageViewRepository : IManageViewRepository
    {

        #region Private Methods

        /// <summary>
        /// UpdateBasicInformationMSSQL
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private UpdateBasicInformationViewModel UpdateBasicInformationMSSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            // A fresh context per call means nothing is tracked from earlier calls, and the using
            // block disposes it on every exit path, including the validation throws below.
            using (var db = new ModelContexts.SQLServerContext.SQLServerEQQueryEntities())
            {
                // A user whose LockoutEnabled flag is true is treated the same as a missing user,
                // so such an account cannot update views.
                var checkAspNetUserExistingOrNotActive = db.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkAspNetUserExistingOrNotActive == null)
                    throw new Exception("User Id is not found or inactive.");

                var checkDatabaseExistingOrNotActive = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (checkDatabaseExistingOrNotActive == null)
                    throw new Exception("Database Id is not found or inactive.");

                // The mapped object is a new, untracked entity built only from the binding model;
                // it is never loaded from the table before being saved.
                var updatedObj = Mapper.Map<ModelContexts.SQLServerContext.tQQSQLView>(model);

                // Any checks existence without loading the row, so the context tracks no other
                // instance with this key and the later Attach does not clash with one.
                var entityExists = db.tQQSQLViews.Any(s => s.SQLViewId == updatedObj.SQLViewId);
                if (!entityExists)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                // Excluding the view's own id lets a view be saved under its unchanged name.
                // Another view already holding that name stops the update.
                var exVw = db.tQQSQLViews.Where(a => a.SQLName == updatedObj.SQLName && a.SQLViewId != updatedObj.SQLViewId).FirstOrDefault();
                if (exVw != null)
                    throw new Exception("View name is in used.");

                // The user was already confirmed above, so this lookup only supplies the UserName
                // written to ChangedBy.
                var aspNetUser = db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                if (aspNetUser != null)
                    updatedObj.ChangedBy = aspNetUser.UserName;

                updatedObj.DateLastChanged = DateTime.Now;

                // Status rule: both lists non-empty gives AllSaved, otherwise InProcess. For
                // example, 2 controlling tables with 0 selected columns gives InProcess.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    // If no status row has this description, StatusId keeps whatever value the
                    // mapper set.
                    var stt = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                        updatedObj.StatusId = stt.StatusId;
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stt = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                        updatedObj.StatusId = stt.StatusId;
                }

                // Attaching and then marking the entry Modified flags every scalar property, so
                // SaveChanges writes the whole row from the mapped values.
                db.tQQSQLViews.Attach(updatedObj);
                db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                UpdateBasicInformationViewModel result = new UpdateBasicInformationViewModel();
                // IsSuccess is true only when SaveChanges reports at least one affected row.
                result.IsSuccess = db.SaveChanges() > 0;
                // The status text comes from the entity's tQQStatu navigation after the save.
                result.ViewStatus = updatedObj.tQQStatu.StatusDescription;

                return result;
            }
        }

        /// <summary>
        /// CreateBasicInformationMSSQL
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private AddCreatedViewViewModel CreateBasicInformationMSSQL(AddCreatedViewBindingModel model, string userId)
        {
            using (var db = new ModelContexts.SQLServerContext.SQLServerEQQueryEntities())
            {
                // The transaction covers the checks, the union-all call and the insert, so a
                // failure in any of them leaves nothing committed.
                using (System.Data.Entity.DbContextTransaction dbContextTransaction = db.Database.BeginTransaction())
                {
                    try
                    {
                        var checkAspNetUserExistingOrNotActive = db.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                        if (checkAspNetUserExistingOrNotActive == null)
                            throw new Exception("User Id is not found or inactive.");

                        var checkDatabaseExistingOrNotActive = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                        if (checkDatabaseExistingOrNotActive == null)
                            throw new Exception("Database Id is not found or inactive.");

                        var sqlView = Mapper.Map<ModelContexts.SQLServerContext.tQQSQLView>(model);
                        // Names are compared against every existing view, since a new view has no
                        // id of its own to exclude.
                        var existingSQLView = db.tQQSQLViews.Where(a => a.SQLName == model.SQLName).FirstOrDefault();
                        if (existingSQLView != null)
                            throw new Exception("View name is in used.");

                        // New views start as InProcess whenever a status row with that description
                        // exists.
                        string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                        var stt = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (stt != null)
                            sqlView.StatusId = stt.StatusId;

                        var aspNetUser = db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                        if (aspNetUser != null)
                        {
                            sqlView.CreatedBy = aspNetUser.UserName;
                            sqlView.ChangedBy = aspNetUser.UserName;
                        }

                        sqlView.DateCreated = DateTime.Now;
                        sqlView.DateLastChanged = DateTime.Now;
                        // IsCreatedView is the inverse of IsUnionAll: a union-all view is stored
                        // with false, any other view with true.
                        sqlView.IsCreatedView = (!model.IsUnionAll) ? true : false;

                        // Server instance, catalog and schema are copied from the chosen database
                        // record onto the new view.
                        var db1 = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                        if (db1 != null)
                        {
                            sqlView.SourceServerName = db1.ServerInstance;
                            sqlView.SQLCatalog = db1.Database;
                            sqlView.SQLSchema = db1.Schema;
                        }

                        // Union-all views hand the not-yet-saved sqlView, the chosen views and the
                        // union type to UnionAllAnyViewMSSQL before the insert.
                        if (model.IsUnionAll)
                        {
                            var returnViewsUnionAll = UnionAllAnyViewMSSQL(sqlView, model.ViewsUnionAll, model.UnionType, userId);
                        }

                        // SaveChanges fills the generated SQLViewId. Commit follows, and the id is
                        // returned to the caller.
                        db.tQQSQLViews.Add(sqlView);
                        db.SaveChanges();
                        dbContextTransaction.Commit();

                        return new AddCreatedViewViewModel() { SQLViewId = sqlView.SQLViewId };
                    }
                    catch (Exception)
                    {
                        // The rollback undoes everything in this transaction. The bare throw then
                        // passes the original exception up with its stack intact.
                        dbContextTransaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// GetColumnsForTableDefineClauseMSSQL
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClauseMSSQL(GetColumnForTableDefineOnClauseBindingModel model, string userId)
        {
            using (var db = new ModelContexts.SQLServerContext.SQLServerEQQueryEntities())
            {
                // The result is created up front, so if the second database lookup finds nothing
                // it is returned with no columns and no index.
                var result = new GetColumnsForTableDefineOnClauseViewModel();

                var checkAspNetUserExistingOrNotActive = db.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkAspNetUserExistingOrNotActive == null)
                    throw new Exception("User Id is not found or inactive.");

                var db1 = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (db1 == null)
                    throw new Exception("Database Id is not found or inactive.");

                // This repeats the lookup without the IsActive filter; the active check above has
                // already passed for the same id.
                var db1Desc = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (db1Desc != null)
                {
                    // The command text names parameters that are matched to the SqlParameter array
                    // by name, so values are bound rather than spliced into the SQL.
                    string sqlStr = "pQQGetTableInformation @TableName, @database, @UserId, @IsRightTable";

                    System.Data.SqlClient.SqlParameter[] para = new System.Data.SqlClient.SqlParameter[4];
                    para[0] = new System.Data.SqlClient.SqlParameter { ParameterName = "@TableName", Value = model.TableName, Direction = System.Data.ParameterDirection.Input };
                    para[1] = new System.Data.SqlClient.SqlParameter { ParameterName = "@database", Value = db1Desc.Database, Direction = System.Data.ParameterDirection.Input };
                    para[2] = new System.Data.SqlClient.SqlParameter { ParameterName = "@UserId", Value = userId, Direction = System.Data.ParameterDirection.Input };
                    para[3] = new System.Data.SqlClient.SqlParameter { ParameterName = "@IsRightTable", Value = model.IsRightTable, Direction = System.Data.ParameterDirection.Input };

                    // SqlQuery maps result columns onto view-model properties by name, and ToList
                    // runs the procedure while the context is still open.
                    var cols = db.Database.SqlQuery<GetColumnForTableDefineOnClauseViewModel>(sqlStr, para).ToList();
                    result.Columns = cols;
                    // ItemIndex is echoed back so the caller can match these columns to the
                    // request that asked for them.
                    result.ItemIndex = model.ItemIndex;
                }

                return result;
            }
        }

        /// <summary>
        /// GetOnClausesForTableMSSQL
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private GetOnClauseRelationshipsViewModel GetOnClausesForTableMSSQL(GetOnClauseBindingModel model, string userId)
        {
            using (var db = new ModelContexts.SQLServerContext.SQLServerEQQueryEntities())
            {
                // On the no-database path this result comes back without OnClauses or TableIndex
                // set.
                var result = new GetOnClauseRelationshipsViewModel();

                var checkAspNetUserExistingOrNotActive = db.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkAspNetUserExistingOrNotActive == null)
                    throw new Exception("User Id is not found or inactive.");

                var db1 = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (db1 == null)
                    throw new Exception("Database Id is not found or inactive.");

                var db1Desc = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (db1Desc != null)
                {
                    // The relationship procedure runs only when RelatingTables has text; otherwise
                    // OnClauses keeps its default but TableIndex is still returned.
                    if (!string.IsNullOrEmpty(model.RelatingTables))
                    {
                        // RelatingTables and RelatingAliases are each passed as one string value,
                        // so any splitting of several tables happens inside the procedure.
                        string sqlStr = "pQQSearchingFKRelationShip @Database, @targetTable, @targetAlias, @relatingTables, @relatingAliases";

                        System.Data.SqlClient.SqlParameter[] para = new System.Data.SqlClient.SqlParameter[5];
                        para[0] = new System.Data.SqlClient.SqlParameter { ParameterName = "@Database", Value = db1Desc.Database, Direction = System.Data.ParameterDirection.Input };
                        para[1] = new System.Data.SqlClient.SqlParameter { ParameterName = "@targetTable", Value = model.TargetTable, Direction = System.Data.ParameterDirection.Input };
                        para[2] = new System.Data.SqlClient.SqlParameter { ParameterName = "@targetAlias", Value = model.TargetAlias, Direction = System.Data.ParameterDirection.Input };
                        para[3] = new System.Data.SqlClient.SqlParameter { ParameterName = "@relatingTables", Value = model.RelatingTables, Direction = System.Data.ParameterDirection.Input };
                        para[4] = new System.Data.SqlClient.SqlParameter { ParameterName = "@relatingAliases", Value = model.RelatingAliases, Direction = System.Data.ParameterDirection.Input };

                        // Each row returned by the procedure is mapped by column name onto a
                        // GetOnClauseRelationshipViewModel.
                        var onClauses = db.Database.SqlQuery<GetOnClauseRelationshipViewModel>(sqlStr, para).ToList();
                        result.OnClauses = onClauses;
                    }
                    result.TableIndex = model.TableIndex;
                }

                return result;
            }
        }

        /// <summary>
        /// GetDetailImportedViewMSSQL
        /// </summary>
        /// <param name="id"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        private GetImportedViewDetailViewModel GetDetailImportedViewMSSQL(int id, CommonEQQRequestModel model, string userId)
        {
            using (var db = new ModelContexts.SQLServerContext.SQLServerEQQueryEntities())
            {
                var checkAspNetUserExistingOrNotActive = db.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkAspNetUserExistingOrNotActive == null)
                    throw new Exception("User Id is not found or inactive.");

                var checkDatabaseExistingOrNotActive = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (checkDatabaseExistingOrNotActive == null)
                    throw new Exception("Database Id is not found or inactive.");

                // The view is looked up by the id argument alone; the DatabaseId in the model is
                // only used for the active check above.
                var entity = db.tQQSQLViews.Where(s => s.SQLViewId == id).FirstOrDefault();
                if (entity == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                var view = Mapper.Map<GetImportedViewDetailViewModel>(entity);

                // Status stays null when no status row matches the view's StatusId.
                view.Status = db.tQQStatus.Where(a => a.StatusId == view.StatusId).Select(a => a.StatusDescription).FirstOrDefault();

                // AsEnumerable ends the database query here, so the Mapper.Map projection on the
                // next line runs in memory over the loaded tQQSQLExecs rows.
                var queries = db.tQQSQLExecs.Where(a => a.FromObjectName.Equals(view.SQLName)).AsEnumerable();
                view.QueryUsingViewList = queries.Select(f => Mapper.Map<GetQueryUsingViewViewModel>(f)).ToList();

                // Each query's status description is fetched with its own lookup, one database
                // round trip per query in the list.
                foreach (var item in view.QueryUsingViewList)
                {
                    item.Status = db.tQQStatus.Where(a => a.StatusId == item.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                }

                return view;
            }
        }

        #endregion
    }
}
