/*
 * Manages PostgreSQL views for the application: importing a view from an uploaded SQL script,
 * re-importing or editing an existing one, comparing column data types pairwise, and changing a
 * view's status. Each method opens its own context from _postgreSQLEQQDbContext, first rejects a
 * locked-out user or an inactive database, and then does its work inside that context. The two
 * import paths decode the upload, parse it with PostgreSQLParserHelper, enforce the technical-name
 * length and uniqueness rules and the FDW naming rule, and run the script's statements through
 * _executor. Only after that do they write the tQQSQLViews row with the AllSaved status, so the
 * catalog entry follows the objects created in the target database.
 */
using WelveRio.Helpers;
using WelveRio.Helpers.Constants;
using WelveRio.Helpers.ExceptionHelpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.UtilModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Re-imports or edits an existing view: with a non-empty upload it drops the old view,
        /// runs the new script and rewrites the record; with no upload, or one that decodes to
        /// empty text, it only updates the display metadata.
        /// </summary>
        private UpdateImportedViewViewModel UpdateImportedViewPostgreSQL(ImportViewBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                // A user whose LockoutEnabled flag is true is treated as inactive and rejected
                // before any other lookup.
                var user = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive);
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var result = new UpdateImportedViewViewModel();

                // The view is looked up by id alone; its current status does not block an update.
                var view = context.tQQSQLViews.FirstOrDefault(a => a.SQLViewId == model.SqlViewId);

                if (view == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }

                var txt = string.Empty;
                if (model.Data != null)
                {
                    txt = Utility.ReadTextFromBinary(model.Data);
                }

                // An empty decoded text falls through to the metadata-only branch below, so the
                // view's SQLName and ViewContent stay as they were.
                if (!string.IsNullOrEmpty(txt)) // if not empty, write to DB
                {
                    var psqlParserHelper = new PostgreSQLParserHelper(txt);
                    psqlParserHelper.ParseFromScript();

                    // Throwing inside the loop means only the first parser error message reaches
                    // the caller.
                    if (psqlParserHelper.result.ErrorMsgs != null && psqlParserHelper.result.ErrorMsgs.Count > 0)
                    {
                        foreach (var msg in psqlParserHelper.result.ErrorMsgs)
                        {
                            throw new Exception(msg);
                        }
                    }
                    else
                    {
                        // Technical names longer than 64 characters are rejected before anything
                        // is run against the database.
                        if (psqlParserHelper.result.TechnicalImportedViewName.Length > 64)
                        {
                            throw new Exception(String.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                        }

                        //check whether technical Name is already existed on DB.
                            var existedView = context.tQQSQLViews.Where(a => a.SQLName.Equals(psqlParserHelper.result.TechnicalImportedViewName) && a.SQLViewId != model.SqlViewId);

                            // The current view is excluded from the duplicate check, so
                            // re-uploading a script that keeps the same technical name passes.
                            if (existedView.Count() > 0)
                            {
                                throw new Exception("This technical name already exists on either database or view management table.");
                            }
                            else
                            {

                                // Renaming is compared case-insensitively, so a change in letter
                                // case alone is not treated as a rename and skips the tQQSQLExecs
                                // check.
                                if (!psqlParserHelper.result.TechnicalImportedViewName.ToLower().Equals(view.SQLName.ToLower()))
                                {
                                    var prevExecs = context.tQQSQLExecs.Where(a => a.FromObjectName.Equals(view.SQLName)).ToList();

                                    if (prevExecs.Count > 0)
                                    {
                                        throw new Exception("Some queries are using this view, you cannot change the view name in your new uploaded file.");
                                    }
                                }

                                // Re-reads the database row without the IsActive filter; when it
                                // is missing, nothing is executed or saved and the result is
                                // returned with IsSuccess never set.
                                var db = context.tQQDatabases.FirstOrDefault(a => a.DatabaseId == model.UsingDatabaseId);
                                if (db != null)
                                {
                                    var linkedServerNames = GetDatabaseNames(txt);
                                    foreach (var linkedServerName in linkedServerNames)
                                    {
                                        // Every name GetDatabaseNames returns from the script must
                                        // equal the database name plus "_FDW" after trimming; for
                                        // a database "sales" only "sales_FDW" is accepted, and any
                                        // other name aborts before the old view is dropped.
                                        if (!linkedServerName.Trim().Equals(db.Database + "_FDW"))
                                        {
                                            throw new Exception(String.Format("Create view failed! You cannot create view outside of {0} database.", db.Database));
                                        }
                                    }
                                    
                                    // Double quotes inside the stored name are doubled so it stays
                                    // one quoted identifier, e.g. ab"c becomes "ab""c"; the drop
                                    // runs before the new script so a script recreating the same
                                    // name does not collide.
                                    _executor.ExecuteNonQuery(string.Format("DROP VIEW IF EXISTS public.\"{0}\"", view.SQLName.Replace("\"", "\"\"")));

                                    Regex regex = new Regex("^\\s*\\b;\\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                                    String[] commandTexts = regex.Split(txt);
                                    foreach (var commandText in commandTexts)
                                    {
                                        // Pieces left by the split that are empty or
                                        // whitespace-only are skipped, so no blank command is
                                        // sent.
                                        if (commandText.Length > 0 && !String.IsNullOrEmpty(commandText.Trim()))
                                        {
                                            _executor.ExecuteNonQuery(commandText);
                                        }
                                    }


                                    // The record takes its technical name from the parser and its
                                    // catalog, schema and server from the database row, so they
                                    // match what was just executed.
                                    view.SQLName = psqlParserHelper.result.TechnicalImportedViewName;
                                    view.ViewName = model.ViewName;
                                    view.ViewContent = txt;
                                    view.SQLCatalog = db.Database;
                                    view.SQLSchema = db.Schema;
                                    view.SourceServerName = db.ServerInstance;
                                    view.SQLTip = model.ViewTip;
                                    view.SQLComment = model.ViewDescr;
                                    view.DateLastChanged = DateTime.Now;
                                    view.IsCreatedView = false;
                                    // The status row is found by comparing its description with
                                    // the enum's description text.
                                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                                    var status = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                                    if (status != null)
                                    {
                                        view.StatusId = status.StatusId;
                                    }
                                    var user1 = context.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                                    if (user1 != null)
                                    {
                                        view.ChangedBy = user1.UserName;
                                    }
                                    // Attaching and marking the entity Modified makes SaveChanges
                                    // write every column of the row, not only the ones changed
                                    // above.
                                    context.tQQSQLViews.Attach(view);
                                    context.Entry(view).State = System.Data.Entity.EntityState.Modified;
                                    context.SaveChanges();

                                    result.IsSuccess = true;
                                    result.ViewStatus = status.StatusDescription;
                                    result.ViewContent = view.ViewContent;
                                }
                            }
                    }                   
                }
                else
                {
                    // Metadata-only edit: no SQL is executed here, and the technical name, content
                    // and catalog fields keep their stored values.
                    view.ViewName = model.ViewName;
                    view.SQLTip = model.ViewTip;
                    view.SQLComment = model.ViewDescr;
                    view.DateLastChanged = DateTime.Now;
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var status = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (status != null)
                    {
                        view.StatusId = status.StatusId;
                    }
                    var user2 = context.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                    if (user2 != null)
                    {
                        view.ChangedBy = user2.UserName;
                    }
                    context.tQQSQLViews.Attach(view);
                    context.Entry(view).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();

                    result.IsSuccess = true;
                    result.ViewStatus = status.StatusDescription;
                }

                
                return result;
            }
        }

        /// <summary>
        /// Creates a new view from the uploaded script, runs it against the target database and
        /// inserts a tQQSQLViews row whose display name is generated from the technical name.
        /// </summary>
        private CreateImportedViewViewModel CreateImportedViewPostgreSQL(ImportViewBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var user = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive);
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var result = new CreateImportedViewViewModel();

                var txt = string.Empty;
                if (model.Data != null)
                {
                    txt = Utility.ReadTextFromBinary(model.Data);
                }

                // Unlike the update path, the parser runs even when no data was uploaded, so an
                // empty script is reported through the parser's result.
                var psqlParserHelper = new PostgreSQLParserHelper(txt);
                psqlParserHelper.ParseFromScript();

                if (psqlParserHelper.result.ErrorMsgs != null && psqlParserHelper.result.ErrorMsgs.Count > 0)
                {
                    foreach (var msg in psqlParserHelper.result.ErrorMsgs)
                    {
                        throw new Exception(msg);
                    }
                }
                else
                {
                    if (psqlParserHelper.result.TechnicalImportedViewName.Length > 64)
                    {
                        throw new Exception(String.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                    }

                    // The duplicate check here covers every stored view, with an exact (not
                    // case-insensitive) comparison of SQLName.
                    var existedView = context.tQQSQLViews.Where(a => a.SQLName.Equals(psqlParserHelper.result.TechnicalImportedViewName));
                    if (existedView.Count() > 0)
                    {
                        throw new Exception("This technical name already exists on either database or view management table.");
                    }
                    else
                    {
                        var db = context.tQQDatabases.FirstOrDefault(a => a.DatabaseId == model.UsingDatabaseId);
                        if (db != null)
                        {
                            var linkedServerNames = GetDatabaseNames(txt);
                            foreach (var linkedServerName in linkedServerNames)
                            {
                                if (!linkedServerName.Trim().Equals(db.Database + "_FDW"))
                                {
                                    throw new Exception(String.Format("Create view failed! You cannot create view outside of {0} database.", db.Database));
                                }
                            }

                            // Splits on semicolons that are not right after a quote and are not
                            // followed by text that closes a quote, so a semicolon inside a
                            // literal stays in its statement; "CREATE VIEW a AS SELECT 1; COMMENT
                            // ON VIEW a IS 'x;y';" yields the two statements plus an empty
                            // trailing piece that is skipped.
                            Regex regex = new Regex("(?<!')\\s*;\\s*(?![^']*')", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                            String[] commandTexts = regex.Split(txt);
                            foreach (var commandText in commandTexts)
                            {
                                if (commandText.Length>0 && !String.IsNullOrEmpty(commandText.Trim()))
                                {
                                    _executor.ExecuteNonQuery(commandText);
                                }
                            }

                            // The record is only inserted after every statement has run without
                            // throwing.
                            var newobj = new tQQSQLView();
                            newobj.SQLName = psqlParserHelper.result.TechnicalImportedViewName;

                            //start Auto Generate View Name
                            Regex r = new Regex("vQQ|vqq|vQq|vqQ|VQQ|VqQ|VQq|Vqq");
                            // Removes every occurrence of "vQQ" in any letter case anywhere in the
                            // name, not only a leading one.
                            newobj.ViewName = r.Replace(newobj.SQLName, "");

                            // The pattern is an underscore followed by a character class built
                            // from the database name's letters, anchored at the end; with database
                            // "mydb", "vQQ_sales_report_mydb" becomes "_sales_report_mydb" after
                            // the prefix removal and "_sales_report" here.
                            Regex regex1 = new Regex("_[" + db.Database + "]+$", RegexOptions.IgnoreCase);
                            newobj.ViewName = regex1.Replace(newobj.ViewName, "");

                            // Continuing the example, "_sales_report" becomes "sales report" after
                            // underscores turn into spaces and the ends are trimmed.
                            newobj.ViewName = newobj.ViewName.Replace("_", " ").Trim();
                            // A fixed en-US TextInfo with user overrides off keeps the casing
                            // independent of the server's culture; ToTitleCase gives "Sales
                            // Report" and leaves words already in all capitals unchanged.
                            System.Globalization.TextInfo tif = new System.Globalization.CultureInfo("en-US", false).TextInfo;
                            newobj.ViewName = tif.ToTitleCase(newobj.ViewName);

                            newobj.ViewContent = txt;
                            newobj.SQLCatalog = db.Database;
                            newobj.SQLSchema = db.Schema;
                            newobj.SourceServerName = db.ServerInstance;
                            newobj.SQLTip = model.ViewTip;
                            newobj.SQLComment = model.ViewDescr;
                            newobj.DateCreated = DateTime.Now;
                            newobj.DateLastChanged = DateTime.Now;
                            newobj.IsCreatedView = false;
                            string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                            var status = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                            if (status != null)
                            {
                                newobj.StatusId = status.StatusId;
                            }
                            var user1 = context.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                            if(user1 != null )
                            {
                                newobj.CreatedBy = user1.UserName;
                                newobj.ChangedBy = user1.UserName;
                            }

                            // SaveChanges fills in the generated SQLViewId on newobj, which is
                            // then returned to the caller.
                            context.tQQSQLViews.Add(newobj);
                            context.SaveChanges();
                            result.SQLViewId = newobj.SQLViewId;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Checks that each pair of left and right column data types can be compared; it uses the
        /// context only to validate the user and database.
        /// </summary>
        private DefineClauseDataTypeColumnViewModel CheckDefineClauseDataTypePostgreSQL(DefineClauseDataTypeColumnsBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var user = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var result = new DefineClauseDataTypeColumnViewModel();

                // Success is the starting value, so an empty Items list yields IsSuccess true.
                result.IsSuccess = true;
                for (int i = 0; i < model.Items.Count; i++)
                {
                    bool isMatched = false;
                    // Identical type names always match; only differing pairs go through the loose
                    // rules below.
                    if (!model.Items[i].LeftDataType.Equals(model.Items[i].RightDataType))
                    {
                        // When either side is exactly "datetimeoffset", the date rule is skipped,
                        // so "datetimeoffset" against "datetime" fails unless the char rule
                        // applies, while "date" against "datetime2" matches.
                        if (!(model.Items[i].LeftDataType.Equals("datetimeoffset") || model.Items[i].RightDataType.Equals("datetimeoffset"))) //date, DateTimeOffset, date, time
                        {
                            if ((model.Items[i].LeftDataType.Contains("date")) && model.Items[i].RightDataType.Contains("date"))
                            {
                                isMatched = true;
                            }
                        }
                        // Any two types whose names contain "char" match, e.g. "varchar" and
                        // "nvarchar".
                        if ((model.Items[i].LeftDataType.Contains("char")) && model.Items[i].RightDataType.Contains("char")) //varchar, nvarchar
                        {
                            isMatched = true;
                        }
                        // The loop stops at the first mismatch, so FailedItemIndex reports only
                        // the lowest failing index.
                        if (!isMatched)
                        {
                            result.IsSuccess = false;
                            result.FailedItemIndex = i;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Changes a view's status and stamps the changing user and time; the returned flag
        /// reflects whether SaveChanges wrote any rows.
        /// </summary>
        private BooleanViewModel UpdateViewStatusPostgreSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var user = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var query = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (query == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }
                // The record is fetched by id; a missing row throws the same "not found" message
                // used elsewhere.
                var updatedObj = query.FirstOrDefault<tQQSQLView>();
                if (updatedObj == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }

                BooleanViewModel result = new BooleanViewModel(false);

                // If either the current or the requested status row is missing, the status is left
                // unchanged but the user and timestamp below are still saved.
                var oldstatus = context.tQQStatuses.FirstOrDefault(a => a.StatusId == updatedObj.StatusId);
                var newstatus = context.tQQStatuses.FirstOrDefault(a => a.StatusId == model.NewStatusId);
                if (oldstatus != null && newstatus != null)
                {
                    var InProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var AllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var Void = Utility.GetEnumDescription(Constants.Status.Void);
                    var changeableStatusList = new List<string>() { InProcess, AllSaved, Void };
                    // Passes when the old description contains any of the InProcess, AllSaved or
                    // Void descriptions; a view in one of those states returns false without
                    // saving anything.
                    if (!changeableStatusList.Any(oldstatus.StatusDescription.Contains))
                    {
                        if (newstatus.StatusDescription.Equals(Utility.GetEnumDescription(Constants.Status.Active)))
                        {

                            // Activating a view is subject to the license's active-view count for
                            // this database; exceeding it throws before any change is made.
                            var isExceedLimit = _licenseHelperWrapper.IsExceedActiveView(database.Database);
                            if (isExceedLimit)
                            {
                                throw new Exception("Number of active views is exceeded license limitation.");
                            }
                        }

                        updatedObj.StatusId = newstatus.StatusId;

                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }
                // These fields are set on every path that reaches here, including when the status
                // itself was not changed.
                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                context.tQQSQLViews.Attach(updatedObj);
                context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                // SaveChanges returns the number of rows written, so a save that writes nothing
                // reports failure.
                result.IsSuccess = context.SaveChanges() > 0;

                return result;
            }
        }
    }
}
