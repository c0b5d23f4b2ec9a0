/*
 * Implements the SQL Server side of imported-view management: listing the views a query may use,
 * previewing an uploaded CREATE VIEW script, and applying an uploaded script or a metadata edit to
 * a stored view. Every method opens its own context from _sQLServerEQQDbContext. Each first
 * requires an unlocked user row for userId and an active database row for the given id, and throws
 * a plain Exception with a user-facing message when a check fails. Uploaded bytes become script
 * text, which MSSQLParserHelper parses and which is checked for name length, name uniqueness in
 * tQQSQLViews, and that every database name in it is the runtime database. The preview only reads
 * and derives names; the update drops the old view through _executor, saves the tQQSQLViews row,
 * then runs the script batch by batch.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        #region PRIVATE_FUNCTIONS
        /// <summary>
        /// Builds the list of views offered for a query: active views in the chosen database's
        /// catalog and schema, plus the view the given query already reads from when that view is
        /// not active.
        /// </summary>
        private GetViewsToUseViewModel GetViewsToUseMSSQL(CommonEQQRequestModel model, int sqlExecId, string userId)
        {
            using (var db = _sQLServerEQQDbContext.Create())
            {
                // The user must exist with LockoutEnabled false; an unknown or locked id is
                // rejected before any view data is read.
                var checkUserId = db.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkUserId == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // The database row must be active; its Database and Schema values choose which
                // views are listed.
                var checkDB = db.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                GetViewsToUseViewModel result = new GetViewsToUseViewModel();
                // Status rows are matched by their description text, so the active status id comes
                // from the description of Constants.Status.Active; if no row has that text, the
                // active-view list is not loaded.
                string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                var sttActive = db.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                if (sttActive != null)
                {
                    // AsEnumerable moves evaluation into memory, so AutoMapper's Map runs on the
                    // loaded rows instead of being translated to SQL.
                    var data = db.tQQSQLViews.Where(a => a.SQLCatalog.Equals(checkDB.Database) && a.SQLSchema.Equals(checkDB.Schema) 
                        && a.StatusId == sttActive.StatusId).AsEnumerable()
                        .Select(f => Mapper.Map<ViewToUseViewModel>(f)).ToList();
                    result.Data = data;
                    // Each item costs one more status query to fill ViewStatus from its StatusId.
                    foreach (var item in result.Data)
                    {
                        item.ViewStatus = db.tQQStatus.Where(a => a.StatusId == item.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                    }
                }
                // sqlExecId names the saved query being edited; when it exists, its FromObjectName
                // is looked up as a view name across all catalogs.
                var query = db.tQQSQLExecs.Where(a => a.SQLExecId == sqlExecId).FirstOrDefault();
                if (query != null)
                {
                    var view = db.tQQSQLViews.Where(a => a.SQLName.Equals(query.FromObjectName)).FirstOrDefault();
                    // A view the query already uses but that is not active, or has no status, is
                    // appended so the current selection still appears; an active one is already in
                    // the list when it belongs to this catalog and schema.
                    if (view != null && (view.StatusId != sttActive.StatusId || view.StatusId == null))
                    {
                        var currentView = Mapper.Map<ViewToUseViewModel>(view);
                        currentView.ViewStatus = db.tQQStatus.Where(a => a.StatusId == view.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                        result.Data.Add(currentView);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Previews an uploaded script without saving anything: validates it and returns the
        /// technical view name plus a readable name derived from it.
        /// </summary>
        private ImportedViewInfoViewModel GetImportViewInfoFromUploadFileMSSQL(ImportViewBindingModel model, string userId)
        {
            using (var db = _sQLServerEQQDbContext.Create())
            {
                var checkUserId = db.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkUserId == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var checkDB = db.tQQDatabases.Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                ImportedViewInfoViewModel result = new ImportedViewInfoViewModel();
                MSSQLParserHelper parser = new MSSQLParserHelper();
                // The uploaded bytes become the script text that is parsed here and later scanned
                // for database names.
                string sql = Utility.ReadTextFromBinary(model.Data);
                MSSQLParserResult parseResult = parser.ParseImportView(sql);
                // Only the first parse error reaches the caller, because the loop throws on its
                // first pass.
                if (parseResult.ParseErrors != null && parseResult.ParseErrors.Count > 0)
                {
                    foreach (ParseError error in parseResult.ParseErrors)
                    {
                        //Hacking for throwing the error message to front end, currently I have no idea but only know string data type of error.Message has right error
                        throw new Exception(error.Message);
                    }

                }
                else
                {
                    // 128 characters is the SQL Server limit for an identifier.
                    if (parseResult.Visitor.TechnicalImportedViewName.Length > 128)
                    {
                        throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 128));
                    }
                    IQueryable<tQQSQLView> checkView;
                    // When an existing view is re-imported (SqlViewId > 0), its own row is
                    // excluded, so keeping the same name is not a conflict; for a new import, any
                    // row with that name conflicts.
                    if (model.SqlViewId > 0)
                    {
                        checkView = db.tQQSQLViews.Where(a => a.SQLName.Equals(parseResult.Visitor.TechnicalImportedViewName)
                            && a.SQLViewId != model.SqlViewId);
                    }
                    else
                    {
                        checkView = db.tQQSQLViews.Where(a => a.SQLName.Equals(parseResult.Visitor.TechnicalImportedViewName));
                    }

                    if (checkView.Count() > 0)
                    {
                        throw new Exception("This technical name already exists on either database or view management table.");
                    }
                    var dbRuntime = db.tQQDatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                    if (dbRuntime != null)
                    {
                        // Every database name referenced in the script must equal the runtime
                        // database after trimming and ignoring case; a script that names no
                        // database passes.
                        List<string> usingDatabases = GetDatabaseNames(sql);

                        foreach (string database in usingDatabases)
                        {
                            if (!database.Trim().ToLower().Equals(dbRuntime.Database.ToLower()))
                            {
                                throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", dbRuntime.Database));
                            }
                        }
                        result.SQLName = parseResult.Visitor.TechnicalImportedViewName;
                        //remove common prefix
                        Regex prefixRgx = new Regex("vQQ|vqq|vQq|vqQ|VQQ|VqQ|VQq|Vqq");
                        string newViewName = prefixRgx.Replace(result.SQLName, "");
                        //remove ending with database ie: view_XXX
                        Regex regex = new Regex(@"_[" + dbRuntime.Database + "]+$", RegexOptions.IgnoreCase);
                        newViewName = regex.Replace(newViewName, "");
                        newViewName = newViewName.Replace("_", " ").Trim();
                        //uppercase first character for each words
                        TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
                        // A fixed en-US culture keeps the casing independent of the server
                        // culture; ToTitleCase turns "customer orders" into "Customer Orders" and
                        // leaves words that are entirely upper case unchanged.
                        result.ViewName = textInfo.ToTitleCase(newViewName);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Applies an edit to a stored view. With an uploaded script it revalidates, drops the old
        /// SQL view, saves the row and runs the script; with no script it only updates display
        /// metadata on the row.
        /// </summary>
        private UpdateImportedViewViewModel UpdateImportedViewMSSQL(ImportViewBindingModel model, string userId)
        {
            using (var db = _sQLServerEQQDbContext.Create())
            {
                var checkUserId = db.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkUserId == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var checkDB = db.tQQDatabases.Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                UpdateImportedViewViewModel result = new UpdateImportedViewViewModel();
                tQQSQLView view = db.tQQSQLViews.Where(a => a.SQLViewId == model.SqlViewId).FirstOrDefault();
                if (view == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                string sql = string.Empty;
                // A null or empty upload leaves an empty string, which sends control to the
                // metadata-only branch.
                if (model.Data != null)
                {
                    sql = Utility.ReadTextFromBinary(model.Data);
                }
                if (!string.IsNullOrEmpty(sql))
                {
                    MSSQLParserHelper parser = new MSSQLParserHelper();
                    MSSQLParserResult parseResult = parser.ParseImportView(sql);
                    if (parseResult.ParseErrors != null && parseResult.ParseErrors.Count > 0)
                    {
                        foreach (ParseError error in parseResult.ParseErrors)
                        {
                            //Hacking for throwing the error message to front end, currently I have no idea but only know string data type of error.Message has right error
                            throw new Exception(error.Message);
                        }
                    }
                    else
                    {
                        if (parseResult.Visitor.TechnicalImportedViewName.Length > 128)
                        {
                            throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 128));
                        }
                        var otherView = db.tQQSQLViews.Where(a => a.SQLName.Equals(parseResult.Visitor.TechnicalImportedViewName)
                            && a.SQLViewId != model.SqlViewId);
                        if (otherView.Count() > 0)
                        {
                            throw new Exception("This technical name already exists on either database or view management table.");
                        }
                        // A rename is refused while any saved query still reads from the old name;
                        // comparing lowercase forms means a change of case alone is not treated as
                        // a rename.
                        if (!parseResult.Visitor.TechnicalImportedViewName.ToLower().Equals(view.SQLName.ToLower()))
                        {
                            List<tQQSQLExec> query = db.tQQSQLExecs.Where(a => a.FromObjectName.Equals(view.SQLName)).ToList();
                            if (query.Count > 0)
                            {
                                throw new Exception("Some queries are using this view, you cannot change the view name in your new uploaded file.");
                            }
                        }
                        var dbRuntime = db.tQQDatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                        if (dbRuntime != null)
                        {
                            List<string> usingDatabases = GetDatabaseNames(sql);

                            foreach (string database in usingDatabases)
                            {
                                if (!database.Trim().ToLower().Equals(dbRuntime.Database.ToLower()))
                                {
                                    throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", dbRuntime.Database));
                                }
                            }
                            //do remove old view name
                            string bracketedViewName = view.SQLName.Replace("]", "]]");
                            // Doubling "]" escapes the name inside a bracketed identifier; the
                            // OBJECT_ID argument also doubles single quotes because it sits inside
                            // an N'...' literal. Example: a]b'c gives [a]]b'c] in DROP VIEW and
                            // N'[dbo].[a]]b''c]' in the lookup.
                            _executor.ExecuteNonQuery(string.Format("IF  EXISTS (SELECT * FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].[{0}]')) DROP VIEW [dbo].[{1}]", bracketedViewName.Replace("'", "''"), bracketedViewName));

                            // The row takes the new technical name, the script text and the
                            // runtime database's catalog, schema and server; IsCreatedView is
                            // reset to false, and the status becomes AllSaved when that status row
                            // exists.
                            view.SQLName = parseResult.Visitor.TechnicalImportedViewName;
                            view.ViewName = model.ViewName;
                            view.ViewContent = sql;
                            view.SQLCatalog = dbRuntime.Database;
                            view.SQLSchema = dbRuntime.Schema;
                            view.SourceServerName = dbRuntime.ServerInstance;
                            view.SQLTip = model.ViewTip;
                            view.SQLComment = model.ViewDescr;
                            view.DateLastChanged = DateTime.Now;
                            view.IsCreatedView = false;
                            string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                            var stt = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                            if (stt != null)
                            {
                                view.StatusId = stt.StatusId;
                            }
                            // ChangedBy records the user's UserName; marking the entry Modified
                            // makes SaveChanges write every column of the row.
                            var user = db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                            if (user != null)
                            {
                                view.ChangedBy = user.UserName;
                            }
                            db.tQQSQLViews.Attach(view);
                            db.Entry(view).State = EntityState.Modified;
                            // The row is saved before the batches run, so if running a batch
                            // throws, the row already holds the new script and the old view has
                            // already been dropped.
                            db.SaveChanges();
                            //uses go as seperator
                            Regex rgx = new Regex(@"^\s*\bGO\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            // The pattern matches GO as a whole word at the start of a line, after
                            // optional whitespace and in any case; splitting is needed because GO
                            // is a client batch separator that the server does not accept.
                            // Example: "CREATE VIEW v AS SELECT 1\nGO\nGRANT SELECT ON v TO r"
                            // yields two batches, run in order.
                            string[] newSql = rgx.Split(sql);
                            foreach (string s in newSql)
                            {
                                // Pieces made only of whitespace, such as the text after a
                                // trailing GO, are skipped.
                                if (s.Length > 0 && !string.IsNullOrEmpty(s.Trim()))
                                {
                                    _executor.ExecuteNonQuery(s);
                                }
                            }
                            result.IsSuccess = true;
                            result.ViewStatus = stt.StatusDescription;
                            result.ViewContent = view.ViewContent;
                        }
                    }
                }
                else
                {
                    // Without a script, only the display name, tip, description, change date,
                    // status and ChangedBy change; the SQL view and the stored ViewContent are
                    // left as they are.
                    view.ViewName = model.ViewName;
                    view.SQLTip = model.ViewTip;
                    view.SQLComment = model.ViewDescr;
                    view.DateLastChanged = DateTime.Now;
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = db.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        view.StatusId = stt.StatusId;
                    }
                    var user = db.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                    if (user != null)
                    {
                        view.ChangedBy = user.UserName;
                    }
                    db.tQQSQLViews.Attach(view);
                    db.Entry(view).State = EntityState.Modified;
                    db.SaveChanges();
                    result.IsSuccess = true;
                    result.ViewStatus = stt.StatusDescription;
                }
                return result;
            }
        }
        #endregion
    }
}
