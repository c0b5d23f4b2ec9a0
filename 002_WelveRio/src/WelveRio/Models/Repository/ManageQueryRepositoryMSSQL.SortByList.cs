/*
 * Updates the sort-by list of a stored query in SQL Server through Entity Framework and returns
 * the refreshed list with the query's status. One context checks that the user and the database
 * are active and checks the target view's status. It then marks the mapped query row as modified
 * and replaces its sort rows, saving everything in one call. The saved query is then read back
 * with its related collections and mapped to the result model.
 */
using System;
using System.Web;
using WelveRio.Models.DataControllerModels;
using AutoMapper;
using WelveRio.Helpers;
using System.Linq;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// SQL Server Entity Framework
    /// </summary>
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        private UpdateQuerySortsByListViewModel UpdateSortByListMSSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (var EQQueryContext = _sQLServerEQQDbContext.Create())
            {

                // A user counts only if LockoutEnabled is false; a missing or locked-out user
                // stops the update before anything is written.
                var userEntity = EQQueryContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userEntity == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = EQQueryContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");

                // This mapped object is attached as Modified below, so every mapped column is
                // written, not only the sort-related fields.
                tQQSQLExec updatedObj = Mapper.Map<tQQSQLExec>(model);

                var entityQuery = EQQueryContext.tQQSQLExecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);

                if (entityQuery == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                // The view check applies only when a view with this name exists and an Active
                // status row is found; otherwise the update continues.
                var viewToUse = EQQueryContext.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if (viewToUse != null)
                {
                    var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var statusIdActive = EQQueryContext.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (statusIdActive != null)
                    {
                        if (viewToUse.StatusId != statusIdActive.StatusId) // if view is not active
                            throw new Exception("View To Use is not active.");
                    }
                }

                // The status follows the selected column count: three columns give AllSaved, zero
                // give InProcess. If the status row is missing, StatusId keeps the mapped value.
                if (model.QuerySelectedColumnsList.Count > 0) // Status AllSaved
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var status = EQQueryContext.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (status != null)
                        updatedObj.StatusId = status.StatusId;
                }
                else // Status InProcess
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var status = EQQueryContext.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (status != null)
                        updatedObj.StatusId = status.StatusId;
                }

                updatedObj.ChangedBy = userEntity.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attaching and setting Modified makes SaveChanges issue an UPDATE covering all
                // properties of the row.
                EQQueryContext.tQQSQLExecs.Attach(updatedObj);
                EQQueryContext.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                var userEntityCS = EQQueryContext.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                // If validation fails, the existing sort rows stay unchanged, but the query row
                // update is still saved.
                if (ValidateSortByList(model.QuerySortsByList, model.QuerySelectedColumnsList))
                {
                    // Existing rows are deleted and rebuilt in list order, with CreatorSeq
                    // restarting at 1. For example, three entries get sequences 1, 2 and 3.
                    var sortByList = EQQueryContext.tQQSQLCreatorSortBies.Where(s => s.SQLExecId == model.SQLExecId).ToList();
                    EQQueryContext.tQQSQLCreatorSortBies.RemoveRange(sortByList);

                    int creatorSeqCounter = 1;
                    foreach (var sbl in model.QuerySortsByList)
                    {
                        tQQSQLCreatorSortBy newObj = Mapper.Map<tQQSQLCreatorSortBy>(sbl);

                        newObj.CreatorSeq = creatorSeqCounter;
                        newObj.SQLExecId = model.SQLExecId;
                        newObj.DateLastChanged = DateTime.Now;
                        newObj.DateCreated = DateTime.Now;
                        newObj.CreatedBy = userEntityCS.UserName;
                        newObj.ChangedBy = userEntityCS.UserName;
                        EQQueryContext.tQQSQLCreatorSortBies.Add(newObj);
                        creatorSeqCounter++;
                    }
                }

                // A single SaveChanges commits the query update, the deletions and the inserts
                // together.
                EQQueryContext.SaveChanges();

                // The eager includes load the related collections so the mapped detail model has
                // them populated.
                var result = EQQueryContext.tQQSQLExecs.Include("tQQSQLCreatorColumns").Include("tQQSQLCreatorParams").
                    Include("tQQSQLCreatorSortBies").Include("tQQSQLCreatorStaticWheres").Include("tQQSQLExecParams").
                    Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();

                if (result == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                var queryResultModel = Mapper.Map<GetCreatedQueryDetailViewModel>(result);
                // Entries are ordered by CreatorSeq and then numbered by position from 1. For
                // example, sequences 2, 5 and 9 get OrderIndex values 1, 2 and 3.
                queryResultModel.QuerySortsByList = queryResultModel.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();
                for (int i = 0; i < queryResultModel.QuerySortsByList.Count; i++)
                {
                    queryResultModel.QuerySortsByList[i].OrderIndex = i + 1;
                }
                // Only the sort list and the status description are returned from the full detail
                // model.
                UpdateQuerySortsByListViewModel sortByListResultModel = new UpdateQuerySortsByListViewModel()
                {
                    QuerySortsByList = queryResultModel.QuerySortsByList,
                    QueryStatus = result.tQQStatu.StatusDescription
                };
                return sortByListResultModel;
            }

        }
    }
}
