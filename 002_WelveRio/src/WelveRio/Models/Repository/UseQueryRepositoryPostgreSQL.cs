/*
 * Runs saved PostgreSQL queries, lists them, returns their details and parameters, and exports
 * their results. Each public override first checks the caller's role through IUtilityWrapper. It
 * then hands off to a private PostgreSQL method, which opens its own context from the injected
 * factory and disposes it when done. ExecuteQueryPostgreSQL loads the saved query record and
 * checks its status and its view's status. It then calls a public database function with named
 * parameters and reads back a JSON document holding "Result" and "Count". The export paths run
 * that same execution and pass the result to ExportQueryResultContext, choosing a format by
 * comparing the FileType string with ExportType names.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.Repository;
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// PostgreSQL implementation of UseQueryRepositoryBase; it keeps no per-call state beyond the
    /// injected collaborators.
    /// </summary>
    public class UseQueryRepositoryPostgreSQL : UseQueryRepositoryBase
    {
        #region fields, property and constructor

        /// <summary>
        /// Turns a UseQueryResultViewModel into file data for each export format; it is assigned
        /// only in the constructor.
        /// </summary>
        private ExportQueryResultContext _exportQueryResult;

        /// <summary>
        /// Context factory: every private PostgreSQL method calls Create() inside a using block, so
        /// no context is shared between calls.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        private readonly IUtilityWrapper _utilityWrapper;
        /// <summary>
        /// Supplies a function's argument names and maps a parameter's DataType string and value to
        /// an Npgsql value and NpgsqlDbType.
        /// </summary>
        private readonly IManageQueryRepositoryPostgreSQLHelper _postgreSQLHelper;

        public UseQueryRepositoryPostgreSQL(
            ExportQueryResultContext exportQueryResult,
            IPostgreSQLEQQDbContext postgreSQLEQQDbContext,
            IUtilityWrapper utilityWrapper,
            IManageQueryRepositoryPostgreSQLHelper postgreSQLHelper)
        {
            _exportQueryResult = exportQueryResult;

            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
            _postgreSQLHelper = postgreSQLHelper;
        }

        #endregion fields, property and constructor

        #region Query

        /// <summary>
        /// Requires UseQQ at Use level. For the user id "anonymous", any exception in the try
        /// block, whether from the role check or from the query run, leads to one more direct call
        /// of ExecuteQueryPostgreSQL, and an exception from that call propagates.
        /// </summary>
        public override async Task<UseQueryResultViewModel> ExecuteQuery(ParameterModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                var targetRole = EQQRole.UseQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;

                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    // The message is built from the role's enum description and the permission
                    // level's name.
                    var exceptionMessage = string.Format(Constants.MessageString.RequiresRoleLevelMessge, Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return await ExecuteQueryPostgreSQL(model, userId, cancellationToken);
            }
            catch (Exception)
            {
                if (userId == "anonymous")
                {
                    return await ExecuteQueryPostgreSQL(model, userId, cancellationToken);
                }

                // A bare throw keeps the original stack trace for callers other than "anonymous".
                throw;
            }
        }

        public override async Task<ExecuteQueryAndExportViewModel> ExecuteQueryAndExport(ExportQueryResultBindingModel model, string userId, CancellationToken cancellation)
        {
            if (string.IsNullOrEmpty(model.FileType))
            {
                var modelExec = new ParameterModel
                {
                    CommandName = model.CommandName,
                    DatabaseId = model.DatabaseId,
                    Id = model.Id,
                    Parameters = model.EQQParameters
                };

                var execResult = await ExecuteQuery(modelExec, userId, cancellation);

                var returnResult = new ExecuteQueryAndExportViewModel()
                {
                    Data = execResult.Data,
                    TotalItems = execResult.TotalItems
                };

                return returnResult;
            }
            else
            {
                var modelExec = new ParameterModel
                {
                    CommandName = model.CommandName,
                    DatabaseId = model.DatabaseId,
                    Id = model.Id,
                    Parameters = new List<EQQParameter>
                        {
                            new EQQParameter
                            {
                                // These two entries replace the caller's paging values: "-1" is
                                // passed as a raw string, and the null RowSize becomes DBNull with
                                // Varchar type in ExecuteQueryPostgreSQL.
                                ParameterName = "@RowIndex",
                                Value = "-1"
                            },
                            new EQQParameter
                            {
                                ParameterName = "@RowSize",
                                Value = null
                            }
                        }
                };

                // The caller's own paging entries are dropped so each name is bound once. The
                // comparison is case-sensitive, so "@rowindex" would not be filtered out.
                var otherParams = model.EQQParameters.Where(s => s.ParameterName != "@RowIndex" && s.ParameterName != "@RowSize").ToList();

                modelExec.Parameters.AddRange(otherParams);

                var queryData = await ExecuteQuery(modelExec, userId, cancellation);

                // Export to CSV
                if (model.FileType == ExportType.CSV.ToString())
                {
                    // The CSV export runs synchronously and takes neither the user id nor the
                    // cancellation token.
                    var exportResult = _exportQueryResult.ExportQueryResultCSV(model, queryData);

                    var returnResult = new ExecuteQueryAndExportViewModel()
                    {
                        TotalItems = queryData.TotalItems,
                        FileData = exportResult.FileData,
                        FileName = exportResult.FileName,
                        FileType = exportResult.FileType
                    };

                    // A missing entry gives 0 through FirstOrDefault, a null Value also converts
                    // to 0, and a non-numeric Value throws FormatException.
                    int rowIndex = model.EQQParameters.Where(s => s.ParameterName == "@RowIndex").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();
                    int rowSize = model.EQQParameters.Where(s => s.ParameterName == "@RowSize").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();

                    // rowIndex is a zero-based page number: rowIndex 2 with rowSize 25 skips 50
                    // rows and returns rows 51 to 75. A rowSize of 0 returns an empty page.
                    returnResult.Data = queryData.Data.Skip(rowSize * rowIndex).Take(rowSize).ToList();

                    return returnResult;
                }
                else if (model.FileType == ExportType.XLSX.ToString())
                {
                    // XLSX is the only export awaited here, and it receives both the user id and
                    // the cancellation token.
                    var exportResult = await _exportQueryResult.ExportQueryResultXLSX(model, queryData, userId, cancellation);

                    var returnResult = new ExecuteQueryAndExportViewModel()
                    {
                        TotalItems = queryData.TotalItems,
                        FileData = exportResult.FileData,
                        FileName = exportResult.FileName,
                        FileType = exportResult.FileType
                    };

                    int rowIndex = model.EQQParameters.Where(s => s.ParameterName == "@RowIndex").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();
                    int rowSize = model.EQQParameters.Where(s => s.ParameterName == "@RowSize").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();

                    returnResult.Data = queryData.Data.Skip(rowSize * rowIndex).Take(rowSize).ToList();

                    return returnResult;
                }
                else if (model.FileType == ExportType.TwoLevel.ToString())
                {
                    // The two-level export runs synchronously but is given the user id and the
                    // token.
                    var exportResult = _exportQueryResult.ExportQueryResult2Level(model, queryData, userId, cancellation);

                    var returnResult = new ExecuteQueryAndExportViewModel()
                    {
                        TotalItems = queryData.TotalItems,
                        FileData = exportResult.FileData,
                        FileName = exportResult.FileName,
                        FileType = exportResult.FileType
                    };

                    int rowIndex = model.EQQParameters.Where(s => s.ParameterName == "@RowIndex").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();
                    int rowSize = model.EQQParameters.Where(s => s.ParameterName == "@RowSize").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();

                    returnResult.Data = queryData.Data.Skip(rowSize * rowIndex).Take(rowSize).ToList();

                    return returnResult;
                }
                else if (model.FileType == ExportType.JSON.ToString())
                {
                    // The JSON export takes the token but not the user id.
                    var exportResult = _exportQueryResult.ExportQueryResultJSON(model, queryData, cancellation);

                    var returnResult = new ExecuteQueryAndExportViewModel()
                    {
                        TotalItems = queryData.TotalItems,
                        FileData = exportResult.FileData,
                        FileName = exportResult.FileName,
                        FileType = exportResult.FileType
                    };

                    int rowIndex = model.EQQParameters.Where(s => s.ParameterName == "@RowIndex").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();
                    int rowSize = model.EQQParameters.Where(s => s.ParameterName == "@RowSize").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();

                    returnResult.Data = queryData.Data.Skip(rowSize * rowIndex).Take(rowSize).ToList();

                    return returnResult;
                }
                else if (model.FileType == ExportType.PRINT.ToString())
                {
                    // The print export follows the same call shape as JSON.
                    var exportResult = _exportQueryResult.ExportQueryResultPrint(model, queryData, cancellation);

                    var returnResult = new ExecuteQueryAndExportViewModel()
                    {
                        TotalItems = queryData.TotalItems,
                        FileData = exportResult.FileData,
                        FileName = exportResult.FileName,
                        FileType = exportResult.FileType
                    };

                    int rowIndex = model.EQQParameters.Where(s => s.ParameterName == "@RowIndex").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();
                    int rowSize = model.EQQParameters.Where(s => s.ParameterName == "@RowSize").Select(s => Convert.ToInt32(s.Value)).FirstOrDefault();

                    // Unlike the other formats, a result whose TotalItems (the function's Count,
                    // not Data's length) is below 100 is returned whole: 80 rows with rowSize 25
                    // returns all 80.
                    returnResult.Data = queryData.TotalItems < 100 ? queryData.Data : queryData.Data.Skip(rowSize * rowIndex).Take(rowSize).ToList();

                    return returnResult;
                }
                
                // A FileType that matches no ExportType name exactly, including by case, reaches
                // this line.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Unlike ExecuteQueryAndExport, this passes the caller's parameters unchanged, paging
        /// included, so the file covers whatever rows the function returns for those values. The
        /// role check happens inside ExecuteQuery.
        /// </summary>
        public override async Task<ExportQueryResultViewModel> ExportQueryResult(ExportQueryResultBindingModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                var getQueryResultModel = new ParameterModel
                {
                    CommandName = model.CommandName,
                    DatabaseId = model.DatabaseId,
                    Parameters = model.EQQParameters,
                    Id = model.Id
                };

                var queryData = await ExecuteQuery(getQueryResultModel, userId, cancellationToken);

                // Export to CSV
                if (model.FileType == ExportType.CSV.ToString())
                {
                    return _exportQueryResult.ExportQueryResultCSV(model, queryData);
                }
                else if (model.FileType == ExportType.XLSX.ToString())
                {
                    return await _exportQueryResult.ExportQueryResultXLSX(model, queryData, userId, cancellationToken);
                }
                else if (model.FileType == ExportType.TwoLevel.ToString())
                {
                    return _exportQueryResult.ExportQueryResult2Level(model, queryData, userId, cancellationToken);
                }
                else if (model.FileType == ExportType.JSON.ToString())
                {
                    return _exportQueryResult.ExportQueryResultJSON(model, queryData, cancellationToken);
                }
                else if (model.FileType == ExportType.PRINT.ToString())
                {
                    return _exportQueryResult.ExportQueryResultPrint(model, queryData, cancellationToken);
                }

                throw new NotImplementedException();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Listing needs only View level on UseQQ, while running a query needs Use level.
        /// </summary>
        public override GetUseQueriesViewModel GetQueries(QueryModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.UseQQ;
                var permiissionLevel = EQQPermissionLevel.View;

                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, permiissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format(Constants.MessageString.RequiresRoleLevelMessge, Utility.GetEnumDescription(targetRole), permiissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetQueriesPostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Despite the name, this runs synchronously and returns the view model directly. It needs
        /// View level on UseQQ.
        /// </summary>
        public override GetUseQueryDetailViewModel GetQueryDetailAsync(int key, string userId)
        {
            try
            {
                var targetRole = EQQRole.UseQQ;
                var permiissionLevel = EQQPermissionLevel.View;

                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, permiissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format(Constants.MessageString.RequiresRoleLevelMessge, Utility.GetEnumDescription(targetRole), permiissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetQueryDetailPostgreSQLAsync(key, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The query is located by ProcName, not by id. View level on UseQQ is required.
        /// </summary>
        public override List<GetQueryParameterViewModel> GetQueryParameters(string queryName, string userId)
        {
            try
            {
                var targetRole = EQQRole.UseQQ;
                var permiissionLevel = EQQPermissionLevel.View;

                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, permiissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format(Constants.MessageString.RequiresRoleLevelMessge, Utility.GetEnumDescription(targetRole), permiissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetQueryParametersPostgreSQLAsync(queryName, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion Query

        #region PostgreSQL

        /// <summary>
        /// Checks run in this order: the record must exist; if a view is named by FromObjectName,
        /// it must be active; the query itself must be active. Only then is the function called. A
        /// null StatusId makes .Value throw InvalidOperationException.
        /// </summary>
        private async Task<UseQueryResultViewModel> ExecuteQueryPostgreSQL(ParameterModel model, string userId, CancellationToken cancellationToken)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var queryToExecute = await context.tQQSQLExecs.FirstOrDefaultAsync(s => s.SQLExecId == model.Id);
                if (queryToExecute == null) throw new Exception(string.Format(MessageString.NotFoundMessage, ("Query")));

                // When no view row has this name, the view check is skipped entirely.
                var queryToExecuteView = await context.tQQSQLViews.FirstOrDefaultAsync(a => a.SQLName.Equals(queryToExecute.FromObjectName));
                if (queryToExecuteView != null)
                {
                    var queryToExecuteViewSttActiveStr = Utility.GetEnumDescription(Status.Active);
                    var queryToExecuteViewSttActive = await context.tQQStatuses.FirstOrDefaultAsync(a => a.StatusDescription.Equals(queryToExecuteViewSttActiveStr));
                    // The view's status is compared with the status row described as Active. If
                    // that row is missing, the check is skipped.
                    if (queryToExecuteViewSttActive != null && queryToExecuteView.StatusId != queryToExecuteViewSttActive.StatusId)
                    {
                        throw new Exception(MessageString.ViewToUseIsInActiveMessage);
                    }
                }

                // The query's own status is compared with the enum's numeric value directly, not
                // through the status table.
                if (queryToExecute.StatusId.Value != (int)Status.Active)
                {
                    throw new Exception(MessageString.QueryIsInactiveMessage);
                }

                // The placeholders come from the function's argument names, for example
                // ["rowindex","rowsize"] gives "@rowindex, @rowsize". They are bound by name to
                // the parameters added to cmd below, so every argument needs a matching parameter.
                var getParams = _postgreSQLHelper.GetFunctionParameters(model.CommandName);
                var paramString = string.Join(", ", getParams.Select(p => "@" + p));

                var targetRole = EQQRole.UpdateAppData;
                var targetPermissionLevel = EQQPermissionLevel.Use;

                // Becomes true only for a named user who holds UpdateAppData at Use level on a
                // query whose Epilogue is not empty.
                var isDatabaseUpdater = false;

                // Empty and "anonymous" user ids skip the role lookup and stay false.
                if (!string.IsNullOrEmpty(userId) && userId != "anonymous")
                {
                    var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                    isDatabaseUpdater = checkInRole && !string.IsNullOrEmpty(queryToExecute.Epilogue);
                }

                using (DbCommand cmd = context.Database.Connection.CreateCommand())
                {
                    // Opened once here; the catalog check and the main command both run on this
                    // connection.
                    context.Database.Connection.Open();

                    // Doubling embedded double quotes keeps the name inside one quoted identifier:
                    // a"b becomes "a""b". Quoting also makes the match case-sensitive.
                    var quotedCommandName = (model.CommandName ?? string.Empty).Replace("\"", "\"\"");
                    cmd.CommandText = string.Format("SELECT * FROM public.\"{0}\"({1})", quotedCommandName, paramString);
                    cmd.CommandType = CommandType.Text;
                    // A CommandTimeout of 0 means the command waits with no time limit.
                    cmd.CommandTimeout = 0;

                    // Check if 'isepilogue' is in the function parameters
                    string checkParamQuery = @"
                    SELECT COUNT(*) FROM pg_proc p 
                    JOIN pg_namespace n ON p.pronamespace = n.oid 
                    WHERE n.nspname = 'public' AND LOWER(p.proname) = LOWER(@ProcName) AND EXISTS 
                        (SELECT 1 FROM unnest(p.proargnames) AS argname WHERE argname = 'isepilogue')";
                    // Looks in the catalog for a public function with an argument named
                    // isepilogue. The name is compared in lower case here, while the call above
                    // uses the case-sensitive quoted name. If any overload with this name has the
                    // argument, the count is above zero.
                    using (DbCommand checkCmd = context.Database.Connection.CreateCommand())
                    {
                        checkCmd.CommandText = checkParamQuery;

                        var procNameParam = new NpgsqlParameter()
                        {
                            ParameterName = "ProcName",
                            Value = model.CommandName
                        };

                        checkCmd.Parameters.Add(procNameParam);
                        // COUNT returns a bigint; Convert.ToInt32 turns it into an int so it can
                        // be compared with zero.
                        bool hasIsEpilogueParam = Convert.ToInt32(checkCmd.ExecuteScalar()) > 0;

                        // Add 'isepilogue' parameter only if the function supports it
                        if (hasIsEpilogueParam)
                        {
                            // isepilogue is added only when the function declares it, because an
                            // extra named parameter with no matching placeholder in the SELECT
                            // would not be bound.
                            var epilogueParam = new NpgsqlParameter()
                            {
                                ParameterName = "isepilogue",
                                Value = isDatabaseUpdater,
                                NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Boolean
                            };

                            cmd.Parameters.Add(epilogueParam);
                        }
                    }

                    foreach (var param in model.Parameters.ToList())
                    {
                        // Every "@" is removed and the name lowercased before comparing, so
                        // "@TotalRows" and "totalrows" are both left out of the call.
                        if (!param.ParameterName.Replace("@", "").ToLower().Equals("totalrows"))
                        {
                            // The DataType check is case-sensitive. A value that parses under the
                            // current culture is rewritten in place on the caller's parameter
                            // object as yyyy-MM-dd, so any time part is lost. Unparseable text is
                            // left unchanged.
                            if (param.DataType != null && param.DataType.Contains("date") && !string.IsNullOrEmpty(param.Value))
                            {
                                DateTime d;
                                if (DateTime.TryParse(param.Value, out d))
                                    param.Value = d.ToString("yyyy-MM-dd");
                            }

                            var p = new NpgsqlParameter();
                            p.ParameterName = param.ParameterName;

                            if (!string.IsNullOrEmpty(param.Value))
                            {
                                // RowIndex and RowSize keep their raw string value with no
                                // explicit type. Every other parameter gets the value and type
                                // that the helper maps from DataType.
                                p.Value = param.Value;

                                if (!param.ParameterName.Replace("@", "").ToLower().Equals("rowindex")
                                    &&
                                    !param.ParameterName.Replace("@", "").ToLower().Equals("rowsize"))
                                {
                                    // The helper is called twice with the same inputs and returns
                                    // a dictionary keyed "Value" and "NpgsqlDbType".
                                    p.Value = _postgreSQLHelper.GetNpgsqlDbTypeAndValue(param.DataType, param.Value)["Value"];
                                    p.NpgsqlDbType = (NpgsqlDbType)_postgreSQLHelper.GetNpgsqlDbTypeAndValue(param.DataType, param.Value)["NpgsqlDbType"];
                                }
                            }
                            else
                            {
                                // An empty value is sent as DBNull. The paging parameters stay
                                // Varchar, and other parameters take the helper's type for their
                                // DataType.
                                p.Value = DBNull.Value;
                                p.NpgsqlDbType = NpgsqlDbType.Varchar;

                                if (!param.ParameterName.Replace("@", "").ToLower().Equals("rowindex")
                                    &&
                                    !param.ParameterName.Replace("@", "").ToLower().Equals("rowsize"))
                                {
                                    p.NpgsqlDbType = (NpgsqlDbType)_postgreSQLHelper.GetNpgsqlDbTypeAndValue(param.DataType, param.Value)["NpgsqlDbType"];
                                }
                            }

                            cmd.Parameters.Add(p);
                        }
                    }

                    // Only this read is asynchronous and cancellable; the catalog check above runs
                    // synchronously.
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken))
                    {
                        var rs = new UseQueryResultViewModel();

                        // Column 0 of each row must hold a JSON text. With several rows, the last
                        // one wins. With none, rs is returned as constructed, with TotalItems 0.
                        while (reader.Read())
                        {
                            var jsonResult = reader.GetString(0);
                            var jsonObj = JObject.Parse(jsonResult);

                            // A missing or null Result gives an empty list, and a missing or null
                            // Count gives 0. {"Result":[{"a":1}],"Count":40} yields one row and
                            // TotalItems 40. A Result that is not an array fails the cast.
                            var resultArray = jsonObj["Result"] == null || jsonObj["Result"].Type == JTokenType.Null ? new JArray() : (JArray)jsonObj["Result"];
                            var resultCount = jsonObj["Count"] == null || jsonObj["Count"].Type == JTokenType.Null ? 0 : jsonObj["Count"].ToObject<int>();

                            rs.Data = resultArray.ToObject<List<Dictionary<string, object>>>();
                            rs.TotalItems = resultCount;
                        }

                        return rs;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the query with its parameter rows and rejects it if inactive. It then maps it with
        /// AutoMapper and adds the parameter labels, the view's status text, the parsed epilogue
        /// and a check that the Excel template file exists.
        /// </summary>
        private GetUseQueryDetailViewModel GetQueryDetailPostgreSQLAsync(int key, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var query = context.tQQSQLExecs.Include(e => e.tQQSQLExecParams).FirstOrDefault(s => s.SQLExecId == key);
                if (query == null) throw new Exception(string.Format(MessageString.NotFoundMessage, ("Query")));
                if (query.StatusId.Value != (int)Status.Active) throw new Exception(MessageString.QueryIsInactiveMessage);

                var queryMap = Mapper.Map<GetUseQueryDetailViewModel>(query);
                // Parameters are returned in ParamSeq order, whatever order the navigation
                // collection loaded in.
                queryMap.Params = queryMap.Params.OrderBy(a => a.ParamSeq).ToList();
                foreach (var item in queryMap.Params)
                {
                    // Runs one lookup per parameter; a ParamType with no matching condition type
                    // keeps its label unchanged.
                    var paramConditionType = context.tQQConditionTypes.FirstOrDefault(a => a.ConditionTypeDesc.Equals(item.ParamType));
                    if (paramConditionType != null) item.ParamTypeLabel = paramConditionType.Label;
                }

                var queryView = context.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(query.FromObjectName));
                if (queryView != null)
                {
                    // Reports the view's status description whatever it is; unlike execution, this
                    // path does not reject an inactive view.
                    var stt = context.tQQStatuses.FirstOrDefault(a => a.StatusId == queryView.StatusId);
                    if (stt != null) queryMap.ViewStatus = stt.StatusDescription;
                }

                // Both lines below dereference the breakdown, so BreakDownEpilogue must return an
                // object even for an empty Epilogue.
                queryMap.EpilogueBreakDown = GenerateHelper.BreakDownEpilogue(query.Epilogue);

                queryMap.EpilogueBreakDown.IsValidApplicationURL = Utility.IsValidURL(queryMap.EpilogueBreakDown.ApplicationURL);
                queryMap.EpilogueBreakDown.IsValidApplicationURLFallback = Utility.IsValidURL(queryMap.EpilogueBreakDown.ApplicationURLFallback);

                // HasUploadedTemplate reflects only that a file name is stored. Existence is
                // checked under the folder from the first control row, and stays false when there
                // is no control row.
                queryMap.ExcelTemplateToUseExist = false;
                queryMap.HasUploadedTemplate = !string.IsNullOrEmpty(query.ExcelTemplateToUse);
                if (!string.IsNullOrEmpty(query.ExcelTemplateToUse))
                {
                    var cntrl = context.tQQControls.FirstOrDefault();
                    if (cntrl != null)
                    {
                        var filePath = Path.Combine(cntrl.SavedSQLObjectsFolderPath, query.ExcelTemplateToUse);
                        queryMap.ExcelTemplateToUseExist = File.Exists(filePath);
                    }
                }

                return queryMap;
            }
        }

        /// <summary>
        /// Keeps only active queries whose query type is active. It then sorts, applies filters,
        /// counts, pages, maps, and fills each row's type name.
        /// </summary>
        private GetUseQueriesViewModel GetQueriesPostgreSQL(QueryModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                IQueryable<tQQSQLExec> query = context.tQQSQLExecs.Include(e => e.tQQTypeQuery).Where(e => e.tQQTypeQuery.IsActive == true && e.StatusId.Value == (int)Status.Active).AsQueryable();

                if (model.Order != null)
                {
                    // Dynamic LINQ takes the order as text, for example "SQLName desc"; the field
                    // name must be a property of tQQSQLExec.
                    query = query.OrderBy(string.Format("{0} {1}", model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    query = query.OrderBy(s => s.SQLName);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var filters = new List<string>();

                    foreach (var item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            // A database id is turned into an equality test on SQLCatalog against
                            // that database's name. Unparseable text becomes 0, and an id with no
                            // database row adds no filter.
                            if (item.FieldName == "DatabaseId")
                            {
                                int dbId;
                                int.TryParse(item.FilterValue, out dbId);

                                var database = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == dbId);
                                if (database != null)
                                {
                                    var f = string.Format("SQLCatalog = \"{0}\"", database.Database);
                                    filters.Add(f);
                                }
                            }
                            else
                            {
                                // Conditions for all other fields are built as Dynamic LINQ text
                                // from the entity type and field name.
                                var f = Utility.GetWhereConditionString(typeof(tQQSQLExec), item.FieldName, item.FilterValue);
                                filters.Add(f);
                            }
                        }
                    }

                    if (filters.Count > 0)
                    {
                        if (filters.Count > 1)
                        {
                            // All non-empty filters must hold together.
                            var filter = string.Join(" AND ", filters);
                            query = query.Where(filter);
                        }
                        else
                        {
                            query = query.Where(filters[0]);
                        }
                    }
                }

                // The total is counted after filtering and before paging, so it reports every
                // matching query.
                var total = query.Count();

                // GetAll returns every row and reports page 1, while ItemPerPage still echoes the
                // requested Count.
                if (model.GetAll)
                {
                    model.Page = 1;
                }
                else
                {
                    // Page is 1-based: page 3 with Count 20 skips 40 and takes 20.
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }

                // AsEnumerable runs the database query first, so the AutoMapper mapping happens in
                // memory.
                var queryList = query.AsEnumerable().Select(f => Mapper.Map<GetUseQueryViewModel>(f)).ToList();

                foreach (var item in queryList)
                {
                    // One lookup per row; an unknown type key leaves QueryType as an empty string.
                    tQQTypeQuery quickQueryType = context.tQQTypeQueries.FirstOrDefault(a => a.QuickQueryTypeKey == item.QuickQueryTypeKey);
                    item.QueryType = quickQueryType != null ? quickQueryType.QuickQueryType : string.Empty;
                }

                var returnResult = new GetUseQueriesViewModel()
                {
                    Data = queryList,
                    ItemPerPage = model.Count,
                    TotalItems = total,
                    CurrentPage = model.Page,
                };

                return returnResult;
            }
        }

        /// <summary>
        /// Finds the first query whose ProcName matches, reloads it by id with its parameter rows,
        /// and rejects it if inactive. It returns only the sorted, labelled parameters, mapped the
        /// same way as the detail view.
        /// </summary>
        private List<GetQueryParameterViewModel> GetQueryParametersPostgreSQLAsync(string queryName, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                // If several records share a ProcName, the first one returned is used.
                var cnt = context.tQQSQLExecs.FirstOrDefault(s => s.ProcName == queryName);
                if (cnt == null) throw new Exception(string.Format(MessageString.NotFoundMessage, ("Query")));

                var query = context.tQQSQLExecs.Include(e => e.tQQSQLExecParams).FirstOrDefault(s => s.SQLExecId == cnt.SQLExecId);
                if (query == null) throw new Exception(string.Format(MessageString.NotFoundMessage, ("Query")));
                if (query.StatusId.Value != (int)Status.Active) throw new Exception(MessageString.QueryIsInactiveMessage);

                var queryMap = Mapper.Map<GetUseQueryDetailViewModel>(query);
                queryMap.Params = queryMap.Params.OrderBy(a => a.ParamSeq).ToList();
                foreach (var item in queryMap.Params)
                {
                    var paramConditionType = context.tQQConditionTypes.FirstOrDefault(a => a.ConditionTypeDesc.Equals(item.ParamType));
                    if (paramConditionType != null)
                    {
                        item.ParamTypeLabel = paramConditionType.Label;
                    }
                }

                return queryMap.Params;
            }
        }

        /// <summary>
        /// Gathers argument names from every pg_proc row with exactly this name, in any schema, so
        /// overloads add their names in turn and duplicates are kept. It opens its own connection
        /// from the "PostgreSQLEQQueryEntities" connection string rather than using the context.
        /// </summary>
        private List<string> GetFunctionParameters(string functionName)
        {
            var list = new List<string>();

            string query = @"
            SELECT 
                proargnames
            FROM pg_catalog.pg_proc
            WHERE proname = @FunctionName
            AND proargnames IS NOT NULL;";

            var connString = ConfigurationManager.ConnectionStrings["PostgreSQLEQQueryEntities"].ConnectionString;

            using (var conn = new NpgsqlConnection(connString))
            {
                conn.Open();

                using (var cmd = new NpgsqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@FunctionName", functionName);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // proargnames is a text array and is read here as string[]; functions
                            // without named arguments are excluded by the WHERE clause.
                            string[] paramNames = reader.GetFieldValue<string[]>(reader.GetOrdinal("proargnames"));
                            if (paramNames != null)
                            {
                                foreach (string p in paramNames)
                                {
                                    list.Add(p);
                                }
                            }
                        }
                    }
                }
            }

            return list;
        }

        #endregion PostgreSQL
    }
}
