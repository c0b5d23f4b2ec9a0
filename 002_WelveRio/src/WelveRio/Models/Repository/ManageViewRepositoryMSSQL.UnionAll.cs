/*
 * Works out which databases a view script refers to, picks unique names for cloned views, compares
 * column sets across views, and builds the T-SQL that stacks several views with UNION or UNION
 * ALL. GetDatabaseNames scans raw SQL text with regular expressions rather than a parser. The
 * union builder works out one shared column list first, so that each SELECT branch returns the
 * same columns in the same order. Each database lookup opens its own short-lived context from
 * _sQLServerEQQDbContext.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using MySql.Data.MySqlClient;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WelveRio.Helpers;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL: ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns the distinct database prefixes found after FROM and JOIN in a script, or null
        /// when neither keyword is followed by a dotted prefix.
        /// </summary>
        private List<string> GetDatabaseNames(string source)
        {
            Regex databaseNameFromRegEx = null;
            Regex databaseNameJoinRegEx = null;

            MatchCollection databaseNameFromRegExResult = null;
            MatchCollection databaseNameJoinRegExResult = null;

            // The lazy groups capture the first two dot-terminated parts after the keyword. For
            // "FROM [Sales].[dbo].Orders", database is "[Sales]." and schema is "[dbo].".
            databaseNameFromRegEx = new Regex(@"FROM (?<database>\[?.+?[\w]?\]?\.)(?<schema>\[?.+?\w]?\]?\.)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            databaseNameJoinRegEx = new Regex(@"JOIN (?<database>\[?.+?[\w]?\]?\.)(?<schema>\[?.+?\w]?\]?\.)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            databaseNameFromRegExResult = databaseNameFromRegEx.Matches(source);
            databaseNameJoinRegExResult = databaseNameJoinRegEx.Matches(source);

            // There is one slot per match, FROM matches first and JOIN matches after them; skipped
            // matches leave their slot null.
            string[] dbArray = new string[databaseNameFromRegExResult.Count + databaseNameJoinRegExResult.Count];

            if (databaseNameFromRegExResult.Count > 0 || databaseNameJoinRegExResult.Count > 0)
            {
                for (int outerFrom = 0; outerFrom < databaseNameFromRegExResult.Count; outerFrom++)
                {
                    //** check if it commented. Do not add to dbArray
                    if (!databaseNameFromRegExResult[outerFrom].Groups["database"].Value.Trim().StartsWith("("))
                        if (!databaseNameFromRegExResult[outerFrom].Groups["schema"].Value.Contains("=") && !databaseNameFromRegExResult[outerFrom].Groups["database"].Value.Trim().StartsWith("--"))
                        {
                            // Removes the keyword text, "dbo", dots and brackets, so "[Sales]."
                            // becomes "Sales".
                            dbArray[outerFrom] = databaseNameFromRegExResult[outerFrom].Groups["database"].Value.Replace("from ", String.Empty).Replace("dbo", String.Empty).Replace("select ", String.Empty).Replace(".", String.Empty).Trim().Trim(new char[] { '[', ']' });
                        }
                }


                for (int outerFromJoin = 0; outerFromJoin < databaseNameJoinRegExResult.Count; outerFromJoin++)
                {
                    bool checkVariable = false;
                    //** check if it commented. Do not add to dbArray
                    if (!databaseNameJoinRegExResult[outerFromJoin].Groups["database"].Value.Trim().StartsWith("("))
                    {
                        if (!databaseNameJoinRegExResult[outerFromJoin].Groups["schema"].Value.Contains("=") && !databaseNameJoinRegExResult[outerFromJoin].Groups["database"].Value.Trim().StartsWith("--"))
                        {
                            dbArray[outerFromJoin + databaseNameFromRegExResult.Count] = databaseNameJoinRegExResult[outerFromJoin].Groups["database"].Value.Replace("from ", String.Empty).Replace("dbo", String.Empty).Replace("select ", String.Empty).Replace(".", String.Empty).Trim().Trim(new char[] { '[', ']' });
                            checkVariable = true;
                        }
                    }
                    if (checkVariable)
                    {
                        // A lazy JOIN match can run past a later JOIN. For "JOIN t1 ON x JOIN
                        // Db.dbo.T", the captured text holds "join db", and only the part after
                        // the last keyword is kept, lowercased, as " db".
                        int index = dbArray[outerFromJoin + databaseNameFromRegExResult.Count].ToLower().IndexOf("join");
                        if (index != -1)
                        {
                            string databaseName = dbArray[outerFromJoin + databaseNameFromRegExResult.Count].ToLower().Substring(index + "join".Length);
                            dbArray[outerFromJoin + databaseNameFromRegExResult.Count] = databaseName;
                        }
                    }
                }

                // Removes duplicates with a trimmed, case-sensitive comparison. For
                // ["Sales","Sales","HR"], slot 0 is added on its self-comparison while the list is
                // empty. Slot 1 is a duplicate already present, so it is skipped, and "HR" has no
                // duplicate and is added, giving ["Sales","HR"].
                int lastChangedIndex = -1;
                List<string> newList = new List<string>();
                for (int outer = 0; outer < dbArray.Length; outer++)
                {
                    bool checker = false;
                    if (dbArray[outer] != null)
                        for (int inner = 0; inner < dbArray.Length; inner++)
                        {
                            if (dbArray[inner] != null)
                            {
                                if (outer != inner && dbArray[outer].Trim().Equals(dbArray[inner].Trim()))
                                {
                                    checker = true;
                                }
                                else if (newList.Count == 0)
                                {
                                    newList.Add(dbArray[outer].Trim());
                                    lastChangedIndex = outer;
                                }
                            }
                        }
                    if (!checker)
                    {
                        // The entry added while the list was empty is not added a second time.
                        if (outer != lastChangedIndex)
                        {
                            if (!String.IsNullOrEmpty(dbArray[outer]))
                                newList.Add(dbArray[outer].Trim());
                        }
                    }
                    else if (!String.IsNullOrEmpty(dbArray[outer]) && !newList.Contains(dbArray[outer].Trim()))
                    {
                        newList.Add(dbArray[outer].Trim());
                    }
                }
                return newList;
            }
            else
                return null;
        }

        /// <summary>
        /// Builds a view name that is not yet used by adding a random suffix, and shortens the base
        /// name first when the full name would pass the length limit.
        /// </summary>
        private string GetCloneViewName(string viewName, string technicalViewName)
        {
            var _sysConstraintViewColumnNameMin1 = 0;
            _sysConstraintViewColumnNameMin1 = 128;
            var trialAttempts = 100;
            var randomStringDelimiter = "_Cloned_";
            var randomStringLength = 5;
            // Sums the technical name length, the 8-character delimiter and the 5-character
            // suffix. A technical name of 120 characters gives 128 - 133 = -5, so 5 is passed to
            // TruncateViewName.
            var sqlViewNameLengthThreshold = _sysConstraintViewColumnNameMin1 - (technicalViewName.Length + randomStringDelimiter.Length + randomStringLength);

            if (sqlViewNameLengthThreshold <= 0)
            {
                viewName = TruncateViewName(viewName, -sqlViewNameLengthThreshold);
            }
            var existingNames = new List<string>();

            using (var eqEntityContext = _sQLServerEQQDbContext.Create())
            {
                // Existing names are read once; names added by others during the loop are not
                // seen.
                existingNames = eqEntityContext.tQQSQLViews.Select(a => a.ViewName).ToList();
            }

            int attempts = 0;
            // After 100 candidates that all clash, the method throws instead of returning.
            while (attempts < trialAttempts)
            {
                var imaginaryName = viewName + Utility.CreateRandomString(randomStringLength, randomStringDelimiter);
                if (!existingNames.Contains(imaginaryName))
                {
                    return imaginaryName;
                }
                attempts++;
            }
            throw new Exception("Unable to clone the view.");
        }

        private List<ViewModel> GetViewsModel(int viewId)
        {
            using (var eqEntityContext = _sQLServerEQQDbContext.Create())
            {
                // Inner joins drop view columns that have no matching table column. A column's
                // NewColumnName alias is used when set, otherwise the source column name.
                var sqlQuery = (from v in eqEntityContext.tQQSQLViews
                                join t in eqEntityContext.tQQSQLViewColumns on
                                v.SQLViewId equals t.SQLViewId

                                join t1 in eqEntityContext.tQQTableColumns on t.TableColumnId
                                equals t1.TableColumnId
                                where v.SQLViewId == viewId
                                select new ViewModel
                                {
                                    SQLViewId = v.SQLViewId,
                                    ColumnName = t.NewColumnName ?? t1.ColumnName
                                }).ToList();

                return sqlQuery;
            }
        }

        /// <summary>
        /// Compares each view's set of column names with the first view's, so order and repeated
        /// names are ignored. An empty list gives false and a single id gives true.
        /// </summary>
        private bool AreAllColumnNamesMatching(List<int> viewIds)
        {
            //** check whether column names have the same first view to others or not
            if (!viewIds.Any())
            {
                return false;
            }

            List<string> firstViewColumnList = GetViewsModel(viewIds.First()).Select(v => v.ColumnName).ToList();
            var firstHashSet = new HashSet<string>(firstViewColumnList);

            foreach (var viewId in viewIds.Skip(1))
            {
                List<string> viewColumns = GetViewsModel(viewId).Select(v => v.ColumnName).ToList();
                var currentHashSet = new HashSet<string>(viewColumns);
                if (!firstHashSet.SetEquals(currentHashSet))
                {
                    return false;
                }
            }
            return true;
        }

        private string GenerateCreatedViewUnionAll(List<SelectedViewsUnionAll> models, string unionType, string userId)
        {
            return GenerateCreatedViewUnionAllMSSQL(models, unionType, userId);
        }

        private string GenerateCreatedViewUnionAllMSSQL(List<SelectedViewsUnionAll> models, string unionType, string userId)
        {
            using(var context = _sQLServerEQQDbContext.Create())
            {
                // Collapses whitespace and uppercases the value, so " union   all " becomes "UNION
                // ALL". An empty value defaults to UNION, and anything else is rejected.
                unionType = string.IsNullOrEmpty(unionType)
                    ? "UNION"
                    : string.Join(" ", unionType.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();
                if (unionType != "UNION" && unionType != "UNION ALL")
                {
                    throw new ArgumentException("Unsupported union type.", nameof(unionType));
                }
                // UNION needs the same column count and order in each branch. With A(Id, Name) and
                // B(Id, Total), the list is Id, Name, Total, and B's branch reads "[Id], NULL AS
                // [Name], [Total]".
                StringBuilder sb = new StringBuilder();
                // Collect all distinct column names across all models
                var allColumns = models.SelectMany(m => m.ViewColumnsList)
                                       .Select(c => c.ColumnName)
                                       .Distinct()
                                       .ToList();

                // First SELECT statement (no UNION)
                var firstModel = models.First();
                sb.Append("SELECT ");
                sb.Append(BuildColumnSelectList(firstModel.ViewColumnsList, allColumns));
                // Doubling "]" keeps a name that contains a bracket inside one quoted identifier.
                sb.Append($" FROM [{firstModel.SQLName?.Replace("]", "]]")}]");

                // Remaining SELECT statements joined by UNION
                foreach (var model in models.Skip(1))
                {
                    sb.Append($"\r\n{unionType}\r\n");
                    sb.Append("SELECT ");
                    sb.Append(BuildColumnSelectList(model.ViewColumnsList, allColumns));
                    sb.Append($" FROM [{model.SQLName?.Replace("]", "]]")}]");
                }
                // GO ends the batch for tools that split scripts on it; the server itself does not
                // accept GO.
                sb.Append($"\r\nGO");
                return sb.ToString();
            }
        }
        /// <summary>
        /// Columns are matched by case-sensitive equality, and output follows allColumns order, not
        /// the view's own order.
        /// </summary>
        private string BuildColumnSelectList(List<GetQueryViewColumnViewModel> viewColumns, List<string> allColumns)
        {
            var columnExpressions = allColumns.Select(columnName =>
            {
                // Find matching column in this view
                var viewColumn = viewColumns.FirstOrDefault(c => c.ColumnName == columnName);

                // If column exists → use it directly
                if (viewColumn != null)
                {
                    return $"[{viewColumn.ColumnName?.Replace("]", "]]")}]";
                }
                // If not → add NULL AS [ColumnName]
                else
                {
                    return $"NULL AS [{columnName?.Replace("]", "]]")}]";
                }
            });

            return string.Join(", ", columnExpressions);
        }
    }
}
