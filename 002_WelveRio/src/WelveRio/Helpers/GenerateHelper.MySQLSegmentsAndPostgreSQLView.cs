/*
 * Builds SQL text for database objects: a MySQL DROP PROCEDURE statement, the opening of a MySQL
 * CREATE PROCEDURE statement, and for PostgreSQL a complete CREATE VIEW statement plus its DROP
 * VIEW statement. GeneratePostgreSQLView walks the view model's selected columns, controlling
 * tables, dependent tables and conditions in that order, turning each into a text fragment, then
 * joins the fragments under the header from GeneratePostgreSQLCreatedViewSegment. Resolving
 * columns rewrites the Expression of entries in the shared ViewSelectedColumnsList, and conditions
 * may have IsDataType filled in, so the model passed in is changed by the call. Identifiers are
 * wrapped with the model's left and right wrapper characters, while values such as FromValue are
 * inserted as given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace WelveRio.Helpers
{
    public partial class GenerateHelper
    {
        /// <summary>
        /// The raw ProcName goes into the comment line and a copy with single quotes doubled goes
        /// into the backtick-quoted name under the eqquery schema; a null ProcName throws on
        /// Replace before any text is returned.
        /// </summary>
        public static string GenerateMySQLDroppedQuerySegment(Models.DataControllerModels.GetCreatedQueryDetailViewModel queryModel)
        {
            string droppedProcedureSegment = "/* Delete procedure {0} */ \r\n DROP PROCEDURE IF EXISTS `eqquery`.`{1}`;\r\n";
            string dropProcedureSegment = string.Format(droppedProcedureSegment, queryModel.ProcName, queryModel.ProcName.Replace("'", "''"));
            return dropProcedureSegment;
        }

        /// <summary>
        /// Returns only the head of a procedure definition: a DELIMITER $$ line, a comment header
        /// and the CREATE PROCEDURE line ending after the name, with no parameters, body or closing
        /// delimiter in the returned text.
        /// </summary>
        private static string GenerateMySQLCreatedQuerySegment(Models.DataControllerModels.GetCreatedQueryDetailViewModel queryModel)
        {
            string createdProcedureSegment = "DELIMITER $$ \r\n -- ===============================================\r\n-- Created or Updated by: {2}\r\n-- Created on: {3}\r\n-- QQ Name: {1}\r\n-- Copyright (c) {4} Seldaren LLC. All rights reserved.\r\n-- ===============================================\r\nCREATE PROCEDURE `eqquery`.`{0}`\r\n";
            // ProcName fills the CREATE line without quote doubling, SQLName goes into the header
            // as the query name, CreatedBy is the author, and DateTime.Now is written twice, once
            // in full with the current culture's default format and once as the year only.
            createdProcedureSegment = string.Format(createdProcedureSegment, queryModel.ProcName, queryModel.SQLName, queryModel.CreatedBy, DateTime.Now, DateTime.Now.Year);
            return createdProcedureSegment;
        }
        /// <summary>
        ///  Function to Generate PostgreSQL View
        /// </summary>
        /// <param name="viewModel">ViewModel</param>
        public static string GeneratePostgreSQLView(Models.DataControllerModels.GetCreatedViewDetailViewModel viewModel)
        {
            // Four fragment lists: select items, FROM and JOIN lines, plain predicates that become
            // the WHERE clause, and predicates from custom conditions that filter an outer query
            // over a derived table.
            List<string> columnDetails = new List<string>();
            List<string> tableDetails = new List<string>();
            List<string> conditionDetails = new List<string>();
            List<string> customConditionDetails = new List<string>();
            //Get columns
            for (int x = 0; x < viewModel.ViewSelectedColumnsList.Count; x++)
            {
                // An index loop is used instead of foreach because the expression branches below
                // set x to -1 to restart the scan; the loop increment then brings it back to 0.
                var viewColumn = viewModel.ViewSelectedColumnsList[x];
                // Columns not displayed add no select item and never act as a substitution source,
                // but their own Expression can still be rewritten, because every dependent scan
                // covers the whole list.
                if (viewColumn.DisplayOnOutput)
                {
                    //use actual column
                    if (!string.IsNullOrEmpty(viewColumn.ColumnName))
                    {
                        //new column
                        if (!string.IsNullOrEmpty(viewColumn.NewColumnName))
                        {
                            //find dependent
                            foreach (var dependentColumn in viewModel.ViewSelectedColumnsList)
                            {
                                // Any column whose Expression mentions this column's wrapped
                                // NewColumnName is rewritten to use the qualified source column
                                // instead; an expression is skipped when it also contains a dot
                                // followed by the right wrapper, the name and the right wrapper
                                // again.
                                if (dependentColumn.Expression != null)
                                {
                                    if (dependentColumn.Expression.Contains(viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper) 
                                        && !dependentColumn.Expression.Contains("." + viewModel.ObjectWrapperCharacter.RightWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper))
                                    {
                                        // With double-quote wrappers, NewColumnName Amount,
                                        // TableAlias t1 and ColumnName amt, an expression
                                        // "Amount"*2 becomes "t1"."amt"*2; every occurrence of the
                                        // wrapped name in that expression is replaced.
                                        dependentColumn.Expression = dependentColumn.Expression.Replace(viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper, viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.TableAlias + viewModel.ObjectWrapperCharacter.RightWrapper + "." + viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.ColumnName + viewModel.ObjectWrapperCharacter.RightWrapper);
                                    }
                                }
                                
                            }
                            // A renamed source column becomes "alias"."column" AS "newname"; this
                            // branch does not restart the scan, so expressions already emitted
                            // earlier in this pass keep their old text.
                            string columnDetail = viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.TableAlias + viewModel.ObjectWrapperCharacter.RightWrapper + "." + viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.ColumnName + viewModel.ObjectWrapperCharacter.RightWrapper + " AS " + viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper;
                            columnDetails.Add(columnDetail);
                        }
                        //actual column name
                        else
                        {
                            // Without a new name the select item is just the qualified column, and
                            // no dependent expressions are searched.
                            string _columnDetail = viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.TableAlias + viewModel.ObjectWrapperCharacter.RightWrapper + "." + viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.ColumnName + viewModel.ObjectWrapperCharacter.RightWrapper;
                            columnDetails.Add(_columnDetail);
                        }
                    }
                    //no column name
                    else if (!string.IsNullOrEmpty(viewColumn.NewColumnName))
                    {
                        // A computed column: its Expression is inlined into every other expression
                        // that refers to it by its wrapped new name.
                        if (!string.IsNullOrEmpty(viewColumn.Expression))
                        {
                            // Set when at least one expression was rewritten, which forces the
                            // restart below.
                            bool foundColumnExpressionNull = false;
                            //find dependent
                            foreach (var dependentColumn in viewModel.ViewSelectedColumnsList)
                            {
                                if (dependentColumn.Expression != null)
                                {
                                    if (dependentColumn.Expression.Contains(viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper)
                                        && !dependentColumn.Expression.Contains("." + viewModel.ObjectWrapperCharacter.RightWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper))
                                    {
                                        // The inlined text is wrapped in parentheses so operator
                                        // precedence is kept: if Net has expression a-b, then
                                        // "Net"*2 becomes (a-b)*2.
                                        dependentColumn.Expression = dependentColumn.Expression.Replace(viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper, "(" + viewColumn.Expression + ")");
                                        foundColumnExpressionNull = true;
                                    }
                                }
                            }

                            if (foundColumnExpressionNull)
                            {
                                // After any rewrite, every collected select item is discarded and
                                // the scan starts over at index 0, so each item is rebuilt from
                                // the updated expressions; the restarts stop only when a full pass
                                // makes no replacement.
                                x = -1;
                                columnDetails.Clear();
                            }
                            else
                            {
                                // The expression is emitted as written, followed by AS and the
                                // wrapped new name.
                                string columnDetail = viewColumn.Expression + " AS " + viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper;
                                columnDetails.Add(columnDetail);
                            }
                        }
                        else
                        {
                            //find dependent
                            bool foundColumnNull = false;
                            // A column with neither a source column nor an expression stands for
                            // an empty value; references to it in other expressions are replaced
                            // by the empty string literal ''.
                            foreach (var dependentColumn in viewModel.ViewSelectedColumnsList)
                            {
                                if (dependentColumn.Expression != null)
                                {
                                    if (dependentColumn.Expression.Contains(viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper)
                                        && !dependentColumn.Expression.Contains("." + viewModel.ObjectWrapperCharacter.RightWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper))
                                    {
                                        // Unlike the computed case, no parentheses are added,
                                        // since the replacement is a single literal.
                                        dependentColumn.Expression = dependentColumn.Expression.Replace(viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper, "''");
                                        foundColumnNull = true;
                                    }
                                }
                            }

                            if (foundColumnNull)
                            {
                                // Same restart as for computed columns: clear the collected items
                                // and rescan from index 0.
                                x = -1;
                                columnDetails.Clear();
                            }
                            else
                            {
                                // A column without a source or expression appears in the view as
                                // an empty-string literal under its new name.
                                string columnDetail = "''" + " AS " + viewModel.ObjectWrapperCharacter.LeftWrapper + viewColumn.NewColumnName + viewModel.ObjectWrapperCharacter.RightWrapper;
                                columnDetails.Add(columnDetail);
                            }

                        }
                    }
                }
            }

            // This prefix is the SQLCatalog name with _FDW appended, wrapped and followed by a
            // dot. It qualifies every table name, so with double-quote wrappers and catalog Sales
            // a table reads "Sales_FDW"."Orders".
            string server_fdw_prefix = viewModel.ObjectWrapperCharacter.LeftWrapper + viewModel.SQLCatalog + "_FDW" + viewModel.ObjectWrapperCharacter.RightWrapper + ".";

            //Get tables
            foreach (var viewTableControl in viewModel.ViewControllingTableList)
            {
                // Each controlling table becomes prefix + wrapped TableName AS wrapped TableAlias;
                // the table lines are later joined by line breaks only.
                string tableDetail = server_fdw_prefix + viewModel.ObjectWrapperCharacter.LeftWrapper + viewTableControl.TableName + viewModel.ObjectWrapperCharacter.RightWrapper + " AS " + viewModel.ObjectWrapperCharacter.LeftWrapper + viewTableControl.TableAlias + viewModel.ObjectWrapperCharacter.RightWrapper;
                tableDetails.Add(tableDetail);
            }
            // Each dependent table becomes one JOIN clause. The first join column opens it with
            // its JoinType, the table and ON, and each later join column adds AND; a table with no
            // join columns adds an empty line.
            foreach (var viewDependentTable in viewModel.ViewDependentTableList)
            {
                string dependentDetail = "";
                foreach (var joinColumn in viewDependentTable.JoinColumn)
                {
                    // Only the first join column's JoinType is used; JoinType on later join
                    // columns is ignored.
                    if (string.IsNullOrEmpty(dependentDetail))
                    {
                        dependentDetail = joinColumn.JoinType + " " + server_fdw_prefix + viewModel.ObjectWrapperCharacter.LeftWrapper + viewDependentTable.TableName + viewModel.ObjectWrapperCharacter.RightWrapper + " AS " + viewModel.ObjectWrapperCharacter.LeftWrapper + viewDependentTable.TableAlias + viewModel.ObjectWrapperCharacter.RightWrapper + " ON ";
                    }
                    else
                    {
                        dependentDetail += " AND ";
                    }

                    // Explicit clause text is used verbatim only when both sides are present;
                    // otherwise the condition is built from aliases and column names, e.g. LEFT
                    // JOIN prefix"Orders" AS "o" ON "c"."id"="o"."cust_id".
                    if (!string.IsNullOrEmpty(joinColumn.LeftJoinClause) && !string.IsNullOrEmpty(joinColumn.RightJoinClause))
                    {
                        dependentDetail = dependentDetail + joinColumn.LeftJoinClause + "=" + joinColumn.RightJoinClause;
                    }
                    else
                    {
                        dependentDetail = dependentDetail + viewModel.ObjectWrapperCharacter.LeftWrapper + joinColumn.LeftTableAlias + viewModel.ObjectWrapperCharacter.RightWrapper + "." + viewModel.ObjectWrapperCharacter.LeftWrapper + joinColumn.LeftColumnName + viewModel.ObjectWrapperCharacter.RightWrapper + "=" + viewModel.ObjectWrapperCharacter.LeftWrapper + joinColumn.RightTableAlias + viewModel.ObjectWrapperCharacter.RightWrapper + "." + viewModel.ObjectWrapperCharacter.LeftWrapper + joinColumn.RightColumnName + viewModel.ObjectWrapperCharacter.RightWrapper;
                    }
                }
                // The clause is added after the controlling tables, in the order of
                // ViewDependentTableList, because a JOIN must follow the tables it refers to.
                tableDetails.Add(dependentDetail);
            }

            //Get conditions
            foreach (var viewCondition in viewModel.ViewConditionsList)
            {
                // A CustomCondition, when present, takes the place of the qualified column
                // reference. A trailing space is appended in both cases because operator text is
                // concatenated directly after it.
                string columnName = !string.IsNullOrEmpty(viewCondition.CustomCondition) ? viewCondition.CustomCondition + " " : viewModel.ObjectWrapperCharacter.LeftWrapper + viewCondition.TableAlias + viewModel.ObjectWrapperCharacter.RightWrapper + "." + viewModel.ObjectWrapperCharacter.LeftWrapper + viewCondition.ColumnName + viewModel.ObjectWrapperCharacter.RightWrapper + " ";
                string conditionDetail;
                //string數值型態集合
                List<string> dataType = new List<string> { "int", "float", "money", "numeric", "decimal", "real" };

                var leftWrapper = viewModel.ObjectWrapperCharacter.LeftWrapper;
                var rightWrapper = viewModel.ObjectWrapperCharacter.RightWrapper;
                // When function arguments exist, they are processed with the wrappers and
                // substituted into SyntaxTemplate; in the branches below, the resulting template
                // replaces columnName as the left side of the predicate whenever FunctionArgs is
                // set and has arguments.
                var functionArgValue = (viewCondition.FunctionArgs?.Args != null ? ProcessViewFunctionArguments(viewCondition.FunctionArgs.Args, leftWrapper, rightWrapper) : new List<string>());
                var syntaxTemplate = (viewCondition.FunctionArgs != null && functionArgValue.Any() ? ReplaceTemplateFunctionParamPlaceholders(viewCondition.FunctionArgs.SyntaxTemplate, functionArgValue) : string.Empty);

                //Check if is date if empty
                if (string.IsNullOrEmpty(viewCondition.IsDataType) && !string.IsNullOrEmpty(viewCondition.NewColumnDataType))
                {
                    // A missing IsDataType is filled from the lower-cased NewColumnDataType and
                    // stored back on the condition, so the time-type checks below see the new
                    // column's type.
                    viewCondition.IsDataType = viewCondition.NewColumnDataType.ToLower();
                }

                // ConditionType is matched by case-sensitive string equality against enum
                // descriptions, and ConditionTypeDesc supplies the operator text. List conditions
                // place FromValue inside parentheses: (column op(values)).
                if (viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) || viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                {
                    if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                    {
                        // The template is followed directly by the operator text with no
                        // separator, so any spacing comes from the template or ConditionTypeDesc.
                        conditionDetail = string.Format("({0}{1}({2}))", syntaxTemplate, viewCondition.ConditionTypeDesc, viewCondition.FromValue);
                    }
                    else
                    {
                        string newFromValue = viewCondition.FromValue;
                        conditionDetail = "(" + columnName + viewCondition.ConditionTypeDesc + "("+ newFromValue + "))";
                    }
                }
                else if (viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                {
                    // Null checks append FromValue after a single space, giving (column op value).
                    if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                    {
                        conditionDetail = string.Format("({0}{1} {2})", syntaxTemplate, viewCondition.ConditionTypeDesc, viewCondition.FromValue);
                    }
                    else
                    {
                        conditionDetail = "(" + columnName + viewCondition.ConditionTypeDesc + " " + viewCondition.FromValue + ")";
                    }
                }
                else if (viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                {
                    // For time-type columns, a range spans whole days. Both values have single
                    // quotes and whitespace stripped and must match MM/dd/yyyy exactly, otherwise
                    // ParseExact throws a FormatException and no SQL is returned.
                    if (IsPostgreSqlTimeType(viewCondition.IsDataType))
                    {
                        //Postgresql datetime filter
                        DateTime tempFromDateTime = DateTime.ParseExact(viewCondition.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);

                        // DateTimeRounding is parsed as a TimeSpan and added to midnight of the
                        // end date, moving the upper bound to late in that day so rows with a time
                        // of day on the last date still match.
                        var toDateTimeRounding = TimeSpan.Parse(DateTimeRounding);

                        //Add 23:59:59.997 at the end of the day
                        DateTime tempToDateTimeRounding = DateTime.ParseExact(viewCondition.ToValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture).Date.Add(toDateTimeRounding);

                        // The lower bound keeps midnight and is written to whole seconds; the
                        // upper bound carries milliseconds so the added rounding keeps its
                        // fraction.
                        var formattedDateTimeValueFrom = tempFromDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        var formattedDateTimeValueTo = tempToDateTimeRounding.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            // The bounds are quoted here, because the formatted values are bare
                            // text.
                            conditionDetail = string.Format("({0} BETWEEN '{1}' AND '{2}')", syntaxTemplate, formattedDateTimeValueFrom, formattedDateTimeValueTo);
                        }
                        else
                        {
                            conditionDetail = string.Format("({0} BETWEEN '{1}' AND '{2}')", columnName, formattedDateTimeValueFrom, formattedDateTimeValueTo);
                        }
                    }
                    else
                    {
                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            // For other types the values are inserted as given, so callers must
                            // supply their own quoting; the template is followed directly by
                            // BETWEEN, while columnName brings its own trailing space.
                            conditionDetail = string.Format("({0}BETWEEN {1} AND {2})", syntaxTemplate, viewCondition.FromValue, viewCondition.ToValue);
                        }
                        else
                        {
                            conditionDetail = "(" + columnName + "BETWEEN " + viewCondition.FromValue + " AND " + viewCondition.ToValue + ")";
                        }
                    }
                }
                else if (viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.Contains)) ||
                    viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotContain)) ||
                    viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.BeginsWith)) ||
                    viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotBeginWith)) ||
                    viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.EndsWith)) ||
                    viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.DoesNotEndWith)))
                {
                    if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                    {
                        // The operator text is cleaned by CleanConditionTypeView, then every
                        // occurrence of the word Value in it is replaced by FromValue, so the
                        // pattern in ConditionTypeDesc decides where the value lands.
                        string cleanedCondition = CleanConditionTypeView(viewCondition.ConditionTypeDesc);
                        string modifiedCondition = cleanedCondition.Replace("Value", viewCondition.FromValue);
                        conditionDetail = string.Format("({0}{1})", syntaxTemplate, modifiedCondition);
                    }
                    else
                    {
                        string cleanedCondition = CleanConditionTypeView(viewCondition.ConditionTypeDesc);
                        string modifiedCondition = cleanedCondition.Replace("Value", viewCondition.FromValue);
                        // No space is added here; the space after columnName separates the column
                        // from the cleaned pattern.
                        conditionDetail = "(" + columnName + modifiedCondition + ")";
                    }



                }
                else if (viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)))
                {
                    // Equality on a time type is turned into a whole-day BETWEEN: both bounds come
                    // from FromValue, the lower at midnight and the upper moved by
                    // DateTimeRounding.
                    if (IsPostgreSqlTimeType(viewCondition.IsDataType))
                    {
                        //Postgresql datetime filter
                        DateTime tempFromDateTime = DateTime.ParseExact(viewCondition.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);

                        // The same FromValue is parsed a second time for the upper bound; ToValue
                        // plays no part in equality.
                        DateTime tempToDateTime = DateTime.ParseExact(viewCondition.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        var toDateTimeRounding = TimeSpan.Parse(DateTimeRounding);

                        //Add 23:59:59.997 at the end of the day
                        DateTime tempToDateTimeRounding = tempToDateTime.Date.Add(toDateTimeRounding);

                        var formattedDateTimeValueFrom = tempFromDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        var formattedDateTimeValueTo = tempToDateTimeRounding.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            conditionDetail = string.Format("({0} BETWEEN '{1}' AND '{2}')", syntaxTemplate, formattedDateTimeValueFrom, formattedDateTimeValueTo);
                        }
                        else
                        {
                            conditionDetail = string.Format("({0} BETWEEN '{1}' AND '{2}')", columnName, formattedDateTimeValueFrom, formattedDateTimeValueTo);
                        }
                    }
                    else
                    {
                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            conditionDetail = string.Format("({0}{1}{2})", syntaxTemplate, viewCondition.ConditionTypeDesc, viewCondition.FromValue);
                        }
                        else
                        {
                            conditionDetail = "(" + columnName + viewCondition.ConditionTypeDesc + viewCondition.FromValue + ")";
                        }
                    }
                }
                else if (viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNotEqualTo)))
                {
                    // Inequality on a time type mirrors the equality case with NOT BETWEEN,
                    // excluding every row that falls on that day.
                    if (IsPostgreSqlTimeType(viewCondition.IsDataType))
                    {
                        //Postgresql datetime filter
                        DateTime tempFromDateTime = DateTime.ParseExact(viewCondition.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);

                        DateTime tempToDateTime = DateTime.ParseExact(viewCondition.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);
                        var toDateTimeRounding = TimeSpan.Parse(DateTimeRounding);

                        //Add 23:59:59.997 at the end of the day
                        DateTime tempToDateTimeRounding = tempToDateTime.Date.Add(toDateTimeRounding);

                        var formattedDateTimeValueFrom = tempFromDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        var formattedDateTimeValueTo = tempToDateTimeRounding.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            conditionDetail = string.Format("({0} NOT BETWEEN '{1}' AND '{2}')", syntaxTemplate, formattedDateTimeValueFrom, formattedDateTimeValueTo);
                        }
                        else
                        {
                            conditionDetail = string.Format("({0} NOT BETWEEN '{1}' AND '{2}')", columnName, formattedDateTimeValueFrom, formattedDateTimeValueTo);
                        }
                    }
                    else
                    {
                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            conditionDetail = string.Format("({0}{1}{2})", syntaxTemplate, viewCondition.ConditionTypeDesc, viewCondition.FromValue);
                        }
                        else
                        {
                            conditionDetail = "(" + columnName + viewCondition.ConditionTypeDesc + viewCondition.FromValue + ")";
                        }
                    }
                }
                else if (viewCondition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThanOrEqualTo)))
                {
                    // Less than or equal on a time type compares against the end-of-day value, so
                    // rows anywhere on the FromValue day qualify; no lower bound is computed.
                    if (IsPostgreSqlTimeType(viewCondition.IsDataType))
                    {
                        //Postgresql datetime filter
                        DateTime tempToDateTime = DateTime.ParseExact(viewCondition.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);

                        var toDateTimeRounding = TimeSpan.Parse(DateTimeRounding);


                        //Add 23:59:59.997 at the end of the day
                        DateTime tempToDateTimeRounding = tempToDateTime.Date.Add(toDateTimeRounding);

                        // Only the upper value is formatted, with milliseconds so the rounding
                        // fraction is kept.
                        var formattedDateTimeValueTo = tempToDateTimeRounding.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            conditionDetail = string.Format("({0} {1} '{2}')", syntaxTemplate, viewCondition.ConditionTypeDesc, formattedDateTimeValueTo);
                        }
                        else
                        {
                            conditionDetail = string.Format("({0} {1} '{2}')", columnName, viewCondition.ConditionTypeDesc, formattedDateTimeValueTo);
                        }
                    }
                    else
                    {
                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            conditionDetail = string.Format("({0}{1}{2})", syntaxTemplate, viewCondition.ConditionTypeDesc, viewCondition.FromValue);
                        }
                        else
                        {
                            conditionDetail = "(" + columnName + viewCondition.ConditionTypeDesc + viewCondition.FromValue + ")";
                        }
                    }
                }
                else
                {
                    // Every remaining condition type on a time type compares against midnight of
                    // FromValue, written with a .000 millisecond part, using ConditionTypeDesc as
                    // the operator.
                    if (IsPostgreSqlTimeType(viewCondition.IsDataType))
                    {
                        //Postgresql datetime filter
                        DateTime tempFromDateTime = DateTime.ParseExact(viewCondition.FromValue.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture);

                        var formattedDateTimeValueFrom = tempFromDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");

                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            conditionDetail = string.Format("({0} {1} '{2}')", syntaxTemplate, viewCondition.ConditionTypeDesc, formattedDateTimeValueFrom);
                        }
                        else
                        {
                            conditionDetail = string.Format("({0} {1} '{2}')", columnName, viewCondition.ConditionTypeDesc, formattedDateTimeValueFrom);
                        }
                    }
                    else
                    {
                        if (viewCondition.FunctionArgs != null && viewCondition.FunctionArgs.Args.Any())
                        {
                            // Non-time fallback: template or column, operator text and FromValue
                            // are concatenated with no added spaces.
                            conditionDetail = string.Format("({0}{1}{2})", syntaxTemplate, viewCondition.ConditionTypeDesc, viewCondition.FromValue);
                        }
                        else
                        {
                            conditionDetail = "(" + columnName + viewCondition.ConditionTypeDesc + viewCondition.FromValue + ")";
                        }
                    }
                }

                // Routing follows CustomCondition alone: such predicates refer to view output
                // names, so they go to the outer filter, while all others go into the inner WHERE.
                if (!string.IsNullOrEmpty(viewCondition.CustomCondition))
                {
                    customConditionDetails.Add(conditionDetail);
                }
                else
                {
                    conditionDetails.Add(conditionDetail);
                }
            }

            string generatedSQL = "";
            // The header comes from the created-view segment and ends with AS on its own line, so
            // the SELECT text is appended right after it.
            string createdViewSegment = GeneratePostgreSQLCreatedViewSegment(viewModel);
            string columns = string.Join(",\r\n", columnDetails);
            string fromTables = string.Join("\r\n", tableDetails);
            // Plain predicates are joined with line break plus AND; each is already parenthesised,
            // so operator precedence between them is kept.
            string whereTableConditions = string.Join("\r\nAND ", conditionDetails);

            // With custom conditions, the inner query becomes a derived table named "TempTable"
            // with fixed double quotes, whatever the wrappers are, and the custom predicates
            // filter its output columns in an outer WHERE.
            if (customConditionDetails.Count > 0)
            {
                string havingTableConditions = string.Join("\r\nAND ", customConditionDetails);

                // The inner WHERE is written only when plain predicates exist, so no empty WHERE
                // keyword is emitted.
                if (conditionDetails.Count > 0)
                {
                    generatedSQL = createdViewSegment + "\r\nSELECT * FROM ( " +
                                       "SELECT " + columns + "\r\n" +
                                       "FROM " + fromTables + "\r\n" +
                                       "WHERE " + whereTableConditions +
                                       ") AS \"TempTable\" WHERE " + havingTableConditions;
                                       
                }
                else
                {
                    generatedSQL = createdViewSegment + "\r\nSELECT * FROM ( " +
                                      "SELECT " + columns + "\r\n" +
                                      "FROM " + fromTables +
                                      ") AS \"TempTable\" WHERE " + havingTableConditions;
                }
            }
            else
            {
                // Without custom conditions, a single SELECT is produced, with WHERE only when
                // plain predicates exist.
                if (conditionDetails.Count > 0)
                {
                    generatedSQL = createdViewSegment + "\r\nSELECT " + columns + "\r\n" +
                                  "FROM " + fromTables + "\r\n" +
                                  "WHERE " + whereTableConditions;
                }
                else
                {
                    generatedSQL = createdViewSegment + "\r\nSELECT " + columns + "\r\n" +
                                  "FROM " + fromTables;
                }
            }

            // The returned statement has no terminating semicolon.
            return generatedSQL;
        }

        /// <summary>
        /// Generate the dropped view SQL
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public static string GeneratePostgreSQLDroppedViewSegment(Models.DataControllerModels.GetCreatedViewDetailViewModel viewModel)
        {
            // Builds a DROP VIEW IF EXISTS for the public schema: the comment line gets SQLName as
            // is, and the double-quoted identifier gets SQLName with single quotes doubled.
            string droppedViewSegment = "/* Delete view {0} */ \r\n DROP VIEW IF EXISTS \"public\".\"{1}\";\r\n";
            string dropViewSegment = string.Format(droppedViewSegment, viewModel.SQLName, viewModel.SQLName.Replace("'", "''"));
            return dropViewSegment;
        }


        /// <summary>
        /// Generate the created view SQL
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public static string GeneratePostgreSQLCreatedViewSegment(Models.DataControllerModels.GetCreatedViewDetailViewModel viewModel)
        {
            // The header lists CreatedBy, the current local time, ViewName as the view name and
            // the current year. SQLName, not ViewName, becomes the double-quoted view identifier
            // in the public schema, and the text ends with AS so the SELECT can follow directly.
            string createdViewSegment = "-- ===============================================\r\n-- Created or Updated by: {2}\r\n-- Created on: {3}\r\n-- View Name: {1}\r\n-- Copyright (c) {4} Seldaren LLC. All rights reserved.\r\n-- ===============================================\r\nCREATE VIEW \"public\".\"{0}\"\r\n \r\nAS\r\n";
            createdViewSegment = string.Format(createdViewSegment, viewModel.SQLName, viewModel.ViewName, viewModel.CreatedBy, DateTime.Now, DateTime.Now.Year);
            return createdViewSegment;
        }
    }
}
