/*
 * Saves edits to one part of a stored view definition, either its filter conditions or its
 * selected columns, and returns the refreshed part with its status. Both methods follow the same
 * sequence: check that the user is unlocked and the database active, map the binding model onto
 * the view row and attach it as modified with a recomputed status, add or update child rows by id,
 * delete stored children the request did not keep, save, then reload the view with its child
 * collections. The reloaded items are then filled with column names, data-type flags, table
 * aliases and, for conditions, condition-type labels, looked up one item at a time.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using AutoMapper;
using WelveRio.Controllers;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepository : IManageViewRepository
    {
        #region Update View Conditions List MSSQL
        /// <summary>
        /// Replaces the stored condition set of view model.SQLViewId with the valid items in
        /// model.ViewConditionsList. It also rewrites the view row itself, and returns the saved
        /// conditions with their display fields filled in.
        /// </summary>
        private UpdateViewConditionsListViewModel UpdateConditionListMSSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            // The context lives for the whole method, so the view row, the added, updated and
            // removed conditions are all sent by the single SaveChanges call further down.
            using (var db = new SQLServerEQQueryEntities())
            {
                // Only users whose LockoutEnabled flag is false are accepted; any other user stops
                // the method before anything is attached or saved.
                tQQAspNetUser userIdentity =
                    db.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userIdentity == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // The database must exist and have IsActive set, otherwise the call fails before
                // any change is made.
                tQQDatabase validateDataBase =
                    db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (validateDataBase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                //Save and Update The View Records
                tQQSQLView updatedObj = Mapper.Map<tQQSQLView>(model);
                var validObj = db.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (validObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Status is chosen from the request's lists, not from the stored rows: for example
                // 2 controlling tables and 3 selected columns give AllSaved, while 2 tables and 0
                // columns give InProcess.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    string strStatus = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var objStatus = db.tQQStatus.Where(a => a.StatusDescription == strStatus).FirstOrDefault();
                    // If no status row has that description, StatusId keeps whatever value the
                    // mapping from the binding model gave it.
                    if (objStatus != null)
                    {
                        updatedObj.StatusId = objStatus.StatusId;
                    }
                }
                else
                {
                    string strStatus = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var objStatus = db.tQQStatus.Where(a => a.StatusDescription == strStatus).FirstOrDefault();
                    if (objStatus != null)
                    {
                        updatedObj.StatusId = objStatus.StatusId;
                    }
                }

                // The audit fields come from the validated user, overwriting anything the mapping
                // copied from the request.
                updatedObj.ChangedBy = userIdentity.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // Attaching and marking the entity Modified makes Entity Framework write every
                // scalar property of the mapped object, without first reading the stored row.
                db.tQQSQLViews.Attach(updatedObj);
                db.Entry(updatedObj).State = EntityState.Modified;

                // Holds the ids of existing conditions the request keeps; the delete step removes
                // every stored condition whose id is not in this list.
                List<int> listUpdatedIDs = new List<int>();
                // This second lookup has no lockout filter; its UserName is stamped on the
                // condition rows as creator and changer.
                tQQAspNetUser objTQQAspNetUser = 
                    db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                // For Condition List
                {
                    foreach (var item in model.ViewConditionsList)
                    {
                        // Items that fail ValidateConditionList are skipped, so an existing
                        // condition sent in an invalid form never reaches listUpdatedIDs and is
                        // deleted below.
                        if (ValidateConditionList(item))
                        {
                            tQQSQLViewCondition updatedConditionObj = Mapper.Map<tQQSQLViewCondition>(item);
                            // An id of 0 marks a condition that has no stored row yet, so it is
                            // inserted with both creation and change stamps.
                            if (updatedConditionObj.SQLViewConditionId == 0)
                            {
                                // A zero table or column id from the binding model is stored as
                                // null instead of a reference to id 0.
                                updatedConditionObj.SQLViewTableId = updatedConditionObj.SQLViewTableId == 0 ? null : updatedConditionObj.SQLViewTableId;
                                updatedConditionObj.TableColumnId = updatedConditionObj.TableColumnId == 0 ? null : updatedConditionObj.TableColumnId;
                                updatedConditionObj.DateLastChanged = DateTime.Now;
                                updatedConditionObj.DateCreated = DateTime.Now;
                                updatedConditionObj.CreatedBy = objTQQAspNetUser.UserName;
                                updatedConditionObj.ChangedBy = objTQQAspNetUser.UserName;
                                db.tQQSQLViewConditions.Add(updatedConditionObj);
                            }
                            else
                            {
                                updatedConditionObj.SQLViewTableId = updatedConditionObj.SQLViewTableId == 0 ? null : updatedConditionObj.SQLViewTableId;
                                updatedConditionObj.TableColumnId = updatedConditionObj.TableColumnId == 0 ? null : updatedConditionObj.TableColumnId;
                                updatedConditionObj.DateLastChanged = DateTime.Now;
                                updatedConditionObj.ChangedBy = objTQQAspNetUser.UserName;
                                // Only updated conditions are recorded here; newly added ones
                                // still have id 0 and are not in the database when the delete
                                // query runs.
                                listUpdatedIDs.Add(updatedConditionObj.SQLViewConditionId);

                                db.tQQSQLViewConditions.Attach(updatedConditionObj);
                                db.Entry(updatedConditionObj).State = EntityState.Modified;
                            }
                        }
                    }

                    //Remove Condition List
                    var removeList = db.tQQSQLViewConditions.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewConditionId)).ToList();
                    // Example: stored ids 5, 6 and 7 with a request carrying ids 5, 7 and one new
                    // item updates 5 and 7, inserts the new one and deletes 6.
                    db.tQQSQLViewConditions.RemoveRange(removeList);

                }

                // Writes the view row, inserts, updates and deletes together; if this throws,
                // nothing below runs.
                db.SaveChanges();

                // Reloads the view with all four child collections, so the result reflects what
                // was saved rather than what was sent.
                var objDetail =
                    db.tQQSQLViews.Include("tQQSQLViewColumns").Include("tQQSQLViewConditions").Include("tQQSQLViewJoinColumns").Include("tQQSQLViewTables").FirstOrDefault(s => s.SQLViewId == model.SQLViewId);
                if (objDetail == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                GetCreatedViewDetailViewModel viewDetail =
                    Mapper.Map<GetCreatedViewDetailViewModel>(objDetail);

                // Each condition costs up to three lookups; a lookup that finds nothing leaves
                // that display field as the mapping set it.
                for (int i = 0; i < viewDetail.ViewConditionsList.Count; i++)
                {
                    var columnId = viewDetail.ViewConditionsList[i].TableColumnId;
                    var tableColumnItem = db.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (tableColumnItem != null)
                    {
                        viewDetail.ViewConditionsList[i].ColumnName = tableColumnItem.ColumnName;
                        viewDetail.ViewConditionsList[i].IsDataType = tableColumnItem.ISDataType;
                    }

                    var viewTableId = viewDetail.ViewConditionsList[i].SQLViewTableId;
                    var viewTableItem = db.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTableItem != null)
                    {
                        viewDetail.ViewConditionsList[i].TableAlias = viewTableItem.TableAlias;
                    }

                    var conditionTypeId = viewDetail.ViewConditionsList[i].ConditionTypeId;
                    var conditionTypeItem = db.tQQConditionTypes.Where(s => s.ConditionTypeId == conditionTypeId).FirstOrDefault();
                    if (conditionTypeItem != null)
                    {
                        viewDetail.ViewConditionsList[i].ConditionType = conditionTypeItem.Label;
                    }
                }

                UpdateViewConditionsListViewModel viewObj = new UpdateViewConditionsListViewModel();
                viewObj.ViewConditionsList = viewDetail.ViewConditionsList;
                // The returned status is the one now stored, which is the one picked above unless
                // no matching status row was found.
                viewObj.ViewStatus = objDetail.tQQStatu.StatusDescription;
                return viewObj;
            }
        }
        #endregion

        #region Update View Selected Columns List MSSQL
        /// <summary>
        /// Same flow as the condition update, but for model.ViewSelectedColumnsList, and the list
        /// is validated as a whole instead of item by item.
        /// </summary>
        private UpdateViewColumnsListViewModel UpdateColumnListMSSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (var db = new SQLServerEQQueryEntities())
            {
                tQQAspNetUser userIdentity =
                    db.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userIdentity == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                tQQDatabase validateDataBase =
                    db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (validateDataBase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                //Save and Update The View Records
                tQQSQLView updatedObj = Mapper.Map<tQQSQLView>(model);
                var validObj = db.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (validObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    string strStatus = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var objStatus = db.tQQStatus.Where(a => a.StatusDescription == strStatus).FirstOrDefault();
                    if (objStatus != null)
                    {
                        updatedObj.StatusId = objStatus.StatusId;
                    }
                }
                else
                {
                    string strStatus = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var objStatus = db.tQQStatus.Where(a => a.StatusDescription == strStatus).FirstOrDefault();
                    if (objStatus != null)
                    {
                        updatedObj.StatusId = objStatus.StatusId;
                    }
                }

                // The validated user's name is stamped on the view row, overwriting any ChangedBy
                // value that the mapping copied from the request.
                updatedObj.ChangedBy = userIdentity.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                db.tQQSQLViews.Attach(updatedObj);
                db.Entry(updatedObj).State = EntityState.Modified;

                // Collects the ids of existing selected columns that the request keeps, which
                // decides which stored column rows survive the delete step.
                List<int> listUpdatedIDs = new List<int>();
                tQQAspNetUser objTQQAspNetUser =
                    db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                //For Selected Column List
                {
                    // When ValidateColumnList rejects the list, no column is added, updated or
                    // deleted, and SaveChanges is not reached, so the view-row changes attached
                    // above are not written either.
                    if (ValidateColumnList(model.ViewSelectedColumnsList))
                    {
                        foreach (var item in model.ViewSelectedColumnsList)
                        {
                            tQQSQLViewColumn updatedColumnObj = Mapper.Map<tQQSQLViewColumn>(item);
                            // A column id of 0 marks a new selected column, stamped with both
                            // creation and change details before insertion.
                            if (updatedColumnObj.SQLViewColumnId == 0)
                            {
                                // Zero table and column ids become null so the row holds no
                                // reference to a non-existent id 0.
                                updatedColumnObj.SQLViewTableId = updatedColumnObj.SQLViewTableId == 0 ? null : updatedColumnObj.SQLViewTableId;
                                updatedColumnObj.TableColumnId = updatedColumnObj.TableColumnId == 0 ? null : updatedColumnObj.TableColumnId;
                                updatedColumnObj.DateLastChanged = DateTime.Now;
                                updatedColumnObj.DateCreated = DateTime.Now;
                                updatedColumnObj.CreatedBy = objTQQAspNetUser.UserName;
                                updatedColumnObj.ChangedBy = objTQQAspNetUser.UserName;
                                db.tQQSQLViewColumns.Add(updatedColumnObj);
                            }
                            else
                            {
                                updatedColumnObj.SQLViewTableId = updatedColumnObj.SQLViewTableId == 0 ? null : updatedColumnObj.SQLViewTableId;
                                updatedColumnObj.TableColumnId = updatedColumnObj.TableColumnId == 0 ? null : updatedColumnObj.TableColumnId;
                                updatedColumnObj.DateLastChanged = DateTime.Now;
                                updatedColumnObj.ChangedBy = objTQQAspNetUser.UserName;
                                // Only updated ids are kept here; new columns are not yet in the
                                // database, so the delete query cannot match them.
                                listUpdatedIDs.Add(updatedColumnObj.SQLViewColumnId);

                                db.tQQSQLViewColumns.Attach(updatedColumnObj);
                                db.Entry(updatedColumnObj).State = EntityState.Modified;
                            }
                        }

                        //Remove Column List
                        var removeColumnList = db.tQQSQLViewColumns.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewColumnId)).ToList();
                        // Deletes every stored column of this view whose id the request did not
                        // send, e.g. stored 10, 11 with request 10 removes 11.
                        db.tQQSQLViewColumns.RemoveRange(removeColumnList);

                        // Commits the view row and all column inserts, updates and deletes in one
                        // call.
                        db.SaveChanges();
                    }
                }

                // Reload after saving so aliases and names are resolved against the stored column
                // rows, including ones just inserted.
                var objDetail =
                    db.tQQSQLViews.Include("tQQSQLViewColumns").Include("tQQSQLViewConditions").Include("tQQSQLViewJoinColumns").Include("tQQSQLViewTables").FirstOrDefault(s => s.SQLViewId == model.SQLViewId);
                if (objDetail == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                GetCreatedViewDetailViewModel ftViewDetail =
                    Mapper.Map<GetCreatedViewDetailViewModel>(objDetail);

                // Each selected column gets its table alias and its column name and data-type flag
                // from two separate lookups; misses leave the mapped values.
                for (int i = 0; i < ftViewDetail.ViewSelectedColumnsList.Count; i++)
                {
                    var viewTableId = ftViewDetail.ViewSelectedColumnsList[i].SQLViewTableId;
                    var viewTableItem =
                        db.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTableItem != null)
                    {
                        ftViewDetail.ViewSelectedColumnsList[i].TableAlias = viewTableItem.TableAlias;
                    }

                    var columnId = ftViewDetail.ViewSelectedColumnsList[i].TableColumnId;
                    var tableColumnItem = db.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (tableColumnItem != null)
                    {
                        ftViewDetail.ViewSelectedColumnsList[i].ColumnName = tableColumnItem.ColumnName;
                        ftViewDetail.ViewSelectedColumnsList[i].IsDataType = tableColumnItem.ISDataType;
                    }
                }

                UpdateViewColumnsListViewModel viewObj = new UpdateViewColumnsListViewModel();
                viewObj.ViewSelectedColumnsList = ftViewDetail.ViewSelectedColumnsList;
                // Status reported to the caller comes from the reloaded row's status navigation,
                // not from the value computed earlier.
                viewObj.ViewStatus = objDetail.tQQStatu.StatusDescription;
                return viewObj;
            }
        }
        #endregion
    }
}
