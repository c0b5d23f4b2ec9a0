/*
 * Implements the MySQL side of the view-management repository, with three operations. The first
 * lists stored view records with filters, ordering and paging, and attaches each view's column
 * metadata read from INFORMATION_SCHEMA. The second rebuilds a view as a drop, create and
 * generated UNION script, then runs that script one statement at a time. The third builds a
 * function-argument node from a stored active function definition and the parameter choices a
 * caller supplies. Each operation opens its own context from _mySQLEQQDbContext and sends raw SQL
 * through _executor. GetViewOrderExpression checks a caller's sort request before it reaches the
 * dynamic LINQ OrderBy.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.MySQLContext;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using MySql.Data.MySqlClient;
using System.Linq.Dynamic.Core;
using System.Data.Entity;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ManageViewRepositoryMySQL));

        /// <summary>
        /// Builds a dynamic LINQ ordering string, or returns null so the caller can fall back to a
        /// default. It succeeds only when the field matches a public instance property of
        /// tqqsqlview, ignoring case, and the direction is empty or one of asc, ascending, desc or
        /// descending. For example, (" sqlname ", "DESC") gives "SQLName DESC", and ("SQLName",
        /// "sideways") gives null.
        /// </summary>
        private static string GetViewOrderExpression(string fieldName, string orderType)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return null;
            }
            // The returned expression uses property.Name rather than the caller's text, so only a
            // real property name with its declared casing reaches OrderBy.
            PropertyInfo property = typeof(tqqsqlview).GetProperty(fieldName.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                return null;
            }
            // A null or blank direction yields just the property name, which leaves the direction
            // to OrderBy's default.
            string direction = (orderType ?? string.Empty).Trim();
            if (direction.Length > 0
                && !direction.Equals("asc", StringComparison.OrdinalIgnoreCase)
                && !direction.Equals("ascending", StringComparison.OrdinalIgnoreCase)
                && !direction.Equals("desc", StringComparison.OrdinalIgnoreCase)
                && !direction.Equals("descending", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return direction.Length > 0 ? property.Name + " " + direction : property.Name;
        }


        /// <summary>
        /// Returns one page of view records, the filtered total and the current page number. It
        /// throws when the user id is not found or the user has LockoutEnabled set. Every other
        /// step in the method builds on the same IQueryable, so ordering, filters and paging run
        /// together in one query.
        /// </summary>
        private GetViewsManageViewModel GetManageViewsMySQL(QueryModel model, string userId)
        {
            using (var entities = _mySQLEQQDbContext.Create())
            {
                var user = entities.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var result = entities.tqqsqlviews.AsQueryable();
                // An unknown field or an unrecognised direction makes the helper return null, and
                // the list is then ordered by SQLName.
                string orderExpression = model.Order != null ? GetViewOrderExpression(model.Order.FieldName, model.Order.Type) : null;
                if (orderExpression != null)
                {
                    result = result.OrderBy(orderExpression);
                }
                else
                {
                    result = result.OrderBy(s => s.SQLName);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> listWhere = new List<string>();
                    foreach (FilterModel filterModel in model.Filters)
                    {
                        // Filters with a null or empty value are ignored entirely.
                        if (!string.IsNullOrEmpty(filterModel.FilterValue))
                        {
                            // A comma-separated StatusId list becomes one parenthesised OR group,
                            // and any piece that is not an integer is skipped. For example,
                            // "1,x,3" gives "(StatusId=1 or StatusId=3)". If no piece parses, no
                            // clause is added at all.
                            if (filterModel.FieldName == "StatusId")
                            {
                                string whereClause = string.Empty;
                                string[] splitValue = filterModel.FilterValue.Split(',');
                                foreach (string v in splitValue)
                                {
                                    int statusId;
                                    if (!int.TryParse(v, out statusId))
                                    {
                                        continue;
                                    }
                                    if (!string.IsNullOrEmpty(whereClause))
                                    {
                                        whereClause += " or ";
                                    }
                                    whereClause += string.Format("{0}={1}", filterModel.FieldName, statusId);
                                }
                                if (!string.IsNullOrEmpty(whereClause))
                                {
                                    whereClause = "(" + whereClause + ")";
                                    listWhere.Add(whereClause);
                                }
                            }
                            else if (filterModel.FieldName == "DatabaseId")
                            {
                                // An unparsable DatabaseId stays 0 and goes through the same
                                // lookup. A missing or inactive database throws rather than
                                // returning an empty list. A valid one filters the views by the
                                // database's catalog name through a typed Where, not through the
                                // dynamic string.
                                int dbId = 0;
                                int.TryParse(filterModel.FilterValue, out dbId);

                                tqqdatabase db = entities.tqqdatabases
                                    .Where(s => s.DatabaseId == dbId && s.IsActive == true)
                                    .FirstOrDefault();
                                if (db != null)
                                {
                                    string catalog = db.Database;
                                    result = result.Where(s => s.SQLCatalog == catalog);
                                }
                                else
                                {
                                    throw new Exception("Database Id is not found or inactive.");
                                }

                            }
                            else
                            {
                                // Any other field's condition text is produced by
                                // Utility.GetWhereConditionString for the tqqsqlview type.
                                string whereClause = Utility.GetWhereConditionString(typeof(tqqsqlview), filterModel.FieldName, filterModel.FilterValue, null);
                                listWhere.Add(whereClause);
                            }

                        }
                    }

                    // All collected clauses are joined with AND into a single dynamic Where. For
                    // example, a status group and one other clause become "(StatusId=1 or
                    // StatusId=3) AND <other>".
                    if (listWhere.Count > 0)
                    {
                        if (listWhere.Count > 1)
                        {
                            string whereClause = string.Join(" AND ", listWhere);
                            result = result.Where(whereClause);
                        }
                        else
                        {
                            result = result.Where(listWhere[0]);
                        }
                    }
                }

                // The total is counted after filtering but before paging, so TotalItems covers
                // every matching view and not just the current page.
                int totalData = result.Count();
                // GetAll skips paging and reports the result as page 1. Otherwise Page 3 with
                // Count 10 skips 20 rows and takes 10, which assumes Page is at least 1.
                if (model.GetAll == true)
                {
                    model.Page = 1;
                }
                else
                {
                    result = result
                    .Skip((model.Page - 1) * model.Count)
                    .Take(model.Count);
                }

                // AsEnumerable ends the database query here, so the AutoMapper mapping runs in
                // memory on the rows already fetched.
                List<GetViewManageViewModel> list = result
                    .AsEnumerable()
                    .Select(f => Mapper.Map<GetViewManageViewModel>(f))
                   .ToList();

                foreach (GetViewManageViewModel item in list)
                {
                    // Each item costs one status lookup and one column query. A missing status
                    // leaves Status as an empty string.
                    tqqstatu status = entities.tqqstatus.Where(a => a.StatusId == item.StatusId).FirstOrDefault();
                    item.Status = status != null ? status.StatusDescription : string.Empty;

                    #region get column
                    // Columns are matched on TABLE_NAME only, using the view's SQLName passed as
                    // the @Table parameter.
                    string sqlQuery = "select COLUMN_NAME as ColumnName,DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";
                    MySqlParameter[] parameters = new MySqlParameter[]{
                         new MySqlParameter {
                            ParameterName = "@Table",
                            Value = item.SQLName,
                            Direction = System.Data.ParameterDirection.Input
                        }
                    };

                    List<GetQueryViewColumnViewModel> colList = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(sqlQuery, parameters);
                    item.ViewColumnsList = colList;
                    #endregion

                }


                GetViewsManageViewModel resultManageViewModel = new GetViewsManageViewModel()
                {
                    Data = list,
                    ItemPerPage = model.Count,
                    TotalItems = totalData,
                    CurrentPage = model.Page
                };

                return resultManageViewModel;
            }
        }

        /// <summary>
        /// Regenerates a view as a script of drop statement, create header and generated UNION
        /// body. It stores that script in the ViewContent of the passed tqqsqlview and executes it
        /// one statement at a time through _executor. It returns only the view's SQLName and
        /// ViewName.
        /// </summary>
        private UnionAllAnyViewModel UnionAllAnyViewMySQL(tqqsqlview tqqsqlview, List<SelectedViewsUnionAll> models, string unionType, string userId)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                #region Makegenerate 

                // The UNION body is generated first but appended last, after the drop and create
                // segments.
                string generatedNewCodedUnionAll = GenerateCreatedViewUnionAll(models, unionType, userId);

                #region drop and create view statement
                GetCreatedViewDetailViewModel param = new GetCreatedViewDetailViewModel();
                param.SQLName = tqqsqlview.SQLName;

                // The drop segment needs only SQLName. The create segment gets a fresh model that
                // also carries ViewName and CreatedBy.
                string droppedCodedCreateView = GenerateHelper.GenerateMySQLDroppedViewSegment(param);
                sb.AppendLine(droppedCodedCreateView);

                param = new GetCreatedViewDetailViewModel();
                param.SQLName = tqqsqlview.SQLName;
                param.ViewName = tqqsqlview.ViewName;
                param.CreatedBy = tqqsqlview.CreatedBy;
                string generatedNewCodedCreateView = GenerateHelper.GenerateMySQLCreatedViewSegment(param);
                sb.AppendLine(generatedNewCodedCreateView);
                #endregion
                sb.AppendLine("\r\n" + generatedNewCodedUnionAll);
                #endregion

                tqqsqlview.ViewContent = sb.ToString();

                using (var entities = _mySQLEQQDbContext.Create())
                {
                    // The lookbehind splits just after each semicolon and absorbs the whitespace
                    // that follows, so every piece keeps its own terminating semicolon. For
                    // example, "DROP VIEW v;\r\nCREATE VIEW v AS ..." splits into "DROP VIEW v;"
                    // and "CREATE VIEW v AS ...".
                    Regex regex = new Regex(@"(?<=;)\s*", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    string[] queries = regex.Split(tqqsqlview.ViewContent);

                    foreach (var q in queries)
                    {
                        // Blank pieces, such as the empty remainder after the final semicolon, are
                        // not sent to the database.
                        if (q.Length > 0 && !string.IsNullOrEmpty(q.Trim()))
                        {
                            // Statements run in script order, so the drop happens before the
                            // create. Execution stops at the first statement that throws.
                            _executor.ExecuteNonQuery(q);
                        }
                    }

                    UnionAllAnyViewModel model = new UnionAllAnyViewModel();
                    model.SQLName = tqqsqlview.SQLName;
                    model.ViewName = tqqsqlview.ViewName;

                    return model;
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Returns null when the binding model has no FunctionParamInfos. Otherwise it loads the
        /// active function with its parameters and syntax templates and throws if none is found. It
        /// then pairs each stored parameter with caller info that has the same ParameterOrder.
        /// </summary>
        private SQLViewFunctionArgNode CreateSQLFunctionArg(SQLViewFunctionArgBindingModel argBindingModel)
        {
            using (var entities = _mySQLEQQDbContext.Create())
            {
                // The debug blocks run only when debug logging is enabled and do not change the
                // result.
                if (_log.IsDebugEnabled)
                {
                    _log.Debug($"=== MySQL CreateSQLFunctionArg Debug - {DateTime.Now} ===");
                    _log.Debug($"FunctionId: {argBindingModel?.FunctionId}");
                    _log.Debug($"FunctionParamInfos count: {argBindingModel?.FunctionParamInfos?.Count ?? 0}");
                }

                if (argBindingModel.FunctionParamInfos != null && argBindingModel.FunctionParamInfos.Any())
                {
                    var function = entities.tqqsqlfunctions.Include(f => f.tqqsqlfunctionparameters)
                                                        .Include(f => f.tqqsqlfunctionsyntaxs)
                                                        .FirstOrDefault(f => f.FunctionId == argBindingModel.FunctionId && f.IsActive);

                    if (_log.IsDebugEnabled)
                    {
                        StringBuilder debugInfo = new StringBuilder();
                        debugInfo.AppendLine($"MySQL Function found: {function?.FunctionName ?? "NULL"}");
                        debugInfo.AppendLine($"Function parameters count: {function?.tqqsqlfunctionparameters?.Count ?? 0}");

                        if (function?.tqqsqlfunctionparameters != null)
                        {
                            foreach (var param in function.tqqsqlfunctionparameters)
                            {
                                debugInfo.AppendLine($"  DB Param: {param.ParameterName}, DataType: '{param.DataType}', Order: {param.ParameterOrder}");
                            }
                        }
                        _log.Debug(debugInfo.ToString());
                    }
                    if (function == null)
                    {
                        throw new Exception("SQL function Id is not found or inactive.");
                    }

                    // The syntax template is the one whose DatabaseType equals the current
                    // ConnectionSQLModel.DBSystem name. It stays null when no template matches.
                    string syntaxTemplate = function.tqqsqlfunctionsyntaxs.FirstOrDefault(s => s.DatabaseType == Helpers.ConnectionSQLModel.DBSystem.ToString())?.SyntaxTemplate;

                    // Fix MySQL syntax template - remove hardcoded "public." schema prefix
                    if (!string.IsNullOrEmpty(syntaxTemplate) && syntaxTemplate.Contains("public."))
                    {
                        // Replace removes every occurrence of "public." anywhere in the template,
                        // not only a leading one.
                        syntaxTemplate = syntaxTemplate.Replace("public.", "");
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug($"MySQL: Removed 'public.' schema prefix from syntax template: {syntaxTemplate}");
                        }
                    }

                    SQLViewFunctionArgNode output = new SQLViewFunctionArgNode()
                    {
                        Name = function.FunctionName,
                        SyntaxTemplate = syntaxTemplate,
                        Args = new List<ParameterViewInfoFunction>()
                    };

                    // Args follow the order of the stored parameter collection. A stored parameter
                    // without matching caller info is left out, even when IsRequired is set.
                    foreach (var funcParam in function.tqqsqlfunctionparameters)
                    {
                        var paramInfo = argBindingModel.FunctionParamInfos.FirstOrDefault(f => f.ParameterOrder == funcParam.ParameterOrder);
                        if (paramInfo == null)
                        {
                            continue;
                        }
                        // Only the exact, case-sensitive text "Constant" marks a constant
                        // argument.
                        var isConstant = paramInfo.ParameterType == "Constant";

                        if (_log.IsDebugEnabled)
                        {
                            StringBuilder paramDebug = new StringBuilder();
                            paramDebug.AppendLine($"  MySQL Creating param: {funcParam.ParameterName}");
                            paramDebug.AppendLine($"    DB DataType: '{funcParam.DataType}'");
                            paramDebug.AppendLine($"    ParamInfo found: {paramInfo != null}");
                            paramDebug.AppendLine($"    IsConstant: {isConstant}");
                            paramDebug.AppendLine($"    ConstantValue: {paramInfo?.ConstantValue}");
                            _log.Debug(paramDebug.ToString());
                        }

                        // A constant argument keeps ConstantValue and clears its column reference
                        // to zeros and empty strings. A column argument keeps the column reference
                        // and sets ConstantValue to null. DataType, ParameterName, ParameterOrder
                        // and IsRequired always come from the stored definition, not from the
                        // caller.
                        var param = new ParameterViewInfoFunction()
                        {
                            SQLViewTableId = isConstant ? 0 : paramInfo.SQLViewTableId,
                            TableColumnID = isConstant ? 0 : paramInfo.TableColumnID,
                            ColumnName = isConstant ? string.Empty : paramInfo.ColumnName,
                            TableAlias = isConstant ? string.Empty : paramInfo.TableAlias,
                            DataType = funcParam.DataType,
                            ParameterName = funcParam.ParameterName,
                            ParameterType = paramInfo.ParameterType,
                            ConstantValue = isConstant ? paramInfo.ConstantValue : null,
                            ParameterOrder = funcParam.ParameterOrder,
                            IsRequired = funcParam.IsRequired
                        };

                        output.Args.Add(param);

                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug($"    MySQL Final param DataType: '{param.DataType}'");
                        }
                    }

                    return output;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
