/*
 * Loads a SQL Server view on behalf of an active user and an active database, then tests it,
 * clones it or voids it. Each operation opens its own context and calls one shared lookup helper
 * first, which throws on an inactive user, an inactive database or an unknown view. Testing runs
 * the stored procedure pQQTestView on the context's connection. Cloning loads the view untracked
 * with its child rows and adds it back as a new entity under a new name. Voiding moves the view's
 * status to Void and stamps who changed it.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    // The SQL Server bodies of TestView, CloneView and VoidView.
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns the view and, through user, the checked user; a user whose LockoutEnabled is
        /// true is rejected like an unknown Id.
        /// </summary>
        private tQQSQLView GetViewOfActiveUserAndDatabase(SQLServerEQQueryEntities context, string userId, int databaseId, int viewId, bool tracking, out tQQAspNetUser user)
        {
            user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
            if (user == null)
                throw new Exception("User Id is not found or inactive.");
            if (!context.tQQDatabases.Any(s => s.DatabaseId == databaseId && s.IsActive))
                throw new Exception("Database Id is not found or inactive.");

            // Only the untracked branch includes the tables, columns, conditions and joins; the
            // tracked branch queries the view set with no includes.
            IQueryable<tQQSQLView> views = tracking ? context.tQQSQLViews : context.tQQSQLViews.AsNoTracking()
                .Include(i => i.tQQSQLViewColumns).Include(i => i.tQQSQLViewConditions).Include(i => i.tQQSQLViewJoinColumns).Include(i => i.tQQSQLViewTables);
            tQQSQLView view = views.Where(s => s.SQLViewId == viewId).FirstOrDefault();
            if (view == null)
                throw new Exception(string.Format("{0} is not found.", "View"));
            return view;
        }

        /// <summary>
        /// Run the generated view through pQQTestView (the rows of the page asked for, then the total).
        /// </summary>
        private async Task<ViewResultViewModel> GetTestViewResultMSSQL(TestViewBindingModel model, string userId, CancellationToken cancellationToken, string formatDateTime = null)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                // The tracked load is enough here, since only ViewName and SQLName are read; the
                // user is not needed.
                tQQSQLView view = GetViewOfActiveUserAndDatabase(context, userId, model.DatabaseId, model.Id, true, out _);
                // SQLName goes first, followed by the caller's parameters in their given order.
                EQQParameter sqlName = new EQQParameter { ParameterName = "SQLName", Value = view.SQLName };
                UseQueryResultViewModel rows = await ProcedureResultReader.ReadAsync(context.Database.Connection, "pQQTestView", new[] { sqlName }.Concat(model.EQQParameters), cancellationToken, formatDateTime);
                return new ViewResultViewModel { ViewName = view.ViewName, Data = rows.Data, TotalItems = rows.TotalItems };
            }
        }

        /// <summary>
        /// Copy a view with its tables, columns, conditions and joins under a new name ("... - Copy n"); all saved when it has all three parts.
        /// </summary>
        private CloneCreatedViewViewModel CloneViewMSSQL(CloneCreatedViewBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                // The untracked load with includes gives a detached copy of the view with its
                // child rows, which the Count checks below read.
                tQQSQLView view = GetViewOfActiveUserAndDatabase(context, userId, model.DatabaseId, model.SQLViewId, false, out tQQAspNetUser user);
                // The new name is built before SQLName, because the technical name is derived from
                // it.
                view.ViewName = GetCloneViewName(view.ViewName, view.SQLName);
                view.SQLName = GetTechnicalName(view.ViewName, view.SQLCatalog);
                view.CreatedBy = view.ChangedBy = user.UserName;
                view.DateCreated = view.DateLastChanged = DateTime.Now;

                string status = Utility.GetEnumDescription(view.tQQSQLViewTables.Count > 0 && view.tQQSQLViewColumns.Count > 0 && view.tQQSQLViewConditions.Count > 0 ? Constants.Status.AllSaved : Constants.Status.InProcess);
                tQQStatu statusObj = context.tQQStatus.Where(a => a.StatusDescription == status).FirstOrDefault();
                if (statusObj != null)
                    view.StatusId = statusObj.StatusId;

                // Because the graph is not tracked, Add marks the view and its included child rows
                // as new, so SaveChanges inserts a copy and leaves the source view unchanged.
                context.tQQSQLViews.Add(view);
                context.SaveChanges();
                // The SQLViewId returned is the one the view holds after SaveChanges.
                return new CloneCreatedViewViewModel { SQLViewId = view.SQLViewId };
            }
        }

        /// <summary>
        /// Void a view that is at least in process; a view before that stays as it is (IsSuccess false).
        /// </summary>
        private BooleanViewModel VoidViewMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                // Tracked, so the status and audit changes below are saved by SaveChanges.
                tQQSQLView view = GetViewOfActiveUserAndDatabase(context, userId, model.DatabaseId, model.SQLViewId, true, out tQQAspNetUser user);
                string inProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                string voided = Utility.GetEnumDescription(Constants.Status.Void);
                tQQStatu statusInProcess = context.tQQStatus.Where(a => a.StatusDescription == inProcess).FirstOrDefault();
                // Status ids are compared by value: with InProcess at id 2, a view at id 1 is left
                // as it is and false is returned without saving.
                if (statusInProcess != null && view.StatusId < statusInProcess.StatusId)
                    return new BooleanViewModel(false);
                tQQStatu statusVoid = context.tQQStatus.Where(a => a.StatusDescription == voided).FirstOrDefault();
                // Without both status rows the status stays, but the audit fields below are still
                // saved.
                if (statusInProcess != null && statusVoid != null)
                    view.StatusId = statusVoid.StatusId;

                view.ChangedBy = user.UserName;
                view.DateLastChanged = DateTime.Now;
                // Success means at least one row was written.
                return new BooleanViewModel(context.SaveChanges() > 0);
            }
        }
    }
}
