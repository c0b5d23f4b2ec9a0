/*
 * Replaces the stored condition list of a saved SQL view definition with the list a user submits,
 * and keeps the function relations tied to those conditions in step. It checks the user, the
 * database and every referenced function, updates the view row and its status, adds or updates
 * each valid condition, and deletes stored conditions absent from the request. It then saves once
 * so that new conditions get their ids. Those ids are copied back into the in-memory condition
 * models, which drive a second pass that adds, updates or prunes function relation rows before a
 * second save. Finally it reloads the view and returns its conditions with column, table alias and
 * condition type labels, plus the view's status text.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;


namespace WelveRio.Models.Repository
{
    /// <summary>
    /// ManageView Repository of SQL Server
    /// </summary>
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        #region viewname related
        /// <summary>
        /// Runs in one context with two SaveChanges calls: the first stores the view and its
        /// conditions, the second stores function relations that need the new condition ids. Any
        /// thrown exception leaves the changes of the current step unsaved, but a failure after the
        /// first save does not undo that save.
        /// </summary>
        private UpdateViewConditionsListViewModel UpdateConditionListMSSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // A user passes only if the row exists and LockoutEnabled is false.
                var userInfo = context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userInfo == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // The target database must exist and be active before anything is written.
                var searchDatabaseInfo = context.tQQDatabases
                    .Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (searchDatabaseInfo == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Collect all unique FunctionIds
                var functionIds = model.ViewConditionsList
                    .Where(s => s.HasFunction && s.FunctionId > 0)
                    .Select(s => s.FunctionId.Value)
                    .Distinct()
                    .ToList();

                // Validate that each function id is valid and active
                if (functionIds.Any())
                {
                    // Loads into a set only those requested function ids that exist and are
                    // active, so one query covers the whole list.
                    var activeFunctionIds = context.tQQSQLFunctions
                        .Where(f => f.IsActive && functionIds.Contains(f.FunctionId))
                        .Select(f => f.FunctionId)
                        .ToHashSet();

                    // FirstOrDefault returns 0 when every id is active, so the check below throws
                    // only for a real missing id; for ids [3, 7] with active {3}, invalidFuncId is
                    // 7 and the method throws.
                    var invalidFuncId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    if (invalidFuncId > 0)
                    {
                        throw new Exception($"{"Function"} is not found.");
                    }
                }
                
                // The view row is rebuilt from the request instead of loaded, so its key comes
                // from model via the mapping.
                var updatedObj = Mapper.Map<tQQSQLView>(model);

                var searchSQLView = context.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (searchSQLView == null)
                {
                    throw new Exception($"{"View"} is not found.");
                }

                // Status becomes AllSaved only when the view has at least one controlling table
                // and one selected column, otherwise InProcess; if no status row matches the
                // description, StatusId keeps the mapped value.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var searchStatus = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (searchStatus != null) {
                        updatedObj.StatusId = searchStatus.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var searchStatus = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (searchStatus != null)
                    {
                        updatedObj.StatusId = searchStatus.StatusId;
                    }
                }

                // Update the user
                updatedObj.ChangedBy = userInfo.UserName;
                // ChangedBy and DateLastChanged are stamped after mapping so the request cannot
                // set them.
                updatedObj.DateLastChanged = DateTime.Now;

                // Update all the properties
                context.tQQSQLViews.Attach(updatedObj);
                // Marking the attached entity Modified makes EF write every mapped column from
                // updatedObj on save, not only the columns that differ.
                context.Entry(updatedObj).State = EntityState.Modified;

                // Save all the IDs of entities representing changes made to the database
                List<int> listUpdatedIDs = new List<int>();
                // Ids of existing function relations that survive this update; relations of this
                // view not listed here are deleted before the second save.
                List<int> listUpdatedFuncRelIDs = new List<int>();

                // The user is read again without the lockout filter; its UserName fills CreatedBy
                // and ChangedBy on each condition.
                var userInfoRef = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                List<ViewConditionListBindingModel> viewConditionModels = new List<ViewConditionListBindingModel>();
                // Pairs each condition entity with its model so ids created by the first save can
                // be copied onto the model afterwards.
                List<Tuple<tQQSQLViewCondition, ViewConditionListBindingModel>> newlyUpdatedViewConditions = new List<Tuple<tQQSQLViewCondition, ViewConditionListBindingModel>>();
                foreach (var viewConditionInfo in model.ViewConditionsList)
                {
                    // Conditions that fail ValidateConditionList are skipped entirely, so an
                    // existing one that fails is not kept in listUpdatedIDs and is deleted below.
                    if (ValidateConditionList(viewConditionInfo))
                    {
                        var viewConditionUpdatedObj = Mapper.Map<tQQSQLViewCondition>(viewConditionInfo);
                        var viewConditionModel = Mapper.Map<ViewConditionListBindingModel>(viewConditionUpdatedObj);
                        // The model is built from the entity, so the function category ids and
                        // parameter infos are copied straight from the input.
                        viewConditionModel.FunctionCategoryIds = viewConditionInfo.FunctionCategoryIds;
                        viewConditionModel.FunctionParamInfos = viewConditionInfo.FunctionParamInfos;
                        viewConditionModels.Add(viewConditionModel);

                        // An id of 0 marks a condition that is not yet stored and is added; any
                        // other id updates the existing row.
                        if (viewConditionUpdatedObj.SQLViewConditionId == 0)
                        {
                            //New View Condition
                            viewConditionUpdatedObj.SQLViewTableId = viewConditionUpdatedObj.SQLViewTableId == 0 ? null : viewConditionUpdatedObj.SQLViewTableId;
                            // Zero foreign keys become null, and HasFunction is recomputed from
                            // FunctionId; for FunctionId 0 the row stores null and HasFunction
                            // false, whatever the request said.
                            viewConditionUpdatedObj.TableColumnId = viewConditionUpdatedObj.TableColumnId == 0 ? null : viewConditionUpdatedObj.TableColumnId;
                            viewConditionUpdatedObj.FunctionId = viewConditionUpdatedObj.FunctionId == 0 ? null : viewConditionUpdatedObj.FunctionId;
                            viewConditionUpdatedObj.HasFunction = viewConditionUpdatedObj.FunctionId != null ? true : false;
                            viewConditionUpdatedObj.DateLastChanged = DateTime.Now;
                            viewConditionUpdatedObj.DateCreated = DateTime.Now;
                            viewConditionUpdatedObj.CreatedBy = userInfoRef.UserName;
                            viewConditionUpdatedObj.ChangedBy = userInfoRef.UserName;
                            context.tQQSQLViewConditions.Add(viewConditionUpdatedObj);
                        }
                        else
                        {
                            //Map updated view condition
                            viewConditionUpdatedObj.SQLViewTableId = viewConditionUpdatedObj.SQLViewTableId == 0 ? null : viewConditionUpdatedObj.SQLViewTableId;
                            viewConditionUpdatedObj.TableColumnId = viewConditionUpdatedObj.TableColumnId == 0 ? null : viewConditionUpdatedObj.TableColumnId;
                            viewConditionUpdatedObj.FunctionId = viewConditionUpdatedObj.FunctionId == 0 ? null : viewConditionUpdatedObj.FunctionId;
                            viewConditionUpdatedObj.HasFunction = viewConditionUpdatedObj.FunctionId != null ? true : false;
                            viewConditionUpdatedObj.DateLastChanged = DateTime.Now;
                            viewConditionUpdatedObj.ChangedBy = userInfoRef.UserName;

                            //Save the ids of all the updated view conditions for further comparison
                            listUpdatedIDs.Add(viewConditionUpdatedObj.SQLViewConditionId);

                            // Attach plus Modified updates the row by key without loading it
                            // first.
                            context.tQQSQLViewConditions.Attach(viewConditionUpdatedObj);
                            context.Entry(viewConditionUpdatedObj).State = EntityState.Modified;
                            
                        }

                        // Both new and updated conditions are recorded, so every kept condition
                        // model later receives its stored id.
                        newlyUpdatedViewConditions.Add(Tuple.Create(viewConditionUpdatedObj, viewConditionModel));
                    }
                }

                // Remove all conditions that were not saved
                var savedConditions = context.tQQSQLViewConditions.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewConditionId)).ToList();
                // The query runs before SaveChanges, so conditions added in this pass are not in
                // the database yet and are not removed; only stored rows whose ids were not
                // collected are deleted.
                context.tQQSQLViewConditions.RemoveRange(savedConditions);

                // After this save EF has filled the generated SQLViewConditionId of each added
                // condition entity.
                context.SaveChanges();

                foreach (var t in newlyUpdatedViewConditions)
                {
                    tQQSQLViewCondition savedCondition = t.Item1;
                    ViewConditionListBindingModel condition = t.Item2;
                    // Item2 is the same object held in viewConditionModels, so this write also
                    // updates the list walked below.
                    condition.SQLViewConditionId = savedCondition.SQLViewConditionId;
                }

                foreach (var item in viewConditionModels)
                {
                    // Only a function condition whose id is still 0 takes the add branch; every
                    // other condition, with or without a function, goes to the lookup-and-update
                    // branch.
                    if (item.HasFunction && item.SQLViewConditionId == 0)
                    {
                        var saved = viewConditionModels.FirstOrDefault(c => c.SQLViewId == item.SQLViewId && item.SQLViewConditionId == c.SQLViewConditionId);

                        // CreateSQLFunctionArg builds the argument object from the function id and
                        // parameter infos; it may return null, in which case ArgsJson is stored as
                        // null.
                        var newFuncArg = CreateSQLFunctionArg(new SQLViewFunctionArgBindingModel
                        {
                            FunctionId = item.FunctionId,
                            FunctionParamInfos = item.FunctionParamInfos
                        });
                        
                        // The debug text, including the JSON serialization, is built only when
                        // debug logging is on.
                        if (_log.IsDebugEnabled)
                        {
                            var debugInfo = new StringBuilder();
                            debugInfo.AppendLine($"=== New Function Relation Debug - {DateTime.Now} ===");
                            debugInfo.AppendLine($"FunctionId: {item.FunctionId}");
                            if (newFuncArg?.Args != null)
                            {
                                foreach (var a in newFuncArg.Args)
                                {
                                    debugInfo.AppendLine($"  New Arg: {a.ParameterName}, DataType: '{a.DataType}', Value: {a.ConstantValue}");
                                }
                            }
                            debugInfo.AppendLine($"ArgsJson to save: {Newtonsoft.Json.JsonConvert.SerializeObject(newFuncArg)}");
                            _log.Debug(debugInfo.ToString());
                        }

                        // Relation rows always use type CALLS and OrderIndex 1 with one relation
                        // per condition.
                        var newFuncRelation = new tQQSQLFunctionRelation
                        {
                            FunctionId = item.FunctionId.Value,
                            SQLViewId = item.SQLViewId,
                            SQLViewConditionId = saved?.SQLViewConditionId,
                            RelationType = "CALLS",
                            ArgsJson = newFuncArg != null
                                ? Newtonsoft.Json.JsonConvert.SerializeObject(newFuncArg)
                                : null,
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now
                        };
                        context.tQQSQLFunctionRelations.Add(newFuncRelation);
                    }
                    else
                    {
                        // Look for the FunctionRelation and update it.
                        var functionRelationInfo = context.tQQSQLFunctionRelations.FirstOrDefault(s =>
                            s.FunctionId == item.FunctionId
                            && s.SQLViewId == item.SQLViewId
                            && s.SQLViewConditionId == item.SQLViewConditionId);

                        // A found relation is kept even when no new argument object is produced,
                        // because its id is listed before the null check below.
                        if (functionRelationInfo != null) listUpdatedFuncRelIDs.Add(functionRelationInfo.RelationId);

                        var updatedFuncArg = CreateSQLFunctionArg(new SQLViewFunctionArgBindingModel
                        {
                            FunctionId = item.FunctionId,
                            FunctionParamInfos = item.FunctionParamInfos
                        });

                        if (_log.IsDebugEnabled)
                        {
                            var debugInfo = new StringBuilder();
                            debugInfo.AppendLine($"=== Update Function Relation Debug - {DateTime.Now} ===");
                            debugInfo.AppendLine($"FunctionId: {item.FunctionId}");
                            if (updatedFuncArg?.Args != null)
                            {
                                foreach (var a in updatedFuncArg.Args)
                                {
                                    debugInfo.AppendLine($"  Update Arg: {a.ParameterName}, DataType: '{a.DataType}', Value: {a.ConstantValue}");
                                }
                            }
                            debugInfo.AppendLine($"ArgsJson to update: {Newtonsoft.Json.JsonConvert.SerializeObject(updatedFuncArg)}");
                            _log.Debug(debugInfo.ToString());
                        }

                        // With no argument object, nothing is added or changed for this condition.
                        if (updatedFuncArg != null)
                        {
                            // The found relation is tracked by the context, so setting its
                            // properties is enough for the second save to update it.
                            if (functionRelationInfo != null)
                            {
                                //Map updated function relation
                                functionRelationInfo.FunctionId = item.FunctionId.Value;
                                functionRelationInfo.SQLViewId = item.SQLViewId;
                                functionRelationInfo.SQLViewConditionId = item.SQLViewConditionId;
                                functionRelationInfo.RelationType = "CALLS";
                                functionRelationInfo.ArgsJson = updatedFuncArg != null ? Newtonsoft.Json.JsonConvert.SerializeObject(updatedFuncArg) : null;
                                functionRelationInfo.OrderIndex = 1;
                            }
                            else
                            {
                                //New function relation
                                var newUpdatedObj = new tQQSQLFunctionRelation
                                {
                                    FunctionId = item.FunctionId.Value,
                                    SQLViewId = item.SQLViewId,
                                    SQLViewConditionId = item.SQLViewConditionId,
                                    RelationType = "CALLS",
                                    ArgsJson = updatedFuncArg != null ? Newtonsoft.Json.JsonConvert.SerializeObject(updatedFuncArg) : null,
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now
                                };
                                // Covers a condition that has a function but no relation row yet,
                                // such as a condition that just gained a function.
                                context.tQQSQLFunctionRelations.Add(newUpdatedObj);
                            }
                        }

                    }
                }

                // Remove all function relation that were not saved
                var savedFuncRelation = context.tQQSQLFunctionRelations.Where(s => s.SQLViewId == model.SQLViewId && s.SQLViewConditionId != null && !listUpdatedFuncRelIDs.Contains(s.RelationId)).ToList();
                // Relations with a null SQLViewConditionId belong to the view itself and are never
                // removed here; relations added in this pass are not yet stored, so they are
                // untouched too.
                context.tQQSQLFunctionRelations.RemoveRange(savedFuncRelation);

                // Save all the new and updated Function params
                context.SaveChanges();

                // Fetch the view with final values
                var relatedViewInfo = context.tQQSQLViews
                    .Include("tQQSQLViewColumns")
                    .Include("tQQSQLViewConditions")
                    .Include("tQQSQLViewJoinColumns")
                    .Include("tQQSQLViewTables")
                    .Where(s => s.SQLViewId == model.SQLViewId)
                    .FirstOrDefault();
                if (relatedViewInfo == null)
                {
                    throw new Exception($"{"View"} is not found.");
                }

                // The reloaded view includes its columns, conditions, join columns and tables, so
                // the returned list reflects what was actually saved.
                var retModel = Mapper.Map<GetCreatedViewDetailViewModel>(relatedViewInfo);
                
                // Display the additional data for ViewConditionsList 
                for (int ctr = 0; ctr < retModel.ViewConditionsList.Count; ctr++)
                {
                    // Each condition needs three separate lookups; a missing column, table or
                    // condition type leaves its display fields at their defaults.
                    int columnId = retModel.ViewConditionsList[ctr].TableColumnId;
                    var columnInfo = context.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (columnInfo != null)
                    {
                        retModel.ViewConditionsList[ctr].ColumnName = columnInfo.ColumnName;
                        retModel.ViewConditionsList[ctr].IsDataType = columnInfo.ISDataType;
                    }

                    int viewTableId = retModel.ViewConditionsList[ctr].SQLViewTableId;
                    var tableInfo = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (tableInfo != null)
                    {
                        retModel.ViewConditionsList[ctr].TableAlias = tableInfo.TableAlias;
                    }

                    // Get the names/labels
                    int conditionTypeId = retModel.ViewConditionsList[ctr].ConditionTypeId;
                    var conditionTypeInfo = context.tQQConditionTypes.Where(s => s.ConditionTypeId == conditionTypeId).FirstOrDefault();
                    if (conditionTypeInfo != null)
                    {
                        retModel.ViewConditionsList[ctr].ConditionType = conditionTypeInfo.Label;
                    }
                }

                // Function category ids and parameter infos are taken from the request, because
                // the reloaded entities do not supply them to the returned conditions.
                foreach (var item in viewConditionModels.Where(c => c.HasFunction))
                {
                    Tuple<tQQSQLViewCondition, ViewConditionListBindingModel> savedConditionInfo = newlyUpdatedViewConditions
                        .FirstOrDefault(t => t.Item1.SQLViewConditionId == item.SQLViewConditionId);

                    GetViewConditionListViewModel viewConditionInfo = retModel.ViewConditionsList
                        .FirstOrDefault(c => c.SQLViewConditionId == item.SQLViewConditionId);
                    // Both values are matched by SQLViewConditionId, which is set on every kept
                    // model after the first save.
                    viewConditionInfo.FunctionCategoryIds = savedConditionInfo.Item2.FunctionCategoryIds;
                    viewConditionInfo.FunctionParamInfos = item.FunctionParamInfos;
                }

                // ViewStatus is read through the reloaded view's status navigation, so it shows
                // the status chosen above once saved.
                return new UpdateViewConditionsListViewModel
                {
                    ViewConditionsList = retModel.ViewConditionsList,
                    ViewStatus = relatedViewInfo.tQQStatu.StatusDescription
                };
            }
        }
        #endregion
    }
}
