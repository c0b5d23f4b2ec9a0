/*
 * Updates the selected-column list of a saved PostgreSQL query and returns the refreshed columns
 * and query status, all within one database context. It first checks that the user, the database
 * and any referenced SQL functions are usable, then marks the mapped query row as modified and
 * sets its status from whether columns were sent. When the column list passes validation, it
 * deletes dropped columns and their output parameters, adds or updates the rest, and saves. It
 * then syncs the column-to-function relations and removes stale ones in a second save. Finally it
 * reloads the query with its child rows and builds the view model, with columns sorted in Excel
 * column order.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {

        private UpdateQueryColumnsListViewModel UpdateColumnListPostgreSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                // The user must exist and have LockoutEnabled false; a locked-out account is
                // treated like an unknown id.
                tQQAspNetUser currentUser = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);

                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                tQQDatabase database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);

                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // A null FunctionId fails the `> 0` test, so only real ids are collected, each
                // once.
                List<int> functionIds = model.QuerySelectedColumnsList
                    .Where(s => s.HasFunction && s.FunctionId > 0)
                    .Select(s => s.FunctionId.Value)
                    .Distinct().ToList();

                if (functionIds.Any())
                {
                    var activeFunctionIds = db.tQQSQLFunctions.Where(f => f.IsActive && functionIds.Contains(f.FunctionId)).Select(f => f.FunctionId).ToHashSet();
                    // Every collected id is positive, so FirstOrDefault returns 0 only when all
                    // ids are active. Example: requested {3, 7} with only 3 active gives 7, and
                    // the update is rejected.
                    int invalidFunctionId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    if (invalidFunctionId > 0)
                    {
                        throw new Exception(String.Format("{0} is not found.", "Function"));
                    }
                }

                // The entity is built from the request rather than loaded, so its values come
                // entirely from the mapped model.
                tQQSQLExec updatedObj = Mapper.Map<tQQSQLExec>(model);

                IQueryable<tQQSQLExec> editingQueryToUpdateQuery = db.tQQSQLExecs
                    .Where(s => s.SQLExecId == updatedObj.SQLExecId);

                if (editingQueryToUpdateQuery == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "Query"));
                }

                // If no view matches FromObjectName, the active-view check is skipped.
                tQQSQLView view = db.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(updatedObj.FromObjectName));

                if (view != null)
                {
                    var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var sttActive = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));

                    // The check only runs when an "Active" status row exists, and rejects a view
                    // whose status differs from it.
                    if (sttActive != null && view.StatusId != sttActive.StatusId)
                    {
                        throw new Exception("View To Use is not active.");
                    }
                }

                // A non-empty list marks the query AllSaved and an empty one InProcess. If the
                // status row is missing, StatusId keeps whatever the mapping produced.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stt = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }

                updatedObj.ChangedBy = currentUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                db.tQQSQLExecs.Attach(updatedObj);
                // Setting the state to Modified marks every property as changed, so the whole
                // mapped row is written on the next SaveChanges.
                db.Entry(updatedObj).State = EntityState.Modified;

                var listUpdatedIDs = new List<int>();
                var listUpdatedFuncRelIDs = new List<int>();

                tQQAspNetUser user = db.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);

                if (ValidateColumnList(model.QuerySelectedColumnsList))
                {
                    for (int i = 0; i < model.QuerySelectedColumnsList.Count; i++)
                    {
                        // A row with SQLExecId 0 is a new column, and any other row is an existing
                        // one whose SeqNo must be kept.
                        if (model.QuerySelectedColumnsList[i].SQLExecId != 0)
                        {
                            listUpdatedIDs.Add(model.QuerySelectedColumnsList[i].SeqNo);
                        }
                    }

                    // Stored columns of this query whose SeqNo was not sent as existing are
                    // deleted. Example: stored 1, 2, 3 with 1 and 3 sent back removes 2.
                    var deletedIDs = db.tQQSQLCreatorColumns
                        .Where(s => s.SQLExecId == model.SQLExecId && !listUpdatedIDs.Contains(s.SeqNo)).ToList();

                    var outputStr = Utility.GetEnumDescription(Constants.ConditionType.Output);

                    foreach (var column in deletedIDs)
                    {
                        // Output parameters are tied to a column by its NewColumnName, so these
                        // are removed from both the creator and the exec parameter tables before
                        // the column goes.
                        var pa = db.tQQSQLCreatorParams.Where(s => s.SQLExecId == model.SQLExecId && column.NewColumnName.Equals(s.ColumnName) && s.ParamType.Equals(outputStr)).ToList();
                        db.tQQSQLCreatorParams.RemoveRange(pa);

                        var paEx = db.tQQSQLExecParams.Where(s => s.SQLExecId == model.SQLExecId && column.NewColumnName.Equals(s.ColumnName) && s.ParamType.Equals(outputStr)).ToList();
                        db.tQQSQLExecParams.RemoveRange(paEx);
                    }

                    db.tQQSQLCreatorColumns.RemoveRange(deletedIDs);

                    foreach (var c in model.QuerySelectedColumnsList)
                    {
                        tQQSQLCreatorColumn updatedColumn = Mapper.Map<tQQSQLCreatorColumn>(c);

                        if (updatedColumn.SQLExecId == 0)
                        {
                            updatedColumn.SQLExecId = model.SQLExecId;
                            // Columns computed by a function store an empty ColumnName.
                            updatedColumn.ColumnName = c.HasFunction ? string.Empty : c.ColumnName;
                            updatedColumn.DateLastChanged = DateTime.Now;
                            updatedColumn.DateCreated = DateTime.Now;
                            updatedColumn.CreatedBy = user.UserName;
                            updatedColumn.ChangedBy = user.UserName;
                            // An empty CIROption defaults to C.
                            updatedColumn.CIROption = string.IsNullOrEmpty(updatedColumn.CIROption) ? Constants.CIROption.C.ToString() : updatedColumn.CIROption;

                            db.tQQSQLCreatorColumns.Add(updatedColumn);
                        }
                        else
                        {
                            updatedColumn.DateLastChanged = DateTime.Now;
                            updatedColumn.ChangedBy = user.UserName;

                            db.tQQSQLCreatorColumns.Attach(updatedColumn);
                            db.Entry(updatedColumn).State = EntityState.Modified;
                        }
                    }

                    // This first save writes the deletions and inserts so the loop below can read
                    // the new column rows back from the database.
                    db.SaveChanges();

                    foreach (var item in model.QuerySelectedColumnsList)
                    {
                        // For a newly inserted function column, the saved row is found by
                        // NewColumnName. If none is found, the relation gets null SQLExecId and
                        // QueryColumnId.
                        if (item.HasFunction && item.SQLExecId == 0)
                        {
                            var insertedColumn = db.tQQSQLCreatorColumns.FirstOrDefault(
                                c => c.SQLExecId == model.SQLExecId && item.NewColumnName == c.NewColumnName);
                            var funcArgBinding = new SQLQueryFunctionArgBindingModel()
                            {
                                FunctionId = item.FunctionId,
                                FunctionParamInfos = item.FunctionParamInfos
                            };
                            var funcArgNode = CreateSQLFunctionArg(funcArgBinding);

                            var newFuncRel = new tQQSQLFunctionRelation()
                            {
                                FunctionId = (int)item.FunctionId,
                                SQLExecId = insertedColumn?.SQLExecId,
                                QueryColumnId = insertedColumn?.SeqNo,
                                RelationType = "CALLS",
                                ArgsJson = funcArgNode != null ? JsonConvert.SerializeObject(funcArgNode) : null,
                                OrderIndex = 1,
                                CreatedDate = DateTime.Now
                            };
                            db.tQQSQLFunctionRelations.Add(newFuncRel);
                        }
                        else
                        {
                            // Every other column looks up its existing relation by function, query
                            // and SeqNo. A found relation is recorded as kept even when no
                            // argument node is built.
                            var columnFunctionRelation = db.tQQSQLFunctionRelations.FirstOrDefault(
                            s => s.FunctionId == item.FunctionId && s.SQLExecId == model.SQLExecId && s.QueryColumnId == item.SeqNo);

                            if (columnFunctionRelation != null)
                                listUpdatedFuncRelIDs.Add(columnFunctionRelation.RelationId);

                            var funcArgBinding = new SQLQueryFunctionArgBindingModel()
                            {
                                FunctionId = item.FunctionId,
                                FunctionParamInfos = item.FunctionParamInfos
                            };
                            var funcArgNode = CreateSQLFunctionArg(funcArgBinding);

                            // When CreateSQLFunctionArg returns null, no relation is written or
                            // changed for this column.
                            if (funcArgNode != null)
                            {
                                if (columnFunctionRelation != null)
                                {
                                    columnFunctionRelation.FunctionId = (int)item.FunctionId;
                                    columnFunctionRelation.SQLExecId = item.SQLExecId;
                                    columnFunctionRelation.QueryColumnId = item.SeqNo;
                                    columnFunctionRelation.RelationType = "CALLS";
                                    columnFunctionRelation.ArgsJson = funcArgNode != null ? JsonConvert.SerializeObject(funcArgNode) : null;
                                    columnFunctionRelation.OrderIndex = 1;
                                }
                                else
                                {
                                    var newFuncRel = new tQQSQLFunctionRelation()
                                    {
                                        FunctionId = (int)item.FunctionId,
                                        SQLExecId = item.SQLExecId,
                                        QueryColumnId = item.SeqNo,
                                        RelationType = "CALLS",
                                        ArgsJson = funcArgNode != null ? JsonConvert.SerializeObject(funcArgNode) : null,
                                        OrderIndex = 1,
                                        CreatedDate = DateTime.Now
                                    };
                                    db.tQQSQLFunctionRelations.Add(newFuncRel);
                                }
                            }
                        }
                    }

                    // This query reads only saved rows, so relations added in the loop above are
                    // not removed. Saved relations of this query that are linked to a column and
                    // were not recorded as kept are deleted, while relations with no QueryColumnId
                    // stay.
                    var updatedColFunctionRelDelete = db.tQQSQLFunctionRelations
                        .Where(s => s.SQLExecId == model.SQLExecId && s.QueryColumnId.HasValue && !listUpdatedFuncRelIDs.Contains(s.RelationId)).ToList();
                    db.tQQSQLFunctionRelations.RemoveRange(updatedColFunctionRelDelete);

                    db.SaveChanges();
                }

                // The query is reloaded with its columns, parameters, sorts and static where
                // clauses so the mapping sees the saved state.
                tQQSQLExec query = db.tQQSQLExecs
                    .Include(e => e.tQQSQLCreatorColumns)
                    .Include(e => e.tQQSQLCreatorParams)
                    .Include(e => e.tQQSQLCreatorSortBies)
                    .Include(e => e.tQQSQLCreatorStaticWheres)
                    .Include(e => e.tQQSQLExecParams)
                    .FirstOrDefault(s => s.SQLExecId == model.SQLExecId);

                if (query == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "Query"));
                }

                var inputQuery = Mapper.Map<GetCreatedQueryDetailViewModel>(query);

                // Sorting by length and then ordinally gives Excel column order. Example: "AA",
                // "C", "B" become B, C, AA.
                inputQuery.QuerySelectedColumnsList = inputQuery.QuerySelectedColumnsList
                    .OrderBy(p => p.ExcelColumn.Length)
                    .ThenBy(p => p.ExcelColumn, StringComparer.Ordinal)
                    .ToList();

                foreach (var item in inputQuery.QueryConditionsList)
                {
                    // Each condition gets the label of the condition type whose description
                    // matches, and keeps its label unset when there is no match.
                    var ct = db.tQQConditionTypes.FirstOrDefault(a => a.ConditionTypeDesc.Equals(item.ConditionType));

                    if (ct != null)
                    {
                        item.ConditionTypeLabel = ct.Label;
                    }
                }

                // Function category ids and parameter infos are copied from the request onto the
                // reloaded columns with the same NewColumnName. Columns without a match are
                // skipped.
                foreach (var item in model.QuerySelectedColumnsList.Where(c => c.HasFunction))
                {
                    var col = inputQuery.QuerySelectedColumnsList.FirstOrDefault(c => c.NewColumnName == item.NewColumnName);
                    if (col == null)
                    {
                        continue;
                    }

                    col.FunctionCategoryIds = item.FunctionCategoryIds;
                    col.FunctionParamInfos = item.FunctionParamInfos;
                };

                var viewModel = new UpdateQueryColumnsListViewModel();
                viewModel.QuerySelectedColumnsList = inputQuery.QuerySelectedColumnsList;
                // The status text comes from the reloaded query's status row, so it reflects the
                // StatusId set above.
                viewModel.QueryStatus = query.tQQStatus.StatusDescription;

                return viewModel;
            }
        }
    }
}
