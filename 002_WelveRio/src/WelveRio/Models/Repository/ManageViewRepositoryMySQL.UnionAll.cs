/*
 * Pulls schema names out of SQL text and builds a MySQL UNION query over several stored views.
 * GetDatabaseNames scans FROM and JOIN clauses with regexes and returns the schema prefixes of
 * qualified table names. It keeps each name once, FROM matches ahead of JOIN matches. The union
 * path reads each view's column names through GetViewsModel, which AreAllColumnNamesMatching
 * compares as sets. GenerateCreatedViewUnionAllMySQL then writes one SELECT per view over the
 * combined column list, filling a view's missing columns with NULL so every branch has the same
 * columns in the same order. Each database method opens and disposes its own context.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Data.Entity;
using ViewModel = WelveRio.Models.DataControllerModels.ViewModel;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Data;
using MySql.Data.MySqlClient;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Repository class for SQL operations and SQLView management
    /// </summary>
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns null when neither regex matches anything, but an empty list when matches exist
        /// and all were skipped, so callers must handle both.
        /// </summary>
        List<string> GetDatabaseNames(string Source)
        {
            Regex rg = null, rg2 = null;
            MatchCollection mc = null, mc2 = null;

            // The database group lazily takes text up to the first dot; the table group must end
            // in a backtick, so unquoted table names do not match.
            rg = new Regex(@"FROM (?<database>\`?.+?[\w]?\`?\.)(?<table>\`?.+?\w]?\`)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            rg2 = new Regex(@"JOIN (?<database>\`?.+?[\w]?\`?\.)(?<table>\`?.+?\w]?\`)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            mc = rg.Matches(Source);
            mc2 = rg2.Matches(Source);

            // One slot per match, with FROM matches first and JOIN matches offset by mc.Count;
            // skipped matches leave their slot null, and later steps ignore null slots.
            string[] Databasenamesarr = new string[mc.Count + mc2.Count];

            if (mc.Count > 0 || mc2.Count > 0)
            {

                /*to fill the database names array */

                for (int i = 0; i < mc.Count; i++)
                {
                    if (!mc[i].Groups["database"].Value.Trim().StartsWith("("))/*leveraging the subquery in the derived sql*/
                        if (!mc[i].Groups["database"].Value.Trim().StartsWith("--")) /*scenario when someone comments out a commented line*/
                        {
                            // Strips "from ", "select ", dots and surrounding backticks, so a
                            // capture of "`sales`." becomes "sales".
                            Databasenamesarr[i] = (mc[i]).Groups["database"].Value.Replace("from ", string.Empty).Replace("select ", string.Empty).Replace(".", string.Empty).Trim().Trim('`');
                        }
                }

                for (int i = 0; i < mc2.Count; i++)
                {
                    var isjoin=false;
                    if (!mc2[i].Groups["database"].Value.Trim().StartsWith("("))/*leveraging the subquery in the derived sql*/
                    {
                        if (!mc2[i].Groups["database"].Value.Trim().StartsWith("--")) /*scenario when someone comments out a commented line*/
                        {
                            Databasenamesarr[i + mc.Count] = mc2[i].Groups["database"].Value.Replace("from ", string.Empty).Replace("select ", string.Empty).Replace(".", string.Empty).Trim().Trim('`');
                            isjoin = true;
                        }
                    }
                   
                    if (isjoin)
                    {
                        // A lazy capture can run over a second JOIN on the same line, so the name
                        // is cut to the text after the first "join"; this branch also lowercases
                        // the result.
                        int isIndexOfJoin = Databasenamesarr[i +  mc.Count].ToLower().IndexOf("join");
                        if (isIndexOfJoin != -1)
                        {
                            string dbname  = Databasenamesarr[i + mc.Count].ToLower().Substring(isIndexOfJoin + "join".Length);
                            Databasenamesarr[i + mc.Count] = dbname;
                        }
                    }
                }


                // repetition_index marks the slot already added by the first-entry branch so the
                // check after the inner loop does not add it a second time.
                int repetition_index = -1;
                List<string> distinctDatabaseNames = new List<string>();
                for (int outer = 0; outer < Databasenamesarr.Length; outer++)
                {
                    bool isMatchingFound = false;
                    if (Databasenamesarr[outer] != null)
                    {
                        for (int inner = 0; inner < Databasenamesarr.Length; inner++)
                        {
                            if (Databasenamesarr[inner] != null)
                            {
                                // A name counts as a duplicate only if an equal name sits in an
                                // earlier slot, so the first occurrence is the one kept; the
                                // comparison is case-sensitive.
                                if (inner < outer && Databasenamesarr[outer].Trim().Equals(Databasenamesarr[inner].Trim()))
                                {
                                    isMatchingFound = true;
                                }
                                else if (distinctDatabaseNames.Count == 0)
                                {
                                    distinctDatabaseNames.Add(Databasenamesarr[outer].Trim());
                                    repetition_index = outer;
                                }
                            }
                        }
                    }

                    if (!isMatchingFound)
                    {
                        if (outer != repetition_index)
                        {
                            if (!string.IsNullOrEmpty(Databasenamesarr[outer]))
                                distinctDatabaseNames.Add(Databasenamesarr[outer].Trim());
                        }
                    }
                }

                return distinctDatabaseNames;
            }
            return null;
        }

        private string GetCloneViewName(string viewName, string technicalViewName)
        {
            // 64 is MySQL's maximum identifier length.
            var sqlMaxLength = 64;
            var maxLengthForName = sqlMaxLength;
            var tryCount = 100;
            string prefix = "_Cloned_";
            var strLength = 5;
            // Space reserved is the technical name plus the prefix plus the random part; with a
            // 60-character technical name that is 60 + 8 + 5 = 73, giving diffLength -9, so 9 is
            // passed to TruncateViewName.
            var prefixLength = technicalViewName.Length + prefix.Length + strLength;
            var diffLength = maxLengthForName - prefixLength;
            if (diffLength <= 0)
            {
                viewName = TruncateViewName(viewName, -diffLength);
            }

            List<string> sqlNames = new List<string>();
            using (var context = _mySQLEQQDbContext.Create())
            {
               // All existing names are loaded once so each candidate is checked in memory instead
               // of by a query per try.
               sqlNames = context.tqqsqlviews.Select(a => a.ViewName).ToList();          
            }

            // Up to 100 random suffixes are tried; if every one collides with an existing name, an
            // exception is thrown.
            for (int i = 0; i < tryCount; i++)
            {
                var name = viewName + Utility.CreateRandomString(strLength, prefix);
                if (sqlNames.Contains(name)) continue;
                return name;
            }
            throw new Exception("Unable to clone the view.");

        }
        /// <summary>
        /// Inner joins drop any view column whose TableColumnId has no matching table column row; a
        /// NewColumnName, when set, replaces the table's own column name.
        /// </summary>
        private List<ViewModel> GetViewsModel(int viewId)
        {
           
            //Joining SQLView with SQLViewColumn, then with TableColumn
            using (var context = _mySQLEQQDbContext.Create())
            {
                var query = context.tqqsqlviews
                    .Join(context.tqqsqlviewcolumns, v => v.SQLViewId, t => t.SQLViewId, (v, t) => new { v, t })
                    .Join(context.tqqtablecolumns, vt => vt.t.TableColumnId, t1 => t1.TableColumnId, (vt, t1) => new { vt, t1 }
                    )
                    .Where(joined => joined.vt.v.SQLViewId == viewId);

                // Select the desired fields and project them to the required format
                var result = query
                    .Select(joined => new ViewModel
                    {
                        SQLViewId = joined.vt.v.SQLViewId,
                        ColumnName = joined.vt.t.NewColumnName ?? joined.t1.ColumnName
                    })
                    .ToList();

                return result;
            }
        }
        /// <summary>
        /// Compares as sets, so column order and repeated names are ignored; an empty list gives
        /// false and a single view gives true. Each view costs one database query.
        /// </summary>
        private bool AreAllColumnNamesMatching(List<int> viewIds)
        {
            if (!viewIds.Any())
            {
                return false;
            }
            // Retrieve the column names from the first list
            var columnNames = GetViewsModel(viewIds.First()).Select(v => v.ColumnName).ToList();

            // Create a HashSet for efficient comparison
            var hashSet1 = new HashSet<string>(columnNames);

            // Iterate over the remaining lists starting from the second list
            foreach (var viewId in viewIds.Skip(1))
            {
                var viewColumnList2 = GetViewsModel(viewId).Select(v => v.ColumnName).ToList();
                // Create a HashSet for the current list
                var hashSet2 = new HashSet<string>(viewColumnList2);

                // Compare the current list with the first list
                if (!hashSet1.SetEquals(hashSet2))
                {
                    return false;
                }
            }

            return true;
        }
        private string GenerateCreatedViewUnionAll(List<SelectedViewsUnionAll> models, string unionType, string userId)
        {           
              return  GenerateCreatedViewUnionAllMySQL(models,unionType,userId);
        }

        private string GenerateCreatedViewUnionAllMySQL(List<SelectedViewsUnionAll> models, string unionType, string userId)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                // Normalises the union keyword: " union all " becomes "UNION ALL", while empty,
                // null or any other text such as "INTERSECT" falls back to plain "UNION".
                unionType = string.IsNullOrEmpty(unionType) ? "UNION" : unionType;
                unionType = unionType.Trim().ToUpperInvariant();
                if (unionType != "UNION ALL" && unionType != "UNION DISTINCT") unionType = "UNION";

                var sql = new StringBuilder();

                // Precompute distinct columns across all views
                var allColumns = models.SelectMany(m => m.ViewColumnsList).Select(c => c.ColumnName).Distinct().ToList();

                // Fetch the structure of the first view
                var firstViewModel = models.First();
                sql.Append("SELECT ");
                sql.Append(BuildMySQLColumnSelectList(firstViewModel.ViewColumnsList, allColumns));
                sql.Append(" FROM `" + EscapeIdentifier(firstViewModel.SQLName) + "`");

                // Add the remaining views with NULL-padded columns
                foreach (var currentViewModel in models.Skip(1))
                {
                   // The keyword goes on its own line between consecutive SELECTs, so n views
                   // produce n-1 keywords.
                   sql.Append(string.Format("\n{0}\n", unionType));
                   sql.Append("SELECT ");
                    sql.Append(BuildMySQLColumnSelectList(currentViewModel.ViewColumnsList, allColumns));
                    sql.Append(" FROM `" + EscapeIdentifier(currentViewModel.SQLName) + "`");
                }

                sql.Append(";");

                return sql.ToString();
            }
        }
        private string BuildMySQLColumnSelectList(List<GetQueryViewColumnViewModel> viewColumns, List<string> allColumns)
        {
            // Columns are emitted in allColumns order rather than the view's own order, which
            // keeps each UNION branch positionally aligned; the name match is exact and
            // case-sensitive.
            var columns = allColumns.Select(columnName =>
            {
                var viewColumn = viewColumns.FirstOrDefault(c => c.ColumnName == columnName);
                return viewColumn != null
                    ? string.Format("`{0}`", EscapeIdentifier(viewColumn.ColumnName))
                    : string.Format("NULL AS `{0}`", EscapeIdentifier(columnName));
            });

            return string.Join(", ", columns);
        }

        private static string EscapeIdentifier(string name)
        {
            // Doubling backticks lets any name sit inside backtick quoting, so a`b becomes `a``b`;
            // null passes through unchanged.
            return name == null ? null : name.Replace("`", "``");
        }
    }
}
