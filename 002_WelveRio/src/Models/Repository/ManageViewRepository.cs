/*
 * Implements the MySQL-backed view operations: creating and updating imported views from an
 * uploaded SQL script, checking whether column data type pairs are compatible, and changing a
 * view's status. Each method opens its own MySQLEQQueryEntities context. Each first requires an
 * unlocked user and an active database row, and throws an Exception with a user-facing message
 * when any check fails. The script methods read the uploaded bytes as text and parse them with
 * MySQLParserHelper to get the technical view name. They then check the database names found in
 * the script, run the script against the database, and only after it runs save the tqqsqlview
 * record with the AllSaved status.
 */
#region [Used Namespaces]
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

#endregion
namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepository : IManageViewRepository
    {
        /// <summary>
        /// Replaces an existing view's metadata and, when a non-empty script is uploaded, its SQL
        /// definition. With a script it checks name length and uniqueness, refuses a rename while
        /// queries still reference the old name, drops the old view, runs the new script, and
        /// re-runs the stored old script if the new one fails. Without a script only the display
        /// name, tip, comment, status and audit fields change.
        /// </summary>
        private UpdateImportedViewViewModel UpdateImportedViewMySQL(ImportViewBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
            {
                //check user
                tqqaspnetuser userAuth = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (userAuth == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                //check database id
                tqqdatabase usingDatabase = context.tqqdatabases.Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (usingDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                UpdateImportedViewViewModel returnModel = new UpdateImportedViewViewModel();
                //Check exist sql view id
                tqqsqlview updatedObj = context.tqqsqlviews.Where(a => a.SQLViewId == model.SqlViewId).FirstOrDefault();
                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                // Stays empty when no bytes were uploaded, which selects the metadata-only branch
                // below.
                string sqlContent = string.Empty;
                if ((model.Data != null))
                {
                    sqlContent = Utility.ReadTextFromBinary(model.Data);
                }

                if (!string.IsNullOrEmpty(sqlContent))
                {
                    //parse DbObject
                    MySQLParserHelper parse = new MySQLParserHelper(sqlContent);
                    parse.ParseFromScript();
                    if (parse.result.ErrorMsgs != null && parse.result.ErrorMsgs.Count > 0)
                    {
                        // Only the first message is raised, because the throw leaves the loop on
                        // its first pass.
                        foreach (var item in parse.result.ErrorMsgs)
                        {
                            throw new Exception(item);
                        };
                    }
                    else
                    {
                        // 64 characters is MySQL's identifier length limit, so a longer name could
                        // not be created as a view.
                        if (parse.result.TechnicalImportedViewName.Length > 64)
                        {
                            throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                        }

                        //Check duplicate table & view name
                        var objects = context.tqqsqlviews.Where(a => a.SQLName.Equals(parse.result.TechnicalImportedViewName) && a.SQLViewId != model.SqlViewId);
                        if (objects.Count() > 0)
                        {
                            throw new Exception("This technical name already exists on either database or view management table.");
                        }
                        else
                        {
                            //check using query or not
                            if (!parse.result.TechnicalImportedViewName.ToLower().Equals(updatedObj.SQLName.ToLower()))
                            {
                                // Any saved query whose FromObjectName equals the current name
                                // blocks a rename, since after the drop those queries would point
                                // at a view that no longer exists.
                                var usingQueries = context.tqqsqlexecs.Where(a => a.FromObjectName.Equals(updatedObj.SQLName)).ToList();
                                if (usingQueries.Count > 0)
                                {
                                    throw new Exception("Some queries are using this view, you cannot change the view name in your new uploaded file.");
                                }
                            }
                        }
                        //check database name in query
                        var databaseName = context.tqqdatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                        if (databaseName != null)
                        {
                            // Every database name returned for the script must equal the selected
                            // database's name, ignoring case and surrounding spaces; one mismatch
                            // rejects the upload before anything is dropped.
                            var dbNames = GetDatabaseNames(sqlContent);
                            foreach (string dbName in dbNames) {
                                if (!dbName.Trim().ToLower().Equals(databaseName.Database.ToLower()))
                                {
                                    throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", databaseName.Database));
                                }
                            }

                            //drop old object
                            string dropOldObjStr = string.Format("DROP VIEW IF EXISTS `EQQuery`.`{0}`", (updatedObj.SQLName ?? string.Empty).Replace("`", "``"));
                            // The old view is dropped before the new script runs, so a script that
                            // creates the same view name does not collide with the existing
                            // object.
                            context.Database.ExecuteSqlCommand(dropOldObjStr);

                            //create new object
                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\s*\b;\b", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            string[] subParts = regex.Split(sqlContent);
                            try
                            {
                                foreach (string item in subParts)
                                {
                                    // Empty or whitespace-only pieces are skipped so no blank
                                    // command is sent.
                                    if (item.Length > 0 && !string.IsNullOrEmpty(item.Trim()))
                                    {
                                        context.Database.ExecuteSqlCommand(item);
                                    }
                                }
                            }
                            catch
                            {
                                //restore old object
                                if (!string.IsNullOrEmpty(updatedObj.ViewContent))
                                {
                                    // The previously stored script is split and re-run the same
                                    // way to recreate the dropped view; if no old content was
                                    // stored, the view stays dropped.
                                    foreach (string oldItem in regex.Split(updatedObj.ViewContent))
                                    {
                                        if (!string.IsNullOrEmpty(oldItem.Trim()))
                                        {
                                            context.Database.ExecuteSqlCommand(oldItem);
                                        }
                                    }
                                }
                                // Rethrows the original exception so the caller sees why the new
                                // script failed; no record fields are saved on this path.
                                throw;
                            }
                            //execute success then update new data
                            updatedObj.SQLName = parse.result.TechnicalImportedViewName;
                            updatedObj.ViewName = model.ViewName;
                            updatedObj.ViewContent = sqlContent;
                            // Catalog, schema and server come from the selected database row, not
                            // from the script.
                            updatedObj.SQLCatalog = databaseName.Database;
                            updatedObj.SQLSchema = databaseName.Schema;
                            updatedObj.SourceServerName = databaseName.ServerInstance;
                            updatedObj.SQLTip = model.ViewTip;
                            updatedObj.SQLComment = model.ViewDescr;
                            updatedObj.DateLastChanged = DateTime.Now;
                            updatedObj.IsCreatedView = false;
                            //get status code
                            string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                            // The status is looked up by its description text; if no row matches,
                            // StatusId keeps its previous value.
                            var status = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                            if (status != null)
                            {
                                updatedObj.StatusId = status.StatusId;
                            }
                            // ChangedBy keeps its previous value if the user row is not found.
                            tqqaspnetuser user = context.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                            if (user != null)
                            {
                                updatedObj.ChangedBy = user.UserName;
                            }
                            //update
                            context.tqqsqlviews.Attach(updatedObj);
                            // Marking the entity Modified flags every property, so SaveChanges
                            // writes the whole row rather than only changed columns.
                            context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                            context.SaveChanges();

                            returnModel.IsSuccess = true;
                            returnModel.ViewStatus = status.StatusDescription;
                            returnModel.ViewContent = updatedObj.ViewContent;
                        }

                    }
                }
                else
                {
                    //update
                    updatedObj.ViewName = model.ViewName;
                    updatedObj.SQLTip = model.ViewTip;
                    updatedObj.SQLComment = model.ViewDescr;
                    updatedObj.DateLastChanged = DateTime.Now;
                    //get status code
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var status = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (status != null)
                    {
                        updatedObj.StatusId = status.StatusId;
                    }
                    tqqaspnetuser user = context.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                    if (user != null)
                    {
                        updatedObj.ChangedBy = user.UserName;
                    }
                    //update
                    context.tqqsqlviews.Attach(updatedObj);
                    context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                    context.SaveChanges();
                    returnModel.IsSuccess = true;
                    // ViewContent in the returned model is not set on this path.
                    returnModel.ViewStatus = status.StatusDescription;
                }
                return returnModel;
            }
        }
        /// <summary>
        /// Creates a new view from an uploaded script and registers it. It rejects a technical name
        /// already present in tqqsqlviews, checks the database names used by the script, and runs
        /// the script. It then inserts a tqqsqlview with a display name derived from the technical
        /// name and returns the new SQLViewId.
        /// </summary>
        private CreateImportedViewViewModel CreateImportedViewMySQL(ImportViewBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
            {
                //check user
                tqqaspnetuser userAuth = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (userAuth == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                //check database id
                tqqdatabase usingDatabase = context.tqqdatabases.Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (usingDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                CreateImportedViewViewModel returnModel = new CreateImportedViewViewModel();

                // Unlike the update path, an empty script is still handed to the parser, and any
                // error it reports is raised below.
                string sqlContent = string.Empty;
                if ((model.Data != null))
                {
                    sqlContent = Utility.ReadTextFromBinary(model.Data);
                }

                //parse DbObject
                MySQLParserHelper parse = new MySQLParserHelper(sqlContent);
                parse.ParseFromScript();
                if (parse.result.ErrorMsgs != null && parse.result.ErrorMsgs.Count > 0)
                {
                    foreach (var item in parse.result.ErrorMsgs)
                    {
                        throw new Exception(item);
                    };
                }
                else
                {
                    if (parse.result.TechnicalImportedViewName.Length > 64)
                    {
                        throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                    }

                    //Check duplicate table & view name
                    var objects = context.tqqsqlviews.Where(a => a.SQLName.Equals(parse.result.TechnicalImportedViewName));
                    if (objects.Count() > 0)
                    {
                        throw new Exception("This technical name already exists on either database or view management table.");
                    }
                    else
                    {
                        //check database name in query
                        var databaseName = context.tqqdatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                        if (databaseName != null)
                        {
                            var dbNames = GetDatabaseNames(sqlContent);
                            foreach (string dbName in dbNames)
                            {
                                if (!dbName.Trim().ToLower().Equals(databaseName.Database.ToLower()))
                                {
                                    throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", databaseName.Database));
                                }
                            }

                            //create new object
                            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\s*\b;\b", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            string[] subParts = regex.Split(sqlContent);
                            foreach (string item in subParts)
                            {
                                if (item.Length > 0 && !string.IsNullOrEmpty(item.Trim()))
                                {
                                    // There is no drop or restore step here; a failing statement
                                    // propagates and no record is inserted.
                                    context.Database.ExecuteSqlCommand(item);
                                }
                            }
                            //execute success then create new data
                            tqqsqlview newobj = new tqqsqlview();
                            newobj.SQLName = parse.result.TechnicalImportedViewName;
                            // Removes every occurrence of the letters vqq in any of their eight
                            // upper and lower case combinations, anywhere in the name.
                            System.Text.RegularExpressions.Regex replRegex = new System.Text.RegularExpressions.Regex(@"vQQ|vqq|vQq|vqQ|VQQ|VqQ|VQq|Vqq");
                            newobj.ViewName = replRegex.Replace(newobj.SQLName, "");

                            // The database name becomes a character class, not a literal suffix: a
                            // trailing underscore followed by any run of its letters is removed.
                            // With database sales, vqq_order_lines_sales becomes
                            // _order_lines_sales after the step above, then _order_lines here,
                            // then order lines after the underscore step, then Order Lines.
                            System.Text.RegularExpressions.Regex removed_NameRegex = new System.Text.RegularExpressions.Regex(string.Format(@"_[{0}]+$", databaseName.Database), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            newobj.ViewName = removed_NameRegex.Replace(newobj.ViewName, "");
                            newobj.ViewName = newobj.ViewName.Replace("_", " ").Trim();
                            // en-US title casing capitalises the first letter of each word; words
                            // already written entirely in capitals are left as they are.
                            TextInfo myTI = new CultureInfo("en-US", false).TextInfo;
                            newobj.ViewName = myTI.ToTitleCase(newobj.ViewName);
                            newobj.ViewContent = sqlContent;
                            newobj.SQLCatalog = databaseName.Database;
                            newobj.SQLSchema = databaseName.Schema;
                            newobj.SourceServerName = databaseName.ServerInstance;
                            newobj.SQLTip = model.ViewTip;
                            newobj.SQLComment = model.ViewDescr;
                            newobj.DateCreated = DateTime.Now;
                            // Created and changed timestamps come from separate DateTime.Now
                            // calls, so they can differ slightly.
                            newobj.DateLastChanged = DateTime.Now;
                            newobj.IsCreatedView = false;
                            //get status code
                            string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                            var status = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                            if (status != null)
                            {
                                newobj.StatusId = status.StatusId;
                            }
                            tqqaspnetuser user = context.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                            if (user != null)
                            {
                                newobj.CreatedBy = user.UserName;
                                // Both audit names are set only when the user row is found;
                                // otherwise they stay unset on the new record.
                                newobj.ChangedBy = user.UserName;
                            }

                            context.tqqsqlviews.Add(newobj);
                            context.SaveChanges();
                            // SQLViewId is filled in on the entity by SaveChanges from the
                            // inserted row.
                            returnModel.SQLViewId = newobj.SQLViewId;
                        }
                    }
                }
                return returnModel;
            }
        }
        /// <summary>
        /// Decides whether each left and right data type pair is compatible. Identical types always
        /// pass. Differing types pass only when both contain "char", or when both contain "date"
        /// and neither is exactly "datetimeoffset". The comparisons are case-sensitive. For
        /// example, date with datetime passes, datetime with datetimeoffset fails, varchar with
        /// char passes, and int with bigint fails.
        /// </summary>
        private DefineClauseDataTypeColumnViewModel CheckDefineClauseDataTypeMySQL(DefineClauseDataTypeColumnsBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
            {
                //check user
                tqqaspnetuser userAuth = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (userAuth == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                //check database id
                tqqdatabase usingDatabase = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (usingDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                DefineClauseDataTypeColumnViewModel returnModel = new DefineClauseDataTypeColumnViewModel();

                // Starts as success, so an empty Items list returns IsSuccess true with no failed
                // index.
                returnModel.IsSuccess = true;
                for (int i = 0; i < model.Items.Count; i++)
                {
                    bool isDifferenceAccepted = false;
                    if (!model.Items[i].LeftDataType.Equals(model.Items[i].RightDataType))
                    {
                        if (!model.Items[i].LeftDataType.Equals("datetimeoffset")
                            && !model.Items[i].RightDataType.Equals("datetimeoffset"))
                        {
                            if(model.Items[i].LeftDataType.Contains("date") && model.Items[i].RightDataType.Contains("date"))
                            {
                                isDifferenceAccepted = true;
                            }
                        }
                        // The char rule is checked separately from the date rule, so it applies
                        // even when one side is datetimeoffset.
                        if(model.Items[i].LeftDataType.Contains("char") && model.Items[i].RightDataType.Contains("char"))
                        {
                            isDifferenceAccepted = true;
                        }
                        // The scan stops at the first rejected pair; FailedItemIndex holds its
                        // zero-based position, and later pairs are not checked.
                        if (!isDifferenceAccepted)
                        {
                            returnModel.IsSuccess = false;
                            returnModel.FailedItemIndex = i;
                            break;
                        }
                    }
                }
                return returnModel;
            }
        }
        /// <summary>
        /// Moves a view to a new status. The change is refused with IsSuccess false and nothing
        /// saved when the current status description contains the InProcess, AllSaved or Void
        /// description. Moving into Active also checks the license's active-view limit for the
        /// selected database. If either status row is missing, the status stays the same but the
        /// audit fields are still saved.
        /// </summary>
        private BooleanViewModel UpdateViewStatusMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
            {
                //check user
                tqqaspnetuser userAuth = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (userAuth == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                //check database id
                tqqdatabase usingDatabase = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (usingDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                //Check exist sql view id
                var objects = context.tqqsqlviews.Where(s => s.SQLViewId == model.SQLViewId);
                if (objects == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                tqqsqlview updatedObj = objects.FirstOrDefault();
                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                BooleanViewModel result = new BooleanViewModel(false);
                //Check origin status and new status
                var originStatus = context.tqqstatus.Where(a => a.StatusId == updatedObj.StatusId).FirstOrDefault();
                var newStatus = context.tqqstatus.Where(a => a.StatusId == model.NewStatusId).FirstOrDefault();
                if (originStatus != null && newStatus != null)
                {
                    string inprocessStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    string allSavedStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    string voidStr = Utility.GetEnumDescription(Constants.Status.Void);
                    var systemStatus = new List<string> { inprocessStr, allSavedStr, voidStr };
                    // Contains is a substring test on the current description, so a description
                    // that only includes one of these texts also counts as a system status.
                    if (!systemStatus.Any(originStatus.StatusDescription.Contains))
                    {
                        if (newStatus.StatusDescription.Equals(Utility.GetEnumDescription(Constants.Status.Active)))
                        {
                            // Only moves into Active are limited, and the limit is checked by the
                            // selected database's name.
                            bool isExceedLimit = LicenseHelper.IsExceedActiveView(usingDatabase.Database);
                            if (isExceedLimit == true)
                            {
                                throw new Exception("Number of active views is exceeded license limitation.");
                            }
                        }
                        updatedObj.StatusId = newStatus.StatusId;
                    }
                    else
                    {
                        // Returns before any save, so ChangedBy and DateLastChanged keep their old
                        // values.
                        result.IsSuccess = false;
                        return result;
                    }
                }
                // Also reached when either status row was not found; then only these audit fields
                // change.
                updatedObj.ChangedBy = userAuth.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                context.tqqsqlviews.Attach(updatedObj);
                context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                // Success means SaveChanges reported at least one written row.
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }
    }
}
