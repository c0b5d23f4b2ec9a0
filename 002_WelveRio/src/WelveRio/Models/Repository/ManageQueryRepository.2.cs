/*
 * Updates a stored query definition and its static WHERE conditions in the MySQL context, then
 * reads the query back and returns its conditions and status. The single context handles the whole
 * flow: it checks the user, database and view, sets the status, reconciles condition rows and
 * saves them in one SaveChanges call. It then reloads the query with its related collections,
 * which is why the reload must come after the save.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepository : IManageQueryRepository
    {
        /// <summary>
        /// Throws a plain Exception when the user, database, query or active-view checks fail, so
        /// callers see a failure rather than a partial result.
        /// </summary>
        private UpdateQueryConditionsListViewModel UpdateConditionListMySQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities mysqlContext = new MySQLEQQueryEntities())
            {
                // The user counts only when LockoutEnabled is false, and the same row supplies the
                // ChangedBy name further down.
                var getAspNetUser = mysqlContext.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (getAspNetUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var getDatabase = mysqlContext.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (getDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The mapped entity is detached. It is attached and marked Modified below, so
                // every mapped column is written, not just the changed ones.
                var updatedObj = Mapper.Map<tqqsqlexec>(model);

                var getExisting = mysqlContext.tqqsqlexecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (getExisting == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }


                // The view check applies only when a view named FromObjectName exists and an
                // Active status row exists; if either is missing, the update goes ahead.
                var getSQLView = mysqlContext.tqqsqlviews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();

                if (getSQLView != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var getViewStatus = mysqlContext.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (getViewStatus != null)
                    {
                        if (getSQLView.StatusId != getViewStatus.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // Status follows the selected columns: one or more sets the AllSaved status and
                // zero sets InProcess. If no status row matches the description, the mapped
                // StatusId is kept.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var getStatus = mysqlContext.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (getStatus != null)
                    {
                        updatedObj.StatusId = getStatus.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var getStatus = mysqlContext.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (getStatus != null)
                    {
                        updatedObj.StatusId = getStatus.StatusId;
                    }
                }

                updatedObj.ChangedBy = getAspNetUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attaching the entity and setting its state to Modified turns the save into an
                // UPDATE of the existing row instead of an INSERT.
                mysqlContext.tqqsqlexecs.Attach(updatedObj);

                var entry = mysqlContext.Entry(updatedObj);
                entry.State = System.Data.Entity.EntityState.Modified;

                List<int> listUpdatedIDs = new List<int>();
                var getUser = mysqlContext.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                // Collects the CreatorSeq values of submitted conditions that already belong to a
                // query, meaning SQLExecId is not 0, so those rows survive the cleanup below.
                for (int i = 0; i < model.QueryConditionsList.Count; i++)
                {
                    if (model.QueryConditionsList[i].SQLExecId != 0)
                    {
                        listUpdatedIDs.Add(model.QueryConditionsList[i].CreatorSeq);
                    }
                }

                // Deletes stored conditions of this query whose CreatorSeq was not resubmitted.
                // For example, with stored seqs 1, 2 and 3 and submitted existing seqs 1 and 3,
                // only seq 2 is removed.
                var getExistingConditions = mysqlContext.tqqsqlcreatorstaticwheres.Where(s => s.SQLExecId == model.SQLExecId && !listUpdatedIDs.Contains(s.CreatorSeq)).ToList();
                mysqlContext.tqqsqlcreatorstaticwheres.RemoveRange(getExistingConditions);

                foreach (var item in model.QueryConditionsList)
                {
                    // Items that fail ValidateConditionList are skipped entirely. An existing item
                    // skipped here was still kept out of the delete above, so its stored row stays
                    // unchanged.
                    if (ValidateConditionList(item))
                    {
                        var newConditionInfo = Mapper.Map<tqqsqlcreatorstaticwhere>(item);
                        // A SQLExecId of 0 marks a new condition. It is linked to this query,
                        // stamped with creation fields and added. Any other value is treated as an
                        // existing row to overwrite.
                        if (newConditionInfo.SQLExecId == 0)
                        {
                            newConditionInfo.SQLExecId = model.SQLExecId;
                            newConditionInfo.DateLastChanged = DateTime.Now;
                            newConditionInfo.DateCreated = DateTime.Now;
                            newConditionInfo.CreatedBy = getUser.UserName;
                            newConditionInfo.ChangedBy = getUser.UserName;
                            mysqlContext.tqqsqlcreatorstaticwheres.Add(newConditionInfo);
                        }
                        else
                        {
                            newConditionInfo.DateLastChanged = DateTime.Now;
                            newConditionInfo.ChangedBy = getUser.UserName;
                            mysqlContext.tqqsqlcreatorstaticwheres.Attach(newConditionInfo);
                            mysqlContext.Entry(newConditionInfo).State = System.Data.Entity.EntityState.Modified;
                        }


                    }
                }

                // One SaveChanges commits the query update, the deletions, the inserts and the
                // condition updates together.
                mysqlContext.SaveChanges();

                // Re-reads the query after the save with its column, parameter, sort, condition
                // and exec-parameter collections, so the result reflects the stored state.
                var getQuery = mysqlContext.tqqsqlexecs
                    .Include("tqqsqlcreatorcolumns").Include("tqqsqlcreatorparams").Include("tqqsqlcreatorsortbies").Include("tqqsqlcreatorstaticwheres").Include("tqqsqlexecparams")
                    .Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();

                if (getQuery == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var getQueryDetail = Mapper.Map<GetCreatedQueryDetailViewModel>(getQuery);

                // Conditions are sorted by CreatorSeq, then OrderIndex is renumbered from 1. For
                // example, seqs 4, 7 and 9 become OrderIndex 1, 2 and 3.
                getQueryDetail.QueryConditionsList = getQueryDetail.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();

                for (int i = 0; i < getQueryDetail.QueryConditionsList.Count; i++)
                {
                    getQueryDetail.QueryConditionsList[i].OrderIndex = i + 1;

                    var conTypeStr = getQueryDetail.QueryConditionsList[i].ConditionType;
                    // ConditionTypeLabel is filled only when a condition type's description
                    // matches; otherwise it keeps the mapped value.
                    var conditionTypeInfo = mysqlContext.tqqconditiontypes.Where(a => a.ConditionTypeDesc.Equals(conTypeStr)).FirstOrDefault();
                    if (conditionTypeInfo != null)
                    {
                        getQueryDetail.QueryConditionsList[i].ConditionTypeLabel = conditionTypeInfo.Label;
                    }
                }

                // Returns the sorted conditions along with the query's current status description
                // from the reloaded entity.
                return new UpdateQueryConditionsListViewModel()
                {
                    QueryConditionsList = getQueryDetail.QueryConditionsList,
                    QueryStatus = getQuery.tqqstatu.StatusDescription
                };
            }
        }
    }
}
