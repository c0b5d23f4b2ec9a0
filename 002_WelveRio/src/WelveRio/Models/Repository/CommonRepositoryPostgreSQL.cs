/*
 * Implements the PostgreSQL side of the admin operations that export and clone saved views and
 * queries, plus a check that a user exists. Both public overrides first confirm the caller holds
 * the SettingsAdmin role at Use level and then hand off to a PostgreSQL-specific method. Export
 * fetches view and query details through the resolved view and query repositories and packs them
 * into one Base64-encoded JSON file. Cloning runs the view clone, then the query clone, with both
 * writing to one shared log, and then reads names back to build a per-item report. Each database
 * access opens a new context from the injected factory and disposes it when its block ends.
 */
using AutoMapper;
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Net.Http.Headers;

namespace WelveRio.Models.Repository {
    public partial class CommonRepositoryPostgreSQL : CommonRepositoryBase {
        /// <summary>
        /// Resolved once in the constructor from the factory. Export uses it to fetch the full
        /// details of each selected view.
        /// </summary>
        private IManageViewRepository _manageViewRepository;
        private IManageQueryRepository _manageQueryRepository;
        private readonly IUtilityWrapper _utilityWrapper;
        /// <summary>
        /// Used as a factory: each operation calls Create inside a using block, so no context
        /// outlives a single method call.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        private readonly IQueryExecutor _executor;
        public CommonRepositoryPostgreSQL(
            IRepositoryResolveFactory repository,
            IUtilityWrapper utilityWrapper,
            IPostgreSQLEQQDbContext postgreSQLEQQDbContext,
            IQueryExecutor executor) {

            _manageViewRepository = repository.ResolveManageViewRepository();
            _manageQueryRepository = repository.ResolveManageQueryRepository();
            _utilityWrapper = utilityWrapper;
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _executor = executor;
        }

        public override CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDB(CloneDataFromDBToDBBindingModel model, string userId) {
            // This runs before the role check, so identical ids throw even for an authorized user.
            // For example, source 5 and target 5 fail here without touching the database.
            if (model.SourceDatabaseId == model.TargetDatabaseId) {
                throw new Exception("Source database must be different from target!");
            }
            var role = Constants.EQQRole.SettingsAdmin;
            var permission = Constants.EQQPermissionLevel.Use;
            // When the check is false, the thrown message names the role's enum description and
            // the permission, and no cloning happens.
            var isVerify = _utilityWrapper.VerifyUserRole(userId, role, permission);
            if (!isVerify) {
                var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permission.ToString());
                throw new Exception(message);
            }

            return CloneDataFromDBToDBPostgreSQL(model, userId);
        }

        public override ExportViewsAndQueriesViewModel ExportViewsAndQueries(ExportViewsAndQueriesBindingModel model, string userId) {
            var role = Constants.EQQRole.SettingsAdmin;
            var permission = Constants.EQQPermissionLevel.Use;
            // This is the same gate as the clone path, so the export body runs only after the
            // check passes.
            var isVerify = _utilityWrapper.VerifyUserRole(userId, role, permission);
            if (!isVerify) {
                var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permission.ToString());
                throw new Exception(message);
            }

            return ExportViewsAndQueriesPostgreSQL(model, userId);
        }

        public override void ValidateUser(string userId) {
            using (var dbContext = _postgreSQLEQQDbContext.Create()) {
                // An id with no matching user row throws UnauthorizedAccessException. A match
                // returns with no value.
                if (!dbContext.tQQAspNetUsers.Any(s => s.Id == userId))
                    throw new UnauthorizedAccessException();
            }
        }

        #region PostgreSQL
        /// <summary>
        /// View ids are resolved against tQQSQLViews first, so ids with no row are skipped. Query
        /// ids go straight to the query repository without a lookup. The three result lists are
        /// then serialized together.
        /// </summary>
        public ExportViewsAndQueriesViewModel ExportViewsAndQueriesPostgreSQL(ExportViewsAndQueriesBindingModel model, string userId) {
            try {
                var listCreatedViews = new List<GetCreatedViewDetailViewModel>();
                var listImportedViews = new List<GetImportedViewDetailViewModel>();
                var listQueries = new List<GetCreatedQueryDetailViewModel>();

                var response = new ExportViewsAndQueriesViewModel();
                var userName = string.Empty;

                // Get views and queries.
                using (var dbContext = _postgreSQLEQQDbContext.Create()) {
                    // userId must match a user row. Otherwise FirstOrDefault yields null and
                    // reading UserName on the next line throws.
                    var user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId).FirstOrDefault();
                    userName = user.UserName;

                    var views = dbContext.tQQSQLViews
                        .Where(s => model.ViewIds.Contains(s.SQLViewId))
                        .ToList();

                    // Create or import views results.
                    foreach (var view in views) {
                        // IsCreatedView is nullable, and both null and false take the
                        // imported-view branch.
                        if (view.IsCreatedView != null
                        && view.IsCreatedView.Value) {
                            var getCreatedView = _manageViewRepository.GetDetailCreatedView(
                                view.SQLViewId,
                                new CommonEQQRequestModel { DatabaseId = model.DatabaseId },
                                userId);

                            listCreatedViews.Add(getCreatedView);
                        } else {
                            var getImportedView = _manageViewRepository.GetDetailImportedView(
                                view.SQLViewId,
                                new CommonEQQRequestModel { DatabaseId = model.DatabaseId },
                                userId);

                            listImportedViews.Add(getImportedView);
                        }
                    }

                    // Queries results.
                    foreach (var id in model.QueryIds) {
                        // Each query id is fetched in the order the model lists it, and a
                        // duplicate id adds the same query twice.
                        var query = _manageQueryRepository.GetDetailCreatedQuery(id,
                            new CommonEQQRequestModel { DatabaseId = model.DatabaseId },
                            userId);

                        listQueries.Add(query);
                    }
                }

                // Combine the results into single JSON for download.
                dynamic json = new ExpandoObject();
                json.ListCreatedViews = listCreatedViews;
                json.ListImportedViews = listImportedViews;
                json.ListQueries = listQueries;

                var serializedJSON = JsonConvert.SerializeObject(json);
                response.IsSucess = true;
                // The JSON text becomes UTF-8 bytes and then Base64. For example, "{}" gives bytes
                // 7B 7D and Base64 "e30=".
                response.FileData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(serializedJSON));
                response.FileType = "application/json";
                // The file name embeds the local time and the user name read earlier. It needs
                // that user lookup to have succeeded.
                response.FileName = string.Format("EQQ_Export_{0}_by_{1}.json", DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss"), userName);

                return response;
            } catch (Exception) {
                throw;
            }
        }

        private CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDBPostgreSQL(CloneDataFromDBToDBBindingModel model, string userId) {
            var log = new StringBuilder();
            // Key: sourceServerPreviousId, Value: targetId
            var clonedViews = CloneViewsFromDBToDBPostgreSQL(model, userId, ref log); 
            // This call comes after the view clone and shares the same StringBuilder by ref.
            // Entries written during the view clone therefore come before those from the query
            // clone.
            var clonedQueries = CloneQueriesFromDBToDBPostgreSQL(model, userId, ref log);

            var response = new CloneDataFromRDBMSToRDBMSViewMode {
                IsSucess = true,
            };

            using (var dbContext = _postgreSQLEQQDbContext.Create()) {
                response.Views = new List<CloneResultItem>();
                response.Queries = new List<CloneResultItem>();

                // Each key yields one result item. The source name is read by id with
                // FirstOrDefault, so a missing source row leaves Source null.
                foreach (var sourceId in clonedViews.Keys) {
                    var viewResult = new CloneResultItem();
                    var source = dbContext.tQQSQLViews
                        .Where(s => s.SQLViewId == sourceId)
                        .Select(s => s.SQLName)
                        .FirstOrDefault();

                    viewResult.Source = source;

                    // A non-null value is looked up for the target's name and gets Status 1. A
                    // null value gets Status 0 and no Target. For example, the map {12: 40, 13:
                    // null} yields item 12 with view 40's name and Status 1, and item 13 with
                    // Status 0.
                    if (clonedViews[sourceId] != null) {
                        var targetId = clonedViews[sourceId].Value;
                        var target = dbContext.tQQSQLViews
                            .Where(s => s.SQLViewId == targetId)
                            .Select(s => s.SQLName)
                            .FirstOrDefault();

                        viewResult.Target = target;
                        viewResult.Status = 1;
                    } else {
                        viewResult.Target = null;
                        viewResult.Status = 0; // Error 
                    }
                    response.Views.Add(viewResult);
                }

                // Queries follow the same pattern, but read tQQSQLExecs and report ProcName
                // instead of SQLName.
                foreach (var sourceId in clonedQueries.Keys) {
                    var queryResult = new CloneResultItem();
                    var source = dbContext.tQQSQLExecs
                        .Where(s => s.SQLExecId == sourceId)
                        .Select(s => s.ProcName)
                        .FirstOrDefault();

                    queryResult.Source = source;

                    if (clonedQueries[sourceId] != null) {
                        var targetId = clonedQueries[sourceId].Value;
                        var target = dbContext.tQQSQLExecs
                            .Where(s => s.SQLExecId == targetId)
                            .Select(s => s.ProcName)
                            .FirstOrDefault();

                        queryResult.Target = target;
                        queryResult.Status = 1;
                    } else {
                        queryResult.Target = null;
                        queryResult.Status = 0; // Error 
                    }
                    response.Queries.Add(queryResult);
                }
            }

            // Log errors.
            response.Log = log.ToString(); 

            // IsSucess stays true even when items have Status 0. Per-item failures show up only
            // through each Status and the Log text.
            return response;
        }
        #endregion
    }
}
