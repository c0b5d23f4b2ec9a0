/*
 * Saves an edited PostgreSQL view definition together with its WHERE conditions and their
 * function-call relations, then reads the view back to build the response. The update method first
 * checks the user, the database and every referenced function, then marks the view row as modified
 * and sets its status. It then inserts, updates or deletes condition rows and saves once to obtain
 * new condition ids. Next it reconciles function relations against those ids and saves again.
 * Finally it re-queries the view and enriches each condition with column, alias and condition-type
 * details.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;

#nullable enable
namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Manage View Repository - PostgreSQL
    /// </summary>
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Makes the PostgreSQL view edit/update (in SQLView tables where SQLViewConditions exists and function exists)
        /// </summary>
        private UpdateViewConditionsListViewModel UpdateConditionListPostgreSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            // One context serves the whole update; EF6 commits each SaveChanges separately, so the
            // condition stage stays stored if the relation stage later fails.
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                // The user must exist and have LockoutEnabled false; this user's UserName stamps
                // the view as ChangedBy.
                var dbUser = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);

                if (dbUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // Only an active database row passes; the row itself is not used after this check.
                var dbDatabase = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);

                if (dbDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Check Function ID requirements
                var functionIds = model.ViewConditionsList.Where(s => s.HasFunction && s.FunctionId.HasValue && s.FunctionId > 0).Select(s => s.FunctionId.Value).Distinct().ToList();

                // Only distinct positive function ids from conditions flagged HasFunction are
                // checked; with none, no function query runs.
                if (functionIds.Any())
                {
                    var activeFunctionIds = db.tQQSQLFunctions.Where(f => f.IsActive && functionIds.Contains(f.FunctionId)).Select(f => f.FunctionId).ToHashSet();
                    // For an int list FirstOrDefault yields 0 when nothing is missing, so any
                    // positive result means a requested id has no active function. Example:
                    // requested {3, 8} with active {3} gives 8 and the exception below.
                    var missingFunctionId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    if (missingFunctionId > 0)
                    {
                        throw new Exception("Function is not found.");
                    }
                }

                // The view entity is built only from the incoming model; it is attached and marked
                // Modified below, so every mapped scalar property is written on save.
                var updatedObj = Mapper.Map<tQQSQLView>(model);

                var dbSQLView = db.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);

                if (dbSQLView == null)
                {
                    throw new Exception("View is not found.");
                }

                // The status is AllSaved only when both controlling tables and selected columns
                // are non-empty, otherwise InProcess; if no status row matches the description,
                // StatusId keeps the mapped value.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    var allSavedStatus = Utility.GetEnumDescription(Constants.Status.AllSaved);

                    var dbStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == allSavedStatus);

                    if (dbStatus != null)
                        updatedObj.StatusId = dbStatus.StatusId;
                }
                else
                {
                    var inProcessStatus = Utility.GetEnumDescription(Constants.Status.InProcess);

                    var dbStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == inProcessStatus);

                    if (dbStatus != null)
                        updatedObj.StatusId = dbStatus.StatusId;
                }
                
                // Stamps the view with the validated user and the local server time.
                updatedObj.ChangedBy = dbUser.UserName;

                updatedObj.DateLastChanged = DateTime.Now;

                // Attach and update main View
                db.tQQSQLViews.Attach(updatedObj);

                db.Entry(updatedObj).State = EntityState.Modified;
                // Ids of existing conditions that are kept; any stored condition of this view not
                // listed here is deleted before the first save.
                List<int> listUpdatedIDs = new List<int>();

                // Ids of existing function relations that are kept; stored relations of this view
                // tied to a condition and not listed here are deleted before the second save.
                List<int> listUpdatedFuncRelIDs = new List<int>();

                // Looks the same id up again without the lockout filter; its UserName stamps
                // created and changed conditions.
                var loginUser = db.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);

                // tempModels holds one binding model per valid condition; lsttempModells pairs
                // each entity with that same model instance, so ids written through the pair are
                // seen in tempModels.
                List<ViewConditionListBindingModel> tempModels = new List<ViewConditionListBindingModel>();
                List<Tuple<tQQSQLViewCondition, ViewConditionListBindingModel>> lsttempModells = new List<Tuple<tQQSQLViewCondition, ViewConditionListBindingModel>>();

                // Save Conditions
                foreach (var item in model.ViewConditionsList)
                {
                    // Conditions rejected by ValidateConditionList are skipped entirely, so an
                    // existing one that fails validation is not listed as kept and gets deleted.
                    if (ValidateConditionList(item))
                    {
                        var temp = Mapper.Map<tQQSQLViewCondition>(item);

                        // The round trip through the entity yields a model with normalised fields;
                        // the function categories and parameter infos are copied from the input
                        // because they are not carried by the entity.
                        var tempModel = Mapper.Map<ViewConditionListBindingModel>(temp);

                        tempModel.FunctionCategoryIds = item.FunctionCategoryIds;

                        tempModel.FunctionParamInfos = item.FunctionParamInfos;

                        tempModels.Add(tempModel);

                        // A zero SQLViewConditionId marks a new condition to insert; any other id
                        // is attached as an existing row and overwritten.
                        if (temp.SQLViewConditionId == 0)
                        {
                            // Zero foreign-key values are turned into null so they are stored as
                            // no reference instead of id 0.
                            temp.SQLViewTableId = temp.SQLViewTableId == 0 ? (int?)null : temp.SQLViewTableId;
                            temp.TableColumnId = temp.TableColumnId == 0 ? (int?)null : temp.TableColumnId;
                            temp.FunctionId = temp.FunctionId == 0 ? (int?)null : temp.FunctionId;

                            // HasFunction is recomputed from FunctionId after normalisation,
                            // overriding the incoming flag.
                            temp.HasFunction = temp.FunctionId != null ? true : false;

                            temp.DateLastChanged = DateTime.Now;
                            temp.DateCreated = DateTime.Now;
                            temp.CreatedBy = loginUser.UserName;
                            temp.ChangedBy = loginUser.UserName;

                            db.tQQSQLViewConditions.Add(temp);
                        }
                        else
                        {
                            temp.SQLViewTableId = temp.SQLViewTableId == 0 ? (int?)null : temp.SQLViewTableId;
                            temp.TableColumnId = temp.TableColumnId == 0 ? (int?)null : temp.TableColumnId;
                            temp.FunctionId = temp.FunctionId == 0 ? (int?)null : temp.FunctionId;

                            temp.HasFunction = temp.FunctionId != null ? true : false;

                            temp.DateLastChanged = DateTime.Now;
                            temp.ChangedBy = loginUser.UserName;

                            // Recording the id keeps this row out of the deletion query below.
                            listUpdatedIDs.Add(temp.SQLViewConditionId);

                            db.tQQSQLViewConditions.Attach(temp);
                            db.Entry(temp).State = EntityState.Modified;
                        }

                        lsttempModells.Add(Tuple.Create(temp, tempModel));
                    }
                }

                // New conditions are only Added in the context and not yet in the database, so
                // this query sees stored rows only. Example: stored ids 5, 6, 7 and incoming 5
                // plus one new condition remove 6 and 7.
                var dbCondList = db.tQQSQLViewConditions.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewConditionId));

                var dbCondLsttoUpdate = dbCondList.ToList();
                db.tQQSQLViewConditions.RemoveRange(dbCondLsttoUpdate);

                // This save assigns database-generated keys to the inserted conditions, which the
                // loop below needs.
                db.SaveChanges();

                // To Assign Integer Valued Id to received ViewConditions Object List
                foreach (var item in lsttempModells)
                {
                    var tempdb = item.Item1;

                    var tempModel = item.Item2;

                    // Copies the generated id back into the paired model; this is the same object
                    // held in tempModels, so the relation loop sees real ids.
                    tempModel.SQLViewConditionId = tempdb.SQLViewConditionId;
                }

                // Save Function + FunctionParamInfos
                foreach (var item in tempModels)
                {
                    // Only a function condition whose model id is still zero takes the insert
                    // branch; every other model, with or without a function, goes through the
                    // lookup-and-update branch.
                    if (item.HasFunction && item.SQLViewConditionId == 0)
                    {
                        var tempItem = tempModels.FirstOrDefault(c => c.SQLViewId == item.SQLViewId && item.SQLViewConditionId == c.SQLViewConditionId);

                        // JSON 저장
                        var functionArgBindingModel = new SQLViewFunctionArgBindingModel
                        {
                            FunctionId = item.FunctionId,
                            FunctionParamInfos = item.FunctionParamInfos
                        };
                        // Parameter infos are turned into an argument object that is stored as
                        // JSON; it may be null.
                        var args = CreateSQLFunctionArg(functionArgBindingModel);

                        // 디버그 로그 (개발/디버그 모드에서만)
                        if (_log.IsDebugEnabled)
                        {
                            // The debug text is assembled only when debug logging is on, so the
                            // extra serialisation costs nothing otherwise.
                            var debugLog = new StringBuilder();
                            debugLog.AppendLine($"=== PostgreSQL New Function Relation Debug - {DateTime.Now} ===");
                            debugLog.AppendLine($"FunctionId: {item.FunctionId}");
                            
                            if (args?.Args != null)
                            {
                                foreach (var arg in args.Args)
                                {
                                    debugLog.AppendLine($"  New Arg: {arg.ParameterName}, DataType: '{arg.DataType}', Value: {arg.ConstantValue}");
                                }
                            }
                            
                            debugLog.AppendLine($"ArgsJson to save: {JsonConvert.SerializeObject(args)}");
                            _log.Debug(debugLog.ToString());
                        }

                        // New relations always use type CALLS and OrderIndex 1; the condition link
                        // comes from the matched model and is null when no match exists.
                        var newRel = new tQQSQLFunctionRelation
                        {
                            FunctionId = item.FunctionId.Value,
                            SQLViewId = item.SQLViewId,
                            SQLViewConditionId = tempItem?.SQLViewConditionId,
                            RelationType = "CALLS",
                            ArgsJson = args != null ? JsonConvert.SerializeObject(args) : null,
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now
                        };
                        db.tQQSQLFunctionRelations.Add(newRel);
                    }
                    else
                    {
                        // An existing relation is matched on function, view and condition
                        // together, and its id is kept so the cleanup below spares it.
                        var dbRelation = db.tQQSQLFunctionRelations
                            .FirstOrDefault(s => s.FunctionId == item.FunctionId &&
                                                 s.SQLViewId == item.SQLViewId &&
                                                 s.SQLViewConditionId == item.SQLViewConditionId);
                        
                        if (dbRelation != null)
                            listUpdatedFuncRelIDs.Add(dbRelation.RelationId);

                        // JSON 저장
                        var functionArgBindingModel = new SQLViewFunctionArgBindingModel
                        {
                            FunctionId = item.FunctionId,
                            FunctionParamInfos = item.FunctionParamInfos
                        };
                        var args = CreateSQLFunctionArg(functionArgBindingModel);

                        // 디버그 로그 (개발/디버그 모드에서만)
                        if (_log.IsDebugEnabled)
                        {
                            var debugLog = new StringBuilder();
                            debugLog.AppendLine($"=== PostgreSQL Update Function Relation Debug - {DateTime.Now} ===");
                            debugLog.AppendLine($"FunctionId: {item.FunctionId}");
                            
                            if (args?.Args != null)
                            {
                                foreach (var arg in args.Args)
                                {
                                    debugLog.AppendLine($"  Update Arg: {arg.ParameterName}, DataType: '{arg.DataType}', Value: {arg.ConstantValue}");
                                }
                            }
                            
                            debugLog.AppendLine($"ArgsJson to update: {JsonConvert.SerializeObject(args)}");
                            _log.Debug(debugLog.ToString());
                        }

                        // With no arguments nothing is written, but a found relation still stays
                        // because its id was already recorded above.
                        if (args != null)
                        {
                            if (dbRelation != null)
                            {
                                // Update
                                dbRelation.FunctionId = item.FunctionId.Value;
                                dbRelation.SQLViewId = item.SQLViewId;
                                dbRelation.SQLViewConditionId = item.SQLViewConditionId;
                                dbRelation.RelationType = "CALLS";
                                dbRelation.ArgsJson = args != null ? JsonConvert.SerializeObject(args) : null;
                                dbRelation.OrderIndex = 1;
                            }
                            else
                            {
                                // Insert If relation isn't exists
                                var newRel = new tQQSQLFunctionRelation
                                {
                                    FunctionId = item.FunctionId.Value,
                                    SQLViewId = item.SQLViewId,
                                    SQLViewConditionId = item.SQLViewConditionId,
                                    RelationType = "CALLS",
                                    ArgsJson = args != null ? JsonConvert.SerializeObject(args) : null,
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now
                                };
                                db.tQQSQLFunctionRelations.Add(newRel);
                            }
                        }
                    }
                }

                // Relations added in the loop are not saved yet, so only stored relations tied to
                // a condition and not kept are removed; relations with no condition are never
                // touched here.
                var dbFunctionParamInfoList = db.tQQSQLFunctionRelations.Where(s => s.SQLViewId == model.SQLViewId && s.SQLViewConditionId != null && !listUpdatedFuncRelIDs.Contains(s.RelationId));

                var dbFunctionParamInfoLsttoUpdate = dbFunctionParamInfoList.ToList();
                db.tQQSQLFunctionRelations.RemoveRange(dbFunctionParamInfoLsttoUpdate);

                // The second save commits the relation inserts, updates and deletions.
                db.SaveChanges();

                // Re-fetch for return data
                var view = db.tQQSQLViews.Include(v => v.tQQSQLViewColumns)
                                         .Include(v => v.tQQSQLViewConditions)
                                         .Include(v => v.tQQSQLViewJoinColumns)
                                         .Include(v => v.tQQSQLViewTables)
                                         .Where(s => s.SQLViewId == model.SQLViewId)
                                         .FirstOrDefault();

                // The view is reloaded with its columns, conditions, join columns and tables so
                // the response reflects what was stored.
                if (view == null)
                {
                    throw new Exception("View is not found.");
                }

                var viewMapped = Mapper.Map<GetCreatedViewDetailViewModel>(view);

                // Fill Columnname, tablename, ConditionType in the result list
                for (int i = 0; i < viewMapped.ViewConditionsList.Count; i++)
                {
                    // Despite the variable name, this holds the column id used to fetch the
                    // column's name and data-type flag.
                    var columnName = viewMapped.ViewConditionsList[i].TableColumnId;

                    // Each condition costs up to three separate lookups: column, view table alias
                    // and condition type label; missing rows leave those fields as mapped.
                    var dbViewColumn = db.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == columnName);

                    if (dbViewColumn != null)
                    {
                        viewMapped.ViewConditionsList[i].ColumnName = dbViewColumn.ColumnName;
                        viewMapped.ViewConditionsList[i].IsDataType = dbViewColumn.ISDataType;
                    }

                    var viewTableId = viewMapped.ViewConditionsList[i].SQLViewTableId;

                    var dbViewTable = db.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == viewTableId);

                    if (dbViewTable != null)
                    {
                        viewMapped.ViewConditionsList[i].TableAlias = dbViewTable.TableAlias;
                    }

                    var conditionTypeId = viewMapped.ViewConditionsList[i].ConditionTypeId;

                    var dbConditionType = db.tQQConditionTypes.FirstOrDefault(s => s.ConditionTypeId == conditionTypeId);

                    if (dbConditionType != null)
                    {
                        viewMapped.ViewConditionsList[i].ConditionType = dbConditionType.Label;
                    }
                }

                // Fill FunctionCategoryIds in the result list
                foreach (var item in tempModels.Where(c => c.HasFunction))
                {
                    // Entity and response condition are both matched by the id assigned at save
                    // time, so newly inserted conditions are found too.
                    var dbViewCondition = lsttempModells.FirstOrDefault(t => t.Item1.SQLViewConditionId == item.SQLViewConditionId);

                    var mappedCondition = viewMapped.ViewConditionsList.FirstOrDefault(c => c.SQLViewConditionId == item.SQLViewConditionId);

                    // Categories and parameter infos are not stored on the condition row, so they
                    // are copied from the request into the response.
                    mappedCondition.FunctionCategoryIds = dbViewCondition.Item2.FunctionCategoryIds;
                    mappedCondition.FunctionParamInfos = item.FunctionParamInfos;
                }

                // The response carries the refreshed conditions and the description of the status
                // set above.
                var result = new UpdateViewConditionsListViewModel
                {
                    ViewConditionsList = viewMapped.ViewConditionsList,

                    ViewStatus = view.tQQStatus.StatusDescription
                };

                return result;
            }
        }
    }
}
