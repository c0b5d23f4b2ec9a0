/*
 * Implements the PostgreSQL-specific parts of a query-management repository. It lists saved
 * queries one page at a time, with filters and sorting, and fills in status, view and query-type
 * details for each row. It also has helpers that check sort fields, make unique view names for
 * clones, check parameter-list settings, read function argument names from pg_catalog, strip
 * quotes from text-match condition values and build a function argument node. Each method that
 * uses the entity model opens its own context from _postgreSQLEQQDbContext and disposes it before
 * returning, so the methods share no context state. Errors are raised as plain Exception objects
 * whose messages are meant for the user.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// This ManageQueryRepositoryPostgreSQL class object will be used when the Database system is PostgreSQL.
    /// </summary>
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Builds one page of the query list in this order: check the user, order the rows, filter
        /// them, count the filtered set, page it, map the rows, then fill display fields through
        /// per-row lookups.
        /// </summary>
        private GetQueriesManageViewModel GetManageQueriesPostgreSQL(QueryModel model, string userId)
        {
            // All queries, including the per-row lookups done after the rows are loaded, run on
            // this one context, so those lookups must stay inside the using block.
            using (var ctx = _postgreSQLEQQDbContext.Create())
            {
                //validate user
                var user = ctx.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                // A user whose LockoutEnabled flag is true is rejected in the same way as a user
                // that does not exist.
                if (user == null)
                {
                    throw (new Exception("User Id is not found or inactive."));
                }

                // The query stays an IQueryable so that ordering, filtering and paging become part
                // of the database query instead of running in memory.
                var queryTableData = ctx.tQQSQLExecs.AsQueryable();

                // An ordering is always applied because Entity Framework rejects the Skip used for
                // paging on an unordered query.
                if (model.Order != null)
                {
                    // GetOrderingExpression checks the field and direction against tQQSQLExec and
                    // returns a Dynamic LINQ string such as "SQLName desc".
                    queryTableData = queryTableData.OrderBy(GetOrderingExpression(model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    queryTableData = queryTableData.OrderBy(s => s.SQLName);
                }
                // Conditions are collected as Dynamic LINQ strings, and filterValues holds the
                // values that those strings refer to by position as @0, @1 and so on.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var filters = new List<string>();
                    var filterValues = new List<object>();
                    foreach (var filter in model.Filters)
                    {
                        // A filter whose value is null or empty is skipped entirely.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // StatusId takes a comma-separated list and turns it into an OR group;
                            // for example, "1, 3" becomes "(StatusId=1 or StatusId=3)". Each item
                            // must parse as an integer, so only numbers reach the expression text.
                            if (filter.FieldName == "StatusId")
                            {
                                var statuses = string.Empty;
                                var arrStatus = filter.FilterValue.Split(',');
                                foreach (var status in arrStatus)
                                {
                                    if (!string.IsNullOrEmpty(statuses))
                                    {
                                        statuses += " or ";
                                    }
                                    int statusId;
                                    if (!int.TryParse(status.Trim(), out statusId))
                                    {
                                        throw new Exception(string.Format("{0} is not a valid status.", status));
                                    }
                                    statuses += string.Format("{0}={1}", filter.FieldName, statusId);
                                }
                                // The parentheses keep the OR group together once it is joined to
                                // other conditions with AND.
                                statuses = string.Format("({0})", statuses);
                                filters.Add(statuses);
                            }
                            else if (filter.FieldName == "DatabaseId")
                            {
                                // The id is looked up to find a database name, and the filter then
                                // compares SQLCatalog with that name. A value that does not parse
                                // leaves dbId at 0, and the lookup then fails unless a database
                                // has id 0.
                                int dbId = 0;
                                int.TryParse(filter.FilterValue, out dbId);
                                var database = ctx.tQQDatabases.FirstOrDefault(s => s.DatabaseId == dbId);
                                if (database != null)
                                {
                                    // The placeholder number is the current count of filterValues,
                                    // which is the position the value is added at next; for
                                    // example, the first such value becomes @0.
                                    var dbNameCondition = string.Format("SQLCatalog = @{0}", filterValues.Count);
                                    filterValues.Add(database.Database);
                                    filters.Add(dbNameCondition);
                                }
                                else
                                {
                                    throw new Exception(string.Format("{0} is not found.", "Using database Id"));
                                }
                            }
                            else
                            {
                                // Any other field is turned into a condition string by
                                // Utility.GetWhereConditionString, using the tQQSQLExec type.
                                var filterItem = Utility.GetWhereConditionString(typeof(tQQSQLExec), filter.FieldName, filter.FilterValue);
                                filters.Add(filterItem);
                            }

                        }
                    }
                    // If every filter value was empty, no Where clause is added.
                    if (filters.Count > 0)
                    {
                        // Several conditions are joined with AND; the same values array is passed
                        // in both branches.
                        if (filters.Count > 1)
                        {
                            var whereCondition = string.Join(" AND ", filters);
                            queryTableData = queryTableData.Where(whereCondition, filterValues.ToArray());
                        }
                        else
                        {
                            queryTableData = queryTableData.Where(filters[0], filterValues.ToArray());
                        }

                    }
                }
                // The count runs after filtering but before Skip and Take, so TotalItems covers
                // every matching row and not just this page.
                int totalItems = queryTableData.Count();

                // GetAll returns every filtered row and reports page 1. Otherwise pages start at
                // 1; for example, Page 3 with Count 20 skips 40 rows and takes 20.
                if (model.GetAll == true)
                {
                    model.Page = 1;
                }
                else
                {
                    queryTableData = queryTableData.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }

                // AsEnumerable runs the query at this point, and AutoMapper then builds one view
                // model per row in memory.
                var Datas = queryTableData.AsEnumerable().Select(f =>
                {
                    var item = Mapper.Map<GetQueryManageViewModel>(f);

                    return item;
                }).ToList();

                // Each item can cause up to four more queries (query status, view, view status and
                // query type), so the cost grows with the page size.
                foreach (var item in Datas)
                {
                    var qStatus = ctx.tQQStatuses.FirstOrDefault(a => a.StatusId == item.StatusId);
                    // When a lookup row is missing, the description is set to an empty string
                    // instead of failing.
                    item.QueryStatus = qStatus != null ? qStatus.StatusDescription : string.Empty;

                    // The view is found by matching its SQLName to the item's FromObjectName. When
                    // no view matches, ViewStatus, SQLViewId and IsCreatedView keep the values the
                    // mapping gave them.
                    var sqlView = ctx.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(item.FromObjectName));
                    if (sqlView != null)
                    {
                        var vStatus = ctx.tQQStatuses.FirstOrDefault(a => a.StatusId == sqlView.StatusId);
                        item.ViewStatus = vStatus != null ? vStatus.StatusDescription : string.Empty;
                        item.SQLViewId = sqlView.SQLViewId;
                        // A null IsCreatedView is treated as false.
                        item.IsCreatedView = sqlView.IsCreatedView.GetValueOrDefault();
                    }

                    var qt = ctx.tQQTypeQueries.FirstOrDefault(a => a.QuickQueryTypeKey == item.QuickQueryTypeKey);
                    item.QueryType = qt != null ? qt.QuickQueryType : string.Empty;
                }

                // ItemPerPage repeats the requested Count even when GetAll returned more rows than
                // that.
                var result = new GetQueriesManageViewModel()
                {
                    Data = Datas,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };

                return result;
            }
        }

        /// <summary>
        /// Checks the sort field against the public instance properties of tQQSQLExec, ignoring
        /// case, and returns the property's declared name with the normalised direction. Only real
        /// property names and known keywords can reach the Dynamic LINQ string; for example, ("
        /// sqlname ", "DESC") gives "SQLName desc".
        /// </summary>
        private static string GetOrderingExpression(string fieldName, string direction)
        {
            var property = string.IsNullOrWhiteSpace(fieldName) ? null
                : typeof(tQQSQLExec).GetProperty(fieldName.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // A field name that is null, blank or not a property is rejected.
            if (property == null)
            {
                throw new Exception(string.Format("{0} is not a valid sort field.", fieldName));
            }
            var dir = (direction ?? string.Empty).Trim().ToLowerInvariant();
            // An empty direction is allowed and gives a string such as "SQLName ", which Dynamic
            // LINQ sorts in ascending order by default.
            if (dir != string.Empty && dir != "asc" && dir != "desc" && dir != "ascending" && dir != "descending")
            {
                throw new Exception(string.Format("{0} is not a valid sort direction.", direction));
            }
            return string.Format("{0} {1}", property.Name, dir);
        }

        /// <summary>
        /// Makes a view name for a clone by adding a random suffix, built by
        /// Utility.CreateRandomString with the "_Cloned_" text, to the query name. It retries until
        /// the name is not one of the existing view names.
        /// </summary>
        private string GetCloneQueryName(string queryName, string procName)
        {
            //64 Char limit for the Object Name 
            var maxObjectNameLength = 64;

            // Limits the number of retries, so when every attempt collides the method throws an
            // exception instead of looping forever.
            var MaxIteration = 100;

            //Custom suffix to be added on clone name
            var cloneStr = "_Cloned_";

            //This is the length of the random string to be generated
            var randomStrLength = 5;

            /*
            check if the the char length of generated name will goes over the 64 Char limit for the Object Name or not
            if yes then simply truncate the queryName and term the total generated char countable to the char limit
            if not then simple add the created name along with the exiting query name
            */
            int truncateLength = maxObjectNameLength - (procName.Length + cloneStr.Length + randomStrLength);
            // Example: a procName of 60 characters gives 64 - (60 + 8 + 5) = -9, so 9 is passed to
            // TruncateQueryName. A result of exactly 0 passes 0.
            if (truncateLength <= 0)
            {
                queryName = TruncateQueryName(queryName, (-1 * truncateLength));
            }

            // The existing names are loaded once into memory, so the retry loop does not query the
            // database, and a view added after this read is not seen.
            var sqlViewNames = new List<string>();

            using (var ctx = _postgreSQLEQQDbContext.Create())
            {
                // Get exisitng view name
                sqlViewNames = ctx.tQQSQLViews.Select(a => a.ViewName).ToList();
            }

            for (var counter = 0; counter < MaxIteration; counter++)
            {
                //generating the random string 
                var temp = queryName + Utility.CreateRandomString(randomStrLength, cloneStr);
                // List.Contains uses ordinal, case-sensitive string equality, so names that differ
                // only in letter case count as different.
                if (sqlViewNames.Contains(temp))
                {
                    continue;
                }
                return temp;
            }

            // Throw exception if clone name limit exceeded 
            throw (new Exception("Unable to clone the view."));
        }

        /// <summary>
        /// Checks each parameter entry against limits stored in the database. It returns true, or
        /// throws with a message that names the column at fault. Only list-include and list-exclude
        /// types get the range and Excel checks; any other non-empty type passes.
        /// </summary>
        private bool ValidateParameterList(List<QueryParameterListBindingModel> model)
        {
            try
            {
                int maxEntriesLimit = 0;
                List<string> excelOK = new List<string>();

                using (var ctx = _postgreSQLEQQDbContext.Create())
                {
                    // The limit comes from the first tQQControls row. With no rows it is 0, so any
                    // list entry whose MaxEntries is above 0 fails.
                    maxEntriesLimit = ctx.tQQControls.Select(a => a.ParameterListTypeLimit).FirstOrDefault();
                    // Holds the data types whose ExcelOK flag is false, meaning types that cannot
                    // be exported to Excel.
                    excelOK = ctx.tQQSQLDataTypes.Where(a => a.ExcelOK == false).Select(a => a.DataType).ToList();
                }

                foreach (var item in model)
                {
                    var columnName = item.ColumnName;
                    if (string.IsNullOrEmpty(item.ParamType))
                    {
                        throw new Exception(string.Format("You must supply value for the selection {0}. Your work cannot be saved or processed without it.", columnName));
                    }
                    else if (item.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) || item.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                    {
                        if (!item.MaxEntries.HasValue)
                        {
                            throw new Exception(string.Format("Maximum entries of parameter {0} cannot be empty.", columnName));
                        }
                        if (!item.MinRequired.HasValue)
                        {
                            throw new Exception(string.Format("Minimum required of parameter {0} cannot be empty.", columnName));
                        }
                        // The allowed range is MinRequired <= MaxEntries <= maxEntriesLimit, and
                        // equal values pass.
                        if (item.MaxEntries.Value < item.MinRequired.Value)
                        {
                            throw new Exception(string.Format("Maximum entries value of parameter {0} cannot less than Minimum required value.", columnName));
                        }
                        if (item.MaxEntries.Value > maxEntriesLimit)
                        {
                            throw new Exception(string.Format("You specified Max entries of {0} for {1} list. The maximum you can specify is {2}.", item.MaxEntries, columnName, maxEntriesLimit));
                        }

                        // This matches when any blocked type name appears anywhere inside
                        // IsDataType; for example, a blocked "text" also matches "text[]".
                        if (excelOK.Any(item.IsDataType.Contains))
                        {
                            throw new Exception(string.Format("{0} contain(s) a type of data that cannot be exported to Excel. Please remove this column from your parameter list.", columnName));
                        }
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }

            return true;
        }

        /// <summary>
        /// Reads the argument names of functions with the given name from pg_catalog.pg_proc. It
        /// uses its own Npgsql connection built from the configured connection string, not the
        /// entity context. Functions with no named arguments are left out by the IS NOT NULL
        /// filter.
        /// </summary>
        private List<string> GetFunctionParameters(string functionName)
        {
            var paramList = new List<string>();

            // PostgreSQL pg_proc query to get function parameters
            string query = @"
            SELECT 
                proargnames
            FROM pg_catalog.pg_proc
            WHERE proname = @FunctionName
            AND proargnames IS NOT NULL;";

            string connectionString = ConfigurationManager.ConnectionStrings["PostgreSQLEQQueryEntities"].ConnectionString;

            using (var connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(query, connection))
                {
                    // The name is sent as a command parameter instead of being joined into the
                    // SQL. proname must match exactly, and rows from every function with that
                    // name, in any schema or overload, are added in the order the reader returns
                    // them.
                    command.Parameters.AddWithValue("@FunctionName", functionName);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // proargnames is an array of text
                            string[] argNames = reader.GetFieldValue<string[]>(reader.GetOrdinal("proargnames"));
                            if (argNames != null)
                            {
                                foreach (var name in argNames)
                                {
                                    paramList.Add(name);
                                }
                            }
                        }
                    }
                }
            }

            return paramList;
        }

        /// <summary>
        /// For the six text-matching condition types, requires each FromValue to be wrapped in
        /// single quotes and then removes the quotes in place, which changes the caller's model.
        /// Other condition types are left unchanged.
        /// </summary>
        private void FilterInputCondition(GetCreatedQueryDetailViewModel rs)
        {
            var constraints = new HashSet<string>();
            constraints.Add(Utility.GetEnumDescription(Constants.ConditionType.Contains));
            constraints.Add(Utility.GetEnumDescription(Constants.ConditionType.DoesNotContain));
            constraints.Add(Utility.GetEnumDescription(Constants.ConditionType.BeginsWith));
            constraints.Add(Utility.GetEnumDescription(Constants.ConditionType.DoesNotBeginWith));
            constraints.Add(Utility.GetEnumDescription(Constants.ConditionType.EndsWith));
            constraints.Add(Utility.GetEnumDescription(Constants.ConditionType.DoesNotEndWith));

            foreach (var parameter in rs.QueryConditionsList)
            {
                if (constraints.Contains(parameter.ConditionTypeLabel))
                {
                    // Make sure the FromValue is enclosed in single quotes.
                    if (!parameter.FromValue.StartsWith("'") || !parameter.FromValue.EndsWith("'"))
                    {
                        throw new Exception(string.Format("From Value '{0}' for condition type '{1}' must be enclosed in single quotes (e.g., 'value').", parameter.FromValue, parameter.ConditionTypeLabel));
                    }
                    // Trim removes every leading and trailing quote, so "'abc'" becomes abc and
                    // "''x''" becomes x. A single "'" passes the check above and becomes an empty
                    // string.
                    parameter.FromValue = parameter.FromValue.Trim('\'');
                }
            }
        }

        //53050 create a SQL function argument tree object for the JSON graph from the line structured argument binding model
        private SQLQueryFunctionArgNode CreateSQLFunctionArg(SQLQueryFunctionArgBindingModel argBindingModel)
        {
            // Builds the function node only when parameter infos are supplied, and returns null
            // otherwise. The function must exist and be active, and its syntax template is chosen
            // by ConnectionSQLModel.DBSystem.
            using (var ctx = _postgreSQLEQQDbContext.Create())
            {
                // get SQL function template and Function parameter information
                if (argBindingModel.FunctionParamInfos != null && argBindingModel.FunctionParamInfos.Any())
                {
                    // Parameters and syntaxes are loaded eagerly together with the function so
                    // that they are ready for the loops below.
                    var function = ctx.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters)
                                .Include(f => f.tQQSQLFunctionSyntaxs)
                                .FirstOrDefault(f => f.FunctionId == argBindingModel.FunctionId && f.IsActive == true);
                    // This logging runs before the null check, which is why it uses
                    // null-conditional operators.
                    Utility.LogInformation($"CreateSQLFunctionArg - Function: {function?.FunctionName}, Parameters: {function?.tQQSQLFunctionParameters?.Count()}");
                    if (function == null)
                    {
                        throw new Exception("SQL function Id is not found or inactive.");
                    }

                    var funcArg = new SQLQueryFunctionArgNode()
                    {
                        Name = function.FunctionName,
                        SyntaxTemplate = function.tQQSQLFunctionSyntaxs.FirstOrDefault(s => s.DatabaseType == ConnectionSQLModel.DBSystem.ToString()).SyntaxTemplate,
                        Args = new List<ParameterQueryInfoFunction>()
                    };

                    // Args follow the order of the function's stored parameter collection. Each
                    // stored parameter needs a supplied info with the same ParameterOrder.
                    // Supplied infos with no matching stored parameter are ignored, and when
                    // several share an order the first one is used.
                    foreach (var funcParam in function.tQQSQLFunctionParameters)
                    {
                        var argBindingParam = argBindingModel.FunctionParamInfos
                            .FirstOrDefault(f => f.ParameterOrder == funcParam.ParameterOrder);
                        if (argBindingParam == null)
                        {
                            throw new Exception(string.Format("Parameter info for order {0} is not found.", funcParam.ParameterOrder));
                        }

                        // Only the exact text "Constant" counts as a constant; every other value
                        // is treated as a column reference.
                        bool isConstant = argBindingParam.ParameterType == "Constant";

                        var logInfo = $"  Parameter Order: {funcParam.ParameterOrder}\n";
                        logInfo += $"    Parameter Name: '{funcParam.ParameterName}'\n";
                        logInfo += $"    DB DataType: '{funcParam.DataType}'\n";
                        logInfo += $"    IsConstant: {isConstant}\n";
                        logInfo += $"    ParamInfo ParameterType: '{argBindingParam.ParameterType}'\n";
                        Utility.LogInformation(logInfo);
 
                        // A constant carries only ConstantValue, with the column fields set to
                        // zero or empty. A column reference carries SQLExecId, SeqNo and
                        // ColumnName and a null ConstantValue. DataType, name, order and
                        // IsRequired always come from the stored definition, never from the
                        // request.
                        var functionParameter = new ParameterQueryInfoFunction()
                        {
                            SQLExecId = isConstant ? 0 : argBindingParam.SQLExecId,
                            SeqNo = isConstant ? 0 : argBindingParam.SeqNo,
                            ColumnName = isConstant ?  string.Empty : argBindingParam.ColumnName,
                            DataType = funcParam.DataType,
                            ParameterName = funcParam.ParameterName,
                            ParameterType = argBindingParam.ParameterType,
                            ConstantValue = isConstant ? argBindingParam.ConstantValue : null,
                            ParameterOrder = funcParam.ParameterOrder,
                            IsRequired = funcParam.IsRequired
                        };

                        funcArg.Args.Add(functionParameter);
                    }

                    return funcArg;
                }

                return null;
            }
        }
    }
}
