/*
 * Turns a query-designer model into the text of a MySQL stored procedure that builds a SELECT
 * statement as a string, prepares it and runs it one page at a time. GenerateMySQLQuery reads the
 * selected columns to build the field list and the GROUP BY list. It turns fixed conditions into
 * static WHERE text and adds ORDER BY. Each runtime parameter becomes a procedure argument plus an
 * IF block that fills a local variable with a WHERE or AND fragment. All of this text ends up
 * inside single-quoted CONCAT literals, so quotes in user text are doubled. Parameter values are
 * spliced in by closing and then reopening those literals. The model passed in is changed in place
 * along the way: expressions, IsDataType and ParamDataType are rewritten.
 */
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace WelveRio.Helpers
{
    #region Generate Helper
    public partial class GenerateHelper
    {
        /// <summary>
        /// Returns the whole procedure script as one string and changes queryModel's lists in
        /// place, so a second call on the same model doubles quotes in expressions again. The lists
        /// declared next collect the pieces. fields holds SELECT items and groups holds GROUP BY
        /// items. whereContains holds fixed predicates. declarations holds procedure arguments and
        /// rowDeclarations holds DECLARE lines for per-parameter locals. parameters holds the IF
        /// blocks that fill those locals, and paramNames holds the locals passed into the outer
        /// CONCAT. orderByPaths holds sort items and joinedPaths holds the FROM source.
        /// </summary>
        public static string GenerateMySQLQuery(GetCreatedQueryDetailViewModel queryModel)
        {
            // This method converts custom formatted query creator queryModel into a mysql query string...
            List<string> fields = new List<string>(), joinedPaths = new List<string>(), groups = new List<string>(),
            whereContains = new List<string>(), declarations = new List<string>(), rowDeclarations = new List<string>(), parameters = new List<string>(), paramNames = new List<string>(), orderByPaths = new List<string>();

            // Single quotes in every non-empty expression are doubled once, up front, because
            // expressions are written inside the single-quoted 'SELECT ...' literal of the
            // generated CONCAT. For example, 'A' becomes ''A'' and reads back as 'A' when the
            // dynamic statement runs. Later steps copy these already-escaped expressions into
            // other expressions, so the copies must not be escaped again.
            queryModel.QuerySelectedColumnsList.Where(w => !string.IsNullOrEmpty(w.Expression)).ToList()
                .ForEach(s => s.Expression = s.Expression.Replace("'", "''"));

            // Builds the SELECT list and GROUP BY list from the selected columns, but the index
            // does not only move forward. When a computed column's alias is substituted into other
            // expressions, i is set to -1 and fields is cleared, so the pass restarts at 0 and
            // every field is rebuilt from the updated expressions. Restarts stop once a pass
            // substitutes nothing.
            for (int i = 0; i < queryModel.QuerySelectedColumnsList.Count; i++)
            {
                // The item may be changed by earlier substitutions, so it is read fresh from the
                // list on every pass.
                GetQuerySelectedColumnListViewModel item = queryModel.QuerySelectedColumnsList[i];
                // Columns that are not shown on output skip the SELECT list but can still add a
                // GROUP BY entry in the else branch at the bottom.
                if (item.DisplayOnOutput == true) // Output selected
                {
                    // -------Add output to select clause only selected by user
                    if (!string.IsNullOrEmpty(item.ColumnName))
                    {
                        // A real column with an alias. Before it is emitted, other expressions
                        // that refer to the alias are pointed back at the real column, because an
                        // alias defined in a SELECT list cannot be used inside another expression
                        // of the same list.
                        if (!string.IsNullOrEmpty(item.NewColumnName))
                        {
                            // check any other column using it as an expression
                            foreach (GetQuerySelectedColumnListViewModel col in queryModel.QuerySelectedColumnsList)
                            {
                                // Only columns that carry an expression can refer to another
                                // column, so columns with no expression are skipped.
                                if (col.Expression != null)
                                {
                                    // The alias is matched only in its wrapped form, and text
                                    // where the wrapped alias directly follows a dot is left
                                    // alone, so a qualified reference such as table.alias is not
                                    // rewritten. For example, with backtick wrappers, alias Total
                                    // in the expression `Total`*2 becomes `Price`*2 when the real
                                    // column is Price.
                                    if (col.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) && !(col.Expression.Contains("." + queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper)))
                                    {
                                        col.Expression = col.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);
                                    }
                                }

                            }

                            // A grouping option other than GROUPBY is treated as an aggregate, and
                            // the option text itself becomes the SQL function name wrapped around
                            // the column.
                            if (!string.IsNullOrEmpty(item.GroupingOption) && !item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {
                                // For AVG or SUM over a column whose IsDataType contains int, the
                                // column is first cast to UNSIGNED INTEGER. Any type name
                                // containing those letters matches, such as int, bigint or
                                // tinyint. Example: SUM on Qty with alias Total gives
                                // SUM(CAST(`Qty`  AS UNSIGNED INTEGER)) AS `Total`.
                                if (item.IsDataType.Contains("int") && (item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.AVG)) || item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.SUM))))
                                {
                                    string sqlString = item.GroupingOption + "(CAST(" + queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + "  AS UNSIGNED INTEGER)) AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    fields.Add(sqlString);
                                }
                                else
                                {
                                    string sqlString = item.GroupingOption + "(" + queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + ") AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    fields.Add(sqlString);
                                }
                            }
                            else
                            {
                                // No aggregate, so the column is emitted as the wrapped column
                                // name AS the wrapped alias.
                                string sqlString = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName +
                                                             queryModel.ObjectWrapperCharacter.RightWrapper + " AS " +
                                                             queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                fields.Add(sqlString);
                            }
                        }
                        else
                        {
                            // Without an alias, an aggregate reuses the column name as its output
                            // name, so SUM on Qty is emitted as SUM(...) AS `Qty`.
                            if (!string.IsNullOrEmpty(item.GroupingOption) && !item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {
                                if (item.IsDataType.Contains("int") && (item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.AVG)) || item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.SUM))))
                                {
                                    string sqlString = item.GroupingOption + "(CAST(" + queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + "  AS UNSIGNED INTEGER)) AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    fields.Add(sqlString);
                                }
                                else
                                {
                                    string sqlString = item.GroupingOption + "(" + queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + ") AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    fields.Add(sqlString);
                                }
                            }
                            else
                            {
                                // A plain column with no alias and no aggregate, written with the
                                // wrapper characters only.
                                string sqlString = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                fields.Add(sqlString);
                            }
                        }

                        // ========Grouping
                        if (!string.IsNullOrEmpty(item.GroupingOption))
                        {
                            // GROUPBY puts the wrapped column into the GROUP BY list instead of
                            // wrapping the column in a function; it stays in the SELECT list as a
                            // plain field.
                            if (item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                            {
                                if (!groups.Any(item.ColumnName.Contains))
                                {
                                    groups.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(item.NewColumnName))
                    {
                        // A computed column with no expression of its own. It shows either the
                        // value of an output parameter bound to its alias, or an empty string.
                        if (string.IsNullOrEmpty(item.Expression))
                        {
                            // Replace column name by alias name if used in formula fields
                            GetQueryParameterExecListViewModel outputExists = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(item.NewColumnName) && a.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.Output))).FirstOrDefault();
                            // When an output parameter is bound to this alias, replaceString
                            // becomes a fragment that closes the surrounding CONCAT literal,
                            // inserts the procedure variable RealParamName, and reopens the
                            // literal. NewColumnDataType decides whether the value gets quote
                            // characters and how it is converted. Any other data type leaves
                            // replaceString empty.
                            if (outputExists != null)
                            {
                                string replaceString = string.Empty;
                                // Nvarchar: each ''' yields one quote character and also ends or
                                // resumes the literal, so the variable's value lands in the
                                // dynamic SQL as a quoted string.
                                if (item.NewColumnDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                                {
                                    replaceString = "''',"+outputExists.RealParamName + ",'''";
                                }
                                else if (item.NewColumnDataType.Equals(Constants.NewColumnDataType.Datetime.ToString()))
                                {
                                    // Datetime: the quoted value is converted back with
                                    // CONVERT(..., datetime) in the dynamic SQL.
                                    replaceString = "CONVERT('''," + outputExists.RealParamName + ",''', datetime)";
                                }
                                else if (item.NewColumnDataType.Equals(Constants.NewColumnDataType.Bit.ToString()))
                                {
                                    // Bit: the value is converted to CHAR(10) and placed between
                                    // quote characters, the same way as text.
                                    replaceString = "''',CONVERT(" + outputExists.RealParamName + ",CHAR(10)),'''";
                                }
                                else if (item.NewColumnDataType.Equals(Constants.NewColumnDataType.Float.ToString()))
                                {
                                    // Float: one quote on each side only closes and reopens the
                                    // literal and adds no quote characters, so the number is
                                    // written bare.
                                    replaceString = "',CAST(" + outputExists.RealParamName + " AS CHAR(255)),'";
                                }

                                // colReFound records whether any other column referred to this
                                // alias, which decides between restarting the pass and emitting
                                // the field now.
                                bool colReFound = false;

                                foreach (GetQuerySelectedColumnListViewModel col in queryModel.QuerySelectedColumnsList)
                                {
                                    if (col.Expression != null)
                                    {
                                        // Other columns whose expression holds the wrapped alias
                                        // get it replaced by the value fragment. The NewColumnName
                                        // comparison stops a column from rewriting its own
                                        // expression.
                                        if (col.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) && !col.NewColumnName.Equals(item.NewColumnName))
                                        {
                                            col.Expression = col.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, replaceString);

                                            colReFound = true;
                                        }
                                    }

                                }

                                // Clear select expression as it has been found!!!
                                if (colReFound)
                                {
                                    // Setting i to -1 lets the loop increment restart at 0, and
                                    // clearing fields drops entries built before the substitution,
                                    // so earlier columns are emitted again with their new
                                    // expressions. This column is not emitted in this pass. On the
                                    // next pass nothing refers to it any more, so it reaches the
                                    // else branch and is emitted then.
                                    i = -1;
                                    fields.Clear();
                                }
                                else
                                {
                                    // Unless the option is NONE, the fragment is wrapped in the
                                    // grouping function; otherwise the fragment itself becomes the
                                    // field under the alias.
                                    if (!string.IsNullOrEmpty(item.GroupingOption) && !item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.NONE)))
                                    {
                                        string sqlString = item.GroupingOption + "(" + queryModel.ObjectWrapperCharacter.LeftWrapper + replaceString + queryModel.ObjectWrapperCharacter.RightWrapper + ") AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                        fields.Add(sqlString);
                                    }
                                    else
                                    {
                                        string sqlString = replaceString + " AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                        fields.Add(sqlString);
                                    }
                                }
                            }
                            else
                            {
                                // No output parameter is bound, so references in other expressions
                                // become ''''. Inside the outer literal this yields '' in the
                                // dynamic SQL, an empty string literal.
                                bool colReFound = false;

                                foreach (GetQuerySelectedColumnListViewModel col in queryModel.QuerySelectedColumnsList)
                                {
                                    if (col.Expression != null)
                                    {
                                        if (col.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) && !col.NewColumnName.Equals(item.NewColumnName))
                                        {
                                            col.Expression = col.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, "''''");

                                            colReFound = true;
                                        }
                                    }

                                }

                                // Clear select expression as it has been found!!!
                                if (colReFound)
                                {
                                    i = -1;
                                    fields.Clear();
                                }
                                else
                                {
                                    // Emits an empty-string column under the alias, so the output
                                    // column still exists.
                                    string sqlString = "'''' AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    fields.Add(sqlString);
                                }
                            }
                        }
                        else
                        {
                            // Replace column name by alias name 
                            bool colReFound = false;

                            // A computed column with an expression. References to its alias in
                            // other expressions are replaced by the expression in parentheses,
                            // which keeps operator precedence. For example, `Net`*2 with Net
                            // defined as Price-Tax becomes (Price-Tax)*2. Any replacement restarts
                            // the pass, as above.
                            foreach (GetQuerySelectedColumnListViewModel col in queryModel.QuerySelectedColumnsList)
                            {
                                if (col.Expression != null)
                                {
                                    if (col.Expression.Contains(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper) && !col.NewColumnName.Equals(item.NewColumnName))
                                    {
                                        col.Expression = col.Expression.Replace(queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper, "(" + item.Expression + ")");
                                        colReFound = true;
                                    }
                                }
                            }

                            // Clear select expression as it has been found!!!
                            if (colReFound)
                            {
                                i = -1;
                                fields.Clear();
                            }
                            else
                            {
                                // When a grouping option other than NONE is set, the expression is
                                // wrapped in that function; otherwise the expression is emitted as
                                // it is under the alias.
                                if (!string.IsNullOrEmpty(item.GroupingOption) && !item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.NONE)))
                                {
                                    string sqlString = item.GroupingOption + "(" + item.Expression + ") AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    fields.Add(sqlString);
                                }
                                else
                                {
                                    string sqlString = item.Expression + " AS " + queryModel.ObjectWrapperCharacter.LeftWrapper + item.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper;
                                    fields.Add(sqlString);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // ========Grouping
                    if (!string.IsNullOrEmpty(item.GroupingOption))
                    {
                        // A hidden column set to GROUPBY still groups the results even though it
                        // is not selected.
                        if (item.GroupingOption.Equals(Utility.GetEnumDescription(Constants.GroupingOption.GROUPBY)))
                        {
                            if (!groups.Any(item.ColumnName.Contains))
                            {
                                groups.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper);
                            }
                        }
                    }
                }
            }

            // The FROM source depends on the epilogue. When BreakDownEpilogue reports an
            // application page with a record source, that source is selected directly. Otherwise
            // FromObjectName is used, qualified by `EQQuery`. That qualifier is written with
            // backticks no matter what the wrapper characters are.
            EpilogueBreakDownViewModel epilogueBreakDown = BreakDownEpilogue(queryModel.Epilogue);
            if (epilogueBreakDown.IsOpenApplicationPage && !string.IsNullOrEmpty(epilogueBreakDown.RecordSource))
            {
                // Applciation Page queries as epilogue
                joinedPaths.Add(queryModel.ObjectWrapperCharacter.LeftWrapper + epilogueBreakDown.RecordSource + queryModel.ObjectWrapperCharacter.RightWrapper);
            }
            else
            {
                // the named query options join with catalog [EQQuery] using the selected [FromCatalog] for the query
                joinedPaths.Add("`EQQuery`." + queryModel.ObjectWrapperCharacter.LeftWrapper + queryModel.FromObjectName + queryModel.ObjectWrapperCharacter.RightWrapper);
            }

            // Conditions
            logger.Debug($"=== MySQL Query Generation Debug - {DateTime.Now:MM/dd/yyyy h:mm:ss tt} ===");
            logger.Debug($"Query ID: {queryModel.SQLExecId}");
            // The ?. guard only protects this log line; the foreach below still needs
            // QueryConditionsList to be non-null.
            logger.Debug($"Conditions Count: {queryModel.QueryConditionsList?.Count ?? 0}");

            // Each fixed condition becomes one parenthesized predicate in whereContains. These
            // predicates are written into the static part of the SELECT literal and joined with
            // AND. Their values are therefore escaped for that literal and are not passed as
            // procedure arguments.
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


                // input is the left side of the predicate, used when no function template applies.
                // A view column is written wrapped and followed by a space, and a computed alias
                // is replaced by its definition. If neither matches, input stays empty.
                string input = "";
                GetQueryViewColumnViewModel view = queryModel.ViewColumnsList.Where(a => a.ColumnName.Equals(item.ColumnName)).FirstOrDefault();
                if (view == null)
                {
                    // Check if condition column is an alias. If yes, replace with actual field or expression. First check a selected column has been aliased.
                    GetQuerySelectedColumnListViewModel col = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(item.ColumnName) && string.IsNullOrEmpty(a.ColumnName)).FirstOrDefault();
                    // The name belongs to a computed column (NewColumnName set, ColumnName empty).
                    // Such a column cannot be referenced by name in WHERE, so its definition is
                    // written in its place.
                    if (col != null)
                    {
                        // check if the aliased column has been converted to output column
                        GetQueryParameterExecListViewModel outputExists = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(col.NewColumnName) && a.ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())).FirstOrDefault();
                        // With no output parameter bound, the column's expression is used, or the
                        // empty-string placeholder when it has none.
                        if (outputExists == null)
                        {
                            input = "(" + (string.IsNullOrEmpty(col.Expression) ? "''''" : col.Expression) + ")";
                        }
                        else
                        {
                            // The alias is bound to an output parameter and has no expression. The
                            // fragment closes the literal, inserts the variable's value as text
                            // with its quotes doubled by REPLACE, and reopens the literal, so the
                            // value is compared as a quoted string.
                            input = "(" + (string.IsNullOrEmpty(col.Expression) ? "''',REPLACE(CAST(" + outputExists.RealParamName + " as CHAR(255)), '''', ''''''),'''" : col.Expression) + ")";
                        }
                    }

                }
                else
                {
                    input = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " ";
                }


                string rowSql = "";

                if (!string.IsNullOrEmpty(item.IsDataType))
                {
                    // IsDataType is lowercased in place, so the Contains("datetime") tests below
                    // ignore case. The change stays on the model.
                    item.IsDataType = item.IsDataType.ToLower();
                }

                string openDelimiter = queryModel.ObjectWrapperCharacter.LeftWrapper;
                string closeDelimiter = queryModel.ObjectWrapperCharacter.RightWrapper;

                // When the condition applies a function, its arguments are turned into references
                // using the wrapper characters and filled into the template. The result,
                // functionSyntax, is used as the left side instead of input. Without arguments,
                // columnNames is an empty list rather than null.
                List<string> columnNames = item.FunctionArgs?.Args != null
                    ? ProcessQueryFunctionArguments(item.FunctionArgs.Args, openDelimiter, closeDelimiter)
                    : new List<string>();

                // Backslashes are doubled because the template ends up inside a MySQL string
                // literal, where a single backslash starts an escape sequence.
                string syntaxTemplate = item.FunctionArgs?.SyntaxTemplate?.Replace(@"\", @"\\");

                // functionSyntax stays empty when the condition has no template, and only the
                // branches that check FunctionArgs use it.
                string functionSyntax = (syntaxTemplate != null && columnNames != null)
                    ? ReplaceTemplateFunctionParamPlaceholders(syntaxTemplate, columnNames)
                    : string.Empty;

                logger.Debug($"  FunctionSyntax: {functionSyntax}");

                // ConditionTypeLabel only chooses the branch. ConditionType holds the SQL operator
                // or pattern text and is concatenated into the predicate as it stands.
                if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) || item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                {
                    // Check if we have function arguments
                    if (item.FunctionArgs?.Args != null && item.FunctionArgs.Args.Any())
                    {
                        // With a function, FormatConstantBasedOnDataType shapes the list value for
                        // the column type. Without one, FromValue is written as the list contents
                        // as it stands, apart from doubling its quotes.
                        string formattedValue = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                        rowSql = $"({functionSyntax}{item.ConditionType}({formattedValue}))";
                    }
                    else
                    {
                        string condFromValue = item.FromValue.Replace("'", "''");
                        rowSql = "(" + input + item.ConditionType + "(" + condFromValue + "))";
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                {
                    // IS NULL or IS NOT NULL: FromValue is written unquoted after the operator
                    // text.
                    if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                    {
                        rowSql = $@"({functionSyntax}{item.ConditionType} {item.FromValue})";
                    }
                    else
                    {
                        rowSql = "(" + input + item.ConditionType + " " + item.FromValue + ")";
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                {
                    // Datetime ranges: FromValue and ToValue must be in MM/dd/yyyy form once
                    // surrounding quotes and spaces are trimmed, or ParseExact throws
                    // FormatException. The start is midnight of the first day. The end is the last
                    // day plus the DateTimeRounding time, so rows later on that day fall inside
                    // the range.
                    if (!string.IsNullOrEmpty(item.IsDataType) && item.IsDataType.Contains("datetime"))
                    {
                        DateTime FromValue = DateTime.ParseExact(item.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        DateTime ToValue = DateTime.ParseExact(item.ToValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);

                        // DateTimeRounding is parsed with TimeSpan.Parse, so an invalid value
                        // throws here, but only for datetime conditions.
                        TimeSpan timeSpan = TimeSpan.Parse(DateTimeRounding);
                        DateTime adjustedToValue = ToValue.Date.Add(timeSpan);

                        // The end bound keeps milliseconds (.fff) so a rounding time with
                        // fractions of a second is not cut off.
                        string formattedFromValue = FromValue.ToString("yyyy-MM-dd HH:mm:ss");
                        string formattedToValue = adjustedToValue.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            // ''value'' inside the literal yields 'value' in the dynamic SQL, so
                            // the date reaches MySQL as a quoted string.
                            rowSql = $"({functionSyntax} BETWEEN ''{formattedFromValue}'' AND ''{formattedToValue}'')";
                        }
                        else
                        {
                            rowSql = $"({input} BETWEEN ''{formattedFromValue}'' AND ''{formattedToValue}'')";
                        }
                    }
                    else
                    {
                        // Non-datetime ranges: with a function both bounds are formatted for the
                        // type; otherwise they are written raw with their quotes doubled, so
                        // FromValue and ToValue must already carry any SQL quoting they need.
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            string formattedFromValue = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            string formattedToValue = FormatConstantBasedOnDataType(item.ToValue, item.IsDataType);

                            rowSql = $"({functionSyntax}BETWEEN {formattedFromValue} AND {formattedToValue})";
                        }
                        else
                        {
                            rowSql = $"({input}BETWEEN {item.FromValue.Replace("'", "''")} AND {item.ToValue.Replace("'", "''")})";
                        }
                    }
                }
                // handle any of these with '%'. format: "'%v%'""
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Contains)) ||
                    item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotContain)) ||
                    item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.BeginsWith)) ||
                    item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotBeginWith)) ||
                    item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.EndsWith)) ||
                    item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotEndWith)))
                {
                    // For these labels ConditionType holds a LIKE-style pattern containing '%'
                    // literals and a Value token. '%' becomes ''%'' so its quotes survive inside
                    // the outer literal, and Value is then replaced by the formatted or
                    // quote-doubled FromValue.
                    if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                    {
                        string con = item.ConditionType.Replace("'%'", "''%''");

                        string formatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                        string rowCondition = con.Replace("Value", formatted);


                        rowSql = $"({functionSyntax}{rowCondition})";
                    }
                    else
                    {
                        string con = item.ConditionType.Replace("'%'", "''%''");
                        string rowCondition = con.Replace("Value", item.FromValue.Replace("'", "''"));

                        rowSql = "(" + input + rowCondition + ")";
                    }
                }

                // using '='
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)))
                {
                    // we need to let user select valid datetime value
                    if (!string.IsNullOrEmpty(item.IsDataType) && item.IsDataType.Contains("datetime"))
                    {
                        DateTime toDate = DateTime.ParseExact(item.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        DateTime fromeDate = DateTime.ParseExact(item.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);

                        TimeSpan timeSpan = TimeSpan.Parse(DateTimeRounding);
                        DateTime adjustedDate = fromeDate.Date.Add(timeSpan);

                        string formattedFromValue = toDate.ToString("yyyy-MM-dd HH:mm:ss");
                        string formattedToValue = adjustedDate.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            rowSql = $"({functionSyntax} BETWEEN ''{formattedFromValue}'' AND ''{formattedToValue}'')";
                        }
                        else
                        {
                            rowSql = $"({input} BETWEEN ''{formattedFromValue}'' AND ''{formattedToValue}'')";
                        }
                    }
                    else
                    {
                        // Non-datetime equality puts ConditionType between the left side and the
                        // value. With a function, the value is formatted for the column type.
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            logger.Debug($"  IsEqualTo: Formatting value '{item.FromValue}' with datatype '{item.IsDataType}'");
                            string formattedValue = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            logger.Debug($"  IsEqualTo: Formatted result: '{formattedValue}'");
                            rowSql = $"({functionSyntax}{item.ConditionType}{formattedValue})";
                            logger.Debug($"  IsEqualTo: Final condition: {rowSql}");
                        }
                        else
                        {
                            rowSql = "(" + input + item.ConditionType + item.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }

                // using '!='
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNotEqualTo)))
                {
                    // we need to let user select valid datetime value
                    if (!string.IsNullOrEmpty(item.IsDataType) && item.IsDataType.Contains("datetime"))
                    {
                        DateTime toDate = DateTime.ParseExact(item.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        DateTime fromeDate = DateTime.ParseExact(item.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);

                        TimeSpan timeSpan = TimeSpan.Parse(DateTimeRounding);
                        DateTime adjustedDate = fromeDate.Date.Add(timeSpan);

                        string formattedFromValue = toDate.ToString("yyyy-MM-dd HH:mm:ss");
                        string formattedToValue = adjustedDate.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            rowSql = $"({functionSyntax} NOT BETWEEN ''{formattedFromValue}'' AND ''{formattedToValue}'')";
                        }
                        else
                        {
                            rowSql = $"({input} NOT BETWEEN ''{formattedFromValue}'' AND ''{formattedToValue}'')";
                        }
                    }
                    else
                    {
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            string formatted = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            rowSql = $"({functionSyntax}{item.ConditionType}{formatted})";
                        }
                        else
                        {
                            rowSql = "(" + input + item.ConditionType + item.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }
                else if (item.ConditionTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThanOrEqualTo)))
                {
                    // For less-than-or-equal on a datetime, the bound is the day plus
                    // DateTimeRounding, so rows anywhere on the given day are included.
                    if (!string.IsNullOrEmpty(item.IsDataType) && item.IsDataType.Contains("datetime"))
                    {
                        // Parse the FromValue
                        DateTime fromDate = DateTime.ParseExact(item.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        TimeSpan timeSpan = TimeSpan.Parse(DateTimeRounding);
                        DateTime adjustedDate = fromDate.Date.Add(timeSpan);
                        string formattedFromValue = adjustedDate.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        // Create the condition
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            rowSql = $"({functionSyntax} {item.ConditionType} ''{formattedFromValue}'')";
                        }
                        else
                        {
                            rowSql = $"({input} {item.ConditionType} ''{formattedFromValue}'')";
                        }
                    }
                    else
                    {
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            string formattedValue = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            rowSql = $"({functionSyntax}{item.ConditionType}{formattedValue})";
                        }
                        else
                        {
                            rowSql = "(" + input + item.ConditionType + item.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }
                else
                {
                    // Every other label, including IsLessThan, compares a datetime against
                    // midnight of the given day, using the operator text from ConditionType.
                    if (!string.IsNullOrEmpty(item.IsDataType) && item.IsDataType.Contains("datetime"))
                    {
                        DateTime fromDate = DateTime.ParseExact(item.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        string formattedFromValue = fromDate.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            rowSql = $"({functionSyntax} {item.ConditionType} ''{formattedFromValue}'')";
                        }
                        else
                        {
                            rowSql = $"({input} {item.ConditionType} ''{formattedFromValue}'')";
                        }
                    }
                    else
                    {
                        if (item.FunctionArgs != null && item.FunctionArgs.Args.Any())
                        {
                            string formattedValue = FormatConstantBasedOnDataType(item.FromValue, item.IsDataType);
                            rowSql = $"({functionSyntax}{item.ConditionType}{formattedValue})";
                        }
                        else
                        {
                            rowSql = "(" + input + item.ConditionType + item.FromValue.Replace("'", "''") + ")";
                        }
                    }
                }

                // Predicates keep the order of QueryConditionsList and are later joined with AND
                // after a single WHERE.
                whereContains.Add(rowSql);
            }

            // hasConditions decides the keyword of parameter fragments: only when there are no
            // fixed conditions may the first parameter start the WHERE clause itself.
            bool hasConditions = queryModel.QueryConditionsList.Count > 0;

            // Generate parameters script
            for (int i = 0; i < queryModel.QueryParametersExecList.Count; i++)
            {
                // Each runtime parameter becomes a procedure argument (item.RealParamName, holding
                // the user's value) and a local variable holding its filter text. Grouped
                // parameters such as lists and ranges are handled in one pass by their first row,
                // and i is then moved past the rest of the group.
                GetQueryParameterExecListViewModel item = queryModel.QueryParametersExecList[i];

                // search for this parameter's column type
                string realParamName = MakeValidParameterName(item.ColumnName + item.CreatorSeq + "WHERE");

                // The local variable realParamName is built from ColumnName, CreatorSeq and WHERE
                // by MakeValidParameterName. newColumnName is the left side of the predicate: a
                // view column is matched with trimming and ignoring case and written wrapped, and
                // a computed alias is replaced by its definition.
                string newColumnName = string.Empty;
                GetQueryViewColumnViewModel hasViewColumn = queryModel.ViewColumnsList.Where(a => !string.IsNullOrEmpty(a.ColumnName) && a.ColumnName.Trim().ToLower().Equals(item.ColumnName.Trim().ToLower())).FirstOrDefault();
                if (hasViewColumn != null)
                {
                    newColumnName = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " ";
                }
                else
                {
                    // This queryParameter is not a viewColumn but a newColumn alias so get corresponding expression
                    GetQuerySelectedColumnListViewModel newCol = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Trim().ToLower().Equals(item.ColumnName.Trim().ToLower())).FirstOrDefault();
                    // The parameter targets a computed column alias, which cannot be referenced by
                    // name in WHERE, so the expression or an output value is written in its place.
                    if (newCol != null)
                    {
                        // Check first if this has been converted to output
                        GetQueryParameterExecListViewModel outputExists = queryModel.QueryParametersExecList.Where(a => a.ColumnName.Equals(newCol.NewColumnName) && a.ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())).FirstOrDefault();
                        if (outputExists == null)
                        {
                            // With no output bound, the expression is written in parentheses, or
                            // the empty-string placeholder when the column has none.
                            newColumnName = "(" + (!string.IsNullOrEmpty(newCol.Expression) ? newCol.Expression : "''''") + ") ";
                        }
                        else
                        {
                            // The alias is bound to an output parameter, so that parameter's value
                            // is spliced in with its quotes doubled by REPLACE. Float closes and
                            // reopens the literal to leave the number bare, while other types put
                            // quote characters around the value.
                            string newColumnDataType = queryModel.QuerySelectedColumnsList.Where(a =>
                                !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(item.ColumnName)).Select(a => a.NewColumnDataType).FirstOrDefault();

                            if (newColumnDataType.Equals(Constants.NewColumnDataType.Float.ToString()))
                            {
                                newColumnName = "(',REPLACE(CAST(" + outputExists.RealParamName + " as CHAR(255)), '''', ''''''),N') ";
                            }
                            else
                            {
                                newColumnName = "(''',REPLACE(CAST(" + outputExists.RealParamName + " as CHAR(255)), '''', ''''''),N''') ";
                            }
                        }
                    }
                }

                // replace parameter name with declared one
                string rowDeclaration = "DECLARE " + realParamName + " NVARCHAR(1000) default '';";
                // Every parameter, of any type, gets a DECLARE for its local fragment variable
                // with default ''. An unfilled local therefore adds nothing when passed into the
                // outer CONCAT.
                rowDeclarations.Add(rowDeclaration);

                // Plain Nvarchar (or a text column) becomes Nvarchar(1000), because a MySQL
                // parameter declared as a character type needs a length.
                if (item.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || item.IsDataType.Equals("text"))
                {
                    item.ParamDataType = "Nvarchar(1000)";
                }

                // List include/exclude: all values of one list parameter are gathered into a
                // single IN-style fragment.
                if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)) || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)))
                {
                    string parameterString = string.Empty;

                    // keep 'where' at the end
                    if (i == 0 && item.IsRequired && !hasConditions)
                    {
                        // The fragment starts with WHERE only for the first parameter, when it is
                        // required and there are no fixed conditions; the outer script then leaves
                        // out WHERE 1=1. Every other fragment starts with AND.
                        parameterString = "SET " + realParamName + "= CONCAT(N'WHERE (" + newColumnName + item.ParamType + " (";
                    }
                    else
                    {
                        parameterString = "SET " + realParamName + "= CONCAT(N'AND (" + newColumnName + item.ParamType + " (";
                    }

                    paramNames.Add(realParamName);

                    // Rows that share ColumnName, CreatorSeq and ParamType are the values of one
                    // list parameter. They are read in ParamSeq order, and each becomes its own
                    // procedure argument.
                    List<GetQueryParameterExecListViewModel> rowItems = queryModel.QueryParametersExecList
                                           .Where(a => a.ColumnName == item.ColumnName && a.CreatorSeq == item.CreatorSeq && a.ParamType == item.ParamType)
                                           .OrderBy(a => a.ParamSeq).ToList();

                    List<string> concat = new List<string>();
                    List<string> checkNulls = new List<string>();

                    foreach (GetQueryParameterExecListViewModel rowItem in rowItems)
                    {
                        // Each fragment closes the literal, adds a quote character, inserts the
                        // value with its quotes doubled (NULL becomes empty) and another quote,
                        // then reopens the literal. The comma used to join the fragments lands
                        // inside a reopened literal, so it becomes the list separator in the
                        // dynamic SQL.
                        string concatString = "','''',CAST(IFNULL(REPLACE(" + rowItem.RealParamName + ",'''',''''''),'') AS CHAR(255)) ,'''', '";
                        concat.Add(concatString);

                        // get query null string
                        if (checkNulls.Count == 0)
                        {
                            // The null checks are joined with AND, so the list filter is skipped
                            // only when every value in the group is NULL.
                            string nullString = "IF " + rowItem.RealParamName + " IS NULL ";
                            checkNulls.Add(nullString);
                        }
                        else
                        {
                            string nullString = "AND " + rowItem.RealParamName + " IS NULL ";
                            checkNulls.Add(nullString);
                        }

                        if (rowItem.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || rowItem.IsDataType.Equals("text"))
                        {
                            rowItem.ParamDataType = "Nvarchar(1000)";
                        }

                        // Each value row is also declared as a procedure argument, using its data
                        // type after the Nvarchar(1000) widening.
                        string declarationString = rowItem.RealParamName + " " + rowItem.ParamDataType;
                        declarations.Add(declarationString);
                        // Moves the outer index to this row's ParamSeq - 1, so after the loop's
                        // increment, processing continues after the group. This needs ParamSeq to
                        // equal the row's position in QueryParametersExecList plus one. For
                        // example, a group with ParamSeq 2, 3, 4 leaves i at 3, and the next pass
                        // reads index 4.
                        i = rowItem.ParamSeq - 1;
                    }

                    // The final block reads: IF all values are NULL THEN the local is '' ELSE the
                    // local is set by CONCAT to the keyword, the left side, the operator and the
                    // quoted values inside parentheses, END IF.
                    string checkNullString = string.Join("", checkNulls) + "\r\n THEN \r\nSET " + realParamName + "='';\r\n";
                    parameterString = checkNullString + "ELSE\r\n" + parameterString + string.Join(",", concat) + "))');\r\nEND IF;\r\n";

                    parameters.Add(parameterString);

                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                {
                    string parameterString = string.Empty;


                    // keep 'where' at the end
                    if (i == 0 && item.IsRequired && !hasConditions)
                    {
                        // The operator text from ParamType is followed by the argument's value,
                        // written unquoted after it.
                        parameterString = "SET " + realParamName + "= CONCAT(N'WHERE (" + newColumnName + item.ParamType;
                    }
                    else
                    {
                        parameterString = "SET " + realParamName + "= CONCAT(N'AND (" + newColumnName + item.ParamType;
                    }


                    // Here item.RealParamName is the procedure argument holding the user's choice,
                    // while realParamName is the local that receives the fragment.
                    string declarationString = item.RealParamName + " " + item.ParamDataType;
                    declarations.Add(declarationString);
                    paramNames.Add(realParamName);

                    parameterString = parameterString + " '," + item.RealParamName + ",')');";

                    // A NULL argument leaves the local as '', so the filter is dropped.
                    string checkNullString = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\nSET " + realParamName + "='';\r\n";
                    parameterString = checkNullString + "ELSE\r\n" + parameterString + "\r\nEND IF;\r\n";

                    parameters.Add(parameterString);
                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                {
                    string parameterString = string.Empty;

                    // keep 'where' at the end
                    if (i == 0 && item.IsRequired && !hasConditions)
                    {
                        // Range parameters use two rows of the same group, read in ParamSeq order:
                        // the first row is the lower bound and the second is the upper bound.
                        parameterString = "SET " + realParamName + "= CONCAT(N'WHERE (" + newColumnName + "BETWEEN ";
                    }
                    else
                    {
                        parameterString = "SET " + realParamName + "= CONCAT(N'AND (" + newColumnName + "BETWEEN ";
                    }

                    paramNames.Add(realParamName);

                    List<GetQueryParameterExecListViewModel> rowItems = queryModel.QueryParametersExecList.Where(a => a.ColumnName == item.ColumnName && a.CreatorSeq == item.CreatorSeq && a.ParamType == item.ParamType ).OrderBy(a => a.ParamSeq).ToList();

                    List<string> concat = new List<string>();
                    List<string> checkNulls = new List<string>();
                    List<string> customErrorNulls = new List<string>();

                    foreach (GetQueryParameterExecListViewModel rowItem in rowItems)
                    {
                        // The first row writes the lower bound followed by AND; dates are
                        // formatted as Y-m-d and time, and other types are cast to text with their
                        // quotes doubled.
                        if (concat.Count == 0)
                        {
                            if (rowItem.ParamDataType.Contains("date"))
                            {
                                string concatString = "',N'''',DATE_FORMAT(" + rowItem.RealParamName + " ,'%Y-%m-%d %T'),N'''',N' AND ";
                                concat.Add(concatString);
                            }
                            else
                            {
                                string concatString = "',N'''',REPLACE(CAST(" + rowItem.RealParamName + " as NCHAR(255)), '''', ''''''),N'''',N' AND ";
                                concat.Add(concatString);
                            }
                        }
                        else
                        {
                            if (rowItem.ParamDataType.Equals("datetime"))
                            {
                                // A datetime upper bound is reformatted to its date plus
                                // 23:59:59.997, so the whole last day is included.
                                string concatString = "',N'''',CONCAT(DATE_FORMAT("+rowItem.RealParamName + ",'%Y-%m-%d'),' 23:59:59.997'),N'''',N')');";                    
                                concat.Add(concatString);
                            }
                            else if (rowItem.ParamDataType.Equals("date"))
                            {
                                // A date upper bound is written as formatted, and the fragment
                                // ends with ')' followed by the end of the SET statement.
                                string concatString = "',N'''',DATE_FORMAT(" + rowItem.RealParamName + " ,'%Y-%m-%d %T'),N'''',N')');";
                                concat.Add(concatString);
                            }
                            else
                            {
                                string concatString = "',N'''',REPLACE(CAST(" + rowItem.RealParamName + " as CHAR(255)), '''', ''''''),N'''',N')');";
                                concat.Add(concatString);
                            }
                        }

                        // get query null string
                        if (checkNulls.Count == 0)
                        {
                            // Both bounds NULL means no range filter.
                            string nullString = "IF " + rowItem.RealParamName + " IS NULL ";
                            checkNulls.Add(nullString);
                        }
                        else
                        {
                            string nullString = "AND " + rowItem.RealParamName + " IS NULL ";
                            checkNulls.Add(nullString);
                        }

                        // custom error Nulls string
                        if (customErrorNulls.Count == 0)
                        {
                            // An ELSEIF is added for the case where only one bound is NULL,
                            // chained with OR across the bounds.
                            string nullString = "ELSEIF " + rowItem.RealParamName + " IS NULL ";
                            customErrorNulls.Add(nullString);
                        }
                        else
                        {
                            // When only one bound is given, this branch returns a one-row result
                            // with an Error column naming both parameters by ParamLabel and
                            // ParamSeq, and the local stays ''. rowItems[1] is only read while the
                            // second row is handled, so two rows exist at that point.
                            string nullString = "OR " + rowItem.RealParamName + " IS NULL " +
                                                "\r\nTHEN\r\nSELECT 'You must supply value for both " + rowItems[0].ParamLabel + " at #" + rowItems[0].ParamSeq + " and "
                                                                                               + rowItems[1].ParamLabel + " at #" + rowItems[1].ParamSeq +
                                                        "' AS `Error`;\r\n";
                            customErrorNulls.Add(nullString);
                        }

                        if (rowItem.ParamDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()) || rowItem.IsDataType.Equals("text"))
                        {
                            rowItem.ParamDataType = "Nvarchar(1000)";
                        }

                        string declarationString = rowItem.RealParamName + " " + rowItem.ParamDataType;
                        declarations.Add(declarationString);
                        // Moves the outer index past the range group, under the same ParamSeq rule
                        // as for lists.
                        i = rowItem.ParamSeq - 1;
                    }

                    // The resulting layout is: IF both NULL THEN the local is '' ELSEIF either is
                    // NULL THEN return the error row ELSE set the local to BETWEEN lower AND
                    // upper, END IF.
                    string checkNullString = string.Join("", checkNulls) + "\r\n THEN \r\nSET " + realParamName + "='';\r\n" +
                                        string.Join("", customErrorNulls);
                    parameterString = checkNullString + "ELSE\r\n" + parameterString + string.Join(" ", concat) + "\r\nEND IF;\r\n";

                    parameters.Add(parameterString);
                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Contains))
                         || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotContain))
                         || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.BeginsWith))
                         || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotBeginWith))
                         || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.EndsWith))
                         || item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotEndWith)))
                {
                    // ParamType holds the pattern with % and a Value token. Each % is wrapped as
                    // '%', and Value becomes a fragment that closes the literal, inserts the
                    // quoted value with its quotes doubled, and reopens the literal.
                    string paramType = item.ParamType.Replace("%", "'%'");
                    paramType = paramType.Replace("Value", "',N'''',REPLACE(CAST(" + item.RealParamName + " as CHAR(255)),'''',''''''),N'''',N'");

                    string parameterString = string.Empty;
                    // keep 'where' at the end
                    if (i == 0 && item.IsRequired && !hasConditions)
                    {
                        parameterString = "SET " + realParamName + "= CONCAT(N'WHERE (" + newColumnName + paramType + ")');";
                    }
                    else
                    {
                        parameterString = "SET " + realParamName + "= CONCAT(N'AND (" + newColumnName + paramType + ")');";
                    }

                    string declarationString = item.RealParamName + " " + item.ParamDataType;
                    declarations.Add(declarationString);
                    paramNames.Add(realParamName);

                    string checkNullString = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\nSET " + realParamName + "='';\r\n";
                    parameterString = checkNullString + "ELSE\r\n" + parameterString + "\r\nEND IF;\r\n";

                    parameters.Add(parameterString);
                }
                // for outputparam
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.Output)))
                {
                    // An output parameter does not filter rows. It is declared with the type of
                    // the computed column bound to its alias, and it is not added to paramNames,
                    // so it adds no WHERE text. Its value is used through replaceString in the
                    // SELECT list.
                    string newColumnDataType = queryModel.QuerySelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName) && a.NewColumnName.Equals(item.ColumnName)).Select(a => a.NewColumnDataType).FirstOrDefault();

                    // modify output parameter datatype to avoid rare case of "Invalid column name 'Output'"
                    string paramDataType = "";
                    // Date and bit output columns are declared as nvarchar(30); other types keep
                    // the column type, with Nvarchar widened to Nvarchar(1000).
                    if (newColumnDataType.ToLower().Contains("date") || newColumnDataType.ToLower().Contains("bit"))
                    {
                        paramDataType = item.RealParamName + " nvarchar(30)";
                    }
                    else
                    {
                        if (newColumnDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                        {
                            newColumnDataType = "Nvarchar(1000)";
                        }

                        paramDataType = item.RealParamName + " " + newColumnDataType;
                    }

                    declarations.Add(paramDataType);

                    string paramType = "";
                    // A NULL output value is replaced with 0 for float and with an empty string
                    // otherwise, before the SELECT text uses it.
                    if (newColumnDataType.ToLower().Contains("float"))
                    {
                        paramType = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\nSET " + item.RealParamName + "=0;\r\nEND IF;\r\n";
                    }
                    else
                    {
                        paramType = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\nSET " + item.RealParamName + "='';\r\nEND IF;\r\n";
                    }

                    parameters.Add(paramType);
                }

                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)) ||
                         item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNotEqualTo)))
                {
                    string parameterString = string.Empty;
                    // keep 'where' at the end
                    if (i == 0 && item.IsRequired && !hasConditions)
                    {
                        // Equality parameters: the keyword and left side come first, and the
                        // operator and value are added below according to the data type.
                        parameterString = "SET " + realParamName + "= CONCAT(N'WHERE (" + newColumnName;
                    }
                    else
                    {
                        parameterString = "SET " + realParamName + "= CONCAT(N'AND (" + newColumnName;
                    }

                    string declarationString = item.RealParamName + " " + item.ParamDataType;
                    declarations.Add(declarationString);

                    paramNames.Add(realParamName);

                    // A datetime equality parameter matches the whole day: BETWEEN the date and
                    // the same date at 23:59:59.997, or NOT BETWEEN for inequality. The ParamType
                    // operator is not used in this case.
                    if (item.ParamDataType.Contains("datetime"))
                    {
                        if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)))
                        {
                            parameterString = parameterString + "BETWEEN ',N'''',DATE_FORMAT(" + item.RealParamName + ",'%Y-%m-%d'),N'''',N' AND ";
                        }
                        else
                        {
                            parameterString = parameterString + "NOT BETWEEN ',N'''',DATE_FORMAT(" + item.RealParamName + ",'%Y-%m-%d'),N'''',N' AND ";
                        }
                        parameterString = parameterString + "',N'''',CONCAT(DATE_FORMAT(" + item.RealParamName + " ,'%Y-%m-%d'),N' 23:59:59.997'),N'''',N')');";

                    }
                    else if (item.ParamDataType.Equals("date"))
                    {
                        // A date parameter uses the operator from ParamType followed by the date
                        // formatted as Y-m-d.
                        parameterString = parameterString + item.ParamType + "',N'''',DATE_FORMAT(" + item.RealParamName + ",'%Y-%m-%d'),N'''',N')');";
                    }
                    else
                    {
                        // Any other type is cast to text, has its quotes doubled and is written
                        // between quote characters after the operator.
                        parameterString = parameterString + item.ParamType + "',N'''',REPLACE(CAST(" + item.RealParamName + " as CHAR(255)), '''', ''''''),N'''',')');";
                    }

                    string checkNullString = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\nSET " + realParamName + "='';\r\n";
                    parameterString = checkNullString + "ELSE\r\n" + parameterString + "\r\nEND IF;\r\n";

                    parameters.Add(parameterString);

                }
                else if (item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThan)) ||
                         item.ParamTypeLabel.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThanOrEqualTo)))
                {
                    string parameterString = string.Empty;
                    // keep 'where' at the end
                    if (i == 0 && item.IsRequired && !hasConditions)
                    {
                        // IsLessThan and IsLessThanOrEqualTo share the same fragment built from
                        // the operator in ParamType.
                        parameterString = "SET " + realParamName + "= CONCAT(N'WHERE (" + newColumnName + item.ParamType;
                    }
                    else
                    {
                        parameterString = "SET " + realParamName + "= CONCAT(N'AND (" + newColumnName + item.ParamType;
                    }

                    string declarationString = item.RealParamName + " " + item.ParamDataType;
                    declarations.Add(declarationString);

                    paramNames.Add(realParamName);

                    // A datetime value is pushed to 23:59:59.997 of its day before the comparison,
                    // so the whole day counts as up to the given date.
                    if (item.ParamDataType.Equals("datetime"))
                    {
                        parameterString = parameterString + "',N'''',CONCAT(DATE_FORMAT(" + item.RealParamName + ",'%Y-%m-%d'),N' 23:59:59.997'),'''',')');";
                    }
                    else if (item.ParamDataType.Equals("date"))
                    {
                        parameterString = parameterString + "',N'''',DATE_FORMAT(" + item.RealParamName + " ,'%Y-%m-%d'),N'''',N')');";
                    }
                    else
                    {
                        parameterString = parameterString + "',N'''',REPLACE(CAST(" + item.RealParamName + " as CHAR(255)), '''', ''''''),N'''',N')');";
                    }

                    string checkNullString = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\nSET " + realParamName + "='';\r\n";
                    parameterString = checkNullString + "ELSE\r\n" + parameterString + "\r\nEND IF;\r\n";

                    parameters.Add(parameterString);
                }
                else
                {
                    string parameterString = string.Empty;
                    // keep 'where' at the end
                    if (i == 0 && item.IsRequired && !hasConditions)
                    {
                        // Any other parameter type: the operator comes from ParamType, and the
                        // value is formatted as a date when the type contains date, or as quoted
                        // text otherwise.
                        parameterString = "SET " + realParamName + "= CONCAT(N'WHERE (" + newColumnName + item.ParamType;
                    }
                    else
                    {
                        parameterString = "SET " + realParamName + "= CONCAT(N'AND (" + newColumnName + item.ParamType;
                    }

                    string declarationString = item.RealParamName + " " + item.ParamDataType;
                    declarations.Add(declarationString);
                    paramNames.Add(realParamName);

                    if (item.ParamDataType.Contains("date"))
                    {
                        parameterString = parameterString + "',N'''',DATE_FORMAT(" + item.RealParamName + " ,'%Y-%m-%d'),N'''',N')');";
                    }
                    else
                    {
                        parameterString = parameterString + "',N'''',REPLACE(CAST(" + item.RealParamName + " as CHAR(255)), '''', ''''''),N'''',N')');";
                    }

                    string checkNullString = "IF " + item.RealParamName + " IS NULL \r\nTHEN\r\nSET " + realParamName + "='';\r\n";
                    parameterString = checkNullString + "ELSE\r\n" + parameterString + "\r\nEND IF;\r\n";

                    parameters.Add(parameterString);
                }
            }

            // Generate orderby segment
            foreach (GetQuerySortByListViewModel item in queryModel.QuerySortsByList)
            {
                string orderColumnName = item.ColumnName;

                // search for this parameter's column type
                GetQuerySelectedColumnListViewModel hasSelectedColumn = queryModel.QuerySelectedColumnsList.Where(a => a.ColumnName != null && a.ColumnName.Equals(item.ColumnName) && (string.IsNullOrEmpty(a.GroupingOption) || !a.GroupingOption.Equals(Constants.GroupingOption.WHERE))).FirstOrDefault();
                if (hasSelectedColumn != null)
                {
                    if (!string.IsNullOrEmpty(hasSelectedColumn.NewColumnName))
                    {
                        orderColumnName = hasSelectedColumn.NewColumnName;
                    }
                }

                // Each sort entry becomes the wrapped column name followed by SortType, for
                // example `Name` DESC.
                string orderByPath = queryModel.ObjectWrapperCharacter.LeftWrapper + item.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper + " " + item.SortType;
                orderByPaths.Add(orderByPath);
            }
            // RowIndex, RowSize and IsEpilogue are always the last three procedure arguments,
            // after the user parameters. They control paging, the optional count query and the
            // epilogue.
            declarations.Add("RowIndex NVARCHAR(20)");
            declarations.Add("RowSize NVARCHAR(20)");
            declarations.Add("IsEpilogue TINYINT(1)");

            string sqlStatementString = "";

            // The segment is written directly in front of the parenthesized argument list, so it
            // has to end where a parameter list can begin.
            string createdQuerySegment = GenerateMySQLCreatedQuerySegment(queryModel);
            string joinedPaths2 = string.Join("\r\n", joinedPaths);
            // The fixed predicates follow a single WHERE and are joined with AND; with no fixed
            // conditions this part is empty.
            string whereContains2 = whereContains.Count > 0 ? "\r\nWHERE " + string.Join("\r\nAND ", whereContains) : string.Empty;

            // paramNames become extra arguments to the outer CONCAT. Each local's fragment, or ''
            // when its parameter was NULL, is appended after the static WHERE text in parameter
            // order.
            string parameters2 = string.Join(",\r\n", paramNames);
            // The declarations form the procedure's parameter list: user values first, then
            // RowIndex, RowSize and IsEpilogue.
            string declarations2 = string.Join(",\r\n", declarations);
            // The DECLARE lines must come first in the BEGIN block, before the IF blocks that
            // assign those locals.
            string cursorsManage = string.Join("\r\n", rowDeclarations);
            string cursorsManage2 = string.Join("\r\n", parameters);
            string fields2 = string.Join(",\r\n", fields);
            string groups2 = string.Join(", ", groups);


            string orderBySegment = string.Empty;
            // AddSchemaToAllTables rewrites table references in the epilogue using SQLCatalog. The
            // epilogue then runs after the main query, only when the caller passes a true
            // IsEpilogue.
            string epilogue2 = !string.IsNullOrEmpty(queryModel.Epilogue) ? AddSchemaToAllTables(queryModel.Epilogue, queryModel.SQLCatalog) : string.Empty;
            string epilogue = string.IsNullOrEmpty(queryModel.Epilogue) ? string.Empty : $"IF IsEpilogue THEN\r\n{epilogue2}\r\nEND IF;";


            if (orderByPaths.Count > 0)
            {
                orderBySegment = string.Join(", ", orderByPaths);
            }
            else
            {
                // Without explicit sorts, ORDER BY uses the first output column, so LIMIT pages
                // over a fixed order. That column is written as its expression in parentheses, its
                // alias when HasFunction, or else its wrapped name. FirstOrDefault gives null when
                // nothing is output, and the check below turns that into ''.
                orderBySegment = queryModel.QuerySelectedColumnsList.Where(a => a.DisplayOnOutput)
                    .Select(a => string.IsNullOrEmpty(a.Expression)
                        ? (!a.HasFunction
                            ? queryModel.ObjectWrapperCharacter.LeftWrapper + a.ColumnName + queryModel.ObjectWrapperCharacter.RightWrapper
                            : queryModel.ObjectWrapperCharacter.LeftWrapper + a.NewColumnName + queryModel.ObjectWrapperCharacter.RightWrapper)
                        : "(" + a.Expression + ")")
                    .FirstOrDefault();
            }

            // ======Dominating
            if (string.IsNullOrEmpty(parameters2))
            {
                // CONCAT needs an argument in this slot, so having no parameters becomes the empty
                // literal ''.
                parameters2 = "''";
            }

            if (string.IsNullOrEmpty(orderBySegment))
            {
                orderBySegment = "''";
            }
            else
            {
                // ORDER BY is wrapped as a literal with a trailing space, so it concatenates
                // cleanly after the GROUP BY text.
                orderBySegment = "'ORDER BY " + orderBySegment + " '";
            }

            if (string.IsNullOrEmpty(groups2))
            {
                groups2 = "''";
            }
            else
            {
                // GROUP BY is wrapped the same way; an empty list becomes the empty literal.
                groups2 = "'GROUP BY " + groups2 + " '";
            }


            // The static statement has no WHERE 1=1 in two cases. The first is when fixed
            // conditions exist, because their WHERE comes first. The second is when the first
            // parameter is required and is not Output, because that parameter's fragment opens
            // with WHERE. Otherwise the else branch adds WHERE 1=1, so that every AND fragment has
            // something to follow.
            if (whereContains.Count > 0 || ((queryModel.QueryParametersExecList.Count > 0 && queryModel.QueryParametersExecList[0].IsRequired) && !queryModel.QueryParametersExecList[0].ParamTypeLabel.Equals(Constants.ConditionType.Output.ToString())))
            {
                // opt builds the statement text in @mySqlStmt, prepares it and binds the two LIMIT
                // placeholders. A RowIndex of -1 or NULL becomes offset 0. A NULL RowSize becomes
                // the row count of the FROM source, so every row is returned. Example: RowIndex
                // '20' and RowSize '10' run LIMIT 20, 10.
                string opt = "SET @mySqlStmt = CONCAT('SELECT " + fields2 + "\r\nFROM " + joinedPaths2 + whereContains2 + "',\r\n" + parameters2 + ",\r\n" + groups2 + ",\r\n" + orderBySegment + ",\r\n'LIMIT ? , ?');\r\nPREPARE stmt FROM @mySqlStmt;\r\nSET @RowIndex = IFNULL(NULLIF(CAST(RowIndex AS SIGNED), -1), 0);\r\nSET @RowSize = IFNULL(CAST(RowSize AS SIGNED), (SELECT COUNT(1) FROM " + joinedPaths2 + "));\r\nEXECUTE stmt USING @RowIndex, @RowSize;\r\nDEALLOCATE PREPARE stmt;\r\n";

                string count = string.Empty;
                if (!string.IsNullOrEmpty(groups2))
                {
                    // When RowIndex is '-1', a second statement returns a total count. With
                    // grouping, it wraps the grouped SELECT in a derived table, so the count is of
                    // groups and not of rows; with no group columns it selects *.
                    count = "IF RowIndex='-1' THEN \r\n set @mySqlCountStmt=CONCAT( N'SELECT COUNT(*) \r\n FROM (SELECT " + (groups.Count == 0 ? "*" : string.Join(", ", groups)) + " FROM " + joinedPaths2 + whereContains2 + "',\r\n" + parameters2 + ",\r\n" + groups2 + ",') derivedTable');\r\n PREPARE stmt FROM @mySqlCountStmt;\r\n EXECUTE stmt;DEALLOCATE PREPARE stmt;\r\nEND IF;\r\n";
                }
                else
                {
                    // The ungrouped count reuses the same FROM, WHERE and parameter fragments,
                    // without ORDER BY or LIMIT.
                    count = "IF RowIndex='-1' THEN \r\n set @mySqlCountStmt=CONCAT( N'SELECT COUNT(*) \r\n FROM " + joinedPaths2 + whereContains2 + "',\r\n" + parameters2 + ");\r\n PREPARE stmt FROM @mySqlCountStmt;\r\n EXECUTE stmt;DEALLOCATE PREPARE stmt;\r\nEND IF;\r\n";
                }

                // The script is laid out as: segment, (arguments), BEGIN, DECLARE lines, parameter
                // IF blocks, the paged query, the optional count, the optional epilogue, END$$,
                // and finally DELIMITER ; to restore the default delimiter.
                string script = createdQuerySegment + "\r\n" +
                        "(\r\n" + declarations2 + "\r\n)\r\nBEGIN\r\n" +
                        cursorsManage + "\r\n" + cursorsManage2 +
                        opt + count + "\r\n" + epilogue + "\r\nEND$$\r\n DELIMITER ;";

                sqlStatementString = script;
                logger.Debug("Generated MySQL Query SQL:");
                logger.Debug(sqlStatementString);
            }
            else
            {
                // WHERE 1=1 gives the AND-prefixed parameter fragments a clause to attach to when
                // nothing else opens WHERE.
                string opt = "SET @mySqlStmt = CONCAT('SELECT " + fields2 + "\r\nFROM " + joinedPaths2 + "\r\nWHERE 1=1 ',\r\n" + parameters2 + ",\r\n" + groups2 + ",\r\n" + orderBySegment + ",\r\n'LIMIT ? , ?');\r\nPREPARE stmt FROM @mySqlStmt;\r\nSET @RowIndex = IFNULL(NULLIF(CAST(RowIndex AS SIGNED), -1), 0);\r\nSET @RowSize = IFNULL(CAST(RowSize AS SIGNED), (SELECT COUNT(1) FROM " + joinedPaths2 + "));\r\nEXECUTE stmt USING @RowIndex, @RowSize;\r\nDEALLOCATE PREPARE stmt;\r\n";

                string count = string.Empty;
                if (!string.IsNullOrEmpty(groups2))
                {
                    // With no GROUP BY columns, the inner select of the count falls back to *.
                    string f = string.IsNullOrEmpty(string.Join(", ", groups)) ? "*" : string.Join(", ", groups);

                    count = "IF RowIndex='-1' THEN \r\n set @mySqlCountStmt=CONCAT( N'SELECT COUNT(*) \r\n FROM (SELECT " + f + " FROM " + joinedPaths2 + "\r\nWHERE 1=1 ',\r\n" + parameters2 + ",\r\n" + groups2 + ",') derivedTable');\r\n PREPARE stmt FROM @mySqlCountStmt;\r\n EXECUTE stmt;DEALLOCATE PREPARE stmt;\r\nEND IF;\r\n";
                }
                else
                {
                    count = "IF RowIndex='-1' THEN \r\n set @mySqlCountStmt=CONCAT( N'SELECT COUNT(*) \r\n FROM " + joinedPaths2 + "\r\nWHERE 1=1 ',\r\n" + parameters2 + ");\r\n PREPARE stmt FROM @mySqlCountStmt;\r\n EXECUTE stmt;DEALLOCATE PREPARE stmt;\r\nEND IF;\r\n";
                }


                // Same layout as the branch above, differing only in the WHERE 1=1 prefix on the
                // main and count queries.
                string script = createdQuerySegment + "\r\n" +
                            "(\r\n" + declarations2 + "\r\n)\r\nBEGIN\r\n" +
                            cursorsManage + "\r\n" + cursorsManage2 +
                            opt + count + "\r\n" + epilogue + "\r\nEND$$\r\n DELIMITER ;";


                sqlStatementString = script;
            }

            // Only the branch with conditions or a required first parameter logs the generated
            // script; the WHERE 1=1 branch returns without logging.
            string sql = sqlStatementString;
            return sql;
        }
    }
    #endregion



}
