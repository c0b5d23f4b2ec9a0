/*
 * Serves the settings-administration features: cloning views and queries from one database to
 * another, exporting views and queries, reporting application version and license details, and
 * reading the newest blog posts. The clone and export entry points first require the caller to
 * hold the SettingsAdmin role at Use level. They then pick the SQL Server or MySQL implementation
 * from the static ConnectionSQLModel.DBSystem, and any other system value throws
 * NotImplementedException. The SQL Server clone copies views, then queries, writing to one shared
 * log. It then turns the returned id mappings into name-based result rows. App info is built once
 * and then served from a cache under a fixed key.
 */
using System;
using System.Collections.Generic;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System.Data;
using System.Linq;
using log4net;
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using WelveRio.Models.DataControllerModels;
using AutoMapper;
using System.Xml.Serialization;
using System.IO;
using RestSharp;
using static WelveRio.Helpers.Constants;
using WelveRio.Models.ModelContexts.MySQLContext;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Reflection;
using MySql.Data.MySqlClient;
using WelveRio.Properties;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepository : ICommonRepository
    {
        private IManageViewRepository _manageViewRepository;
        private IManageQueryRepository _manageQueryRepository;

        public CommonRepository(IManageViewRepository manageViewRepository, IManageQueryRepository manageQueryRepository)
        {
            _manageViewRepository = manageViewRepository;
            _manageQueryRepository = manageQueryRepository;
        }

        /// <summary>
        /// The source and target check runs before the role check, so equal database ids are
        /// rejected with that message even for a caller who lacks the role.
        /// </summary>
        public CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDB(CloneDataFromDBToDBBindingModel model, string userId)
        {
            if (model.SourceDatabaseId == model.TargetDatabaseId)
            {
                throw new Exception("Source database must be different from target!");
            }

            EQQRole requiredRole = EQQRole.SettingsAdmin;
            EQQPermissionLevel requiredPermissionLevel = EQQPermissionLevel.Use;
            bool isValid = Utility.VerifyUserRole(userId, requiredRole, requiredPermissionLevel);
            if (!isValid)
            {
                string message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(requiredRole), requiredPermissionLevel.ToString());
                throw new Exception(message);
            }

            // The same request is handled by a separate implementation for each database system,
            // chosen from the configured system rather than from the model.
            if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
            {
                return CloneDataFromDBToDBMSSQL(model, userId);
            }
            else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
            {
                return CloneDataFromDBToDBMySQL(model, userId);
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// Uses the same SettingsAdmin/Use gate as cloning, but has no source and target check,
        /// since only one database is read.
        /// </summary>
        public ExportViewsAndQueriesViewModel ExportViewsAndQueries(ExportViewsAndQueriesBindingModel model, string userId)
        {
            EQQRole requiredRole = EQQRole.SettingsAdmin;
            EQQPermissionLevel requiredPermissionLevel = EQQPermissionLevel.Use;
            bool isValid = Utility.VerifyUserRole(userId, requiredRole, requiredPermissionLevel);
            if (!isValid)
            {
                string message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(requiredRole), requiredPermissionLevel.ToString());
                throw new Exception(message);
            }

            if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
            {
                return ExportViewsAndQueriesMSSQL(model, userId);
            }
            else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
            {
                return ExportViewsAndQueriesMySQL(model, userId);
            }
            else throw new NotImplementedException();
        }

        /// <summary>
        /// The user id is optional: a null or empty id skips validation entirely, while an unknown
        /// id throws UnauthorizedAccessException.
        /// </summary>
        public GetAppInfoViewModel GetAppInfo(string userId = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(userId))
                {
                    // Validation runs before the cache lookup, so an unknown user is refused even
                    // when app info is already cached.
                    ValidateUser(userId);
                }


                string key = "AppInfo";
                GetAppInfoViewModel appInfo = Utility.GetCache(key) as GetAppInfoViewModel;

                if (appInfo != null)
                {
                    return appInfo;
                }

                // The build date is the last write time of the executing assembly's dll under the
                // base directory's Bin folder, not a value stamped at compile time.
                string filePath = Path.GetFullPath(System.AppDomain.CurrentDomain.BaseDirectory + "\\Bin\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".dll");
                DateTime buildDate = System.IO.File.GetLastWriteTime(filePath);
                string appVersion = Settings.Default.AppVersion;
                // A version with exactly three dash-separated parts is reformatted, for example
                // "2-1-345" becomes "2.1 Build 345". Any other number of parts leaves the raw
                // setting unchanged.
                string[] ary = Settings.Default.AppVersion.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                if (ary.Length == 3)
                {
                    appVersion = string.Format("{0}.{1} Build {2}", ary[0], ary[1], ary[2]);
                }
                LicenseStatus license = LicenseHelper.GetLicenseStatusFromMachine();

                appInfo = new GetAppInfoViewModel
                {
                    AppVersion = appVersion,
                    BuiltDate = buildDate,
                    LoadLicenseStatus = license,
                    SystemServerType = ConnectionSQLModel.DBSystem.ToString()
                };

                // Because the whole model is cached, later calls return the same version, build
                // date and license status until the cache entry is dropped.
                Utility.AddCache(key, appInfo);
                return appInfo;
            }
            catch (Exception ex)
            {
                // The failure is logged under the method name and rethrown with its original stack
                // trace.
                _log.Error("GetAppInfo", ex);
                throw;
            }
        }

        /// <summary>
        /// Checks that the id exists in the users table of the active database system. For a system
        /// other than SQL Server or MySQL, no check is made and the method returns normally.
        /// </summary>
        private void ValidateUser(string userId)
        {
            if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
            {
                using (var context = new SQLServerEQQueryEntities())
                {
                    if (!context.tQQAspNetUsers.Any(s => s.Id == userId)) throw new UnauthorizedAccessException();
                }
            }
            else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
            {
                using (var context = new MySQLEQQueryEntities())
                {
                    if (!context.tqqaspnetusers.Any(s => s.Id == userId)) throw new UnauthorizedAccessException();
                }
            }
        }

        /// <summary>
        /// Fetches the RSS feed over HTTP, deserializes it into the Rss type, and returns at most
        /// the first five items after cleaning each one. The response status is not checked before
        /// its content is deserialized.
        /// </summary>
        public List<RssChanelItem> GetBlogFeed()
        {
            try
            {
                var client = new RestClient("https://blog.example/blog/rss/");
                var request = new RestRequest(Method.GET);
                IRestResponse response = client.Execute(request);

                XmlSerializer serializer = new XmlSerializer(typeof(Rss));
                using (StringReader strRdr = new StringReader(response.Content))
                {
                    var rssData = (Rss)serializer.Deserialize(strRdr);

                    List<RssChanelItem> items = new List<RssChanelItem>();
                    for (int i = 0; i < rssData.Channel.Items.Count(); i++)
                    {
                        // The loop still walks every item, but only indexes 0 to 4 are kept, so a
                        // feed of twelve items yields five and a feed of three yields three.
                        if (i < 5)
                        {
                            var rssItem = rssData.Channel.Items[i];
                            // Line breaks and tabs inside the link text are removed, and the
                            // result is trimmed.
                            rssItem.Link = rssItem.Link.Replace("\n", "").Replace("\t", "").Trim();
                            // An empty or missing creator is replaced with a fixed author name.
                            rssItem.Creator = string.IsNullOrEmpty(rssItem.Creator) ? "Jane Doe" : rssItem.Creator;
                            string format = "ddd, dd MMMM yyyy";
                            // The last nine characters are cut off, such as a space plus an
                            // hh:mm:ss time. The rest must match "ddd, dd MMMM yyyy" exactly in
                            // the invariant culture, or ParseExact throws and the whole call
                            // fails.
                            string dateStr = rssItem.PubDateStr.Substring(0, rssItem.PubDateStr.Length - 9);
                            rssItem.PubDate = DateTime.ParseExact(dateStr, format, System.Globalization.CultureInfo.InvariantCulture);
                            items.Add(rssItem);
                        }
                    }
                    return items;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Views are cloned before queries, and both steps append to the same log. Each returns a
        /// map from source id to target id, where a null target means the item was not cloned.
        /// </summary>
        private CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDBMSSQL(CloneDataFromDBToDBBindingModel model, string userId)
        {
            StringBuilder logSB = new StringBuilder();

            var viewIdMapping = CloneViewsFromDBToDBMSSQL(model, userId, ref logSB);
            var qryIdMapping = CloneQueriesFromDBToDBMSSQL(model, userId, ref logSB);

            CloneDataFromRDBMSToRDBMSViewMode result = new CloneDataFromRDBMSToRDBMSViewMode();
            // IsSucess is set to true without looking at the mappings; failures are reported per
            // item through Status instead.
            result.IsSucess = true;

            using (var context = new SQLServerEQQueryEntities())
            {
                result.Views = new List<CloneResultItem>();
                result.Queries = new List<CloneResultItem>();

                foreach (var sourceId in viewIdMapping.Keys)
                {
                    CloneResultItem item = new CloneResultItem();
                    // Each name costs one database query. A source id with no matching row gives a
                    // null name rather than an error.
                    string sourceName = context.tQQSQLViews.Where(s => s.SQLViewId == sourceId).Select(s => s.SQLName).FirstOrDefault();
                    item.Source = sourceName;
                    // Status 1 means the item was cloned and gets its target name. Status 0 means
                    // no target id was returned, and Target stays null.
                    if (viewIdMapping[sourceId].HasValue)
                    {
                        int targetId = viewIdMapping[sourceId].Value;
                        string targetName = context.tQQSQLViews.Where(s => s.SQLViewId == targetId).Select(s => s.SQLName).FirstOrDefault();
                        item.Target = targetName;
                        item.Status = 1;
                    }
                    else
                    {
                        item.Target = null;
                        item.Status = 0;
                    }
                    result.Views.Add(item);
                }

                foreach (var sourceId in qryIdMapping.Keys)
                {
                    CloneResultItem item = new CloneResultItem();
                    // Queries are named by ProcName from tQQSQLExecs, while views are named by
                    // SQLName from tQQSQLViews.
                    string sourceName = context.tQQSQLExecs.Where(s => s.SQLExecId == sourceId).Select(s => s.ProcName).FirstOrDefault();
                    item.Source = sourceName;

                    if (qryIdMapping[sourceId].HasValue)
                    {
                        int targetId = qryIdMapping[sourceId].Value;
                        string targetName = context.tQQSQLExecs.Where(s => s.SQLExecId == targetId).Select(s => s.ProcName).FirstOrDefault();
                        item.Target = targetName;
                        item.Status = 1;
                    }
                    else
                    {
                        item.Target = null;
                        item.Status = 0;
                    }
                    result.Queries.Add(item);
                }
            }

            // The log holds the text both clone steps wrote, in the order views then queries.
            result.Log = logSB.ToString();
            return result;
        }
    }
}
