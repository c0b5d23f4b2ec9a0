/*
 * Gates cloning and exporting of views and queries behind a SettingsAdmin role check at Use level,
 * then does the MySQL-specific work. Export looks up each requested view and sorts it into created
 * or imported. It fetches full details for views and queries through the view and query
 * repositories, then returns the bundle as a base64 JSON file. Cloning runs the view clone and
 * then the query clone, sharing one log builder. It turns each source-to-target id map into named
 * result rows. Each database access opens its own context from the factory and disposes it when
 * done.
 */
using log4net;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.MySQLContext;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepositoryMySQL : CommonRepositoryBase
    {
        private IManageViewRepository _manageViewRepository;
        private IManageQueryRepository _manageQueryRepository;
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;
        private IUtilityWrapper _utilityWrapper;
        private readonly IQueryExecutor _executor;
        private static readonly ILog _log = LogManager.GetLogger(typeof(CommonRepositoryMySQL));
        /// <summary>
        /// Both repositories are resolved from the factory once, here, and reused for every call on
        /// this instance.
        /// </summary>
        public CommonRepositoryMySQL(IRepositoryResolveFactory repository, IMySQLEQQDbContext mySQLEQQDbContext, IUtilityWrapper utilityWrapper, IQueryExecutor executor)
        {
            _manageViewRepository = repository.ResolveManageViewRepository();
            _manageQueryRepository = repository.ResolveManageQueryRepository();
            _mySQLEQQDbContext = mySQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
            _executor = executor;
        }

        /// <summary>
        /// The source and target ids are compared before the role check. A request with equal ids
        /// therefore fails with the "different from target" message even when the user lacks the
        /// role.
        /// </summary>
        public override CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDB(CloneDataFromDBToDBBindingModel model, string userId)
        {
            if (model.SourceDatabaseId == model.TargetDatabaseId)
            {
                throw new Exception("Source database must be different from target!");
            }

            var role = Constants.EQQRole.SettingsAdmin;
            var level = Constants.EQQPermissionLevel.Use;
            // When the check fails, a plain Exception is thrown whose message joins the role's
            // enum description and the level name, giving "Requires role level '<description> -
            // Use' for this action."
            var isCanEdit = _utilityWrapper.VerifyUserRole(userId, role, level);
            if (!isCanEdit)
            {
                var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), level.ToString());
                throw new Exception(message);
            }
            return CloneDataFromDBToDBMySQL(model, userId);
        }

        /// <summary>
        /// Uses the same role gate as cloning but has no source and target comparison. The export
        /// itself is delegated only after the check passes.
        /// </summary>
        public override ExportViewsAndQueriesViewModel ExportViewsAndQueries(ExportViewsAndQueriesBindingModel model, string userId)
        {
            var role = Constants.EQQRole.SettingsAdmin;
            var level = Constants.EQQPermissionLevel.Use;
            var isCanEdit = _utilityWrapper.VerifyUserRole(userId, role, level);
            if (!isCanEdit)
            {
                var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), level.ToString());
                throw new Exception(message);
            }
            return ExportViewsAndQueriesMySQL(model, userId);
        }

        /// <summary>
        /// The user is accepted when any row in the users table has this id. If none does,
        /// UnauthorizedAccessException is thrown.
        /// </summary>
        public override void ValidateUser(string userId)
        {
            using (var db = _mySQLEQQDbContext.Create())
            {
                var user = db.tqqaspnetusers.Any(s => s.Id == userId);
                if (!user)
                    throw new UnauthorizedAccessException();
            }
        }

        /// <summary>
        /// This method does no role check of its own; the gate lives in ExportViewsAndQueries.
        /// </summary>
        public ExportViewsAndQueriesViewModel ExportViewsAndQueriesMySQL(ExportViewsAndQueriesBindingModel model, string userId)
        {
            List<GetCreatedViewDetailViewModel> ListCreatedViews = new List<GetCreatedViewDetailViewModel>();
            List<GetImportedViewDetailViewModel> ListImportedViews = new List<GetImportedViewDetailViewModel>();
            List<GetCreatedQueryDetailViewModel> ListQueries = new List<GetCreatedQueryDetailViewModel>();

            ExportViewsAndQueriesViewModel result = new ExportViewsAndQueriesViewModel();
            try
            {
                string userName = string.Empty;
                using (var db = _mySQLEQQDbContext.Create())
                {
                    var user = db.tqqaspnetusers.Where(s => s.Id == userId).FirstOrDefault();
                    userName = user.UserName;
                    // Only view ids that exist in the table produce rows, so unknown ids in
                    // ViewIds are dropped without error.
                    var ListViews = db.tqqsqlviews.Where(s => model.ViewIds.Contains(s.SQLViewId)).ToList();
                    foreach (var item in ListViews)
                    {
                        // A view whose IsCreatedView is null or false goes to the imported list.
                        // Only an explicit true selects the created-view detail.
                        if (item.IsCreatedView.HasValue && item.IsCreatedView.Value)
                        {
                            var view = _manageViewRepository.GetDetailCreatedView(item.SQLViewId, new CommonEQQRequestModel() { DatabaseId = model.DatabaseId }, userId);
                            ListCreatedViews.Add(view);
                        }
                        else
                        {
                            var view = _manageViewRepository.GetDetailImportedView(item.SQLViewId, new CommonEQQRequestModel() { DatabaseId = model.DatabaseId }, userId);
                            ListImportedViews.Add(view);
                        }
                    }

                    // Query ids are passed straight to the query repository without a table
                    // lookup. A duplicated id therefore yields a duplicated entry in ListQueries.
                    foreach (var item in model.QueryIds)
                    {
                        var createdQuery = _manageQueryRepository.GetDetailCreatedQuery(item, new CommonEQQRequestModel() { DatabaseId = model.DatabaseId }, userId);
                        ListQueries.Add(createdQuery);
                    }
                }

                // An ExpandoObject serializes as a JSON object whose keys are the assigned
                // property names: ListCreatedViews, ListImportedViews and ListQueries.
                dynamic ExportData = new System.Dynamic.ExpandoObject();
                ExportData.ListCreatedViews = ListCreatedViews;
                ExportData.ListImportedViews = ListImportedViews;
                ExportData.ListQueries = ListQueries;

                string ExportJson = Newtonsoft.Json.JsonConvert.SerializeObject(ExportData);

                result.IsSucess = true;
                // The JSON text is UTF-8 encoded and then base64 encoded, so FileData is plain
                // ASCII suitable for a JSON response.
                result.FileData = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ExportJson));
                result.FileType = "application/json";
                // The name uses local time with the 12-hour "hh" specifier and no AM/PM marker. As
                // an example, 15:05:09 is written as 03_05_09.
                result.FileName = string.Format("EQQ_Export_{0}_by_{1}.json", System.DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss"), userName);
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Views are cloned before queries. The same StringBuilder is passed by ref to both steps,
        /// so the final log holds the view entries first. Each step returns a map from source id to
        /// target id, where the target is null when no clone was produced.
        /// </summary>
        private CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDBMySQL(CloneDataFromDBToDBBindingModel model, string userId)
        {
            StringBuilder log = new StringBuilder();
            Dictionary<int, int?> cloneViews = CloneViewsFromDBToDBMySQL(model, userId, ref log);
            Dictionary<int, int?> cloneQueries = CloneQueriesFromDBToDBMySQL(model, userId, ref log);

            CloneDataFromRDBMSToRDBMSViewMode result = new CloneDataFromRDBMSToRDBMSViewMode
            {
                IsSucess = true
            };

            using (var db = _mySQLEQQDbContext.Create())
            {
                result.Views = new List<CloneResultItem>();
                result.Queries = new List<CloneResultItem>();
                foreach (var sourceId in cloneViews.Keys)
                {
                    var newMappingView = new CloneResultItem();
                    // The source name comes from the view table by id. It is null if that row is
                    // not found.
                    var source = db.tqqsqlviews.Where(s => s.SQLViewId == sourceId).Select(s => s.SQLName).FirstOrDefault();
                    newMappingView.Source = source;
                    // Status 1 marks a source that received a target, and its Target holds the
                    // target view's SQLName. Status 0 marks a source with no target, and its
                    // Target is null.
                    if (cloneViews[sourceId].HasValue)
                    {
                        var targetId = cloneViews[sourceId].Value;
                        var target = db.tqqsqlviews.Where(s => s.SQLViewId == targetId).Select(s => s.SQLName).FirstOrDefault();
                        newMappingView.Target = target;
                        newMappingView.Status = 1;
                    }
                    else
                    {
                        newMappingView.Target = null;
                        newMappingView.Status = 0;
                    }
                    result.Views.Add(newMappingView);
                }

                // Queries follow the same mapping as views, but read names from the exec table's
                // ProcName column.
                foreach (var sourceId in cloneQueries.Keys)
                {
                    var newMappingView = new CloneResultItem();
                    var source = db.tqqsqlexecs.Where(s => s.SQLExecId == sourceId).Select(s => s.ProcName).FirstOrDefault();
                    newMappingView.Source = source;
                    if (cloneQueries[sourceId].HasValue)
                    {
                        var targetId = cloneQueries[sourceId].Value;
                        var target = db.tqqsqlexecs.Where(s => s.SQLExecId == targetId).Select(s => s.ProcName).FirstOrDefault();
                        newMappingView.Target = target;
                        newMappingView.Status = 1;
                    }
                    else
                    {
                        newMappingView.Target = null;
                        newMappingView.Status = 0;
                    }
                    result.Queries.Add(newMappingView);
                }
            }
            // The log is read only after both clone steps have appended to it.
            result.Log = log.ToString();
            return result;
        }
    }
}
