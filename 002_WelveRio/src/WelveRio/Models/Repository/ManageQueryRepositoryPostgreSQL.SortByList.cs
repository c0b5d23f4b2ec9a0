/*
 * Updates a stored query's sort-by list for a user and returns the reloaded sort list with the
 * query's current status. The method checks that the user exists with LockoutEnabled off and that
 * the database is active. It refuses to save when the source view is not Active, and sets the
 * query's status from whether any columns are selected. When ValidateSortByList accepts the input,
 * it replaces all sort rows for the query. It then commits in one SaveChanges and maps the re-read
 * entity to view models.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using AutoMapper;
using System;
using System.Data.Entity;
using System.Linq;
using System.Security;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        #region Creation

        #region Request : UpdateQuerySortsBy

        /// <summary>
        /// The query row is rebuilt from the binding model rather than loaded, so every mapped
        /// column is written from the model, not just the status and audit fields.
        /// </summary>
        private UpdateQuerySortsByListViewModel UpdateSortByListPostgreSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                // A user whose LockoutEnabled flag is set is treated the same as a missing user.
                var existingUsr = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (existingUsr == null)
                    throw new Exception("User Id is not found or inactive.");

                var authDB = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (authDB == null)
                    throw new Exception("Database Id is not found or inactive.");

                var updatedObj = Mapper.Map<tQQSQLExec>(model);
                var existingQuery = db.tQQSQLExecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (existingQuery == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                //do not allow statuses other than Active
                var viewToUse =db.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName) ).FirstOrDefault();
                // If no view matches FromObjectName, or no Active status row exists, the check is
                // skipped and saving continues.
                if (viewToUse != null)
                {
                    // Status rows are matched on the enum's description text, so that text must
                    // equal StatusDescription exactly.
                    var sttActiveStr = Utility.GetEnumDescription(Helpers.Constants.Status.Active);
                    var activeStatus = db.tQQStatuses.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (activeStatus != null)
                    {
                        if (viewToUse.StatusId != activeStatus.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }
                // end of statuses to prevent from saving if not active
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    // With at least one selected column the query becomes AllSaved; with none it
                    // becomes InProcess. If the status row is missing, StatusId keeps whatever the
                    // mapper set.
                    string sttStr = Utility.GetEnumDescription(Helpers.Constants.Status.AllSaved);
                    var stt = db.tQQStatuses.Where(a =>   a.StatusDescription== sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }

                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Helpers.Constants.Status.InProcess);
                    var stt = db.tQQStatuses.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                updatedObj.ChangedBy = existingUsr.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // Attaching and flagging the entity as Modified makes SaveChanges issue an update
                // for the whole row without reading it first.
                db.tQQSQLExecs.Attach(updatedObj);
                db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;


                var usr = db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                // delete exiting records based on SQLExecId first
                if (ValidateSortByList(model.QuerySortsByList, model.QuerySelectedColumnsList))
                {
                    // Old rows are removed and new ones added in the same context, so the single
                    // SaveChanges below applies both. If validation fails, the existing sort rows
                    // stay, but the query row update is still saved.
                    var sort = db.tQQSQLCreatorSortBies
                               .Where(s => s.SQLExecId == model.SQLExecId)
                               .ToList();

                    db.tQQSQLCreatorSortBies.RemoveRange(sort);

                    // CreatorSeq follows the input list order from 1; for example, three items get
                    // 1, 2 and 3.
                    var orderNo = 1;
                    foreach (var item in model.QuerySortsByList)
                    {
                        var obj = Mapper.Map<tQQSQLCreatorSortBy>(item);
                        obj.CreatorSeq = orderNo;
                        obj.SQLExecId = model.SQLExecId;
                        obj.DateLastChanged = DateTime.Now;
                        obj.DateCreated = DateTime.Now;
                        obj.CreatedBy = usr.UserName;
                        obj.ChangedBy = usr.UserName;
                        db.tQQSQLCreatorSortBies.Add(obj);
                        orderNo++;
                    }
                }

                // This is the only commit, covering the query row, the deleted sort rows and the
                // added sort rows.
                db.SaveChanges();
                // retrieve saved changes
                var savedObj = db.tQQSQLExecs
                    .Include(e => e.tQQSQLCreatorColumns)
                    .Include(e => e.tQQSQLCreatorParams)
                    .Include(e => e.tQQSQLCreatorSortBies)
                    .Include(e => e.tQQSQLCreatorStaticWheres)
                    .Include(e => e.tQQSQLExecParams)
                    .FirstOrDefault(s => s.SQLExecId == model.SQLExecId);
                        

                if (savedObj == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));
               
                var result = Mapper.Map<GetCreatedQueryDetailViewModel>(savedObj);
                // Rows are ordered by CreatorSeq and OrderIndex is renumbered from 1, so stored
                // sequences 2 and 5 come back as indexes 1 and 2.
                result.QuerySortsByList = result.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();
                for (var i = 0; i < result.QuerySortsByList.Count; i++)
                {
                    result.QuerySortsByList[i].OrderIndex = i + 1;
                }
                return new UpdateQuerySortsByListViewModel() { QuerySortsByList = result.QuerySortsByList,QueryStatus= savedObj.tQQStatus.StatusDescription };
            }
        }

        #endregion

        #endregion
    }
}
