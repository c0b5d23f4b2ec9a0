/*
 * Base class for repositories that run a named query and return its rows as JSON. Subclasses
 * implement ExecuteQuery and GetQueryParameters. The class supplies two helpers that keep a
 * query's total item count in a JSON file under App_Data/QueryLogs, named from the command name
 * and a query log code. StoreQueryResultTotalItems writes that file when a first batch is
 * returned. It also deletes the same command's files that are older than a day.
 * GetLastQueryResultLog reads the count back for later batches, using the same code.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Properties;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using static WelveRio.Models.DataControllerModels.ExecuteQueryAndExportViewModel;

namespace WelveRio.Models.Repository
{
    public abstract class JsonBuilderRepositoryBase : IJsonBuilderRepository
    {
        /// <summary>
        /// Execute query
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <param name="cancellation"></param>
        /// <param name="queryLogCode"></param>
        /// <returns></returns>
        public abstract Task<JSONReponseViewModel> ExecuteQuery(GraphBuilderRequestModel model, string userId, string rowSizeStr, string queryLogCode, string rowIndexStr, CancellationToken cancellation);

        /// <summary>
        /// Get Query Parameters
        /// </summary>
        /// <param name="queryName"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public abstract List<GetQueryParameterViewModel> GetQueryParameters(string queryName, string userId);

        /// <summary>
        /// Store total item of query into json file
        /// </summary>
        /// <param name="paramModel"></param>
        /// <param name="totalItems"></param>
        /// <param name="newQueryLogCode"></param>
        public void StoreQueryResultTotalItems(ExportQueryResultBindingModel paramModel, int totalItems, string newQueryLogCode)
        {
            try
            {
                // The file name joins the command name and the code, e.g. command "MyProc" and
                // code "ab12cd34ef" give "MyProc_ab12cd34ef.json". GetLastQueryResultLog builds
                // the same name to find it.
                string FileName = $"{paramModel.CommandName}_{newQueryLogCode}.json";
                // An ExpandoObject lets the file hold both the parameters and the count as
                // top-level JSON properties. GetLastQueryResultLog reads back only TotalItems.
                dynamic rsObj = new ExpandoObject();
                rsObj.ParamModel = paramModel;
                rsObj.TotalItems = totalItems;
                string data = JsonConvert.SerializeObject(rsObj);
                var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string txtFolder = "QueryLogs";
                // The folder is resolved from the application's base directory, so every instance
                // of the app in that directory shares these log files.
                string fileDir = Path.Combine(baseDirectory, "App_Data", txtFolder);
                if (!Directory.Exists(fileDir))
                {
                    // If directory does not exist, create it
                    Directory.CreateDirectory(fileDir);
                }
                var resultFileName = Path.Combine(fileDir, FileName);

                // WriteAllText creates the file, or replaces it if the same name already exists.
                File.WriteAllText(resultFileName, data);

                // Delete Old File
                DirectoryInfo dir = new DirectoryInfo(fileDir);
                // Only files matching this command's prefix are checked. The file just written has
                // a current write time, so it is never removed in the same call. Files last
                // written more than 24 hours ago by local clock are deleted.
                List<FileInfo> fileInfos = dir.GetFiles($"{paramModel.CommandName}_*.json").Where(s => s.LastWriteTime < DateTime.Now.AddDays(-1)).ToList();
                foreach (FileInfo fileInfo in fileInfos)
                {
                    fileInfo.Delete();
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Get total item of latest log by queryLogCode
        /// </summary>
        /// <param name="paramModel"></param>
        /// <param name="queryLogCode"></param>
        /// <returns></returns>
        public int? GetLastQueryResultLog(ExportQueryResultBindingModel paramModel, string queryLogCode)
        {
            // Null is returned when the file is missing, cannot be read, or has no usable
            // TotalItems value.
            int? totalItems = null;
            try
            {
                var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string txtFolder = "QueryLogs";
                string fileDir = Path.Combine(baseDirectory, "App_Data", txtFolder);
                string fileName = $"{paramModel.CommandName}_{queryLogCode}.json";
                var resultFileName = Path.Combine(fileDir, fileName);

                // A code that expired or never existed finds no file and leaves the result null.
                if (File.Exists(resultFileName))
                {
                    using (StreamReader r = new StreamReader(resultFileName))
                    {
                        string json = r.ReadToEnd();
                        dynamic obj = JsonConvert.DeserializeObject(json);
                        // The dynamic JSON value is converted to int? when assigned; if that
                        // conversion throws, the catch below leaves the result null.
                        totalItems = obj.TotalItems;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any exception is caught here, so callers only ever see a count or null.
            return totalItems;
        }
    }
}
