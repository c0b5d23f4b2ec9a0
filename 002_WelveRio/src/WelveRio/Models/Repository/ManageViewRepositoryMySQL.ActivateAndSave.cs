/*
 * Changes the lifecycle status of one stored SQL view in the MySQL store by inactivating it,
 * activating it, or marking it as fully saved. Each method opens its own context from the injected
 * factory. It then checks that the user exists with LockoutEnabled false, that the database is
 * active and that the view exists, and throws a plain Exception when any check fails. Status rows
 * are found by matching the description text of a Constants.Status value. The new StatusId is
 * written, the entity is marked Modified, and success means SaveChanges reported at least one
 * written row.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        #region Methods

        /// <summary>
        /// Moves a view from Active to Inactive. It returns false without saving when the view is
        /// in any other status, and throws when the user, database or view lookup fails.
        /// </summary>
        private BooleanViewModel InactivateViewMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            BooleanViewModel result;
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // The user is found by Id but must also have LockoutEnabled false, so a
                // lockout-enabled account is rejected with the same message as a missing one.
                tqqaspnetuser userObj = context.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userObj == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                var viewObjs = context.tqqsqlviews.Where(s => s.SQLViewId == model.SQLViewId);
                if (viewObjs == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }
                // Only the first matching view row is used.
                tqqsqlview viewObj = viewObjs.FirstOrDefault();
                if (viewObj == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }
                // IsSuccess starts false, so an early return below reports failure without
                // touching the database.
                result = new BooleanViewModel(false);
                string sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
                tqqstatu statusActive = context.tqqstatus.Where(a => a.StatusDescription == sttStrAct).FirstOrDefault();
                // If no Active status row exists, the status check is skipped entirely and only
                // the audit fields below are changed and saved.
                if (statusActive != null)
                {
                    if (viewObj.StatusId == statusActive.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
                        tqqstatu status = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        // If the Inactive status row is missing, StatusId stays unchanged, but
                        // ChangedBy and DateLastChanged are still saved, so the call can report
                        // success without a status change.
                        if (status != null)
                        {
                            viewObj.StatusId = status.StatusId;
                        }
                    }
                    else
                    {
                        // A view that is not currently Active is rejected before any field is
                        // modified, so nothing is written.
                        result.IsSuccess = false;
                        return result;
                    }
                }
                // The audit fields are set on every path that reaches here, including the paths
                // where the status row lookups failed.
                viewObj.ChangedBy = userObj.UserName;
                viewObj.DateLastChanged = DateTime.Now;
                context.tqqsqlviews.Attach(viewObj);
                context.Entry(viewObj).State = System.Data.Entity.EntityState.Modified;

                // SaveChanges returns the number of affected rows, so an update that writes
                // nothing yields false.
                result.IsSuccess = (context.SaveChanges() > 0);
                return result;
            }
        }

        /// <summary>
        /// Moves an eligible view to Active after checking the license limit on active views.
        /// </summary>
        private BooleanViewModel ActivateViewMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            BooleanViewModel result;
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                tqqaspnetuser userObj = context.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userObj == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                var viewObjs = context.tqqsqlviews.Where(s => s.SQLViewId == model.SQLViewId);
                if (viewObjs == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }
                tqqsqlview viewObj = viewObjs.FirstOrDefault();
                if (viewObj == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }
                result = new BooleanViewModel(false);
                // All four status rows are loaded up front because the eligibility test below
                // compares the view's StatusId against each of them.
                string sttStrGen = Utility.GetEnumDescription(Constants.Status.Generated);
                tqqstatu statusGen = context.tqqstatus.Where(a => a.StatusDescription == sttStrGen).FirstOrDefault();
                string sttStrInact = Utility.GetEnumDescription(Constants.Status.Inactive);
                tqqstatu statusInactive = context.tqqstatus.Where(a => a.StatusDescription == sttStrInact).FirstOrDefault();
                string sttStrAllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                tqqstatu statusAllSaved = context.tqqstatus.Where(a => a.StatusDescription == sttStrAllSaved).FirstOrDefault();
                string sttStrInProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                tqqstatu statusInProcess = context.tqqstatus.Where(a => a.StatusDescription == sttStrInProcess).FirstOrDefault();
                // Only the Generated and Inactive rows are null-checked here. If either is
                // missing, the eligibility test and license check are skipped, and only the audit
                // fields are saved.
                if (statusGen != null && statusInactive != null)
                {
                    // Because && binds tighter than ||, this reads as (Generated or Inactive, and
                    // created view) or (not a created view, and InProcess, AllSaved or Inactive).
                    // For example, a non-created view in InProcess qualifies, while a created view
                    // in AllSaved fails and returns false.
                    if (((viewObj.StatusId == statusGen.StatusId) || (viewObj.StatusId == statusInactive.StatusId)) && viewObj.IsCreatedView == true || (viewObj.IsCreatedView != true && (viewObj.StatusId == statusInProcess.StatusId || viewObj.StatusId == statusAllSaved.StatusId || viewObj.StatusId == statusInactive.StatusId)))
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Active);
                        tqqstatu status = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (status != null)
                        {
                            // The license check runs only once the Active row is found and the
                            // view is eligible. It receives the database's Database value, and
                            // exceeding the limit throws instead of returning false.
                            var isExceedLicense = this._licenseHelperWrapper.IsExceedActiveView(database.Database);
                            if (isExceedLicense)
                                throw new Exception("Number of active views is exceeded license limitation.");

                            viewObj.StatusId = status.StatusId;
                        }
                    }
                    else
                    {
                        // An ineligible view returns false with no fields modified and no save.
                        result.IsSuccess = false;
                        return result;
                    }
                }
                // This is reached both after a successful status change and when a status row was
                // missing, so audit data is written in either case.
                viewObj.ChangedBy = userObj.UserName;
                viewObj.DateLastChanged = DateTime.Now;
                context.tqqsqlviews.Attach(viewObj);
                context.Entry(viewObj).State = System.Data.Entity.EntityState.Modified;

                result.IsSuccess = (context.SaveChanges() > 0);
                return result;
            }
        }

        /// <summary>
        ///  Save All for QuickView to change staus
        /// </summary>
        private BooleanViewModel SaveAllViewMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            // Sets the view to AllSaved or InProcess depending on whether it has both table and
            // column entries. Unlike the other two methods, it never sets ChangedBy, so the user
            // lookup here only validates the caller.
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                tqqaspnetuser userObj = context.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userObj == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                var viewObjs = context.tqqsqlviews.Where(s => s.SQLViewId == model.SQLViewId);
                if (viewObjs == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }
                tqqsqlview viewObj = viewObjs.FirstOrDefault();
                if (viewObj == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }

                // The timestamp is updated before the status decision, so it is saved on both
                // branches.
                BooleanViewModel result = new BooleanViewModel(false);
                viewObj.DateLastChanged = DateTime.Now;

                // Both child collections must be non-empty. For example, two tables and zero
                // columns fall to the InProcess branch.
                if ((viewObj.tqqsqlviewtables.Count > 0) && (viewObj.tqqsqlviewcolumns.Count > 0))
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    tqqstatu status = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    // A missing status row leaves StatusId unchanged, but the save still runs and
                    // writes DateLastChanged.
                    if (status != null)
                    {
                        viewObj.StatusId = status.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    tqqstatu status = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (status != null)
                    {
                        viewObj.StatusId = status.StatusId;
                    }
                }

                // The view is explicitly marked Modified, so all its properties are sent on save,
                // not only the ones changed above.
                context.tqqsqlviews.Attach(viewObj);
                context.Entry(viewObj).State = System.Data.Entity.EntityState.Modified;

                result.IsSuccess = (context.SaveChanges() > 0);
                return result;
            }
        }

        #endregion
    }
}
