/*
 * Updates the selected-column list of a saved SQL Server query and returns the refreshed list with
 * the query's status. UpdateColumnListMSSQL first checks the user, database, functions and source
 * view, then maps the request onto the query row. If ValidateColumnList accepts the list, it
 * removes creator columns the request no longer carries, adds or updates the rest, saves, rewrites
 * the function relations that tie functions to columns, and saves again. It then reloads the query
 * with its child collections, maps it to a view model, sorts the columns and copies function
 * details back from the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Models.IRepository;
using WelveRio.Models.DataControllerModels;
using AutoMapper;
using WelveRio.Helpers;
using ILog = log4net.ILog;
using System.Data.Entity;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        #region SQLSERVER

        /// <summary>
        /// Every check and write runs in one context, and a failed check throws a plain Exception
        /// before anything is saved; the column and relation changes are written by two SaveChanges
        /// calls, so an error after the first can leave the column changes stored without the
        /// relation changes.
        /// </summary>
        private UpdateQueryColumnsListViewModel UpdateColumnListMSSQL(UpdateCreatedQueryBindingModel model, string userId)
        {

            
                // The context comes from a factory and is disposed when the method returns or
                // throws, which also drops any unsaved tracked changes.
                using (var context = _sQLServerEQQDbContext.Create())
                {

                   
                    // Check if UserId exist and active.
                    var userDet = context.tQQAspNetUsers.Where(s => s.Id == userId && !(bool)s.LockoutEnabled).FirstOrDefault();
                    if (userDet == null)
                    {
                        throw new Exception("User Id is not found or inactive.");
                    }

                    // Check if DatabaseId exist and active.
                    var dbDet = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                    if (dbDet == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }

                    // Check if FunctionIds exist and active.
                    var functionIds = model.QuerySelectedColumnsList
                          .Where(s => (bool)s.HasFunction && s.FunctionId > 0).Select(s => s.FunctionId.Value).Distinct().ToList();
                    // Ids come only from columns whose HasFunction is true and whose FunctionId is
                    // positive, with duplicates removed, so one database query checks them all.
                    if (functionIds.Any())
                    {
                        var activeFunctionIds = context.tQQSQLFunctions.Where(f => f.IsActive && functionIds.Contains(f.FunctionId)).Select(f => f.FunctionId).ToHashSet();
                        // FirstOrDefault gives 0 when every id was found, and every id here is
                        // positive, so any result above 0 is a missing or inactive function; for
                        // ids {3, 7} with only 3 active, invalidId is 7 and the method throws.
                        int invalidId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                        if (invalidId > 0)
                        {
                            throw new Exception(string.Format("{0} is not found.", "Function"));
                        }
                    }

                    // Check if SQLExecId exist
                    var updatedObj = Mapper.Map<tQQSQLExec>(model);
                    var mstSQL = context.tQQSQLExecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                    if (mstSQL == null)
                    {
                        throw new Exception(string.Format("{0} is not found.", "Query"));
                    }

                    // Check FromObjectName is valid view exist and active.
                    var checkView = context.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                    // The view check runs only when FromObjectName matches a view's SQLName, and
                    // it is skipped when no status row carries the Active description.
                    if (checkView != null)
                    {
                        // Statuses are found by their description text, so the enum description
                        // must match the StatusDescription stored in tQQStatus exactly.
                        var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                        var sttActiveRecord = context.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                        if (sttActiveRecord != null && checkView.StatusId != sttActiveRecord.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }

                    //set status
                    if (model.QuerySelectedColumnsList.Count > 0)
                    {
                        // A non-empty column list marks the query AllSaved and an empty one
                        // InProcess; if the status row is not found, StatusId keeps whatever the
                        // mapping set.
                        var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                        var sttRecord = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (sttRecord != null)
                        {
                            updatedObj.StatusId = sttRecord.StatusId;
                        }

                    }
                    else
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                        var sttRecord = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (sttRecord != null)
                        {
                            updatedObj.StatusId = sttRecord.StatusId;
                        }
                    }


                    // ChangedBy takes the user name of the user that passed the lockout check
                    // above.
                    updatedObj.ChangedBy = userDet.UserName;
                    updatedObj.DateLastChanged = DateTime.Now;

                    // Attaching the mapped object and marking it Modified makes every scalar
                    // property of the query row be written from the request on the next save, not
                    // only the fields set here.
                    context.tQQSQLExecs.Attach(updatedObj);
                    context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                    var listUpdatedIDs = new List<int>();
                    var listUpdatedFuncRelIDs = new List<int>();

                    // A second lookup of the same user without the lockout filter; its user name
                    // stamps the creator columns below.
                    tQQAspNetUser userValues = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                    // When ValidateColumnList returns false, no SaveChanges call runs in this
                    // method, so none of the changes above reach the database.
                    if (ValidateColumnList(model.QuerySelectedColumnsList))
                    {
                        for (var i = 0; i < model.QuerySelectedColumnsList.Count; i++)
                        {
                            // A nonzero SQLExecId marks a column that already exists; its SeqNo is
                            // kept so the row survives the deletion below.
                            if (model.QuerySelectedColumnsList[i].SQLExecId != 0)
                            {
                                listUpdatedIDs.Add(model.QuerySelectedColumnsList[i].SeqNo);
                            }
                        }

                        // Stored columns of this query whose SeqNo was not sent are deleted; with
                        // stored SeqNos 1, 2, 3 and existing columns 1 and 3 sent, only column 2
                        // is removed.
                        var deleteCreatorCols = context.tQQSQLCreatorColumns.Where(s => s.SQLExecId == model.SQLExecId && !listUpdatedIDs.Contains(s.SeqNo)).ToList();

                        //exclude output type in creator params
                        string outputStr = Utility.GetEnumDescription(Constants.ConditionType.Output);

                        //remove creator params that has null param type
                        foreach (tQQSQLCreatorColumn column in deleteCreatorCols)
                        {
                            // For each deleted column, only creator and exec params with the same
                            // column name and a ParamType equal to the Output description are
                            // removed with it.
                            var deleteCreatorParam = context.tQQSQLCreatorParams.Where(s => s.SQLExecId == model.SQLExecId && column.NewColumnName.Equals(s.ColumnName) && s.ParamType.Equals(outputStr)).ToList();
                            context.tQQSQLCreatorParams.RemoveRange(deleteCreatorParam);

                            //exclude output type in exec params
                            var deleteExecParam = context.tQQSQLExecParams.Where(s => s.SQLExecId == model.SQLExecId && column.NewColumnName.Equals(s.ColumnName) && s.ParamType.Equals(outputStr)).ToList();
                            context.tQQSQLExecParams.RemoveRange(deleteExecParam);
                        }

                        // The columns are removed after the loop because each one's NewColumnName
                        // is still needed to find its params.
                        context.tQQSQLCreatorColumns.RemoveRange(deleteCreatorCols);

                        foreach (QuerySelectedColumnListBindingModel column in model.QuerySelectedColumnsList)
                        {
                            tQQSQLCreatorColumn columnObj = Mapper.Map<tQQSQLCreatorColumn>(column);

                            // SQLExecId 0 marks a new column: it takes the query's id, gets an
                            // empty ColumnName when it has a function, and gets CIROption C when
                            // none was sent.
                            if (columnObj.SQLExecId == 0)
                            {
                                columnObj.SQLExecId = model.SQLExecId;
                                columnObj.ColumnName = (bool)column.HasFunction ? string.Empty : column.ColumnName;
                                columnObj.DateLastChanged = DateTime.Now;
                                columnObj.DateCreated = DateTime.Now;
                                columnObj.CreatedBy = userValues.UserName;
                                columnObj.ChangedBy = userValues.UserName;
                                columnObj.CIROption = string.IsNullOrEmpty(columnObj.CIROption) ? Constants.CIROption.C.ToString() : columnObj.CIROption;


                                context.tQQSQLCreatorColumns.Add(columnObj);
                            }
                            else
                            {
                                // An existing column is attached as Modified, so all its mapped
                                // fields, including creation data, are written from the request.
                                columnObj.DateLastChanged = DateTime.Now;
                                columnObj.ChangedBy = userValues.UserName;

                                context.tQQSQLCreatorColumns.Attach(columnObj);
                                context.Entry(columnObj).State = System.Data.Entity.EntityState.Modified;
                            }
                        }

                        // This save comes before the function pass because the lookup below
                        // queries the database, which does not return columns that are only added
                        // in the context.
                        context.SaveChanges();


                        //add funciton
                        foreach (QuerySelectedColumnListBindingModel column in model.QuerySelectedColumnsList)
                        {
                            //add functions
                            if ((bool)column.HasFunction && column.SQLExecId == 0)
                            {
                                // The new column is found again by NewColumnName; if none matches,
                                // the relation is added with a null SQLExecId and QueryColumnId.
                                tQQSQLCreatorColumn columnObj = context.tQQSQLCreatorColumns.FirstOrDefault(c => c.SQLExecId == model.SQLExecId && column.NewColumnName == c.NewColumnName);

                                //get args
                                SQLQueryFunctionArgBindingModel qFuncObj = new SQLQueryFunctionArgBindingModel();
                                qFuncObj.FunctionId = column.FunctionId;
                                qFuncObj.FunctionParamInfos = column.FunctionParamInfos;
                                // CreateSQLFunctionArg builds the argument tree from the function
                                // id and param infos; a null result is stored as a null ArgsJson.
                                SQLQueryFunctionArgNode argVal = CreateSQLFunctionArg(qFuncObj);

                                //insert function
                                tQQSQLFunctionRelation relObj = new tQQSQLFunctionRelation()
                                {
                                    FunctionId = (int)column.FunctionId,
                                    SQLExecId = columnObj?.SQLExecId,
                                    QueryColumnId = columnObj?.SeqNo,
                                    RelationType = "CALLS",
                                    ArgsJson = argVal != null ? Newtonsoft.Json.JsonConvert.SerializeObject(argVal) : null,
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now
                                };

                                context.tQQSQLFunctionRelations.Add(relObj);

                            }
                            else
                            {
                                //add functions
                                tQQSQLFunctionRelation funcRelObj = context.tQQSQLFunctionRelations.Where(s => s.FunctionId == column.FunctionId && s.SQLExecId == model.SQLExecId && s.QueryColumnId == column.SeqNo).FirstOrDefault();
                                //add to list updated funcIDs
                                if (funcRelObj != null)
                                    listUpdatedFuncRelIDs.Add(funcRelObj.RelationId);

                                //get args
                                SQLQueryFunctionArgBindingModel qFuncObj = new SQLQueryFunctionArgBindingModel();
                                // This branch takes existing columns and new columns without a
                                // function; a matching relation is found by function, query and
                                // SeqNo, and its id is kept so it is not deleted below.
                                qFuncObj.FunctionId = column.FunctionId;
                                qFuncObj.FunctionParamInfos = column.FunctionParamInfos;
                                SQLQueryFunctionArgNode argVal = CreateSQLFunctionArg(qFuncObj);

                                // Nothing is written when no argument tree is built, but a
                                // relation already found is still kept because its id was recorded
                                // above.
                                if (argVal != null)
                                {
                                    if (funcRelObj != null)
                                    {

                                        // The relation is tracked by the context, so these
                                        // assignments are written by the second save without an
                                        // explicit attach.
                                        funcRelObj.FunctionId = (int)column.FunctionId;
                                        funcRelObj.SQLExecId = column.SQLExecId;
                                        funcRelObj.QueryColumnId = column.SeqNo;
                                        funcRelObj.RelationType = "CALLS";
                                        funcRelObj.ArgsJson = argVal != null ? Newtonsoft.Json.JsonConvert.SerializeObject(argVal) : null;
                                        funcRelObj.OrderIndex = 1;
                                    }
                                    else
                                    {
                                        tQQSQLFunctionRelation relObj = new tQQSQLFunctionRelation()
                                        {
                                            FunctionId = (int)column.FunctionId,
                                            SQLExecId = column.SQLExecId,
                                            QueryColumnId = column.SeqNo,
                                            RelationType = "CALLS",
                                            ArgsJson = argVal != null ? Newtonsoft.Json.JsonConvert.SerializeObject(argVal) : null,
                                            OrderIndex = 1,
                                            CreatedDate = DateTime.Now
                                        };

                                        context.tQQSQLFunctionRelations.Add(relObj);
                                    }


                                }
                            }
                        }

                        // Remove from database function relations if removed
                        var deleteFuncRel = context.tQQSQLFunctionRelations.Where(s => s.SQLExecId == model.SQLExecId && s.QueryColumnId != null && !listUpdatedFuncRelIDs.Contains(s.RelationId)).ToList();
                        context.tQQSQLFunctionRelations.RemoveRange(deleteFuncRel);

                        context.SaveChanges();
                    }

                    // The query is read back with its columns, params, sorts, static wheres and
                    // exec params, so the mapped view model holds all child lists.
                    var resultObj = context.tQQSQLExecs
                                    .Include("tQQSQLCreatorColumns")
                                    .Include("tQQSQLCreatorParams")
                                    .Include("tQQSQLCreatorSortBies")
                                    .Include("tQQSQLCreatorStaticWheres")
                                    .Include("tQQSQLExecParams")
                                    .Where(s => s.SQLExecId == model.SQLExecId)
                                    .FirstOrDefault();

                    if (resultObj == null)
                    {
                        throw new Exception(string.Format("{0} is not found.", "Query"));
                    }

                    //mapping
                    var createdQueryObj = Mapper.Map<GetCreatedQueryDetailViewModel>(resultObj);

                    // Sorting by length first and then by ordinal text gives spreadsheet order: A,
                    // B, Z come before AA and AB.
                    createdQueryObj.QuerySelectedColumnsList = createdQueryObj.QuerySelectedColumnsList
                    .OrderBy(p => p.ExcelColumn.Length)
                    .ThenBy(p => p.ExcelColumn, StringComparer.Ordinal)
                    .ToList();


                    // Each condition's label is looked up by its type description, one query per
                    // condition; labels stay unset when no type matches.
                    foreach (var item in createdQueryObj.QueryConditionsList)
                    {
                        var conditionType = context.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(item.ConditionType)).FirstOrDefault();
                        if (conditionType != null)
                        {
                            item.ConditionTypeLabel = conditionType.Label;
                        }
                    }


                    //show functionids
                    foreach (QuerySelectedColumnListBindingModel func in model.QuerySelectedColumnsList.Where(c => c.HasFunction))
                    {
                        // Function category ids and param infos come from the request, matched by
                        // NewColumnName; columns with no match are left as they were.
                        var itemToUpdate = createdQueryObj.QuerySelectedColumnsList.FirstOrDefault(c => c.NewColumnName == func.NewColumnName);
                        if (itemToUpdate == null)
                        {
                            continue;
                        }
                        itemToUpdate.FunctionCategoryIds = func.FunctionCategoryIds;
                        itemToUpdate.FunctionParamInfos = func.FunctionParamInfos;
                    }

                    var viewResult = new UpdateQueryColumnsListViewModel();
                    viewResult.QuerySelectedColumnsList = createdQueryObj.QuerySelectedColumnsList;
                    // The status text comes from the reloaded query's status navigation, so it
                    // reflects the StatusId that was saved.
                    viewResult.QueryStatus = resultObj.tQQStatu.StatusDescription;


                    return viewResult;
                }
            

        }



        #endregion
    }
}
