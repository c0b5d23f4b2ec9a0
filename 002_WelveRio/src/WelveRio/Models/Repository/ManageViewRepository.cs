/*
 * Applies SQL Server–side lifecycle operations to saved views: copying a view definition, and
 * moving a view's status to void, inactive, active, or all-saved/in-process. Each method opens its
 * own SQLServerEQQueryEntities context. It first requires a user whose LockoutEnabled is false and
 * an active database, then loads the view by SQLViewId, throwing when any of these is missing.
 * Status decisions compare the view's StatusId with ids looked up in tQQStatus by the description
 * of a Constants.Status value, so those rows must exist with matching descriptions. The
 * status-change methods return false untouched when the current status forbids the move; otherwise
 * they report whether SaveChanges wrote a row.
 */
using AutoMapper;
using WelveRio.DatabaseQueryHelpers;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.DataManagement;
using WelveRio.Models.EntityModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepository : Models.IRepository.IManageViewRepository
    {
        /// <summary>
        /// Copies the view with its child rows under a new name and returns the new view's id.
        /// </summary>
        private CloneCreatedViewViewModel CloneViewMSSQL(CloneCreatedViewBindingModel model, string userId)
        {
            using (var context = new SQLServerEQQueryEntities())
            {
                // A user counts as usable only when LockoutEnabled is false; every method here
                // starts with this same check.
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                // The database row is only checked for existence and activity here; nothing from
                // it is used later in the clone.
                var db = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");

                // AsNoTracking plus the four Includes give a detached graph of the view with its
                // tables, columns, conditions and join columns. Adding that graph later inserts it
                // as new rows instead of updating the source.
                var queryView = context.tQQSQLViews.AsNoTracking().Include(i => i.tQQSQLViewColumns).Include(i => i.tQQSQLViewConditions).Include(i => i.tQQSQLViewJoinColumns)
                    .Include(i => i.tQQSQLViewTables).Where(s => s.SQLViewId == model.SQLViewId);

                var qView = queryView.FirstOrDefault();
                if (qView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                // ViewName is rewritten first because the technical name is built from the new
                // ViewName. The clone-name call still sees the source SQLName because SQLName is
                // overwritten only on the next line.
                qView.ViewName = GetCloneViewName(qView.ViewName, qView.SQLName);
                qView.SQLName = GetTechnicalName(qView.ViewName, qView.SQLCatalog);

                // AllSaved needs all three collections to be non-empty; join columns are not
                // counted. For example, a source with 2 tables, 5 columns and 0 conditions gives
                // an InProcess clone. If the wanted status row is not found, the clone keeps the
                // source view's StatusId.
                if (qView.tQQSQLViewTables.Count > 0 && qView.tQQSQLViewColumns.Count > 0 && qView.tQQSQLViewConditions.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved); ;
                    var statusAllSaved = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (statusAllSaved != null)
                    {
                        qView.StatusId = statusAllSaved.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess); ;
                    var statusInProcess = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (statusInProcess != null)
                    {
                        qView.StatusId = statusInProcess.StatusId;
                    }
                }


                // Add puts the view and every child reachable through its navigation collections
                // into the Added state, so one SaveChanges inserts the whole copy.
                context.tQQSQLViews.Add(qView);
                context.SaveChanges();

                // The id is read after SaveChanges, so it is the value the context holds for the
                // inserted row.
                CloneCreatedViewViewModel res = new CloneCreatedViewViewModel()
                {
                    SQLViewId = qView.SQLViewId
                };

                return res;
            }
        }

        /// <summary>
        /// Sets the view to Void when its current status id is at or above InProcess; returns false
        /// without saving otherwise.
        /// </summary>
        private BooleanViewModel VoidViewMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = new SQLServerEQQueryEntities())
            {
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");

                var queryView = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (queryView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                var qView = queryView.FirstOrDefault();
                if (qView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                // Starts as false so every early return reports failure.
                BooleanViewModel result = new BooleanViewModel(false);

                var sttStrProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var statusProcess = context.tQQStatus.Where(a => a.StatusDescription == sttStrProcess).FirstOrDefault();
                // When no InProcess row is found, the status check is skipped entirely and the
                // view is still saved with only ChangedBy and DateLastChanged changed.
                if (statusProcess != null)
                {
                    // This relies on the numeric order of status ids. With InProcess at id 2, a
                    // view at 3 is voided, while a view at 1 returns false and nothing is written.
                    if (qView.StatusId >= statusProcess.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Void);
                        var statusVoid = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        // A missing Void row leaves the status as it was, but the audit fields
                        // below are still saved.
                        if (statusVoid != null)
                        {
                            qView.StatusId = statusVoid.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                qView.ChangedBy = user.UserName;
                qView.DateLastChanged = DateTime.Now;

                // The view is already tracked from the query above. Setting the state to Modified
                // flags every property, so the update writes all columns of the row, not just the
                // changed ones.
                context.tQQSQLViews.Attach(qView);
                context.Entry(qView).State = EntityState.Modified;
                // IsSuccess is true only when SaveChanges reports at least one affected row.
                result.IsSuccess = context.SaveChanges() > 0;

                return result;
            }
        }

        /// <summary>
        /// Moves a view from Active to Inactive. Any other current status returns false with
        /// nothing saved.
        /// </summary>
        private BooleanViewModel InactivateViewMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = new SQLServerEQQueryEntities())
            {
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");

                var queryView = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (queryView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                var qView = queryView.FirstOrDefault();
                if (qView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                BooleanViewModel result = new BooleanViewModel(false);

                var sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
                var statusActive = context.tQQStatus.Where(a => a.StatusDescription == sttStrAct).FirstOrDefault();

                // If the Active row is not found, no status check or change happens, and only the
                // audit fields are saved.
                if (statusActive != null)
                {
                    // Unlike voiding, this is an exact match, so only Active views can be
                    // inactivated.
                    if (qView.StatusId == statusActive.StatusId)
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
                        var statusInact = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        // A missing Inactive row leaves the status unchanged, and the save still
                        // proceeds.
                        if (statusInact != null)
                        {
                            qView.StatusId = statusInact.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                qView.ChangedBy = user.UserName;
                qView.DateLastChanged = DateTime.Now;

                context.tQQSQLViews.Attach(qView);
                context.Entry(qView).State = EntityState.Modified;
                result.IsSuccess = context.SaveChanges() > 0;

                return result;
            }
        }

        /// <summary>
        /// Sets a view to Active when its current status and IsCreatedView flag allow it, after
        /// checking the license limit for the database.
        /// </summary>
        private BooleanViewModel ActivateViewMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = new SQLServerEQQueryEntities())
            {
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");

                var queryView = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (queryView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                var qView = queryView.FirstOrDefault();
                if (qView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                BooleanViewModel result = new BooleanViewModel(false);

                // All four status rows are looked up up front because the rule below compares
                // against several of them at once.
                var sttStrGen = Utility.GetEnumDescription(Constants.Status.Generated);
                var statusGenerated = context.tQQStatus.Where(a => a.StatusDescription == sttStrGen).FirstOrDefault();

                var sttStrInact = Utility.GetEnumDescription(Constants.Status.Inactive);
                var statusInact = context.tQQStatus.Where(a => a.StatusDescription == sttStrInact).FirstOrDefault();

                var sttStrAllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                var statusAllSaved = context.tQQStatus.Where(a => a.StatusDescription == sttStrAllSaved).FirstOrDefault();

                var sttStrInProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var statusInProcess = context.tQQStatus.Where(a => a.StatusDescription == sttStrInProcess).FirstOrDefault();

                // Only the Generated and Inactive rows are required here; when either is missing,
                // the rule is skipped and only the audit fields are saved.
                if (statusGenerated != null && statusInact != null)
                {
                    // Created views (IsCreatedView true) may be activated from Generated or
                    // Inactive. Other views, including those with a null flag since
                    // GetValueOrDefault yields false, may be activated from InProcess, AllSaved or
                    // Inactive. For example, a non-created view in Generated falls to the else
                    // branch and returns false.
                    if (((qView.StatusId == statusGenerated.StatusId || qView.StatusId == statusInact.StatusId) && qView.IsCreatedView.GetValueOrDefault()) ||
                        (!qView.IsCreatedView.GetValueOrDefault() && (qView.StatusId == statusInProcess.StatusId || qView.StatusId == statusAllSaved.StatusId ||
                        qView.StatusId == statusInact.StatusId)))
                    {
                        var sttStr = Utility.GetEnumDescription(Constants.Status.Active);
                        var statusToActive = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();

                        if (statusToActive != null)
                        {
                            // The license check runs before StatusId is changed. An exceeded limit
                            // therefore throws with nothing written, and the caller receives the
                            // exception rather than a false result.
                            var limitViews = LicenseHelper.IsExceedActiveView(db.Database);
                            if (limitViews)
                            {
                                throw new Exception("Number of active views is exceeded license limitation.");
                            }

                            qView.StatusId = statusToActive.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                qView.ChangedBy = user.UserName;
                qView.DateLastChanged = DateTime.Now;

                context.tQQSQLViews.Attach(qView);
                context.Entry(qView).State = EntityState.Modified;
                result.IsSuccess = context.SaveChanges() > 0;

                return result;
            }
        }

        /// <summary>
        /// Sets the view to AllSaved or InProcess depending on whether it has tables and columns,
        /// and saves it.
        /// </summary>
        private BooleanViewModel SaveAllViewMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = new SQLServerEQQueryEntities())
            {
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");

                var queryView = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (queryView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                var qView = queryView.FirstOrDefault();
                if (qView == null)
                    throw new Exception(string.Format("{0} is not found.", "View"));

                BooleanViewModel result = new BooleanViewModel(false);
                // Only DateLastChanged is stamped here; ChangedBy is left as it was, unlike the
                // other status methods.
                qView.DateLastChanged = DateTime.Now;

                // Only tables and columns decide the status; conditions are not required, unlike
                // in the clone. A view with 1 table and 0 columns becomes InProcess.
                if (qView.tQQSQLViewTables.Count > 0 && qView.tQQSQLViewColumns.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved); ;
                    var statusAllSaved = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    // If the status row is not found, StatusId stays unchanged while the timestamp
                    // is still saved.
                    if (statusAllSaved != null)
                    {
                        qView.StatusId = statusAllSaved.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess); ;
                    var statusInProcess = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (statusInProcess != null)
                    {
                        qView.StatusId = statusInProcess.StatusId;
                    }
                }

                // As in the other methods, marking the entity Modified writes every column, so
                // SaveChanges reports a row even when the status did not change.
                context.tQQSQLViews.Attach(qView);
                context.Entry(qView).State = EntityState.Modified;
                result.IsSuccess = context.SaveChanges() > 0;

                return result;
            }
        }
    }
}
