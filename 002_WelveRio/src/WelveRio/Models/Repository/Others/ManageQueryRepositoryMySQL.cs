/*
 * Reads one page of saved SQL query records from the MySQL context and adds status, view and
 * query-type text to each. It also builds a function-argument node from a stored function
 * definition and the parameter infos the caller supplies. Both methods open their own context from
 * _mySQLEQQDbContext and dispose it before returning. GetManageQueriesMySQL calls
 * GetOrderExpression to turn the client's sort field into a checked Dynamic LINQ ordering string.
 * It joins its filter fragments with AND into one Dynamic LINQ Where whose @n placeholders index
 * into a shared value list.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic;
using System.Reflection;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMySQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Get Manage Queries for MySql
        /// </summary>
        private GetQueriesManageViewModel GetManageQueriesMySQL(QueryModel model, string userId)
        {
            // Every lookup below runs through this one context, so results are mapped into view
            // models before the using block disposes it.
            using (var context = _mySQLEQQDbContext.Create())
            {
                // Only a row with this Id and LockoutEnabled false passes; otherwise the method
                // throws before any query record is read.
                var loginUser =
                    context.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false)
                        .FirstOrDefault();

                if (loginUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // The query stays unexecuted, so sorting and filtering are added to the SQL and
                // nothing runs until Count below.
                var dbQueries = context.tqqsqlexecs.AsQueryable();
                if (model.Order != null)
                {
                    // The field and direction are checked first, so only a real property name
                    // reaches the ordering string. For example, FieldName "sqlname" with Type
                    // "DESC" becomes "SQLName DESC".
                    dbQueries = dbQueries.OrderBy(GetOrderExpression(model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    // Without a requested order the rows are sorted by SQLName, so Skip/Take
                    // paging gets a fixed order.
                    dbQueries = dbQueries.OrderBy(s => s.SQLName);
                }

                int queryCount;
                List<GetQueryManageViewModel> data;

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    // listFilter holds predicate fragments that are joined later; filterValues
                    // holds the values their @0, @1… placeholders refer to, in the same order.
                    var listFilter = new List<string>();
                    var filterValues = new List<object>();
                    foreach (var f in model.Filters)
                    {
                        // A filter with a null or empty value is skipped and adds no condition.
                        if (!string.IsNullOrEmpty(f.FilterValue))
                        {
                            // StatusId takes a comma-separated list that becomes an OR group. For
                            // example, "1,3" becomes "(StatusId=1 or StatusId=3)".
                            if (f.FieldName == "StatusId")
                            {
                                var statusFilter = string.Empty;
                                var statusIds = f.FilterValue.Split(',');
                                foreach (var statusId in statusIds)
                                {
                                    if (!string.IsNullOrEmpty(statusFilter))
                                    {
                                        statusFilter += " or ";
                                    }

                                    int parsedStatusId;
                                    // Each piece must parse as an integer; an empty piece, such as
                                    // the tail of "1,", makes the method throw. Surrounding spaces
                                    // are accepted by int.TryParse, so "1, 3" works.
                                    if (!int.TryParse(statusId, out parsedStatusId))
                                    {
                                        throw new Exception(string.Format("{0} is not a valid status Id.", statusId));
                                    }

                                    statusFilter += string.Format("{0}={1}", f.FieldName, parsedStatusId);
                                }

                                // The parentheses keep the OR group as one term when the fragments
                                // are joined with AND.
                                statusFilter = "(" + statusFilter + ")";
                                listFilter.Add(statusFilter);
                            }
                            else if (f.FieldName == "DatabaseId")
                            {
                                int dbId;
                                int.TryParse(f.FilterValue, out dbId);
                                // Query records are filtered by catalog name, so the id is first
                                // resolved to its tqqdatabases row, and the method throws when no
                                // row matches.
                                var dbObj =
                                    context.tqqdatabases.Where(s => s.DatabaseId == dbId).FirstOrDefault();
                                if (dbObj != null)
                                {
                                    // The placeholder index is the list count before the Add. The
                                    // first such filter writes "SQLCatalog = @0", and its value
                                    // then lands at index 0.
                                    var dbNameFilter = string.Format("SQLCatalog = @{0}", filterValues.Count);
                                    filterValues.Add(dbObj.Database);
                                    listFilter.Add(dbNameFilter);
                                }
                                else
                                {
                                    throw new Exception(string.Format("{0} is not found.", "Using database Id"));
                                }
                            }
                            else
                            {
                                // Every other field is turned into a condition by
                                // Utility.GetWhereConditionString against tqqsqlexec, and its
                                // result is added as it stands.
                                var whereCon = Utility.GetWhereConditionString(typeof(tqqsqlexec),
                                    f.FieldName, f.FilterValue, null);
                                listFilter.Add(whereCon);
                            }
                        }
                    }

                    // When every filter had an empty value, no Where is applied and all records
                    // remain.
                    if (listFilter.Count > 0)
                    {
                        if (listFilter.Count > 1)
                        {
                            var filterStr = string.Join(" AND ", listFilter);
                            dbQueries = dbQueries.Where(filterStr, filterValues.ToArray());
                        }
                        else
                        {
                            dbQueries = dbQueries.Where(listFilter[0], filterValues.ToArray());
                        }
                    }
                }

                // The total is counted after filtering but before paging, so TotalItems covers
                // every matching record.
                queryCount = dbQueries.Count();

                // GetAll returns every matching row and reports page 1. Otherwise Page 3 with
                // Count 20 skips 40 rows and takes 20.
                if (model.GetAll)
                {
                    model.Page = 1;
                }
                else
                {
                    dbQueries = dbQueries.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }

                // AsEnumerable runs the query here, so the AutoMapper mapping works on loaded
                // entities and is not sent to the database.
                data = dbQueries.AsEnumerable().Select(f => Mapper.Map<GetQueryManageViewModel>(f)).ToList();

                tqqstatu status;
                tqqsqlview view;
                tqqstatu viewStatus;
                tqqtypequery quickQueryType;

                // Each mapped item needs up to four more single-row queries. A lookup that finds
                // nothing leaves the text empty instead of failing.
                foreach (var item in data)
                {
                    status = context.tqqstatus.Where(a => a.StatusId == item.StatusId).FirstOrDefault();
                    item.QueryStatus = status != null ? status.StatusDescription : string.Empty;

                    view = context.tqqsqlviews.Where(a => a.SQLName.Equals(item.FromObjectName)).FirstOrDefault();
                    // The view is matched by SQLName against FromObjectName. With no match,
                    // ViewStatus, SQLViewId and IsCreatedView keep their mapped values.
                    if (view != null)
                    {
                        viewStatus = context.tqqstatus.Where(a => a.StatusId == view.StatusId).FirstOrDefault();
                        item.ViewStatus = viewStatus != null ? viewStatus.StatusDescription : string.Empty;
                        item.SQLViewId = view.SQLViewId;
                        // A null IsCreatedView is reported as false.
                        item.IsCreatedView = view.IsCreatedView.GetValueOrDefault();
                    }

                    quickQueryType = context.tqqtypequeries.Where(a => a.QuickQueryTypeKey == item.QuickQueryTypeKey).FirstOrDefault();
                    item.QueryType = quickQueryType != null ? quickQueryType.QuickQueryType : string.Empty;
                }

                // ItemPerPage echoes the requested Count, even when GetAll returned every row.
                return new GetQueriesManageViewModel
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = queryCount,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Looks up a public instance property of tqqsqlexec, ignoring case, and returns its
        /// declared name plus an optional direction. A null or unknown field throws. For example,
        /// ("statusid", " desc ") gives "StatusId desc".
        /// </summary>
        private static string GetOrderExpression(string fieldName, string direction)
        {
            var property = typeof(tqqsqlexec).GetProperty(fieldName ?? string.Empty,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new Exception(string.Format("{0} is not a valid sort field.", fieldName));
            }

            // An empty or blank direction is allowed and leaves only the property name. Any other
            // text must be asc, desc, ascending or descending, in any case.
            var dir = (direction ?? string.Empty).Trim();
            if (dir.Length > 0 &&
                !new[] { "asc", "desc", "ascending", "descending" }.Contains(dir, StringComparer.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("{0} is not a valid sort direction.", direction));
            }

            // The Trim drops the trailing space left when the direction is empty.
            return (property.Name + " " + dir).Trim();
        }

        private SQLQueryFunctionArgNode CreateSQLFunctionArg(SQLQueryFunctionArgBindingModel argBindingModel)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                // Without parameter infos the method returns null and queries nothing.
                if (argBindingModel.FunctionParamInfos != null && argBindingModel.FunctionParamInfos.Any())
                {
                    // Parameters and syntaxes are loaded eagerly because both are read below,
                    // after the function row is fetched. Only an active function with the given id
                    // counts.
                    var arg = context.tqqsqlfunctions.Include(f => f.tqqsqlfunctionparameters)
                        .Include(f => f.tqqsqlfunctionsyntaxs)
                        .FirstOrDefault(f => f.FunctionId == argBindingModel.FunctionId && f.IsActive);

                    if (arg == null)
                    {
                        throw new Exception(string.Format("Function Id {0} is not found or inactive.", argBindingModel.FunctionId));
                    }

                    // Add this logging statement to help with debugging
                    Utility.LogInformation(string.Format("CreateSQLFunctionArg - Function: {0}, Parameters: {1}",
                        arg?.FunctionName,
                        arg?.tqqsqlfunctionparameters?.Count()));

                    // Get the syntax template from database
                    var syntaxTemplate = arg.tqqsqlfunctionsyntaxs.FirstOrDefault(s => s.DatabaseType == ConnectionSQLModel.DBSystem.ToString())?.SyntaxTemplate;

                    // MySQL doesn't support "public." prefix - remove it
                    if (!string.IsNullOrEmpty(syntaxTemplate) && syntaxTemplate.Contains("public."))
                    {
                        syntaxTemplate = syntaxTemplate.Replace("public.", ""); // Remove "public." prefix
                        Utility.LogInformation($"MySQL: Removed 'public.' schema prefix from syntax template: {syntaxTemplate}");
                    }

                    // SyntaxTemplate stays null when the function has no syntax row for the
                    // current ConnectionSQLModel.DBSystem.
                    var functionNode = new SQLQueryFunctionArgNode()
                    {
                        Name = arg.FunctionName,
                        SyntaxTemplate = syntaxTemplate,
                        Args = new List<ParameterQueryInfoFunction>()
                    };

                    // Args follow the order of the stored parameters. Every stored parameter needs
                    // an info with the same ParameterOrder, or the method throws; extra infos are
                    // ignored.
                    foreach (var funcParam in arg.tqqsqlfunctionparameters)
                    {
                        var paramInfo = argBindingModel.FunctionParamInfos.FirstOrDefault(f => f.ParameterOrder == funcParam.ParameterOrder);
                        if (paramInfo == null)
                        {
                            throw new Exception(string.Format("Parameter info for order {0} is not found.", funcParam.ParameterOrder));
                        }

                        // Determine if parameter is constant
                        bool isConstantParam = paramInfo.ParameterType == "Constant";

                        // Log parameter information for debugging
                        var debugMsg = $"  Parameter Order: {funcParam.ParameterOrder}\n";
                        debugMsg += $"    Parameter Name: '{funcParam.ParameterName}'\n";
                        debugMsg += $"    DB DataType: '{funcParam.DataType}'\n";
                        debugMsg += $"    IsConstant: {isConstantParam}\n";
                        debugMsg += $"    ParamInfo ParameterType: '{paramInfo.ParameterType}'\n";

                        // The summary is logged once for each parameter before that parameter's
                        // argument is built.
                        Utility.LogInformation(debugMsg);

                        // Create parameter with proper handling for constants
                        var funcArg = new ParameterQueryInfoFunction()
                        {
                            // For constants, ensure SQLExecId and SeqNo are 0
                            SQLExecId = isConstantParam ? 0 : paramInfo.SQLExecId,
                            SeqNo = isConstantParam ? 0 : paramInfo.SeqNo,
                            ColumnName = isConstantParam ? string.Empty : paramInfo.ColumnName,
                            DataType = funcParam.DataType,  // Use consistent DB DataType for all parameters
                            ParameterName = funcParam.ParameterName,
                            ParameterType = paramInfo.ParameterType,
                            ConstantValue = isConstantParam ? paramInfo.ConstantValue : null,
                            ParameterOrder = funcParam.ParameterOrder,
                            IsRequired = funcParam.IsRequired
                        };
                        // Type information (DataType, ParameterName, IsRequired) always comes from
                        // the stored parameter. From the caller's info, only the column reference
                        // or constant value and ParameterType are used.
                        functionNode.Args.Add(funcArg);
                    }
                    return functionNode;
                }
                return null;
            }
        }
    }
}
