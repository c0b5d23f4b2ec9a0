/*
 * Implements the SQL Server side of three view-management operations, each opening its own context
 * from _sQLServerEQQDbContext and first requiring an unlocked user and an active database row.
 * Importing reads an uploaded script and parses it. It then enforces name length, uniqueness and
 * single-database rules, stores a tQQSQLView metadata row, and runs the script batch by batch
 * through _executor, deleting the row again if a batch fails. The data-type check walks column
 * pairs and reports the first pair whose types are not deemed compatible. The status update
 * changes a view's status unless its current status is blocked, consulting the license helper
 * before activation.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns a model holding the new SQLViewId; every validation failure throws an exception
        /// instead of returning a result.
        /// </summary>
        private CreateImportedViewViewModel CreateImportedViewMSSQL(ImportViewBindingModel model, string userId)
        {
            using (var dbContext = _sQLServerEQQDbContext.Create())
            {
                // A user passes only when the id matches and LockoutEnabled is false.
                var user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var databaseEntity = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (databaseEntity == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var result = new CreateImportedViewViewModel();
                var parser = new MSSQLParserHelper();
                // When no file data is supplied, the parser receives this empty string.
                var query = string.Empty;

                if (model.Data != null)
                {
                    query = Utility.ReadTextFromBinary(model.Data);
                }
                var parseResult = parser.ParseImportView(query);

                // Only the first parse error reaches the caller, because the throw inside the loop
                // ends it on the first message.
                if (parseResult.ParseErrors != null && parseResult.ParseErrors.Count > 0)
                {
                    foreach (var Message in parseResult.ParseErrors)
                    {
                        throw new Exception(Message.Message);
                    }
                }
                else
                {
                    // 128 characters is the SQL Server limit for an identifier, so a longer view
                    // name could not be created.
                    if (parseResult.Visitor.TechnicalImportedViewName.Length > 128)
                    {
                        throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.", 128));
                    }

                    //Check view technical name must not exist on database and table
                    var existView = dbContext.tQQSQLViews.Where(a => a.SQLName.Equals(parseResult.Visitor.TechnicalImportedViewName));
                    // The name is compared against SQLName values already stored in tQQSQLViews;
                    // any match rejects the import before anything is written or executed.
                    if (existView.Count() > 0)
                    {
                        throw new Exception("This technical name already exists on either database or view management table.");
                    }

                    

                    //check create or alter other database
                    var database = dbContext.tQQDatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                    if (database != null)
                    {
                        // Every database name the script references must equal the selected
                        // database after trimming, ignoring case; for example, a script naming
                        // "Sales" passes for database "sales", while one that also names "Archive"
                        // throws at that name.
                        var dbSMEList = GetDatabaseNames(query);
                        foreach (var dbNameSME in dbSMEList)
                        {
                            if (!dbNameSME.Trim().ToLower().Equals(database.Database.ToLower()))
                            {
                                throw new Exception(String.Format("Create view failed! You cannot create view outside of {0} database.", database.Database));
                            }
                        }

                        var view = new tQQSQLView();
                        view.SQLName = parseResult.Visitor.TechnicalImportedViewName;

                        // The alternatives cover all eight casings of the three-letter prefix, so
                        // "vqq_Sales" and "VQQ_Sales" both become "_Sales"; the prefix is removed
                        // wherever it appears, not only at the start.
                        var removedQQ = new Regex(@"vQQ|vqq|vQq|vqQ|VQQ|VqQ|VQq|Vqq");
                        view.ViewName = removedQQ.Replace(view.SQLName, "");

                        Regex regexRemoveDB = new Regex(@"_[" + database.Database + "]+$", RegexOptions.IgnoreCase);
                        view.ViewName = regexRemoveDB.Replace(view.ViewName, "");

                        // Underscores become spaces and title casing capitalises each word, so
                        // "_sales report" turns into "Sales Report"; words already in capitals
                        // stay as they are.
                        view.ViewName = view.ViewName.Replace("_", " ").Trim();
                        TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;
                        view.ViewName = textInfo.ToTitleCase(view.ViewName);

                        view.ViewContent = query;
                        view.SQLCatalog = database.Database;
                        view.SQLSchema = database.Schema;
                        view.SourceServerName = database.ServerInstance;
                        view.SQLTip = model.ViewTip;
                        view.SQLComment = model.ViewDescr;
                        view.DateCreated = DateTime.Now;
                        view.DateLastChanged = DateTime.Now;
                        view.IsCreatedView = false;

                        // The status row is found by the enum's description text; if no row
                        // matches, StatusId keeps its default value.
                        string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                        var statusEntity = dbContext.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (statusEntity != null)
                        {
                            view.StatusId = statusEntity.StatusId;
                        }

                        var tQQUser = dbContext.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                        if (tQQUser != null)
                        {
                            view.CreatedBy = tQQUser.UserName;
                            view.ChangedBy = tQQUser.UserName;
                        }

                        // The metadata row is saved before the script runs, so the catch below can
                        // delete it again if execution fails.
                        dbContext.tQQSQLViews.Add(view);
                        dbContext.SaveChanges();

                        //create view
                        Regex regex = new Regex(@"^\s*\bGO\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        string[] results = regex.Split(query);
                        try
                        {
                            foreach (var stmt in results)
                            {
                                if (stmt.Length > 0 && !String.IsNullOrEmpty(stmt.Trim()))
                                {
                                    _executor.ExecuteNonQuery(stmt);
                                }
                            }
                        }
                        catch
                        {
                            // The catch undoes the earlier save by deleting the metadata row, then
                            // rethrows the original error to the caller.
                            dbContext.tQQSQLViews.Remove(view);
                            dbContext.SaveChanges();
                            throw;
                        }

                        result.SQLViewId = view.SQLViewId;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Validates the user and database like the other operations, but the verdict depends only
        /// on model.Items; an empty list yields IsSuccess true.
        /// </summary>
        private DefineClauseDataTypeColumnViewModel CheckDefineClauseDataTypeMSSQL(DefineClauseDataTypeColumnsBindingModel model, string userId)
        {

            using (var dbContext = _sQLServerEQQDbContext.Create())
            {
                var user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                //check whether the database is valid
                var databaseEntity = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (databaseEntity == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var result = new DefineClauseDataTypeColumnViewModel();
                result.IsSuccess = true;

                for (var i = 0; i < model.Items.Count; i++)
                {
                    var isSuccess = false;

                    // Equal type names pass at once; the comparisons are ordinal and
                    // case-sensitive, so "INT" and "int" count as different.
                    if (!model.Items[i].LeftDataType.Equals(model.Items[i].RightDataType))
                    {
                        // datetimeoffset is kept out of the date family, so "datetime" with
                        // "datetime2" passes, while "datetime" with "datetimeoffset" falls through
                        // to the char check and fails.
                        if (!model.Items[i].LeftDataType.Equals("datetimeoffset") && !model.Items[i].RightDataType.Equals("datetimeoffset"))
                        {
                            if (model.Items[i].LeftDataType.Contains("date") && model.Items[i].RightDataType.Contains("date"))
                            {
                                isSuccess = true;
                                continue;
                            }
                        }

                        // Any two character types are treated as compatible, for example "varchar"
                        // with "nchar".
                        if (model.Items[i].LeftDataType.Contains("char") && model.Items[i].RightDataType.Contains("char"))
                        {
                            isSuccess = true;
                            continue;
                        }

                        if (!isSuccess)
                        {
                            // The first incompatible pair stops the scan and its index in Items is
                            // reported; later pairs are not checked.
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
        /// Returns IsSuccess false without saving when the current status blocks the change;
        /// otherwise the change is saved with audit fields, and IsSuccess reflects whether any row
        /// was written.
        /// </summary>
        private BooleanViewModel UpdateViewStatusMSSQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var dbContext = _sQLServerEQQDbContext.Create())
            {
                //check userId is valid
                var user = dbContext.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                //check whether the database is valid
                var databaseEntity = dbContext.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (databaseEntity == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var recordEntity = dbContext.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId);
                if (recordEntity == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                var updatedObj = recordEntity.FirstOrDefault();
                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                var result = new BooleanViewModel(false);
                var currentStatus = dbContext.tQQStatus.Where(a => a.StatusId == updatedObj.StatusId).FirstOrDefault();
                var changedStatus = dbContext.tQQStatus.Where(a => a.StatusId == model.NewStatusId).FirstOrDefault();
                // If either status id has no row, the status stays unchanged, but ChangedBy and
                // DateLastChanged are still saved below.
                if (currentStatus != null && changedStatus != null)
                {
                    string statusInprocess = Utility.GetEnumDescription(Constants.Status.InProcess);
                    string statusAllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    string statusVoid = Utility.GetEnumDescription(Constants.Status.Void);
                    var statusComparer = new List<string>() { statusInprocess, statusAllSaved, statusVoid };

                    // The current description is tested for containing any of the three blocked
                    // descriptions as a substring, not for equality.
                    if (!statusComparer.Any(currentStatus.StatusDescription.Contains))
                    {
                        //verify the counters
                        if (changedStatus.StatusDescription.Equals(Utility.GetEnumDescription(Constants.Status.Active)))
                        {
                            // Only a move to Active consults the license counter for this
                            // database, and exceeding it throws rather than returning false.
                            var exceedActiveView = _licenseHelperWrapper.IsExceedActiveView((databaseEntity.Database));

                            if (exceedActiveView)
                            {
                                throw new Exception("Number of active views is exceeded license limitation.");
                            }
                        }
                        updatedObj.StatusId = changedStatus.StatusId;
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Marking the entity Modified makes Entity Framework issue an update for all its
                // columns, so the save writes the row even when only the audit fields changed.
                dbContext.tQQSQLViews.Attach(updatedObj);
                dbContext.Entry<tQQSQLView>(updatedObj).State = System.Data.Entity.EntityState.Modified;
                result.IsSuccess = dbContext.SaveChanges() > 0;

                return result;
            }
        }
    }
}
