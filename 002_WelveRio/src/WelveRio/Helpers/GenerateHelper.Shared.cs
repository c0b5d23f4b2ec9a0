/*
 * Builds the SQL text for generated objects: comment headers with CREATE statements, guarded DROP
 * statements for stored procedures, PostgreSQL functions and views, and whole CREATE VIEW scripts
 * for SQL Server and MySQL. GenerateMSSQLView and GenerateMySQLView pick the prefix that points
 * tables at the client database and the view header, then GenerateView assembles the select list,
 * the FROM and JOIN clauses and the WHERE clauses, the last through GenerateViewCondition.
 * Function columns go through ProcessViewFunctionArguments and
 * ReplaceTemplateFunctionParamPlaceholders, and constants through FormatConstantBasedOnDataType.
 * AddSchemaToAllTables reads the shared static ConnectionSQLModel.DBSystem to choose its dialect,
 * and the header segments stamp the current local time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Helpers
{
    // The shared part of GenerateHelper: the members the MSSQL/MySQL/PostgreSQL query and view pieces call.
    public partial class GenerateHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(GenerateHelper));

        // Time added to a date to reach the end of that day (datetime keeps 3 ms steps; smalldatetime has minutes).
        private const string DateTimeRounding = " 23:59:59.997";
        private const string SmallDateTimeRounding = " 23:59";

        /// <summary>
        /// These are matched as prefixes of the lower-cased type, so "numeric(18,2)" matches
        /// "numeric" and "integer" also matches "int".
        /// </summary>
        private static readonly string[] NumericDataTypes = { "int", "bigint", "smallint", "tinyint", "integer", "float", "double", "money", "smallmoney", "numeric", "decimal", "real", "bit", "boolean" };

        /// <summary>
        /// Format a condition value for the dynamic SQL of a generated query: numbers stay bare, other values become quoted literals (quotes doubled).
        /// </summary>
        private static string FormatConstantBasedOnDataType(string value, string dataType)
        {
            // A missing value becomes the bare SQL keyword NULL, whatever the type.
            if (value == null)
            {
                return "NULL";
            }
            string trimmed = value.Trim();
            string type = (dataType ?? string.Empty).ToLower();
            // The number check strips surrounding quotes first, so "'42'" for an int column comes
            // out as 42. A value that does not parse, such as "abc" for an int column or "true"
            // for a bit column, falls through to the quoted forms below.
            if (NumericDataTypes.Any(t => type.StartsWith(t)) && decimal.TryParse(trimmed.Trim('\''), NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                return trimmed.Trim('\'');
            }
            if (trimmed.StartsWith("'"))
            {
                // A value already written with its quotes has every quote doubled, the outer ones
                // included: 'ab' becomes ''ab'', which reads back as 'ab' once the dynamic SQL
                // string is unescaped.
                return trimmed.Replace("'", "''");
            }
            // Unquoted text gets doubled outer quotes and quadrupled inner ones, one level of
            // escaping for the literal and one for the dynamic string: it's becomes ''it''''s'',
            // which the dynamic SQL reads as 'it''s'.
            return "''" + trimmed.Replace("'", "''''") + "''";
        }

        /// <summary>
        /// True for the PostgreSQL date and time types whose filter values are dates (MM/dd/yyyy).
        /// </summary>
        private static bool IsPostgreSqlTimeType(string dataType)
        {
            // A null or empty type is never a time type.
            if (string.IsNullOrEmpty(dataType))
            {
                return false;
            }
            string type = dataType.ToLower().Trim();
            // The prefix match on timestamp also covers "timestamp with time zone" and
            // "timestamptz". A bare "time" and "interval" are not included.
            return type == "date" || type == "datetime" || type.StartsWith("timestamp");
        }

        /// <summary>
        /// Make a parameter/variable name from a column name: letters, digits and underscores only, not starting with a digit.
        /// </summary>
        private static string MakeValidParameterName(string name)
        {
            // Each character outside A-Z, a-z, 0-9 and underscore becomes one underscore, so "1st
            // Qty-Net" becomes "1st_Qty_Net" and then, because of the leading digit,
            // "_1st_Qty_Net". A null name gives an empty string.
            string valid = Regex.Replace(name ?? string.Empty, @"[^A-Za-z0-9_]", "_");
            return valid.Length > 0 && char.IsDigit(valid[0]) ? "_" + valid : valid;
        }

        /// <summary>
        /// Prefix the tables an epilogue names (after FROM, JOIN, UPDATE, INTO) with the client database, since the procedure lives in EQQuery.
        /// </summary>
        private static string AddSchemaToAllTables(string epilogue, string catalog)
        {
            // When there is nothing to rewrite or no database to point at, the epilogue comes back
            // unchanged.
            if (string.IsNullOrEmpty(epilogue) || string.IsNullOrEmpty(catalog))
            {
                return epilogue;
            }
            // SQL Server uses the database..table form (the default schema), PostgreSQL uses a
            // schema named after the catalog with _FDW appended, and any other system gets MySQL
            // backticks.
            string prefix = ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL ? "[" + catalog + "].."
                : ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL ? "\"" + catalog + "_FDW\"."
                : "`" + catalog + "`.";
            // Only bare one-part names after the keyword are prefixed. The lookaheads skip names
            // starting with @, # or ( (variables, temp tables, subqueries), names followed by a
            // dot (already qualified) and names followed by ( (function calls), and they require
            // that the whole identifier was taken. With SQL Server and catalog Sales, "UPDATE
            // Orders SET" becomes "UPDATE [Sales]..Orders SET", while "FROM dbo.Orders" is left
            // alone. Keywords match in any case.
            return Regex.Replace(epilogue, @"\b(FROM|JOIN|UPDATE|INTO)(\s+)(?![@#(])([\[`""]?[A-Za-z_][\w$]*[\]`""]?)(?!\s*\.|[\w\]`""]|\()",
                m => m.Groups[1].Value + m.Groups[2].Value + prefix + m.Groups[3].Value, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Arguments of a function applied in a query: columns of the view (wrapped), constants as literals for the dynamic SQL.
        /// </summary>
        private static List<string> ProcessQueryFunctionArguments(List<ParameterQueryInfoFunction> args, string leftWrapper, string rightWrapper)
        {
            // Arguments are sorted by ParameterOrder so their positions line up with the
            // template's {0}, {1}, ... A column is written as a bare wrapped name, without a table
            // alias. Constants keep the doubled quotes that the dynamic SQL needs.
            return args.OrderBy(a => a.ParameterOrder)
                .Select(a => a.ParameterType == "Constant"
                    ? FormatConstantBasedOnDataType(a.ConstantValue?.ToString(), a.DataType)
                    : leftWrapper + a.ColumnName + rightWrapper)
                .ToList();
        }

        /// <summary>
        /// Arguments of a function applied in a view: table columns (alias.column, wrapped), constants as plain SQL literals.
        /// </summary>
        private static List<string> ProcessViewFunctionArguments(List<ParameterViewInfoFunction> args, string leftWrapper, string rightWrapper)
        {
            // Constants are formatted as for dynamic SQL and then each pair of quotes is folded
            // back into one: "abc" gives ''abc'' and then 'abc', and "it's" gives ''it''''s'' and
            // then 'it''s', a plain literal. Columns are qualified with their wrapped table alias.
            return args.OrderBy(a => a.ParameterOrder)
                .Select(a => a.ParameterType == "Constant"
                    ? FormatConstantBasedOnDataType(a.ConstantValue?.ToString(), a.DataType).Replace("''", "'")
                    : leftWrapper + a.TableAlias + rightWrapper + "." + leftWrapper + a.ColumnName + rightWrapper)
                .ToList();
        }

        /// <summary>
        /// Put the arguments into a function's syntax template, whose placeholders are {0}, {1}, ...
        /// </summary>
        private static string ReplaceTemplateFunctionParamPlaceholders(string syntaxTemplate, List<string> args)
        {
            // A function with no template yields an empty string, not the raw column.
            if (string.IsNullOrEmpty(syntaxTemplate))
            {
                return string.Empty;
            }
            return Regex.Replace(syntaxTemplate, @"\{(\d+)\}", m =>
            {
                // The pattern \d+ guarantees digits, but a run of digits too long for an int would
                // make int.Parse throw.
                int index = int.Parse(m.Groups[1].Value);
                // A placeholder with no matching argument stays as written. "LEFT({0}, {1})" with
                // the arguments [c].[Name] and 3 becomes "LEFT([c].[Name], 3)", but with only the
                // first argument the {1} stays in the text.
                return index < args.Count ? args[index] : m.Value;
            });
        }

        /// <summary>
        /// A view condition's text for PostgreSQL: string concatenation with + becomes ||.
        /// </summary>
        private static string CleanConditionTypeView(string conditionTypeDesc)
        {
            // The spaces around each + are swallowed, so "Value + '%'" becomes "Value || '%'". A
            // null condition gives an empty string.
            return Regex.Replace(conditionTypeDesc ?? string.Empty, @"\s*\+\s*", " || ");
        }

        /// <summary>
        /// Read an epilogue that opens an application page: a first line OpenApplicationPage, then Key=Value lines
        /// (ApplicationURL, ApplicationURLFallback, PageName, RecordSource, PrimaryKeyName). Any other epilogue is SQL.
        /// </summary>
        public static EpilogueBreakDownViewModel BreakDownEpilogue(string epilogue)
        {
            // Blank epilogues and ordinary SQL epilogues get this default model back, with
            // IsOpenApplicationPage false and every field unset.
            EpilogueBreakDownViewModel result = new EpilogueBreakDownViewModel();
            if (string.IsNullOrWhiteSpace(epilogue))
            {
                return result;
            }
            // Semicolons split like line breaks, so "OpenApplicationPage; PageName=Orders" works
            // on one line, and no value can hold a semicolon. Blank pieces are dropped, so the
            // list is never empty here.
            List<string> lines = epilogue.Split(new[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
            // The marker must be the first non-blank piece, compared without regard to case.
            if (!lines.First().Equals("OpenApplicationPage", StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            result.IsOpenApplicationPage = true;
            foreach (string line in lines.Skip(1))
            {
                int equal = line.IndexOf('=');
                // Pieces with no '=' or starting with '=' are skipped.
                if (equal <= 0) continue;
                string key = line.Substring(0, equal).Trim();
                // Only the first '=' splits the piece, so a value may itself contain '='. Keys not
                // listed below are ignored, and a repeated key keeps its last value.
                string value = line.Substring(equal + 1).Trim();
                if (key.Equals("ApplicationURL", StringComparison.OrdinalIgnoreCase)) result.ApplicationURL = value;
                else if (key.Equals("ApplicationURLFallback", StringComparison.OrdinalIgnoreCase)) result.ApplicationURLFallback = value;
                else if (key.Equals("PageName", StringComparison.OrdinalIgnoreCase)) result.PageName = value;
                else if (key.Equals("RecordSource", StringComparison.OrdinalIgnoreCase)) result.RecordSource = value;
                else if (key.Equals("PrimaryKeyName", StringComparison.OrdinalIgnoreCase)) result.PrimaryKeyName = value;
            }
            return result;
        }

        #region Query segments
        private static string GenerateMSSQLCreatedQuerySegment(GetCreatedQueryDetailViewModel queryModel)
        {
            // The placeholders are: {0} the procedure name, {1} the query name shown in the
            // header, {2} the creator, {3} the local time of generation, {4} the current year and
            // {5} the schema. The text stops after the CREATE PROCEDURE line.
            string createdProcedureSegment = "-- ===============================================\r\n-- Created or Updated by: {2}\r\n-- Created on: {3}\r\n-- QQ Name: {1}\r\n-- Copyright (c) {4} Seldaren LLC. All rights reserved.\r\n-- ===============================================\r\nCREATE PROCEDURE [{5}].[{0}]\r\n";
            return string.Format(createdProcedureSegment, queryModel.ProcName, queryModel.SQLName, queryModel.CreatedBy, DateTime.Now, DateTime.Now.Year, SchemaOrDefault(queryModel.SQLSchema));
        }

        public static string GenerateMSSQLDroppedQuerySegment(GetCreatedQueryDetailViewModel queryModel)
        {
            string droppedProcedureSegment = "/* Delete procedure {0} */ \r\nIF OBJECT_ID(N'[{2}].[{1}]', N'P') IS NOT NULL DROP PROCEDURE [{2}].[{1}];\r\n";
            // Quotes in the name are doubled because it sits inside the N'...' literal passed to
            // OBJECT_ID. The type N'P' limits the check to procedures, so the DROP runs only when
            // such a procedure exists.
            return string.Format(droppedProcedureSegment, queryModel.ProcName, queryModel.ProcName.Replace("'", "''"), SchemaOrDefault(queryModel.SQLSchema));
        }

        /// <summary>
        /// Sign the procedure with the EQQ certificate so that, running as EQQUser, it may read the client database.
        /// </summary>
        public static string GenerateMSSQLCertificateQuerySegment(GetCreatedQueryDetailViewModel queryModel)
        {
            return string.Format("ADD SIGNATURE TO [{1}].[{0}] BY CERTIFICATE [EQQCertificate];\r\n", queryModel.ProcName, SchemaOrDefault(queryModel.SQLSchema));
        }

        private static string GeneratePostgreSQLCreatedQuerySegment(GetCreatedQueryDetailViewModel queryModel)
        {
            // This is the same header as the procedure's, but the function always goes into the
            // public schema, and the text ends right after the quoted name, with no line break.
            string createdFunctionSegment = "-- ===============================================\r\n-- Created or Updated by: {2}\r\n-- Created on: {3}\r\n-- QQ Name: {1}\r\n-- Copyright (c) {4} Seldaren LLC. All rights reserved.\r\n-- ===============================================\r\nCREATE OR REPLACE FUNCTION public.\"{0}\"";
            return string.Format(createdFunctionSegment, queryModel.ProcName, queryModel.SQLName, queryModel.CreatedBy, DateTime.Now, DateTime.Now.Year);
        }

        public static string GeneratePostgreSQLDroppedQuerySegment(GetCreatedQueryDetailViewModel queryModel)
        {
            string droppedFunctionSegment = "/* Delete function {0} */ \r\n DROP FUNCTION IF EXISTS public.\"{1}\";\r\n";
            // IF EXISTS makes the drop do nothing when the function is absent. Double quotes in
            // the name are doubled for the quoted identifier.
            return string.Format(droppedFunctionSegment, queryModel.ProcName, queryModel.ProcName.Replace("\"", "\"\""));
        }
        #endregion

        #region View segments
        public static string GenerateMSSQLDroppedViewSegment(GetCreatedViewDetailViewModel viewModel)
        {
            string droppedViewSegment = "/* Delete view {0} */ \r\nIF OBJECT_ID(N'[{2}].[{1}]', N'V') IS NOT NULL DROP VIEW [{2}].[{1}];\r\n";
            // This works like the procedure drop, but with N'V', so only a view of that name is
            // dropped.
            return string.Format(droppedViewSegment, viewModel.SQLName, viewModel.SQLName.Replace("'", "''"), SchemaOrDefault(viewModel.SQLSchema));
        }

        public static string GenerateMSSQLCreatedViewSegment(GetCreatedViewDetailViewModel viewModel)
        {
            string createdViewSegment = "-- ===============================================\r\n-- Created or Updated by: {2}\r\n-- Created on: {3}\r\n-- View Name: {1}\r\n-- Copyright (c) {4} Seldaren LLC. All rights reserved.\r\n-- ===============================================\r\nCREATE VIEW [{5}].[{0}]\r\n \r\nAS\r\n";
            // {0} is the technical SQL name and {1} the display name in the header. The text ends
            // with AS and a line break, ready for the SELECT.
            return string.Format(createdViewSegment, viewModel.SQLName, viewModel.ViewName, viewModel.CreatedBy, DateTime.Now, DateTime.Now.Year, SchemaOrDefault(viewModel.SQLSchema));
        }

        public static string GenerateMySQLDroppedViewSegment(GetCreatedViewDetailViewModel viewModel)
        {
            string droppedViewSegment = "/* Delete view {0} */ \r\n DROP VIEW IF EXISTS `eqquery`.`{1}`;\r\n";
            // MySQL views always go into the eqquery database, and backticks in the name are
            // doubled for the backtick-quoted identifier.
            return string.Format(droppedViewSegment, viewModel.SQLName, viewModel.SQLName.Replace("`", "``"));
        }

        public static string GenerateMySQLCreatedViewSegment(GetCreatedViewDetailViewModel viewModel)
        {
            string createdViewSegment = "-- ===============================================\r\n-- Created or Updated by: {2}\r\n-- Created on: {3}\r\n-- View Name: {1}\r\n-- Copyright (c) {4} Seldaren LLC. All rights reserved.\r\n-- ===============================================\r\nCREATE VIEW `eqquery`.`{0}`\r\n \r\nAS\r\n";
            return string.Format(createdViewSegment, viewModel.SQLName, viewModel.ViewName, viewModel.CreatedBy, DateTime.Now, DateTime.Now.Year);
        }

        private static string SchemaOrDefault(string schema)
        {
            // A null or empty schema falls back to dbo.
            return string.IsNullOrEmpty(schema) ? "dbo" : schema;
        }
        #endregion

        #region MSSQL and MySQL views
        public static string GenerateMSSQLView(GetCreatedViewDetailViewModel viewModel)
        {
            // The prefix [catalog].. points each table at the client database's default schema.
            return GenerateView(viewModel, "[" + viewModel.SQLCatalog + "]..", GenerateMSSQLCreatedViewSegment(viewModel));
        }

        public static string GenerateMySQLView(GetCreatedViewDetailViewModel viewModel)
        {
            // The prefix `catalog`. points each table at the client database.
            return GenerateView(viewModel, "`" + viewModel.SQLCatalog + "`.", GenerateMySQLCreatedViewSegment(viewModel));
        }

        /// <summary>
        /// SELECT ... FROM ... WHERE of a created view over the client database's tables (tablePrefix names that database).
        /// Conditions on new (custom) columns filter the outer select, as in the PostgreSQL view.
        /// </summary>
        private static string GenerateView(GetCreatedViewDetailViewModel viewModel, string tablePrefix, string createdViewSegment)
        {
            // l and r are the dialect's identifier quotes, wrapped around every alias and name
            // below.
            string l = viewModel.ObjectWrapperCharacter.LeftWrapper;
            string r = viewModel.ObjectWrapperCharacter.RightWrapper;

            // a new column named in another column's expression stands for its own definition
            Dictionary<string, string> definitions = new Dictionary<string, string>();
            foreach (GetViewColumnListViewModel column in viewModel.ViewSelectedColumnsList.Where(a => !string.IsNullOrEmpty(a.NewColumnName)))
            {
                // A later column with the same new name overwrites the earlier definition.
                // Expressions get parentheses so that operator precedence survives substitution.
                definitions[l + column.NewColumnName + r] = !string.IsNullOrEmpty(column.ColumnName) ? l + column.TableAlias + r + "." + l + column.ColumnName + r
                    : !string.IsNullOrEmpty(column.Expression) ? "(" + column.Expression + ")" : "''";
            }
            Func<string, string> expand = expression =>
            {
                // Each pass replaces every known name once, and passes repeat until nothing
                // changes. They are capped at the number of definitions, so self-referencing or
                // mutually referencing columns cannot loop forever. With Gross defined as
                // [o].[Amount] and Net as ([Gross] - [Tax]), "[Net] * 2" ends as "(([o].[Amount] -
                // [Tax])) * 2".
                for (int pass = 0; pass < definitions.Count; pass++)
                {
                    string before = expression;
                    foreach (KeyValuePair<string, string> definition in definitions)
                    {
                        // The lookbehind leaves alias-qualified names such as [t].[Net] untouched.
                        // $ is doubled because Regex.Replace would otherwise read it as a group
                        // reference.
                        expression = Regex.Replace(expression, @"(?<!\.)" + Regex.Escape(definition.Key), definition.Value.Replace("$", "$$"));
                    }
                    if (before == expression) break;
                }
                return expression;
            };

            List<string> columnDetails = new List<string>();
            // Only columns shown in the output become select items; hidden ones matter only as
            // definitions above.
            foreach (GetViewColumnListViewModel column in viewModel.ViewSelectedColumnsList.Where(a => a.DisplayOnOutput))
            {
                string source = !string.IsNullOrEmpty(column.ColumnName) ? l + column.TableAlias + r + "." + l + column.ColumnName + r
                    : !string.IsNullOrEmpty(column.Expression) ? expand(column.Expression) : "''";
                // A function template replaces the column source entirely, because the template's
                // own arguments name the columns.
                if (column.FunctionArgs?.Args != null && column.FunctionArgs.Args.Any())
                {
                    source = ReplaceTemplateFunctionParamPlaceholders(column.FunctionArgs.SyntaxTemplate, ProcessViewFunctionArguments(column.FunctionArgs.Args, l, r));
                }
                columnDetails.Add(string.IsNullOrEmpty(column.NewColumnName) ? source : source + " AS " + l + column.NewColumnName + r);
            }

            // Controlling tables come first, each prefixed with the client database and given its
            // alias.
            List<string> tableDetails = viewModel.ViewControllingTableList.Select(a => tablePrefix + l + a.TableName + r + " AS " + l + a.TableAlias + r).ToList();
            foreach (GetViewTableListViewModel dependentTable in viewModel.ViewDependentTableList)
            {
                // When both join clause texts are set they are used verbatim. Otherwise the ON
                // term is built from the two alias.column pairs, for example
                // [o].[CustomerId]=[c].[Id].
                List<string> onClauses = dependentTable.JoinColumn.Select(a => !string.IsNullOrEmpty(a.LeftJoinClause) && !string.IsNullOrEmpty(a.RightJoinClause)
                    ? a.LeftJoinClause + "=" + a.RightJoinClause
                    : l + a.LeftTableAlias + r + "." + l + a.LeftColumnName + r + "=" + l + a.RightTableAlias + r + "." + l + a.RightColumnName + r).ToList();
                // A dependent table with no join columns is not added at all. Otherwise the first
                // join column's JoinType applies to the whole table, and its ON terms are joined
                // with AND.
                if (onClauses.Count > 0)
                {
                    tableDetails.Add(dependentTable.JoinColumn[0].JoinType + " " + tablePrefix + l + dependentTable.TableName + r + " AS " + l + dependentTable.TableAlias + r + " ON " + string.Join(" AND ", onClauses));
                }
            }

            List<string> conditionDetails = new List<string>();
            List<string> customConditionDetails = new List<string>();
            foreach (GetViewConditionListViewModel condition in viewModel.ViewConditionsList)
            {
                // The subject ends with a space because the operator text is appended directly
                // after it.
                string subject = !string.IsNullOrEmpty(condition.CustomCondition) ? condition.CustomCondition + " "
                    : l + condition.TableAlias + r + "." + l + condition.ColumnName + r + " ";
                if (condition.FunctionArgs?.Args != null && condition.FunctionArgs.Args.Any())
                {
                    subject = ReplaceTemplateFunctionParamPlaceholders(condition.FunctionArgs.SyntaxTemplate, ProcessViewFunctionArguments(condition.FunctionArgs.Args, l, r)) + " ";
                }
                // IsDataType wins when it is set, and NewColumnDataType covers conditions on
                // custom columns. A null type becomes empty, so the date checks simply fail.
                string dataType = (string.IsNullOrEmpty(condition.IsDataType) ? condition.NewColumnDataType : condition.IsDataType) ?? string.Empty;
                (!string.IsNullOrEmpty(condition.CustomCondition) ? customConditionDetails : conditionDetails)
                    .Add(GenerateViewCondition(condition, subject, dataType.ToLower()));
            }

            // Ordinary conditions form the inner WHERE, joined with AND.
            string select = "SELECT " + string.Join(",\r\n", columnDetails) + "\r\nFROM " + string.Join("\r\n", tableDetails)
                + (conditionDetails.Count > 0 ? "\r\nWHERE " + string.Join("\r\nAND ", conditionDetails) : string.Empty);
            if (customConditionDetails.Count > 0)
            {
                // Custom conditions can name the new column aliases, which exist only after the
                // select. So the select is wrapped as TempTable and these conditions filter it
                // from outside: SELECT * FROM ( SELECT ... ) AS [TempTable] WHERE (...).
                select = "SELECT * FROM ( " + select + ") AS " + l + "TempTable" + r + " WHERE " + string.Join("\r\nAND ", customConditionDetails);
            }
            // The header segment, which ends in AS, comes first, then the select.
            return createdViewSegment + "\r\n" + select;
        }

        private static string GenerateViewCondition(GetViewConditionListViewModel condition, string subject, string dataType)
        {
            string operation = condition.ConditionTypeDesc;
            // Any type containing date or timestamp counts, so date, datetime, smalldatetime,
            // datetime2 and timestamp all take the day-range branches.
            bool isDate = dataType.Contains("date") || dataType.Contains("timestamp");
            // Filter dates arrive as MM/dd/yyyy, quoted or not; any other format makes ParseExact
            // throw and stops the generation. The start of the day is written as 'yyyy-MM-dd
            // 00:00:00'.
            Func<string, string> dayStart = value => "'" + DateTime.ParseExact(value.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss") + "'";
            // The end of the day adds a rounding constant: 23:59:59.997 for datetime and
            // 23:59:00.000 for smalldatetime. The smalldatetime name also contains "datetime", so
            // the smalldatetime test must decide.
            Func<string, string> dayEnd = value => "'" + DateTime.ParseExact(value.Trim('\'').Trim(), "MM/dd/yyyy", CultureInfo.InvariantCulture).Date.Add(TimeSpan.Parse(dataType.Contains("smalldatetime") ? SmallDateTimeRounding : DateTimeRounding)).ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";

            // Branch order matters: list, null and range types are handled before any
            // operation-text or date handling.
            if (condition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) || condition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
            {
                // FromValue goes in raw inside the parentheses as the list, for example 1, 2, 3.
                return "(" + subject + operation + "(" + condition.FromValue + "))";
            }
            if (condition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
            {
                return "(" + subject + operation + " " + condition.FromValue + ")";
            }
            if (condition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
            {
                // Date ranges run from the start of the From day to the end of the To day, so the
                // whole last day is included. Other types use the raw values.
                return isDate ? "(" + subject + "BETWEEN " + dayStart(condition.FromValue) + " AND " + dayEnd(condition.ToValue) + ")"
                    : "(" + subject + "BETWEEN " + condition.FromValue + " AND " + condition.ToValue + ")";
            }
            if (operation.Contains("Value"))
            {
                // An operation containing the word Value is a template in which every Value is
                // replaced by FromValue: LIKE '%Value%' with abc gives LIKE '%abc%'. This check
                // comes before any date handling.
                return "(" + subject + operation.Replace("Value", condition.FromValue) + ")";
            }
            if (isDate && condition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsEqualTo)))
            {
                // A date equal to a day matches any time within that day.
                return "(" + subject + "BETWEEN " + dayStart(condition.FromValue) + " AND " + dayEnd(condition.FromValue) + ")";
            }
            if (isDate && condition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNotEqualTo)))
            {
                return "(" + subject + "NOT BETWEEN " + dayStart(condition.FromValue) + " AND " + dayEnd(condition.FromValue) + ")";
            }
            if (isDate)
            {
                // Of the remaining date operators, only <= compares against the day's end, so that
                // the whole day counts. The others compare against midnight at the start of the
                // day.
                bool toDayEnd = condition.ConditionType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsLessThanOrEqualTo));
                return "(" + subject + operation + " " + (toDayEnd ? dayEnd(condition.FromValue) : dayStart(condition.FromValue)) + ")";
            }
            // Non-date values are appended raw right after the operation text, with no space
            // added.
            return "(" + subject + operation + condition.FromValue + ")";
        }
        #endregion
    }
}
