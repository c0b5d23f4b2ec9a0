/*
 * Holds the SQL Server parts of the view repository that back the view list, union views, function
 * arguments and list ordering. GetManageViewsMSSQL checks the user, turns the request's order and
 * filters into dynamic LINQ strings over tQQSQLViews (with BuildOrdering vetting the sort field),
 * then counts and pages the rows. It maps each row with AutoMapper and adds its status text and
 * its column list read from INFORMATION_SCHEMA. UnionAllAnyViewMSSQL assembles a script from the
 * dropped-view and created-view segments plus a union body, stores it on the passed view entity
 * and runs it batch by batch through _executor. CreateSQLFunctionArg merges a caller's function
 * parameter choices with the function's stored parameter definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using System.Data.Entity;
using System.Linq.Dynamic.Core;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Spreadsheet;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using log4net;
using DocumentFormat.OpenXml;
using System.Text;
using System.Data.Entity.Infrastructure;
using System.Web.UI.WebControls;
using WelveRio.Models.IRepository;
using System.Net.Http;
using static WelveRio.Helpers.ConnectionSQLModel;
using WelveRio.Models.IRepositoryHelpers;
using System.Data;
using System.Runtime.Remoting.Lifetime;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        private GetViewsManageViewModel GetManageViewsMSSQL(QueryModel model, string userId)
        {
            using (var angularEQQEntities = _sQLServerEQQDbContext.Create())
            {
                // Only a user row with this Id and LockoutEnabled false passes; anything else
                // throws before any view is read.
                var user = angularEQQEntities.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var filter = angularEQQEntities.tQQSQLViews.AsQueryable();

                #region ORDER
                // model.Order becomes a string such as "SQLName DESC" for dynamic LINQ; without it
                // the list sorts by SQLName. The Where calls added later keep this order.
                if (model.Order != null)
                {
                    filter = filter.OrderBy(BuildOrdering(model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    filter = filter.OrderBy(s => s.SQLName);
                }
                #endregion ORDER


                #region FILTER
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var filterModels = new List<string>();
                    foreach (FilterModel item in model.Filters)
                    {
                        if (!String.IsNullOrEmpty(item.FilterValue))
                        {
                            // A comma list of status ids becomes one OR group, so "1,3" gives
                            // "(StatusId=1 or StatusId=3)". Every part must parse as an int, so
                            // "1,x" throws, and so does the empty part in "1,,3".
                            if (item.FieldName == "StatusId")
                            {
                                var filterString = string.Empty;
                                var orArray = item.FilterValue.Split(',');
                                foreach (var or in orArray)
                                {
                                    if (!int.TryParse(or, out int statusId))
                                    {
                                        throw new Exception("Status Id is invalid.");
                                    }
                                    if (!string.IsNullOrEmpty(filterString))
                                    {
                                        filterString += " or ";
                                    }
                                    filterString += $"StatusId={statusId}";
                                }
                                filterString = "(" + filterString + ")";
                                filterModels.Add(filterString);
                            }
                            else if (item.FieldName == "DatabaseId")
                            {
                                // A non-numeric value leaves dbId at 0, and the lookup then needs
                                // an active database with Id 0 or it throws. A match adds two
                                // separate conditions, catalog and schema, taken from that
                                // database row and quoted for dynamic LINQ.
                                int.TryParse(item.FilterValue, out int dbId);
                                var dbAvailable = angularEQQEntities.tQQDatabases.Where(s => s.DatabaseId == dbId && s.IsActive == true).FirstOrDefault();
                                if (dbAvailable != null)
                                {
                                    var filterSourceName = $"SQLCatalog = \"{dbAvailable.Database}\"";
                                    filterModels.Add(filterSourceName);

                                    filterSourceName = $"SQLSchema = \"{dbAvailable.Schema}\"";
                                    filterModels.Add(filterSourceName);
                                }
                                else
                                {
                                    throw new Exception("Database Id is not found or inactive.");
                                }
                            }
                            else
                            {
                                var filterString = Utility.GetWhereConditionString(typeof(tQQSQLView), item.FieldName, item.FilterValue);
                                filterModels.Add(filterString);
                            }
                        }


                    }
                    // The collected conditions are ANDed into one dynamic Where. Filters with an
                    // empty FilterValue were skipped and add nothing.
                    if (filterModels.Count > 0)
                    {
                        if (filterModels.Count > 1)
                        {
                            var filterString = string.Join(" AND ", filterModels);
                            filter = filter.Where(filterString);
                        }
                        else
                        {
                            filter = filter.Where(filterModels[0]);
                        }

                    }
                }
                #endregion FILTER

                #region PAGING
                // totalItems is counted after filtering but before paging, so it is the full match
                // count. With GetAll the page is forced to 1 and every row is returned. Otherwise
                // Page 3 with Count 20 skips 40 rows and takes 20. ItemPerPage reports model.Count
                // in both cases.
                int totalItems = filter.Count();
                if (model.GetAll)
                {//all 
                    model.Page = 1;
                }
                else
                {
                    filter = filter.Skip((model.Page - 1) * model.Count)
                    .Take(model.Count);
                }
                #endregion PAGING

                // AsEnumerable ends the database query, so AutoMapper maps entities that are
                // already loaded, in memory.
                var manageViewList = filter.AsEnumerable().Select(f => Mapper.Map<GetViewManageViewModel>((f)))
                    .ToList();
                // Issues two more queries per listed view. The first reads the status description,
                // which is empty when no status row matches. The second fills ViewColumnsList from
                // INFORMATION_SCHEMA.COLUMNS.
                foreach (var item in manageViewList)
                {
                    var statusTQQ = angularEQQEntities.tQQStatus.Where(a => a.StatusId == item.StatusId).FirstOrDefault();
                    item.Status = statusTQQ != null ? statusTQQ.StatusDescription : string.Empty;
                    // Matches on TABLE_NAME only. The view's SQLName is passed as the @Table
                    // parameter rather than spliced into the text.
                    string sqlQuery = "select COLUMN_NAME as ColumnName,DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";
                    SqlParameter[] parameters = new SqlParameter[]{
                        new SqlParameter(){ParameterName="@Table", Value= item.SQLName,Direction= ParameterDirection.Input}
                    };
                    var viewColumnsArray = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(sqlQuery, parameters);
                    item.ViewColumnsList = viewColumnsArray;
                }

                GetViewsManageViewModel getViewListviewModel = new GetViewsManageViewModel
                {
                    Data = manageViewList,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page,
                };

                return getViewListviewModel;
            }
        }

        private UnionAllAnyViewModel UnionAllAnyViewMSSQL(tQQSQLView tqqsqlview, List<SelectedViewsUnionAll> models, string unionType, string userId)
        {
            try
            {
                StringBuilder viewInfo = new StringBuilder();
                // The union body comes from GenerateCreatedViewUnionAll with the chosen unionType.
                // It goes last in the script, after the drop segment with its GO line and after
                // the create segment.
                string viewUnionAll = GenerateCreatedViewUnionAll(models, unionType, userId);

                using (var angularEQQEntities = _sQLServerEQQDbContext.Create())
                {
                    var droppedViewStmt = GenerateHelper.GenerateMSSQLDroppedViewSegment(new GetCreatedViewDetailViewModel { SQLName = tqqsqlview.SQLName });
                    viewInfo.AppendLine(droppedViewStmt + "GO");
                    var createViewInfo = GenerateHelper.GenerateMSSQLCreatedViewSegment(new GetCreatedViewDetailViewModel { SQLName = tqqsqlview.SQLName, ViewName = tqqsqlview.ViewName, CreatedBy = tqqsqlview.CreatedBy });
                    viewInfo.AppendLine(createViewInfo);
                    viewInfo.AppendLine("\r\n" + viewUnionAll);

                    // Sets ViewContent on the passed entity. No SaveChanges is called here, so the
                    // change stays in memory unless it is saved elsewhere.
                    tqqsqlview.ViewContent = viewInfo.ToString();

                    // GO is a batch separator rather than T-SQL, so each piece between GO lines is
                    // sent on its own, with the drop batch ahead of the create batch. Multiline
                    // makes ^ and $ match per line. Batches already executed by the loop are not
                    // undone by this method if a later one fails.
                    Regex goWith = new Regex(@"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                    // Split the SQL script into separate commands using "GO" as a delimiter
                    var statements = goWith.Split(tqqsqlview.ViewContent);


                    foreach (string statement in statements)
                    {
                        // Skips whitespace-only pieces, such as the text after a trailing GO.
                        if (statement.Length > 0 && !string.IsNullOrEmpty(statement.Trim()))
                        {
                            _executor.ExecuteNonQuery(statement);
                        }
                    }


                    UnionAllAnyViewModel sumUnionAllViewModel = new UnionAllAnyViewModel
                    {
                        SQLName = tqqsqlview.SQLName,
                        ViewName = tqqsqlview.ViewName
                    };

                    return sumUnionAllViewModel;
                }

            }
            catch (Exception)
            {
                // throw; keeps the original stack trace, so errors from building or executing the
                // script reach the caller unchanged.
                throw;
            }
        }


        /// <summary>
        /// Builds the argument node for a SQL function: its name, the syntax template for the
        /// current database engine, and one argument for each stored parameter the caller filled
        /// in.
        /// </summary>
        private SQLViewFunctionArgNode CreateSQLFunctionArg(SQLViewFunctionArgBindingModel argBindingModel)
        {
            using (var angularEQQEntities = _sQLServerEQQDbContext.Create())
            {
                // === DEBUG LOGGING ===
                if (_log.IsDebugEnabled)
                {
                    _log.Debug($"=== CreateSQLFunctionArg Debug - {DateTime.Now} ===");
                    _log.Debug($"FunctionId: {argBindingModel?.FunctionId}");
                    _log.Debug($"FunctionParamInfos count: {argBindingModel?.FunctionParamInfos?.Count ?? 0}");
                }
                // With no parameter infos the method returns null without reading the function.
                // Otherwise it loads the active function together with its parameter and syntax
                // rows in one query.
                if (argBindingModel.FunctionParamInfos != null && argBindingModel.FunctionParamInfos.Any())
                {
                    var sqlViewTableObj = angularEQQEntities.tQQSQLFunctions
                        .Include(f => f.tQQSQLFunctionParameters)
                        .Include(f => f.tQQSQLFunctionSyntaxs)
                        .FirstOrDefault(f => f.FunctionId == argBindingModel.FunctionId && f.IsActive);
                    // DEBUG: Log function found and parameters
                    if (_log.IsDebugEnabled)
                    {
                        var debugInfo = new StringBuilder();
                        debugInfo.AppendLine($"Function found: {sqlViewTableObj?.FunctionName ?? "NULL"}");
                        debugInfo.AppendLine($"Function parameters count: {sqlViewTableObj?.tQQSQLFunctionParameters?.Count ?? 0}");

                        if (sqlViewTableObj?.tQQSQLFunctionParameters != null)
                        {
                            foreach (var param in sqlViewTableObj.tQQSQLFunctionParameters)
                            {
                                debugInfo.AppendLine($"  DB Param: {param.ParameterName}, DataType: '{param.DataType}', Order: {param.ParameterOrder}");
                            }
                        }

                        _log.Debug(debugInfo.ToString());
                    }
                    // The not-found check comes after the debug block, which tolerates a null
                    // function through ?. operators.
                    if (sqlViewTableObj == null)
                    {
                        throw new Exception("SQL function Id is not found or inactive.");
                    }
                    // SyntaxTemplate comes from the syntax row whose DatabaseType equals the
                    // current DBSystem name, with MSSQL mapped to "SQLServer". If no such row
                    // exists, FirstOrDefault returns null and reading SyntaxTemplate throws
                    // NullReferenceException.
                    var sqlViewFunctionArgNodeObj = new SQLViewFunctionArgNode
                    {
                        Name = sqlViewTableObj.FunctionName,
                        SyntaxTemplate = sqlViewTableObj.tQQSQLFunctionSyntaxs.FirstOrDefault(s => s.DatabaseType == (ConnectionSQLModel.DBSystem.ToString() == "MSSQL" ? "SQLServer" : ConnectionSQLModel.DBSystem.ToString())).SyntaxTemplate,
                        Args = new List<ParameterViewInfoFunction>()
                    };

                    // Walks the stored parameters in their collection order and pairs each one
                    // with the caller's info of the same ParameterOrder, taking the first if the
                    // order repeats. Stored parameters the caller left out are skipped, so
                    // IsRequired is copied but not enforced here.
                    foreach (var funcParam in sqlViewTableObj.tQQSQLFunctionParameters)
                    {
                        var paramObj = argBindingModel.FunctionParamInfos.FirstOrDefault(f => f.ParameterOrder == funcParam.ParameterOrder);
                        if (paramObj == null)
                        {
                            continue;
                        }

                        // Only the exact, case-sensitive text "Constant" marks a constant; any
                        // other ParameterType is handled as a column reference.
                        bool isConstant = paramObj.ParameterType == "Constant";

                        // DEBUG: Log parameter mapping  
                        if (_log.IsDebugEnabled)
                        {
                            var paramDebug = new StringBuilder();
                            paramDebug.AppendLine($"  Creating param: {funcParam.ParameterName}");
                            paramDebug.AppendLine($"    DB DataType: '{funcParam.DataType}'");
                            paramDebug.AppendLine($"    ParamInfo found: {paramObj != null}");
                            paramDebug.AppendLine($"    IsConstant: {isConstant}");
                            paramDebug.AppendLine($"    ConstantValue: {paramObj?.ConstantValue}");
                            _log.Debug(paramDebug.ToString());
                        }

                        // Constants clear the table, column and alias fields and keep
                        // ConstantValue; column references keep those fields and set ConstantValue
                        // to null. DataType, ParameterName, ParameterOrder and IsRequired come
                        // from the stored definition, not from the caller.
                        var paramObjViewInfo = new ParameterViewInfoFunction
                        {
                            SQLViewTableId = isConstant == true ? 0 : paramObj.SQLViewTableId,
                            TableColumnID = isConstant == true ? 0 : paramObj.TableColumnID,
                            ColumnName = isConstant == true ? string.Empty : paramObj.ColumnName,
                            TableAlias = isConstant == true ? string.Empty : paramObj.TableAlias,
                            DataType = funcParam.DataType,
                            ParameterName = funcParam.ParameterName,
                            ParameterType = paramObj.ParameterType,
                            ConstantValue = isConstant == true ? paramObj.ConstantValue : null,
                            ParameterOrder = funcParam.ParameterOrder,
                            IsRequired = funcParam.IsRequired
                        };
                        sqlViewFunctionArgNodeObj.Args.Add(paramObjViewInfo);

                        // DEBUG: Log final param info
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug($"    Final param DataType: '{paramObjViewInfo.DataType}'");
                        }
                    }

                    return sqlViewFunctionArgNodeObj;
                }

                return null;
            }
        }

        /// <summary>
        /// Resolves fieldName against tQQSQLView's public instance properties, ignoring case, and
        /// returns the property's own spelling plus the direction. For example, "sqlname" with "
        /// DESC " gives "SQLName DESC", and an empty direction gives just "SQLName", which dynamic
        /// LINQ sorts ascending. A null or unknown field throws, as does any direction other than
        /// asc, desc, ascending or descending in any case, so only these forms reach OrderBy.
        /// </summary>
        private static string BuildOrdering(string fieldName, string direction)
        {
            var property = typeof(tQQSQLView).GetProperty(fieldName ?? string.Empty,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new Exception("Order field is invalid.");
            }
            var dir = (direction ?? string.Empty).Trim();
            if (dir.Length > 0
                && !dir.Equals("asc", StringComparison.OrdinalIgnoreCase)
                && !dir.Equals("desc", StringComparison.OrdinalIgnoreCase)
                && !dir.Equals("ascending", StringComparison.OrdinalIgnoreCase)
                && !dir.Equals("descending", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Order type is invalid.");
            }
            return (property.Name + " " + dir).Trim();
        }

        #region Constructor
        /// <summary>
        /// Static log4net logger for this class. The debug blocks check IsDebugEnabled first, so
        /// their strings are only built when debug output is on.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(ManageViewRepositoryMSSQL));
        #endregion Constructor
    }
}
