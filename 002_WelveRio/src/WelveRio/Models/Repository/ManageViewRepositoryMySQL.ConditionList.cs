/*
 * Saves the edited list of filter conditions for a created SQL view in a MySQL database, together
 * with the links from conditions to SQL functions, and then reads the view back for display.
 * UpdateConditionListMySQL checks the user, the database and any referenced functions. It then
 * marks the view row as modified with a new status, and adds, updates or deletes condition rows so
 * the table matches the request. A first SaveChanges gives new conditions their ids, which are
 * copied onto the result models and used to add, update or delete function-relation rows before a
 * second SaveChanges. The view is then reloaded with its child collections, and each condition is
 * filled in with its column name, table alias and condition-type label.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts;
using WelveRio.Models.ModelContexts.MySQLContext;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Web;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// MySQL-specific implementation of ManageViewRepository
    /// </summary>
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        #region UpdateCreatedViews - MySQL Specific

        /// <summary>
        /// All work runs on one context from _mySQLEQQDbContext in a fixed order: checks, view
        /// update, condition sync, first save, relation sync, second save, reload. Any failed check
        /// throws a plain Exception before anything is saved. The returned model carries the
        /// reloaded conditions and the view's status description.
        /// </summary>
        private UpdateViewConditionsListViewModel UpdateConditionListMySQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                // The user must exist and have LockoutEnabled false, so a locked-out user is
                // treated the same as an unknown id.
                var user = context.tqqaspnetusers
                    .Where(s => s.Id == userId && s.LockoutEnabled == false)
                    .FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // Only the database's existence and active flag are checked; the row itself is not
                // used later.
                var db = context.tqqdatabases
                    .Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true)
                    .FirstOrDefault();

                if (db == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Validate FunctionIds exist and are active
                var functionIds = model.ViewConditionsList
                    .Where(s => s.HasFunction == true && s.FunctionId.HasValue && s.FunctionId > 0)
                    .Select(s => s.FunctionId.Value)
                    .Distinct()
                    .ToList();

                // Only conditions with HasFunction true and a positive FunctionId are checked, and
                // each distinct id is checked once; when there are none, the database query is
                // skipped.
                if (functionIds.Any())
                {
                    var activeFunctionIds = context.tqqsqlfunctions
                        .Where(f => f.IsActive == true && functionIds.Contains(f.FunctionId))
                        .Select(f => f.FunctionId)
                        .ToHashSet();

                    // FirstOrDefault returns 0 when every id is active, and all ids here are above
                    // zero, so a positive result means one is missing or inactive. Example: ids
                    // {4, 9} with only 4 active gives 9, which throws.
                    var invalidFunctionId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    if (invalidFunctionId > 0)
                    {
                        throw new Exception(string.Format("{0} is not found.", "Function"));
                    }
                }

                // The request maps straight onto a view entity, so the values written for the view
                // row come from the model, not from the stored row.
                var updatedObj = Mapper.Map<tqqsqlview>(model);

                var viewObj = context.tqqsqlviews
                    .Where(s => s.SQLViewId == updatedObj.SQLViewId);

                if (viewObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The status is AllSaved only when the request has at least one controlling table
                // and at least one selected column; otherwise it is InProcess. The status is
                // looked up by the enum's description text, and if no row matches, StatusId keeps
                // the value the mapping gave it.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Status.AllSaved);
                    var status = context.tqqstatus
                        .Where(a => a.StatusDescription == sttStr)
                        .FirstOrDefault();

                    if (status != null)
                    {
                        updatedObj.StatusId = status.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Status.InProcess);
                    var status = context.tqqstatus
                        .Where(a => a.StatusDescription == sttStr)
                        .FirstOrDefault();

                    if (status != null)
                    {
                        updatedObj.StatusId = status.StatusId;
                    }
                }

                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // Attaching the entity and setting it to Modified makes Entity Framework write all
                // of the view's columns on save, without loading the row first.
                context.tqqsqlviews.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;

                // listUpdatedIDs collects the ids of existing conditions kept by this request, and
                // listUpdatedFuncRelIDs collects the relation ids kept by the relation pass; rows
                // of the view that are not in these lists are deleted later.
                var listUpdatedIDs = new List<int>();
                var listUpdatedFuncRelIDs = new List<int>();

                // owner is read again by id only, with no lockout filter, and supplies the user
                // name for CreatedBy and ChangedBy on conditions.
                var owner = context.tqqaspnetusers
                    .Where(a => a.Id == userId)
                    .FirstOrDefault();

                var viewConditionsResult = new List<ViewConditionListBindingModel>();
                // Each pair holds the tracked entity and the result model for the same condition,
                // so after the first save the generated id can be copied across.
                var conditionMapping = new List<Tuple<tqqsqlviewcondition, ViewConditionListBindingModel>>();

                foreach (var conditionItem in model.ViewConditionsList)
                {
                    // Items that fail ValidateConditionList are skipped entirely: no result model
                    // is made and nothing is written. An existing row for such an item is not
                    // added to listUpdatedIDs, so it is deleted below.
                    if (ValidateConditionList(conditionItem))
                    {
                        var viewCondition = Mapper.Map<tqqsqlviewcondition>(conditionItem);

                        // The result model is built from the entity, and the function category and
                        // parameter data, which the entity does not carry, are copied over from
                        // the request.
                        var item1 = Mapper.Map<ViewConditionListBindingModel>(viewCondition);

                        item1.FunctionCategoryIds = conditionItem.FunctionCategoryIds;
                        item1.FunctionParamInfos = conditionItem.FunctionParamInfos;

                        viewConditionsResult.Add(item1);

                        // An id of 0 means a new condition, which is added; any other id is
                        // treated as an existing row and attached as modified. Only new rows get
                        // DateCreated and CreatedBy set here.
                        if (viewCondition.SQLViewConditionId == 0)
                        {
                            // Zero ids are stored as null and HasFunction is recomputed from the
                            // result. For example, an item sent with HasFunction true but
                            // FunctionId 0 is saved with FunctionId null and HasFunction false.
                            viewCondition.SQLViewTableId = (viewCondition.SQLViewTableId == 0 ? null : viewCondition.SQLViewTableId);
                            viewCondition.TableColumnId = (viewCondition.TableColumnId == 0 ? null : viewCondition.TableColumnId);
                            viewCondition.FunctionId = (viewCondition.FunctionId == 0 ? null : viewCondition.FunctionId);
                            viewCondition.HasFunction = (viewCondition.FunctionId == null ? false : true);
                            viewCondition.DateLastChanged = DateTime.Now;
                            viewCondition.DateCreated = DateTime.Now;
                            viewCondition.CreatedBy = owner.UserName;
                            viewCondition.ChangedBy = owner.UserName;
                            context.tqqsqlviewconditions.Add(viewCondition);
                        }
                        else
                        {
                            viewCondition.SQLViewTableId = (viewCondition.SQLViewTableId == 0 ? null : viewCondition.SQLViewTableId);
                            viewCondition.TableColumnId = (viewCondition.TableColumnId == 0 ? null : viewCondition.TableColumnId);
                            viewCondition.FunctionId = (viewCondition.FunctionId == 0 ? null : viewCondition.FunctionId);
                            viewCondition.HasFunction = (viewCondition.FunctionId == null ? false : true);
                            viewCondition.DateLastChanged = DateTime.Now;
                            viewCondition.ChangedBy = owner.UserName;
                            listUpdatedIDs.Add(viewCondition.SQLViewConditionId);
                            context.tqqsqlviewconditions.Attach(viewCondition);
                            context.Entry(viewCondition).State = EntityState.Modified;
                        }

                        conditionMapping.Add(Tuple.Create(viewCondition, item1));
                    }
                }

                // Every stored condition of the view whose id was not kept is removed. New
                // conditions are not yet in the database, so this query cannot return them.
                var ownerViewCondition = context.tqqsqlviewconditions
                    .Where(s => s.SQLViewId == model.SQLViewId && !(listUpdatedIDs.Contains(s.SQLViewConditionId)))
                    .ToList();

                context.tqqsqlviewconditions.RemoveRange(ownerViewCondition);

                // The first save assigns identity values to the added conditions, and the relation
                // pass below needs these ids.
                context.SaveChanges();

                foreach (var mapping in conditionMapping)
                {
                    var dbCondition = mapping.Item1;
                    var result = mapping.Item2;
                    // Because the same entity object was tracked, its SQLViewConditionId now holds
                    // the database value, and this line copies it onto the matching result model.
                    result.SQLViewConditionId = dbCondition.SQLViewConditionId;
                }

                foreach (var conditionItem in viewConditionsResult)
                {
                    // A new relation row is added for a condition that has a function and still
                    // has id 0. For every other condition, the existing relation is matched by
                    // function, view and condition id, and its id is recorded so that it survives
                    // the cleanup.
                    if (conditionItem.HasFunction && conditionItem.SQLViewConditionId == 0)
                    {
                        var dbCondition = viewConditionsResult
                            .FirstOrDefault(c => c.SQLViewId == conditionItem.SQLViewId
                                && conditionItem.SQLViewConditionId == c.SQLViewConditionId);

                        var sqlFunctionArgBindingModel = new SQLViewFunctionArgBindingModel
                        {
                            FunctionId = conditionItem.FunctionId,
                            FunctionParamInfos = conditionItem.FunctionParamInfos
                        };

                        // CreateSQLFunctionArg builds the argument object from the parameter
                        // infos. Its JSON form is stored in ArgsJson, or null is stored when it
                        // returns null.
                        var argsObj = CreateSQLFunctionArg(sqlFunctionArgBindingModel);

                        // The debug text, which lists each argument's name, data type and constant
                        // value, is built only when debug logging is enabled.
                        if (_log.IsDebugEnabled)
                        {
                            var debug = new System.Text.StringBuilder();
                            debug.AppendLine($"=== MySQL New Function Relation Debug - {DateTime.Now} ===");
                            debug.AppendLine($"FunctionId: {conditionItem.FunctionId}");
                            if (argsObj?.Args != null)
                            {
                                foreach (var arg in argsObj.Args)
                                {
                                    debug.AppendLine($"  New Arg: {arg.ParameterName}, DataType: '{arg.DataType}', Value: {arg.ConstantValue}");
                                }
                            }
                            debug.AppendLine($"ArgsJson to save: {JsonConvert.SerializeObject(argsObj)}");
                            _log.Debug(debug.ToString());
                        }

                        // Relations are always written with RelationType "CALLS" and OrderIndex 1.
                        var newFunctionRel = new tqqsqlfunctionrelation
                        {
                            FunctionId = conditionItem.FunctionId.Value,
                            SQLViewId = conditionItem.SQLViewId,
                            SQLViewConditionId = dbCondition?.SQLViewConditionId,
                            RelationType = "CALLS",
                            ArgsJson = argsObj != null ? JsonConvert.SerializeObject(argsObj) : null,
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now
                        };

                        context.tqqsqlfunctionrelations.Add(newFunctionRel);
                    }
                    else
                    {
                        var functionRel = context.tqqsqlfunctionrelations
                            .FirstOrDefault(s => s.FunctionId == conditionItem.FunctionId
                                && s.SQLViewId == conditionItem.SQLViewId
                                && s.SQLViewConditionId == conditionItem.SQLViewConditionId);

                        if (functionRel != null) listUpdatedFuncRelIDs.Add(functionRel.RelationId);

                        var sqlFunctionArgBindingModel = new SQLViewFunctionArgBindingModel
                        {
                            FunctionId = conditionItem.FunctionId,
                            FunctionParamInfos = conditionItem.FunctionParamInfos
                        };

                        var argsObj = CreateSQLFunctionArg(sqlFunctionArgBindingModel);

                        if (_log.IsDebugEnabled)
                        {
                            var debug = new System.Text.StringBuilder();
                            debug.AppendLine($"=== MySQL Update Function Relation Debug - {DateTime.Now} ===");
                            debug.AppendLine($"FunctionId: {conditionItem.FunctionId}");
                            if (argsObj?.Args != null)
                            {
                                foreach (var arg in argsObj.Args)
                                {
                                    debug.AppendLine($"  Update Arg: {arg.ParameterName}, DataType: '{arg.DataType}', Value: {arg.ConstantValue}");
                                }
                            }
                            debug.AppendLine($"ArgsJson to update: {JsonConvert.SerializeObject(argsObj)}");
                            _log.Debug(debug.ToString());
                        }

                        // When argsObj is null, nothing is added or changed for this condition; an
                        // existing relation is still kept, because its id was recorded above.
                        if (argsObj != null)
                        {
                            // An existing relation is updated in place through change tracking;
                            // when there is none, a new relation is added for the condition.
                            if (functionRel != null)
                            {
                                functionRel.FunctionId = conditionItem.FunctionId.Value;
                                functionRel.SQLViewId = conditionItem.SQLViewId;
                                functionRel.SQLViewConditionId = conditionItem.SQLViewConditionId;
                                functionRel.RelationType = "CALLS";
                                functionRel.ArgsJson = argsObj != null ? JsonConvert.SerializeObject(argsObj) : null;
                                functionRel.OrderIndex = 1;
                            }
                            else
                            {
                                var newFunctionRel = new tqqsqlfunctionrelation
                                {
                                    FunctionId = conditionItem.FunctionId.Value,
                                    SQLViewId = conditionItem.SQLViewId,
                                    SQLViewConditionId = conditionItem.SQLViewConditionId,
                                    RelationType = "CALLS",
                                    ArgsJson = argsObj != null ? JsonConvert.SerializeObject(argsObj) : null,
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now
                                };

                                context.tqqsqlfunctionrelations.Add(newFunctionRel);
                            }
                        }
                    }
                }

                // Relations of the view that point at a condition and were not matched above are
                // deleted. Relations with no SQLViewConditionId are left alone. Relations added in
                // this pass are not yet in the database, so this query does not return them.
                var ownerFunctionRel = context.tqqsqlfunctionrelations
                    .Where(s => s.SQLViewId == model.SQLViewId
                        && s.SQLViewConditionId.HasValue
                        && !(listUpdatedFuncRelIDs.Contains(s.RelationId))).ToList();

                context.tqqsqlfunctionrelations.RemoveRange(ownerFunctionRel);

                // The second save commits the relation changes; the condition changes were already
                // committed by the first save.
                context.SaveChanges();

                // The view is reloaded with its columns, conditions, join columns and tables, so
                // the response reflects what was stored rather than what was sent.
                var resultObj = context.tqqsqlviews.Include("tQQSQLViewColumns")
                               .Include("tQQSQLViewConditions")
                               .Include("tQQSQLViewJoinColumns")
                               .Include("tQQSQLViewTables")
                               .Where(s => s.SQLViewId == model.SQLViewId)
                               .FirstOrDefault();

                if (resultObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var viewDetail = Mapper.Map<GetCreatedViewDetailViewModel>(resultObj);

                // Each condition gets three lookups by id: the column name and data-type flag, the
                // table alias, and the condition-type label. A null or unknown id leaves that
                // field unset.
                for (int i = 0; i < viewDetail.ViewConditionsList.Count; i++)
                {
                    var columnId = viewDetail.ViewConditionsList[i].TableColumnId;
                    var columnObj = context.tqqtablecolumns
                        .Where(s => s.TableColumnId == columnId)
                        .FirstOrDefault();

                    if (columnObj != null)
                    {
                        viewDetail.ViewConditionsList[i].ColumnName = columnObj.ColumnName;
                        viewDetail.ViewConditionsList[i].IsDataType = columnObj.ISDataType;
                    }

                    var viewTableId = viewDetail.ViewConditionsList[i].SQLViewTableId;
                    var viewTableObj = context.tqqsqlviewtables
                        .Where(s => s.SQLViewTableId == viewTableId)
                        .FirstOrDefault();

                    if (viewTableObj != null)
                    {
                        viewDetail.ViewConditionsList[i].TableAlias = viewTableObj.TableAlias;
                    }

                    var conditionTypeId = viewDetail.ViewConditionsList[i].ConditionTypeId;
                    var conditionTypeObj = context.tqqconditiontypes
                        .Where(s => s.ConditionTypeId == conditionTypeId)
                        .FirstOrDefault();

                    if (conditionTypeObj != null)
                    {
                        viewDetail.ViewConditionsList[i].ConditionType = conditionTypeObj.Label;
                    }
                }

                // The function category and parameter data are not stored on condition rows, so
                // they are copied from the request into the reloaded conditions, matched by
                // SQLViewConditionId.
                foreach (var conditionItem in viewConditionsResult.Where(c => c.HasFunction))
                {
                    var mapping = conditionMapping.FirstOrDefault(t => t.Item1.SQLViewConditionId == conditionItem.SQLViewConditionId);
                    var resultCondition = viewDetail.ViewConditionsList.FirstOrDefault(c => c.SQLViewConditionId == conditionItem.SQLViewConditionId);
                    resultCondition.FunctionCategoryIds = mapping.Item2.FunctionCategoryIds;
                    resultCondition.FunctionParamInfos = conditionItem.FunctionParamInfos;
                }

                var obj = new UpdateViewConditionsListViewModel();
                obj.ViewConditionsList = viewDetail.ViewConditionsList;
                // ViewStatus is the description of the status row that the saved view's StatusId
                // points to.
                obj.ViewStatus = resultObj.tqqstatu.StatusDescription;

                return obj;
            }
        }
        #endregion
    }
}
