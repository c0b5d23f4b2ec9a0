/*
 * Saves the edited WHERE-condition list of a stored query on SQL Server and returns the refreshed
 * list. UpdateConditionListMSSQL first checks the user, the database, the referenced functions,
 * the query and its source view, and all of these checks run before anything is written. It then
 * updates the query row with a derived status, replaces the query's condition rows, and then
 * replaces its function-relation rows, with each of these two groups committed by its own
 * SaveChanges. ValidateConditionList filters the incoming conditions, and CreateSQLFunctionArg
 * builds the argument data stored as JSON on each relation. The result is reloaded from the
 * database, so sequence numbers, order and labels reflect what was actually stored.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Every failed check throws a plain Exception with a message. There is no explicit
        /// transaction, so if the second SaveChanges fails, the condition changes already committed
        /// by the first one stay in place.
        /// </summary>
        private UpdateQueryConditionsListViewModel UpdateConditionListMSSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create() as SQLServerEQQueryEntities)
            {
                //Check User exist & active
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();

                // A locked-out user (LockoutEnabled true) is rejected the same way as an unknown
                // one.
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                //Check Database exist & active
                var database = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Only conditions flagged as calling a function with a positive id are checked.
                // Duplicates are collapsed so each id is looked up once.
                var functionIds = model.QueryConditionsList
                    .Where(s => s.HasFunction && s.FunctionId > 0)
                    .Select(s => s.FunctionId.Value)
                    .Distinct()
                    .ToList();

                if (functionIds.Any())
                {
                    // One query fetches every active id among those requested, instead of doing
                    // one lookup per function.
                    var activeFunctionIds = context.tQQSQLFunctions
                         .Where(f => f.IsActive && functionIds.Contains(f.FunctionId))
                         .Select(f => f.FunctionId)
                         .ToHashSet();

                    // Every requested id is positive, so FirstOrDefault returns 0 only when
                    // nothing is missing. For example, requested {3, 9} with active {3} gives 9,
                    // and the update stops.
                    var missingFunctionId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    if (missingFunctionId > 0)
                    {
                        throw new Exception("Function is not found.");
                    }
                }

                // The entity is built from the request, not loaded from the database. It is
                // attached as Modified below, so whatever the mapping produced for each column is
                // written back.
                tQQSQLExec updatedObj = Mapper.Map<tQQSQLExec>(model);

                //Check SQL exist
                var sql = context.tQQSQLExecs.AsNoTracking().Where(s => s.SQLExecId == updatedObj.SQLExecId).FirstOrDefault();

                if (sql == null)
                {
                    throw new Exception("Query is not found.");
                }

                //Check View To Use is Active

                var viewToUse = context.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                // The check only applies when a view row matches FromObjectName and an Active
                // status row exists. Otherwise it is skipped rather than failing.
                if (viewToUse != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var stt = context.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (stt != null)
                    {
                        if (viewToUse.StatusId != stt.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // Check Status
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    // A query with at least one selected column is marked AllSaved, otherwise
                    // InProcess. If the status row is missing, StatusId keeps the value from the
                    // mapped model.
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }

                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Nothing is written until the first SaveChanges, so this row update commits
                // together with the condition changes.
                context.tQQSQLExecs.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;

                List<int> listUpdatedIDs = new List<int>();
                List<int> listUpdatedFuncRelIDs = new List<int>();
                var userObj = context.tQQAspNetUsers.Where(a => a.Id.Equals(userId)).FirstOrDefault();
                var listResult = new List<QueryConditionListBindingModel>();

                // Create SQL Condition List => go to tQQSQLCreatorStaticWhere
                var listForModifing = new List<Tuple<tQQSQLCreatorStaticWhere, QueryConditionListBindingModel>>();

                // A condition with a non-zero SQLExecId is an existing row and is kept by its
                // CreatorSeq. A condition with zero is new.
                for (int i = 0; i < model.QueryConditionsList.Count; i++)
                {
                    if (model.QueryConditionsList[i].SQLExecId != 0)
                    {
                        listUpdatedIDs.Add(model.QueryConditionsList[i].CreatorSeq);
                    }
                }

                // Stored conditions of this query whose CreatorSeq was not sent back are deleted.
                // For example, stored rows 5 and 7 with a request holding row 5 plus a new row
                // give the kept list [5], so row 7 is removed.
                var listQueryConList = context.tQQSQLCreatorStaticWheres.Where(s => s.SQLExecId == model.SQLExecId && !listUpdatedIDs.Contains(s.CreatorSeq)).ToList();

                context.tQQSQLCreatorStaticWheres.RemoveRange(listQueryConList);

                foreach (QueryConditionListBindingModel obj in model.QueryConditionsList)
                {
                    // An existing condition that fails ValidateConditionList escapes the deletion
                    // above but is not updated. Its function relation is not marked as kept, so
                    // the removal step deletes it.
                    if (ValidateConditionList(obj))
                    {
                        var actualObj = Mapper.Map<tQQSQLCreatorStaticWhere>(obj);
                        // res is mapped before SQLExecId is filled in below, so a new condition
                        // keeps SQLExecId 0 in res. The function-relation loop relies on that zero
                        // to recognise it.
                        var res = Mapper.Map<QueryConditionListBindingModel>(actualObj);
                        // These two values are taken from the request rather than from the entity
                        // mapping.
                        res.FunctionCategoryIds = obj.FunctionCategoryIds;
                        res.FunctionParamInfos = obj.FunctionParamInfos;
                        listResult.Add(res);

                        // A new row gets the parent query id and both creation and change stamps.
                        // An existing row is attached as Modified with only its change stamps
                        // refreshed.
                        if (actualObj.SQLExecId == 0)
                        {
                            actualObj.SQLExecId = model.SQLExecId;
                            actualObj.DateLastChanged = DateTime.Now;
                            actualObj.DateCreated = DateTime.Now;
                            actualObj.CreatedBy = userObj.UserName;
                            actualObj.ChangedBy = userObj.UserName;
                            context.tQQSQLCreatorStaticWheres.Add(actualObj);
                        }
                        else
                        {
                            actualObj.DateLastChanged = DateTime.Now;
                            actualObj.ChangedBy = userObj.UserName;
                            context.tQQSQLCreatorStaticWheres.Attach(actualObj);
                            context.Entry(actualObj).State = EntityState.Modified;
                        }

                        listForModifing.Add(Tuple.Create(actualObj, res));
                    }
                }

                // This first save commits the query row and the condition inserts, updates and
                // deletes. It also makes the CreatorSeq values assigned on insert available, which
                // the relation rows below need.
                context.SaveChanges();

                // Update ViewModel CreatorSeq
                foreach (var t in listForModifing)
                {
                    // The stored CreatorSeq is copied onto the matching result item, because res
                    // was built before the insert.
                    var obj = t.Item1;
                    var vm = t.Item2;
                    vm.CreatorSeq = obj.CreatorSeq;
                }

                // Function Relation
                foreach (var item in listResult)
                {
                    // A new condition with a function always gets a fresh relation, even when
                    // CreateSQLFunctionArg returns null. In that case ArgsJson is null.
                    if (item.HasFunction && item.SQLExecId == 0)
                    {
                        var functionArg = new SQLQueryFunctionArgBindingModel()
                        {
                            FunctionId = item.FunctionId,
                            FunctionParamInfos = item.FunctionParamInfos
                        };
                        var argNode = CreateSQLFunctionArg(functionArg);
                        var funcRel = new tQQSQLFunctionRelation()
                        {
                            FunctionId = item.FunctionId.Value,
                            SQLExecId = model.SQLExecId,
                            SQLQueryConditionId = item.CreatorSeq,
                            RelationType = "CALLS",
                            ArgsJson = argNode != null ? JsonConvert.SerializeObject(argNode) : null,
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now
                        };
                        context.tQQSQLFunctionRelations.Add(funcRel);
                    }
                    else
                    {
                        // Existing conditions, and new ones without a function, look for a
                        // relation by function, query and condition sequence. A match is marked as
                        // kept so the removal step spares it.
                        var existingFuncRel = context.tQQSQLFunctionRelations.Where(
                            s => s.FunctionId == item.FunctionId &&
                            s.SQLExecId == model.SQLExecId &&
                            s.SQLQueryConditionId == item.CreatorSeq).FirstOrDefault();

                        if (existingFuncRel != null)
                            listUpdatedFuncRelIDs.Add(existingFuncRel.RelationId);

                        var functionArg = new SQLQueryFunctionArgBindingModel()
                        {
                            FunctionId = item.FunctionId,
                            FunctionParamInfos = item.FunctionParamInfos
                        };
                        var argNode = CreateSQLFunctionArg(functionArg);

                        // When no argument node is built, nothing is changed or added. A relation
                        // that was found still stays kept, with its old ArgsJson.
                        if (argNode != null)
                        {
                            if (existingFuncRel != null)
                            {
                                existingFuncRel.FunctionId = item.FunctionId.Value;
                                existingFuncRel.SQLExecId = model.SQLExecId;
                                existingFuncRel.SQLQueryConditionId = item.CreatorSeq;
                                existingFuncRel.RelationType = "CALLS";
                                existingFuncRel.ArgsJson = argNode != null ? JsonConvert.SerializeObject(argNode) : null;
                                existingFuncRel.OrderIndex = 1;
                            }
                            else
                            {
                                var funcRel = new tQQSQLFunctionRelation()
                                {
                                    FunctionId = item.FunctionId.Value,
                                    SQLExecId = model.SQLExecId,
                                    SQLQueryConditionId = item.CreatorSeq,
                                    RelationType = "CALLS",
                                    ArgsJson = argNode != null ? JsonConvert.SerializeObject(argNode) : null,
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now
                                };
                                context.tQQSQLFunctionRelations.Add(funcRel);
                            }
                        }
                    }
                }

                // Remove not-in-list relations
                var listFuncRelForRemoval = context.tQQSQLFunctionRelations
                    .Where(s => s.SQLExecId == model.SQLExecId && s.SQLQueryConditionId.HasValue && !listUpdatedFuncRelIDs.Contains(s.RelationId))
                    .ToList();
                context.tQQSQLFunctionRelations.RemoveRange(listFuncRelForRemoval);

                // The second save commits only the relation changes.
                context.SaveChanges();

                // Result
                var sqlExec = context.tQQSQLExecs
                    .Include("tQQSQLCreatorColumns")
                    .Include("tQQSQLCreatorParams")
                    .Include("tQQSQLCreatorSortBies")
                    .Include("tQQSQLCreatorStaticWheres")
                    .Include("tQQSQLExecParams")
                    .Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();

                if (sqlExec == null)
                {
                    throw new Exception("Query is not found.");
                }
                var sqlCreated = Mapper.Map<GetCreatedQueryDetailViewModel>(sqlExec);
                // Conditions are ordered by CreatorSeq and numbered from 1. For example, sequences
                // 5 and 8 get OrderIndex 1 and 2.
                sqlCreated.QueryConditionsList = sqlCreated.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();

                for (var i = 0; i < sqlCreated.QueryConditionsList.Count; i++)
                {
                    sqlCreated.QueryConditionsList[i].OrderIndex = i + 1;
                    var conTypeStr = sqlCreated.QueryConditionsList[i].ConditionType;
                    // The label is looked up by description, with one query per condition. An
                    // unknown type leaves the label as mapped.
                    var conType = context.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(conTypeStr)).FirstOrDefault();
                    if (conType != null)
                    {
                        sqlCreated.QueryConditionsList[i].ConditionTypeLabel = conType.Label;
                    }
                }

                // Puts the function category and parameter details from the request back onto the
                // reloaded items, matched by query id and CreatorSeq.
                foreach (var item in listResult.Where(c => c.HasFunction))
                {
                    var m = listForModifing.FirstOrDefault(t => t.Item1.SQLExecId == model.SQLExecId && t.Item1.CreatorSeq == item.CreatorSeq);
                    var viewItem = sqlCreated.QueryConditionsList.FirstOrDefault(c => c.SQLExecId == model.SQLExecId && c.CreatorSeq == item.CreatorSeq);
                    viewItem.FunctionCategoryIds = m.Item2.FunctionCategoryIds;
                    viewItem.FunctionParamInfos = item.FunctionParamInfos;
                }

                var result = new UpdateQueryConditionsListViewModel();

                result.QueryConditionsList = sqlCreated.QueryConditionsList;
                // QueryStatus reports the description of the status stored on the reloaded query.
                result.QueryStatus = sqlExec.tQQStatu.StatusDescription;

                return result;
            }
        }
    }
}
