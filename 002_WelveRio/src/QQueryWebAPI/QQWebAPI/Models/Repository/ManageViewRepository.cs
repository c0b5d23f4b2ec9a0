/*
 * Creates, re-imports and checks SQL Server views that users upload as script files, and changes
 * the status of a stored view record. Each method opens its own SQLServerEQQueryEntities context
 * and refuses to go on unless the user exists with LockoutEnabled false and the chosen database
 * row is active. An upload is decoded to text, parsed with MSSQLParserHelper to get the view's
 * technical name, and checked for length, name clashes and the databases it references. The
 * tQQSQLViews row is then saved, and the script is run batch by batch against the same connection.
 * The create and update paths repeat the same status and user lookups, so a change to one usually
 * needs the same change in the other.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelveRio.Models.Repository
{
    public class ManageViewRepository : IManageViewRepository
    {
        #region MSSQL functions

        /// <summary>
        /// Re-imports an existing view. With a file, the old SQL view is dropped, the record is
        /// rewritten and the new script runs inside one transaction. Without a file, only the
        /// display fields are changed and no SQL runs. Throws on the first failed check, so nothing
        /// is saved when validation fails.
        /// </summary>
        private UpdateImportedViewViewModel UpdateImportedViewMSSQL(ImportViewBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
            {
                // A user whose LockoutEnabled flag is true is treated as inactive here, so an
                // existing but locked-out user is rejected the same way as an unknown id.
                tQQAspNetUser currentUser = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var usingDb = context.tQQDatabases.Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (usingDb == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                UpdateImportedViewViewModel result = new UpdateImportedViewViewModel();
                var view = context.tQQSQLViews.Where(a => a.SQLViewId == model.SqlViewId).FirstOrDefault();
                if (view == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // If Data is null or decodes to an empty string, control goes to the metadata-only
                // else branch further down.
                string fileData = string.Empty;
                if (model.Data != null)
                {
                    fileData = Utility.ReadTextFromBinary(model.Data);
                }

                if (!string.IsNullOrEmpty(fileData))
                {
                    MSSQLParserHelper parser = new MSSQLParserHelper();
                    MSSQLParserResult parseResult = parser.ParseImportView(fileData);

                    // Throwing inside the loop means only the first parse error's message reaches
                    // the caller.
                    if (parseResult.ParseErrors != null && parseResult.ParseErrors.Count > 0)
                    {
                        foreach (var error in parseResult.ParseErrors)
                        {
                            throw new Exception(error.Message);
                        }
                    }
                    else
                    {
                        // 128 characters is SQL Server's limit for an identifier, so a longer name
                        // could not be created as a view.
                        if (parseResult.Visitor.TechnicalImportedViewName.Length > 128)
                        {
                            throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 128));
                        }
                        // The view's own id is excluded, so uploading a file that keeps the
                        // current name is not a clash. Any other row with that SQLName blocks the
                        // upload.
                        var existingViews = context.tQQSQLViews.Where(a => a.SQLName.Equals(parseResult.Visitor.TechnicalImportedViewName) && a.SQLViewId != model.SqlViewId);
                        if (existingViews.Count() > 0)
                        {
                            throw new Exception("This technical name already exists on either database or view management table.");
                        }

                        // The comparison ignores case, so changing only the letter case of the
                        // name is allowed even when execs depend on it. A real rename is refused
                        // while any tQQSQLExecs row still reads from the old name.
                        if (!parseResult.Visitor.TechnicalImportedViewName.ToLower().Equals(view.SQLName.ToLower()))
                        {
                            List<tQQSQLExec> execs = context.tQQSQLExecs.Where(a => a.FromObjectName.Equals(view.SQLName)).ToList();
                            if (execs.Count > 0)
                            {
                                throw new Exception("Some queries are using this view, you cannot change the view name in your new uploaded file.");
                            }
                        }

                        var usingDatabase = context.tQQDatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                        if (usingDatabase != null)
                        {
                            // Each database name that the script references must equal the
                            // selected database after trimming and ignoring case. A script that
                            // names no database passes this loop.
                            List<string> dbNames = GetDatabaseNames(fileData);
                            foreach (var item in dbNames)
                            {
                                if (!item.Trim().ToLower().Equals(usingDatabase.Database.ToLower()))
                                {
                                    throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", usingDatabase.Database));
                                }
                            }

                            // The old view is dropped before the new script runs. Otherwise a
                            // CREATE VIEW batch with the same name would meet the existing object.
                            // Both the drop and the batches run in this transaction, which is
                            // committed only after every batch succeeds.
                            var transaction = context.Database.BeginTransaction();
                            // The name goes in as parameter @p0 and is wrapped with QUOTENAME
                            // inside dynamic SQL. The DROP runs only if sys.views has a dbo view
                            // with that name, so a view missing on the server does not stop the
                            // update.
                            context.Database.ExecuteSqlCommand("DECLARE @dropSql nvarchar(max) = N'DROP VIEW [dbo].' + QUOTENAME(@p0); IF  EXISTS (SELECT * FROM sys.views WHERE object_id = OBJECT_ID(N'[dbo].' + QUOTENAME(@p0))) EXEC(@dropSql)", view.SQLName);

                            // The catalog, schema and server are copied from the selected database
                            // row, so the record always describes where the script was just run.
                            view.SQLName = parseResult.Visitor.TechnicalImportedViewName;
                            view.ViewName = model.ViewName;
                            view.ViewContent = fileData;
                            view.SQLCatalog = usingDatabase.Database;
                            view.SQLSchema = usingDatabase.Schema;
                            view.SourceServerName = usingDatabase.ServerInstance;
                            view.SQLTip = model.ViewTip;
                            view.SQLComment = model.ViewDescr;
                            view.DateLastChanged = DateTime.Now;
                            view.IsCreatedView = false;

                            // The status is looked up by its enum description text. If no
                            // tQQStatus row has that description, StatusId keeps its previous
                            // value.
                            string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                            var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                            if (stt != null)
                            {
                                view.StatusId = stt.StatusId;
                            }
                            var queryAccount = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                            if (queryAccount != null)
                            {
                                view.ChangedBy = queryAccount.UserName;
                            }
                            // Setting the state to Modified makes Entity Framework write every
                            // mapped column, not just the ones assigned above.
                            context.tQQSQLViews.Attach(view);
                            context.Entry(view).State = EntityState.Modified;
                            context.SaveChanges();
                            // Splits the script at lines that start with GO, ignoring case and
                            // leading whitespace. For example, "CREATE VIEW v AS SELECT 1\nGO\n"
                            // splits into "CREATE VIEW v AS SELECT 1\n" and "\n", and the
                            // whitespace-only piece is skipped below. Each batch runs on its own
                            // because ExecuteSqlCommand does not understand GO.
                            Regex w = new Regex("^\\s*\\bGO\\b", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                            string[] subcommands = w.Split(fileData);
                            foreach (string executeCommand in subcommands)
                            {
                                if (executeCommand.Length > 0 && (!string.IsNullOrEmpty(executeCommand.Trim())))
                                {
                                    bool y = context.Database.ExecuteSqlCommand(executeCommand) > 0;
                                }
                            }
                            // Committed only after the record save and every batch have run
                            // without throwing.
                            transaction.Commit();
                            result.IsSuccess = true;
                            result.ViewStatus = stt.StatusDescription;
                            result.ViewContent = view.ViewContent;
                        }
                    }
                }
                else
                {
                    // No file given: only the name, tip, description, status and audit fields
                    // change, and the stored script and the SQL view stay as they are.
                    view.ViewName = model.ViewName;
                    view.SQLTip = model.ViewTip;
                    view.SQLComment = model.ViewDescr;
                    view.DateLastChanged = DateTime.Now;
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        view.StatusId = stt.StatusId;
                    }
                    var queryAccount = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                    if (queryAccount != null)
                    {
                        view.ChangedBy = queryAccount.UserName;
                    }
                    context.tQQSQLViews.Attach(view);
                    context.Entry(view).State = EntityState.Modified;
                    context.SaveChanges();
                    result.IsSuccess = true;
                    result.ViewStatus = stt.StatusDescription;
                }
                return result;
            }
        }

        /// <summary>
        /// Creates a view record from an uploaded script and runs the script. Unlike the update
        /// path, it parses even when the file is empty and uses no explicit transaction. It returns
        /// the new SQLViewId, or a result without it when the database row lookup finds nothing.
        /// </summary>
        private CreateImportedViewViewModel CreateImportedViewMSSQL(ImportViewBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
            {
                tQQAspNetUser currentUser = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var usingDb = context.tQQDatabases.Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (usingDb == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                CreateImportedViewViewModel result = new CreateImportedViewViewModel();
                MSSQLParserHelper parser = new MSSQLParserHelper();
                string fileData = string.Empty;
                if (model.Data != null)
                {
                    fileData = Utility.ReadTextFromBinary(model.Data);
                }

                // The parser's Visitor supplies TechnicalImportedViewName, the name that both the
                // record and the duplicate check use.
                MSSQLParserResult parseResult = parser.ParseImportView(fileData);
                if (parseResult.ParseErrors != null && parseResult.ParseErrors.Count > 0)
                {
                    foreach (var error in parseResult.ParseErrors)
                    {
                        throw new Exception(error.Message);
                    }
                }
                else
                {
                    if (parseResult.Visitor.TechnicalImportedViewName.Length > 128)
                    {
                        throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 128));
                    }
                    // No id is excluded here, so any existing record with the same SQLName blocks
                    // the create.
                    var existingViews = context.tQQSQLViews.Where(a => a.SQLName.Equals(parseResult.Visitor.TechnicalImportedViewName));
                    if (existingViews.Count() > 0)
                    {
                        throw new Exception("This technical name already exists on either database or view management table.");
                    }
                    var usingDatabase = context.tQQDatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                    if (usingDatabase != null)
                    {
                        List<string> dbNames = GetDatabaseNames(fileData);
                        foreach (var item in dbNames)
                        {
                            if (!item.Trim().ToLower().Equals(usingDatabase.Database.ToLower()))
                            {
                                throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", usingDatabase.Database));
                            }
                        }
                        var newView = new tQQSQLView();
                        newView.SQLName = parseResult.Visitor.TechnicalImportedViewName;
                        // Removes every occurrence of "vqq" in any letter case from the technical
                        // name to start building the display name.
                        Regex vrx = new Regex("vQQ|vqq|vQq|vqQ|VQQ|VqQ|VQq|Vqq");
                        newView.ViewName = vrx.Replace(newView.SQLName, "");
                        // The brackets make a character class, so this removes a trailing
                        // underscore followed by any run of characters found in the database name.
                        // Example: database "Sales" and SQLName "vQQ_customer_orders_sales" first
                        // give "_customer_orders_sales", then "_customer_orders".
                        Regex dbnameRegex = new Regex($@"_[{usingDatabase.Database}]+$", RegexOptions.IgnoreCase);
                        newView.ViewName = dbnameRegex.Replace(newView.ViewName, "");
                        newView.ViewName = newView.ViewName.Replace("_", " ").Trim();

                        // Continuing the example: the underscores become spaces, giving "customer
                        // orders" after trimming, and ToTitleCase turns it into "Customer Orders".
                        // ToTitleCase leaves words that are all upper case unchanged.
                        TextInfo format = new CultureInfo("en-US", false).TextInfo;
                        newView.ViewName = format.ToTitleCase(newView.ViewName);

                        newView.ViewContent = fileData;
                        newView.SQLCatalog = usingDatabase.Database;
                        newView.SQLSchema = usingDatabase.Schema;
                        newView.SourceServerName = usingDatabase.ServerInstance;
                        newView.SQLTip = model.ViewTip;
                        newView.SQLComment = model.ViewDescr;
                        newView.DateCreated = DateTime.Now;
                        newView.DateLastChanged = DateTime.Now;
                        newView.IsCreatedView = false;
                        string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                        var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (stt != null)
                        {
                            newView.StatusId = stt.StatusId;
                        }
                        var queryAccount = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                        if (queryAccount != null)
                        {
                            newView.CreatedBy = queryAccount.UserName;
                            newView.ChangedBy = queryAccount.UserName;
                        }
                        // The record is saved before the batches run, and SaveChanges commits on
                        // its own. The row therefore already exists when a batch throws.
                        context.tQQSQLViews.Add(newView);
                        context.SaveChanges();
                        Regex r = new Regex("^\\s*\\bGO\\b", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        string[] subcommands = r.Split(fileData);
                        foreach (string executeCommand in subcommands)
                        {
                            if (executeCommand.Length > 0 && (!string.IsNullOrEmpty(executeCommand.Trim())))
                            {
                                bool y = context.Database.ExecuteSqlCommand(executeCommand) > 0;
                            }
                        }
                        // Read after SaveChanges, which is when Entity Framework writes back any
                        // key the store generated.
                        result.SQLViewId = newView.SQLViewId;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Checks the pairs of column types in a define clause, in order. It stops at the first
        /// pair that does not fit, records its index and sets IsSuccess to false. An empty Items
        /// list returns success.
        /// </summary>
        private DefineClauseDataTypeColumnViewModel CheckDefineClauseDataTypeMSSQL(DefineClauseDataTypeColumnsBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
            {
                tQQAspNetUser currentUser = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var usingDb = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (usingDb == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                var result = new DefineClauseDataTypeColumnViewModel();
                result.IsSuccess = true;
                for (int i = 0; i < model.Items.Count; i++)
                {
                    bool matchSideTypes = false;
                    // Identical type strings always match. The comparison is case-sensitive, so
                    // "INT" against "int" goes through the looser rules below and fails.
                    if (!model.Items[i].LeftDataType.Equals(model.Items[i].RightDataType))
                    {
                        // Date types match each other when both names contain "date", except
                        // datetimeoffset. For example, "date" with "datetime2" matches, but
                        // "datetimeoffset" with "datetime" does not.
                        if (!model.Items[i].LeftDataType.Equals("datetimeoffset") && !model.Items[i].RightDataType.Equals("datetimeoffset"))
                        {
                            if (model.Items[i].LeftDataType.Contains("date") && model.Items[i].RightDataType.Contains("date"))
                            {
                                matchSideTypes = true;
                            }
                        }
                        // Any two character types match, for example "varchar" with "nvarchar". A
                        // pair such as "int" with "bigint" fits neither rule and fails.
                        if (model.Items[i].LeftDataType.Contains("char") && model.Items[i].RightDataType.Contains("char"))
                        {
                            matchSideTypes = true;
                        }
                        // The break keeps FailedItemIndex on the first mismatch, so later pairs
                        // are never checked.
                        if (!matchSideTypes)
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
        /// Moves a view to a new status unless its current status is one of the in-process, saved
        /// or void states. Moving to Active is checked against the license limit. The audit fields
        /// are saved even when either status row is not found.
        /// </summary>
        private BooleanViewModel UpdateViewStatusMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
            {
                tQQAspNetUser currentUser = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var usingDb = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (usingDb == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // Where only runs when FirstOrDefault is called, so the existence check comes from
                // updatedObj below.
                var query = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (query == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                var updatedObj = query.FirstOrDefault();
                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                BooleanViewModel result = new BooleanViewModel(false);
                var currentStatus = context.tQQStatus.Where(a => a.StatusId == updatedObj.StatusId).FirstOrDefault();
                var newStatus = context.tQQStatus.Where(a => a.StatusId == model.NewStatusId).FirstOrDefault();
                if (currentStatus != null && newStatus != null)
                {
                    string inprocessNodeStatus = Utility.GetEnumDescription(Constants.Status.InProcess);
                    string savedNodeStatus = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    string voidNodeStatus = Utility.GetEnumDescription(Constants.Status.Void);
                    List<string> nodeStatuses = new List<string>() { inprocessNodeStatus, savedNodeStatus, voidNodeStatus };
                    // Any(...Contains) is true when the current description contains any of the
                    // three descriptions as a substring, not only when it equals one.
                    var node = nodeStatuses.Any(currentStatus.StatusDescription.Contains);
                    if (!node)
                    {
                        // The license check runs only for a change to Active and counts against
                        // the selected database's name.
                        if (newStatus.StatusDescription.Equals(Utility.GetEnumDescription(Constants.Status.Active)))
                        {
                            var isExceed = LicenseHelper.IsExceedActiveView(usingDb.Database);
                            if (isExceed)
                            {
                                throw new Exception("Number of active views is exceeded license limitation.");
                            }
                        }
                        updatedObj.StatusId = newStatus.StatusId;
                    }
                    else
                    {
                        // Returns before the audit fields are touched, so nothing is saved for a
                        // view in one of these states.
                        result.IsSuccess = false;
                        return result;
                    }
                }
                // Reached both after a status change and when either status lookup returned null.
                // In the second case only ChangedBy and DateLastChanged are saved.
                updatedObj.ChangedBy = currentUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                context.tQQSQLViews.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;
                // Success is true only when SaveChanges reports at least one row written.
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }

        #endregion
    }
}
