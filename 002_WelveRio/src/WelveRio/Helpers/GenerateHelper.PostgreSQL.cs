/*
 * Builds the text of a PL/pgSQL function that returns one page of query rows as JSON, working from
 * a model of selected columns, fixed conditions, runtime parameters and sort order. A first pass
 * over the selected columns builds the select list and GROUP BY list, rewriting expressions on the
 * model in place and restarting whenever a computed column is substituted into another expression.
 * A second pass turns each fixed condition into a parenthesised predicate. A third pass declares
 * function arguments and emits IF/ELSE blocks that set one text variable per parameter group to a
 * WHERE or AND fragment, or to empty text. The final step joins these pieces into a function body
 * that runs the statement through EXECUTE, and adds RowIndex, RowSize and IsEpilogue arguments for
 * paging and the epilogue. The passed model is changed along the way (Expression, IsDataType,
 * ParamDataType), so it does not come back as it went in.
 */
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WelveRio.Helpers
{
    public partial class GenerateHelper
    {
        /// <summary>
        /// PostgreSQL version of GenerateCreatedQuery method
        /// </summary>
        /// <param name="queryModel"></param>
        /// <returns></returns>
        public static string GeneratePostgreSQLQuery(GetCreatedQueryDetailViewModel queryModel)
        {
            // Select-list entries, one per displayed column, joined with commas into the SELECT of
            // both generated statements; cleared whenever the column pass restarts.
            List<string> columnList = new List<string>();
            List<string> groupingList = new List<string>();
            List<string> tableList = new List<string>();
            List<string> conditionList = new List<string>();
            // Function argument declarations ("name type"), in the order the parameters are
            // processed, with the three paging and epilogue arguments appended last.
            List<string> paramList = new List<string>();
            // Local variable declarations, one per parameter, each a VARCHAR(1000) that will hold
            // a WHERE or AND fragment or empty text at run time.
            List<string> queryparameterList = new List<string>();
            // PL/pgSQL IF/ELSE blocks, one per parameter group, that assign the fragment variables
            // or default output arguments; they run at the start of the function body in this
            // order.
            List<string> paramConditionList = new List<string>();
            // Names of the fragment variables; they are joined with || so that their run-time
            // values are concatenated into the dynamic statement after the static WHERE text.
            List<string> whereexprparameterList = new List<string>();
            List<string> sortbyList = new List<string>();

            string query = "";
            string finalQuery = "";
            string sqlStatement = "";
            string tableName = "";

            // Every selected-column expression ends up inside a single-quoted PL/pgSQL string that
            // is later run with EXECUTE, so each quote is doubled once up front: an expression 'A'
            // becomes ''A''. The restarts of the column loop below do not return here, so quotes
            // are never doubled twice, and text substituted later is taken from expressions that
            // have already been doubled.
            queryModel.QuerySelectedColumnsList.Where(w => !string.IsNullOrEmpty(w.Expression)).ToList()
                .ForEach(s => s.Expression = s.Expression.Replace("'", "''"));

            // Add columns to select
            for (int colIndex = 0; colIndex < queryModel.QuerySelectedColumnsList.Count; colIndex++)
            {
                // colIndex can be set to -1 inside the loop; after the increment the loop starts
                // again at 0 with an empty columnList, so every column is rebuilt from the
                // rewritten expressions.
                var selCol = queryModel.QuerySelectedColumnsList[colIndex];
                // Only displayed columns produce select entries; a hidden column can still add to
                // GROUP BY through the else-if branch at the end of the loop.
                if (selCol.DisplayOnOutput)
                {
                    // A column with a source ColumnName is a table column. A column with only a
                    // NewColumnName is computed, either from an expression or from an output
                    // parameter. A column with neither is skipped.
                    if (!string.IsNullOrEmpty(selCol.ColumnName))
                    {
                        // When a table column is renamed, other expressions may refer to it by its
                        // new name. SQL does not resolve a select-list alias inside another
                        // expression of the same SELECT, so those references are pointed back at
                        // the source column first.
                        if (!string.IsNullOrEmpty(selCol.NewColumnName))
                        {
                            // Replace renamed column references in expressions with the source column
                            foreach (var sqlExpr in queryModel.QuerySelectedColumnsList)
                            {
                                // Only wrapped, unqualified references are rewritten; a reference
                                // preceded by a dot, such as alias."total", is left alone. Example
                                // with double-quote wrappers, ColumnName amount and NewColumnName
                                // total: "total" * 2 becomes "amount" * 2.
                                if (sqlExpr.Expression != null &&
                                    sqlExpr.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) &&
                                    !sqlExpr.Expression.Contains("." + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper))
                                {
                                    sqlExpr.Expression = sqlExpr.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);
                                }
                            }

                            // Any grouping option other than GROUPBY is written directly as the
                            // name of an aggregate function around the column, under the new name.
                            if (!string.IsNullOrEmpty(selCol.GroupingOption) && !selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {
                                // The data-type test is a substring match, so any type name
                                // containing "int" qualifies. For AVG or SUM on such a column, the
                                // argument is widened to BIGINT first. Example: SUM on qty renamed
                                // total gives SUM(CAST("qty"  AS BIGINT)) AS "total".
                                if (selCol.IsDataType.Contains("int") && (selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.AVG)) || selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.SUM))))
                                {
                                    query = selCol.GroupingOption + "(CAST(" + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + "  AS BIGINT)) AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnList.Add(query);
                                }
                                else
                                {
                                    query = selCol.GroupingOption + "(" + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + ") AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnList.Add(query);
                                }
                            }
                            else
                            {
                                // No aggregate: the source column is simply aliased, for example
                                // "amount" AS "total".
                                query = queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                columnList.Add(query);
                            }
                        }
                        else
                        {
                            // Same aggregate rules as above, but the alias is the source column
                            // name, so the aggregated result keeps the column's own name.
                            if (!string.IsNullOrEmpty(selCol.GroupingOption) && !selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {
                                if (selCol.IsDataType.Contains("int") && (selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.AVG)) || selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.SUM))))
                                {
                                    query = selCol.GroupingOption + "(CAST(" + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + "  AS BIGINT)) AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnList.Add(query);
                                }
                                else
                                {
                                    query = selCol.GroupingOption + "(" + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + ") AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnList.Add(query);
                                }
                            }
                            else
                            {
                                // A plain table column with no rename and no aggregate is emitted
                                // as its wrapped name only.
                                query = queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                columnList.Add(query);
                            }
                        }

                        // Grouping handling
                        if (!string.IsNullOrEmpty(selCol.GroupingOption))
                        {
                            // GROUPBY columns go into groupingList in wrapped form; that list
                            // feeds both the GROUP BY text and the select list of the grouped
                            // count query.
                            if (selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {
                                // The entry is added only if no existing groupingList entry is a
                                // substring of the bare ColumnName.
                                if (!groupingList.Any(selCol.ColumnName.Contains))
                                {
                                    groupingList.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(selCol.NewColumnName))
                    {
                        // A computed column without an expression takes its value from an output
                        // parameter of the same name when one exists; otherwise it becomes an
                        // empty string literal.
                        if (string.IsNullOrEmpty(selCol.Expression))
                        {
                            // Looks up the output parameter whose ColumnName equals this column's
                            // NewColumnName; only the first match is used.
                            var exec = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(selCol.NewColumnName) && a.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.Output))).FirstOrDefault();
                            if (exec != null)
                            {
                                // appendTemp is a fragment that closes the quoted statement text,
                                // splices in the parameter value and reopens it. For Datetime with
                                // a parameter p, the stored text CAST('''||p||''' AS timestamp)
                                // becomes CAST('value' AS timestamp) once the outer literal is
                                // concatenated. Data types not listed below leave appendTemp
                                // empty.
                                string appendTemp = string.Empty;

                                if (selCol.NewColumnDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                                {
                                    appendTemp = "'''," + exec.RealParamName + ",'''";
                                }
                                else if (selCol.NewColumnDataType.Equals(Constants.NewColumnDataType.Datetime.ToString()))
                                {
                                    appendTemp = "CAST('''||" + exec.RealParamName + "||''' AS timestamp)";
                                }
                                else if (selCol.NewColumnDataType.Equals(Constants.NewColumnDataType.Bit.ToString()))
                                {
                                    appendTemp = "'''||CAST(" + exec.RealParamName + " AS VARCHAR(10))||'''";
                                }
                                else if (selCol.NewColumnDataType.Equals(Constants.NewColumnDataType.Float.ToString()))
                                {
                                    appendTemp = "',CAST(" + exec.RealParamName + " AS CHAR(255)),'";
                                }

                                // Other expressions that mention this computed column by its
                                // wrapped name get the parameter fragment in its place. A column
                                // is never rewritten with its own name, because entries whose
                                // NewColumnName equals this one are excluded.
                                bool expressionIsFound = false;
                                foreach (var sqlExpr in queryModel.QuerySelectedColumnsList)
                                {
                                    if (!string.IsNullOrEmpty(sqlExpr.Expression) &&
                                        sqlExpr.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) &&
                                        !sqlExpr.NewColumnName.Equals(selCol.NewColumnName))
                                    {
                                        // Replace expression with parameter
                                        sqlExpr.Expression = sqlExpr.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, appendTemp);
                                        expressionIsFound = true;
                                    }
                                }

                                // If any expression changed, entries already added to columnList
                                // may be stale, so the list is cleared and the loop restarts from
                                // the first column. Each restart follows at least one replacement
                                // of a wrapped name.
                                if (expressionIsFound)
                                {
                                    // Restart column building with the updated expressions
                                    colIndex = -1;
                                    columnList.Clear();
                                }
                                else
                                {
                                    // In this branch the grouping option is compared against NONE
                                    // rather than GROUPBY. Any other option text is written as a
                                    // function name around the wrapped fragment.
                                    if (!string.IsNullOrEmpty(selCol.GroupingOption) && !selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.NONE)))
                                    {
                                        query = selCol.GroupingOption + "(" + queryModel.ObjectWrapperCharacter.LeftWrapper + appendTemp + queryModel.ObjectWrapperCharacter.RightWrapper + ") AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                        columnList.Add(query);
                                    }
                                    else
                                    {
                                        query = appendTemp + " AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                        columnList.Add(query);
                                    }
                                }
                            }
                            else
                            {
                                // Handle expression replacement
                                bool hasMatching = false;
                                // With no output parameter, references to this computed column are
                                // replaced by '''' inside the quoted statement text; when the
                                // statement is executed this reads as '', an empty string.
                                foreach (var sqlExpr in queryModel.QuerySelectedColumnsList)
                                {
                                    if (!string.IsNullOrEmpty(sqlExpr.Expression) &&
                                        sqlExpr.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) &&
                                        !sqlExpr.NewColumnName.Equals(selCol.NewColumnName))
                                    {
                                        sqlExpr.Expression = sqlExpr.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, "''''");
                                        hasMatching = true;
                                    }
                                }

                                // Restarts the column pass for the same reason as the
                                // output-parameter case above.
                                if (hasMatching)
                                {
                                    colIndex = -1;
                                    columnList.Clear();
                                }
                                else
                                {
                                    // With no references left to replace, the column is emitted as
                                    // an empty string under its alias.
                                    query = "'''' AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnList.Add(query);
                                }
                            }
                        }
                        else
                        {
                            // Handle expression-based columns
                            bool hasMatching = false;
                            // An expression-based computed column is inlined wherever another
                            // expression names it. Example: if net has the expression "price" -
                            // "discount", then "net" * 2 elsewhere becomes ("price" - "discount")
                            // * 2. The parentheses keep the original precedence.
                            foreach (var sqlExpr in queryModel.QuerySelectedColumnsList)
                            {
                                if (!string.IsNullOrEmpty(sqlExpr.Expression) &&
                                    sqlExpr.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) &&
                                    !sqlExpr.NewColumnName.Equals(selCol.NewColumnName))
                                {
                                    sqlExpr.Expression = sqlExpr.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, "(" + selCol.Expression + ")");
                                    hasMatching = true;
                                }
                            }

                            // Any substitution restarts the pass so that columns already emitted
                            // pick up the inlined text.
                            if (hasMatching)
                            {
                                colIndex = -1;
                                columnList.Clear();
                            }
                            else
                            {
                                // The expression is emitted under its alias, wrapped in the
                                // grouping option's function name unless that option is empty or
                                // NONE.
                                if (!string.IsNullOrEmpty(selCol.GroupingOption) && !selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.NONE)))
                                {
                                    query = selCol.GroupingOption + "(" + selCol.Expression + ") AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnList.Add(query);
                                }
                                else
                                {
                                    query = selCol.Expression + " AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    columnList.Add(query);
                                }
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(selCol.GroupingOption))
                {
                    // Grouping handling for hidden columns
                    if (selCol.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                    {
                        // A hidden column contributes only its GROUP BY entry, using the same
                        // substring check as displayed columns.
                        if (!groupingList.Any(selCol.ColumnName.Contains))
                        {
                            groupingList.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + selCol.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);
                        }
                    }
                }
            }

            // Table/View/Application Page - PostgreSQL schema handling
            EpilogueBreakDownViewModel epilogueViewModel = BreakDownEpilogue(queryModel.Epilogue);
            // When the epilogue describes an open application page with a record source, that name
            // is used unqualified. Otherwise FromObjectName is qualified with the public schema.
            // Either way tableList holds exactly one entry.
            if (epilogueViewModel.IsOpenApplicationPage && !string.IsNullOrEmpty(epilogueViewModel.RecordSource))
            {
                tableList.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + epilogueViewModel.RecordSource + queryModel.ObjectWrapperCharacter.RightWrapper);
            }
            else
            {
                // PostgreSQL schema handling
                tableList.Add("public." + queryModel.ObjectWrapperCharacter.LeftWrapper + queryModel.FromObjectName + queryModel.ObjectWrapperCharacter.RightWrapper);
            }

            // Conditions - PostgreSQL specific
            logger.Debug($"=== PostgreSQL Query Generation Debug - {DateTime.Now:MM/dd/yyyy h:mm:ss tt} ===");
            // These debug lines record each condition's inputs and the function syntax built for
            // it, before the predicate text is assembled.
            logger.Debug($"Query ID: {queryModel.SQLExecId}");
            logger.Debug($"Conditions Count: {queryModel.QueryConditionsList?.Count ?? 0}");

            // Each fixed condition becomes one parenthesised predicate in conditionList. The
            // predicates are later joined with AND after a static WHERE inside the quoted
            // statement text.
            foreach (var con in queryModel.QueryConditionsList)
            {
                logger.Debug($"Processing Condition: FunctionId={con.FunctionId}, HasFunction={con.FunctionArgs != null}, ConditionType={con.ConditionTypeLabel}");
                logger.Debug($"  Item.FromValue: '{con.FromValue}'");
                logger.Debug($"  Item.IsDataType: '{con.IsDataType}'");
                logger.Debug($"  Item.ColumnName: '{con.ColumnName}'");

                if (con.FunctionArgs != null)
                {
                    logger.Debug($"  Function Args Count: {con.FunctionArgs.Args?.Count ?? 0}");
                    logger.Debug($"  SyntaxTemplate: {con.FunctionArgs.SyntaxTemplate}");
                }

                string conditionColumnName = "";
                // Works out the left-hand side of the predicate. A view column gives its wrapped
                // name followed by a space. A computed column matched by NewColumnName with no
                // ColumnName gives its parenthesised expression, an empty literal, or an
                // output-parameter splice. With no match the left side stays empty.
                var viewCol = queryModel.ViewColumnsList.Where(a => a.ColumnName.Equals(con.ColumnName)).FirstOrDefault();

                if (viewCol == null)
                {
                    var col = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(con.ColumnName) && string.IsNullOrEmpty(a.ColumnName)).FirstOrDefault();
                    if (col != null)
                    {
                        // This lookup compares ParamTypeLabel with the enum name Output, while the
                        // column pass compared ParamType with the enum description.
                        var output = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(col.NewColumnName) && a.ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())).FirstOrDefault();
                        if (output == null)
                        {
                            conditionColumnName = "(" + (string.IsNullOrEmpty(col.Expression) ? "''''" : col.Expression) + ")";
                        }
                        else
                        {
                            conditionColumnName = "(" + (string.IsNullOrEmpty(col.Expression) ? "''',REPLACE(CAST(" + output.RealParamName + " as CHAR(255)), '''', ''''''),'''" : col.Expression) + ")";
                        }
                    }
                }
                else
                {
                    // The trailing space lets operators such as BETWEEN be appended directly,
                    // giving "col" BETWEEN rather than "col"BETWEEN.
                    conditionColumnName = queryModel.ObjectWrapperCharacter.LeftWrapper + con.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " ";
                }

                string finalCondition = "";
                if (!string.IsNullOrEmpty(con.IsDataType))
                {
                    // The type name is lower-cased in place on the model before it reaches
                    // IsPostgreSqlTimeType and FormatConstantBasedOnDataType below.
                    con.IsDataType = con.IsDataType.ToLower();
                }

                string lowerChars = queryModel.ObjectWrapperCharacter.LeftWrapper;
                string upperChars = queryModel.ObjectWrapperCharacter.RightWrapper;
                // When the condition applies a function to the column, its arguments are turned
                // into text with the wrapper characters. With no arguments the list is empty and
                // no function syntax is used.
                var parameterQueryList = con.FunctionArgs?.Args != null
                    ? ProcessQueryFunctionArguments(con.FunctionArgs.Args, lowerChars, upperChars)
                    : new List<string>();

                // Each backslash in SyntaxTemplate is doubled before the placeholders are filled.
                // A missing template leaves functionSyntax empty.
                var framedFunction = con.FunctionArgs?.SyntaxTemplate?.Replace("\\", "\\\\");

                // functionSyntax replaces the column as the left side, but only in branches where
                // FunctionArgs has at least one argument; otherwise conditionColumnName is used.
                var functionSyntax = framedFunction != null && parameterQueryList != null
                    ? ReplaceTemplateFunctionParamPlaceholders(framedFunction, parameterQueryList)
                    : string.Empty;

                logger.Debug($"  FunctionSyntax: {functionSyntax}");

                // PostgreSQL-specific condition handling
                if (con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) || con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                {
                    // ConditionType carries the operator text written between the left side and
                    // the parenthesised value list. With a function, the value is formatted by
                    // data type; without one, FromValue is used as a ready-made list with its
                    // quotes doubled.
                    if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                    {
                        var formattedValue = FormatConstantBasedOnDataType(con.FromValue, con.IsDataType);
                        finalCondition = $"({functionSyntax}{con.ConditionType}({formattedValue}))";
                    }
                    else
                    {
                        var formattedValues = con.FromValue.Replace("'", "''");
                        finalCondition = $"({conditionColumnName}{con.ConditionType}({formattedValues}))";
                    }
                }
                else if (con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                {
                    // Null tests put ConditionType and FromValue side by side, separated by a
                    // space, with no quoting of FromValue.
                    if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                    {
                        finalCondition = $"({functionSyntax}{con.ConditionType} {con.FromValue})";
                    }
                    else
                    {
                        finalCondition = "(" + conditionColumnName + con.ConditionType + " " + con.FromValue + ")";
                    }
                }
                else if (con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                {
                    // PostgreSQL timestamp handling
                    if (IsPostgreSqlTimeType(con.IsDataType))
                    {
                        // Time-typed ranges need FromValue and ToValue in MM/dd/yyyy form,
                        // optionally wrapped in single quotes; any other form makes ParseExact
                        // throw FormatException. The start is midnight of the first date.
                        DateTime from = DateTime.ParseExact(con.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime to = DateTime.ParseExact(con.ToValue.Trim('\'').Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        // The end date is moved to the time of day given by DateTimeRounding, so
                        // rows later on the last day still fall inside the range. TimeSpan.Parse
                        // throws if that setting is not a valid time span.
                        TimeSpan endOfDay = TimeSpan.Parse(DateTimeRounding);
                        DateTime adjustedTo = to.Date + endOfDay;
                        
                        string fromValue = from.ToString("yyyy-MM-dd HH:mm:ss");
                        string toValue = adjustedTo.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            // The doubled quotes are needed because the predicate sits inside the
                            // quoted statement text; at run time the statement reads BETWEEN
                            // 'from' AND 'to'.
                            finalCondition = $"({functionSyntax} BETWEEN ''{fromValue}'' AND ''{toValue}'')";
                        }
                        else
                        {
                            finalCondition = $"({conditionColumnName} BETWEEN ''{fromValue}'' AND ''{toValue}'')";
                        }
                    }
                    else
                    {
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            var fromValue = FormatConstantBasedOnDataType(con.FromValue, con.IsDataType);
                            var toValue = FormatConstantBasedOnDataType(con.ToValue, con.IsDataType);
                            finalCondition = $"({functionSyntax}BETWEEN {fromValue} AND {toValue})";
                        }
                        else
                        {
                            // Non-time ranges pass the raw values through with quotes doubled;
                            // BETWEEN follows the left side directly, relying on its trailing
                            // space.
                            finalCondition = "(" + conditionColumnName + "BETWEEN " + con.FromValue.Replace("'", "''") + " AND " + con.ToValue.Replace("'", "''") + ")";
                        }
                    }
                }
                else if (con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Contains)) || con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotContain)) 
                    || con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.BeginsWith)) || con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotBeginWith)) || con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.EndsWith)) || con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotEndWith)))
                {
                    if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                    {
                        // For text-match conditions, ConditionType is a template in which the
                        // token Value is replaced by the formatted constant.
                        var conditionResult = con.ConditionType;
                        var valueResult = FormatConstantBasedOnDataType(con.FromValue, con.IsDataType);
                        conditionResult = conditionResult.Replace("Value", valueResult);
                        finalCondition = $"({functionSyntax}{conditionResult})";
                    }
                    else
                    {
                        var conditionResult = con.ConditionType;
                        // Without a function, each quote in the value becomes four quotes, and the
                        // result is wrapped in single quotes before it replaces Value. Example:
                        // O'Neil becomes 'O''''Neil'.
                        conditionResult = conditionResult.Replace("Value", "'" + con.FromValue.Replace("'", "''''") + "'");
                        finalCondition = "(" + conditionColumnName + conditionResult + ")";
                    }
                }
                else if (con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)))
                {
                    // PostgreSQL timestamp handling for equality
                    if (IsPostgreSqlTimeType(con.IsDataType))
                    {
                        // Equality on a time type is written as a range over the whole day:
                        // midnight of FromValue up to the same date at the DateTimeRounding time.
                        // Both ends are parsed from FromValue.
                        DateTime fromDateFixed = DateTime.ParseExact(con.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime toDateFixed = DateTime.ParseExact(con.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        TimeSpan endOfDay = TimeSpan.Parse(DateTimeRounding);
                        DateTime toDateFixedtemp = toDateFixed.Date + endOfDay;
                        
                        string fromValue = fromDateFixed.ToString("yyyy-MM-dd HH:mm:ss");
                        string toValue = toDateFixedtemp.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            finalCondition = $"({functionSyntax} BETWEEN ''{fromValue}'' AND ''{toValue}'')";
                        }
                        else
                        {
                            finalCondition = $"({conditionColumnName} BETWEEN ''{fromValue}'' AND ''{toValue}'')";
                        }
                    }
                    else
                    {
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            logger.Debug($"  IsEqualTo: Formatting value '{con.FromValue}' with datatype '{con.IsDataType}'");
                            var fromValue = FormatConstantBasedOnDataType(con.FromValue, con.IsDataType);
                            logger.Debug($"  IsEqualTo: Formatted result: '{fromValue}'");
                            finalCondition = $"({functionSyntax}{con.ConditionType}{fromValue})";
                            logger.Debug($"  IsEqualTo: Final condition: {finalCondition}");
                        }
                        else
                        {
                            finalCondition = "(" + conditionColumnName + con.ConditionType + con.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }
                else if (con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNotEqualTo)))
                {
                    // PostgreSQL timestamp handling for not equal
                    if (IsPostgreSqlTimeType(con.IsDataType))
                    {
                        // Inequality on a time type excludes the whole day using NOT BETWEEN, with
                        // the same bounds as equality.
                        DateTime fromDateFixed = DateTime.ParseExact(con.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime toDateFixed = DateTime.ParseExact(con.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        TimeSpan endOfDay = TimeSpan.Parse(DateTimeRounding);
                        DateTime toDateFixedtemp = toDateFixed.Date + endOfDay;
                        
                        string fromValue = fromDateFixed.ToString("yyyy-MM-dd HH:mm:ss");
                        string toValue = toDateFixedtemp.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            finalCondition = $"({functionSyntax} NOT BETWEEN ''{fromValue}'' AND ''{toValue}'')";
                        }
                        else
                        {
                            finalCondition = $"({conditionColumnName} NOT BETWEEN ''{fromValue}'' AND ''{toValue}'')";
                        }
                    }
                    else
                    {
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            var fromValue = FormatConstantBasedOnDataType(con.FromValue, con.IsDataType);
                            finalCondition = $"({functionSyntax}{con.ConditionType}{fromValue})";
                        }
                        else
                        {
                            finalCondition = "(" + conditionColumnName + con.ConditionType + con.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }
                else if (con.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThanOrEqualTo)))
                {
                    // PostgreSQL timestamp handling for less than or equal to comparisons
                    if (IsPostgreSqlTimeType(con.IsDataType))
                    {
                        // For less-than-or-equal on a time type, the bound is the given date at
                        // the DateTimeRounding time, so rows from anywhere on that day still
                        // qualify.
                        DateTime toDateFixed = DateTime.ParseExact(con.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        TimeSpan endOfDay = TimeSpan.Parse(DateTimeRounding);
                        DateTime toDateFixedtemp = toDateFixed.Date + endOfDay;
                        string toValue = toDateFixedtemp.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            finalCondition = $"({functionSyntax} {con.ConditionType} ''{toValue}'')";
                        }
                        else
                        {
                            finalCondition = $"({conditionColumnName} {con.ConditionType} ''{toValue}'')";
                        }
                    }
                    else
                    {
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            var fromValue = FormatConstantBasedOnDataType(con.FromValue, con.IsDataType);
                            finalCondition = $"({functionSyntax}{con.ConditionType}{fromValue})";
                        }
                        else
                        {
                            finalCondition = "(" + conditionColumnName + con.ConditionType + con.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }
                else
                {
                    // PostgreSQL timestamp handling for the remaining comparisons
                    if (IsPostgreSqlTimeType(con.IsDataType))
                    {
                        // All other comparisons on a time type compare against midnight of the
                        // given date, formatted with milliseconds.
                        DateTime fromDateFixed = DateTime.ParseExact(con.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        string fromValue = fromDateFixed.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            finalCondition = $"({functionSyntax} {con.ConditionType} ''{fromValue}'')";
                        }
                        else
                        {
                            finalCondition = $"({conditionColumnName} {con.ConditionType} ''{fromValue}'')";
                        }
                    }
                    else
                    {
                        if (con.FunctionArgs != null && con.FunctionArgs.Args.Any())
                        {
                            var fromValue = FormatConstantBasedOnDataType(con.FromValue, con.IsDataType);
                            finalCondition = $"({functionSyntax}{con.ConditionType}{fromValue})";
                        }
                        else
                        {
                            finalCondition = "(" + conditionColumnName + con.ConditionType + con.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }

                // Exactly one predicate is added per condition, so conditionList.Count equals the
                // number of fixed conditions.
                conditionList.Add(finalCondition);
            }

            // conditionExists decides, together with the index and IsRequired, whether a parameter
            // fragment opens with WHERE or with AND.
            bool conditionExists = queryModel.QueryConditionsList.Count > 0 ? true : false;
            // Add Params
            for (int i = 0; i < queryModel.QueryParametersExecList.Count; i++)
            {
                // Grouped branches below reassign i to selParam.ParamSeq - 1, so the code relies
                // on ParamSeq being the one-based position in QueryParametersExecList. Example: a
                // range pair with ParamSeq 3 and 4 at indices 2 and 3 leaves i = 3; the increment
                // then moves to index 4 and skips the partner.
                var item = queryModel.QueryParametersExecList[i];
                // One fragment variable per parameter: its name is built from ColumnName,
                // CreatorSeq and WHERE, then passed through MakeValidParameterName. It is declared
                // as VARCHAR(1000) defaulting to empty text.
                string queryParameter = MakeValidParameterName(item.ColumnName + item.CreatorSeq + "WHERE");
                string paramName = string.Empty;
                // The left side is resolved the same way as for conditions, but the name match
                // here is trimmed and case-insensitive.
                var viewCol = queryModel.ViewColumnsList.Where(a => !string.IsNullOrEmpty(a.ColumnName) && a.ColumnName.Trim().ToLower().Equals(item.ColumnName.Trim().ToLower())).FirstOrDefault();
                if (viewCol != null)
                {
                    paramName = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " ";
                }
                else
                {
                    var newCol = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Trim().ToLower().Equals(item.ColumnName.Trim().ToLower())).FirstOrDefault();
                    if (newCol != null)
                    {
                        var exec = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(newCol.NewColumnName) && a.ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())).FirstOrDefault();
                        if (exec == null)
                        {
                            // A computed column without an output parameter is compared through
                            // its expression, or through '''' (an empty string once executed) when
                            // it has none.
                            paramName = "(" + (!string.IsNullOrEmpty(newCol.Expression) ? newCol.Expression : "''''") + ") ";
                        }
                        else
                        {
                            // A Float output parameter is spliced without surrounding quotes;
                            // other types get quoted text. Either way, quotes in the value are
                            // doubled by REPLACE at run time.
                            var dataType = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(item.ColumnName)).Select(a => a.NewColumnDataType).FirstOrDefault();
                            if (dataType.Equals(Constants.NewColumnDataType.Float.ToString()))
                            {
                                paramName = "(',REPLACE(CAST(" + exec.RealParamName + " as CHAR(255)), '''', ''''''),') ";
                            }
                            else
                            {
                                paramName = "(''',REPLACE(CAST(" + exec.RealParamName + " as CHAR(255)), '''', ''''''),''') ";
                            }
                        }
                    }
                }

                // Every parameter, output parameters included, gets a fragment variable
                // declaration, even though only non-output branches assign one.
                string declChr = queryParameter + " VARCHAR(1000) default '';";
                queryparameterList.Add(declChr);

                // Nvarchar or text parameters are declared as varchar(1000); the item is changed
                // on the model.
                if (item.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || item.IsDataType.Equals("text"))
                {
                    item.ParamDataType = "varchar(1000)";
                }

                // PostgreSQL parameter types
                if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)))
                {
                    string addText = string.Empty;
                    // Only when this is the first parameter, it is required, and there are no
                    // fixed conditions does the fragment start with WHERE; in the other final
                    // template a static WHERE 1=1 is already present, so fragments start with AND.
                    if (i == 0 && item.IsRequired && !conditionExists)
                    {
                        addText = queryParameter + " := 'WHERE (" + paramName + item.ParamType + " (";
                    }
                    else
                    {
                        addText = queryParameter + " := 'AND (" + paramName + item.ParamType + " (";
                    }

                    whereexprparameterList.Add(queryParameter);
                    // A list filter gathers every parameter sharing this ColumnName, CreatorSeq
                    // and ParamType, ordered by ParamSeq. Each becomes one quoted item in the
                    // list.
                    var exprParamList = queryModel.QueryParametersExecList.Where(a => a.ColumnName == item.ColumnName && a.CreatorSeq == item.CreatorSeq && a.ParamType == item.ParamType)
                            .OrderBy(a => a.ParamSeq)
                            .ToList();

                    var multipleParamText = new List<string>();
                    var errorParamText = new List<string>();
                    foreach (var selParam in exprParamList)
                    {
                        // At run time each value has its quotes doubled, NULL becomes empty text,
                        // and the result is cast to CHAR(255) and wrapped in quotes inside the
                        // fragment.
                        string multipleText = "'||''''||CAST(COALESCE(REPLACE(" + selParam.RealParamName + ",'''',''''''),'') AS CHAR(255)) ||''''|| '";
                        multipleParamText.Add(multipleText);

                        // The null checks are joined with AND, so the filter is dropped only when
                        // every value in the list is null.
                        if (errorParamText.Count == 0)
                        {
                            string errorText = "IF " + selParam.RealParamName + " IS NULL ";
                            errorParamText.Add(errorText);
                        }
                        else
                        {
                            string errorText = "AND " + selParam.RealParamName + " IS NULL ";
                            errorParamText.Add(errorText);
                        }

                        if (selParam.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || selParam.IsDataType.Equals("text"))
                        {
                            selParam.ParamDataType = "varchar(1000)";
                        }
                        string pStr = selParam.RealParamName + " " + selParam.ParamDataType;
                        paramList.Add(pStr);
                        // Moves the outer index to this parameter's position, so the loop
                        // continues after the last member of the group.
                        i = selParam.ParamSeq - 1;
                    }

                    // The resulting block reads: IF p1 IS NULL AND p2 IS NULL THEN frag := '';
                    // ELSE frag := 'AND (left op (' followed by the quoted values joined with
                    // commas, then ))'; END IF;.
                    string errorSyntax = string.Join("", errorParamText) + "\r\n THEN \r\n" + queryParameter + " :='';\r\n";
                    addText = errorSyntax + "ELSE\r\n" + addText + string.Join(",", multipleParamText) + "))';\r\nEND IF;\r\n";

                    paramConditionList.Add(addText);
                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                {
                    // A null-test parameter appends its value straight after the operator,
                    // unquoted, so the value itself becomes SQL text in the fragment.
                    string addText = string.Empty;
                    if (i == 0 && item.IsRequired && !conditionExists)
                    {
                        addText = queryParameter + " := 'WHERE (" + paramName + item.ParamType;
                    }
                    else
                    {
                        addText = queryParameter + " := 'AND (" + paramName + item.ParamType;
                    }

                    string pStr = item.RealParamName + " " + item.ParamDataType;
                    paramList.Add(pStr);

                    whereexprparameterList.Add(queryParameter);

                    addText = addText + " '||" + item.RealParamName + "||')';";

                    // If the parameter is null the fragment is empty and no filter is applied.
                    string errorText = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\n" + queryParameter + " :='';\r\n";
                    addText = errorText + "ELSE\r\n" + addText + "\r\nEND IF;\r\n";

                    paramConditionList.Add(addText);
                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                {
                    // A range parameter group normally has two members: the first supplies the
                    // from value followed by AND, the second supplies the to value and the closing
                    // parenthesis.
                    string addText = string.Empty;
                    if (i == 0 && item.IsRequired && !conditionExists)
                    {
                        addText = queryParameter + " := 'WHERE (" + paramName + "BETWEEN ";
                    }
                    else
                    {
                        addText = queryParameter + " := 'AND (" + paramName + "BETWEEN ";
                    }

                    whereexprparameterList.Add(queryParameter);
                    var exprParamList = queryModel.QueryParametersExecList.Where(a => a.ColumnName == item.ColumnName && a.CreatorSeq == item.CreatorSeq && a.ParamType == item.ParamType)
                            .OrderBy(a => a.ParamSeq)
                            .ToList();

                    var multipleParamText = new List<string>();
                    var errorParamText = new List<string>();
                    var whereOptionalCheck = new List<string>();
                    foreach (var selParam in exprParamList)
                    {
                        // The first member's type is tested with a substring match on "date"; the
                        // second member's type is tested with exact matches on timestamp and date.
                        if (multipleParamText.Count == 0)
                        {
                            if (selParam.ParamDataType.Contains("date"))
                            {
                                string multipleText = "'||''''||TO_CHAR(" + selParam.RealParamName + " ,'YYYY-MM-DD HH24:MI:SS')||''''||' AND ";
                                multipleParamText.Add(multipleText);
                            }
                            else
                            {
                                string multipleText = "'||''''||REPLACE(CAST(" + selParam.RealParamName + " as CHAR(255)), '''', '''''')||''''||' AND ";
                                multipleParamText.Add(multipleText);
                            }
                        }
                        else
                        {
                            // A timestamp end value is formatted as its date with 23:59:59.997
                            // appended, so the whole last day is included.
                            if (selParam.ParamDataType.Equals("timestamp"))
                            {
                                string multipleText = "'||''''||TO_CHAR(" + selParam.RealParamName + ", 'YYYY-MM-DD') ||' 23:59:59.997'||''''||')';";                     
                                multipleParamText.Add(multipleText);
                            }
                            else if (selParam.ParamDataType.Equals("date"))
                            {
                                string multipleText = "'||''''||TO_CHAR(" + selParam.RealParamName + " ,'YYYY-MM-DD HH24:MI:SS')||''''||')';";
                                multipleParamText.Add(multipleText);
                            }
                            else
                            {
                                string multipleText = "'||''''||REPLACE(CAST(" + selParam.RealParamName + " as CHAR(255)), '''', '''''')||''''||')';";
                                multipleParamText.Add(multipleText);
                            }
                        }

                        if (errorParamText.Count == 0)
                        {
                            string errorText = "IF " + selParam.RealParamName + " IS NULL ";
                            errorParamText.Add(errorText);
                        }
                        else
                        {
                            string errorText = "AND " + selParam.RealParamName + " IS NULL ";
                            errorParamText.Add(errorText);
                        }

                        // whereOptionalCheck adds an ELSEIF branch for the case where only one end
                        // is given; that branch returns an error message instead of setting a
                        // fragment.
                        if (whereOptionalCheck.Count == 0)
                        {
                            string optionalText = "ELSEIF " + selParam.RealParamName + " IS NULL ";
                            whereOptionalCheck.Add(optionalText);
                        }
                        else
                        {
                            // This branch runs only for the second member, so exprParamList holds
                            // at least two entries and both indexes exist. The message names the
                            // first two members by ParamLabel and ParamSeq.
                            string optionalText = "OR " + selParam.RealParamName + " IS NULL \r\nTHEN\r\nSELECT 'You must supply value for both " + exprParamList[0].ParamLabel
                                + " at #" + exprParamList[0].ParamSeq + " and " + exprParamList[1].ParamLabel + " at #" + exprParamList[1].ParamSeq + "' AS \"Error\";\r\n";
                            whereOptionalCheck.Add(optionalText);
                        }

                        if (selParam.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || selParam.IsDataType.Equals("text"))
                        {
                            selParam.ParamDataType = "varchar(1000)";
                        }
                        string pStr = selParam.RealParamName + " " + selParam.ParamDataType;
                        paramList.Add(pStr);
                        i = selParam.ParamSeq - 1;
                    }

                    // Block shape: IF a IS NULL AND b IS NULL THEN frag := ''; ELSEIF a IS NULL OR
                    // b IS NULL THEN the error SELECT; ELSE frag := 'AND (left BETWEEN from AND
                    // to)'; END IF;.
                    string errorSyntax = string.Join("", errorParamText) + "\r\n THEN \r\n " + queryParameter + ":='';\r\n" + string.Join("", whereOptionalCheck);
                    addText = errorSyntax + "ELSE\r\n" + addText + string.Join(" ", multipleParamText) + "\r\nEND IF;\r\n";

                    paramConditionList.Add(addText);
                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Contains)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotContain)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.BeginsWith)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotBeginWith)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.EndsWith)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotEndWith)))
                {
                    // The Value token in the operator template is replaced with a REPLACE call on
                    // the parameter, which doubles quotes in the value inside the fragment text.
                    var conditionResult = item.ParamType;
                    conditionResult = conditionResult.Replace("Value", "REPLACE(CAST(" + item.RealParamName + " as CHAR(255)),'''','''''')");
                    string addText = string.Empty;

                    if (i == 0 && item.IsRequired && !conditionExists)
                    {
                        addText = queryParameter + ":= 'WHERE (" + paramName + conditionResult + ")';";
                    }
                    else
                    {
                        addText = queryParameter + ":= 'AND (" + paramName + conditionResult + ")';";
                    }

                    string pStr = item.RealParamName + " " + item.ParamDataType;
                    paramList.Add(pStr);

                    whereexprparameterList.Add(queryParameter);

                    string errorText = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\n" + queryParameter + " :='';\r\n";
                    addText = errorText + "ELSE\r\n" + addText + "\r\nEND IF;\r\n";

                    paramConditionList.Add(addText);
                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Output)))
                {
                    // Output parameters only become function arguments, with a null default; they
                    // add no fragment to the WHERE text. Their type comes from the computed column
                    // with the same NewColumnName.
                    var dataType = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(item.ColumnName)).Select(a => a.NewColumnDataType).FirstOrDefault();

                    string pStr = "";
                    // Date and bit outputs are declared as varchar(30); Nvarchar becomes
                    // varchar(1000); any other type is used as it stands.
                    if (dataType.ToLower().Contains("date") || dataType.ToLower().Contains("bit"))
                    {
                        pStr = item.RealParamName + " varchar(30)";
                    }
                    else
                    {
                        if (dataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                        {
                            dataType = "varchar(1000)";
                        }
                        pStr = item.RealParamName + " " + dataType;
                    }
                    paramList.Add(pStr);

                    string errorText = "";
                    // A null float output is set to 0 and any other null output to empty text, so
                    // the splices built in the column pass never see NULL.
                    if (dataType.ToLower().Contains("float"))
                    {
                        errorText = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\n " + item.RealParamName + ":=0;\r\nEND IF;\r\n";
                    }
                    else
                    {
                        errorText = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\n " + item.RealParamName + ":='';\r\nEND IF;\r\n";
                    }
                    paramConditionList.Add(errorText);
                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNotEqualTo)))
                {
                    // Equality and inequality parameters choose their text by type: timestamp,
                    // date, or anything else.
                    string addText = string.Empty;

                    if (i == 0 && item.IsRequired && !conditionExists)
                    {
                        addText = queryParameter + " := 'WHERE (" + paramName;
                    }
                    else
                    {
                        addText = queryParameter + " := 'AND (" + paramName;
                    }

                    string pStr = item.RealParamName + " " + item.ParamDataType;
                    paramList.Add(pStr);
                    whereexprparameterList.Add(queryParameter);
                    // For a timestamp, equality becomes BETWEEN the date and the date at
                    // 23:59:59.997, and inequality becomes NOT BETWEEN; in both cases ParamType is
                    // not used.
                    if (item.ParamDataType.Contains("timestamp"))
                    {
                        if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)))
                        {
                            addText = addText + "BETWEEN '||''''||TO_CHAR(" + item.RealParamName + ",'YYYY-MM-DD')||''''||' AND ";
                        }
                        else
                        {
                            addText = addText + "NOT BETWEEN '||''''||TO_CHAR(" + item.RealParamName + ",'YYYY-MM-DD')||''''||' AND ";
                        }
                        addText = addText + "'||''''|| TO_CHAR(" + item.RealParamName + " ,'YYYY-MM-DD')||' 23:59:59.997'||''''||')';";
                    }
                    else if (item.ParamDataType.Equals("date"))
                    {
                        // A date value is formatted as YYYY-MM-DD and quoted after the operator
                        // text from ParamType.
                        addText = addText + item.ParamType + "'||''''||TO_CHAR(" + item.RealParamName + ",'YYYY-MM-DD')||''''||')';";
                    }
                    else
                    {
                        addText = addText + item.ParamType + "'||''''|| REPLACE(CAST(" + item.RealParamName + " as CHAR(255)), '''', '''''')||''''||')';";
                    }

                    string errorText = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\n" + queryParameter + " :='';\r\n";
                    addText = errorText + "ELSE\r\n" + addText + "\r\nEND IF;\r\n";

                    paramConditionList.Add(addText);
                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThan)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThanOrEqualTo)))
                {
                    // For both less-than and less-than-or-equal, a timestamp value is compared
                    // against its date at 23:59:59.997.
                    string addText = string.Empty;
                    if (i == 0 && item.IsRequired && !conditionExists)
                    {
                        addText = queryParameter + " := 'WHERE (" + paramName + item.ParamType;
                    }
                    else
                    {
                        addText = queryParameter + " := 'AND (" + paramName + item.ParamType;
                    }

                    string pStr = item.RealParamName + " " + item.ParamDataType;
                    paramList.Add(pStr);

                    whereexprparameterList.Add(queryParameter);

                    if (item.ParamDataType.Equals("timestamp"))
                    {
                        addText = addText + "'||''''|| TO_CHAR(" + item.RealParamName + ",'YYYY-MM-DD')||' 23:59:59.997'||''''||')';";
                    }
                    else if (item.ParamDataType.Equals("date"))
                    {
                        addText = addText + "'||''''||TO_CHAR(" + item.RealParamName + " ,'YYYY-MM-DD')||''''||')';";
                    }
                    else
                    {
                        addText = addText + "'||''''||REPLACE(CAST(" + item.RealParamName + " as CHAR(255)), '''', '''''')||''''||')';";
                    }

                    string errorText = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\n" + queryParameter + " :='';\r\n";
                    addText = errorText + "ELSE\r\n" + addText + "\r\nEND IF;\r\n";

                    paramConditionList.Add(addText);
                }
                else
                {
                    // Remaining comparisons format any type containing "date", timestamps
                    // included, as YYYY-MM-DD, which is midnight of that day; other types are
                    // quoted as text with quotes doubled.
                    string addText = string.Empty;
                    if (i == 0 && item.IsRequired && !conditionExists)
                    {
                        addText = queryParameter + " := 'WHERE (" + paramName + item.ParamType;
                    }
                    else
                    {
                        addText = queryParameter + " := 'AND (" + paramName + item.ParamType;
                    }

                    string pStr = item.RealParamName + " " + item.ParamDataType;
                    paramList.Add(pStr);

                    whereexprparameterList.Add(queryParameter);

                    if (item.ParamDataType.Contains("date"))
                    {
                        addText = addText + "'||''''||TO_CHAR(" + item.RealParamName + " ,'YYYY-MM-DD')||''''||')';";
                    }
                    else
                    {
                        addText = addText + "'||''''||REPLACE(CAST(" + item.RealParamName + " as CHAR(255)), '''', '''''')||''''||')';";
                    }

                    string errorText = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\n" + queryParameter + " :='';\r\n";
                    addText = errorText + "ELSE\r\n" + addText + "\r\nEND IF;\r\n";

                    paramConditionList.Add(addText);
                }
            }

            // Sort By
            foreach (var item in queryModel.QuerySortsByList)
            {
                // Each sort entry is written below as the wrapped ColumnName of the sort item
                // followed by its SortType text.
                string temp = item.ColumnName;
                var newCol = queryModel.QuerySelectedColumnsList.Where(a => a.ColumnName != null && a.ColumnName.Equals(item.ColumnName) &&
                                                                    (string.IsNullOrEmpty(a.GroupingOption) || !a.GroupingOption.Equals(Constants.GroupingOption.WHERE)))
                                                        .FirstOrDefault();
                if (newCol != null)
                {
                    if (!string.IsNullOrEmpty(newCol.NewColumnName))
                    {
                        temp = newCol.NewColumnName;
                    }
                }

                string sortByStr = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " " + item.SortType;
                sortbyList.Add(sortByStr);
            }

            // Additional fields
            paramList.Add("RowIndex VARCHAR(20)");
            // RowIndex and RowSize are text arguments converted later in the body; IsEpilogue
            // switches the epilogue block on. These three always come after the user parameters.
            paramList.Add("RowSize VARCHAR(20)");
            // PostgreSQL epilogue boolean
            paramList.Add("IsEpilogue BOOLEAN");

            // GeneratePostgreSQLCreatedQuerySegment supplies the header that comes right before
            // the parenthesised argument list, and tableName is the single source chosen earlier.
            finalQuery = "";
            sqlStatement = GeneratePostgreSQLCreatedQuerySegment(queryModel);
            tableName = string.Join("\r\n", tableList);
            
            #region WHERE BLOCK
            // The static WHERE is part of the quoted statement text; with no fixed conditions it
            // is empty and the parameter fragments supply WHERE or AND themselves.
            string whereExprMk = conditionList.Count > 0 ? "\r\nWHERE " + string.Join("\r\nAND ", conditionList) : string.Empty;
            #endregion

            #region PARAMETERS
            // Example: fragment variables q1 and q2 give q1||, a line break, then q2. At run time
            // empty fragments add nothing, and non-empty ones add their AND or WHERE clause in
            // order.
            string whereExpr = string.Join("||\r\n", whereexprparameterList);
            string sqlParams = string.Join(",\r\n", paramList);
            string declParam = string.Join("\r\n", queryparameterList);
            string paramCheck = string.Join("\r\n", paramConditionList);
            string grps = string.Join(", ", groupingList);
            string epilogueText = string.Empty;
            // The epilogue text gets schema names added from SQLCatalog by AddSchemaToAllTables
            // before it is embedded.
            string epilogue = !string.IsNullOrEmpty(queryModel.Epilogue) ? AddSchemaToAllTables(queryModel.Epilogue, queryModel.SQLCatalog) : string.Empty;
            // The epilogue runs only when the caller passes IsEpilogue true. It runs after the
            // result is built and before RETURN.
            string epilogueCondition = string.IsNullOrEmpty(queryModel.Epilogue) ? string.Empty : $"IF IsEpilogueBoolean THEN\r\n{epilogue}\r\nEND IF;";
            // Explicit sorts become ORDER BY. Without them, the first displayed column is used:
            // its expression in parentheses, or its alias when it has a function, or else its
            // wrapped name. This gives LIMIT and OFFSET a defined order.
            if (sortbyList.Count > 0)
            {
                epilogueText = string.Join(", ", sortbyList);
            }
            else
            {
                epilogueText = queryModel.QuerySelectedColumnsList
                                .Where(a => a.DisplayOnOutput)
                                .Select(a =>
                                    String.IsNullOrEmpty(a.Expression)
                                        ? !a.HasFunction
                                            ? queryModel.ObjectWrapperCharacter.LeftWrapper + a.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper
                                            : queryModel.ObjectWrapperCharacter.LeftWrapper + a.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper
                                        : "(" + a.Expression + ")")
                                .FirstOrDefault();
            }
            // columnList holds the entries left after the last restart of the column pass.
            string columnName = string.Join(",\r\n", columnList);
            // Empty pieces are replaced by '' so the || chains in the generated statement stay
            // valid PL/pgSQL.
            if (string.IsNullOrEmpty(whereExpr))
            {
                whereExpr = "''";
            }
            if (string.IsNullOrEmpty(epilogueText))
            {
                epilogueText = "''";
            }
            else
            {
                // ORDER BY and GROUP BY are emitted as quoted literals with a trailing space, so
                // they can be concatenated with || after the run-time fragments.
                epilogueText = "'ORDER BY " + epilogueText + " '";
            }

            if (string.IsNullOrEmpty(grps))
            {
                grps = "''";
            }
            else
            {
                grps = "'GROUP BY " + grps + " '";
            }
            #endregion
            // A RowIndex of -1 or NULL becomes offset 0; for example '20' gives 20 and '-1' gives
            // 0. The text '-1' also selects the branch that computes the count.
            string rowIdxIntVar = "RowIndexInt := COALESCE(NULLIF(CAST(RowIndex AS INT), -1), 0);\r";
            // A null RowSize falls back to the row count of the source, so the page then holds
            // every matching row.
            string rowSizeVar = "RowSizeInt := COALESCE(CAST(RowSize AS INT), (SELECT COUNT(1) FROM " + tableName + "));\r";
            // Used only in the second template; it always counts public."FromObjectName" with
            // double-quote wrappers, whatever the configured wrappers are.
            string rowSizeObjectVar = "RowSizeInt := COALESCE(CAST(RowSize AS INT), (SELECT COUNT(1) FROM public.\"" + queryModel.FromObjectName + "\"));\r";
            // A null isepilogue is treated as FALSE, so the epilogue is skipped unless explicitly
            // requested.
            string epilogueFlagVar = "IsEpilogueBoolean := COALESCE(isepilogue, FALSE);\r";

            // The first template is used when there are fixed conditions, or when the first
            // parameter is required and is not an output. In that case the static WHERE comes from
            // the conditions and the first fragment may start with WHERE. The count branch counts
            // the rows of the filtered, grouped subquery, which is the number of groups when a
            // GROUP BY is present.
            if (conditionList.Count > 0 || (queryModel.QueryParametersExecList.Count > 0 && queryModel.QueryParametersExecList[0].IsRequired && !queryModel.QueryParametersExecList[0].ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())))
            {
                // PostgreSQL function generation with JSON output
                finalQuery = sqlStatement + "\r\n(\r\n" + sqlParams + "\r\n)\r\nRETURNS JSON AS $$\r\nDECLARE\r" +
                             "mySqlStmt TEXT;\r" +
                             "mySqlCountStmt TEXT;\r" +
                             "count_result INT;\r" +
                             "RowIndexInt INT;\r" +
                             "RowSizeInt INT;\r" +
                             "IsEpilogueBoolean BOOLEAN;\r" +
                             "result JSON;\r" + declParam + "\r\nBEGIN\r\n" + paramCheck + rowIdxIntVar + rowSizeVar + epilogueFlagVar +
                             "IF RowIndex != '-1' THEN\r" +
                             "mySqlStmt := 'SELECT json_build_object(''Result'', json_agg(t), ''Count'', NULL)\r" +
                             "FROM (SELECT " + columnName + "\r\n" +
                             "FROM " + tableName + whereExprMk + "'||\r\n" + whereExpr + "||\r\n" +
                             "" + grps + "||\r\n" + epilogueText + "||\r\n" +
                             "'LIMIT ' || RowSizeInt || ' OFFSET ' || RowIndexInt || ' )t';\r" +
                             "EXECUTE mySqlStmt INTO result;\r" +
                             "ELSE\r" +
                            (
                                string.IsNullOrEmpty(grps)
                                ? "mySqlCountStmt := 'SELECT COUNT(*) \r\n FROM (SELECT * FROM " + tableName + whereExprMk + "'||\r\n" + whereExpr + "|| ' )t';\r" +
                                 "EXECUTE mySqlCountStmt INTO count_result;\r"
                                : "mySqlCountStmt := 'SELECT COUNT(*) \r\n FROM (SELECT " + (groupingList.Count == 0 ? "*" : string.Join(", ", groupingList)) + " FROM " + tableName + whereExprMk + "'||\r\n" + whereExpr + "||\r\n" + grps + "|| ' )t';\r" +
                                 "EXECUTE mySqlCountStmt INTO count_result;\r"
                            )

                            + "mySqlStmt := 'SELECT json_build_object(''Result'', json_agg(t), ''Count'', ' || count_result || ')\r" +
                             "FROM (SELECT " + columnName + "\r\n" +
                             "FROM " + tableName + whereExprMk + "'||\r\n" + whereExpr + "||\r\n" +
                             "" + grps + "||\r\n" + epilogueText + "||\r\n" +
                             "'LIMIT ' || RowSizeInt || ' OFFSET ' || RowIndexInt || ' )t';\r" +
                             "EXECUTE mySqlStmt INTO result;\r" +
                             "END IF;\r\n" +
                             epilogueCondition
                            + "\r\nRETURN result;\r\nEND;\r\n$$ LANGUAGE plpgsql;";
                // Writes the whole generated function text to the debug log.
                logger.Debug("Generated PostgreSQL Query SQL:");
                logger.Debug(finalQuery);
            }
            else
            {
                // Second template: a static WHERE 1=1 lets every fragment start with AND, and the
                // row-size fallback counts the named object. Otherwise the body matches the first
                // template: parameter checks, row setup, and a page with a NULL Count unless
                // RowIndex is '-1'.
                finalQuery = sqlStatement + "\r\n(\r\n" + sqlParams + "\r\n)\r\nRETURNS JSON AS $$\r\nDECLARE\r" +
                             "mySqlStmt TEXT;\r" +
                             "mySqlCountStmt TEXT;\r" +
                             "count_result INT;\r" +
                             "RowIndexInt INT;\r" +
                             "RowSizeInt INT;\r" +
                             "IsEpilogueBoolean BOOLEAN;\r" +
                             "result JSON;\r" + declParam + "\rBEGIN\r\n" + paramCheck + rowIdxIntVar + rowSizeObjectVar + epilogueFlagVar + "IF RowIndex != '-1' THEN\r" +
                             "mySqlStmt := 'SELECT json_build_object(''Result'', json_agg(t), ''Count'', NULL)\r" +
                             "FROM (SELECT " + columnName + "\r\n" +
                             "FROM " + tableName + "\r\nWHERE 1=1 '||\r\n" + whereExpr + "||\r\n" +
                             "" + grps + "||\r\n" + epilogueText + "||\r\n" +
                             "'LIMIT ' || RowSizeInt || ' OFFSET ' || RowIndexInt || ' )t';\r" +
                             "EXECUTE mySqlStmt INTO result;\r" +
                             "ELSE\r" +
                             (
                                string.IsNullOrEmpty(grps)
                                ? "mySqlCountStmt := 'SELECT COUNT(*) \r\n FROM (SELECT COUNT(*) \r\n FROM " + tableName + "\r\nWHERE 1=1 '||\r\n" + whereExpr + "|| ' )t';\r" +
                                 "EXECUTE mySqlCountStmt INTO count_result;\r"
                                : "mySqlCountStmt := 'SELECT COUNT(*) \r\n FROM (SELECT " + (string.IsNullOrEmpty(string.Join(", ", groupingList)) ? "*" : string.Join(", ", groupingList)) + " FROM " + tableName + "\r\nWHERE 1=1 '||\r\n" + whereExpr + "||\r\n" + grps + "|| ' )t';\r" +
                                 "EXECUTE mySqlCountStmt INTO count_result;\r"
                            )
                            + "mySqlStmt := 'SELECT json_build_object(''Result'', json_agg(t), ''Count'', ' || count_result || ')\r" +
                             "FROM (SELECT " + columnName + "\r\n" +
                             "FROM " + tableName + "\r\nWHERE 1=1 '||\r\n" + whereExpr + "||\r\n" +
                             "" + grps + "||\r\n" + epilogueText + "||\r\n" +
                             "'LIMIT ' || RowSizeInt || ' OFFSET ' || RowIndexInt || ' )t';\r" +
                             "EXECUTE mySqlStmt INTO result;\r" +
                             "END IF;\r\n" + epilogueCondition + "\r\nRETURN result;\r\nEND;\r\n$$ LANGUAGE plpgsql;";
                // Writes the whole generated function text to the debug log, as in the first
                // template.
                logger.Debug("Generated PostgreSQL Query SQL:");
                logger.Debug(finalQuery);
            }

            // PostgreSQL function return value
            return finalQuery;
        }
    }
}
