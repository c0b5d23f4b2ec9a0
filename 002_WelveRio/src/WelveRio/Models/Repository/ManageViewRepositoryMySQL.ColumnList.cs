/*
 * Updates the selected-column list of a saved SQL view in MySQL and returns the refreshed column
 * list with the view's status. It first checks the user, the database and every referenced
 * function, then marks the view row as modified and sets its status from whether tables and
 * columns were both supplied. Columns are inserted, updated or deleted against the request, and
 * saved before the function relations are rebuilt, because new columns only get IDs on save. The
 * view is then reloaded and each column is filled in with its table alias, column name and
 * data-type flag.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        private UpdateViewColumnsListViewModel UpdateColumnListMySQL(UpdateCreatedViewBindingModel model, string userId)
        {
            // One context serves every read and write below and is disposed when the method
            // returns, so no tracked entity outlives this call.
            using (MySQLEQQueryEntities mysql = _mySQLEQQDbContext.Create())
            {
                // The user must exist and have LockoutEnabled false; the user name found here
                // becomes the view's ChangedBy.
                var access = mysql.tqqaspnetusers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (access == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var isDatabasefind = mysql.tqqdatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (isDatabasefind == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // 收集前端傳來的函數ID
                var functionIds = model.ViewSelectedColumnsList
                     .Where(s => s.HasFunction && s.FunctionId > 0)
                     .Select(s => s.FunctionId.Value)
                     .Distinct()
                     .ToList();

                // Every requested function must exist and be active. For example, with requested
                // IDs [3, 5] and only 3 active, missingId is 5 and the call throws; when all are
                // active, FirstOrDefault on ints returns 0 and the check passes, since every
                // collected ID is above zero.
                if (functionIds.Any())
                {
                    var activeFunctionIds = mysql.tqqsqlfunctions
                        .Where(f => f.IsActive && functionIds.Contains(f.FunctionId))
                        .Select(f => f.FunctionId)
                        .ToHashSet();

                    int missingId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    if (missingId > 0)
                        throw new Exception("Function is not found.");
                }
                // The view entity is built from the request rather than loaded, so its field
                // values come from the mapping.
                var updatedObj = Mapper.Map<tqqsqlview>(model);

                var check = mysql.tqqsqlviews.Where(s => s.SQLViewId == updatedObj.SQLViewId);

                if (check == null)
                {
                    throw new Exception("View is not found.");
                }

                // The status is AllSaved only when both the controlling-table list and the
                // selected-column list are non-empty, and InProcess otherwise. If no status row
                // matches the description, StatusId keeps the mapped value.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    var sttStr = Constants.Status.AllSaved.GetEnumDescription();
                    var sttData = mysql.tqqstatus.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sttData != null)
                    {
                        updatedObj.StatusId = sttData.StatusId;
                    }
                }
                else
                {
                    var sttStr = Constants.Status.InProcess.GetEnumDescription();
                    var sttData = mysql.tqqstatus.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sttData != null)
                    {
                        updatedObj.StatusId = sttData.StatusId;
                    }
                }

                updatedObj.ChangedBy = access.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attaching and setting Modified makes the next SaveChanges write the whole view
                // row without reading it first.
                mysql.tqqsqlviews.Attach(updatedObj);

                mysql.Entry(updatedObj).State = EntityState.Modified;

                var listUpdatedIDs = new List<int>();
                var listUpdatedFuncRelIDs = new List<int>();
                var cUser = mysql.tqqaspnetusers.FirstOrDefault(a => a.Id == userId);

                // The view row and column changes are written only by the SaveChanges calls inside
                // this branch.
                if (ValidateColumnList(model.ViewSelectedColumnsList))
                {
                    foreach (var item in model.ViewSelectedColumnsList)
                    {
                        var data = Mapper.Map<tqqsqlviewcolumn>(item);
                        // A column ID of 0 marks a new column to insert; any other ID updates that
                        // existing row and is recorded so it survives the delete step.
                        if (data.SQLViewColumnId == 0)
                        {
                            // Zero foreign keys become null so no row points at ID 0. HasFunction
                            // is derived from FunctionId rather than taken from the request: a
                            // FunctionId of 0 becomes null and HasFunction false.
                            data.SQLViewTableId = data.SQLViewTableId == 0 ? null : data.SQLViewTableId;
                            data.TableColumnId = data.TableColumnId == 0 ? null : data.TableColumnId;
                            data.FunctionId = data.FunctionId == 0 ? null : data.FunctionId;
                            data.HasFunction = data.FunctionId != null ? true : false;

                            data.DateLastChanged = DateTime.Now;
                            data.DateCreated = DateTime.Now;
                            data.CreatedBy = cUser.UserName;
                            data.ChangedBy = cUser.UserName;

                            mysql.tqqsqlviewcolumns.Add(data);
                        }
                        else
                        {
                            data.SQLViewTableId = data.SQLViewTableId == 0 ? null : data.SQLViewTableId;
                            data.TableColumnId = data.TableColumnId == 0 ? null : data.TableColumnId;
                            data.FunctionId = data.FunctionId == 0 ? null : data.FunctionId;
                            data.HasFunction = data.FunctionId != null ? true : false;

                            data.DateLastChanged = DateTime.Now;
                            data.ChangedBy = cUser.UserName;

                            listUpdatedIDs.Add(data.SQLViewColumnId);

                            mysql.tqqsqlviewcolumns.Attach(data);
                            mysql.Entry(data).State = EntityState.Modified;
                        }
                    }


                    // Any stored column of this view whose ID was not sent back in the request is
                    // deleted.
                    var removedArgsList = mysql.tqqsqlviewcolumns
                        .Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewColumnId))
                        .ToList();

                    mysql.tqqsqlviewcolumns.RemoveRange(removedArgsList);
                    // Saving here assigns IDs to the new columns so the relation loop can look
                    // them up.
                    mysql.SaveChanges();

                    // 處理ViewColumn的FunctionId關聯
                    foreach (var item in model.ViewSelectedColumnsList)
                    {
                        // A new column with a function gets a new CALLS relation. Its column ID is
                        // found again by view ID and NewColumnName, so if two columns share a
                        // name, FirstOrDefault picks one of them.
                        if (item.HasFunction && item.SQLViewColumnId == 0)
                        {

                            var viewColumn = mysql.tqqsqlviewcolumns.FirstOrDefault(c => c.SQLViewId == item.SQLViewId
                            && item.NewColumnName == c.NewColumnName);

                            var functionArg = new SQLViewFunctionArgBindingModel
                            {
                                FunctionId = item.FunctionId,
                                FunctionParamInfos = item.FunctionParamInfos
                            };
                            var args = CreateSQLFunctionArg(functionArg);
                            var relation = new tqqsqlfunctionrelation
                            {
                                FunctionId = item.FunctionId.Value,
                                SQLViewId = item.SQLViewId,
                                SQLViewColumnId = viewColumn?.SQLViewColumnId,
                                RelationType = "CALLS",
                                ArgsJson = args != null ?
                                    JsonConvert.SerializeObject(args) : null,
                                OrderIndex = 1,
                                CreatedDate = DateTime.Now
                            };
                            mysql.tqqsqlfunctionrelations.Add(relation);
                        }
                        else
                        {
                            // Every other item, with or without a function, looks for an existing
                            // relation on the same function, view and column. A found relation's
                            // ID is kept even when no new arguments are built, which protects it
                            // from the delete step.
                            var func = mysql.tqqsqlfunctionrelations.FirstOrDefault(s => s.FunctionId == item.FunctionId
                            && s.SQLViewId == item.SQLViewId
                            && s.SQLViewColumnId == item.SQLViewColumnId);

                            if (func != null)
                                listUpdatedFuncRelIDs.Add(func.RelationId);

                            var functionArg = new SQLViewFunctionArgBindingModel
                            {
                                FunctionId = item.FunctionId,
                                FunctionParamInfos = item.FunctionParamInfos
                            };
                            var updatedArgs = CreateSQLFunctionArg(functionArg);
                            // When arguments are built, a found relation is overwritten in place
                            // and a missing one is created; when none are built, nothing changes
                            // here.
                            if (updatedArgs != null)
                            {
                                if (func != null)
                                {
                                    func.FunctionId = item.FunctionId.Value;
                                    func.SQLViewId = item.SQLViewId;
                                    func.SQLViewColumnId = item.SQLViewColumnId;
                                    func.RelationType = "CALLS";
                                    func.ArgsJson = updatedArgs != null ?
                                        JsonConvert.SerializeObject(updatedArgs) : null;
                                    func.OrderIndex = 1;
                                }
                                else
                                {
                                    var relation = new tqqsqlfunctionrelation
                                    {
                                        FunctionId = item.FunctionId.Value,
                                        SQLViewId = item.SQLViewId,
                                        SQLViewColumnId = item.SQLViewColumnId,
                                        RelationType = "CALLS",
                                        ArgsJson = updatedArgs != null ?
                                        JsonConvert.SerializeObject(updatedArgs) : null,
                                        OrderIndex = 1,
                                        CreatedDate = DateTime.Now
                                    };
                                    mysql.tqqsqlfunctionrelations.Add(relation);
                                }
                            }
                        }
                    }

                    // Column-level relations of this view that were neither found nor kept in the
                    // loop are deleted; view-level relations, whose column ID is null, are left
                    // alone.
                    var viewRemovedFuncList = mysql.tqqsqlfunctionrelations
                        .Where(s => s.SQLViewId == model.SQLViewId &&
                        s.SQLViewColumnId != null && !listUpdatedFuncRelIDs.Contains(s.RelationId))
                        .ToList();

                    mysql.tqqsqlfunctionrelations.RemoveRange(viewRemovedFuncList);
                    mysql.SaveChanges();
                }

                // The view is reloaded with its columns, conditions, join columns and tables so
                // the result reflects the saved state; the strings name the navigation properties
                // to load.
                var hh = mysql.tqqsqlviews.Include("tQQSQLViewColumns")
                    .Include("tQQSQLViewConditions")
                    .Include("tQQSQLViewJoinColumns")
                    .Include("tQQSQLViewTables")
                    .Where(s => s.SQLViewId == model.SQLViewId).FirstOrDefault();

                if (hh == null)
                {
                    throw new Exception("View is not found.");
                }

                var result = Mapper.Map<GetCreatedViewDetailViewModel>(hh);


                // Each column runs two extra queries: one for the alias of its view table and one
                // for the table column's name and data-type flag. If a lookup finds nothing, that
                // field keeps its mapped value.
                for (int i = 0; i < result.ViewSelectedColumnsList.Count; i++)
                {
                    {
                        var viewTableId = result.ViewSelectedColumnsList[i].SQLViewTableId;
                        var joinedTableAlias = mysql.tqqsqlviewtables.FirstOrDefault(s => s.SQLViewTableId == viewTableId);
                        if (joinedTableAlias != null)
                        {
                            result.ViewSelectedColumnsList[i].TableAlias = joinedTableAlias.TableAlias;
                        }

                        var columnId = result.ViewSelectedColumnsList[i].TableColumnId;
                        var columnData = mysql.tqqtablecolumns.FirstOrDefault(s => s.TableColumnId == columnId);

                        if (columnData != null)
                        {
                            result.ViewSelectedColumnsList[i].ColumnName = columnData.ColumnName;
                            result.ViewSelectedColumnsList[i].IsDataType = columnData.ISDataType;
                        }
                    }
                }

                // The function category IDs and parameter infos are copied back from the request,
                // matched by NewColumnName; the first match gets them, and reloaded columns with
                // no request match keep their mapped values.
                foreach (var item in model.ViewSelectedColumnsList.Where(c => c.HasFunction))
                {
                    var match = result.ViewSelectedColumnsList
                                       .FirstOrDefault(c => c.NewColumnName == item.NewColumnName);
                    if (match == null)
                        continue;
                    match.FunctionCategoryIds = item.FunctionCategoryIds;
                    match.FunctionParamInfos = item.FunctionParamInfos;
                }

                // ViewStatus is read through the reloaded view's status navigation, so it shows
                // the status chosen above once it has been saved.
                var output = new UpdateViewColumnsListViewModel()
                {
                    ViewSelectedColumnsList = result.ViewSelectedColumnsList,
                    ViewStatus = hh.tqqstatu.StatusDescription
                };
                return output;
            }
        }
    }
}
