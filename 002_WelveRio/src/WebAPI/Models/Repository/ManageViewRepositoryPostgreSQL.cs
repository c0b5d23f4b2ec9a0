/*
 * Supports PostgreSQL-backed view management: it builds UNION queries over stored views, picks
 * unused names for view copies, lists the views a user may choose, and checks an uploaded view
 * script before import. Each method that reads data opens its own context from
 * _postgreSQLEQQDbContext, queries tQQSQLViews, tQQStatuses or tQQDatabases, and throws a plain
 * Exception with a user-facing message when a check fails. The import path parses the script with
 * PostgreSQLParserHelper and uses GetDatabaseNames to limit FROM and JOIN references to the target
 * database's _FDW schema. It then derives a readable name from the technical one. Every identifier
 * written into generated SQL goes through QuoteIdentifier.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using AutoMapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Collects the schema names ending in _FDW that follow FROM or JOIN keywords, and returns
        /// them trimmed and deduplicated in first-seen order. It returns null when neither pattern
        /// matches, but an empty list when matches exist and all are skipped. Because "." does not
        /// match a newline, each match stays within one line, and the pattern needs a double quote
        /// after the table part. Example: FROM "Sales_FDW"."Orders" JOIN "Sales_FDW"."Lines" yields
        /// just Sales_FDW.
        /// </summary>
        private List<string> GetDatabaseNames(string source)
        {
            //----- Get the FROM database
            Regex regExFromSource = null;
            //----- Get the JOIN database
            Regex regExJoinSource = null;
            MatchCollection matchTableArrFrom = null;
            MatchCollection matchTableArrJoin = null;

            //----- Get the FROM database
            regExFromSource = new Regex(
            @"FROM\s+(?<database>\""?.+?[\w]+_FDW\""?\.)(?<table>\""?.+?\w]?\"")",
            RegexOptions.IgnoreCase | RegexOptions.Multiline);
            //----- Get the JOIN database
            regExJoinSource = new Regex(
            @"JOIN\s+(?<database>\""?.+?[\w]+_FDW\""?\.)(?<table>\""?.+?\w]?\"")",
            RegexOptions.IgnoreCase | RegexOptions.Multiline);

            matchTableArrFrom = regExFromSource.Matches(source);
            matchTableArrJoin = regExJoinSource.Matches(source);

            // The array has one slot per match. FROM results fill the first slots and JOIN results
            // follow at offset matchTableArrFrom.Count. Slots for skipped matches stay null and
            // are ignored later.
            string[] messageArr = new string[matchTableArrFrom.Count + matchTableArrJoin.Count];
            if (matchTableArrFrom.Count > 0 || matchTableArrJoin.Count > 0)
            {
                for (int i = 0; i < matchTableArrFrom.Count; i++)
                {
                    // A capture whose schema text begins with "(" or "--" is skipped and never
                    // reaches the result.
                    if (!matchTableArrFrom[i].Groups["database"].Value.Trim().StartsWith("("))
                    {
                        if (!matchTableArrFrom[i].Groups["database"].Value.Trim().StartsWith("--"))
                        {
                            // Strips lowercase "from " and "select " fragments, every dot,
                            // surrounding whitespace and double quotes, so "Sales_FDW". becomes
                            // Sales_FDW.
                            messageArr[i] = matchTableArrFrom[i].Groups["database"].Value.Replace("from ", string.Empty).Replace("select ", string.Empty).Replace(".", string.Empty).Trim().Trim('\"');
                        }
                    }
                }
                for (int i = 0; i < matchTableArrJoin.Count; i++)
                {
                    bool isJoin = false;
                    if (!matchTableArrJoin[i].Groups["database"].Value.Trim().StartsWith("("))
                    {
                        if (!matchTableArrJoin[i].Groups["database"].Value.Trim().StartsWith("--"))
                        {
                            messageArr[i + matchTableArrFrom.Count] = matchTableArrJoin[i].Groups["database"].Value.Replace("from ", string.Empty).Replace("select ", string.Empty).Replace(".", string.Empty).Trim().Trim('\"');
                            isJoin = true;
                        }
                    }

                    if (isJoin)
                    {
                        // If the cleaned JOIN capture still contains "join" in any case, only the
                        // lowercased text after its first occurrence is kept. Otherwise the text
                        // keeps its original case.
                        int idxJoinKeyQQ = messageArr[i + matchTableArrFrom.Count].ToLower().IndexOf("join");
                        if (idxJoinKeyQQ != -1)
                        {
                            string tmpDb = messageArr[i + matchTableArrFrom.Count].ToLower().Substring((idxJoinKeyQQ + "join".Length));

                            messageArr[i + matchTableArrFrom.Count] = tmpDb;
                        }
                    }
                }
                // startIdx records which entry seeded the list, so the check below does not add
                // that entry a second time.
                int startIdx = -1;
                List<string> distinctDatabase = new List<string>();
                for (int i = 0; i < messageArr.Length; i++)
                {
                    bool existed = false;
                    if (messageArr[i] != null)
                    {
                        // existed is set when an earlier non-null entry equals this one after
                        // trimming, and the comparison is case-sensitive. Reaching an index at or
                        // after i while the list is still empty seeds the list with the current
                        // entry.
                        for (int j = 0; j < messageArr.Length; j++)
                        {
                            if (messageArr[j] != null)
                            {
                                if (j < i)
                                {
                                    if (messageArr[i].Trim().Equals(messageArr[j].Trim()))
                                        existed = true;
                                }
                                else
                                {
                                    if (distinctDatabase.Count == 0)
                                    {
                                        distinctDatabase.Add(messageArr[i].Trim());
                                        startIdx = i;
                                    }
                                }
                            }
                        }
                    }

                    // Adds an entry only if no earlier equal entry exists, skipping the seed entry
                    // and empty strings.
                    if (!existed && i != startIdx)
                    {
                        if (!string.IsNullOrEmpty(messageArr[i]))
                            distinctDatabase.Add(messageArr[i].Trim());
                    }
                }
                return distinctDatabase;
            }
            // Returning null rather than an empty list lets the caller skip the schema check for
            // scripts with no matching FROM or JOIN.
            return null;
        }
        /// <summary>
        /// Clone View
        /// </summary>
        /// <param name="viewName"></param>
        /// <param name="technicalViewName"></param>
        /// <returns></returns>
        private string GetCloneViewName(string viewName, string technicalViewName)
        {
            // Builds a name for a view copy that no tQQSQLViews row already uses. The length
            // budget of 64 reserves room for the technical name, the 8-character "_Cloned_" prefix
            // and a 5-character random part.
            int clonedViewNameMaxLength = 0;
            clonedViewNameMaxLength = 64;
            int maxRetry = 100;
            string clonedPrefix = "_Cloned_";
            int postFixRandomLength = 5;
            //Check if the clone name length is longer than defined db field
            int clonedNameOverLimit = clonedViewNameMaxLength - (technicalViewName.Length + clonedPrefix.Length + postFixRandomLength);
            // Example: a 55-character technical name gives 64 - (55 + 8 + 5) = -4, so
            // TruncateViewName is asked to shorten viewName by 4. A result of exactly 0 calls it
            // with 0.
            if (clonedNameOverLimit <= 0)
            {
                // Shorten viewName to fix the length
                viewName = TruncateViewName(viewName, -clonedNameOverLimit);
            }
            List<string> sqlViewNames = new List<string>();
            // All existing view names are loaded once, so each retry is an in-memory lookup
            // instead of a query.
            using (PostgreSQLEQQueryEntities result = _postgreSQLEQQDbContext.Create())
            {
                sqlViewNames = result.tQQSQLViews.Select(a => a.ViewName).ToList();
            }

            // Try to find valid random string
            for (int i = 0; i < maxRetry; i++)
            {
                // Each candidate is viewName followed by the output of Utility.CreateRandomString
                // for length 5 and the prefix. List.Contains is case-sensitive, so a name that
                // differs only in case counts as free.
                string randomString = viewName + Utility.CreateRandomString(postFixRandomLength, clonedPrefix);
                if (sqlViewNames.Contains(randomString))
                {
                    continue;
                }
                return randomString;
            }
            // Reached only after 100 consecutive collisions.
            throw new Exception("Unable to clone the view.");
        }
        private string GenerateCreatedViewUnionAll(List<SelectedViewsUnionAll> models, string unionType, string userId)
        {
            return GenerateCreatedViewUnionAllPostgreSQL(models, unionType, userId);
        }
        /// <summary>
        /// Emits one SELECT per view, joined by the union keyword and ended with a semicolon.
        /// models must be non-empty, because First throws otherwise.
        /// </summary>
        private string GenerateCreatedViewUnionAllPostgreSQL(List<SelectedViewsUnionAll> models, string unionType, string userId)
        {
            using (PostgreSQLEQQueryEntities result = _postgreSQLEQQDbContext.Create())
            {
                unionType = string.IsNullOrEmpty(unionType) ? "UNION" : unionType;
                // Only the two literal keywords can reach the SQL. Null, empty or any other text
                // becomes UNION, and "union all" in any case or padding becomes UNION ALL.
                unionType = unionType.Trim().ToUpperInvariant() == "UNION ALL" ? "UNION ALL" : "UNION";
                StringBuilder sb = new StringBuilder();
                // The union of column names across all views, in first-appearance order, gives
                // every branch the same columns in the same order so the UNION lines up.
                List<string> allColumns = models.SelectMany(m => m.ViewColumnsList).Select(c => c.ColumnName).Distinct().ToList();
                SelectedViewsUnionAll first = models.First();
                sb.Append("SELECT ");
                // Example: views A(id, name) and B(id, code) give SELECT "id", "name", NULL AS
                // "code" FROM public."A" UNION SELECT "id", NULL AS "name", "code" FROM
                // public."B";
                sb.Append(BuildPostgreSQLColumnSelectList(first.ViewColumnsList, allColumns));
                sb.Append(" FROM public." + QuoteIdentifier(first.SQLName));
                foreach (var model in models.Skip(1))
                {
                    sb.Append(string.Format("\n{0}\n", unionType));
                    sb.Append("SELECT ");
                    sb.Append(BuildPostgreSQLColumnSelectList(model.ViewColumnsList, allColumns));
                    sb.Append(" FROM public." + QuoteIdentifier(model.SQLName));
                }
                sb.Append(";");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Maps each name in allColumns either to this view's quoted column, matched exactly and
        /// case-sensitively, or to a NULL placeholder aliased to that name.
        /// </summary>
        private string BuildPostgreSQLColumnSelectList(List<GetQueryViewColumnViewModel> viewColumns, List<string> allColumns)
        {
            var selected = allColumns.Select(columnName =>
            {
                var viewColumn = viewColumns.FirstOrDefault(c => c.ColumnName == columnName);
                return viewColumn != null
                    ? QuoteIdentifier(viewColumn.ColumnName)
                    : "NULL AS " + QuoteIdentifier(columnName);
            });

            return string.Join(", ", selected);
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any quote inside it, so my"view becomes
        /// "my""view". Null becomes the empty identifier "".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Lists the active views in the requested database's catalog, each with its status text.
        /// It then appends the source view of the given saved query if that view is not active. It
        /// throws when the user is missing or locked out, or when the database is missing or
        /// inactive.
        /// </summary>
        private GetViewsToUseViewModel GetViewsToUsePostgreSQL(CommonEQQRequestModel model, int sqlExecId, string userId)
        {
            using (var result = _postgreSQLEQQDbContext.Create())
            {
                tQQAspNetUser user = result.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                tQQDatabase checkDB = result.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                GetViewsToUseViewModel viewsToUse = new GetViewsToUseViewModel();
                // The active status row is found by matching the description
                // Utility.GetEnumDescription returns for Constants.Status.Active. If no row
                // matches, Data is never assigned.
                string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                var sttActive = result.tQQStatuses.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));
                if (sttActive != null)
                {
                    // AsEnumerable runs the AutoMapper mapping on loaded entities instead of
                    // inside the query translation.
                    List<ViewToUseViewModel> filteredData = result.tQQSQLViews.Where(a => a.SQLCatalog.Equals(checkDB.Database) && a.StatusId == sttActive.StatusId).AsEnumerable().Select(f => Mapper.Map<ViewToUseViewModel>(f)).ToList();
                    viewsToUse.Data = filteredData;

                    // ViewStatus is filled with one status query per view.
                    foreach (ViewToUseViewModel viewToUse in viewsToUse.Data)
                    {
                        string viewStatus = result.tQQStatuses.Where(a => a.StatusId == viewToUse.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                        viewToUse.ViewStatus = viewStatus;
                    }
                }

                var query = result.tQQSQLExecs.FirstOrDefault(a => a.SQLExecId == sqlExecId);
                if (query != null)
                {
                    // This lookup is not limited to the requested catalog. The inactive source
                    // view is appended so the query's current view still appears in the list.
                    var view = result.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(query.FromObjectName));
                    if (view != null)
                    {
                        // Filter inactive SQLView
                        if (view.StatusId != sttActive.StatusId)
                        {
                            var viewToUse = Mapper.Map<ViewToUseViewModel>(view);
                            string viewStatus = result.tQQStatuses.Where(a => a.StatusId == view.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                            viewToUse.ViewStatus = viewStatus;
                            viewsToUse.Data.Add(viewToUse);
                        }
                    }
                }
                return viewsToUse;
            }
        }
        /// <summary>
        /// Reads an uploaded view script, checks it and returns its technical name plus a readable
        /// display name. It throws for an unknown or locked user, a missing or inactive database, a
        /// parser error, a technical name over 64 characters, a name another view already uses, or
        /// a FROM or JOIN schema other than the database's _FDW schema.
        /// </summary>
        private ImportedViewInfoViewModel GetImportViewInfoFromUploadFilePostgreSQL(ImportViewBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities result = _postgreSQLEQQDbContext.Create())
            {
                tQQAspNetUser user = result.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                tQQDatabase checkDB = result.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive);
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                ImportedViewInfoViewModel importedInfo = new ImportedViewInfoViewModel();

                string data = string.Empty;
                if (model.Data != null)
                {
                    // With no upload, the script is the empty string and is parsed as such.
                    data = Utility.ReadTextFromBinary(model.Data);
                }
                var parserHelper = new PostgreSQLParserHelper(data);
                parserHelper.ParseFromScript();

                if (parserHelper.result.ErrorMsgs != null && parserHelper.result.ErrorMsgs.Count > 0)
                {
                    // The loop throws on its first message, so only that message reaches the
                    // caller.
                    foreach (var message in parserHelper.result.ErrorMsgs)
                    {
                        throw new Exception(message);
                    }
                }
                else
                {
                    int clonedViewNameMaxLength = 0;
                    clonedViewNameMaxLength = 64;
                    if (parserHelper.result.TechnicalImportedViewName.Length > clonedViewNameMaxLength)
                    {
                        throw new Exception($"Technical name of this view exceeds limit length {clonedViewNameMaxLength}. Please shorten your view name.");
                    }

                    IQueryable <tQQSQLView> checkSQLTech;
                    // When editing (SqlViewId > 0), the view's own row is excluded, so
                    // re-importing under its current name passes.
                    if (model.SqlViewId > 0)
                    {
                        checkSQLTech = result.tQQSQLViews.Where(a => a.SQLName.Equals(parserHelper.result.TechnicalImportedViewName) && a.SQLViewId != model.SqlViewId);
                    }
                    else
                    {
                        checkSQLTech = result.tQQSQLViews.Where(a => a.SQLName.Equals(parserHelper.result.TechnicalImportedViewName));
                    }
                    if (checkSQLTech.Count() > 0)
                    {
                        throw new Exception("This technical name already exists on either database or view management table.");
                    }

                    var targetDatabase = result.tQQDatabases.FirstOrDefault(a => a.DatabaseId == model.UsingDatabaseId);
                    if (targetDatabase != null)
                    {
                        // Every schema found must equal the database name plus "_FDW" exactly,
                        // case included: for database Sales only Sales_FDW passes. A null result
                        // means no matching reference was found, so no check runs.
                        List<string> FDBNames = GetDatabaseNames(data);
                        if (FDBNames != null)
                        {
                            foreach (string FDBName in FDBNames)
                            {
                                if (!FDBName.Trim().Equals(targetDatabase.Database + "_FDW"))
                                {
                                    throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", targetDatabase.Database));
                                }
                            }
                        }
                        importedInfo.SQLName = parserHelper.result.TechnicalImportedViewName;

                        // Removes every occurrence of the three letters vqq in any mix of letter
                        // case, wherever it appears in the name.
                        Regex regex = new Regex("vQQ|vqq|vQq|vqQ|VQQ|VqQ|VQq|Vqq");
                        string prefixRemoved = regex.Replace(importedInfo.SQLName, "");

                        // The pattern matches an underscore followed by one or more characters
                        // from the database name's letters, up to the end of the name, ignoring
                        // case.
                        Regex postfixDatabaseRegex = new Regex("_[" + targetDatabase.Database + "]+$", RegexOptions.IgnoreCase);
                        prefixRemoved = postfixDatabaseRegex.Replace(prefixRemoved, "");

                        // Example: database Sales and name vQQOrder_lines_Sales become
                        // Order_lines_Sales, then Order_lines, then "Order lines". ToTitleCase
                        // with en-US then gives "Order Lines", leaving any all-uppercase word
                        // unchanged.
                        prefixRemoved = prefixRemoved.Replace("_", " ").Trim();
                        var cultureInfo = new CultureInfo("en-US", false);
                        TextInfo textInfo = cultureInfo.TextInfo;
                        importedInfo.ViewName = textInfo.ToTitleCase(prefixRemoved);
                    }
                }

                return importedInfo;
            }
        }

    }
}
