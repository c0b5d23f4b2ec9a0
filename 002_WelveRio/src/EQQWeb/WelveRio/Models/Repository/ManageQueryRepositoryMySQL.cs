/*
 * Updates a saved query and its list of conditions in one database context, then returns the
 * stored conditions. It first checks that the user, the database, every referenced function and
 * the chosen view are active. It then overwrites the query row and sets its status from whether
 * any columns are selected. Next it deletes, adds or updates condition rows, and saves once so
 * that new rows get their keys. A second pass adds, updates or deletes function relations using
 * those keys. Finally it reloads the query with its child collections and builds an ordered
 * condition list for the response.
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
    public partial class ManageQueryRepositoryMySQL : ManageQueryRepositoryBase
    {
        private UpdateQueryConditionsListViewModel UpdateConditionListMySQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                // The user must exist with lockout disabled; any other case stops the update
                // before anything is written.
                tqqaspnetuser user = context.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                tqqdatabase database = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Collects the distinct ids of functions used by conditions marked as having one,
                // so each function is checked once. For example, conditions using 3, 3 and 5 give
                // [3, 5].
                var functionIds = model.QueryConditionsList
                    .Where(s => s.HasFunction && s.FunctionId > 0)
                    .Select(s => s.FunctionId.Value)
                    .Distinct()
                    .ToList();

                if (functionIds.Any())
                {
                    // One query returns which of those ids belong to active functions.
                    var activeFunctionIds = context.tqqsqlfunctions
                        .Where(f => f.IsActive && functionIds.Contains(f.FunctionId))
                        .Select(f => f.FunctionId)
                        .ToHashSet();

                    // Every collected id is positive, so a result of 0 means all were found. With
                    // ids [3, 5] and only 3 active, invalidId is 5 and the update throws.
                    int invalidId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    if (invalidId > 0)
                        throw new Exception(string.Format("{0} is not found.", "Function"));
                }

                // The mapped entity carries the request's SQLExecId. Because it is later attached
                // as Modified, its mapped values replace the stored row's columns.
                tqqsqlexec updatedObj = Mapper.Map<tqqsqlexec>(model);

                IQueryable<tqqsqlexec> currentObj = context.tqqsqlexecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);

                if (currentObj == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }

                // The view is matched by its SQL name against FromObjectName. If no view matches,
                // the activity check is skipped.
                tqqsqlview selectedView = context.tqqsqlviews
                    .Where(a => a.SQLName.Equals(updatedObj.FromObjectName))
                    .FirstOrDefault();

                // Check if selected view is Active
                if (selectedView != null)
                {
                    // Get info for Active status
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    // The Active status is found by its description text. If that row does not
                    // exist, the view is not checked.
                    tqqstatu statusActive = context.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();

                    if (statusActive != null)
                    {
                        if (selectedView.StatusId != statusActive.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                //Update SQLExec Data
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    // Has SELECT
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    // A query with selected columns gets the AllSaved status, and one without gets
                    // InProcess. If the status row is missing, StatusId keeps whatever the mapping
                    // set.
                    tqqstatu statusObj = context.tqqstatus.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (statusObj != null)
                    {
                        updatedObj.StatusId = statusObj.StatusId;
                    }
                }
                else
                {
                    // No SELECT
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    tqqstatu statusObj = context.tqqstatus.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (statusObj != null)
                    {
                        updatedObj.StatusId = statusObj.StatusId;
                    }
                }

                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attach object and update
                context.tqqsqlexecs.Attach(updatedObj);
                // Marking the entity Modified makes SaveChanges write all of its properties, not
                // only the ones that changed.
                context.Entry(updatedObj).State = EntityState.Modified;

                // listUpdatedIDs holds the CreatorSeq of conditions to keep. listUpdatedFuncRelIDs
                // holds the ids of function relations to keep.
                List<int> listUpdatedIDs = new List<int>();
                List<int> listUpdatedFuncRelIDs = new List<int>();
                tqqaspnetuser userdetails = context.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                List<QueryConditionListBindingModel> updatedConditionList = new List<QueryConditionListBindingModel>();
                // Each entity is paired with its response model, so keys assigned on insert can be
                // copied back after saving.
                List<Tuple<tqqsqlcreatorstaticwhere, QueryConditionListBindingModel>> createdCondMapInfo = new List<Tuple<tqqsqlcreatorstaticwhere, QueryConditionListBindingModel>>();

                // A condition with a nonzero SQLExecId already exists, and its CreatorSeq is kept.
                // A condition with SQLExecId 0 is new. This list is built before validation, so an
                // existing condition that fails validation is neither deleted nor updated.
                for (int i = 0; i < model.QueryConditionsList.Count; i++)
                {
                    if (model.QueryConditionsList[i].SQLExecId != 0)
                    {
                        listUpdatedIDs.Add(model.QueryConditionsList[i].CreatorSeq);
                    }
                }

                // Stored conditions of this query that are missing from the keep list are deleted.
                // For example, with stored sequences 1, 2 and 3, and a request holding 1, 3 and a
                // new one, row 2 is removed.
                List<tqqsqlcreatorstaticwhere> whereConditionLsttoDelete = context.tqqsqlcreatorstaticwheres.Where(s => s.SQLExecId == model.SQLExecId && !listUpdatedIDs.Contains(s.CreatorSeq)).ToList();
                context.tqqsqlcreatorstaticwheres.RemoveRange(whereConditionLsttoDelete);

                foreach (QueryConditionListBindingModel conditionParam in model.QueryConditionsList)
                {
                    // Conditions that fail validation are skipped entirely and are left out of
                    // updatedConditionList.
                    if (ValidateConditionList(conditionParam))
                    {
                        tqqsqlcreatorstaticwhere newEntity = Mapper.Map<tqqsqlcreatorstaticwhere>(conditionParam);

                        //For Updated Data
                        QueryConditionListBindingModel updatedConditionModel = Mapper.Map<QueryConditionListBindingModel>(newEntity);
                        // Function category ids and parameter infos are copied straight from the
                        // request rather than through the entity mapping.
                        updatedConditionModel.FunctionCategoryIds = conditionParam.FunctionCategoryIds;
                        updatedConditionModel.FunctionParamInfos = conditionParam.FunctionParamInfos;
                        updatedConditionList.Add(updatedConditionModel);

                        //For Create/Update Entity
                        if (newEntity.SQLExecId == 0)
                        {
                            // A new condition is bound to this query and gets creation and change
                            // audit fields. Its response model was mapped before this assignment,
                            // so it still reports SQLExecId 0.
                            newEntity.SQLExecId = model.SQLExecId;
                            newEntity.DateLastChanged = DateTime.Now;
                            newEntity.DateCreated = DateTime.Now;
                            newEntity.CreatedBy = userdetails.UserName;
                            newEntity.ChangedBy = userdetails.UserName;

                            context.tqqsqlcreatorstaticwheres.Add(newEntity);
                        }
                        else
                        {
                            // An existing condition is attached as Modified. Its creation fields
                            // are kept as they came through the mapping.
                            newEntity.DateLastChanged = DateTime.Now;
                            newEntity.ChangedBy = userdetails.UserName;

                            context.tqqsqlcreatorstaticwheres.Attach(newEntity);
                            context.Entry(newEntity).State = EntityState.Modified;
                        }

                        createdCondMapInfo.Add(Tuple.Create(newEntity, updatedConditionModel));
                    }
                }

                // The first save assigns keys to the inserted conditions. The function relations
                // below need those keys.
                context.SaveChanges();

                foreach (var tuple in createdCondMapInfo)
                {
                    var newEntity = tuple.Item1;
                    var updatedModel = tuple.Item2;
                    // The response models are the same objects held in updatedConditionList, so
                    // the loop below sees the real CreatorSeq values.
                    updatedModel.CreatorSeq = newEntity.CreatorSeq;
                }

                foreach (var con in updatedConditionList)
                {
                    // A new condition with a function always gets a new relation with OrderIndex
                    // 1. Its ArgsJson is null when no argument node is built.
                    if (con.HasFunction && con.SQLExecId == 0)
                    {
                        SQLQueryFunctionArgNode arg = CreateSQLFunctionArg(new SQLQueryFunctionArgBindingModel { FunctionId = con.FunctionId, FunctionParamInfos = con.FunctionParamInfos });
                        tqqsqlfunctionrelation newFunctionRelation = new tqqsqlfunctionrelation
                        {
                            FunctionId = con.FunctionId.Value,
                            SQLExecId = model.SQLExecId,
                            SQLQueryConditionId = con.CreatorSeq,
                            RelationType = "CALLS",
                            ArgsJson = arg != null ? JsonConvert.SerializeObject(arg) : null,
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now
                        };

                        context.tqqsqlfunctionrelations.Add(newFunctionRelation);
                    }
                    else
                    {
                        // Conditions that already exist, and conditions without a function, look
                        // up a relation by function, query and condition. If one is found, its id
                        // is kept even when no argument node is built.
                        tqqsqlfunctionrelation entity = context.tqqsqlfunctionrelations.FirstOrDefault(s => s.FunctionId == con.FunctionId && s.SQLExecId == model.SQLExecId && s.SQLQueryConditionId == con.CreatorSeq);

                        if (entity != null)
                            listUpdatedFuncRelIDs.Add(entity.RelationId);

                        SQLQueryFunctionArgNode arg = CreateSQLFunctionArg(new SQLQueryFunctionArgBindingModel { FunctionId = con.FunctionId, FunctionParamInfos = con.FunctionParamInfos });
                        // Without an argument node, nothing is added or changed. A relation that
                        // was found still survives the deletion below.
                        if (arg != null)
                        {
                            if (entity != null)
                            {
                                entity.FunctionId = con.FunctionId.Value;
                                entity.SQLExecId = model.SQLExecId;
                                entity.SQLQueryConditionId = con.CreatorSeq;
                                entity.RelationType = "CALLS";
                                entity.ArgsJson = arg != null ? JsonConvert.SerializeObject(arg) : null;
                                entity.OrderIndex = 1;
                            }
                            else
                            {
                                tqqsqlfunctionrelation newFunctionRelation = new tqqsqlfunctionrelation
                                {
                                    FunctionId = con.FunctionId.Value,
                                    SQLExecId = model.SQLExecId,
                                    SQLQueryConditionId = con.CreatorSeq,
                                    RelationType = "CALLS",
                                    ArgsJson = arg != null ? JsonConvert.SerializeObject(arg) : null,
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now
                                };

                                context.tqqsqlfunctionrelations.Add(newFunctionRelation);
                            }
                        }
                    }
                }

                // This reads relations already saved in the database, so the relations just added
                // are not affected. Condition-linked relations of this query that are not in the
                // keep list are deleted, including those of removed conditions. Relations with no
                // condition id are left alone.
                var functionRelationLsttoDelete = context.tqqsqlfunctionrelations.Where(s => s.SQLExecId == model.SQLExecId && s.SQLQueryConditionId.HasValue && !listUpdatedFuncRelIDs.Contains(s.RelationId)).ToList();
                context.tqqsqlfunctionrelations.RemoveRange(functionRelationLsttoDelete);

                context.SaveChanges();

                // The query is reloaded with its column, parameter, sort, condition and
                // exec-parameter collections, so the response reflects the saved state.
                tqqsqlexec updatedQueryData = context.tqqsqlexecs
                    .Include("tqqsqlcreatorcolumns")
                    .Include("tqqsqlcreatorparams")
                    .Include("tqqsqlcreatorsortbies")
                    .Include("tqqsqlcreatorstaticwheres")
                    .Include("tqqsqlexecparams")
                    .FirstOrDefault(s => s.SQLExecId == model.SQLExecId);

                if (updatedQueryData == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }

                GetCreatedQueryDetailViewModel result = Mapper.Map<GetCreatedQueryDetailViewModel>(updatedQueryData);
                // Conditions are sorted by CreatorSeq and renumbered from 1. For example,
                // sequences 7, 4 and 9 get OrderIndex 2, 1 and 3.
                result.QueryConditionsList = result.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();

                for (int i = 0; i < result.QueryConditionsList.Count; i++)
                {
                    result.QueryConditionsList[i].OrderIndex = i + 1;
                    string conTypeStr = result.QueryConditionsList[i].ConditionType;
                    // The condition type label is looked up by its description, with one query per
                    // condition. If no type matches, the label is left unset.
                    tqqconditiontype conType = context.tqqconditiontypes.Where(a => a.ConditionTypeDesc.Equals(conTypeStr)).FirstOrDefault();
                    if (conType != null)
                    {
                        result.QueryConditionsList[i].ConditionTypeLabel = conType.Label;
                    }
                }

                // The reloaded conditions do not carry the function details from the request.
                // These are copied back onto each result condition whose CreatorSeq matches a
                // function-bearing condition from this update.
                foreach (var item in updatedConditionList.Where(c => c.HasFunction))
                {
                    var createdInfo = createdCondMapInfo.FirstOrDefault(t => t.Item1.SQLExecId == model.SQLExecId && t.Item1.CreatorSeq == item.CreatorSeq);
                    var resultCondition = result.QueryConditionsList.FirstOrDefault(c => c.SQLExecId == model.SQLExecId && c.CreatorSeq == item.CreatorSeq);
                    resultCondition.FunctionCategoryIds = createdInfo.Item2.FunctionCategoryIds;
                    resultCondition.FunctionParamInfos = item.FunctionParamInfos;
                }

                // QueryStatus is read from the reloaded query's status navigation property, so it
                // shows the status set above.
                return new UpdateQueryConditionsListViewModel
                {
                    QueryConditionsList = result.QueryConditionsList,
                    QueryStatus = updatedQueryData.tqqstatu.StatusDescription
                };
            }
        }
    }
}
