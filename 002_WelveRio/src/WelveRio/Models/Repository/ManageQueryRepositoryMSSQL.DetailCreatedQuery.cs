/*
 * Builds the detail view model for one stored query. It checks the requesting user and the
 * database record, loads the query with its child collections and maps it with AutoMapper. The
 * mapped lists are then sorted, numbered and filled in from further lookups: function argument
 * bindings for columns and conditions, the source object's columns from INFORMATION_SCHEMA,
 * condition labels, status text, view details, the broken-down epilogue and settings parsed from
 * JSON. Every lookup except the schema query uses the one context opened at the start, which is
 * disposed when the method returns.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Throws a plain Exception in three cases: the user is missing or has LockoutEnabled set,
        /// the database id has no active record, or no query has SQLExecId equal to id. Otherwise
        /// it returns the filled model.
        /// </summary>
        private GetCreatedQueryDetailViewModel GetDetailCreatedQueryMSSQL(int id, CommonEQQRequestModel model, string userId)
        {
            // The context stays open for the whole method because the loops below keep querying
            // through it.
            using (var _eQQDBContext = _sQLServerEQQDbContext.Create())
            {
                var aspNetUser = _eQQDBContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (aspNetUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var dbInfo = _eQQDBContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();

                if (dbInfo == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The string Includes load the five child collections together with the query row,
                // so the mapper below works on populated collections.
                var query = _eQQDBContext.tQQSQLExecs
                        .Include("tQQSQLCreatorColumns")
                        .Include("tQQSQLCreatorParams")
                        .Include("tQQSQLCreatorSortBies")
                        .Include("tQQSQLCreatorStaticWheres")
                        .Include("tQQSQLExecParams")
                        .Where(s => s.SQLExecId == id).FirstOrDefault();

                if (query == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var response = Mapper.Map<GetCreatedQueryDetailViewModel>(query);

                // Columns are sorted by ExcelColumn length and then by ordinal text, which gives
                // spreadsheet letter order. For example "B", "AA", "C" becomes "B", "C", "AA",
                // while a plain string sort would put "AA" before "B".
                response.QuerySelectedColumnsList = response.QuerySelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();

                // Conditions, parameters and sorts are ordered by CreatorSeq, and the OrderIndex
                // loops below number them in this order.
                response.QueryConditionsList = response.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();

                response.QueryParametersList = response.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();

                response.QuerySortsByList = response.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();

                // Each column with HasFunction true gets its function definition, its relation row
                // and its category tags. One binding entry per function parameter is then appended
                // to its FunctionParamInfos.
                for (var i = 0; i < response.QuerySelectedColumnsList.Count; i++)
                {
                    if (response.QuerySelectedColumnsList[i].HasFunction == true)
                    {
                        var queryObj = response.QuerySelectedColumnsList[i];
                        var functionId = queryObj.FunctionId.Value;
                        var sqlId = queryObj.SQLExecId;
                        var queryColumnId = queryObj.SeqNo;
                        var dbFunc = _eQQDBContext.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters).FirstOrDefault(fr => fr.FunctionId == functionId);
                        // For a column, the relation row is matched on the query's SQLExecId and
                        // on the column's SeqNo stored as QueryColumnId.
                        var funcrelation = _eQQDBContext.tQQSQLFunctionRelations.FirstOrDefault(fr => fr.SQLExecId == sqlId && fr.QueryColumnId == queryColumnId);

                        // ArgsJson holds the stored argument list, and each argument is paired
                        // with a function parameter by ParameterOrder.
                        var funcArgsJson = JsonConvert.DeserializeObject<SQLQueryFunctionArgNode>(funcrelation.ArgsJson);

                        var functionCategoryIds = _eQQDBContext.tQQSQLFunctionCatTags.Where(c => c.FunctionId == functionId).Select(c => c.FunctionCategoryId).ToList();

                        foreach (var param in dbFunc.tQQSQLFunctionParameters)
                        {
                            var arg = funcArgsJson.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            // The comparison with "Constant" is exact and case-sensitive. For a
                            // constant, SQLExecId and SeqNo become 0, ColumnName and IsDataType
                            // become empty, and ConstantValue carries the value. Any other type
                            // keeps the column reference and the parameter's DataType, with
                            // ConstantValue null.
                            var isConstant = arg.ParameterType == "Constant";

                            // This runs inside the parameter loop, so a function with no
                            // parameters leaves FunctionCategoryIds as mapped.
                            queryObj.FunctionCategoryIds = functionCategoryIds;

                            queryObj.FunctionParamInfos.Add(new FunctionParamQueryBindingModel
                            {
                                SQLExecId = isConstant ? 0 : arg.SQLExecId,
                                SeqNo = isConstant ? 0 : arg.SeqNo,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : arg.ColumnName,
                                ParameterType = arg.ParameterType,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? arg.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired,
                            });
                        }
                    }
                }

                for (var i = 0; i < response.QueryConditionsList.Count; i++)
                {
                    // OrderIndex is the 1-based position after the CreatorSeq sort. For example,
                    // CreatorSeq values 3, 7 and 9 receive OrderIndex 1, 2 and 3.
                    response.QueryConditionsList[i].OrderIndex = i + 1;

                    // Function
                    if (response.QueryConditionsList[i].HasFunction == true)
                    {
                        var queryObj = response.QueryConditionsList[i];
                        var functionId = queryObj.FunctionId.Value;
                        var sqlId = queryObj.SQLExecId;
                        var queryConditionId = queryObj.CreatorSeq;
                        var dbFunc = _eQQDBContext.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters).FirstOrDefault(fr => fr.FunctionId == functionId);
                        // Conditions find their relation row by comparing SQLQueryConditionId with
                        // the condition's CreatorSeq, while columns use SeqNo as QueryColumnId.
                        var funcrelation = _eQQDBContext.tQQSQLFunctionRelations.FirstOrDefault(fr => fr.SQLExecId == sqlId && fr.SQLQueryConditionId == queryConditionId);

                        var funcArgsJson = JsonConvert.DeserializeObject<SQLQueryFunctionArgNode>(funcrelation.ArgsJson);

                        var functionCategoryIds = _eQQDBContext.tQQSQLFunctionCatTags.Where(c => c.FunctionId == functionId).Select(c => c.FunctionCategoryId).ToList();

                        foreach (var param in dbFunc.tQQSQLFunctionParameters)
                        {
                            var arg = funcArgsJson.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            var isConstant = arg.ParameterType == "Constant";

                            queryObj.FunctionCategoryIds = functionCategoryIds;

                            queryObj.FunctionParamInfos.Add(new FunctionParamQueryBindingModel
                            {
                                SQLExecId = isConstant ? 0 : arg.SQLExecId,
                                SeqNo = isConstant ? 0 : arg.SeqNo,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : arg.ColumnName,
                                ParameterType = arg.ParameterType,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? arg.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired,
                            });
                        }
                    }
                }

                for (var i = 0; i < response.QueryParametersList.Count; i++)
                {
                    response.QueryParametersList[i].OrderIndex = i + 1;
                }

                for (var i = 0; i < response.QuerySortsByList.Count; i++)
                {
                    response.QuerySortsByList[i].OrderIndex = i + 1;
                }

                // The database record is read again by id without the IsActive filter, and the
                // view column list is filled only when a record is found.
                var db = _eQQDBContext.tQQDatabases
                    .Where(s => s.DatabaseId == model.DatabaseId)
                    .FirstOrDefault();

                if (db != null)
                {
                    // The aliases rename the INFORMATION_SCHEMA columns to ColumnName, ISDataType
                    // and ISMaxChar. The source object name is bound as the @Table parameter
                    // rather than written into the SQL text.
                    var SqlView = "select COLUMN_NAME as ColumnName,DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";

                    SqlParameter[] param = new SqlParameter[1]
                    {
                        new SqlParameter()
                        {
                            ParameterName = "@Table",
                            Value = query.FromObjectName,
                            Direction = System.Data.ParameterDirection.Input
                        }
                    };

                    // This query runs through _executor instead of the context used everywhere
                    // else.
                    var viewColumnViewModel = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(SqlView, param);

                    response.ViewColumnsList = viewColumnViewModel;
                }

                foreach (var item in response.QueryConditionsList)
                {
                    // Labels are looked up by ConditionTypeDesc equal to ConditionType, with one
                    // query per condition. Without a match, ConditionTypeLabel keeps its mapped
                    // value.
                    var conditionDB = _eQQDBContext.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(item.ConditionType)).FirstOrDefault();
                    if (conditionDB != null)
                    {
                        item.ConditionTypeLabel = conditionDB.Label;
                    }
                }

                // If no status row matches the query's StatusId, QueryStatus keeps its mapped
                // value.
                var status = _eQQDBContext.tQQStatus.Where(a => a.StatusId == query.StatusId).FirstOrDefault();
                if (status != null)
                {
                    response.QueryStatus = status.StatusDescription;
                }

                //Get View Details
                var view = _eQQDBContext.tQQSQLViews.Where(a => a.SQLName.Equals(query.FromObjectName)).FirstOrDefault();

                // The view row is found by SQLName equal to FromObjectName. If there is none,
                // ViewStatus, SQLViewId and IsCreatedView keep their mapped values.
                if (view != null)
                {
                    var status2 = _eQQDBContext.tQQStatus.Where(a => a.StatusId == view.StatusId).FirstOrDefault();
                    if (status2 != null)
                    {
                        response.ViewStatus = status2.StatusDescription;
                    }
                    response.SQLViewId = view.SQLViewId;
                    // A null IsCreatedView is reported as false.
                    response.IsCreatedView = view.IsCreatedView ?? false;
                }

                // The raw Epilogue text is passed to GenerateHelper.BreakDownEpilogue, and its
                // result is stored on the response.
                response.EpilogueBreakDown = GenerateHelper.BreakDownEpilogue(query.Epilogue);

                // ResultOptionEnabled
                // DefaultExportFormat
                if (!string.IsNullOrEmpty(query.ExtraSettingsJson))
                {
                    // ResultOptionEnabled falls back to true when ExtraSettingsJson is empty or
                    // cannot be parsed, and DefaultExportFormat is then left as mapped. A JSON
                    // literal null gives a null object, so reading its member throws inside the
                    // try and also ends in the catch.
                    try
                    {
                        var extra = JsonConvert.DeserializeObject<QueryExtraSettings>(query.ExtraSettingsJson);
                        response.ResultOptionEnabled = extra.ResultOptionEnabled;
                        response.DefaultExportFormat = extra.DefaultExportFormat;
                    }
                    catch (Exception)
                    {
                        response.ResultOptionEnabled = true;
                    }
                }
                else
                {
                    response.ResultOptionEnabled = true;
                }

                // The return sits inside the using block, so the context is disposed only after
                // the whole response is built.
                return response;
            }
        }
    }
}
