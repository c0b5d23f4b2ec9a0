/*
 * Updates the selected columns of a saved SQL view definition in the SQL Server metadata context,
 * together with each column's function relation, and returns the refreshed column list with the
 * view's status. The method first checks the user, the database and any referenced functions, then
 * maps the request onto the view entity, picks its status and attaches it as modified. It then
 * adds or updates column rows, deletes rows missing from the request and saves. After that it adds
 * or updates function relations, deletes stale ones and saves again. Finally it reloads the view,
 * enriches each column with table and column details and copies function metadata back from the
 * request.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;
using ClosedXML.Excel;
using OpenHtmlToPdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web.Http;
using WelveRio.Models.Repository;
using WelveRio.Models.IRepository;
using System.Net.Http;
using Unity;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        private UpdateViewColumnsListViewModel UpdateColumnListMSSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities db = this._sQLServerEQQDbContext.Create())
            {
                // Only users with LockoutEnabled false pass this check, so a locked-out account is
                // rejected before anything is changed.
                tQQAspNetUser usr = db.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (usr == null)
                {
                    throw new System.Exception("User Id is not found or inactive.");
                }

                var validDatabase = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (validDatabase == null)
                {
                    throw new System.Exception("Database Id is not found or inactive.");
                }

                // Collects each distinct positive FunctionId that the request marks as used, so
                // every referenced function can be checked with a single query.
                var functionIds = model.ViewSelectedColumnsList.Where(s => s.HasFunction && s.FunctionId > 0).Select(s => s.FunctionId.Value).Distinct().ToList();
                if (functionIds.Any())
                {
                    var activeFunctionIds = db.tQQSQLFunctions.Where(f => f.IsActive && functionIds.Contains(f.FunctionId)).Select(f => f.FunctionId).ToHashSet();
                    // The ids in the list are all positive, so FirstOrDefault returns 0 only when
                    // every id was found active. For example, requested {3, 7} with active {3}
                    // gives 7, and the method throws.
                    var firstMissingFunctionId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));
                    if (firstMissingFunctionId > 0)
                    {
                        throw new System.Exception(string.Format("{0} is not found.", "Function"));
                    }
                }
                var updatedObj = Mapper.Map<tQQSQLView>(model);
                var uObjRes = db.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (uObjRes == null)
                {
                    throw new System.Exception(string.Format("{0} is not found.", "View"));
                }
                // Status is AllSaved only when the request has both controlling tables and
                // selected columns, otherwise InProcess. If no status row matches the description,
                // StatusId keeps whatever the mapper set.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    tQQStatu statusObj = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (statusObj != null)
                    {
                        updatedObj.StatusId = statusObj.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    tQQStatu statusObj = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (statusObj != null)
                    {
                        updatedObj.StatusId = statusObj.StatusId;
                    }
                }
                updatedObj.ChangedBy = usr.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // Attaching with state Modified updates the whole view row from the mapped request
                // without loading it first.
                db.tQQSQLViews.Attach(updatedObj);
                db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                List<int> listUpdatedIDs = new List<int>();
                var listUpdatedFuncRelIDs = new List<int>();
                // This second lookup has no lockout filter; its UserName is stamped onto the
                // column rows below.
                tQQAspNetUser tQQAspNetUserObj = db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                #region Column List

                // SaveChanges is called only inside this block, so the attached view changes are
                // persisted only when ValidateColumnList returns true.
                if (ValidateColumnList(model.ViewSelectedColumnsList))
                {
                    foreach (ViewColumnListBindingModel item in model.ViewSelectedColumnsList)
                    {
                        var obj = Mapper.Map<tQQSQLViewColumn>(item);
                        // SQLViewColumnId 0 marks a new column to insert; any other value is
                        // treated as an existing row to overwrite.
                        if (obj.SQLViewColumnId == 0)
                        {
                            // Zero ids are turned into null so that no optional reference points
                            // at id 0. HasFunction is then derived from FunctionId and overrides
                            // the incoming flag, so FunctionId 0 becomes null and HasFunction
                            // becomes false.
                            obj.SQLViewTableId = obj.SQLViewTableId != 0 ? obj.SQLViewTableId : null;
                            obj.TableColumnId = obj.TableColumnId != 0 ? obj.TableColumnId : null;
                            obj.FunctionId = obj.FunctionId != 0 ? obj.FunctionId : null;
                            obj.HasFunction = obj.FunctionId != null ? true : false;
                            obj.DateLastChanged = DateTime.Now;
                            obj.DateCreated = DateTime.Now;
                            obj.CreatedBy = tQQAspNetUserObj.UserName;
                            obj.ChangedBy = tQQAspNetUserObj.UserName;
                            db.tQQSQLViewColumns.Add(obj);
                        }
                        else
                        {
                            obj.SQLViewTableId = obj.SQLViewTableId != 0 ? obj.SQLViewTableId : null;
                            obj.TableColumnId = obj.TableColumnId != 0 ? obj.TableColumnId : null;
                            obj.FunctionId = obj.FunctionId != 0 ? obj.FunctionId : null;
                            obj.HasFunction = obj.FunctionId != null ? true : false;
                            obj.DateLastChanged = DateTime.Now;
                            obj.ChangedBy = tQQAspNetUserObj.UserName;
                            // Recording the id keeps this row out of the deletion query below.
                            listUpdatedIDs.Add(obj.SQLViewColumnId);
                            db.tQQSQLViewColumns.Attach(obj);
                            db.Entry(obj).State = System.Data.Entity.EntityState.Modified;
                        }
                    }


                    // This query runs against the database before SaveChanges, so columns added
                    // above are not yet stored and cannot match. Ids already attached are
                    // excluded, so no second copy of those entities is loaded.
                    var removedItems = db.tQQSQLViewColumns.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewColumnId)).ToList();
                    db.tQQSQLViewColumns.RemoveRange(removedItems);
                    // Saving here gives the new columns their database ids, which the relation
                    // lookup below needs.
                    db.SaveChanges();

                    foreach (var item in model.ViewSelectedColumnsList)
                    {
                        // A new column with a function always gets a new relation. Its RelationId
                        // is not recorded, but the relation is not saved until after the
                        // stale-relation query, so that query cannot remove it.
                        if (item.HasFunction && item.SQLViewColumnId == 0)
                        {
                            // The freshly saved column is found by view id and NewColumnName, so
                            // this depends on column names being unique within the view. If none
                            // matches, the relation is stored with a null column id.
                            var viewColumnObj = db.tQQSQLViewColumns.FirstOrDefault(c => c.SQLViewId == item.SQLViewId && item.NewColumnName == c.NewColumnName);
                            var args = new SQLViewFunctionArgBindingModel { FunctionId = item.FunctionId, FunctionParamInfos = item.FunctionParamInfos };
                            var jsonArgs = CreateSQLFunctionArg(args);
                            var relation = new tQQSQLFunctionRelation
                            {
                                FunctionId = item.FunctionId.Value,
                                SQLViewId = item.SQLViewId,
                                SQLViewColumnId = viewColumnObj?.SQLViewColumnId,
                                RelationType = "CALLS",
                                ArgsJson = jsonArgs != null ? JsonConvert.SerializeObject(jsonArgs) : null,
                                OrderIndex = 1,
                                CreatedDate = DateTime.Now
                            };
                            db.tQQSQLFunctionRelations.Add(relation);
                        }
                        else
                        {
                            // This branch also runs for new columns without a function. A matching
                            // relation is recorded as kept even when no arguments are built for it
                            // below.
                            var existFunc = db.tQQSQLFunctionRelations.FirstOrDefault(s => s.FunctionId == item.FunctionId && s.SQLViewId == item.SQLViewId && s.SQLViewColumnId == item.SQLViewColumnId);
                            if (existFunc != null) listUpdatedFuncRelIDs.Add(existFunc.RelationId);

                            var args = new SQLViewFunctionArgBindingModel { FunctionId = item.FunctionId, FunctionParamInfos = item.FunctionParamInfos };
                            var jsonArgs = CreateSQLFunctionArg(args);
                            // With no arguments from CreateSQLFunctionArg, nothing is created or
                            // changed, but an existing relation found above still survives the
                            // cleanup.
                            if (jsonArgs != null)
                            {
                                if (existFunc != null)
                                {

                                    existFunc.FunctionId = item.FunctionId.Value;
                                    existFunc.SQLViewId = item.SQLViewId;
                                    existFunc.SQLViewColumnId = item.SQLViewColumnId;
                                    existFunc.RelationType = "CALLS";
                                    existFunc.ArgsJson = jsonArgs != null ? JsonConvert.SerializeObject(jsonArgs) : null;
                                    existFunc.OrderIndex = 1;
                                }
                                else
                                {
                                    var relation = new tQQSQLFunctionRelation
                                    {
                                        FunctionId = item.FunctionId.Value,
                                        SQLViewId = item.SQLViewId,
                                        SQLViewColumnId = item.SQLViewColumnId,
                                        RelationType = "CALLS",
                                        ArgsJson = jsonArgs != null ? JsonConvert.SerializeObject(jsonArgs) : null,
                                        OrderIndex = 1,
                                        CreatedDate = DateTime.Now
                                    };
                                    db.tQQSQLFunctionRelations.Add(relation);
                                }
                            }
                        }
                    }

                    // Only column-level relations of this view that were not matched above are
                    // deleted. Relations with a null SQLViewColumnId are left untouched.
                    var removedFunctionsRelation = db.tQQSQLFunctionRelations.Where(s => s.SQLViewId == model.SQLViewId && s.SQLViewColumnId != null && !listUpdatedFuncRelIDs.Contains(s.RelationId)).ToList();
                    db.tQQSQLFunctionRelations.RemoveRange(removedFunctionsRelation);
                    db.SaveChanges();
                }

                #endregion Column List

                // The view is reloaded after both saves so the result reflects the stored state,
                // including ids created in this call.
                tQQSQLView updatedView = db.tQQSQLViews.Include("tQQSQLViewColumns").Include("tQQSQLViewConditions").Include("tQQSQLViewJoinColumns").Include("tQQSQLViewTables").Where(s => s.SQLViewId == model.SQLViewId).FirstOrDefault();
                if (updatedView == null)
                {
                    // This can only be reached if the view row for model.SQLViewId is absent after
                    // the update.
                    throw new System.Exception(string.Format("{0} is not found.", "View"));
                }
                var result = Mapper.Map<GetCreatedViewDetailViewModel>(updatedView);

                // Each column costs two queries, one for its view table alias and one for its
                // source column name and data type. A column with a null or unknown id keeps the
                // mapped values.
                for (int i = 0; i < result.ViewSelectedColumnsList.Count; i++)
                {
                    var viewTableId = result.ViewSelectedColumnsList[i].SQLViewTableId;
                    var viewTableObj = db.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTableObj != null)
                    {
                        result.ViewSelectedColumnsList[i].TableAlias = viewTableObj.TableAlias;
                    }
                    var columnId = result.ViewSelectedColumnsList[i].TableColumnId;
                    var columnObj = db.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (columnObj != null)
                    {
                        result.ViewSelectedColumnsList[i].ColumnName = columnObj.ColumnName;
                        result.ViewSelectedColumnsList[i].IsDataType = columnObj.ISDataType;
                    }
                }

                // Category and parameter details are not read back from the database, so they are
                // copied from the request and matched by NewColumnName. A request column with no
                // match in the result is skipped.
                foreach (var item in model.ViewSelectedColumnsList.Where(c => c.HasFunction))
                {
                    var res = result.ViewSelectedColumnsList.FirstOrDefault(c => c.NewColumnName == item.NewColumnName);
                    if (res == null)
                        continue;
                    res.FunctionCategoryIds = item.FunctionCategoryIds;
                    res.FunctionParamInfos = item.FunctionParamInfos;
                }

                UpdateViewColumnsListViewModel resultObj = new UpdateViewColumnsListViewModel();
                resultObj.ViewSelectedColumnsList = result.ViewSelectedColumnsList;
                // The status text comes from the reloaded view, so it shows the AllSaved or
                // InProcess choice made above once it has been saved.
                resultObj.ViewStatus = updatedView.tQQStatu.StatusDescription;
                return resultObj;
            }
        }
    }
}
