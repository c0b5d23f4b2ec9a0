/*
 * Builds a downloadable JSON export of the selected views and queries for one user, with one
 * variant for SQL Server and one for MySQL that differ only in which database context they open.
 * Each variant looks up the user's name, loads the view rows whose ids are requested, and sorts
 * them into created or imported views. It then gathers each requested query's detail through the
 * view and query repositories. The three lists are serialized into one JSON object and returned as
 * base64 text with a file name and content type.
 */
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Dynamic;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.Entity.Validation;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using WelveRio.Utility;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepository : ICommonRepository
    {
        /// <summary>
        /// Returns an export model with IsSucess set, or lets any exception from the lookups or
        /// serialization reach the caller.
        /// </summary>
        public ExportViewsAndQueriesViewModel ExportViewsAndQueriesMSSQL(ExportViewsAndQueriesBindingModel model, string userId)
        {
            List<GetCreatedViewDetailViewModel> listCreatedViews;
            List<GetImportedViewDetailViewModel> listImportedViews;
            List<GetCreatedQueryDetailViewModel> listQueries;
            ExportViewsAndQueriesViewModel result;
            string userName;

            try
            {
                listCreatedViews = new List<GetCreatedViewDetailViewModel>();
                listImportedViews = new List<GetImportedViewDetailViewModel>();
                listQueries = new List<GetCreatedQueryDetailViewModel>();
                result = new ExportViewsAndQueriesViewModel();
                userName = string.Empty;

                using (var dbContext = new SQLServerEQQueryEntities())
                {
                    // FirstOrDefault yields null when no user row matches, so the next line relies
                    // on userId naming an existing user.
                    var userDetail = dbContext.tQQAspNetUsers.Where(s => s.Id == userId).FirstOrDefault();
                    userName = userDetail.UserName;

                    // Filtering the table by model.ViewIds means ids with no matching row are
                    // dropped, and a repeated id still yields one row. The loop then follows the
                    // database's row order, not the request order.
                    var listSelectedViews = dbContext.tQQSQLViews.Where(s => model.ViewIds.Contains(s.SQLViewId))
                        .ToList();
                    foreach (var view in listSelectedViews)
                    {
                        // Only an explicit true marks a created view; a null or false
                        // IsCreatedView sends the view to the imported list.
                        if(view.IsCreatedView.HasValue && view.IsCreatedView.Value == true)
                        {
                            var createdViewObj = _manageViewRepository.GetDetailCreatedView(view.SQLViewId, new CommonEQQRequestModel
                            {
                                DatabaseId = model.DatabaseId
                            }, userId);
                            listCreatedViews.Add(createdViewObj);
                        }
                        else
                        {
                            var importedViewObj = _manageViewRepository.GetDetailImportedView(view.SQLViewId, new CommonEQQRequestModel
                            {
                                DatabaseId = model.DatabaseId
                            }, userId);
                            listImportedViews.Add(importedViewObj);
                        }
                    }

                    // Query ids are not checked against any table here: each id, including
                    // repeats, goes straight to GetDetailCreatedQuery and adds one entry.
                    foreach(int id in model.QueryIds)
                    {
                        var queryObj = _manageQueryRepository.GetDetailCreatedQuery(id, new CommonEQQRequestModel
                        {
                            DatabaseId = model.DatabaseId
                        }, userId);
                        listQueries.Add(queryObj);
                    }
                }
                // An ExpandoObject gives the JSON fixed property names. With nothing selected the
                // output is {"ListCreatedViews":[],"ListImportedViews":[],"ListQueries":[]}.
                dynamic o = new ExpandoObject();
                o.ListCreatedViews = listCreatedViews;
                o.ListImportedViews = listImportedViews;
                o.ListQueries = listQueries;

                var jsonString = JsonConvert.SerializeObject(o);

                result.IsSucess = true;
                // The JSON is UTF-8 encoded and then base64 encoded so it fits in a string field,
                // for example {} becomes e30=.
                result.FileData = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
                result.FileType = "application/json";
                // The timestamp uses local time and hh is a 12-hour hour, so 15:05:09 appears as
                // 03_05_09. The user name is inserted as stored.
                result.FileName = string.Format("EQQ_Export_{0}_by_{1}.json", DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss"), userName);
            }
            catch (Exception)
            {
                // A bare throw rethrows the caught exception with its original stack trace, so
                // callers see the underlying failure.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Same export as the SQL Server variant, but user and view rows come from the MySQL
        /// context, whose table properties are lower case.
        /// </summary>
        public ExportViewsAndQueriesViewModel ExportViewsAndQueriesMySQL(ExportViewsAndQueriesBindingModel model, string userId)
        {
            List<GetCreatedViewDetailViewModel> listCreatedViews;
            List<GetImportedViewDetailViewModel> listImportedViews;
            List<GetCreatedQueryDetailViewModel> listQueries;
            ExportViewsAndQueriesViewModel result;
            string userName;

            try
            {
                listCreatedViews = new List<GetCreatedViewDetailViewModel>();
                listImportedViews = new List<GetImportedViewDetailViewModel>();
                listQueries = new List<GetCreatedQueryDetailViewModel>();
                result = new ExportViewsAndQueriesViewModel();
                userName = string.Empty;

                using (var dbContext = new MySQLEQQueryEntities())
                {
                    // As in the SQL Server variant, a missing user gives null here and the
                    // following read of UserName depends on a match.
                    var userDetail = dbContext.tqqaspnetusers.Where(s => s.Id == userId).FirstOrDefault();
                    userName = userDetail.UserName;

                    var listSelectedViews = dbContext.tqqsqlviews.Where(s => model.ViewIds.Contains(s.SQLViewId))
                        .ToList();
                    foreach (var view in listSelectedViews)
                    {
                        // Null or false IsCreatedView both take the imported branch, the same
                        // split as in the SQL Server variant.
                        if (view.IsCreatedView.HasValue && view.IsCreatedView.Value == true)
                        {
                            var createdViewObj = _manageViewRepository.GetDetailCreatedView(view.SQLViewId, new CommonEQQRequestModel
                            {
                                DatabaseId = model.DatabaseId
                            }, userId);
                            listCreatedViews.Add(createdViewObj);
                        }
                        else
                        {
                            var importedViewObj = _manageViewRepository.GetDetailImportedView(view.SQLViewId, new CommonEQQRequestModel
                            {
                                DatabaseId = model.DatabaseId
                            }, userId);
                            listImportedViews.Add(importedViewObj);
                        }
                    }

                    // The view and query detail calls are the same shared repository calls used by
                    // the SQL Server variant; only model.DatabaseId and userId are passed on.
                    foreach (int id in model.QueryIds)
                    {
                        var queryObj = _manageQueryRepository.GetDetailCreatedQuery(id, new CommonEQQRequestModel
                        {
                            DatabaseId = model.DatabaseId
                        }, userId);
                        listQueries.Add(queryObj);
                    }
                }
                dynamic o = new ExpandoObject();
                o.ListCreatedViews = listCreatedViews;
                o.ListImportedViews = listImportedViews;
                o.ListQueries = listQueries;

                var jsonString = JsonConvert.SerializeObject(o);

                result.IsSucess = true;
                // Base64 of the UTF-8 JSON, identical in shape to the SQL Server export, so either
                // file can be read the same way.
                result.FileData = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
                result.FileType = "application/json";
                result.FileName = string.Format("EQQ_Export_{0}_by_{1}.json", DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss"), userName);
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }
    }
}
