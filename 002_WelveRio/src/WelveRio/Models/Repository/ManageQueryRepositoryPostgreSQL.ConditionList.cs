/*
 * Updates the condition list of a saved PostgreSQL query and returns the refreshed list together
 * with the query's status. A single context first checks the user, the database, any referenced
 * functions and an optional source view. It then overwrites the query row and deletes, adds or
 * updates its conditions before a first save. After that save, it syncs the function relations
 * tied to each condition and saves again. Finally it reloads the query, numbers the conditions by
 * CreatorSeq, fills in their labels and function details, and maps the result.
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
        private UpdateQueryConditionsListViewModel UpdateConditionListPostgreSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            // The context is created here and disposed when this block ends, so both SaveChanges
            // calls and the final reload share one change tracker.
            using (PostgreSQLEQQueryEntities _contextPostgreSQL = _postgreSQLEQQDbContext.Create())
            {
                // A user whose LockoutEnabled flag is set is treated as missing, so the update
                // stops before anything is written.
                tQQAspNetUser userObj = _contextPostgreSQL.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (userObj == null) throw new Exception("User Id is not found or inactive.");

                tQQDatabase databaseObj = _contextPostgreSQL.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (databaseObj == null) throw new Exception("Database Id is not found or inactive.");

                //check FunctionId
                List<int> functionIds = model.QueryConditionsList
                    .Where(s => (s.HasFunction && s.FunctionId.HasValue && s.FunctionId.Value > 0))
                    .Select(s => s.FunctionId.Value)
                    .Distinct()
                    .ToList();

                // Each id in functionIds is greater than zero, so FirstOrDefault returns 0 only
                // when every id was found active. For example, ids {4, 9} with only 4 active give
                // 9, and the update fails.
                if (functionIds.Any())
                {
                    var activeFunctionIds = _contextPostgreSQL.tQQSQLFunctions
                        .Where(f => f.IsActive && functionIds.Contains(f.FunctionId))
                        .Select(f => f.FunctionId)
                        .ToHashSet();

                    int invalidFuncId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    
                    if (invalidFuncId > 0)
                    {
                        throw new Exception(string.Format("{0} is not found.", "Function"));
                    }
                }

                tQQSQLExec updatedObj = Mapper.Map<UpdateCreatedQueryBindingModel, tQQSQLExec>(model);

                IQueryable<tQQSQLExec> _existingQueryObj = _contextPostgreSQL.tQQSQLExecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (null == _existingQueryObj) throw new Exception(string.Format("{0} is not found.", "Query"));

                // check whether subview exists to call by its sqlname
                tQQSQLView queryFromViewObj = _contextPostgreSQL.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(updatedObj.FromObjectName));
                // The active-status check runs only when FromObjectName matches a view's SQLName.
                // If no status row carries the Active description, the view is accepted whatever
                // its StatusId.
                if (queryFromViewObj != null)
                {
                    //check subview statusId is active
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    {
                        var sttActiveObj = _contextPostgreSQL.tQQStatuses.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));
                        if (sttActiveObj != null)
                        {
                            if (queryFromViewObj.StatusId != sttActiveObj.StatusId)
                            {
                                throw new Exception("View To Use is not active.");
                            }
                        }
                    }
                }

                tQQStatus sttObj;
                // Any selected columns mark the query AllSaved; otherwise it is InProcess. If the
                // matching status row is missing, StatusId keeps the value mapped from the model.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    sttObj = _contextPostgreSQL.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sttObj != null)
                    {
                        updatedObj.StatusId = sttObj.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    sttObj = _contextPostgreSQL.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sttObj != null)
                    {
                        updatedObj.StatusId = sttObj.StatusId;
                    }
                }

                updatedObj.ChangedBy = userObj.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attaching and marking the entity Modified writes every mapped column from the
                // model on the next save, without reading the stored row first.
                _contextPostgreSQL.tQQSQLExecs.Attach(updatedObj);
                _contextPostgreSQL.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                var listUpdatedIDs = new List<int>();
                var listUpdatedFuncRelIDs = new List<int>();

                tQQAspNetUser tqqAspNetUserObj = _contextPostgreSQL.tQQAspNetUsers
                    .FirstOrDefault(a => a.Id == userId);

                var listUpdatedConditionsTuple = new List<Tuple<tQQSQLCreatorStaticWhere, QueryConditionListBindingModel>>();

                // Clone function param info
                var clonedQueryConditionsList = new List<QueryConditionListBindingModel>();

                // collect the ids of query conditions that already exist
                for (int i = 0; i < model.QueryConditionsList.Count; i++)
                {
                    // A nonzero SQLExecId marks a condition that is already stored; its CreatorSeq
                    // is kept. This happens before validation, so an existing condition that fails
                    // ValidateConditionList below is neither updated nor deleted.
                    if (model.QueryConditionsList[i].SQLExecId != 0)
                    {
                        listUpdatedIDs.Add(model.QueryConditionsList[i].CreatorSeq);
                    }
                }

                // deleted query conditions which are not in the updated list
                var creatorConditionList = _contextPostgreSQL.tQQSQLCreatorStaticWheres
                    .Where(s => s.SQLExecId == model.SQLExecId && (!listUpdatedIDs.Contains(s.CreatorSeq)))
                    .ToList();
                // Stored conditions of this query whose CreatorSeq was not collected above are
                // deleted. If the incoming list holds only new conditions, every stored condition
                // of the query is removed.
                _contextPostgreSQL.tQQSQLCreatorStaticWheres.RemoveRange(creatorConditionList);

                // add/update query conditions
                foreach (QueryConditionListBindingModel queryConditionsListEl in model.QueryConditionsList)
                {
                    // Conditions rejected by ValidateConditionList are skipped entirely: they are
                    // not saved, not cloned and get no function relation.
                    if (ValidateConditionList(queryConditionsListEl))
                    {
                        // The entity is mapped back into a clone, so the clone holds the entity's
                        // field values. The function category and parameter info are then copied
                        // over from the input item.
                        tQQSQLCreatorStaticWhere css = Mapper.Map<QueryConditionListBindingModel, tQQSQLCreatorStaticWhere>(queryConditionsListEl);

                        // clone queryConditionsListEl
                        var clonedQueryConditionsListEl = Mapper.Map<tQQSQLCreatorStaticWhere, QueryConditionListBindingModel>(css);
                        clonedQueryConditionsListEl.FunctionCategoryIds = queryConditionsListEl.FunctionCategoryIds;
                        clonedQueryConditionsListEl.FunctionParamInfos = queryConditionsListEl.FunctionParamInfos;
                        clonedQueryConditionsList.Add(clonedQueryConditionsListEl);


                        // SQLExecId 0 means a new condition. It is linked to this query and given
                        // creation audit fields; an existing one only gets its change fields
                        // updated.
                        if (css.SQLExecId == 0)
                        {
                            css.SQLExecId = model.SQLExecId;
                            // for new query conditions
                            css.DateLastChanged = DateTime.Now;
                            css.DateCreated = DateTime.Now;
                            css.CreatedBy = tqqAspNetUserObj.UserName;
                            css.ChangedBy = tqqAspNetUserObj.UserName;
                            _contextPostgreSQL.tQQSQLCreatorStaticWheres.Add(css);
                        }
                        else
                        {
                            css.DateLastChanged = DateTime.Now;
                            css.ChangedBy = tqqAspNetUserObj.UserName;
                            _contextPostgreSQL.tQQSQLCreatorStaticWheres.Attach(css);
                            _contextPostgreSQL.Entry(css).State = System.Data.Entity.EntityState.Modified;
                        }

                        // The tuple pairs the entity with its clone so the CreatorSeq left on the
                        // entity after the save can be copied onto the clone.
                        listUpdatedConditionsTuple.Add(Tuple.Create(css, clonedQueryConditionsListEl));
                    }
                }

                // This first save must come before the function relations are built, because they
                // use each condition's saved CreatorSeq as SQLQueryConditionId.
                _contextPostgreSQL.SaveChanges();

                // copy the saved CreatorSeq to the cloned conditions
                foreach (var item in listUpdatedConditionsTuple)
                {
                    var css = item.Item1;
                    var clonedQueryConditionsListEl = item.Item2;
                    clonedQueryConditionsListEl.CreatorSeq = css.CreatorSeq;
                }

                // add/update function relation to condition
                foreach (var item in clonedQueryConditionsList)
                {
                    // A new condition with a function always gets a new CALLS relation, with
                    // ArgsJson null when no arguments were built. Every other condition, including
                    // one without a function, goes to the lookup branch.
                    if (item.HasFunction && item.SQLExecId == 0)
                    {
                        // For a new condition, save the function relation
                        var funcArgBindingModel = new SQLQueryFunctionArgBindingModel
                        {
                            FunctionId = item.FunctionId,
                            FunctionParamInfos = item.FunctionParamInfos
                        };
                                                
                        var funcArgs = CreateSQLFunctionArg(funcArgBindingModel);

                        var function = new tQQSQLFunctionRelation
                        {
                            FunctionId = item.FunctionId.Value,
                            SQLExecId = model.SQLExecId,
                            SQLQueryConditionId = item.CreatorSeq,
                            RelationType = "CALLS",
                            ArgsJson = funcArgs != null ? JsonConvert.SerializeObject(funcArgs) : null,
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now
                        };

                        _contextPostgreSQL.tQQSQLFunctionRelations.Add(function);
                    }
                    else
                    {
                        // A relation is matched by function id, query and condition CreatorSeq.
                        // When one is found, its RelationId is recorded so the cleanup below keeps
                        // it, even if no arguments are built.
                        var existFunc = _contextPostgreSQL.tQQSQLFunctionRelations
                            .FirstOrDefault(s => s.FunctionId == item.FunctionId && s.SQLExecId == model.SQLExecId && s.SQLQueryConditionId == item.CreatorSeq);

                        if (existFunc != null)
                        {
                            listUpdatedFuncRelIDs.Add(existFunc.RelationId);
                        }

                        var funcArgBindingModel = new SQLQueryFunctionArgBindingModel
                        {
                            FunctionId = item.FunctionId,
                            FunctionParamInfos = item.FunctionParamInfos
                        };
                        
                        var funcArgs = CreateSQLFunctionArg(funcArgBindingModel);

                        // Relations are only written when arguments were built. A matched relation
                        // is then updated in place; if none matched, a new one is added.
                        if (funcArgs != null)
                        {
                            if (existFunc != null)
                            {
                                existFunc.FunctionId = item.FunctionId.Value;
                                existFunc.SQLExecId = model.SQLExecId;
                                existFunc.SQLQueryConditionId = item.CreatorSeq;
                                existFunc.RelationType = "CALLS";
                                existFunc.ArgsJson = funcArgs != null ? JsonConvert.SerializeObject(funcArgs) : null;
                                existFunc.OrderIndex = 1;
                            }
                            else
                            {
                                var function = new tQQSQLFunctionRelation
                                {
                                    FunctionId = item.FunctionId.Value,
                                    SQLExecId = model.SQLExecId,
                                    SQLQueryConditionId = item.CreatorSeq,
                                    RelationType = "CALLS",
                                    ArgsJson = funcArgs != null ? JsonConvert.SerializeObject(funcArgs) : null,
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now
                                };

                                _contextPostgreSQL.tQQSQLFunctionRelations.Add(function);
                            }
                        }
                    }
                }

                // Stored relations of this query that are tied to a condition and were not matched
                // above are deleted. This covers relations of deleted conditions and of conditions
                // whose function changed. Relations added in this call are not stored yet, so this
                // query does not return them.
                var oldFunctionRelations = _contextPostgreSQL.tQQSQLFunctionRelations
                   .Where(s => s.SQLExecId == model.SQLExecId && s.SQLQueryConditionId.HasValue && !listUpdatedFuncRelIDs.Contains(s.RelationId))
                   .ToList();
                _contextPostgreSQL.tQQSQLFunctionRelations.RemoveRange(oldFunctionRelations);

                // The second save commits the relation inserts, updates and deletes.
                _contextPostgreSQL.SaveChanges();

                // construct the return object
                var retQuery = _contextPostgreSQL.tQQSQLExecs
                    .Include(e => e.tQQSQLCreatorColumns)
                    .Include(e => e.tQQSQLCreatorParams)
                    .Include(e => e.tQQSQLCreatorSortBies)
                    .Include(e => e.tQQSQLCreatorStaticWheres)
                    .Include(e => e.tQQSQLExecParams)
                    .FirstOrDefault(s => s.SQLExecId == model.SQLExecId);

                if (retQuery == null) throw new Exception(string.Format("{0} is not found.", "Query"));
                var retModel = Mapper.Map<tQQSQLExec, GetCreatedQueryDetailViewModel>(retQuery);

                // Reorder OrderIndex in QueryConditionList
                retModel.QueryConditionsList = retModel.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();

                for (int i = 0; i < retModel.QueryConditionsList.Count; i++)
                {
                    retModel.QueryConditionsList[i].OrderIndex = i + 1;
                    var conTypeStr = retModel.QueryConditionsList[i].ConditionType;
                    // The label is looked up by matching ConditionType to a condition type
                    // description, once per condition. If nothing matches, the label is left as
                    // mapped.
                    var condTypeObj = _contextPostgreSQL.tQQConditionTypes.FirstOrDefault(a => a.ConditionTypeDesc.Equals(conTypeStr));
                    if (condTypeObj != null)
                    {
                        retModel.QueryConditionsList[i].ConditionTypeLabel = condTypeObj.Label;
                    }
                }

                // Clone FunctionCategoryIds from updated list
                foreach (var item in clonedQueryConditionsList.Where(c => c.HasFunction))
                {
                    var updatedCondition = listUpdatedConditionsTuple.FirstOrDefault(t => t.Item1.SQLExecId == model.SQLExecId && t.Item1.CreatorSeq == item.CreatorSeq);
                    var retModelCondition = retModel.QueryConditionsList.FirstOrDefault(c => c.SQLExecId == model.SQLExecId && c.CreatorSeq == item.CreatorSeq);
                    retModelCondition.FunctionCategoryIds = updatedCondition.Item2.FunctionCategoryIds;
                    retModelCondition.FunctionParamInfos = item.FunctionParamInfos;
                }

                // QueryStatus comes from the reloaded query's status, so it reflects the AllSaved
                // or InProcess choice made above.
                UpdateQueryConditionsListViewModel retVal = new UpdateQueryConditionsListViewModel
                {
                    QueryConditionsList = retModel.QueryConditionsList,
                    QueryStatus = retQuery.tQQStatus.StatusDescription
                };

                return retVal;
            }
        }
    }
}
