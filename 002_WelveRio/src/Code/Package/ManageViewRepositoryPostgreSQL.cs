/*
 * Changes the lifecycle status of one stored SQL view record through four private routines: void,
 * inactivate, activate and save-all. Each routine opens its own context, requires an unlocked user
 * and an active database, and loads the view. It then resolves the target status id by finding the
 * status row whose description equals an enum's description text, stamps the audit fields and
 * saves. Status ids are looked up by description on every call, so the status table needs rows
 * whose descriptions match the enum descriptions. IsSuccess is true only when SaveChanges reports
 * at least one written entry.
 */
using System;
using System.Linq;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Voiding is allowed only when the view's status id is numerically at or above the
        /// in-process id, so this depends on the ordering of status ids. If no in-process row
        /// exists, the guard is skipped and only the audit fields are written.
        /// </summary>
        private BooleanViewModel VoidViewPostgreSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                // A user with LockoutEnabled set is treated like a missing user, and the call
                // throws instead of returning false.
                var userDb = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled) ??
                             throw new Exception("User Id is not found or inactive.");

                // A missing or inactive database also throws rather than returning a false result.
                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive) ??
                               throw new Exception("Database Id is not found or inactive.");

                var entities = db.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId) ??
                               throw new Exception(string.Format("{0} is not found.", "View"));

                // FirstOrDefault runs the query, so this is where an unknown SQLViewId raises the
                // "View is not found." exception.
                var view = entities.FirstOrDefault() ??
                           throw new Exception(string.Format("{0} is not found.", "View"));
                var retVal = new BooleanViewModel(false);

                var sttStrProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var statusInProcess = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrProcess);

                if (statusInProcess != null)
                {
                    // For example, with an in-process id of 3, a view at status 5 is voided, while
                    // a view at status 2 returns false without saving.
                    if (view.StatusId >= statusInProcess.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Void);
                        var tQQStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);

                        // If the void status row is missing, the status stays unchanged, but the
                        // audit fields are still saved and IsSuccess can be true.
                        if (tQQStatus != null)
                        {
                            view.StatusId = tQQStatus.StatusId;
                        }
                    }
                    else
                    {
                        retVal.IsSuccess = false;
                        return retVal;
                    }
                }

                view.ChangedBy = userDb.UserName;
                view.DateLastChanged = DateTime.Now;

                db.tQQSQLViews.Attach(view);
                // Setting the state to Modified makes SaveChanges write the row even when the
                // status value is unchanged, so ChangedBy and DateLastChanged are always
                // persisted.
                db.Entry(view).State = System.Data.Entity.EntityState.Modified;
                // SaveChanges returns the number of written entries, so one updated view gives 1
                // and success.
                retVal.IsSuccess = db.SaveChanges() > 0;

                return retVal;
            }
        }

        /// <summary>
        /// Inactivation only moves a view whose status is exactly active, so an already inactive or
        /// voided view reports false. When the active row is missing, the guard is skipped and only
        /// the audit fields change.
        /// </summary>
        private BooleanViewModel InactivateViewPostgreSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var userDb = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled) ??
                             throw new Exception("User Id is not found or inactive.");

                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive) ??
                               throw new Exception("Database Id is not found or inactive.");

                var entities = db.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId) ??
                               throw new Exception(string.Format("{0} is not found.", "View"));

                var view = entities.FirstOrDefault() ??
                           throw new Exception(string.Format("{0} is not found.", "View"));
                var retVal = new BooleanViewModel(false);

                var sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
                var statusActive = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrAct);

                if (statusActive != null)
                {
                    // Equality rather than an ordering is used here, so no other status can reach
                    // inactive through this routine.
                    if (view.StatusId == statusActive.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
                        var tQQStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);

                        if (tQQStatus != null)
                        {
                            view.StatusId = tQQStatus.StatusId;
                        }
                    }
                    else
                    {
                        retVal.IsSuccess = false;
                        return retVal;
                    }
                }

                view.ChangedBy = userDb.UserName;
                view.DateLastChanged = DateTime.Now;

                db.tQQSQLViews.Attach(view);
                db.Entry(view).State = System.Data.Entity.EntityState.Modified;
                retVal.IsSuccess = db.SaveChanges() > 0;

                return retVal;
            }
        }

        /// <summary>
        /// Activation reads four status rows up front because the permitted starting states depend
        /// on whether the view is flagged as a created view.
        /// </summary>
        private BooleanViewModel ActivateViewPostgreSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var userDb = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled) ??
                             throw new Exception("User Id is not found or inactive.");

                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive) ??
                               throw new Exception("Database Id is not found or inactive.");

                var entities = db.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId) ??
                               throw new Exception(string.Format("{0} is not found.", "View"));

                var view = entities.FirstOrDefault() ??
                           throw new Exception(string.Format("{0} is not found.", "View"));
                var retVal = new BooleanViewModel(false);

                var sttStrGen = Utility.GetEnumDescription(Constants.Status.Generated);
                var statusGenerated = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrGen);

                var sttStrInact = Utility.GetEnumDescription(Constants.Status.Inactive);
                var statusInactive = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrInact);

                var sttStrAllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                var statusAllSaved = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrAllSaved);

                var sttStrInProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var statusInProcess = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrInProcess);

                if (statusGenerated != null && statusInactive != null)
                {
                    // Views whose IsCreatedView is true may start from generated or inactive.
                    // Every other view may start from in-process, all-saved or inactive. For
                    // example, a non-created view at all-saved activates, but a created view at
                    // all-saved returns false.
                    if (((view.StatusId == statusGenerated.StatusId || view.StatusId == statusInactive.StatusId) && view.IsCreatedView == true) ||
                        (view.IsCreatedView != true && (view.StatusId == statusInProcess.StatusId || view.StatusId == statusAllSaved.StatusId || view.StatusId == statusInactive.StatusId)))
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Active);
                        var tQQStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                        if (tQQStatus != null)
                        {
                            // The license limit is checked only after the active row is found and
                            // before the status changes. Exceeding it throws, so nothing is saved.
                            var isExceedActive = _licenseHelperWrapper.IsExceedActiveView(database.Database);
                            if (isExceedActive)
                            {
                                throw new Exception("Number of active views is exceeded license limitation.");
                            }

                            view.StatusId = tQQStatus.StatusId;
                        }
                    }
                    else
                    {
                        // A disallowed starting state returns false before any audit field is
                        // touched.
                        retVal.IsSuccess = false;
                        return retVal;
                    }
                }

                // If the generated or inactive row is missing, the whole check is skipped and only
                // these audit fields are saved.
                view.ChangedBy = userDb.UserName;
                view.DateLastChanged = DateTime.Now;

                db.tQQSQLViews.Attach(view);
                db.Entry(view).State = System.Data.Entity.EntityState.Modified;
                retVal.IsSuccess = db.SaveChanges() > 0;

                return retVal;
            }
        }

        /// <summary>
        /// Saving sets the status from the view's contents and does not depend on its current
        /// status. The user is still validated, but ChangedBy is not updated here.
        /// </summary>
        private BooleanViewModel SaveAllViewPostgreSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var db = _postgreSQLEQQDbContext.Create())
            {
                var userDb = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled) ??
                             throw new Exception("User Id is not found or inactive.");

                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive) ??
                               throw new Exception("Database Id is not found or inactive.");

                var entities = db.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId) ??
                               throw new Exception(string.Format("{0} is not found.", "View"));

                var view = entities.FirstOrDefault() ??
                           throw new Exception(string.Format("{0} is not found.", "View"));
                var retVal = new BooleanViewModel(false);

                // The timestamp is set before the status is chosen, so the row is always written
                // even when the status already matches.
                view.DateLastChanged = DateTime.Now;

                // A view needs at least one table and at least one column to count as all-saved.
                // For example, two tables with zero columns moves the view back to in-process.
                if (view.tQQSQLViewTables.Count > 0 && view.tQQSQLViewColumns.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var tQQStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);

                    if (tQQStatus != null)
                    {
                        view.StatusId = tQQStatus.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var tQQStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);

                    if (tQQStatus != null)
                    {
                        // If the matching status row is missing, the status is left as is and only
                        // the timestamp changes.
                        view.StatusId = tQQStatus.StatusId;
                    }
                }

                db.tQQSQLViews.Attach(view);
                db.Entry(view).State = System.Data.Entity.EntityState.Modified;
                retVal.IsSuccess = db.SaveChanges() > 0;

                return retVal;
            }
        }
    }
}
