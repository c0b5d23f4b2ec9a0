/*
 * Imports a view from an uploaded script, checks whether pairs of column data types can be mapped
 * to each other, and changes a stored view's status, all against the MySQL tables for this
 * repository. Each method opens its own context from _mySQLEQQDbContext, which is disposed when
 * the method returns. Each method first requires a user row with LockoutEnabled false and an
 * active database row, and throws otherwise. On import, the uploaded bytes become script text,
 * which goes to MySQLParserHelper for the view name. The statements are then run through
 * _executor, and only after that is the tqqsqlviews row saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        private CreateImportedViewViewModel CreateImportedViewMySQL(ImportViewBindingModel model, string userId)
        {
            using (ModelContexts.MySQLContext.MySQLEQQueryEntities entities = _mySQLEQQDbContext.Create())
            {
                var existingUser = entities.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false)
                    .FirstOrDefault();
                if (existingUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existingDb = entities.tqqdatabases.Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive)
                    .FirstOrDefault();
                if (existingDb == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                CreateImportedViewViewModel result = new CreateImportedViewViewModel();

                string scriptContent = string.Empty;

                // When Data is null the script stays empty and is still handed to the parser, so
                // any complaint about an empty script comes from the parser's error list.
                if (model.Data != null)
                {
                    scriptContent = Utility.ReadTextFromBinary(model.Data);
                }

                MySQLParserHelper parserHelper = new MySQLParserHelper(scriptContent);
                parserHelper.ParseFromScript();

                // The first parser error message is thrown as the exception, so the caller sees
                // one message even when the parser reported several.
                if (parserHelper.result.ErrorMsgs != null && parserHelper.result.ErrorMsgs.Count > 0)
                {
                    foreach (string msg in parserHelper.result.ErrorMsgs)
                    {
                        throw new Exception(msg);
                    }

                    return result;
                }

                // Names longer than 64 characters are rejected before anything touches the
                // database.
                if (parserHelper.result.TechnicalImportedViewName.Length > 64)
                {
                    throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 64));
                }

                // The name comparison uses only the tqqsqlviews table, so a matching SQLName row
                // stops the import before any statement is executed.
                var viewExists = entities.tqqsqlviews.Where(a => a.SQLName.Equals(parserHelper.result.TechnicalImportedViewName));
                if (viewExists.Count() > 0)
                {
                    throw new Exception("This technical name already exists on either database or view management table.");
                }

                // This lookup drops the IsActive filter; if it finds nothing, no statement runs,
                // no row is saved and the result keeps its default SQLViewId.
                var usingDatabase = entities.tqqdatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();

                if (usingDatabase != null)
                {
                    // Every database name that GetDatabaseNames finds in the script must equal the
                    // selected database, ignoring case and surrounding spaces. The first mismatch
                    // throws before any statement is executed.
                    List<string> listOfDbNames = GetDatabaseNames(scriptContent);

                    foreach (string dbName in listOfDbNames)
                    {
                        if (!(dbName.Trim().ToLower().Equals(usingDatabase.Database.ToLower())))
                        {
                            throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", usingDatabase.Database));
                        }
                    }

                    Regex r = new Regex(@"^\s*\b;\b", RegexOptions.Multiline | RegexOptions.IgnoreCase);

                    // The script is split with this pattern, and the pieces are executed one by
                    // one in order.
                    string[] substrings = r.Split(scriptContent);

                    foreach (string substring in substrings)
                    {
                        // Empty and whitespace-only pieces are skipped. If one piece fails, its
                        // exception propagates, pieces already run stay applied, and no
                        // tqqsqlviews row is added.
                        if (substring.Length > 0 && !string.IsNullOrEmpty(substring.Trim()))
                        {
                            _executor.ExecuteNonQuery(substring);
                        }
                    }

                    ModelContexts.MySQLContext.tqqsqlview tqqsqlview = new ModelContexts.MySQLContext.tqqsqlview();
                    tqqsqlview.SQLName = parserHelper.result.TechnicalImportedViewName;

                    // Replace removes every occurrence of the prefix in any letter case, not only
                    // one at the start of the name.
                    Regex regexViewNamePrefix = new Regex("vQQ|vqq|vQq|vqQ|VQQ|VqQ|VQq|Vqq");
                    tqqsqlview.ViewName = regexViewNamePrefix.Replace(tqqsqlview.SQLName, "");

                    // The character class is built from the letters of the database name, so this
                    // strips an underscore followed by a trailing run made only of those letters.
                    // With database "shop", "sales_orders_shop" becomes "sales_orders", and
                    // "sales_hops" would become "sales" as well.
                    Regex regexViewNameSuffix = new Regex("_[" + usingDatabase.Database + "]+$", RegexOptions.IgnoreCase);
                    tqqsqlview.ViewName = regexViewNameSuffix.Replace(tqqsqlview.ViewName, "");

                    // Traced through the whole chain, SQLName "vqqsales_orders_shop" becomes
                    // "sales_orders_shop", then "sales_orders", then "sales orders", and finally
                    // "Sales Orders" after title casing.
                    tqqsqlview.ViewName = tqqsqlview.ViewName.Replace("_", " ").Trim();
                    System.Globalization.TextInfo textInfo = new System.Globalization.CultureInfo("en-US", false).TextInfo;
                    tqqsqlview.ViewName = textInfo.ToTitleCase(tqqsqlview.ViewName);

                    // The full uploaded script is stored as the view content, not only the
                    // statement that creates the view.
                    tqqsqlview.ViewContent = scriptContent;
                    tqqsqlview.SQLCatalog = usingDatabase.Database;
                    tqqsqlview.SQLSchema = usingDatabase.Schema;
                    tqqsqlview.SourceServerName = usingDatabase.ServerInstance;
                    tqqsqlview.SQLTip = model.ViewTip;
                    tqqsqlview.SQLComment = model.ViewDescr;
                    tqqsqlview.DateCreated = DateTime.Now;
                    tqqsqlview.DateLastChanged = DateTime.Now;
                    tqqsqlview.IsCreatedView = false;

                    // The status row is found by the description text of the AllSaved enum value;
                    // if no row matches, StatusId is left unset.
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    ModelContexts.MySQLContext.tqqstatu newStatus = entities.tqqstatus.Where(a => a.StatusDescription == sttStr)
                                .FirstOrDefault();

                    if (newStatus != null)
                    {
                        tqqsqlview.StatusId = newStatus.StatusId;
                    }

                    // This second user lookup has no lockout filter; CreatedBy and ChangedBy are
                    // filled only when the row is found.
                    var existingUserObj = entities.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                    if (existingUserObj != null)
                    {
                        tqqsqlview.CreatedBy = existingUserObj.UserName;
                        tqqsqlview.ChangedBy = existingUserObj.UserName;
                    }

                    entities.tqqsqlviews.Add(tqqsqlview);
                    entities.SaveChanges();

                    // The id is read after SaveChanges, once the database has assigned it to the
                    // new row.
                    result.SQLViewId = tqqsqlview.SQLViewId;
                }

                return result;
            }
        }

        /// <summary>
        /// Checks the items in order and stops at the first pair that cannot be mapped, storing its
        /// index in FailedItemIndex. An empty Items list leaves IsSuccess true.
        /// </summary>
        private DefineClauseDataTypeColumnViewModel CheckDefineClauseDataTypeMySQL(DefineClauseDataTypeColumnsBindingModel model, string userId)
        {
            using (ModelContexts.MySQLContext.MySQLEQQueryEntities entities = _mySQLEQQDbContext.Create())
            {
                var existingUser = entities.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false)
                    .FirstOrDefault();
                if (existingUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existingDb = entities.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive)
                    .FirstOrDefault();
                if (existingDb == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var result = new DefineClauseDataTypeColumnViewModel();
                result.IsSuccess = true;

                for (int i = 0; i < model.Items.Count; i++)
                {
                    bool isAbleToMap = false;
                    // Identical type names always pass, and the comparisons are case-sensitive.
                    if (!model.Items[i].LeftDataType.Equals(model.Items[i].RightDataType))
                    {
                        // Two date-like types pass only when neither is exactly "datetimeoffset".
                        // For example, "datetime" with "date" passes, but "datetimeoffset" with
                        // "date" does not.
                        if (!model.Items[i].LeftDataType.Equals("datetimeoffset") && !model.Items[i].RightDataType.Equals("datetimeoffset"))
                        {
                            if (model.Items[i].LeftDataType.Contains("date") && model.Items[i].RightDataType.Contains("date"))
                            {
                                isAbleToMap = true;
                            }
                        }

                        // Any two types containing "char" pass, for example "varchar" with
                        // "nchar". A pair such as "int" with "bigint" matches neither rule and
                        // fails.
                        if (model.Items[i].LeftDataType.Contains("char") && model.Items[i].RightDataType.Contains("char"))
                        {
                            isAbleToMap = true;
                        }

                        if (isAbleToMap == false)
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
        /// Changes a view's status and stamps who changed it and when, then reports whether
        /// SaveChanges wrote at least one row.
        /// </summary>
        private BooleanViewModel UpdateViewStatusMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (ModelContexts.MySQLContext.MySQLEQQueryEntities entities = _mySQLEQQDbContext.Create())
            {
                var existingUserObj = entities.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false)
                    .FirstOrDefault();
                if (existingUserObj == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existingDb = entities.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive)
                    .FirstOrDefault();
                if (existingDb == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // An unknown SQLViewId throws before any status is looked up.
                var existingObj = entities.tqqsqlviews.Where(s => s.SQLViewId == model.SQLViewId);
                if (!existingObj.Any())
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                ModelContexts.MySQLContext.tqqsqlview updatedObj = existingObj.FirstOrDefault();

                var result = new BooleanViewModel(false);

                var oldStatus = entities.tqqstatus.Where(a => a.StatusId == updatedObj.StatusId).FirstOrDefault();
                var newStatus = entities.tqqstatus.Where(a => a.StatusId == model.NewStatusId).FirstOrDefault();

                // If either status row is missing, the status stays as it was, but ChangedBy and
                // DateLastChanged are still saved below.
                if (oldStatus != null && newStatus != null)
                {
                    string inProcessStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    string allSavedStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    string voidStr = Utility.GetEnumDescription(Constants.Status.Void);

                    List<string> listOfNotAbleToChange = new List<string>() { inProcessStr, allSavedStr, voidStr };

                    // The old status blocks the change when its description contains the text of
                    // InProcess, AllSaved or Void. In that case the method returns false without
                    // saving anything.
                    if (!(listOfNotAbleToChange.Any(oldStatus.StatusDescription.Contains)))
                    {
                        // Only a move to the Active status is checked against the license count
                        // for the database's name; exceeding it throws and nothing is saved.
                        if (newStatus.StatusDescription.Equals(Utility.GetEnumDescription(Constants.Status.Active)))
                        {
                            bool isExceeded = _licenseHelperWrapper.IsExceedActiveView(existingDb.Database);
                            if (isExceeded)
                            {
                                throw new Exception("Number of active views is exceeded license limitation.");
                            }
                        }

                        updatedObj.StatusId = newStatus.StatusId;
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                updatedObj.ChangedBy = existingUserObj.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                entities.tqqsqlviews.Attach(updatedObj);
                // The whole entity is marked modified so SaveChanges writes all of its columns.
                // IsSuccess is true when at least one row is affected.
                entities.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                result.IsSuccess = entities.SaveChanges() > 0;

                return result;
            }
        }
    }
}
