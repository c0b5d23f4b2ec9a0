/*
 * Turns a saved query definition into the text of a SQL Server stored procedure that filters,
 * pages and counts the rows of a single source object. GenerateMSSQLQuery first walks the selected
 * columns to build the select list and the GROUP BY list, then turns the fixed conditions into a
 * static WHERE clause. Next it turns the runtime parameters into IF/ELSE blocks, each of which
 * sets a variable holding one WHERE fragment, and turns the sort entries into the ORDER BY of a
 * ROW_NUMBER column. These pieces become two dynamic statements, one for a page of rows and one
 * for the total count, and both are run with sp_executesql. Text bound for those statements sits
 * inside N'...' literals, so its quotes are doubled once more than plain SQL needs. The method
 * writes back into the model it receives: Expression, IsDataType and ParamDataType all change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System;
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Helpers
{
    public partial class GenerateHelper
    {
        /// <summary>
        /// Generate MSSQL Query
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public static string GenerateMSSQLQuery(GetCreatedQueryDetailViewModel queryModel)
        {
           
            // columnsList collects the select-list items and forReturnedGroupingColumnsList
            // collects the GROUP BY items. fromTablesList holds the single FROM source, and
            // conditionsList holds the fixed predicates, which are later ANDed under one WHERE.
            List<string> columnsList = new List<string>();
            List<string> forReturnedGroupingColumnsList = new List<string>();
            List<string> fromTablesList = new List<string>();
            List<string> conditionsList = new List<string>();
            List<string> forAggregationGroupingColumnsList = new List<string>();

            #region Params and Declare Params
            // paramsvalueList holds one '+@var+N' splice per filtering parameter, and
            // declareparams holds the DECLARE lines inside the procedure body. paramsList holds
            // the IF/ELSE blocks that fill those variables. parameterdeclareList holds the
            // procedure's own parameter definitions, and the same list is passed to sp_executesql.
            List<string> paramsvalueList = new List<string>();
            List<string> declareparams = new List<string>();
            List<string> paramsList = new List<string>();
            List<string> parameterdeclareList = new List<string>();

            #endregion
            #region SortByList
            // These entries feed only the ORDER BY inside ROW_NUMBER() OVER, not an ORDER BY on
            // the final result. They decide how ROWNUM is assigned and therefore which rows land
            // on each page.
            List<string> orderBylist = new List<string>();
            #endregion
           

            // Doubles every single quote in each non-empty expression before any expression is
            // copied into SQL, because the select list ends up inside an N'...' literal. For
            // example, 'A' becomes ''A'', which reads as 'A' when the dynamic statement runs. The
            // change is made on the caller's objects, so the model's expressions stay doubled
            // after the call.
            queryModel.QuerySelectedColumnsList.Where(w => !string.IsNullOrEmpty(w.Expression)).ToList().ForEach(s => s.Expression = s.Expression.Replace("'", "''"));
            // Inside the loop the index is reset to -1 whenever one computed column's text is
            // substituted into another expression. The loop then starts again from the first item
            // instead of making a single sweep, so it cannot be replaced by foreach.
            for (int i = 0; i < queryModel.QuerySelectedColumnsList.Count; i++)
            {
                GetQuerySelectedColumnListViewModel item = queryModel.QuerySelectedColumnsList[i];
                // A hidden column adds nothing to the select list, but the else branch at the
                // bottom of this loop can still add it to GROUP BY.
                if (item.DisplayOnOutput)
                {
                    // A non-empty ColumnName marks a real source column. Items with only
                    // NewColumnName are computed columns, handled in the else-if branch further
                    // down.
                    if (!string.IsNullOrEmpty(item.ColumnName))
                    {
                        if (!string.IsNullOrEmpty(item.NewColumnName))
                        {
                            // Other expressions may refer to this column by its alias, and SQL
                            // Server cannot use a select-list alias inside the same SELECT. Such
                            // references are therefore rewritten to the wrapped source name. For
                            // example, with ColumnName Qty and NewColumnName Quantity, the
                            // expression [Quantity]*2 becomes [Qty]*2.
                            foreach (GetQuerySelectedColumnListViewModel selCol in queryModel.QuerySelectedColumnsList)
                            {
                                if (selCol.Expression != null)
                                {
                                    if (selCol.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper)
                                        && !selCol.Expression.Contains("." + queryModel.ObjectWrapperCharacter.RightWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper)
                                        )
                                    {
                                        selCol.Expression = selCol.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);

                                    }
                                }
                            }
                            // GroupingOption is compared with enum descriptions. When it names an
                            // aggregate other than GROUPBY, its text is written directly as the
                            // function name in front of the parenthesis.
                            if (!string.IsNullOrEmpty(item.GroupingOption) && !item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {
                                // IsDataType containing int (int, bigint, smallint, tinyint) with
                                // AVG or SUM is cast to BIGINT first. SQL Server returns an int
                                // result for SUM or AVG over int input, which fails once the total
                                // passes 2,147,483,647. Summing in BIGINT avoids that.
                                if (item.IsDataType.Contains("int") && (item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.AVG)) || item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.SUM))))
                                {

                                    // For example, GroupingOption SUM, ColumnName Qty,
                                    // NewColumnName Total and a ] RightWrapper give SUM(CAST([Qty]
                                    // AS BIGINT)) AS [Total].
                                    string columnName = item.GroupingOption + "(CAST([" + item.ColumnName + "]  AS BIGINT)) AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }
                                else
                                {

                                    // Any other aggregate, and SUM or AVG on non-integer types,
                                    // wraps the column unchanged, as in MAX([Price]) AS
                                    // [TopPrice].
                                    string columnName = item.GroupingOption + "([" + item.ColumnName + "]) AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }


                            }
                            else
                            {
                                // SQL Server cannot compare, group or sort the legacy text type,
                                // so the column is read as NVARCHAR(MAX). The check is an exact,
                                // case-sensitive match on the stored IsDataType.
                                if (item.IsDataType.Equals("text"))
                                {
                                    string columnName = "CAST([" + item.ColumnName + "]  AS NVARCHAR(MAX)) AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }
                                else
                                {
                                    string columnName = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + "] AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }
                            }



                        }
                        else
                        {

                            // Without an alias the source name doubles as the output name, so an
                            // aggregate keeps the column's own name, as in MAX([Price]) AS
                            // [Price].
                            if (!string.IsNullOrEmpty(item.GroupingOption) && !item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {

                                if (item.IsDataType.Contains("int") && (item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.AVG)) || item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.SUM))))
                                {

                                    string columnName = item.GroupingOption + "(CAST([" + item.ColumnName + "]  AS BIGINT)) AS [" + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }
                                else
                                {

                                    string columnName = item.GroupingOption + "([" + item.ColumnName + "]) AS [" + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }


                            }
                            else
                            {
                                if (item.IsDataType.Equals("text"))
                                {
                                    string columnName = "CAST([" + item.ColumnName + "]  AS NVARCHAR(MAX)) AS [" + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }
                                else
                                {
                                    // A plain unaliased column is emitted as its wrapped name with
                                    // no AS.
                                    string columnName = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }
                            }
                        }

                        // This runs for every displayed source column, whichever branch above
                        // built its select item. A GROUPBY option also registers the column in the
                        // GROUP BY list.
                        if (!string.IsNullOrEmpty(item.GroupingOption))
                        {
                            if (item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {
                                // Any hands each existing GROUP BY entry to ColumnName.Contains,
                                // so the column is skipped only when some entry is a substring of
                                // its bare name.
                                if (!forReturnedGroupingColumnsList.Any(item.ColumnName.Contains))
                                {
                                    if (item.IsDataType.Equals("text"))
                                    {
                                        // A text column is grouped through the same NVARCHAR(MAX)
                                        // cast used in the select list, so the grouped expression
                                        // matches the selected one.
                                        string columnName = "CAST([" + item.ColumnName + "]  AS NVARCHAR(MAX))";
                                        forReturnedGroupingColumnsList.Add(columnName);
                                    }
                                    else
                                    {
                                        forReturnedGroupingColumnsList.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);
                                    }
                                }

                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.NewColumnName))
                    {
                        // This is a computed column with no source column. Without an Expression,
                        // its value comes from an Output parameter whose ColumnName equals the
                        // alias, or it becomes an empty string when no such parameter exists.
                        if (string.IsNullOrEmpty(item.Expression))
                        {
                            // Only the first parameter whose ColumnName equals the alias and whose
                            // ParamType equals the Output description is used.
                            GetQueryParameterExecListViewModel param= queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(item.NewColumnName) && a.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.Output))).FirstOrDefault();
                            if (param!=null)
                            {
                                // queryConverter is text that, placed inside the N'...' literal,
                                // closes the literal, splices in the parameter's runtime value and
                                // reopens the literal. For Nvarchar with @Note holding O'Neil,
                                // '''+REPLACE(@Note,'''','''''')+''' yields 'O''Neil' in the
                                // dynamic statement: a quoted string with its own quote doubled.
                                string queryConverter = string.Empty;
                                if (item.NewColumnDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                                {
                                    queryConverter = "'''+REPLACE(" + param.RealParamName + ",'''','''''')+'''";
                                }
                                else if (item.NewColumnDataType.Equals(Constants.NewColumnDataType.Datetime.ToString()))
                                {

                                    // For Datetime, the value is spliced between quotes and
                                    // converted with style 120 (yyyy-mm-dd hh:mi:ss), so the
                                    // parameter text must use that layout.
                                    queryConverter = "CONVERT(datetime, '''+" + param.RealParamName + "+''', 120)";
                                }
                                else if (item.NewColumnDataType.Equals(Constants.NewColumnDataType.Bit.ToString()))
                                {
                                    // For Bit, the value is converted to text and quoted, so 1
                                    // becomes '1' in the dynamic statement.
                                    queryConverter = "'''+CONVERT(NVARCHAR(10), " + param.RealParamName + ")+'''";
                                }
                                else if (item.NewColumnDataType.Equals(Constants.NewColumnDataType.Float.ToString()))
                                {
                                    // For Float, only single quotes surround the splice, so the
                                    // number arrives unquoted: 2.5 stays 2.5 rather than '2.5'.
                                    // Any other NewColumnDataType leaves queryConverter empty.
                                    queryConverter = "'+CAST(" + param.RealParamName + " AS NVARCHAR(255))+'";
                                }
                                // The converted value is inlined into every other expression that
                                // contains [alias]. The item's own entry is excluded by comparing
                                // NewColumnName.
                                bool isConvertionApplied = false;
                                foreach (GetQuerySelectedColumnListViewModel selCol in queryModel.QuerySelectedColumnsList)
                                {
                                    if (selCol.Expression != null)
                                    {
                                        if (selCol.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) && !selCol.NewColumnName.Equals(item.NewColumnName))
                                        {
                                            selCol.Expression = selCol.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, queryConverter);
                                            isConvertionApplied = true;
                                        }
                                    }
                                }
                                // After any substitution, columnsList is emptied and the loop
                                // restarts at index 0, since the increment turns -1 into 0. Items
                                // already emitted may hold expressions that have just changed.
                                // Each substitution removes the [alias] tokens it replaced from
                                // the other expressions.
                                if (isConvertionApplied)
                                {
                                    i = -1;
                                    columnsList.Clear();
                                    continue;
                                }
                                else
                                {
                                    // Here the value that stops the column being wrapped in an
                                    // aggregate is NONE, not GROUPBY.
                                    if (!string.IsNullOrEmpty(item.GroupingOption) && !item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.NONE)))
                                    {
                                        string columnName = item.GroupingOption + "([" + queryConverter + "]) AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                        columnsList.Add(columnName);
                                    }
                                    else
                                    {
                                        string columnName = queryConverter + " AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                        columnsList.Add(columnName);
                                    }
                                }
                            }
                            else
                            {
                                // With no Output parameter, references to the alias become '''' in
                                // the body text. That reads as the empty string literal '' in the
                                // dynamic statement.
                                bool isConvertionApplied = false;
                                foreach (GetQuerySelectedColumnListViewModel selCol in queryModel.QuerySelectedColumnsList)
                                {
                                    if (selCol.Expression != null)
                                    {
                                        if (selCol.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) && !selCol.NewColumnName.Equals(item.NewColumnName))
                                        {
                                            selCol.Expression = selCol.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, "''''");
                                            isConvertionApplied = true;
                                        }
                                    }
                                }
                                if (isConvertionApplied)
                                {
                                    i = -1;
                                    columnsList.Clear();
                                    continue;
                                }
                                else
                                {
                                     // Emitted as a constant empty-string column, which reads ''
                                     // AS [alias] when the dynamic statement runs.
                                     string columnName = "'''' AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                     columnsList.Add(columnName);
                                }
                            }
                        }
                        else
                        {
                            // For a computed column with an Expression, other expressions that
                            // reference [alias] get the expression inlined in parentheses. For
                            // example, with Total defined as [Qty]*[Price], the expression
                            // [Total]*0.2 becomes ([Qty]*[Price])*0.2. A select-list alias cannot
                            // be referenced inside the same SELECT.
                            bool isPrefaceApplied = false;
                            foreach (GetQuerySelectedColumnListViewModel selCol in queryModel.QuerySelectedColumnsList)
                            {
                                if (selCol.Expression != null)
                                {
                                    if (selCol.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) && !selCol.NewColumnName.Equals(item.NewColumnName))
                                    {
                                        selCol.Expression = selCol.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, "(" + item.Expression + ")");
                                        isPrefaceApplied = true;
                                    }
                                }
                            }
                            if (isPrefaceApplied)
                            {
                                i = -1;
                                columnsList.Clear();
                                continue;
                            }
                            else
                            {
                                // When GroupingOption names an aggregate other than NONE, the
                                // whole expression is aggregated, for example SUM([Qty]*[Price])
                                // AS [Total].
                                if (!string.IsNullOrEmpty(item.GroupingOption) && !item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.NONE)))
                                {
                                    string columnName = item.GroupingOption + "(" + item.Expression + ") AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }
                                else
                                {
                                    string columnName = item.Expression + " AS [" + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnsList.Add(columnName);
                                }
                            }
                        }
                    }
                    
                }
                else
                {
                    // For a hidden column only a GROUPBY option matters. It adds the column to
                    // GROUP BY, cast when text, so rows are still grouped by a column that is not
                    // returned.
                    if (!string.IsNullOrEmpty(item.GroupingOption))
                    {
                        if (item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                        {
                            if (!forReturnedGroupingColumnsList.Any(item.ColumnName.Contains))
                            {
                                if (item.IsDataType.Equals("text"))
                                {
                                    string columnName = "CAST([" + item.ColumnName + "]  AS NVARCHAR(MAX))";
                                    forReturnedGroupingColumnsList.Add(columnName);
                                }
                                else
                                {
                                    forReturnedGroupingColumnsList.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);
                                }
                            }

                        }
                    }
                }
            }

            // The FROM source depends on the epilogue. When BreakDownEpilogue reports
            // IsOpenApplicationPage with a RecordSource, that record source is queried. Otherwise
            // the query uses the three-part name EQQuery database, SQLSchema schema,
            // FromObjectName object.
            EpilogueBreakDownViewModel epilogueFormat = BreakDownEpilogue(queryModel.Epilogue);
            if (epilogueFormat.IsOpenApplicationPage && !string.IsNullOrEmpty(epilogueFormat.RecordSource))
            {
                fromTablesList.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + epilogueFormat.RecordSource + queryModel.ObjectWrapperCharacter.RightWrapper);
            }
            else
            {
                fromTablesList.Add("[EQQuery].[" + queryModel.SQLSchema + "].[" + queryModel.FromObjectName + queryModel.ObjectWrapperCharacter.RightWrapper);
            }

            // These debug entries only trace condition processing; they do not change the
            // generated text.
            logger.Debug($"=== MSSQL Query Generation Debug - {DateTime.Now:MM/dd/yyyy h:mm:ss tt} ===");
            logger.Debug($"Query ID: {queryModel.SQLExecId}");
            logger.Debug($"Conditions Count: {queryModel.QueryConditionsList?.Count ?? 0}");
            
            // Each fixed condition becomes one parenthesised predicate. Because the predicates go
            // inside the N'...' page and count statements, their literal values carry doubled
            // quotes.
            foreach (GetQueryConditionListViewModel item in queryModel.QueryConditionsList)
            {
                logger.Debug($"Processing Condition: FunctionId={item.FunctionId}, HasFunction={item.FunctionArgs != null}, ConditionType={item.ConditionTypeLabel}");
                logger.Debug($"  Item.FromValue: '{item.FromValue}'");
                logger.Debug($"  Item.IsDataType: '{item.IsDataType}'");
                logger.Debug($"  Item.ColumnName: '{item.ColumnName}'");
                
                if (item.FunctionArgs != null)
                {
                    logger.Debug($"  Function Args Count: {item.FunctionArgs.Args?.Count ?? 0}");
                    logger.Debug($"  SyntaxTemplate: {item.FunctionArgs.SyntaxTemplate}");
                }
                
                string columnSection = "";
                // columnSection is the left-hand side of the predicate. It is the wrapped column
                // name plus a space when ColumnName matches a view column exactly. Otherwise it is
                // the inlined expression or Output parameter value of a computed column with that
                // alias, and it stays empty when neither is found.
                GetQueryViewColumnViewModel checkViewCol = queryModel.ViewColumnsList.Where(a => a.ColumnName.Equals(item.ColumnName)).FirstOrDefault();
                if (checkViewCol==null)
                {
                    GetQuerySelectedColumnListViewModel newCol = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(item.ColumnName) && string.IsNullOrEmpty(a.ColumnName)).FirstOrDefault();
                    if (newCol!=null)
                    {
                        GetQueryParameterExecListViewModel paramscol = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(newCol.NewColumnName) && a.ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())).FirstOrDefault();
                        if (paramscol==null)
                        {
                            // A computed column without an Output parameter compares its
                            // parenthesised Expression. When it has no Expression it compares
                            // '''', an empty string in the dynamic statement.
                            columnSection = "(" + (string.IsNullOrEmpty(newCol.Expression) ? "''''" : newCol.Expression) + ")";
                        }
                        else
                        {
                            // With an Output parameter and no expression, the parameter value is
                            // spliced in as a quoted string, cast to NVARCHAR(255) with its quotes
                            // doubled.
                            columnSection = "(" + (string.IsNullOrEmpty(newCol.Expression) ? "'''+REPLACE(CAST(" + paramscol.RealParamName + " as NVARCHAR(255)), '''', '''''')+'''" : newCol.Expression) + ")";
                        }
                    }
                }
                else
                {
                    // The trailing space separates the column name from the operator text in
                    // ConditionType.
                    columnSection = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + "] ";
                }
                string condition = "";

                // IsDataType is lower-cased on the model item, so the Contains and Equals checks
                // below against datetime, smalldatetime and text match whatever case was stored.
                if (!string.IsNullOrEmpty(item.IsDataType))
                {
                    item.IsDataType = item.IsDataType.ToLower();
                }
                List<string> dtDateList = new List<string>();
                dtDateList.Add("int");
                dtDateList.Add("float");
                dtDateList.Add("money");
                dtDateList.Add("numeric");
                dtDateList.Add("decimal");
                dtDateList.Add("real");
                
                string leftWrapper = queryModel.ObjectWrapperCharacter.LeftWrapper;
                string rightWrapper = queryModel.ObjectWrapperCharacter.RightWrapper;
                
                // When a function is applied to the column, the processed arguments are
                // substituted into the template, and funcSyntax then replaces columnSection as the
                // left-hand side. Backslashes in the template are doubled before substitution.
                // Without FunctionArgs, funcSyntax is empty and only the plain forms below are
                // used.
                List<string> funcArgsList = item.FunctionArgs?.Args != null ? ProcessQueryFunctionArguments(item.FunctionArgs.Args, leftWrapper, rightWrapper) : new List<string>();
                string funcSyntaxHolder = item.FunctionArgs?.SyntaxTemplate?.Replace("\\", "\\\\");
                string funcSyntax = funcSyntaxHolder != null && funcArgsList != null ? ReplaceTemplateFunctionParamPlaceholders(funcSyntaxHolder, funcArgsList) : string.Empty;
                logger.Debug($"  FunctionSyntax: {funcSyntax}");

                // Branches are chosen by ConditionTypeLabel, while ConditionType supplies the SQL
                // operator text that is copied into the predicate. Each branch has a function
                // form, used when FunctionArgs has arguments, and a plain form built from
                // columnSection.
                if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) || item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                {
                    if(item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                    {
                        // In the function form the list text passes through
                        // FormatConstantBasedOnDataType instead of plain quote doubling.
                        var fromValueFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                        condition = $"({funcSyntax}{item.ConditionType}({fromValueFormatted}))";
                    }
                    else
                    {
                        // FromValue is the whole list text. For example, columnSection [Status] ,
                        // ConditionType IN and FromValue 'A','B' give ([Status] IN(''A'',''B''))
                        // in the body text, which reads as IN('A','B') at run time.
                        string escapedValue = item.FromValue.Replace("'", "''");
                        condition = "(" + columnSection + item.ConditionType + "(" + escapedValue + "))";
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                {
                    // ConditionType and FromValue are joined by one space and copied without
                    // escaping, so both must already be valid SQL.
                    if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                    {
                        condition = $"({funcSyntax}{item.ConditionType} {item.FromValue})";
                    }
                    else
                    {
                        condition = "(" + columnSection + item.ConditionType + " " + item.FromValue + ")";
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                {
                    // IsDataType containing datetime covers datetime, smalldatetime and datetime2.
                    // For these, the upper bound is followed by +'' rounding text '', so the
                    // dynamic statement compares against the end value concatenated with
                    // SmallDateTimeRounding or DateTimeRounding.
                    if (item.IsDataType.Contains("datetime"))
                    {
                        if (item.IsDataType.Equals("smalldatetime"))
                        {
                            if(item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                            {
                                // In the function form quotes are quadrupled rather than doubled,
                                // so a FromValue 'X' becomes ''''X'''' in the generated text.
                                condition = $"({funcSyntax} BETWEEN {item.FromValue.Replace("'", "''''")} AND {item.ToValue.Replace("'", "''''")} + ''{SmallDateTimeRounding}'')";
                            }
                            else
                            {
                                condition = "(" + columnSection + "BETWEEN " + item.FromValue.Replace("'", "''") + " AND " + item.ToValue.Replace("'", "''") + "+''" + SmallDateTimeRounding + "'')";
                            }
                        }
                        else
                        {
                            if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                            {
                                condition = $"({funcSyntax} BETWEEN {item.FromValue.Replace("'", "''''")} AND {item.ToValue.Replace("'", "''''")} + ''{DateTimeRounding}'')";
                            }
                            else
                            {
                                condition = "(" + columnSection + "BETWEEN " + item.FromValue.Replace("'", "''") + " AND " + item.ToValue.Replace("'", "''") + "+''" + DateTimeRounding + "'')";
                            }
                        }
                    }
                    else
                    {
                        // For non-date ranges, both bounds are formatted for the column type in
                        // the function form, or quote-doubled in the plain form. For example, the
                        // bounds 1 and 10 give ([Qty] BETWEEN 1 AND 10).
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            var fromValueFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            var toValueFormatted = FormatConstantBasedOnDataType(item.ToValue, item.IsDataType);

                            condition = $"({funcSyntax} BETWEEN {fromValueFormatted} AND {toValueFormatted})";
                        }
                        else
                        {
                            condition = "(" + columnSection + "BETWEEN " + item.FromValue.Replace("'", "''") + " AND " + item.ToValue.Replace("'", "''") + ")";
                        }
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Contains)) ||
                        item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotContain)) ||
                        item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.BeginsWith)) ||
                        item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotBeginWith)) ||
                        item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.EndsWith)) ||
                        item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotEndWith)))
                {
                    // ConditionType is a template containing the word Value and quoted '%' pieces.
                    // Each '%' is doubled to ''%'' for the literal, and every Value is replaced by
                    // the escaped value. For example, LIKE '%'+Value+'%' with FromValue 'ab'
                    // becomes LIKE ''%''+''ab''+''%''.
                    if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                    {
                        string originalContent = item.ConditionType.Replace("'%'", "''%''");
                        string funcParamFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);

                        string modifiedContent = originalContent.Replace("Value", funcParamFormatted);
                        
                        condition = $"({funcSyntax} {modifiedContent})";
                    }
                    else
                    {
                        string originalContent = item.ConditionType.Replace("'%'", "''%''");
                        string modifiedContent = originalContent.Replace("Value", item.FromValue.Replace("'", "''"));

                        condition = "(" + columnSection + modifiedContent + ")";
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)))
                {
                    // Equality on date types becomes BETWEEN the value AND the value plus the
                    // rounding text, so rows from the value up to the rounded end match, not one
                    // exact instant.
                    if (item.IsDataType.Contains("datetime"))
                    {
                        if (item.IsDataType.Equals("smalldatetime"))
                        {
                            if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                            {
                                condition = $"({funcSyntax} BETWEEN {item.FromValue.Replace("'", "''''")} AND {item.FromValue.Replace("'", "''''")} + ''{SmallDateTimeRounding}'')";
                            }
                            else
                            {
                                condition = "(" + columnSection + "BETWEEN " + item.FromValue.Replace("'", "''") + " AND " + item.FromValue.Replace("'", "''") + "+''" + SmallDateTimeRounding + "'')";
                            }
                        }
                        else
                        {
                            if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                            {
                                condition = $"({funcSyntax} BETWEEN {item.FromValue.Replace("'", "''''")} AND {item.FromValue.Replace("'", "''''")} + ''{DateTimeRounding}'')";
                            }
                            else
                            {
                                condition = "(" + columnSection + "BETWEEN " + item.FromValue.Replace("'", "''") + " AND " + item.FromValue.Replace("'", "''") + "+''" + DateTimeRounding + "'')";
                            }
                        }
                    }
                    else
                    {
                        // For non-date equality the value always passes through
                        // FormatConstantBasedOnDataType, in both forms, and ConditionType supplies
                        // the operator.
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            logger.Debug($"  IsEqualTo: Formatting value '{item.FromValue}' with datatype '{item.IsDataType}'");
                            var fromValueFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            logger.Debug($"  IsEqualTo: Formatted result: '{fromValueFormatted}'");
                            condition = $"({funcSyntax} {item.ConditionType} {fromValueFormatted})";
                            logger.Debug($"  IsEqualTo: Final condition: {condition}");
                        }
                        else
                        {
                            var fromValueFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            condition = "(" + columnSection + item.ConditionType + fromValueFormatted + ")";
                        }
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNotEqualTo)))
                {
                    // Inequality on date types mirrors equality, using NOT BETWEEN over the same
                    // rounded range.
                    if (item.IsDataType.Contains("datetime"))
                    {
                        if (item.IsDataType.Equals("smalldatetime"))
                        {
                            if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                            {
                                condition = $"({funcSyntax} NOT BETWEEN {item.FromValue.Replace("'", "''''")} AND {item.FromValue.Replace("'", "''''")} + ''{SmallDateTimeRounding}'')";
                            }
                            else
                            {
                                condition = "(" + columnSection + "NOT BETWEEN " + item.FromValue.Replace("'", "''") + " AND " + item.FromValue.Replace("'", "''") + "+''" + SmallDateTimeRounding + "'')";
                            }
                        }
                        else
                        {
                            if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                            {
                                condition = $"({funcSyntax} NOT BETWEEN {item.FromValue.Replace("'", "''''")} AND {item.FromValue.Replace("'", "''''")} + ''{DateTimeRounding}'')";
                            }
                            else
                            {
                                condition = "(" + columnSection + "NOT BETWEEN " + item.FromValue.Replace("'", "''") + " AND " + item.FromValue.Replace("'", "''") + "+''" + DateTimeRounding + "'')";
                            }
                        }
                    }
                    else
                    {
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            var fromValueFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            condition = $"({funcSyntax} {item.ConditionType} {fromValueFormatted})";
                        }
                        else
                        {
                            var fromValueFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            condition = "(" + columnSection + item.ConditionType + fromValueFormatted + ")";
                        }
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThanOrEqualTo)))
                {
                    // For date types the comparison value is extended with the rounding text, so
                    // less-or-equal also admits values up to the rounded end of that value.
                    if (item.IsDataType.Contains("datetime"))
                    {
                        if (item.IsDataType.Equals("smalldatetime"))
                        {
                            if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                            {
                                condition = $"({funcSyntax} {item.ConditionType} {item.FromValue.Replace("'", "''''")} + ''{SmallDateTimeRounding}'')";
                            }
                            else
                            {
                                condition = "(" + columnSection + item.ConditionType + item.FromValue.Replace("'", "''") + "+''" + SmallDateTimeRounding + "'')";
                            }
                        }
                        else
                        {
                            if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                            {
                                condition = $"({funcSyntax} {item.ConditionType} {item.FromValue.Replace("'", "''''")} + ''{DateTimeRounding}'')";
                            }
                            else
                            {
                                condition = "(" + columnSection + item.ConditionType + item.FromValue.Replace("'", "''") + "+''" + DateTimeRounding + "'')";
                            }
                        }
                    }
                    else
                    {
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            var fromValueFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            condition = $"({funcSyntax} {item.ConditionType} {fromValueFormatted})";
                        }
                        else
                        {
                            // The plain form writes the operator and the quote-doubled value, so
                            // ConditionType <= with FromValue 10 gives ([Qty] <=10).
                            condition = "(" + columnSection + item.ConditionType + item.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }
                else
                {
                    // Every other condition type uses ConditionType as a binary operator. The
                    // value is formatted in the function form or quote-doubled in the plain form.
                    if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                    {
                        var fromValueFormatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                        condition = $"({funcSyntax} {item.ConditionType} {fromValueFormatted})";
                    }
                    else
                    {
                        condition = "(" + columnSection + item.ConditionType + item.FromValue.Replace("'", "''") + ")";
                    }
                }
                conditionsList.Add(condition);
            }

            // A parameter fragment opens the WHERE clause only when there are no fixed conditions,
            // the parameter sits at index 0 and it is required. Every other fragment starts with
            // AND. The final assembly relies on this, omitting WHERE 1=1 in exactly that case or
            // when fixed conditions exist.
            bool hasAtleastOneCondition = queryModel.QueryConditionsList.Count > 0;
            // Each parameter, or each group of list or range parameters sharing ColumnName,
            // CreatorSeq and ParamType, yields three pieces. These are a fragment variable, an
            // IF/ELSE block that sets it from the values, and a splice that appends the variable
            // to both dynamic statements. Output parameters get a declaration and a NULL default
            // instead of a splice.
            for (int i = 0; i < queryModel.QueryParametersExecList.Count; i++)
            {
                GetQueryParameterExecListViewModel paramCrit = queryModel.QueryParametersExecList[i];
                // The fragment variable is named from the column name, CreatorSeq and the word
                // WHERE, after MakeValidParameterName. For example, Status with CreatorSeq 2
                // passes Status2WHERE to it.
                string col_var = MakeValidParameterName(paramCrit.ColumnName + paramCrit.CreatorSeq + "WHERE");

                string condition_param = string.Empty;

                // condition_param is the fragment's left-hand side. It is found like columnSection
                // above, but with trimmed, case-insensitive name matching.
                GetQueryViewColumnViewModel cViewCol = queryModel.ViewColumnsList.Where(a => !string.IsNullOrEmpty(a.ColumnName) && a.ColumnName.Trim().ToLower().Equals(paramCrit.ColumnName.Trim().ToLower())).FirstOrDefault();

                if (cViewCol != null)
                {
                    condition_param = queryModel.ObjectWrapperCharacter.LeftWrapper + paramCrit.ColumnName + "] ";
                }
                else
                {
                    GetQuerySelectedColumnListViewModel newCol = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Trim().ToLower().Equals(paramCrit.ColumnName.Trim().ToLower())).FirstOrDefault();
                    if (newCol!=null)
                    {
                        GetQueryParameterExecListViewModel paramscol = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(newCol.NewColumnName) && a.ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())).FirstOrDefault();
                        if (paramscol == null)
                        {
                            condition_param = "(" + (string.IsNullOrEmpty(newCol.Expression) ? "''''" : newCol.Expression) + ") ";
                        }
                        else
                        {
                            string prefaceColumnDataType =
                                queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(paramCrit.ColumnName)).Select(a => a.NewColumnDataType).FirstOrDefault();
                            // A float Output column is spliced without surrounding quotes and any
                            // other type as a quoted string, so for 2.5 the dynamic statement
                            // compares (2.5) or ('2.5').
                            if (prefaceColumnDataType.Equals(Constants.NewColumnDataType.Float.ToString()))
                            {
                                condition_param = "('+REPLACE(CAST(" + paramscol.RealParamName + " as NVARCHAR(255)), '''', '''''')+') ";
                            }
                            else {
                                condition_param = "('''+REPLACE(CAST(" + paramscol.RealParamName + " as NVARCHAR(255)), '''', '''''')+''') ";
                            }
                            
                        }
                    }
                }
                // Each visited parameter, Output included, gets its fragment variable declared
                // with an empty default. A filter skipped because of NULL therefore splices in
                // nothing.
                string dColSizedeclare = "DECLARE @" + col_var + " NVARCHAR(1000)=''";
                declareparams.Add(dColSizedeclare);
                // Nvarchar parameters, and parameters on text columns, are declared as
                // Nvarchar(max), and the new type is written back to the model.
                if (paramCrit.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || paramCrit.IsDataType.Equals("text"))
                {
                    paramCrit.ParamDataType = "Nvarchar(max)";
                }
                // For lists, the group's parameters in ParamSeq order are the list members, and
                // ParamType is the operator written before the opening parenthesis.
                if (paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)) || paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)))
                {
                    string update = string.Empty;

                    if (i == 0 && paramCrit.IsRequired && !hasAtleastOneCondition)
                    {
                        update = "SET @" + col_var + "= N'WHERE (" + condition_param + paramCrit.ParamType + " (";
                    }
                    else
                    {
                        update = "SET @" + col_var + "= N'AND (" + condition_param + paramCrit.ParamType + " (";
                    }
                    // The splice closes the surrounding literal, appends the variable and reopens
                    // with N', giving '+@v+N'. Joined by line breaks, the splices form the middle
                    // of SET @eqqSqlStmt=@eqqSqlStmt+ '...', and with none present that SET adds
                    // an empty string.
                    string paramsBodyvalueString = "'+@" + col_var + "+N'";
                    paramsvalueList.Add(paramsBodyvalueString);
                    List<GetQueryParameterExecListViewModel> searchCriterias = queryModel.QueryParametersExecList.Where(a => a.ColumnName == paramCrit.ColumnName && a.CreatorSeq == paramCrit.CreatorSeq && a.ParamType == paramCrit.ParamType).OrderBy(a => a.ParamSeq).ToList();
                    List<string> parameterDeclareList = new List<string>();
                    List<string> condition = new List<string>();
                    foreach (GetQueryParameterExecListViewModel _pCrit in searchCriterias)
                    {
                        // Each member contributes its value as a quoted string with quotes
                        // doubled, or '' when NULL, cast to NVARCHAR(255), and members are joined
                        // by commas. With @A holding x and @B NULL, the fragment reads AND ([Col]
                        // IN ('x','')) at run time.
                        string parameter_declare = "'+CAST(ISNULL(''''+REPLACE(" + _pCrit.RealParamName + ",'''','''''')+'''','''''') AS NVARCHAR(255)) + '";
                        parameterDeclareList.Add(parameter_declare);
                        if (condition.Count == 0)
                        {
                            // The IF chain reads IF @A IS NULL AND @B IS NULL, so the fragment is
                            // cleared only when every member is NULL.
                            string bool_expression_condition = "IF " + _pCrit.RealParamName + " IS NULL ";
                            condition.Add(bool_expression_condition);
                        }
                        else
                        {
                            string bool_expression_condition = "AND " + _pCrit.RealParamName + " IS NULL ";
                            condition.Add(bool_expression_condition);
                        }
                        if (_pCrit.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || _pCrit.IsDataType.Equals("text"))
                        {
                            _pCrit.ParamDataType = "Nvarchar(max)";

                        }

                        // Each member becomes a procedure parameter, and optional ones get = NULL
                        // so callers may omit them.
                        string param_definition = _pCrit.RealParamName + " " + _pCrit.ParamDataType + (!_pCrit.IsRequired ? "= NULL" : string.Empty);
                        parameterdeclareList.Add(param_definition);
                        // Jumps the outer index to the group's last member, so the outer increment
                        // moves past the whole group. This requires ParamSeq to equal the
                        // parameter's index plus one in QueryParametersExecList.
                        i = _pCrit.ParamSeq - 1;
                    }
                    // The block reads IF all members NULL BEGIN clear END ELSE BEGIN SET @v=N'AND
                    // ([Col] IN (...))' END.
                    string ifcheck_values = string.Join("", condition) + "\r\n BEGIN \r\n SET @" + col_var + "=''\r\nEND\r\n";
                    update = ifcheck_values + "ELSE\r\nBEGIN\r\n" + update + string.Join(",", parameterDeclareList) + "))'\r\nEND\r\n";
                    paramsList.Add(update);
                }
                else if (paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                {
                    // For IS NULL and IS NOT NULL, the parameter's own text is appended after
                    // ParamType, making the fragment ([Col] followed by ParamType and that text).
                    string update = string.Empty;

                    if (i == 0 && paramCrit.IsRequired && !hasAtleastOneCondition)
                    {
                        update = "SET @" + col_var + "= N'WHERE (" + condition_param + paramCrit.ParamType;
                    }
                    else
                    {
                        update = "SET @" + col_var + "= N'AND (" + condition_param + paramCrit.ParamType;
                    }
                    string param_definition = paramCrit.RealParamName + " " + paramCrit.ParamDataType + (!paramCrit.IsRequired ? "= NULL" : string.Empty);
                    parameterdeclareList.Add(param_definition);
                    string paramsBodyvalueString = "'+@" + col_var + "+N'";
                    paramsvalueList.Add(paramsBodyvalueString);
                    update += " '+" + paramCrit.RealParamName + "+')'";
                    string ifcheck_values = "IF " + paramCrit.RealParamName + " IS NULL \r\nBEGIN\r\nSET @" + col_var + "=''\r\nEND\r\n";
                    update = ifcheck_values + "ELSE\r\nBEGIN\r\n" + update + "\r\nEND\r\n";
                    paramsList.Add(update);
                }
                else if (paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                {
                    // For ranges, a group of parameters in ParamSeq order supplies the From bound
                    // and then the To bound of a BETWEEN.
                    string update = string.Empty;
                    if (i == 0 && paramCrit.IsRequired && !hasAtleastOneCondition)
                    {
                        update = "SET @" + col_var + "= N'WHERE (" + condition_param + "BETWEEN ";
                    }
                    else
                    {
                        update = "SET @" + col_var + "= N'AND (" + condition_param + "BETWEEN ";
                    }
                    string paramsBodyvalueString = "'+@" + col_var + "+N'";
                    paramsvalueList.Add(paramsBodyvalueString);
                    List<GetQueryParameterExecListViewModel> searchCriterias = queryModel.QueryParametersExecList.Where(a => a.ColumnName == paramCrit.ColumnName && a.CreatorSeq == paramCrit.CreatorSeq && a.ParamType == paramCrit.ParamType).OrderBy(a => a.ParamSeq).ToList();
                    List<string> fromto = new List<string>();
                    List<string> condition = new List<string>();
                    List<string> elsecondition = new List<string>();
                    foreach (GetQueryParameterExecListViewModel _pCrit in searchCriterias)
                    {
                        if (fromto.Count == 0)
                        {
                            // For the From bound, any type whose name contains date is converted
                            // with style 121 (yyyy-mm-dd hh:mi:ss.mmm) and quoted. Other types are
                            // cast to NVARCHAR(255), quote-doubled and quoted, and the bound ends
                            // with AND.
                            if (_pCrit.ParamDataType.Contains("date"))
                            {
                                string expression = "'+''''+CONVERT(NVARCHAR," + _pCrit.RealParamName + " ,121)+''''+' AND ";
                                fromto.Add(expression);
                            }
                            else
                            {
                                string expression = "'+''''+REPLACE(CAST(" + _pCrit.RealParamName + " as NVARCHAR(255)), '''', '''''')+''''+' AND ";
                                fromto.Add(expression);
                            }
                        }
                        else
                        {
                            // The To bound is moved to the end of its day for date-time types, so
                            // a date-only value includes that whole day. smalldatetime adds 23:59
                            // and datetime adds 23:59:59.997, the last instant datetime can hold.
                            // datetime2 truncates to the day and adds 23:59:59.997, and date is
                            // used as given. The bound also closes the predicate's parenthesis.
                            if (_pCrit.ParamDataType.Equals("smalldatetime"))
                            {
                                string expression = "'+''''+CONVERT(NVARCHAR,(" + _pCrit.RealParamName + "+' 23:59') ,121)+''''+')'";
                                fromto.Add(expression);
                            }
                            else if (_pCrit.ParamDataType.Equals("datetime2"))
                            {
                                string expression = "'+''''+CONVERT(NVARCHAR,((SELECT DATEADD(day, DATEDIFF(day,'19000101'," + _pCrit.RealParamName + "), CAST(' 23:59:59.997' AS DATETIME2(7))))),121)+''''+')'";
                                fromto.Add(expression);
                            }
                            else if (_pCrit.ParamDataType.Equals("datetime"))
                            {
                                string expression = "'+''''+CONVERT(NVARCHAR,(" + _pCrit.RealParamName + "+' 23:59:59.997') ,121)+''''+')'";
                                fromto.Add(expression);
                            }
                            else if (_pCrit.ParamDataType.Equals("date"))
                            {
                                string expression = "'+''''+CONVERT(NVARCHAR," + _pCrit.RealParamName + ",121)+''''+')'";
                                fromto.Add(expression);
                            }
                            else
                            {
                                string expression = "'+''''+REPLACE(CAST(" + _pCrit.RealParamName + " as NVARCHAR(255)), '''', '''''')+''''+')'";
                                fromto.Add(expression);
                            }
                        }
                        // condition builds IF From IS NULL AND To IS NULL to clear the fragment.
                        // elsecondition builds ELSE IF From IS NULL OR To IS NULL, which returns
                        // one Error row naming both parameters and then RETURNs from the
                        // procedure.
                        if (condition.Count == 0)
                        {
                            string bool_expression_condition = "IF " + _pCrit.RealParamName + " IS NULL ";
                            condition.Add(bool_expression_condition);
                        }
                        else
                        {
                            string bool_expression_condition = "AND " + _pCrit.RealParamName + " IS NULL ";
                            condition.Add(bool_expression_condition);
                        }
                        if (elsecondition.Count == 0)
                        {
                            string elsebool_expression_condition = "ELSE\r\nIF " + _pCrit.RealParamName + " IS NULL ";
                            elsecondition.Add(elsebool_expression_condition);
                        }
                        else
                        {
                            // The message reads searchCriterias[0] and [1]. This text is built
                            // only from the second member onward, so both entries exist by then.
                            string elsebool_expression_condition = "OR " + _pCrit.RealParamName + " IS NULL \r\nBEGIN\r\nSELECT 'You must supply value for both " + searchCriterias[0].ParamLabel + " at #" + searchCriterias[0].ParamSeq + " and " + searchCriterias[1].ParamLabel + " at #" + searchCriterias[1].ParamSeq + "' AS [Error]\r\nRETURN\r\nEND\r\n";
                            elsecondition.Add(elsebool_expression_condition);
                        }
                        if (_pCrit.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || _pCrit.IsDataType.Equals("text"))
                        {
                            _pCrit.ParamDataType = "Nvarchar(max)";

                        }
                        string param_definition = _pCrit.RealParamName + " " + _pCrit.ParamDataType + (!_pCrit.IsRequired ? "= NULL" : string.Empty);
                        parameterdeclareList.Add(param_definition);
                        // Same group skip as for lists, which again requires ParamSeq to equal
                        // index plus one.
                        i = _pCrit.ParamSeq - 1;
                    }
                    // The block reads IF both NULL BEGIN clear END, ELSE IF either NULL BEGIN
                    // error row and RETURN END, ELSE BEGIN SET @v=N'AND ([Col] BETWEEN from AND
                    // to)' END.
                    string ifcheck_values = string.Join("", condition) + "\r\n BEGIN \r\n SET @" + col_var + "=''\r\nEND\r\n" + string.Join("", elsecondition);
                    update = ifcheck_values + "ELSE\r\nBEGIN\r\n" + update + string.Join(" ", fromto) + "\r\nEND\r\n";
                    paramsList.Add(update);
                }
                else if (paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Contains)) ||
                        paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotContain)) ||
                        paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.BeginsWith)) ||
                        paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotBeginWith)) ||
                        paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.EndsWith)) ||
                        paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotEndWith)))
                {
                    // Each % in ParamType becomes '%', and Value becomes a splice of the quoted,
                    // quote-doubled value. For example, ParamType LIKE '%'+Value+'%' with @p
                    // holding ab reads AND ([Col] LIKE '%'+'ab'+'%') at run time.
                    string par_val = paramCrit.ParamType.Replace("%", "'%'");
                    par_val = par_val.Replace("Value", "'+''''+REPLACE(CAST(" + paramCrit.RealParamName + " as NVARCHAR(255)),'''','''''')+''''+'");
                    string update = string.Empty;

                    if (i == 0 && paramCrit.IsRequired && !hasAtleastOneCondition)
                    {
                        update = "SET @" + col_var + "= N'WHERE (" + condition_param + par_val + ")'";
                    }
                    else
                    {
                        update = "SET @" + col_var + "= N'AND (" + condition_param + par_val + ")'";
                    }
                    string param_definition = paramCrit.RealParamName + " " + paramCrit.ParamDataType + (!paramCrit.IsRequired ? "= NULL" : string.Empty);
                    parameterdeclareList.Add(param_definition);
                    string paramsBodyvalueString = "'+@" + col_var + "+N'";
                    paramsvalueList.Add(paramsBodyvalueString);
                    string ifcheck_values = "IF " + paramCrit.RealParamName + " IS NULL \r\nBEGIN\r\nSET @" + col_var + "=''\r\nEND\r\n";
                    update = ifcheck_values + "ELSE\r\nBEGIN\r\n" + update + "\r\nEND\r\n";
                    paramsList.Add(update);
                }
                else if (paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Output)))
                {
                    string pColumnDataType = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(paramCrit.ColumnName)).Select(a => a.NewColumnDataType).FirstOrDefault();
                    string parameterDeclare = "";
                    if (pColumnDataType.ToLower().Contains("date") || pColumnDataType.ToLower().Contains("bit"))
                    {
                        parameterDeclare = paramCrit.RealParamName + " nvarchar(30)" + (!paramCrit.IsRequired ? "= NULL" : string.Empty);
                    }
                    else
                    {
                        if (pColumnDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                        {
                            pColumnDataType = "Nvarchar(max)";
                        }
                        parameterDeclare = paramCrit.RealParamName + " " + pColumnDataType + (!paramCrit.IsRequired ? "= NULL" : string.Empty);   
                    }
                    parameterdeclareList.Add(parameterDeclare);
                   
                    string ifcheck_values = "";
                    if (pColumnDataType.ToLower().Contains("float"))
                    {
                        ifcheck_values = "IF " + paramCrit.RealParamName + " IS NULL \r\nBEGIN\r\nSET " + paramCrit.RealParamName + "=0\r\nEND\r\n";
                    }
                    else
                    {
                        ifcheck_values = "IF " + paramCrit.RealParamName + " IS NULL \r\nBEGIN\r\nSET " + paramCrit.RealParamName + "=''\r\nEND\r\n";
                    }
                    paramsList.Add(ifcheck_values);

                }
                else if (paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)) ||
                        paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNotEqualTo)))
                {
                    // For equality and inequality on types containing datetime, the operator is
                    // replaced by BETWEEN or NOT BETWEEN the value and the end of its day, using
                    // the range rules. Other types use ParamType as the operator with a quoted
                    // value, converted with style 121 for date.
                    string par_val = string.Empty;
                    if (i == 0 && paramCrit.IsRequired && !hasAtleastOneCondition)
                    {
                        par_val = "SET @" + col_var + "= N'WHERE (" + condition_param;
                    }
                    else
                    {
                        par_val = "SET @" + col_var + "= N'AND (" + condition_param;
                    }
                    string param_definition = paramCrit.RealParamName + " " + paramCrit.ParamDataType + (!paramCrit.IsRequired ? "= NULL" : string.Empty);
                    parameterdeclareList.Add(param_definition);
                    string paramsBodyvalueString = "'+@" + col_var + "+N'";
                    paramsvalueList.Add(paramsBodyvalueString);
                    if (paramCrit.ParamDataType.Contains("datetime"))
                    {
                        if (paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)))
                        {
                            par_val = par_val + "BETWEEN '+''''+CONVERT(NVARCHAR," + paramCrit.RealParamName + " ,121)+''''+' AND ";
                        }
                        else
                        {
                            par_val = par_val + "NOT BETWEEN '+''''+CONVERT(NVARCHAR," + paramCrit.RealParamName + " ,121)+''''+' AND ";
                        }
                        if (paramCrit.ParamDataType.Equals("smalldatetime"))
                        {
                            par_val = par_val + "'+''''+CONVERT(NVARCHAR,(" + paramCrit.RealParamName + "+' 23:59') ,121)+''''+')'";
                        }
                        if (paramCrit.ParamDataType.Equals("datetime2"))
                        {
                            par_val = par_val + "'+''''+CONVERT(NVARCHAR,((SELECT DATEADD(day, DATEDIFF(day,'19000101'," + paramCrit.RealParamName + "), CAST(' 23:59:59.997' AS DATETIME2(7))))),121)+''''+')'";
                        }
                        if (paramCrit.ParamDataType.Equals("datetime"))
                        {
                            par_val = par_val + "'+''''+CONVERT(NVARCHAR,(" + paramCrit.RealParamName + "+' 23:59:59.997') ,121)+''''+')'";
                        }
                    }
                    else
                    {
                        if (paramCrit.ParamDataType.Equals("date"))
                        {
                            par_val = par_val + paramCrit.ParamType + "'+''''+CONVERT(NVARCHAR," + paramCrit.RealParamName + " ,121)+''''+')'";
                        }
                        else
                        {
                            par_val = par_val + paramCrit.ParamType + "'+''''+REPLACE(CAST(" + paramCrit.RealParamName + " as NVARCHAR(255)), '''', '''''')+''''+')'";
                        }
                    }
                    string ifcheck_values = "IF " + paramCrit.RealParamName + " IS NULL \r\nBEGIN\r\nSET @" + col_var + "=''\r\nEND\r\n";
                    par_val = ifcheck_values + "ELSE\r\nBEGIN\r\n" + par_val + "\r\nEND\r\n";
                    paramsList.Add(par_val);
                }
                else if (paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThan)) ||
                        paramCrit.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThanOrEqualTo)))
                {
                    // For less-than on types containing datetime, the value is replaced by the end
                    // of its day, so a comparison against a day includes that whole day. ParamType
                    // supplies the operator.
                    string par_val = string.Empty;
                    if (i == 0 && paramCrit.IsRequired && !hasAtleastOneCondition)
                    {
                        par_val = "SET @" + col_var + "= N'WHERE (" + condition_param + paramCrit.ParamType;
                    }
                    else
                    {
                        par_val = "SET @" + col_var + "= N'AND (" + condition_param + paramCrit.ParamType;
                    }
                    string param_definition = paramCrit.RealParamName + " " + paramCrit.ParamDataType + (!paramCrit.IsRequired ? "= NULL" : string.Empty);
                    parameterdeclareList.Add(param_definition);
                    string paramsBodyvalueString = "'+@" + col_var + "+N'";
                    paramsvalueList.Add(paramsBodyvalueString);
                    if (paramCrit.ParamDataType.Contains("datetime"))
                    {
                        if (paramCrit.ParamDataType.Equals("smalldatetime"))
                        {
                            par_val = par_val + "'+''''+CONVERT(NVARCHAR,(" + paramCrit.RealParamName + "+' 23:59') ,121)+''''+')'";
                        }
                        if (paramCrit.ParamDataType.Equals("datetime2"))
                        {
                            par_val = par_val + "'+''''+CONVERT(NVARCHAR,((SELECT DATEADD(day, DATEDIFF(day,'19000101'," + paramCrit.RealParamName + "), CAST(' 23:59:59.997' AS DATETIME2(7))))),121)+''''+')'";
                        }
                        if (paramCrit.ParamDataType.Equals("datetime"))
                        {
                            par_val = par_val + "'+''''+CONVERT(NVARCHAR,(" + paramCrit.RealParamName + "+' 23:59:59.997') ,121)+''''+')'";
                        }
                    }
                    else
                    {
                        if (paramCrit.ParamDataType.Equals("date"))
                        {
                            par_val = par_val + "'+''''+CONVERT(NVARCHAR," + paramCrit.RealParamName + " ,121)+''''+')'";
                        }
                        else
                        {
                            par_val = par_val + "'+''''+REPLACE(CAST(" + paramCrit.RealParamName + " as NVARCHAR(255)), '''', '''''')+''''+')'";
                        }
                    }
                    string ifcheck_values = "IF " + paramCrit.RealParamName + " IS NULL \r\nBEGIN\r\nSET @" + col_var + "=''\r\nEND\r\n";
                    par_val = ifcheck_values + "ELSE\r\nBEGIN\r\n" + par_val + "\r\nEND\r\n";
                    paramsList.Add(par_val);
                }
                else
                {
                    // Any other parameter type uses ParamType as the operator, with the value
                    // spliced quoted, via style 121 for types whose name contains date.
                    string par_val = string.Empty;
                    if (i == 0 && paramCrit.IsRequired && !hasAtleastOneCondition)
                    {
                        par_val = "SET @" + col_var + "= N'WHERE (" + condition_param + paramCrit.ParamType;
                    }
                    else
                    {
                        par_val = "SET @" + col_var + "= N'AND (" + condition_param + paramCrit.ParamType;
                    }
                    string param_definition = paramCrit.RealParamName + " " + paramCrit.ParamDataType + (!paramCrit.IsRequired ? "= NULL" : string.Empty);
                    parameterdeclareList.Add(param_definition);
                    string paramsBodyvalueString = "'+@" + col_var + "+N'";
                    paramsvalueList.Add(paramsBodyvalueString);
                    if (paramCrit.ParamDataType.Contains("date"))
                    {
                        par_val = par_val + "'+''''+CONVERT(NVARCHAR," + paramCrit.RealParamName + " ,121)+''''+')'";
                    }
                    else
                    {
                        par_val = par_val + "'+''''+REPLACE(CAST(" + paramCrit.RealParamName + " as NVARCHAR(255)), '''', '''''')+''''+')'";
                    }
                    string ifcheck_values = "IF " + paramCrit.RealParamName + " IS NULL \r\nBEGIN\r\nSET @" + col_var + "=''\r\nEND\r\n";
                    par_val = ifcheck_values + "ELSE\r\nBEGIN\r\n" + par_val + "\r\nEND\r\n";
                    paramsList.Add(par_val);
                }
            }

            #region SortBy
            // A sort entry whose source column has an alias in the select list is sorted under
            // that alias. Its data type then chooses between a text cast, an inlined expression, a
            // spliced Output value and the wrapped name.
            foreach (GetQuerySortByListViewModel item in queryModel.QuerySortsByList)
            {
                string columnName = item.ColumnName;
                GetQuerySelectedColumnListViewModel selCol = queryModel.QuerySelectedColumnsList.Where(a => a.ColumnName != null && a.ColumnName.Equals(item.ColumnName) && (string.IsNullOrEmpty(a.GroupingOption) || !a.GroupingOption.Equals(Constants.GroupingOption.WHERE))).FirstOrDefault();
                if (selCol!=null)
                {
                    if (!string.IsNullOrEmpty(selCol.NewColumnName))
                    {
                        columnName = selCol.NewColumnName;
                    }
                }
                // columnDataType is the IsDataType of the first selected column whose ColumnName
                // or NewColumnName equals the sort name. An empty result routes the entry to the
                // expression lookup below.
                string columnDataType = queryModel.QuerySelectedColumnsList.Where(a => (a.ColumnName != null && a.ColumnName.Equals(columnName)) || (!string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(columnName))).Select(a => a.IsDataType).FirstOrDefault();
                if(!string.IsNullOrEmpty(columnDataType) && columnDataType.Equals("text"))
                {
                    // With a pivot, the outer ROW_NUMBER sees only pivoted output, so the alias is
                    // used. Otherwise the source column is still visible in the same SELECT.
                    if (queryModel.HasPivot == true && !string.IsNullOrEmpty(selCol.NewColumnName))
                    {
                        string order = "CAST([" + selCol.NewColumnName + "]  AS NVARCHAR(MAX)) " + item.SortType;
                        orderBylist.Add(order);
                    }
                    else
                    {
                        string order = "CAST([" + item.ColumnName + "]  AS NVARCHAR(MAX)) " + item.SortType;
                        orderBylist.Add(order);
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(columnDataType))
                    {
                        selCol = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(item.ColumnName) && !string.IsNullOrEmpty(a.Expression)).FirstOrDefault();
                        if (selCol != null)
                        {
                            if (queryModel.HasPivot == true)
                            {
                                columnName = queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                            }
                            else
                            {
                                // Without a pivot the expression is inlined as a scalar subquery
                                // such as (SELECT [Qty]*[Price]), because a window ORDER BY cannot
                                // refer to a select-list alias.
                                columnName = "(SELECT " + selCol.Expression + ")";
                            }
                            string order = columnName + " " + item.SortType;
                            orderBylist.Add(order);
                        }
                        else
                        {
                            // Sorting by an Output parameter splices in its quoted value, which is
                            // the same for every row. When nothing matches, the sort entry is
                            // dropped.
                            GetQueryParameterExecListViewModel paramscol = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(columnName)).FirstOrDefault();
                            if (paramscol != null)
                            {
                                columnName = "(SELECT '''+REPLACE(" + paramscol.RealParamName + ",'''','''''')+''' )";
                                string order = columnName + " " + item.SortType;
                                orderBylist.Add(order);
                            }
                        }      
                    }
                    else
                    {
                        if (queryModel.HasPivot == true && !string.IsNullOrEmpty(selCol.NewColumnName))
                        {
                            string order = queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " " + item.SortType;
                            orderBylist.Add(order);
                        }
                        else
                        {
                            string order = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " " + item.SortType;
                            orderBylist.Add(order);
                        }
                   
                    } 
                    
                }
            }
            #endregion

            // These four parameters are added after all user parameters. @RowIndex and @RowSize
            // select a page, @TotalRows becomes a TOP limit, and @IsEpilogue runs the epilogue.
            // Being in this list, they also appear in the definition string passed to
            // sp_executesql.
            parameterdeclareList.Add("@RowIndex NVARCHAR(20)=NULL");
            parameterdeclareList.Add("@RowSize NVARCHAR(20)=NULL");
            parameterdeclareList.Add("@TotalRows NVARCHAR(20)=NULL");
            parameterdeclareList.Add("@IsEpilogue BIT=0");

            // @eqqSqlStmt receives the page query and @eqqSqlCountStmt the count query, each
            // assembled from literals and fragment variables.
            declareparams.Add("DECLARE @eqqSqlStmt NVARCHAR(max)=''");
            declareparams.Add("DECLARE @eqqSqlCountStmt NVARCHAR(max)=''");

            string query = "";
            // The text from GenerateMSSQLCreatedQuerySegment is placed directly before the
            // parameter definitions.
            string presql = GenerateMSSQLCreatedQuerySegment(queryModel);
            string fromTables = string.Join("\r\n", fromTablesList);
            // With no fixed conditions this is empty, and the assembly below adds WHERE 1=1 unless
            // a required first parameter opens the WHERE itself.
            string whereClause = conditionsList.Count > 0 ? "\r\nWHERE " + string.Join("\r\nAND ", conditionsList) : string.Empty;
            string updates = string.Join("\r\n", paramsvalueList);
            string parameterDef = string.Join(",\r\n", parameterdeclareList);
            string param_declaration = string.Join("\r\n", declareparams);
            string if_else_conditions = string.Join("\r\n", paramsList);
            string groupby = forReturnedGroupingColumnsList.Count > 0 ? "\r\nGROUP BY " + string.Join(", ", forReturnedGroupingColumnsList) : string.Empty;
            string returncolumns = string.Empty;
            // The epilogue, rewritten by AddSchemaToAllTables with SQLCatalog, runs only when the
            // procedure is called with @IsEpilogue=1, after the page and count statements.
            string epilogue = !string.IsNullOrEmpty(queryModel.Epilogue) ? AddSchemaToAllTables(queryModel.Epilogue, queryModel.SQLCatalog) : string.Empty;
            string epiloguesql = string.IsNullOrEmpty(queryModel.Epilogue) ? string.Empty :
                string.Format("IF @IsEpilogue=1\r\nBEGIN\r\n{0}\r\nEND", epilogue);
            if (orderBylist.Count > 0)
            {
                // After a pivot the FOR field and the aggregated field are no longer output
                // columns, so sort entries starting with those names are dropped. If none remain,
                // (SELECT 1) gives ROW_NUMBER a required ORDER BY that imposes no order.
                if(queryModel.HasPivot == true)
                {
                    orderBylist = orderBylist.Where(a => !a.StartsWith(queryModel.PivotListForField) && !a.StartsWith(queryModel.PivotListAggregateField)).ToList();
                }
                returncolumns = string.Join(", ", orderBylist);
                if (string.IsNullOrEmpty(returncolumns))
                {
                    returncolumns = "(SELECT 1)";
                }
            }
            else
            {
                // With no sort entries, rows are numbered by the first displayed column. (SELECT
                // 1) is used instead for a pivot or when that column is computed.
                if (queryModel.HasPivot == true)
                {
                    returncolumns = "(SELECT 1)";
                }
                else
                {
                    returncolumns = queryModel.QuerySelectedColumnsList.Where(a => a.DisplayOnOutput)
                             .Select(a => string.IsNullOrEmpty(a.ColumnName) ? "(SELECT 1)" : queryModel.ObjectWrapperCharacter.LeftWrapper + a.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper)
                             .FirstOrDefault();
                }  
            }
            string columnssegment = string.Empty;
            string pivotSegment = string.Empty;
            string pivotPrefix = string.Empty;
            string pivotExpression = string.Empty;
            string pivotEpilogueExpression = string.Empty;
            // For a pivot, the source SELECT becomes derived table T, pivoted into EqqPivot_Table.
            // An outer SELECT with the TOP splice, *, and ROW_NUMBER numbers the pivoted rows, and
            // the extra ) on pivotExpression closes its FROM ( subquery. pivotPrefix and
            // pivotEpilogueExpression wrap the same source for the count query.
            if (queryModel.HasPivot == true)
            {
                columnssegment = string.Join(",\r\n", columnsList);
                pivotSegment = "SELECT '+@TotalRows+N' *,ROW_NUMBER() OVER(ORDER BY "+ returncolumns + ") AS ROWNUM FROM (\r\n";
                pivotExpression = "AS T PIVOT (" + queryModel.PivotListAggregateOption + "( " + queryModel.PivotListAggregateField + " ) FOR " + queryModel.PivotListForField + " " + queryModel.PivotResultDataOption;
                pivotExpression += " ( " + queryModel.PivotResultDataFields + " )) AS EqqPivot_Table";
                pivotPrefix = "(\r\nSELECT " + columnssegment + "\r\nFROM ";
                pivotEpilogueExpression = ") " + pivotExpression;
                pivotExpression += ")";
            }
            else
            {
                // Without a pivot, ROWNUM is simply the last column of the single SELECT.
                columnsList.Add("ROW_NUMBER() OVER (ORDER BY " + returncolumns + ") AS ROWNUM");
                columnssegment = string.Join(",\r\n", columnsList);
            
                pivotSegment = "";
                pivotPrefix = "";
                pivotEpilogueExpression = "";
              
            }
            // When user parameters exist, sp_executesql receives the full definition list,
            // including the four fixed ones, plus an @X=@X pair per user parameter. The dynamic
            // statements can then refer to those parameters by name.
            string executeParameterString = string.Empty;
            if(queryModel.QueryParametersExecList.Count > 0)
            {
                executeParameterString = string.Format(", N'{0}'", string.Join(",", parameterdeclareList));
                foreach (var param in queryModel.QueryParametersExecList)
                {
                    executeParameterString += string.Format(", @{0}=@{1}", param.ParamFieldName, param.ParamFieldName);
                }
            }
            // The two variants differ only in how the static WHERE begins. With fixed conditions,
            // or with a required non-Output first parameter whose fragment starts with WHERE, no
            // placeholder is added. Otherwise WHERE 1=1 lets every fragment start with AND.
            if (conditionsList.Count > 0 || (queryModel.QueryParametersExecList.Count > 0 && queryModel.QueryParametersExecList[0].IsRequired && !queryModel.QueryParametersExecList[0].ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())))
            {
                // The page query, in body text, is N'EXECUTE AS CALLER;WITH CTE AS (SELECT
                // TOP-splice columns FROM source WHERE ...', followed by the fragments, then the
                // GROUP BY and CTE close, then SELECT * FROM CTE plus the ROWNUM filter. EXECUTE
                // AS CALLER makes the dynamic batch run as the caller rather than as EQQUser.
                string presql_sp = "N'EXECUTE AS CALLER;WITH CTE AS (\r\n" + pivotSegment + (queryModel.HasPivot == true ? "SELECT " : "SELECT  '+@TotalRows+N' ") + columnssegment + "\r\nFROM " + fromTables + whereClause + "'\r\nSET @eqqSqlStmt=@eqqSqlStmt+ '" + updates + "'\r\nSET @eqqSqlStmt=@eqqSqlStmt+ '" + groupby + ")" + pivotExpression + " \r\nSELECT  * FROM CTE '\r\n + @WhereConditionForROWNUM";
                // SELECT DISTINCT COUNT_BIG(*) OVER() returns, as one row, the number of rows or
                // groups over the same source, WHERE, fragments, GROUP BY and pivot.
                string presql_sp_counter = "N'EXECUTE AS CALLER;SELECT DISTINCT COUNT_BIG(*) OVER()\r\nFROM "+ pivotPrefix + fromTables + whereClause + "'\r\nSET @eqqSqlCountStmt=@eqqSqlCountStmt+ '" + updates + "'\r\nSET @eqqSqlCountStmt=@eqqSqlCountStmt+ '" + groupby + pivotEpilogueExpression + "'";
                string set_sp_stmt = "\r\nSET @eqqSqlStmt=" + presql_sp + "\r\n\r\nSET @eqqSqlCountStmt=" + presql_sp_counter + "\r\n";
              // With @RowIndex 20 and @RowSize 10, the filter is WHERE [ROWNUM] > 20 AND [ROWNUM]
              // <= (20 +10), giving rows 21 to 30. With @RowIndex -1 it is > -1 AND <= (0 +10),
              // the first page, and the count query also runs. A NULL @TotalRows becomes a blank,
              // otherwise TOP n.
              query = presql + parameterDef + "\r\nWITH EXECUTE AS 'EQQUser'\r\nAS\r\nBEGIN\r\n" + param_declaration + "\r\n" + if_else_conditions + "\r\nDECLARE @WhereConditionForROWNUM NVARCHAR(100)=N''\r\nIF @RowIndex IS NOT NULL AND @RowSize IS NOT NULL\r\nBEGIN\r\nSET @WhereConditionForROWNUM=N' WHERE [ROWNUM] > '+@RowIndex+' AND [ROWNUM] <= ('+REPLACE(@RowIndex,-1,0)+' +'+ @RowSize+')'\r\nEND\r\nIF @TotalRows IS NULL\r\nBEGIN\r\nSET @TotalRows=N' '\r\nEND\r\nELSE\r\nBEGIN\r\nSET @TotalRows=N'TOP '+@TotalRows \r\nEND\r\n" + set_sp_stmt + "\r\nEXEC sp_executesql @eqqSqlStmt" + executeParameterString + "\r\nIF @RowIndex='-1' \r\nBEGIN\r\nEXEC sp_executesql @eqqSqlCountStmt" + executeParameterString + "\r\nEND\r\n" + epiloguesql + "\r\nEND\r\n";



            }
            else
            {
                // Identical to the branch above except that the static part always ends with WHERE
                // 1=1, so every parameter fragment can begin with AND.
                string presql_sp = "N'EXECUTE AS CALLER;WITH CTE AS (\r\n" + pivotSegment + (queryModel.HasPivot == true ? "SELECT " : "SELECT  '+@TotalRows+N' ") + columnssegment + "\r\nFROM " + fromTables + "\r\nWHERE 1=1 '\r\nSET @eqqSqlStmt=@eqqSqlStmt+ '" + updates + "'\r\nSET @eqqSqlStmt=@eqqSqlStmt+ '" + groupby + ")" + pivotExpression+ " \r\nSELECT  * FROM CTE '\r\n + @WhereConditionForROWNUM";
                string presql_sp_counter = "N'EXECUTE AS CALLER;SELECT DISTINCT COUNT_BIG(*) OVER()\r\nFROM "+pivotPrefix + fromTables + "\r\nWHERE 1=1 '\r\nSET @eqqSqlCountStmt=@eqqSqlCountStmt+ '" + updates + "'\r\nSET @eqqSqlCountStmt=@eqqSqlCountStmt+ '" + groupby + pivotEpilogueExpression + "'";
                string set_sp_stmt = "\r\nSET @eqqSqlStmt=" + presql_sp + "\r\n\r\nSET @eqqSqlCountStmt=" + presql_sp_counter + "\r\n";
                query = presql+ parameterDef + "\r\nWITH EXECUTE AS 'EQQUser'\r\nAS\r\nBEGIN\r\n" + param_declaration + "\r\n" + if_else_conditions + "\r\nDECLARE @WhereConditionForROWNUM NVARCHAR(100)=N''\r\nIF @RowIndex IS NOT NULL AND @RowSize IS NOT NULL\r\nBEGIN\r\nSET @WhereConditionForROWNUM=N' WHERE [ROWNUM] > '+@RowIndex+' AND [ROWNUM] <= ('+REPLACE(@RowIndex,-1,0)+' +'+ @RowSize+')'\r\nEND\r\nIF @TotalRows IS NULL\r\nBEGIN\r\nSET @TotalRows=N' '\r\nEND\r\nELSE\r\nBEGIN\r\nSET @TotalRows=N'TOP '+@TotalRows \r\nEND\r\n" + set_sp_stmt + "\r\nEXEC sp_executesql @eqqSqlStmt " + executeParameterString + "\r\nIF @RowIndex='-1' \r\nBEGIN\r\nEXEC sp_executesql @eqqSqlCountStmt " + executeParameterString + "\r\nEND\r\n" + epiloguesql + "\r\nEND\r\n";
                // Only this variant writes the finished text to the debug log.
                logger.Debug("Generated MSSQL Query SQL:");
                logger.Debug(query);
                logger.Debug("Generated MSSQL Query SQL:");
                logger.Debug(query);
                
            }
            // Returns the complete procedure text; nothing is executed here.
            return query;
        }

    }
}
