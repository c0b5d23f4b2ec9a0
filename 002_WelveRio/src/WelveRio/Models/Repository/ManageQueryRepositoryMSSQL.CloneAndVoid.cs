/*
 * Copies a stored query definition into a new row, and moves a query to the Void or Inactive
 * status. Cloning loads the query with its included child collections, renames it and picks a
 * status. It saves the copy first, and only then rebuilds its function relations so they point at
 * the copy's new id and child rows. Every method opens its own context and first checks that the
 * user exists and is not locked out and that the target database is active. Status rows are found
 * by matching their description to an enum description.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        #region Clones
        /// <summary>
        /// Returns the new query's SQLExecId. It needs two SaveChanges calls: one for the copied
        /// query graph and one for the relations that depend on the id produced by the first.
        /// </summary>
        private CloneCreatedQueryViewModel CloneQueryMSSQL(CloneCreatedQueryBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                #region Validations
                // The user row is used for CreatedBy on the copied relations. The database row is
                // only checked for existence and activity.
                var createdBy = context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (createdBy == null) throw new Exception("User Id is not found or inactive.");

                var targetDb = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (targetDb == null) throw new Exception("Database Id is not found or inactive.");
                #endregion

                #region Mapped
                // With AsNoTracking the loaded graph is detached, so adding it at the save below
                // marks the query and every included child collection as new rows instead of
                // updating the original ones.
                var originalQuery = context.tQQSQLExecs
                                        .AsNoTracking()
                                        .Include("tQQSQLCreatorColumns")
                                        .Include("tQQSQLCreatorParams")
                                        .Include("tQQSQLCreatorSortBies")
                                        .Include("tQQSQLCreatorStaticWheres")
                                        .Include("tQQSQLExecParams")
                                        .Where(s => s.SQLExecId == model.SQLExecId)
                                        .FirstOrDefault();
                if (originalQuery == null) throw new Exception(string.Format("{0} is not found.", "View"));
                // The relations are read before the copy is saved, so they still carry the
                // original SQLExecId and are used as the source for the mapping below.
                var relations = context.tQQSQLFunctionRelations.Where(fr => fr.SQLExecId == model.SQLExecId).ToList();

                // The name must change before ProcName, because the new technical name is built
                // from the new SQLName. The clone name is computed from the old SQLName and old
                // ProcName.
                originalQuery.SQLName = GetCloneQueryName(originalQuery.SQLName, originalQuery.ProcName);
                originalQuery.ProcName = GetTechnicalName(originalQuery.SQLName, originalQuery.SQLCatalog);
                #endregion

                // AllSaved needs columns, static wheres, params and sort-bys all non-empty plus a
                // non-empty Epilogue. For example, a query with columns and params but no sort-by
                // gets InProcess. If the status row is not found, the copy keeps the original's
                // StatusId.
                if (originalQuery.tQQSQLCreatorColumns.Count > 0 && originalQuery.tQQSQLCreatorStaticWheres.Count > 0
                && originalQuery.tQQSQLCreatorParams.Count > 0 && originalQuery.tQQSQLCreatorSortBies.Count > 0
                && !string.IsNullOrEmpty(originalQuery.Epilogue))
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    tQQStatu stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null) originalQuery.StatusId = stt.StatusId;
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    tQQStatu stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null) originalQuery.StatusId = stt.StatusId;
                }

                //Save Copy
                context.tQQSQLExecs.Add(originalQuery);
                // This save must come before the relation loop, because newExecId is read from the
                // key the database assigns here.
                context.SaveChanges();

                #region Clone Function Relation
                if (relations.Any())
                {
                    // After SaveChanges the same object holds the new row's key. The child filters
                    // below rely on the children's SQLExecId having been fixed up to this value.
                    int newExecId = originalQuery.SQLExecId;

                    foreach (var originalFunctionRelation in relations)
                    {
                        // นำ json ของทั้ง function ของ view มา Deserialize แล้วเอา param values ตัวที่มี match หา param ของ query เลยเอา
                        SQLQueryFunctionArgNode queryFunctionArgNode = new SQLQueryFunctionArgNode();

                        #region Mapped originalQuery Condition id (current) With original query Condition id (view)
                        // SQLQueryConditionId
                        int? id = null;
                        // A condition id cannot be copied directly. The original condition is
                        // found in the database by FunctionId, old SQLExecId and CreatorSeq. The
                        // clone's matching condition is then found among the copied children by
                        // ConditionType, FromValue and ToValue. When several match, the first
                        // wins; when none match, id stays null.
                        if (originalFunctionRelation.SQLQueryConditionId != null)
                        {
                            var originalQueryCondition = context.tQQSQLCreatorStaticWheres.FirstOrDefault(v =>
                                   v.FunctionId == originalFunctionRelation.FunctionId
                                && v.SQLExecId == originalFunctionRelation.SQLExecId
                                && v.CreatorSeq == originalFunctionRelation.SQLQueryConditionId);

                            var clonedQueryCondition = originalQuery.tQQSQLCreatorStaticWheres.FirstOrDefault(nc =>
                                   nc.FunctionId == originalFunctionRelation.FunctionId
                                && nc.SQLExecId == newExecId
                                && nc.ConditionType == originalQueryCondition.ConditionType
                                && nc.FromValue == originalQueryCondition.FromValue
                                && nc.ToValue == originalQueryCondition.ToValue);

                            id = clonedQueryCondition?.CreatorSeq;
                        }
                        #endregion

                        #region Mapped Column id (current) With Column id (view)
                        // QueryColumnId
                        int? col = null;
                        // Columns are mapped the same way: the original is found by SeqNo, and the
                        // copy is matched by FunctionId, the new exec id and ExcelColumn. If no
                        // copied column matches, QueryColumnId is saved as null.
                        if (originalFunctionRelation.QueryColumnId != null)
                        {
                            var originalQueryColumn = context.tQQSQLCreatorColumns.FirstOrDefault(v =>
                                v.FunctionId == originalFunctionRelation.FunctionId
                             && v.SQLExecId == originalFunctionRelation.SQLExecId
                             && v.SeqNo == originalFunctionRelation.QueryColumnId);

                            var clonedQueryColumn = originalQuery.tQQSQLCreatorColumns.FirstOrDefault(nc =>
                                 nc.FunctionId == originalFunctionRelation.FunctionId
                              && nc.SQLExecId == newExecId
                              && nc.ExcelColumn == originalQueryColumn.ExcelColumn);

                            col = clonedQueryColumn?.SeqNo;
                        }
                        #endregion

                        // The view-shaped JSON is converted into the query-shaped node field by
                        // field. When ArgsJson is empty or has no Args, an unfilled node is
                        // serialized instead, so the copy never inherits the original JSON
                        // unchanged.
                        if (!string.IsNullOrEmpty(originalFunctionRelation.ArgsJson))
                        {
                            SQLViewFunctionArgNode viewFunctionArgNode = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(originalFunctionRelation.ArgsJson);
                            if (viewFunctionArgNode.Args != null)
                            {
                                queryFunctionArgNode.Name = viewFunctionArgNode.Name;
                                queryFunctionArgNode.SyntaxTemplate = viewFunctionArgNode.SyntaxTemplate;

                                foreach (var item in viewFunctionArgNode.Args)
                                {
                                    queryFunctionArgNode.Args.Add(new ParameterQueryInfoFunction()
                                    {
                                        ColumnName = item.ColumnName,
                                        DataType = item.DataType,
                                        ParameterName = item.ParameterName,
                                        ParameterType = item.ParameterType,
                                        ParameterOrder = item.ParameterOrder,
                                        ConstantValue = item.ConstantValue,
                                        IsRequired = item.IsRequired
                                    });
                                }
                            }
                        }

                        // OrderIndex is set to 1 rather than copied, and CreatedDate and CreatedBy
                        // describe the cloning user and time, not the original relation.
                        var functionRelation = new tQQSQLFunctionRelation()
                        {
                            FunctionId = originalFunctionRelation.FunctionId,
                            SQLExecId = newExecId,
                            SQLQueryConditionId = id,
                            QueryColumnId = col,
                            RelationType = originalFunctionRelation.RelationType,
                            ArgsJson = JsonConvert.SerializeObject(queryFunctionArgNode),
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now,
                            CreatedBy = createdBy.UserName,
                        };
                        context.tQQSQLFunctionRelations.Add(functionRelation);
                    }
                    // All new relations are written in this one save, after the loop. If an
                    // earlier step throws, the query copy from the first save stays in the
                    // database.
                    context.SaveChanges();
                }
                #endregion


                return new CloneCreatedQueryViewModel() { SQLExecId = originalQuery.SQLExecId };
            }
        }
        #endregion

        #region Void & Inactive
        /// <summary>
        /// Sets the query to Void when its StatusId is at least the InProcess status id, so this
        /// depends on the numeric order of status ids. For example, if InProcess has id 2, a query
        /// at 3 is voided and one at 1 returns false without saving.
        /// </summary>
        private BooleanViewModel VoidQueryMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                var createdBy = context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (createdBy == null) throw new Exception("User Id is not found or inactive.");

                var targetDb = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (targetDb == null) throw new Exception("Database Id is not found or inactive.");

                // The query is loaded through this context, so it is tracked. The Attach call and
                // the Modified state below make SaveChanges write every column, not only the
                // changed ones.
                var execquery = context.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);

                var query = execquery.FirstOrDefault();
                if (query == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var result = new BooleanViewModel(false);

                //from db
                string sttStrProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                tQQStatu tStatus = context.tQQStatus.Where(a => a.StatusDescription == sttStrProcess).FirstOrDefault();
                // If the InProcess row is missing, no status check is made. The method then falls
                // through and still saves ChangedBy and DateLastChanged. The same happens with the
                // status unchanged when the Void row is missing.
                if (tStatus != null)
                {
                    if (query.StatusId >= tStatus.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Void);
                        tQQStatu stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (stt != null)
                        {
                            query.StatusId = stt.StatusId;
                        }
                    }
                    else
                    {
                        //tStatus != null but not Process status -> does not void
                        result.IsSuccess = false;
                        return result;
                    }
                }

                // The audit fields are set for both a successful status change and the
                // fall-through cases above.
                query.ChangedBy = createdBy.UserName;
                query.DateLastChanged = DateTime.Now;
                context.tQQSQLExecs.Attach(query);
                context.Entry(query).State = EntityState.Modified;

                // IsSuccess is true when at least one row was written. An early return leaves it
                // false.
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }

        /// <summary>
        /// Same flow as voiding, but the change happens only when StatusId equals the Active status
        /// id exactly. Any other status returns false without saving.
        /// </summary>
        private BooleanViewModel InactivateQueryMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                var createdBy = context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (createdBy == null) throw new Exception("User Id is not found or inactive.");

                var targetDb = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (targetDb == null) throw new Exception("Database Id is not found or inactive.");

                var execquery = context.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);

                var query = execquery.FirstOrDefault();
                if (query == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var result = new BooleanViewModel(false);

                //from db
                string sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
                tQQStatu tStatus = context.tQQStatus.Where(a => a.StatusDescription == sttStrAct).FirstOrDefault();
                // If the Active row is not found, the status is left alone, but the audit fields
                // below are still saved and can report success.
                if (tStatus != null)
                {
                    if (query.StatusId == tStatus.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
                        tQQStatu stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (stt != null)
                        {
                            query.StatusId = stt.StatusId;
                        }
                    }
                    else
                    {
                        //tStatus != null but not Active status -> does not inactivate
                        result.IsSuccess = false;
                        return result;
                    }
                }

                query.ChangedBy = createdBy.UserName;
                query.DateLastChanged = DateTime.Now;

                // The entity is already tracked from the load. Setting Modified makes the update
                // include every mapped column, including the unchanged StatusId when the Inactive
                // row was missing.
                context.tQQSQLExecs.Attach(query);
                context.Entry(query).State = EntityState.Modified;

                // SaveChanges returns the number of affected rows, so any written row counts as
                // success.
                result.IsSuccess = context.SaveChanges() > 0;
                return result;

            }
        }

        #endregion
    }
}
