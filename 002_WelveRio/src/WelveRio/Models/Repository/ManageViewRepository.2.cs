/*
 * Clones a stored SQL view or moves it between workflow statuses (void, inactive, active,
 * all-saved) against the MySQL model. Each method opens its own context and checks that the user
 * exists with LockoutEnabled false and that the target database is active, throwing if either is
 * missing. It then loads the view and resolves status rows by matching an enum's description text
 * against tqqstatus.StatusDescription, so a status row that is not found leaves StatusId
 * untouched. A status change that is not allowed returns IsSuccess false without saving; otherwise
 * IsSuccess reflects whether SaveChanges wrote any rows.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepository : IManageViewRepository
    {
        #region privates

        #region CloneView
        /// <summary>
        /// Copies a view together with its tables, columns, conditions and join columns as new
        /// rows, gives the copy a new display and technical name, and returns the copy's id.
        /// </summary>
        private CloneCreatedViewViewModel CloneViewMySQL(CloneCreatedViewBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                // The user must exist and not have lockout enabled; a missing or locked-out user
                // throws before anything is read or written.
                var User = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (User == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var DB = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (DB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The view is loaded untracked with its child collections eagerly included, so Add
                // below sees a detached graph and marks the view and all included children as new
                // entities rather than updates to the source.
                var SQLView = context.tqqsqlviews.AsNoTracking().
                                                    Include("tqqsqlviewcolumns").
                                                    Include("tqqsqlviewconditions").
                                                    Include("tqqsqlviewjoincolumns").
                                                    Include("tqqsqlviewtables").
                                                    Where(s => s.SQLViewId == model.SQLViewId).
                                                    FirstOrDefault();

                if (SQLView == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                // Order matters: the clone name is derived from the old ViewName and old SQLName,
                // then SQLName is rebuilt from the new ViewName, so swapping these lines would
                // feed the old name into GetTechnicalName.
                SQLView.ViewName = GetCloneViewName(SQLView.ViewName, SQLView.SQLName);
                SQLView.SQLName = GetTechnicalName(SQLView.ViewName, SQLView.SQLCatalog);

                // A copy is AllSaved only when tables, columns and conditions are all non-empty;
                // for example 2 tables, 5 columns and 0 conditions gives InProcess. If the status
                // row is not found, the copy keeps the source's StatusId.
                if (SQLView.tqqsqlviewtables.Count > 0 && SQLView.tqqsqlviewcolumns.Count > 0 && SQLView.tqqsqlviewconditions.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var sttAllSaved = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttAllSaved != null)
                    {
                        SQLView.StatusId = sttAllSaved.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var sttInProcess = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttInProcess != null)
                    {
                        SQLView.StatusId = sttInProcess.StatusId;
                    }
                }
                // After SaveChanges the returned SQLViewId is read from this entity, so it is the
                // key held by the inserted copy, not the id passed in.
                context.tqqsqlviews.Add(SQLView);
                context.SaveChanges();

                return new CloneCreatedViewViewModel
                {
                    SQLViewId = SQLView.SQLViewId
                };
            }
        }
        #endregion

        #region VoidView
        /// <summary>
        /// Sets a view to Void, provided its current status id is at least the InProcess status id;
        /// this relies on the numeric ordering of status ids in tqqstatus.
        /// </summary>
        private BooleanViewModel VoidViewMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var User = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (User == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var DB = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (DB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var itemQueryable = (from i in context.tqqsqlviews where i.SQLViewId == model.SQLViewId select i);

                if (itemQueryable == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var item = itemQueryable.FirstOrDefault();
                if (item == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Starts as failure so every early return below reports false unless SaveChanges
                // later writes a row.
                var result = new BooleanViewModel(false);

                var sttStrProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var sttInProcess = context.tqqstatus.Where(a => a.StatusDescription == sttStrProcess).FirstOrDefault();
                if (sttInProcess != null)
                {
                    // For example, if InProcess has id 2, a view at 1 returns false unsaved, while
                    // one at 2 or higher becomes Void. If InProcess itself is not found, the check
                    // is skipped and only the audit fields below change.
                    if (item.StatusId >= sttInProcess.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Void);
                        var sttVoid = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (sttVoid != null)
                        {
                            item.StatusId = sttVoid.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }
                
                // Audit fields are stamped even when no status row was resolved, so the save still
                // writes a row.
                item.ChangedBy = User.UserName;
                item.DateLastChanged = DateTime.Now;

                context.tqqsqlviews.Attach(item);
                // The item is already tracked by this context; marking it Modified makes
                // SaveChanges update every column, so IsSuccess is true whenever the row is
                // written, even if StatusId stayed the same.
                context.Entry(item).State = System.Data.Entity.EntityState.Modified;

                result.IsSuccess = context.SaveChanges() > 0 ? true : false;

                return result;
            }
        }
        #endregion

        #region InactivateView
        /// <summary>
        /// Sets a view to Inactive, but only when its current status is exactly Active; any other
        /// status returns false without saving.
        /// </summary>
        private BooleanViewModel InactivateViewMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var User = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (User == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var DB = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (DB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var itemQueryable = (from i in context.tqqsqlviews where i.SQLViewId == model.SQLViewId select i);

                if (itemQueryable == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var item = itemQueryable.FirstOrDefault();
                if (item == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var result = new BooleanViewModel(false);

                var sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
                var sttActive = context.tqqstatus.Where(a => a.StatusDescription == sttStrAct).FirstOrDefault();
                if (sttActive != null)
                {
                    // If the Active row is not found, the view's status is left alone but the
                    // audit fields are still saved.
                    if (item.StatusId == sttActive.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
                        var sttInactive = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (sttInactive != null)
                        {
                            item.StatusId = sttInactive.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }
                
                item.ChangedBy = User.UserName;
                item.DateLastChanged = DateTime.Now;

                context.tqqsqlviews.Attach(item);
                context.Entry(item).State = System.Data.Entity.EntityState.Modified;

                result.IsSuccess = context.SaveChanges() > 0 ? true : false;

                return result;
            }
        }
        #endregion

        #region ActivateView
        /// <summary>
        /// Sets a view to Active when its current status allows it and the database's active-view
        /// license limit is not exceeded. All four candidate statuses are looked up first so the
        /// combined condition below can compare against them.
        /// </summary>
        private BooleanViewModel ActivateViewMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var User = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (User == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var DB = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (DB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var itemQueryable = (from i in context.tqqsqlviews where i.SQLViewId == model.SQLViewId select i);

                if (itemQueryable == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var item = itemQueryable.FirstOrDefault();
                if (item == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var result = new BooleanViewModel(false);

                var sttStrGen = Utility.GetEnumDescription(Constants.Status.Generated);
                var sttGenerated = context.tqqstatus.Where(a => a.StatusDescription == sttStrGen).FirstOrDefault();

                var sttStrInact = Utility.GetEnumDescription(Constants.Status.Inactive);
                var sttInactive = context.tqqstatus.Where(a => a.StatusDescription == sttStrInact).FirstOrDefault();

                var sttStrAllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                var sttAllSaved = context.tqqstatus.Where(a => a.StatusDescription == sttStrAllSaved).FirstOrDefault();

                var sttStrInProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var sttInProcess = context.tqqstatus.Where(a => a.StatusDescription == sttStrInProcess).FirstOrDefault();

                // The transition check runs only when both Generated and Inactive rows exist;
                // otherwise the status is left unchanged and only the audit fields are saved.
                if (sttGenerated != null && sttInactive != null)
                {
                    // Views with IsCreatedView true may be activated from Generated or Inactive;
                    // any other IsCreatedView value allows InProcess, AllSaved or Inactive. For
                    // example, a created view in AllSaved, or a non-created view in Generated,
                    // returns false unsaved.
                    if (((item.StatusId == sttGenerated.StatusId || item.StatusId == sttInactive.StatusId) && item.IsCreatedView == true) || (item.IsCreatedView != true && (item.StatusId == sttInProcess.StatusId || item.StatusId == sttAllSaved.StatusId || item.StatusId == sttInactive.StatusId)))
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Active);
                        var sttActive = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (sttActive != null)
                        {
                            // The license check runs only once a transition is allowed and the
                            // Active row exists, and throws instead of returning false, so nothing
                            // is saved when the limit is reached.
                            bool isExceedMaxActiveView = LicenseHelper.IsExceedActiveView(DB.Database);
                            if (isExceedMaxActiveView == true)
                            {
                                throw new Exception("Number of active views is exceeded license limitation.");
                            }

                            item.StatusId = sttActive.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                item.ChangedBy = User.UserName;
                item.DateLastChanged = DateTime.Now;

                context.tqqsqlviews.Attach(item);
                context.Entry(item).State = System.Data.Entity.EntityState.Modified;

                result.IsSuccess = context.SaveChanges() > 0 ? true : false;

                return result;
            }
        }
        #endregion

        /// <summary>
        /// Recomputes a view's saved status from its tables and columns, setting AllSaved or
        /// InProcess, and saves the change.
        /// </summary>
        private BooleanViewModel SaveAllViewMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var User = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (User == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var DB = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (DB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var itemQueryable = (from i in context.tqqsqlviews where i.SQLViewId == model.SQLViewId select i);

                if (itemQueryable == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var item = itemQueryable.FirstOrDefault();
                if (item == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var result = new BooleanViewModel(false);

                // Only the timestamp is stamped here; ChangedBy keeps its previous value.
                item.DateLastChanged = DateTime.Now;

                // Unlike cloning, conditions are not required here: a view with at least one table
                // and one column becomes AllSaved, for example 1 table, 3 columns and 0
                // conditions. If either collection is empty, the view becomes InProcess.
                if (item.tqqsqlviewtables.Count > 0 && item.tqqsqlviewcolumns.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var sttAllSaved = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttAllSaved != null)
                    {
                        item.StatusId = sttAllSaved.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var sttInProcess = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttInProcess != null)
                    {
                        item.StatusId = sttInProcess.StatusId;
                    }
                }

                context.tqqsqlviews.Attach(item);
                context.Entry(item).State = System.Data.Entity.EntityState.Modified;

                result.IsSuccess = context.SaveChanges() > 0 ? true : false;

                return result;
            }
        }
        #endregion
    }
}
