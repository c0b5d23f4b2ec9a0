/*
 * Updates a stored SQL view definition and its selected columns in the PostgreSQL metadata
 * context, then returns the refreshed column list with the view's status text. The method first
 * checks the user, the database and any referenced functions. It then marks the mapped view as
 * modified and picks its status. Next it syncs the column rows (adds new ones, modifies existing
 * ones, deletes the rest) and saves, so new columns exist before their function relations are
 * written. A second pass adds, updates or deletes function relations per column and saves again,
 * after which the view is reloaded with its child collections and each column is enriched with
 * table alias and source column data.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Throws a plain Exception when the user, database, a referenced function or the reloaded
        /// view is missing; nothing is saved if the user, database or function check fails, since
        /// those run before any SaveChanges.
        /// </summary>
        private UpdateViewColumnsListViewModel UpdateColumnListPostgreSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var validateUser = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);//LockoutEnabled==false is active 
                if (validateUser == null)
                    throw new Exception("User Id is not found or inactive.");

                var validateDb = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (validateDb == null)
                    throw new Exception("Database Id is not found or inactive.");

                // Distinct function IDs are collected only from columns flagged HasFunction with a
                // positive ID, so columns whose FunctionId is null or 0 are not checked here.
                var functionIds = model.ViewSelectedColumnsList
               .Where(s => s.HasFunction == true && s.FunctionId > 0)
                .Select(s => s.FunctionId.Value)
                    .Distinct()
                    .ToList();

                if (functionIds.Any())
                {
                    var activeFunctionIds = context.tQQSQLFunctions
                        .Where(f => f.IsActive && functionIds.Contains(f.FunctionId))
                        .Select(f => f.FunctionId)
                        .ToHashSet();

                    // Yields the first requested ID missing from the active set, or 0 when every
                    // ID is active. Example: requested {3, 7} with only 3 active gives 7, which
                    // throws; requested {3} gives 0 and passes.
                    var notFound = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));

                    if (notFound > 0)
                        throw new Exception(String.Format("{0} is not found.", "Function"));
                }

                // The entity comes from the mapping, not from the context; it is attached below as
                // Modified, so all of its mapped property values are written on save.
                tQQSQLView updatedObj = Mapper.Map<tQQSQLView>(model);

                var sqlView = context.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (sqlView == null)

                    throw new Exception(String.Format("{0} is not found.", "View"));
                //change view 

                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    // Status becomes AllSaved only when the request has at least one controlling
                    // table and at least one selected column, otherwise InProcess. If no status
                    // row matches the description, StatusId keeps whatever the mapping produced.
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var db = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if(db!= null)
                        updatedObj.StatusId = db.StatusId;
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var db = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (db != null)
                        updatedObj.StatusId = db.StatusId;
                }
                    updatedObj.ChangedBy = validateUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attach plus Modified makes the view row update on the next SaveChanges without
                // reading it first.
                context.tQQSQLViews.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;

                // listUpdatedIDs gathers existing column IDs kept by the request;
                // listUpdatedFuncRelIDs gathers relation IDs matched for request columns. Both
                // decide which rows the cleanup queries below delete.
                List<int> listUpdatedIDs = new List<int>();
                List<int> listUpdatedFuncRelIDs = new List<int>();

                var user = context.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);

                // When ValidateColumnList returns false no SaveChanges runs, so even the view's
                // status change is discarded and the reload below returns the stored data.
                if (ValidateColumnList(model.ViewSelectedColumnsList))//Validate model.ViewSelectedColumnsList
                {

                    foreach (var item in model.ViewSelectedColumnsList)
                    {
                        var viewColumn = Mapper.Map<tQQSQLViewColumn>(item);
                        // An ID of 0 marks a column to insert; any other ID is treated as an
                        // existing row and updated.
                        if (viewColumn.SQLViewColumnId == 0)
                        {
                            // Zero foreign keys become null so they are not stored as references
                            // to row 0, and HasFunction is recomputed from FunctionId. Example:
                            // FunctionId 0 becomes null and HasFunction false, even if the request
                            // set it true.
                            viewColumn.SQLViewTableId = viewColumn.SQLViewTableId != 0 ? viewColumn.SQLViewTableId : null;
                            viewColumn.TableColumnId = viewColumn.TableColumnId != 0 ? viewColumn.TableColumnId : null;
                            viewColumn.FunctionId = viewColumn.FunctionId != 0 ? viewColumn.FunctionId : null;
                            viewColumn.HasFunction = viewColumn.FunctionId != null ? true : false;
                            viewColumn.DateLastChanged = DateTime.Now;
                            viewColumn.DateCreated = DateTime.Now;
                            viewColumn.CreatedBy = user.UserName;
                            viewColumn.ChangedBy = user.UserName;
                            context.tQQSQLViewColumns.Add(viewColumn);
                        }
                        else
                        {
                            viewColumn.SQLViewTableId = viewColumn.SQLViewTableId != 0 ? viewColumn.SQLViewTableId : null;
                            viewColumn.TableColumnId = viewColumn.TableColumnId != 0 ? viewColumn.TableColumnId : null;
                            viewColumn.FunctionId = viewColumn.FunctionId != 0 ? viewColumn.FunctionId : null;
                            viewColumn.HasFunction = viewColumn.FunctionId != null ? true : false;
                            viewColumn.DateLastChanged = DateTime.Now;
                            viewColumn.ChangedBy = user.UserName;
                            // Recording the ID keeps this column out of the deletion query below.
                            listUpdatedIDs.Add(viewColumn.SQLViewColumnId);
                            context.tQQSQLViewColumns.Attach(viewColumn);
                            context.Entry(viewColumn).State = EntityState.Modified;
                        }
                    }
                    // This query reads the database, so added columns not yet saved are not in it;
                    // every stored column of this view whose ID was not sent is deleted.
                    var removeItemsList = context.tQQSQLViewColumns.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewColumnId)).ToList();
                    context.tQQSQLViewColumns.RemoveRange(removeItemsList);

                    context.SaveChanges();  // so new columns get real IDs
                    foreach (var item in model.ViewSelectedColumnsList)
                    {
                        // New function columns have no ID in the request, so the saved row is
                        // found again by view ID and NewColumnName; if none matches, the relation
                        // is stored with a null column ID.
                        if (item.HasFunction && item.SQLViewColumnId == 0)
                        {
                            var col = context.tQQSQLViewColumns
                              .FirstOrDefault(c => c.SQLViewId == item.SQLViewId && item.NewColumnName == c.NewColumnName);

                            var JsonRoot = new SQLViewFunctionArgBindingModel
                            {
                                FunctionId = item.FunctionId,
                                FunctionParamInfos = item.FunctionParamInfos
                            };

                            // The argument tree built from the function ID and parameter infos is
                            // serialized into ArgsJson when one is returned.
                            SQLViewFunctionArgNode JsonNode = CreateSQLFunctionArg(JsonRoot);

                            // New relation
                            var rel = new tQQSQLFunctionRelation
                            {
                                FunctionId = item.FunctionId.Value,
                                SQLViewId = item.SQLViewId,
                                SQLViewColumnId = col?.SQLViewColumnId,
                                RelationType = "CALLS",
                                ArgsJson = JsonNode != null ? Newtonsoft.Json.JsonConvert.SerializeObject(JsonNode) : null,
                                OrderIndex = 1,
                                CreatedDate = DateTime.Now
                            };

                            context.tQQSQLFunctionRelations.Add(rel);
                        }
                        else
                        {
                            // Every other column, including ones without a function, looks up an
                            // existing relation by function, view and column. A found relation is
                            // recorded as kept even when no argument tree is built.
                            var rel = context.tQQSQLFunctionRelations.FirstOrDefault(s => s.FunctionId == item.FunctionId && s.SQLViewId == item.SQLViewId && s.SQLViewColumnId == item.SQLViewColumnId);

                            if (rel != null)
                                listUpdatedFuncRelIDs.Add(rel.RelationId);

                            var JsonRoot = new SQLViewFunctionArgBindingModel
                            {
                                FunctionId = item.FunctionId,
                                FunctionParamInfos = item.FunctionParamInfos
                            };

                            SQLViewFunctionArgNode JsonNode = CreateSQLFunctionArg(JsonRoot);

                            // With an argument tree, a found relation is changed in place (it is
                            // tracked, so SaveChanges writes it) and a missing one is added;
                            // without a tree nothing is written for this column.
                            if (rel != null && JsonNode != null)
                            {
                                rel.FunctionId = item.FunctionId.Value;
                                rel.SQLViewId = item.SQLViewId;
                                rel.SQLViewColumnId = item.SQLViewColumnId;
                                rel.RelationType = "CALLS";
                                rel.ArgsJson = JsonNode != null ? Newtonsoft.Json.JsonConvert.SerializeObject(JsonNode) : null;
                                rel.OrderIndex = 1;

                            }
                            else if (JsonNode != null)
                            {
                                // New relation
                                var newRel = new tQQSQLFunctionRelation
                                {
                                    FunctionId = item.FunctionId.Value,
                                    SQLViewId = item.SQLViewId,
                                    SQLViewColumnId = item.SQLViewColumnId,//One column to one relation
                                    RelationType = "CALLS",
                                    ArgsJson = JsonNode != null ? Newtonsoft.Json.JsonConvert.SerializeObject(JsonNode) : null,
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now
                                };

                                context.tQQSQLFunctionRelations.Add(newRel);
                            }
                        }
                    }
                    // remove missing relations from DB
                    var tempRemoveItemsList = context.tQQSQLFunctionRelations
                    .Where(s => s.SQLViewId == model.SQLViewId && s.SQLViewColumnId != null && !listUpdatedFuncRelIDs.Contains(s.RelationId)).ToList();
                    context.tQQSQLFunctionRelations.RemoveRange(tempRemoveItemsList);

                    context.SaveChanges();

                }

                // Reloads the view with its columns, conditions, join columns and tables after
                // saving, so the result reflects database state rather than the request.
                var viewStatus = context.tQQSQLViews
                 .Where(s => s.SQLViewId == model.SQLViewId)
                 .Include(v => v.tQQSQLViewColumns)
                 .Include(v => v.tQQSQLViewConditions)
                 .Include(v => v.tQQSQLViewJoinColumns)
                 .Include(v => v.tQQSQLViewTables)
                 .FirstOrDefault();
                if (viewStatus == null)

                    throw new Exception(String.Format("{0} is not found.", "View"));

                var result = Mapper.Map<GetCreatedViewDetailViewModel>(viewStatus);

                // Each column costs two extra queries: one for its table's alias and one for the
                // source column's name and data type flag; when a row is missing those fields stay
                // as mapped.
                for (int i = 0; i < result.ViewSelectedColumnsList.Count; i++)
                {

                    var viewTableId = result.ViewSelectedColumnsList[i].SQLViewTableId;
                    var sqlViewTable = (context.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == viewTableId));
                    if (sqlViewTable != null)
                    {
                        result.ViewSelectedColumnsList[i].TableAlias = sqlViewTable.TableAlias;
                    }

                    var columnId = result.ViewSelectedColumnsList[i].TableColumnId;
                    var tableColumns = context.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == columnId);
                    if (tableColumns != null)
                    {
                        result.ViewSelectedColumnsList[i].ColumnName = tableColumns.ColumnName;
                        result.ViewSelectedColumnsList[i].IsDataType = tableColumns.ISDataType;
                    }
                }

                // Function category IDs and parameter infos from the request are copied onto the
                // result column with the same NewColumnName, so the response carries the caller's
                // function settings.
                foreach (var item in model.ViewSelectedColumnsList.Where(c => c.HasFunction == true))
                {
                    var selectViewColumnc =
                        result.ViewSelectedColumnsList.FirstOrDefault(c => c.NewColumnName == item.NewColumnName);
                    selectViewColumnc.FunctionCategoryIds = item.FunctionCategoryIds;
                    selectViewColumnc.FunctionParamInfos = item.FunctionParamInfos;
                }

                UpdateViewColumnsListViewModel updateViewColumnsListViewModel = new UpdateViewColumnsListViewModel();
                updateViewColumnsListViewModel.ViewSelectedColumnsList = result.ViewSelectedColumnsList;
                // ViewStatus is the description of the status row linked to the reloaded view,
                // reflecting the AllSaved or InProcess choice above when it was saved.
                updateViewColumnsListViewModel.ViewStatus = viewStatus.tQQStatus.StatusDescription;

                return updateViewColumnsListViewModel;
            }
        }
    }
}
