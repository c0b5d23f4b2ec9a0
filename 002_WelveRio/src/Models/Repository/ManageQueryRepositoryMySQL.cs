/*
 * Replaces the sort-by rows of a saved query in the MySQL store and returns the refreshed list.
 * The method checks that the user is unlocked and the target database is active, and rejects an
 * inactive source view. It then sets the query's status from whether any columns are selected and
 * marks the mapped query as modified. Sort rows are deleted and re-added only when
 * ValidateSortByList approves the new list. Everything is written by one SaveChanges call, and the
 * query is then reloaded with its child collections to build the result.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMySQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Throws a plain Exception on each failed lookup; on success the caller receives the sort
        /// list ordered by CreatorSeq, together with the saved query's status description.
        /// </summary>
        private UpdateQuerySortsByListViewModel UpdateSortByListMySQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // A user with LockoutEnabled set is treated as inactive and gets the same error as
                // an unknown Id.
                var user = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var dbDetail = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (dbDetail == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                var updatedObj = Mapper.Map<tqqsqlexec>(model);
                var qExec = context.tqqsqlexecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (qExec == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                // The view check passes when no view matches FromObjectName or when no Active
                // status row exists; only a found view whose StatusId differs from Active fails.
                var selectedView = context.tqqsqlviews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if (selectedView != null)
                {
                    var sttActiveStr = Helpers.Utility.GetEnumDescription(Helpers.Constants.Status.Active);
                    var sttActive = context.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (sttActive != null && (selectedView.StatusId != sttActive.StatusId))
                    {
                        throw new Exception("View To Use is not active.");
                    }
                }
                // Any selected column moves the query to AllSaved and none moves it to InProcess;
                // if the matching status row is missing, StatusId keeps the value mapped from the
                // model.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    var sttAllSavedStr = Helpers.Utility.GetEnumDescription(Helpers.Constants.Status.AllSaved);
                    var sttAllSaved = context.tqqstatus.Where(a => a.StatusDescription == sttAllSavedStr).FirstOrDefault();
                    if (sttAllSaved != null)
                    {
                        updatedObj.StatusId = sttAllSaved.StatusId;
                    }
                }
                else
                {
                    var sttInPrcStr = Helpers.Utility.GetEnumDescription(Helpers.Constants.Status.InProcess);
                    var sttInProcess = context.tqqstatus.Where(a => a.StatusDescription == sttInPrcStr).FirstOrDefault();
                    if (sttInProcess != null)
                    {
                        updatedObj.StatusId = sttInProcess.StatusId;
                    }
                }

                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // Attaching and flagging the entity as Modified makes SaveChanges write every
                // mapped column of the query without loading the stored row first.
                context.tqqsqlexecs.Attach(updatedObj);
                context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                var userName = context.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();

                if (ValidateSortByList(model.QuerySortsByList, model.QuerySelectedColumnsList))
                {
                    var sortByList = context.tqqsqlcreatorsortbies.Where(s => s.SQLExecId == model.SQLExecId).ToList();
                    // The removals and the additions below are both committed by the single
                    // SaveChanges call, so the old rows and the new rows are written together.
                    context.tqqsqlcreatorsortbies.RemoveRange(sortByList);
                    var count = 1;
                    foreach (var sortby in model.QuerySortsByList)
                    {
                        var newOrderBy = Mapper.Map<tqqsqlcreatorsortby>(sortby);
                        // CreatorSeq follows the input order starting at 1, so three entries get
                        // 1, 2 and 3.
                        newOrderBy.CreatorSeq = count;
                        newOrderBy.SQLExecId = model.SQLExecId;
                        newOrderBy.DateLastChanged = DateTime.Now;
                        newOrderBy.DateCreated = DateTime.Now;
                        newOrderBy.CreatedBy = userName.UserName;
                        newOrderBy.ChangedBy = userName.UserName;
                        context.tqqsqlcreatorsortbies.Add(newOrderBy);

                        count++;
                    }
                }

                context.SaveChanges();
                // Reloaded after saving so the result reflects the stored rows, with the child
                // collections eagerly included through Include.
                var qExecSaved = context.tqqsqlexecs.Include("tqqsqlcreatorcolumns").Include("tqqsqlcreatorparams").Include("tqqsqlcreatorsortbies").Include("tqqsqlcreatorstaticwheres").Include("tqqsqlexecparams").Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();
                if (qExecSaved == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                var resultSortByList = Mapper.Map<GetCreatedQueryDetailViewModel>(qExecSaved);
                resultSortByList.QuerySortsByList = resultSortByList.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();
                // OrderIndex is reassigned from list position after sorting, so stored sequences
                // 2, 5 and 9 would become 1, 2 and 3.
                for (int i = 0; i < resultSortByList.QuerySortsByList.Count; i++)
                {
                    resultSortByList.QuerySortsByList[i].OrderIndex = i + 1;
                }
                var result = new UpdateQuerySortsByListViewModel()
                {
                    QuerySortsByList = resultSortByList.QuerySortsByList,
                    QueryStatus = qExecSaved.tqqstatu.StatusDescription
                };
                return result;
            }
        }
    }
}
