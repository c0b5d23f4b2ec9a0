/*
 * Loads one saved query definition for display or editing, after checking that the requesting user
 * exists with LockoutEnabled false and that the requested database is active. The query row and
 * its child collections are loaded through a single context, mapped into a view model, and then
 * enriched. The enrichment orders the lists, rebuilds function argument bindings from stored JSON,
 * and numbers conditions, parameters and sorts. It also fetches the selectable columns of the
 * source object from INFORMATION_SCHEMA through _executor, resolves condition labels and status
 * descriptions, and attaches any matching view record and a breakdown of the epilogue.
 */
using AutoMapper;
using WelveRio.Models.IRepository;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using System.Data.Common;
using WelveRio.Models.IRepositoryHelpers;
using MySql.Data.MySqlClient;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.DataControllerModels;
using WelveRio.Helpers;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMySQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Throws a plain Exception when the user, the active database or the query is not found;
        /// callers only get the message text.
        /// </summary>
        private GetCreatedQueryDetailViewModel GetDetailCreatedQueryMySQL(int id, CommonEQQRequestModel model, string userId)
        {
            // Every lookup below shares this context, which is disposed when the method returns;
            // only the INFORMATION_SCHEMA read goes through _executor instead.
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // A user whose LockoutEnabled flag is true is treated the same as a missing one.
                var user = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception($"User Id is not found or inactive.");
                }
                var database = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception($"Database Id is not found or inactive.");
                }

                // The child collections are included eagerly so the mapper can read them while the
                // context is still open; the row is matched by SQLExecId alone.
                var result = context.tqqsqlexecs
                        .Include("tQQSQLCreatorColumns")
                        .Include("tQQSQLCreatorParams")
                        .Include("tQQSQLCreatorSortBies")
                        .Include("tQQSQLCreatorStaticWheres")
                        .Include("tQQSQLExecParams").Where(s => s.SQLExecId == id).FirstOrDefault();
                if (result == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                var final = Mapper.Map<GetCreatedQueryDetailViewModel>(result);

                // Sorting by length first and then ordinally gives spreadsheet column order, for
                // example A, B, Z, AA, AB, whereas a plain string sort would put AA before B.
                final.QuerySelectedColumnsList = final.QuerySelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                // The CreatorSeq ordering fixes the positions that the OrderIndex loops below turn
                // into 1-based numbers.
                final.QueryConditionsList = final.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();
                final.QueryParametersList = final.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();
                final.QuerySortsByList = final.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();

                //show functions
                for (int i = 0; i < final.QuerySelectedColumnsList.Count; i++)
                {
                    // Only columns flagged HasFunction get parameter bindings; other columns keep
                    // whatever the mapper produced.
                    if (final.QuerySelectedColumnsList[i].HasFunction == true)
                    {
                        var item = final.QuerySelectedColumnsList[i];
                        // A column flagged HasFunction must carry a FunctionId, because .Value
                        // throws on a null one.
                        int functionId = item.FunctionId.Value;
                        int sqlExecId = item.SQLExecId;
                        // For columns, the function relation is keyed by the column's SeqNo as
                        // QueryColumnId.
                        int queryColumnId = item.SeqNo;
                        var function = context.tqqsqlfunctions.Include(f => f.tqqsqlfunctionparameters).FirstOrDefault(fr => fr.FunctionId == functionId);
                        var functionRelation = context.tqqsqlfunctionrelations.FirstOrDefault(fr => fr.SQLExecId == sqlExecId && fr.QueryColumnId == queryColumnId);
                        // ArgsJson holds one stored argument per function parameter, and these are
                        // paired with the function's parameter definitions by ParameterOrder.
                        var inputArg = JsonConvert.DeserializeObject<SQLQueryFunctionArgNode>(functionRelation.ArgsJson);

                        var functionCategoryIds = context.tqqsqlfunctioncattags.Where(c => c.FunctionId == functionId).Select(c => c.FunctionCategoryId).ToList();
                        foreach (var param in function.tqqsqlfunctionparameters)
                        {
                            var iArg = (inputArg.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder));
                            // A "Constant" argument keeps only its ConstantValue; otherwise it
                            // refers to a column and keeps SQLExecId, SeqNo, ColumnName and the
                            // parameter's DataType, leaving ConstantValue null.
                            var iType = iArg.ParameterType == "Constant";
                            // The same category id list is assigned on every pass, so it is set
                            // only when the function has at least one parameter.
                            item.FunctionCategoryIds = functionCategoryIds;
                            // Entries are appended in the order the function's parameters are
                            // enumerated.
                            item.FunctionParamInfos.Add(new FunctionParamQueryBindingModel
                            {
                                SQLExecId = iType ? 0 : iArg.SQLExecId,
                                SeqNo = iType ? 0 : iArg.SeqNo,
                                ParamName = param.ParameterName,
                                ColumnName = iType ? string.Empty : iArg.ColumnName,
                                ParameterType = iArg.ParameterType,
                                IsDataType = iType ? string.Empty : param.DataType,
                                ConstantValue = iType ? iArg.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired

                            });
                        }
                    }
                }

                for (int i = 0; i < final.QueryConditionsList.Count; i++)
                {
                    // OrderIndex is 1-based and follows the sorted order; for CreatorSeq values 2,
                    // 5 and 9, the indexes are 1, 2 and 3.
                    final.QueryConditionsList[i].OrderIndex = i + 1;
                    if (final.QueryConditionsList[i].HasFunction == true)
                    {
                        var item = final.QueryConditionsList[i];
                        int functionId = item.FunctionId.Value;
                        int sqlExecId = item.SQLExecId;
                        // For conditions, the relation is keyed by CreatorSeq as
                        // SQLQueryConditionId, not by SeqNo as it is for columns.
                        int queryConditionId = item.CreatorSeq;

                        var function = context.tqqsqlfunctions.Include(f => f.tqqsqlfunctionparameters).FirstOrDefault(fr => fr.FunctionId == functionId);
                        var functionRelation = context.tqqsqlfunctionrelations.FirstOrDefault(fr => fr.SQLExecId == sqlExecId && fr.SQLQueryConditionId == queryConditionId);
                        var inputArg = JsonConvert.DeserializeObject<SQLQueryFunctionArgNode>(functionRelation.ArgsJson);

                        var functionCategoryIds = context.tqqsqlfunctioncattags.Where(c => c.FunctionId == functionId).Select(c => c.FunctionCategoryId).ToList();
                        foreach (var param in function.tqqsqlfunctionparameters)
                        {
                            var iArg = (inputArg.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder));
                            var iType = iArg.ParameterType == "Constant";
                            item.FunctionCategoryIds = functionCategoryIds;
                            item.FunctionParamInfos.Add(new FunctionParamQueryBindingModel
                            {
                                SQLExecId = iType ? 0 : iArg.SQLExecId,
                                SeqNo = iType ? 0 : iArg.SeqNo,
                                ParamName = param.ParameterName,
                                ColumnName = iType ? string.Empty : iArg.ColumnName,
                                ParameterType = iArg.ParameterType,
                                IsDataType = iType ? string.Empty : param.DataType,
                                ConstantValue = iType ? iArg.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });
                        }
                    }
                }

                for (int i = 0; i < final.QueryParametersList.Count; i++)
                {
                    final.QueryParametersList[i].OrderIndex = i + 1;
                }

                for (int i = 0; i < final.QuerySortsByList.Count; i++)
                {
                    final.QuerySortsByList[i].OrderIndex = i + 1;
                }

                //view columns sent to front that can be selected on the select column
                var database2 = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if(database2 != null)
                {
                    // Columns are matched on the table name alone, with no schema filter, and the
                    // name is passed as the bound @Table parameter rather than joined into the SQL
                    // text.
                    string sqlcommand = @"select COLUMN_NAME as ColumnName,DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";
                    MySqlParameter[] parameters = 
                    {
                        new MySqlParameter
                        {
                            ParameterName = "@Table",
                            Value = result.FromObjectName,
                            Direction = ParameterDirection.Input
                        }
                    };
                    // The column list replaces ViewColumnsList and is used as the set the front
                    // end can pick columns from.
                    var viewColumnslist = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(sqlcommand, parameters);
                    final.ViewColumnsList = viewColumnslist;
                }

                foreach (var item in final.QueryConditionsList)
                {
                    // The label is found by exact text match of ConditionType against
                    // ConditionTypeDesc, one lookup per condition, and stays unset when nothing
                    // matches.
                    var conditionType = context.tqqconditiontypes.Where(a => a.ConditionTypeDesc.Equals(item.ConditionType)).FirstOrDefault();
                    if (conditionType != null)
                    {
                        item.ConditionTypeLabel = conditionType.Label;
                    }
                }

                // QueryStatus is left as mapped when the query's StatusId has no status row.
                var status = context.tqqstatus.Where(a => a.StatusId == result.StatusId).FirstOrDefault();
                if (status != null)
                {
                    final.QueryStatus = status.StatusDescription;
                }
                //find created view
                var view = context.tqqsqlviews.Where(a => a.SQLName.Equals(result.FromObjectName)).FirstOrDefault();
                if (view != null)
                {
                    var vs = context.tqqstatus.Where(a => a.StatusId == view.StatusId).FirstOrDefault();
                    if (vs != null)
                    {
                        final.ViewStatus = vs.StatusDescription;
                    }
                    final.SQLViewId = view.SQLViewId;
                    final.IsCreatedView = view.IsCreatedView ?? false;
                }

                //reassemble epilogue
                final.EpilogueBreakDown = GenerateHelper.BreakDownEpilogue(result.Epilogue);

                return final;
            }
        }
    }
}
