/*
 * Clones, voids and inactivates saved query records in the PostgreSQL metadata store, each method
 * opening its own context from _postgreSQLEQQDbContext.Create() and disposing it on return. Every
 * method first requires a user that is not locked out and an active database row, throwing
 * otherwise, then loads the query by SQLExecId. Cloning reads the query and its child collections
 * untracked, renames it, picks a status, inserts it as a new graph, then copies its function
 * relations so they point at the new query's children. Voiding and inactivating move StatusId by
 * comparing it with status rows looked up by enum description, then stamp the changing user and
 * time.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using System;
using System.Linq;
using System.Data;
using System.Data.Entity;
using WelveRio.Models.ModelContexts;
using Newtonsoft.Json;
namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Returns the SQLExecId of the new copy. Two saves are needed: the first inserts the
        /// cloned query and children so their keys exist, the second inserts relations that refer
        /// to those keys.
        /// </summary>
        private CloneCreatedQueryViewModel CloneQueryPostgreSQL(CloneCreatedQueryBindingModel model, string userId)
        {
            using (var qxQuery = _postgreSQLEQQDbContext.Create())
            {
                var user = qxQuery.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var tQQDatabase = qxQuery.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (tQQDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Loaded without tracking, so the later Add marks this whole graph, included
                // children too, as added, and saving inserts them as new rows instead of updating
                // the original.
                var oldQuery = qxQuery.tQQSQLExecs
                    .AsNoTracking()
                    .Include(s => s.tQQSQLCreatorColumns)
                    .Include(s => s.tQQSQLCreatorParams)
                    .Include(s => s.tQQSQLCreatorSortBies)
                    .Include(s => s.tQQSQLCreatorStaticWheres)
                    .Include(s => s.tQQSQLExecParams)
                    .FirstOrDefault(x => x.SQLExecId == model.SQLExecId);

                if (oldQuery == null)
                {
                    // The resulting message is "View is not found."
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Materialized now, before the clone is saved, so the list holds only the original
                // query's relations.
                var listFunctionRelation = qxQuery.tQQSQLFunctionRelations.Where(fr => fr.SQLExecId == model.SQLExecId).ToList();

                // The order of these two lines matters: ProcName is rebuilt from the SQLName just
                // assigned, not from the original name.
                oldQuery.SQLName = GetCloneQueryName(oldQuery.SQLName, oldQuery.ProcName);
                oldQuery.ProcName = GetTechnicalName(oldQuery.SQLName, oldQuery.SQLCatalog);

                // AllSaved is used only when all four child collections are non-empty and Epilogue
                // is set; for example, a query with columns, conditions and parameters but no sort
                // order gets InProcess. If the matching status row is missing, the status copied
                // from the original stays.
                if (oldQuery.tQQSQLCreatorColumns.Count > 0 && oldQuery.tQQSQLCreatorStaticWheres.Count > 0 && oldQuery.tQQSQLCreatorParams.Count > 0 && oldQuery.tQQSQLCreatorSortBies.Count > 0 && !string.IsNullOrEmpty(oldQuery.Epilogue))
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var tQQSttAllSaved = qxQuery.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (tQQSttAllSaved != null)
                    {
                        oldQuery.StatusId = (int?)tQQSttAllSaved.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var tQQSttProcess = qxQuery.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (tQQSttProcess != null)
                    {
                        oldQuery.StatusId = (int?)tQQSttProcess.StatusId;
                    }
                }

                // Add is what inserts the copy; after SaveChanges, oldQuery and its children carry
                // the keys of the new rows, which the relation loop below reads.
                qxQuery.tQQSQLExecs.Add(oldQuery);
                qxQuery.SaveChanges();

                if (listFunctionRelation.Any())
                {
                    // Clone list function relation
                    int newExecId = oldQuery.SQLExecId;
                    // Each relation identifies its condition or column by key inside the original
                    // query, so the matching child of the clone has to be found by its content and
                    // its new key used instead.
                    foreach (var originalFunctionRelation in listFunctionRelation)
                    {
                        // Starts empty; when ArgsJson is empty or its Args is null, this empty
                        // node is what gets serialized into the new relation.
                        SQLQueryFunctionArgNode argFunction = new SQLQueryFunctionArgNode();
                        int? newSQLQueryConditionId = null;
                        if (originalFunctionRelation.SQLQueryConditionId != null)
                        {
                            // The original condition is read from the database by its CreatorSeq;
                            // the clone's counterpart is then searched in memory by FunctionId,
                            // the new exec id, ConditionType, FromValue and ToValue. With no
                            // match, the new relation keeps a null condition id.
                            var originalQueryCondition = qxQuery.tQQSQLCreatorStaticWheres.FirstOrDefault(v => v.FunctionId == originalFunctionRelation.FunctionId && v.SQLExecId == originalFunctionRelation.SQLExecId && v.CreatorSeq == originalFunctionRelation.SQLQueryConditionId);
                            var newQueryCondition = oldQuery.tQQSQLCreatorStaticWheres.FirstOrDefault(nc => nc.FunctionId == originalFunctionRelation.FunctionId && nc.SQLExecId == newExecId && nc.ConditionType == originalQueryCondition.ConditionType && nc.FromValue == originalQueryCondition.FromValue && nc.ToValue == originalQueryCondition.ToValue);
                            newSQLQueryConditionId = newQueryCondition?.CreatorSeq;
                        }
                        int? newSQLQueryColumnId = null;
                        if (originalFunctionRelation.QueryColumnId != null)
                        {
                            // Columns are matched the same way but only by FunctionId, the new
                            // exec id and ExcelColumn; the first match's SeqNo becomes the new
                            // column id, or null when none matches.
                            var originalQueryColumn = qxQuery.tQQSQLCreatorColumns.FirstOrDefault(v => v.FunctionId == originalFunctionRelation.FunctionId && v.SQLExecId == originalFunctionRelation.SQLExecId && v.SeqNo == originalFunctionRelation.QueryColumnId);
                            var newQueryColumn = oldQuery.tQQSQLCreatorColumns.FirstOrDefault(nc => nc.FunctionId == originalFunctionRelation.FunctionId && nc.SQLExecId == newExecId && nc.ExcelColumn == originalQueryColumn.ExcelColumn);
                            newSQLQueryColumnId = newQueryColumn?.SeqNo;
                        }

                        if (!string.IsNullOrEmpty(originalFunctionRelation.ArgsJson))
                        {
                            // The stored JSON is read as a view-function node and rebuilt item by
                            // item as a query-function node; Name and SyntaxTemplate are copied
                            // only when Args is present.
                            SQLViewFunctionArgNode argOriginalFunction = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(originalFunctionRelation.ArgsJson);
                            if (argOriginalFunction.Args != null)
                            {
                                argFunction.Name = argOriginalFunction.Name;
                                argFunction.SyntaxTemplate = argOriginalFunction.SyntaxTemplate;
                                foreach(var argOriginalFunctionItem in argOriginalFunction.Args)
                                {
                                    argFunction.Args.Add(new ParameterQueryInfoFunction() {
                                        ColumnName = argOriginalFunctionItem.ColumnName,
                                        DataType = argOriginalFunctionItem.DataType,
                                        ParameterName = argOriginalFunctionItem.ParameterName,
                                        ParameterType = argOriginalFunctionItem.ParameterType,
                                        ParameterOrder = argOriginalFunctionItem.ParameterOrder,
                                        ConstantValue = argOriginalFunctionItem.ConstantValue,
                                        IsRequired = argOriginalFunctionItem.IsRequired,
                                    });
                                }
                            }
                        }
                    
                        // OrderIndex is set to 1 for every copied relation, whatever the original
                        // had; CreatedBy is the cloning user, not the original author.
                        var newFunctionRelation = new tQQSQLFunctionRelation()
                        {
                            FunctionId = originalFunctionRelation.FunctionId,
                            SQLExecId = newExecId,
                            SQLQueryConditionId = newSQLQueryConditionId,
                            QueryColumnId = newSQLQueryColumnId,
                            RelationType = originalFunctionRelation.RelationType,
                            ArgsJson = JsonConvert.SerializeObject(argFunction),
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now,
                            CreatedBy = user.UserName
                        };
                        qxQuery.tQQSQLFunctionRelations.Add(newFunctionRelation);
                    }
                    // A single save writes all relations added in the loop.
                    qxQuery.SaveChanges();
                }

                return new CloneCreatedQueryViewModel() { SQLExecId = oldQuery.SQLExecId };
            }

        }

        /// <summary>
        /// Sets a query to Void only if its StatusId is numerically at least the InProcess status
        /// id, so the rule depends on how status ids are ordered. Example: InProcess has id 2; a
        /// query at 3 is voided, a query at 1 returns false with nothing saved.
        /// </summary>
        private BooleanViewModel VoidQueryPostgreSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var qxQuery = _postgreSQLEQQDbContext.Create())
            {
                var user = qxQuery.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var tQQDatabase = qxQuery.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (tQQDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                tQQSQLExec qxSQLExec = qxQuery.tQQSQLExecs.FirstOrDefault(s => s.SQLExecId == model.SQLExecId);
                if (qxSQLExec == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                BooleanViewModel result = new BooleanViewModel(false);
                var sttStrProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var tQQSttProcess = qxQuery.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrProcess);
                // If the InProcess row cannot be found, the check is skipped entirely and only the
                // change stamp below is saved; the same happens when the Void row is missing.
                if (tQQSttProcess != null)
                {
                    // A null StatusId makes this comparison false, so such a query takes the early
                    // false return.
                    if (qxSQLExec.StatusId >= tQQSttProcess.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Void);
                        var tQQStt = qxQuery.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                        if (tQQStt != null)
                        {
                            qxSQLExec.StatusId = tQQStt.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                qxSQLExec.ChangedBy = user.UserName;
                qxSQLExec.DateLastChanged = DateTime.Now;

                // The entity is already tracked by this context, so Attach does not add it again;
                // setting Modified makes SaveChanges write all its columns.
                qxQuery.tQQSQLExecs.Attach(qxSQLExec);
                qxQuery.Entry(qxSQLExec).State = EntityState.Modified;
                // Success means at least one row was written.
                result.IsSuccess = qxQuery.SaveChanges() > 0;

                return result;
            }
        }
        
        /// <summary>
        /// Moves a query from Active to Inactive; any other current status, null included, returns
        /// false without saving.
        /// </summary>
        private BooleanViewModel InactivateQueryPostgreSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var qxQuery = _postgreSQLEQQDbContext.Create())
            {
                var user = qxQuery.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var tQQDatabase = qxQuery.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (tQQDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                tQQSQLExec qxSQLExec = qxQuery.tQQSQLExecs.FirstOrDefault(s => s.SQLExecId == model.SQLExecId);
                if (qxSQLExec == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                BooleanViewModel result = new BooleanViewModel(false);
                var sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
                var tQQSttAct = qxQuery.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrAct);
                // When the Active row is missing, no status check happens, and the method still
                // saves the change stamp and reports success if a row is written.
                if (tQQSttAct != null)
                {
                    // Exact equality, unlike the range test used for voiding: only a query
                    // currently Active can be inactivated.
                    if (qxSQLExec.StatusId == tQQSttAct.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
                        var tQQStt = qxQuery.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                        // If the Inactive row is missing, StatusId stays Active while the stamp is
                        // still updated.
                        if (tQQStt != null)
                        {
                            qxSQLExec.StatusId = tQQStt.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                qxSQLExec.ChangedBy = user.UserName;
                qxSQLExec.DateLastChanged = DateTime.Now;

                // Same pattern as in voiding: Modified forces a full update of the tracked row,
                // and the boolean result reports whether any row changed.
                qxQuery.tQQSQLExecs.Attach(qxSQLExec);
                qxQuery.Entry(qxSQLExec).State = EntityState.Modified;
                result.IsSuccess = qxQuery.SaveChanges() > 0;

                return result;
            }
        }
    }
}
