/*
 * Builds a sorted, filtered and paged list of saved queries for a user who is not lockout-enabled,
 * and turns a function-argument binding model into a SQL function argument node.
 * GetManageQueriesMSSQL applies the order from GetOrderingString (or SQLName by default) and turns
 * filters into dynamic LINQ strings or direct predicates. It counts the filtered rows, pages them,
 * maps them with AutoMapper, and then fills in each row's status, view and query type with
 * separate lookups. CreateSQLFunctionArg loads an active function and pairs each declared
 * parameter with the caller's info by parameter order. Each method creates and disposes its own
 * context.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;
using System.Web.Http.Results;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {

        private GetQueriesManageViewModel GetManageQueriesMSSQL(QueryModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                // Users with LockoutEnabled set are treated the same as missing ids, and the
                // method throws before any query rows are read.
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                IQueryable<tQQSQLExec> lstQueries = context.tQQSQLExecs.AsQueryable();

                // An ordering is always applied, because Entity Framework needs an ordered query
                // before the Skip in the paging step.
                if (model.Order != null)
                {
                    lstQueries = lstQueries.OrderBy(GetOrderingString(model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    lstQueries = lstQueries.OrderBy(s => s.SQLName);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> lstWheres = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // StatusId takes a comma-separated list and skips parts that do not
                            // parse as integers. For example, "1,x,3" becomes "(StatusId=1 or
                            // StatusId=3)".
                            if (filter.FieldName == "StatusId")
                            {
                                string statusWheresStr = string.Empty;
                                string[] statuses = filter.FilterValue.Split(',');
                                foreach (string status in statuses)
                                {
                                    int statusId;
                                    if (!int.TryParse(status, out statusId))
                                    {
                                        continue;
                                    }
                                    if (!string.IsNullOrEmpty(statusWheresStr))
                                    {
                                        statusWheresStr += " or ";
                                    }
                                    statusWheresStr += string.Format("{0}={1}", filter.FieldName, statusId);
                                }
                                statusWheresStr = "(" + statusWheresStr + ")";

                                lstWheres.Add(statusWheresStr);
                            }
                            else if (filter.FieldName == "DatabaseId")
                            {
                                // If the value does not parse, dbId stays 0 and the lookup uses 0.
                                // A database that is not found throws instead of being ignored.
                                int dbId = 0;
                                int.TryParse(filter.FilterValue, out dbId);
                                var database = context.tQQDatabases.Where(s => s.DatabaseId == dbId).FirstOrDefault();

                                if (database != null)
                                {
                                    var dbCatalog = database.Database;
                                    var dbSchema = database.Schema;
                                    // This filter is applied as a lambda on the query right away,
                                    // not added to lstWheres, so it matches the catalog and schema
                                    // of the chosen database row.
                                    lstQueries = lstQueries.Where(s => s.SQLCatalog == dbCatalog && s.SQLSchema == dbSchema);
                                }
                                else
                                {
                                    throw new Exception(string.Format("{0} is not found.", "Using database Id"));
                                }
                            }
                            else
                            {
                                string whereStr = Utility.GetWhereConditionString(typeof(tQQSQLExec), filter.FieldName, filter.FilterValue);
                                lstWheres.Add(whereStr);
                            }
                        }
                    }

                    // All string conditions are joined with AND into one dynamic LINQ Where. For
                    // example, a status and a name filter give "(StatusId=1 or StatusId=3) AND
                    // <name condition>".
                    if (lstWheres.Count > 0)
                    {
                        if (lstWheres.Count > 1)
                        {
                            string whereStr = string.Join(" AND ", lstWheres);
                            lstQueries = lstQueries.Where(whereStr);
                        }
                        else
                        {
                            lstQueries = lstQueries.Where(lstWheres[0]);
                        }
                    }
                }

                // The count is taken after filtering and before paging, so TotalItems is the
                // number of matching rows, not the size of the page.
                int totalItems = lstQueries.Count();
                if (model.GetAll)
                {
                    model.Page = 1;
                }
                else
                {
                    // For example, Page 3 with Count 20 skips 40 rows and takes 20. When GetAll is
                    // set, all filtered rows are returned and CurrentPage is reported as 1.
                    lstQueries = lstQueries.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }

                // AsEnumerable ends the database query here, so the AutoMapper mapping and the
                // lookups below run in memory, with extra queries for each row.
                var data = lstQueries.AsEnumerable().Select(f => Mapper.Map<GetQueryManageViewModel>(f)).ToList();
                foreach (var item in data)
                {
                    var queryStatus = context.tQQStatus.Where(a => a.StatusId == item.StatusId).FirstOrDefault();
                    item.QueryStatus = queryStatus != null ? queryStatus.StatusDescription : string.Empty;

                    // The view is matched on its SQLName equal to the row's FromObjectName. When
                    // no view matches, ViewStatus, SQLViewId and IsCreatedView keep their mapped
                    // values.
                    var queryView = context.tQQSQLViews.Where(a => a.SQLName.Equals(item.FromObjectName)).FirstOrDefault();
                    if (queryView != null)
                    {
                        var viewStatus = context.tQQStatus.Where(a => a.StatusId == queryView.StatusId).FirstOrDefault();
                        item.ViewStatus = viewStatus != null ? viewStatus.StatusDescription : string.Empty;
                        item.SQLViewId = queryView.SQLViewId;
                        item.IsCreatedView = queryView.IsCreatedView.GetValueOrDefault();
                    }

                    var queryType = context.tQQTypeQueries.Where(a => a.QuickQueryTypeKey == item.QuickQueryTypeKey).FirstOrDefault();
                    item.QueryType = queryType != null ? queryType.QuickQueryType : string.Empty;
                   
                }

                GetQueriesManageViewModel VM = new GetQueriesManageViewModel()
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };

                return VM;
            }
        }

        /// <summary>
        /// Field names are matched against tQQSQLExec properties without regard to case, and the
        /// property's declared name is returned. For example, ("sqlname", " DESC ") gives "SQLName
        /// DESC", and a null or blank type gives "SQLName", which dynamic LINQ sorts ascending. The
        /// field must be a property name and the direction one of four fixed words, which limits
        /// the ordering string to those values.
        /// </summary>
        private static string GetOrderingString(string fieldName, string type)
        {
            var property = typeof(tQQSQLExec).GetProperties()
                .FirstOrDefault(p => string.Equals(p.Name, fieldName, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                throw new Exception(string.Format("{0} is not found.", "Order field"));
            }

            string direction = (type ?? string.Empty).Trim();
            string[] allowedDirections = { "asc", "desc", "ascending", "descending" };
            if (direction.Length > 0 && !allowedDirections.Contains(direction, StringComparer.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("{0} is not valid.", "Order type"));
            }

            return (property.Name + " " + direction).Trim();
        }

        /// <summary>
        /// Returns null when the binding model has no parameter infos. Otherwise it loads the
        /// active function with its parameters and syntax rows in one query and builds an argument
        /// list from them.
        /// </summary>
        private SQLQueryFunctionArgNode CreateSQLFunctionArg(SQLQueryFunctionArgBindingModel argBindingModel)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                if (argBindingModel.FunctionParamInfos != null && argBindingModel.FunctionParamInfos.Any())
                {
                    //get SQL function Info
                    var sqlFunction = context.tQQSQLFunctions
                        .Include(f => f.tQQSQLFunctionParameters)
                        .Include(f => f.tQQSQLFunctionSyntaxs)
                        .Where(f => f.FunctionId == argBindingModel.FunctionId && f.IsActive).FirstOrDefault();                   

                    // The null-conditional operators let this log line run before the null check,
                    // so a missing function is also logged.
                    Utility.LogInformation(string.Format("CreateSQLFunctionArg - Function: {0}, Parameters: {1}",
                                sqlFunction?.FunctionName, sqlFunction?.tQQSQLFunctionParameters?.Count()));

                    if (sqlFunction == null)
                    {
                        throw new Exception("SQL function Id is not found or inactive.");
                    }

                    // The syntax template is the one whose DatabaseType equals "SQLServer" when
                    // DBSystem is MSSQL, and otherwise equals the DBSystem name itself.
                    var result = new SQLQueryFunctionArgNode()
                    {
                        Name = sqlFunction.FunctionName,
                        SyntaxTemplate = sqlFunction.tQQSQLFunctionSyntaxs
                            .FirstOrDefault(s => s.DatabaseType == (ConnectionSQLModel.DBSystem.ToString() == "MSSQL" ? "SQLServer" : ConnectionSQLModel.DBSystem.ToString())).SyntaxTemplate,
                        Args = new List<ParameterQueryInfoFunction>()
                    };

                    // Every declared parameter needs an info with the same ParameterOrder, or the
                    // method throws. Infos with no matching parameter are ignored, and when two
                    // share an order, the first one is used.
                    foreach (var funcParam in sqlFunction.tQQSQLFunctionParameters)
                    {
                        var funcParamInfo = argBindingModel.FunctionParamInfos
                            .FirstOrDefault(f => f.ParameterOrder == funcParam.ParameterOrder);
                        if (funcParamInfo == null)
                        {
                            throw new Exception(string.Format("Parameter info for order {0} is not found.", funcParam.ParameterOrder));
                        }

                        // The comparison with "Constant" is case-sensitive. A constant parameter
                        // gets SQLExecId 0, SeqNo 0 and an empty ColumnName and keeps its
                        // ConstantValue, while a column parameter keeps its column reference and
                        // has ConstantValue set to null.
                        bool IsConstant = funcParamInfo.ParameterType == "Constant";
                        string logInfo = string.Format("  Parameter Order: {0}\n", funcParam.ParameterOrder);
                        logInfo += string.Format("    Parameter Name: '{0}'\n", funcParam.ParameterName);
                        logInfo += string.Format("    DB DataType: '{0}'\n", funcParam.DataType);
                        logInfo += string.Format("    IsConstant: {0}\n", IsConstant);
                        logInfo += string.Format("    ParamInfo ParameterType: '{0}'\n", funcParamInfo.ParameterType);
                        Utility.LogInformation(logInfo);

                        // DataType, ParameterName, ParameterOrder and IsRequired come from the
                        // function definition, not from the caller's info, so callers cannot
                        // change them.
                        var funcQueryParamInfo = new ParameterQueryInfoFunction
                        {
                            SQLExecId = IsConstant ? 0 : funcParamInfo.SQLExecId,
                            SeqNo = IsConstant ? 0 : funcParamInfo.SeqNo,
                            ColumnName = IsConstant ? string.Empty : funcParamInfo.ColumnName,
                            DataType = funcParam.DataType,
                            ParameterName = funcParam.ParameterName,
                            ParameterType = funcParamInfo.ParameterType,
                            ConstantValue = IsConstant ? funcParamInfo.ConstantValue : null,
                            ParameterOrder = funcParam.ParameterOrder,
                            IsRequired = funcParam.IsRequired
                        };

                        result.Args.Add(funcQueryParamInfo);
                    }

                    return result;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
