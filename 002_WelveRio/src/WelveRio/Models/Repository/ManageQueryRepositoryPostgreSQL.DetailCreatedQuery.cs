/*
 * Assembles the full detail view of one saved query from the PostgreSQL-backed metadata store for
 * an active user and an active database. It loads the query record with its column, parameter,
 * sort, static-where and exec-parameter children in one context, and maps that record to the view
 * model with AutoMapper. It then sorts the lists and builds argument bindings for any column or
 * condition that uses a function. It gives each list a 1-based display order and reads the source
 * object's columns from information_schema. Last, it adds condition labels, query and view status,
 * view identity and the split epilogue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using System.Data.Common;
using System.Data.SqlClient;
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using Newtonsoft.Json;
using WelveRio.Models.IRepositoryHelpers;
using System.Web;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.IRepository;
using Npgsql;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Returns the populated view model for query id, or throws a plain Exception when the
        /// user, the database or the query record cannot be found. The model argument supplies only
        /// DatabaseId here.
        /// </summary>
        private GetCreatedQueryDetailViewModel GetDetailCreatedQueryPostgreSQL(int id, CommonEQQRequestModel model, string userId)
        {
            // Every lookup below runs on this one context, which is disposed when the method
            // returns, so all data the result needs must be loaded before the return.
            using (PostgreSQLEQQueryEntities _dbContext = _postgreSQLEQQDbContext.Create())
            {
                // A user counts as usable only when the Id matches and LockoutEnabled is false; a
                // locked-out user is reported with the same message as a missing one.
                tQQAspNetUser user = _dbContext.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user is null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                tQQDatabase database = _dbContext.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (database is null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The child collections are eager-loaded so that the mapping on the next
                // statements sees them while the context is still open.
                tQQSQLExec exec = _dbContext.tQQSQLExecs.Include(e => e.tQQSQLCreatorColumns)
                                                        .Include(e => e.tQQSQLCreatorParams)
                                                        .Include(e => e.tQQSQLCreatorSortBies)
                                                        .Include(e => e.tQQSQLCreatorStaticWheres)
                                                        .Include(e => e.tQQSQLExecParams)
                                                        .FirstOrDefault(s => s.SQLExecId == id);
                if (exec is null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                GetCreatedQueryDetailViewModel result = Mapper.Map<GetCreatedQueryDetailViewModel>(exec);
                #region Sort fields
                // Ordering by length and then ordinally follows spreadsheet column order: "AA",
                // "B", "A" come out as "A", "B", "AA", where a plain string sort would give "A",
                // "AA", "B".
                result.QuerySelectedColumnsList = result.QuerySelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                result.QueryConditionsList = result.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();
                result.QueryParametersList = result.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();
                result.QuerySortsByList = result.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();
                #endregion

                #region Query Function
                // For each selected column flagged HasFunction, this loads the function's declared
                // parameters and the stored relation row. It then deserializes the relation's
                // ArgsJson and pairs each declared parameter with the stored argument that has the
                // same ParameterOrder.
                for (int i = 0; i < result.QuerySelectedColumnsList.Count; i++)
                {
                    if (result.QuerySelectedColumnsList[i].HasFunction)
                    {
                        GetQuerySelectedColumnListViewModel colimns = result.QuerySelectedColumnsList[i];
                        int functionId = colimns.FunctionId.Value;
                        int sqlExecId = colimns.SQLExecId;
                        // Columns find their relation row by matching the column's SeqNo against
                        // QueryColumnId. Conditions use CreatorSeq instead.
                        int queryColumnId = colimns.SeqNo;
                        tQQSQLFunction function = _dbContext.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters).FirstOrDefault(fr => fr.FunctionId == functionId);
                        tQQSQLFunctionRelation functionRelation = _dbContext.tQQSQLFunctionRelations.FirstOrDefault(fr => fr.SQLExecId == sqlExecId && fr.QueryColumnId == queryColumnId);
                        SQLQueryFunctionArgNode sqlFunctionNode = JsonConvert.DeserializeObject<SQLQueryFunctionArgNode>(functionRelation.ArgsJson);
                        List<int> FunctionCategoryIds = _dbContext.tQQSQLFunctionCatTags.Where(c => c.FunctionId == functionId).Select(c => c.FunctionCategoryId).ToList();
                        foreach (var param in function.tQQSQLFunctionParameters)
                        {
                            ParameterQueryInfoFunction argInfo = sqlFunctionNode.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            // For a "Constant" argument the binding keeps only ConstantValue, and
                            // it zeroes SQLExecId and SeqNo and blanks ColumnName and IsDataType.
                            // For any other type it carries the column reference and the
                            // parameter's DataType, and ConstantValue is null.
                            bool isConstant = argInfo.ParameterType == "Constant";
                            // Category ids are assigned inside the parameter loop, so a function
                            // with no declared parameters leaves FunctionCategoryIds unset.
                            colimns.FunctionCategoryIds = FunctionCategoryIds;
                            colimns.FunctionParamInfos.Add(new FunctionParamQueryBindingModel
                            {
                                SQLExecId = isConstant ? 0 : argInfo.SQLExecId,
                                SeqNo = isConstant ? 0 : argInfo.SeqNo,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : argInfo.ColumnName,
                                ParameterType = argInfo.ParameterType,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? argInfo.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });
                        }
                    }
                }
                // OrderIndex reflects position after the CreatorSeq sort, so conditions with
                // CreatorSeq 3, 7, 9 get OrderIndex 1, 2, 3.
                for (int i = 0; i < result.QueryConditionsList.Count; i++)
                {
                    result.QueryConditionsList[i].OrderIndex = i + 1;
                    if (result.QueryConditionsList[i].HasFunction)
                    {
                        GetQueryConditionListViewModel whereList = result.QueryConditionsList[i];
                        int functionId = whereList.FunctionId.Value;
                        int sqlExecId = whereList.SQLExecId;
                        int queryConditionId = whereList.CreatorSeq;
                        tQQSQLFunction function = _dbContext.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters).FirstOrDefault(fr => fr.FunctionId == functionId);
                        // Condition relations are keyed by SQLQueryConditionId equal to the
                        // condition's CreatorSeq, not its SeqNo.
                        tQQSQLFunctionRelation functionRelation = _dbContext.tQQSQLFunctionRelations.FirstOrDefault(fr => fr.SQLExecId == sqlExecId && fr.SQLQueryConditionId == queryConditionId);
                        SQLQueryFunctionArgNode sqlFunctionNode = JsonConvert.DeserializeObject<SQLQueryFunctionArgNode>(functionRelation.ArgsJson);
                        List<int> FunctionCategoryIds = _dbContext.tQQSQLFunctionCatTags
                            .Where(c => c.FunctionId == functionId).Select(c => c.FunctionCategoryId).ToList();
                        foreach (var param in function.tQQSQLFunctionParameters)
                        {
                            ParameterQueryInfoFunction argInfo = sqlFunctionNode.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            // Binding rules match the column case: a constant carries only its
                            // value, and any other type carries the column reference and data
                            // type.
                            bool isConstant = argInfo.ParameterType == "Constant";
                            whereList.FunctionCategoryIds = FunctionCategoryIds;
                            whereList.FunctionParamInfos.Add(new FunctionParamQueryBindingModel
                            {
                                SQLExecId = isConstant ? 0 : argInfo.SQLExecId,
                                SeqNo = isConstant ? 0 : argInfo.SeqNo,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : argInfo.ColumnName,
                                ParameterType = argInfo.ParameterType,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? argInfo.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });
                        }
                    }
                }
                // Parameters and sorts get the same 1-based order indexes as conditions, following
                // their CreatorSeq order.
                for (int i = 0; i < result.QueryParametersList.Count; i++)
                {
                    result.QueryParametersList[i].OrderIndex = i + 1;
                }
                for (int i = 0; i < result.QuerySortsByList.Count; i++)
                {
                    result.QuerySortsByList[i].OrderIndex = i + 1;
                }
                #endregion

                #region View Columns
                // Unlike the lookup at the start, this one has no IsActive filter.
                tQQDatabase database1 = _dbContext.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId);
                if(database1 != null)
                {
                    // The aliases are double-quoted so PostgreSQL keeps their case instead of
                    // folding them to lowercase, which keeps them aligned with the view model's
                    // property names. The filter matches TABLE_NAME alone, so same-named objects
                    // in several schemas all contribute rows.
                    var SqlTableViewColumns = @"
                        SELECT 
                            COLUMN_NAME as ""ColumnName"",
                            DATA_TYPE AS ""IsDataType"", 
                            CHARACTER_MAXIMUM_LENGTH AS ""ISMaxChar""
                        FROM information_schema.COLUMNS
                        WHERE TABLE_NAME = @Table";
                    var parameterViewColumns = new[]
                    {
                        new  NpgsqlParameter
                        {
                            // The table name is passed as a bound parameter rather than spliced
                            // into the SQL text.
                            ParameterName = "@Table",
                            Value = exec.FromObjectName,
                            Direction = ParameterDirection.Input
                        }
                    };
                    // The raw query runs through the shared executor, not the Entity Framework
                    // context above.
                    List<GetQueryViewColumnViewModel> viewColumns = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(SqlTableViewColumns, parameterViewColumns);
                    result.ViewColumnsList = viewColumns;
                }
                #endregion

                #region Query Status
                // Each condition's stored ConditionType is matched against ConditionTypeDesc, and
                // the matching row supplies a display label. Conditions with no match keep
                // whatever label the mapping gave them.
                foreach (var item in result.QueryConditionsList)
                {
                    var conditiontype = _dbContext.tQQConditionTypes.FirstOrDefault(a => a.ConditionTypeDesc.Equals(item.ConditionType));
                    if (conditiontype != null)
                    {
                        item.ConditionTypeLabel = conditiontype.Label;
                    }
                }


                // If the query's StatusId has no status row, QueryStatus keeps its mapped value.
                var status = _dbContext.tQQStatuses.FirstOrDefault(a => a.StatusId == exec.StatusId);
                if (status != null)
                {
                    result.QueryStatus = status.StatusDescription;
                }

                #endregion

            #region View Name
                // The view is located by its SQLName equal to the query's FromObjectName. With no
                // match, ViewStatus, SQLViewId and IsCreatedView are left as mapped.
                var view = _dbContext.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(exec.FromObjectName));
                if (view != null)
                {
                    var viewstatus = _dbContext.tQQStatuses.FirstOrDefault(a => a.StatusId == view.StatusId);
                    if (viewstatus != null)
                    {
                        result.ViewStatus = viewstatus.StatusDescription;
                    }

                    result.SQLViewId = view.SQLViewId;
                    // A null IsCreatedView is reported as false.
                    result.IsCreatedView = view.IsCreatedView == null ? false : (bool)view.IsCreatedView;
                }
                #endregion

                #region Epilogue
                // The stored epilogue text is broken down by the helper into the structure the
                // detail view exposes.
                result.EpilogueBreakDown = GenerateHelper.BreakDownEpilogue(exec.Epilogue);
                #endregion

                return result;
            }
        }

    }
}
