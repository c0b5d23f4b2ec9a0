/*
 * Changes the status of one stored SQL view record in three ways: inactivate, activate or mark as
 * saved. Each method opens its own context from _sQLServerEQQDbContext and throws a plain
 * Exception unless the user exists without LockoutEnabled, the database is active and the view
 * exists. It then looks up status rows by the description text of a Constants.Status value and
 * stamps the view. It saves and reports success when SaveChanges affects at least one entry.
 */
using System;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System.Linq;
using WelveRio.Helpers;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Only a view whose status is Active moves to Inactive; any other status returns false
        /// without saving. If no Active row exists in tQQStatus, the status check is skipped and
        /// only ChangedBy and DateLastChanged are saved.
        /// </summary>
        private BooleanViewModel InactivateViewMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // A user with LockoutEnabled set is treated the same as a missing one, so the call
                // throws before anything is read or written.
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception(string.Format("User Id is not found or inactive."));
                }
                var database = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception(string.Format("Database Id is not found or inactive."));
                }

                var dbQuery = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (dbQuery == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The view is matched on SQLViewId alone; the DatabaseId in the model is used only
                // for the active-database check above.
                var view = dbQuery.FirstOrDefault();
                if (view == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                // The result stays false unless the final SaveChanges runs and reports affected
                // entries.
                var result = new BooleanViewModel(false);

                // Status rows are found by the enum's description text, so the StatusDescription
                // values in tQQStatus must match those descriptions exactly.
                var sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
                var sttAct = context.tQQStatus.Where(a => a.StatusDescription == sttStrAct).FirstOrDefault();
                if (sttAct != null)
                {
                    // For example, a view in Generated status fails this test and returns false,
                    // while an Active view gets the Inactive status id.
                    if (view.StatusId == sttAct.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
                        var sttObj = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        // If the Inactive row is missing, the status stays Active but the audit
                        // fields below are still saved.
                        if (sttObj != null)
                        {
                            view.StatusId = sttObj.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                view.ChangedBy = user.UserName;
                view.DateLastChanged = DateTime.Now;
                // The view was loaded through this same context. Marking the entry Modified makes
                // SaveChanges write the view's columns, including the new status and audit fields.
                context.tQQSQLViews.Attach(view);
                context.Entry(view).State = System.Data.Entity.EntityState.Modified;
                // SaveChanges returns the number of written entries, so any count above zero
                // counts as success.
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }

        /// <summary>
        /// A created view (IsCreatedView true) can be activated from Generated or Inactive. Any
        /// other view can be activated from InProcess, AllSaved or Inactive. Every other
        /// combination returns false without saving.
        /// </summary>
        private BooleanViewModel ActivateViewMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception(string.Format("User Id is not found or inactive."));
                }
                var database = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception(string.Format("Database Id is not found or inactive."));
                }

                var dbQuery = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (dbQuery == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var view = dbQuery.FirstOrDefault();
                if (view == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                var result = new BooleanViewModel(false);

                // All four status rows are read up front, so the condition below can compare the
                // view's status against each of them.
                var sttStrGen = Utility.GetEnumDescription(Constants.Status.Generated);
                var sttGen = context.tQQStatus.Where(a => a.StatusDescription == sttStrGen).FirstOrDefault();

                var sttStrInact = Utility.GetEnumDescription(Constants.Status.Inactive);
                var sttInact = context.tQQStatus.Where(a => a.StatusDescription == sttStrInact).FirstOrDefault();

                var sttStrAllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                var sttAllSaved = context.tQQStatus.Where(a => a.StatusDescription == sttStrAllSaved).FirstOrDefault();

                var sttStrInProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var sttInProcess = context.tQQStatus.Where(a => a.StatusDescription == sttStrInProcess).FirstOrDefault();

                // If the Generated or Inactive row is missing, the rule is skipped and only the
                // audit fields are saved.
                if (sttGen != null && sttInact != null)
                {
                    // For example, a view with IsCreatedView false and status AllSaved qualifies.
                    // A created view in AllSaved status does not, and returns false.
                    if (((view.StatusId == sttGen.StatusId || view.StatusId == sttInact.StatusId) && view.IsCreatedView == true) || (view.IsCreatedView != true && (view.StatusId == sttInProcess.StatusId || view.StatusId == sttAllSaved.StatusId || view.StatusId == sttInact.StatusId)))
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Active);
                        var sttObj = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (sttObj != null)
                        {
                            // The license limit is checked only once the move to Active is
                            // certain. Exceeding it throws before the status is changed or
                            // anything is saved.
                            var isExceedActiveView = _licenseHelperWrapper.IsExceedActiveView(database.Database);
                            if(isExceedActiveView)
                                throw new Exception(string.Format("Number of active views is exceeded license limitation."));

                            view.StatusId = sttObj.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                view.ChangedBy = user.UserName;
                view.DateLastChanged = DateTime.Now;
                context.tQQSQLViews.Attach(view);
                context.Entry(view).State = System.Data.Entity.EntityState.Modified;
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }

        /// <summary>
        /// The view's status is set from its contents: AllSaved when it has at least one table and
        /// one column, otherwise InProcess. Unlike the other two methods, only DateLastChanged is
        /// stamped here, not ChangedBy.
        /// </summary>
        private BooleanViewModel SaveAllViewMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception(string.Format("User Id is not found or inactive."));
                }
                var database = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception(string.Format("Database Id is not found or inactive."));
                }

                var dbQuery = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (dbQuery == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var view = dbQuery.FirstOrDefault();
                if (view == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                var result = new BooleanViewModel(false);
                // The timestamp is set before the branch, so it is saved even when neither status
                // row is found.
                view.DateLastChanged = DateTime.Now;
                // For example, a view with two tables and no columns fails this test and becomes
                // InProcess.
                if (view.tQQSQLViewTables.Count > 0 && view.tQQSQLViewColumns.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var sttObj = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttObj != null)
                    {
                        view.StatusId = sttObj.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var sttObj = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    // If the InProcess row is missing, the view keeps its current status and only
                    // the new timestamp is saved.
                    if (sttObj != null)
                    {
                        view.StatusId = sttObj.StatusId;
                    }
                }

                context.tQQSQLViews.Attach(view);
                context.Entry(view).State = System.Data.Entity.EntityState.Modified;
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }
    }
}
