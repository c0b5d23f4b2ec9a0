/*
 * Saves one edit step of a stored SQL view definition, either its filter conditions or its
 * selected columns, against the MySQL context, then reads the view back to build the response.
 * Both methods follow the same sequence. They check that the user is active and the database is
 * active, map the binding model onto the view row, and pick its status. They then add new child
 * rows, update existing ones, and delete those the caller no longer sent, all in one SaveChanges.
 * Finally they reload the view with its child collections and fill display fields from lookup
 * tables. Each call opens and disposes its own context, so nothing is shared between calls.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Service;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WelveRio.Models.Attributes;
using System.Web.Hosting;
using System.Data.Entity;
using System.Data;
using System.Dynamic;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepository : IManageViewRepository
    {

        /// <summary>
        /// Replaces the stored condition set of a view with model.ViewConditionsList and returns
        /// the resulting conditions plus the view's status description. Throws a plain Exception
        /// when the user is missing or locked out, the database is missing or inactive, or the view
        /// cannot be reloaded after saving.
        /// </summary>
        private UpdateViewConditionsListViewModel UpdateConditionListMySQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (var localDB = new MySQLEQQueryEntities())
            {
                // Only a user whose LockoutEnabled is false counts as active; the same id with
                // lockout enabled is treated as not found.
                var user = localDB.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var checkDB = localDB.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The mapped entity is not loaded from the database, so every value on it comes
                // from the binding model unless overwritten below.
                var updatedObj = Mapper.Map<tqqsqlview>(model);
                var existedObj = localDB.tqqsqlviews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (existedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // A view counts as fully saved only when it has at least one controlling table and
                // at least one selected column. For example, 2 tables and 0 columns gives
                // InProcess. If no status row matches the enum description, StatusId keeps
                // whatever the mapping produced.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    string statusNameStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    tqqstatu statusObj = localDB.tqqstatus.Where(a => a.StatusDescription == statusNameStr).FirstOrDefault();
                    if (statusObj != null)
                    {
                        updatedObj.StatusId = statusObj.StatusId;
                    }
                }
                else
                {
                    string statusNameStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    tqqstatu statusObj = localDB.tqqstatus.Where(a => a.StatusDescription == statusNameStr).FirstOrDefault();
                    if (statusObj != null)
                    {
                        updatedObj.StatusId = statusObj.StatusId;
                    }
                }

                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attaching and setting the state to Modified makes EF write all scalar properties
                // of the mapped row on SaveChanges, without reading the current row first.
                localDB.tqqsqlviews.Attach(updatedObj);
                localDB.Entry(updatedObj).State = EntityState.Modified;

                // Collects the ids of existing conditions that were sent back; the delete step
                // keeps only these.
                List<int> listUpdatedIDs = new List<int>();

                var currentuser = localDB.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();

                foreach (ViewConditionListBindingModel viewConditionItem in model.ViewConditionsList)
                {
                    // Each condition is validated on its own. One that fails is skipped, so it is
                    // neither saved nor added to listUpdatedIDs.
                    var checkValidate = ValidateConditionList(viewConditionItem);
                    if (checkValidate)
                    {
                        var viewConditionItemModel = Mapper.Map<tqqsqlviewcondition>(viewConditionItem);

                        // An id of 0 marks a condition the client created; any other id is treated
                        // as an existing row to overwrite.
                        if (viewConditionItemModel.SQLViewConditionId == 0)
                        {
                            // The binding model uses 0 for "no table" or "no column". These are
                            // stored as null so the foreign key columns stay empty instead of
                            // pointing at id 0. Example: SQLViewTableId 0 becomes null, while 7
                            // stays 7.
                            viewConditionItemModel.SQLViewTableId = (viewConditionItemModel.SQLViewTableId != 0 ? viewConditionItemModel.SQLViewTableId : (int?)null);
                            viewConditionItemModel.TableColumnId = (viewConditionItemModel.TableColumnId != 0 ? viewConditionItemModel.TableColumnId : (int?)null);
                            viewConditionItemModel.DateLastChanged = DateTime.Now;
                            viewConditionItemModel.DateCreated = DateTime.Now;
                            viewConditionItemModel.CreatedBy = currentuser.UserName;
                            viewConditionItemModel.ChangedBy = currentuser.UserName;
                            localDB.tqqsqlviewconditions.Add(viewConditionItemModel);
                        }
                        else
                        {
                            viewConditionItemModel.SQLViewTableId = (viewConditionItemModel.SQLViewTableId != 0 ? viewConditionItemModel.SQLViewTableId : (int?)null);
                            viewConditionItemModel.TableColumnId = (viewConditionItemModel.TableColumnId != 0 ? viewConditionItemModel.TableColumnId : (int?)null);
                            viewConditionItemModel.DateLastChanged = DateTime.Now;
                            viewConditionItemModel.ChangedBy = currentuser.UserName;
                            // Only updated rows are recorded here; new rows are not yet in the
                            // database, so the delete query cannot see them.
                            listUpdatedIDs.Add(viewConditionItemModel.SQLViewConditionId);
                            localDB.tqqsqlviewconditions.Attach(viewConditionItemModel);
                            localDB.Entry(viewConditionItemModel).State = EntityState.Modified;
                        }
                    }
                }

                // Deletes every stored condition of this view whose id was not sent back as a
                // valid existing item. Example: stored ids {3, 4, 5} and sent ids {3, 5} plus one
                // new item removes 4, updates 3 and 5, and inserts the new one. An existing
                // condition that failed validation is also removed here.
                var invalidItems = localDB.tqqsqlviewconditions.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewConditionId)).ToList();
                localDB.tqqsqlviewconditions.RemoveRange(invalidItems);

                // The view header update, the inserts, the updates and the deletes are all
                // committed in this single call.
                localDB.SaveChanges();

                // Reloads the view with all four child collections so the response reflects what
                // was actually stored, including generated ids of new conditions.
                var viewObj = localDB.tqqsqlviews.Include("tQQSQLViewColumns").Include("tQQSQLViewConditions").Include("tQQSQLViewJoinColumns").Include("tQQSQLViewTables").Where(s => s.SQLViewId == model.SQLViewId).FirstOrDefault();
                if (viewObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var getObjViewDetailViewModel = Mapper.Map<GetCreatedViewDetailViewModel>(viewObj);

                // The mapped view model holds only ids. For each condition, three separate lookups
                // fill the column name and data type flag, the table alias, and the condition type
                // label. A lookup that finds no row leaves that field as mapped.
                for (int i = 0; i < getObjViewDetailViewModel.ViewConditionsList.Count; i++)
                {
                    int columnId = getObjViewDetailViewModel.ViewConditionsList[i].TableColumnId;
                    var columnObj = localDB.tqqtablecolumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (columnObj != null)
                    {
                        getObjViewDetailViewModel.ViewConditionsList[i].ColumnName = columnObj.ColumnName;
                        getObjViewDetailViewModel.ViewConditionsList[i].IsDataType = columnObj.ISDataType;
                    }

                    int viewTableId = getObjViewDetailViewModel.ViewConditionsList[i].SQLViewTableId;
                    var viewTableObj = localDB.tqqsqlviewtables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTableObj != null)
                    {
                        getObjViewDetailViewModel.ViewConditionsList[i].TableAlias = viewTableObj.TableAlias;
                    }

                    int conditionTypeId = getObjViewDetailViewModel.ViewConditionsList[i].ConditionTypeId;
                    var conditionTypeObj = localDB.tqqconditiontypes.Where(s => s.ConditionTypeId == conditionTypeId).FirstOrDefault();
                    if (conditionTypeObj != null)
                    {
                        getObjViewDetailViewModel.ViewConditionsList[i].ConditionType = conditionTypeObj.Label;
                    }
                }

                // The status returned is the one stored on the reloaded view row, which is the
                // status chosen earlier when its lookup succeeded.
                UpdateViewConditionsListViewModel returnModel = new UpdateViewConditionsListViewModel()
                {
                    ViewConditionsList = getObjViewDetailViewModel.ViewConditionsList,
                    ViewStatus = viewObj.tqqstatu.StatusDescription
                };

                return returnModel;
            }
        }
        /// <summary>
        /// Replaces the selected column set of a view with model.ViewSelectedColumnsList and
        /// returns the stored columns with their aliases and names, plus the view status. It
        /// follows the same user, database, status and header steps as the condition update.
        /// </summary>
        private UpdateViewColumnsListViewModel UpdateColumnListMySQL(UpdateCreatedViewBindingModel model, string userId)
        {
            using (var localDB = new MySQLEQQueryEntities())
            {
                var user = localDB.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var checkDB = localDB.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var updatedObj = Mapper.Map<tqqsqlview>(model);
                var existedObj = localDB.tqqsqlviews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (existedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Uses the same status rule as the condition update. It counts the incoming
                // selected column list, even when that list later fails validation.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    string statusNameStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    tqqstatu statusObj = localDB.tqqstatus.Where(a => a.StatusDescription == statusNameStr).FirstOrDefault();
                    if (statusObj != null)
                    {
                        updatedObj.StatusId = statusObj.StatusId;
                    }
                }
                else
                {
                    string statusNameStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    tqqstatu statusObj = localDB.tqqstatus.Where(a => a.StatusDescription == statusNameStr).FirstOrDefault();
                    if (statusObj != null)
                    {
                        updatedObj.StatusId = statusObj.StatusId;
                    }
                }

                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // The header row is only marked as modified here. It is written solely by the
                // SaveChanges inside the validation branch below.
                localDB.tqqsqlviews.Attach(updatedObj);
                localDB.Entry(updatedObj).State = EntityState.Modified;

                List<int> listUpdatedIDs = new List<int>();

                var userDB = localDB.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();

                // Unlike conditions, the column list is validated as a whole. If it fails, no
                // column is added, changed or deleted, and SaveChanges is not called, so the
                // header changes above are not stored either.
                if (ValidateColumnList(model.ViewSelectedColumnsList))
                {
                    foreach (ViewColumnListBindingModel viewSelectedColumnItem in model.ViewSelectedColumnsList)
                    {
                        var viewSelectedColumnItemModel = Mapper.Map<tqqsqlviewcolumn>(viewSelectedColumnItem);
                        // A SQLViewColumnId of 0 means a new column row that gets creation fields
                        // and is inserted. Any other id is overwritten in place.
                        if (viewSelectedColumnItemModel.SQLViewColumnId == 0)
                        {
                            // Converts a 0 id to null, as with conditions, so an unset table or
                            // column reference is stored as empty.
                            viewSelectedColumnItemModel.SQLViewTableId = (viewSelectedColumnItemModel.SQLViewTableId != 0 ? viewSelectedColumnItemModel.SQLViewTableId : (int?)null);
                            viewSelectedColumnItemModel.TableColumnId = (viewSelectedColumnItemModel.TableColumnId != 0 ? viewSelectedColumnItemModel.TableColumnId : (int?)null);
                            viewSelectedColumnItemModel.DateLastChanged = DateTime.Now;
                            viewSelectedColumnItemModel.DateCreated = DateTime.Now;
                            viewSelectedColumnItemModel.CreatedBy = userDB.UserName;
                            viewSelectedColumnItemModel.ChangedBy = userDB.UserName;
                            localDB.tqqsqlviewcolumns.Add(viewSelectedColumnItemModel);
                        }
                        else
                        {
                            viewSelectedColumnItemModel.SQLViewTableId = (viewSelectedColumnItemModel.SQLViewTableId != 0 ? viewSelectedColumnItemModel.SQLViewTableId : (int?)null);
                            viewSelectedColumnItemModel.TableColumnId = (viewSelectedColumnItemModel.TableColumnId != 0 ? viewSelectedColumnItemModel.TableColumnId : (int?)null);
                            viewSelectedColumnItemModel.DateLastChanged = DateTime.Now;
                            viewSelectedColumnItemModel.ChangedBy = userDB.UserName;
                            // Records an existing column id so the delete step keeps it.
                            listUpdatedIDs.Add(viewSelectedColumnItemModel.SQLViewColumnId);
                            localDB.tqqsqlviewcolumns.Attach(viewSelectedColumnItemModel);
                            localDB.Entry(viewSelectedColumnItemModel).State = EntityState.Modified;
                        }
                    }
                    // Removes stored columns of this view that were not sent back with their id.
                    // New columns are still pending insertion, so this query does not return them.
                    var invalidItems = localDB.tqqsqlviewcolumns.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewColumnId)).ToList();
                    localDB.tqqsqlviewcolumns.RemoveRange(invalidItems);

                    localDB.SaveChanges();
                }


                // The view is reloaded whether or not the column changes were saved, so the
                // response shows the stored state in both cases.
                var tqqsqlviewObj = localDB.tqqsqlviews.Include("tQQSQLViewColumns").Include("tQQSQLViewConditions").Include("tQQSQLViewJoinColumns").Include("tQQSQLViewTables").Where(s => s.SQLViewId == model.SQLViewId).FirstOrDefault();
                if (tqqsqlviewObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var getObjViewDetailViewModel = Mapper.Map<GetCreatedViewDetailViewModel>(tqqsqlviewObj);

                // Fills the table alias and the column name and data type flag for each selected
                // column, with one lookup per field source. Rows with no match keep their mapped
                // values.
                for (int i = 0; i < getObjViewDetailViewModel.ViewSelectedColumnsList.Count; i++)
                {
                    int viewTableId = getObjViewDetailViewModel.ViewSelectedColumnsList[i].SQLViewTableId;
                    var viewTableObj = localDB.tqqsqlviewtables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTableObj != null)
                    {
                        getObjViewDetailViewModel.ViewSelectedColumnsList[i].TableAlias = viewTableObj.TableAlias;
                    }

                    int columnId = getObjViewDetailViewModel.ViewSelectedColumnsList[i].TableColumnId;
                    var columnObj = localDB.tqqtablecolumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (columnObj != null)
                    {
                        getObjViewDetailViewModel.ViewSelectedColumnsList[i].ColumnName = columnObj.ColumnName;
                        getObjViewDetailViewModel.ViewSelectedColumnsList[i].IsDataType = columnObj.ISDataType;
                    }
                }

                // Returns only the column list and status, not the full view detail built above.
                UpdateViewColumnsListViewModel returnModel = new UpdateViewColumnsListViewModel()
                {
                    ViewSelectedColumnsList = getObjViewDetailViewModel.ViewSelectedColumnsList,
                    ViewStatus = tqqsqlviewObj.tqqstatu.StatusDescription
                };

                return returnModel;
            }
        }
    }
}
