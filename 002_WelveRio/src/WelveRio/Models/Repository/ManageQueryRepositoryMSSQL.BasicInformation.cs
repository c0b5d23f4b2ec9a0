/*
 * Creates and updates a saved query's basic record, its query type and its status in the SQL
 * Server store. Each of the four data methods opens its own context from _sQLServerEQQDbContext,
 * checks that the user is not locked out and that the chosen database is active, and then writes a
 * tQQSQLExec row. A failed check throws a plain Exception with a user-facing message. The
 * basic-information update also manages an Excel template file in the folder named by the first
 * tQQControls row, and GetTemplateFilePath keeps every file path inside that folder. File work
 * runs only after SaveChanges reports success, so the database change is already committed when a
 * file step runs or fails.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;

namespace WelveRio.Models.Repository
{
    #region MSSQL

    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {

        /// <summary>
        /// Resolves fileName against folderPath and returns the absolute path only when it stays
        /// inside that folder, otherwise null. Callers treat null as "no file" when deleting and as
        /// an error when writing.
        /// </summary>
        private static string GetTemplateFilePath(string folderPath, string fileName)
        {
            string baseFolder = Path.GetFullPath(folderPath);
            string fullPath = Path.GetFullPath(Path.Combine(baseFolder, fileName));
            // The prefix always ends in a separator so that a sibling folder starting with the
            // same letters is rejected: with folder C:\T, a result of C:\TX\a.xlsx would pass a
            // plain "C:\T" test but fails "C:\T\".
            string prefix = baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseFolder
                : baseFolder + Path.DirectorySeparatorChar;
            // GetFullPath has already collapsed any ".." segments, and Path.Combine returns
            // fileName unchanged when it is rooted. So both "..\a.xlsx" and "D:\a.xlsx" land
            // outside the prefix and yield null. Case is ignored in the comparison.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return fullPath;
        }

        /// <summary>
        /// Validates the edited basic fields against the stored query, recomputes status and extra
        /// settings, and saves the whole row. It then swaps the Excel template file on disk and
        /// returns success plus the saved status description.
        /// </summary>
        private UpdateQueryBasicInformationViewModel UpdateBasicInformationMSSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // Read first because it supplies the template folder for the file steps after
                // saving; when no control row exists, both file steps are skipped.
                var setting = context.tQQControls.FirstOrDefault();

                // 128 characters is the ProcName limit, enforced on both create and update.
                if (model.ProcName.Length > 128)
                {
                    throw new Exception(string.Format("Technical name of this query exceeds limit length {0}. Please shorten your query name.", 128));
                }

                // Locked-out users are treated like missing ones: LockoutEnabled set to true fails
                // this lookup.
                var existedUser = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();

                if (existedUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existedDatabase = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (existedDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The mapped object replaces the stored row entirely, so its SQLExecId must
                // identify an existing query.
                var updatedObj = Mapper.Map<tQQSQLExec>(model);

                // Loaded without tracking so that attaching updatedObj, which has the same key,
                // does not clash with a tracked copy later. It also keeps the old
                // ExcelTemplateToUse for file cleanup and the column list for the CollectionId
                // check.
                var tqqsqlExec = context.tQQSQLExecs
                    .Include("tQQSQLCreatorColumns")
                    .Where(s => s.SQLExecId == model.SQLExecId)
                    .AsNoTracking()
                    .FirstOrDefault();

                if (tqqsqlExec == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // A CollectionId is kept only for two-level export; a null or false TwoLevelExport
                // clears it.
                if (!updatedObj.TwoLevelExport.HasValue || !updatedObj.TwoLevelExport.Value)
                {
                    updatedObj.CollectionId = null;
                }
                else
                {
                    if (string.IsNullOrEmpty(updatedObj.CollectionId))
                    {
                        throw new Exception("Collection Id field can not be null!");
                    }

                    // With no creator columns saved yet, any non-empty CollectionId is accepted;
                    // otherwise it must equal one column name exactly.
                    if (tqqsqlExec.tQQSQLCreatorColumns.Count > 0)
                    {
                        var isExisted = tqqsqlExec.tQQSQLCreatorColumns.Where(s => s.ColumnName == updatedObj.CollectionId).FirstOrDefault();
                        if (isExisted == null)
                        {
                            throw new Exception(string.Format("Collection Id field name '{0}' does not exist in list of columns!", updatedObj.CollectionId));
                        }
                    }
                }

                // Without a formatted template the three template fields are cleared. A stored
                // template name then differs from the new null value, which triggers deletion of
                // the old file below.
                if (!model.HasFormattedTemplate.HasValue || !model.HasFormattedTemplate.Value)
                {
                    updatedObj.WorksheetToPopulate = null;
                    updatedObj.ExcelTemplateToUse = null;
                    updatedObj.FirstDataColumn = null;
                }

                // Excludes this query's own id, so keeping the same name is allowed while taking
                // another query's name is not.
                var isExistedProc = context.tQQSQLExecs.Where(a => a.ProcName == updatedObj.ProcName && a.SQLExecId != updatedObj.SQLExecId).FirstOrDefault();

                if (isExistedProc != null)
                {
                    throw new Exception("Query name is in used.");
                }

                // existedUser above already proved this row exists, so ChangedBy receives that
                // user's name.
                var user = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                if (user != null)
                {
                    updatedObj.ChangedBy = user.UserName;
                }

                updatedObj.DateLastChanged = DateTime.Now;

                // Any selected column moves the query to AllSaved, and none moves it to InProcess.
                // If the matching status row is missing, StatusId keeps the mapped value.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    string sttStr = Helpers.Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                else
                {
                    string sttStr = Helpers.Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }

                // The model itself is changed, so a null format becomes "XLSX" both in the model
                // and in ExtraSettingsJson.
                model.DefaultExportFormat = model.DefaultExportFormat ?? "XLSX";
                var extraSettings = new
                {
                    ResultOptionEnabled = model.ResultOptionEnabled,
                    DefaultExportFormat = model.DefaultExportFormat
                };

                // Only these two settings are written; anything stored before in ExtraSettingsJson
                // is replaced.
                updatedObj.ExtraSettingsJson = JsonConvert.SerializeObject(extraSettings);

                // Marking the entity Modified makes SaveChanges write every scalar column from
                // updatedObj, not only the fields set in this method.
                context.tQQSQLExecs.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;

                var rs = new UpdateQueryBasicInformationViewModel();
                // True when at least one row was written; both file steps below depend on it.
                rs.IsSuccess = context.SaveChanges() > 0;

                // query result property stable to client to check status active
                rs.QueryStatus = context.tQQStatus.Where(a => a.StatusId == updatedObj.StatusId).Select(a => a.StatusDescription).FirstOrDefault();

                //Remove Template file when Choose Template.
                if (rs.IsSuccess && !string.IsNullOrEmpty(tqqsqlExec.ExcelTemplateToUse) && tqqsqlExec.ExcelTemplateToUse != updatedObj.ExcelTemplateToUse)
                {
                    // Deletion runs only when a stored template name existed and the new name
                    // differs, including null after clearing. A failed delete is ignored, so a
                    // successful save is still reported.
                    if (setting != null)
                    {
                        if (!Directory.Exists(setting.SavedSQLObjectsFolderPath))
                        {
                            Directory.CreateDirectory(setting.SavedSQLObjectsFolderPath);
                        }
                        // A name resolving outside the folder gives null, and no file is touched.
                        string fileName = GetTemplateFilePath(setting.SavedSQLObjectsFolderPath, tqqsqlExec.ExcelTemplateToUse);
                        if (fileName != null && File.Exists(fileName))
                        {
                            try
                            {
                                File.Delete(fileName);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }

                // New template bytes are written only when the request carries them and the row
                // was saved; ExcelTemplateToUse supplies the file name.
                if (rs.IsSuccess && model.ExcelTemplateToUseBase64 != null)
                {
                    if (setting != null)
                    {
                        // The folder is created if absent so that File.Create below has a target
                        // directory.
                        if (!Directory.Exists(setting.SavedSQLObjectsFolderPath))
                        {
                            Directory.CreateDirectory(setting.SavedSQLObjectsFolderPath);
                        }
                        string fileName = GetTemplateFilePath(setting.SavedSQLObjectsFolderPath, model.ExcelTemplateToUse);
                        if (fileName == null)
                        {
                            // Thrown after SaveChanges, so the row already holds the new name
                            // while no file has been written.
                            throw new Exception("Excel template file name is invalid.");
                        }
                        // File.Create overwrites an existing file of the same name with the
                        // uploaded bytes.
                        using (FileStream SourceStream = File.Create(fileName))
                        {
                            SourceStream.Write(model.ExcelTemplateToUseBase64, 0, model.ExcelTemplateToUseBase64.Length);
                        }
                    }
                }

                return rs;
            }
        }

        /// <summary>
        /// Inserts a new query with the requested name and database, fills defaults the caller does
        /// not send, and returns the new SQLExecId.
        /// </summary>
        private AddCreatedQueryViewModel CreateBasicInformationMSSQL(AddCreatedQueryBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                if (model.ProcName.Length > 128)
                {
                    throw new Exception(string.Format("Technical name of this query exceeds limit length {0}. Please shorten your query name.", 128));
                }

                var existedUser = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();

                if (existedUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existedDatabase = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (existedDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var insertedObj = Mapper.Map<tQQSQLExec>(model);

                // Unlike the update, any existing row with this ProcName blocks the insert.
                var isExisted = context.tQQSQLExecs.Where(a => a.ProcName == model.ProcName).FirstOrDefault();

                if (isExisted != null)
                {
                    throw new Exception("Query name is in used.");
                }

                // New queries start as InProcess; a missing status row leaves the mapped StatusId.
                string sttStr = Helpers.Utility.GetEnumDescription(Constants.Status.InProcess);
                var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                if (stt != null)
                {
                    insertedObj.StatusId = stt.StatusId;
                }

                var user = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                if (user != null)
                {
                    insertedObj.CreatedBy = user.UserName;
                    insertedObj.ChangedBy = user.UserName;
                }

                // DateTime.Now is read twice, so DateCreated and DateLastChanged may differ by a
                // few ticks.
                insertedObj.DateCreated = DateTime.Now;
                insertedObj.DateLastChanged = DateTime.Now;
                insertedObj.HasGrouping = false;
                insertedObj.Epilogue = string.Empty;

                // The new query is typed as Recordset when that type row exists, matched by the
                // enum member's name rather than its description.
                var recordSetType = context.tQQTypeSQLs.Where(a => a.SQLType.Equals(Constants.TypeSQL.Recordset.ToString())).FirstOrDefault();
                if (recordSetType != null)
                {
                    insertedObj.SQLTypeKey = recordSetType.SQLTypeKey;
                }

                // Copies server, catalog and schema from the database row so the query records
                // where it runs. This lookup has no IsActive filter, but the same row was already
                // checked as active above.
                var dbInfo = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (dbInfo != null)
                {
                    insertedObj.SourceServerName = dbInfo.ServerInstance;
                    insertedObj.SQLCatalog = dbInfo.Database;
                    insertedObj.SQLSchema = dbInfo.Schema;
                }

                context.tQQSQLExecs.Add(insertedObj);
                context.SaveChanges();

                // Read after SaveChanges so it holds any key value the store generated on insert.
                return new AddCreatedQueryViewModel
                {
                    SQLExecId = insertedObj.SQLExecId
                };
            }
        }

        /// <summary>
        /// Changes only the query type key of an existing query, stamps who changed it and when,
        /// and returns whether any row was saved.
        /// </summary>
        private BooleanViewModel UpdateQueryTypeMSSQL(UpdateQueryTypeBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                var existedUser = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();

                if (existedUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existedDatabase = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (existedDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var query = context.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);

                if (query == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // The row is loaded tracked, and setting its state to Modified below writes all of
                // its scalar columns.
                var updatedObj = query.FirstOrDefault();

                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var rs = new BooleanViewModel(false);

                updatedObj.QuickQueryTypeKey = model.NewQueryTypeKey;
                updatedObj.ChangedBy = existedUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                context.tQQSQLExecs.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;
                rs.IsSuccess = context.SaveChanges() > 0;

                return rs;
            }
        }

        /// <summary>
        /// Moves a query to a new status id after checking the transition. Returns false without
        /// saving when the current status blocks the change, and throws when activation checks
        /// fail.
        /// </summary>
        private BooleanViewModel UpdateQueryStatusMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                var existedUser = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (existedUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var existedDatabase = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (existedDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var query = context.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (query == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var updatedObj = query.FirstOrDefault();
                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                var rs = new BooleanViewModel(false);

                #region Active Validations

                // If either lookup returns null, all transition checks are skipped: StatusId stays
                // as it was, while ChangedBy and DateLastChanged are still saved.
                var currentStt = context.tQQStatus.Where(a => a.StatusId == updatedObj.StatusId).FirstOrDefault();
                var newStt = context.tQQStatus.Where(a => a.StatusId == model.NewStatusId).FirstOrDefault();

                // if change to Active status, must extra check too
                if (currentStt != null && newStt != null)
                {
                    string unexpectedStt1 = Helpers.Utility.GetEnumDescription(Constants.Status.InProcess);
                    string unexpectedStt2 = Helpers.Utility.GetEnumDescription(Constants.Status.AllSaved);
                    string unexpectedStt3 = Helpers.Utility.GetEnumDescription(Constants.Status.Void);

                    // The check below matches by substring: the current status blocks any change
                    // when its description contains the InProcess, AllSaved or Void description.
                    List<string> unexpectedStts = new List<string>();
                    unexpectedStts.Add(unexpectedStt1);
                    unexpectedStts.Add(unexpectedStt2);
                    unexpectedStts.Add(unexpectedStt3);

                    //forbid change to Active from other status
                    if (!unexpectedStts.Any(currentStt.StatusDescription.Contains))
                    {
                        // validate view
                        if (newStt.StatusDescription.Equals(Helpers.Utility.GetEnumDescription(Constants.Status.Active)))
                        {
                            // This view check applies only when a view row named like
                            // FromObjectName exists and an Active status row exists; that view
                            // must then itself be Active.
                            var viewInfo = context.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();

                            if (viewInfo != null)
                            {
                                string sttActiveStr = Helpers.Utility.GetEnumDescription(Constants.Status.Active);
                                var isExisted = context.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                                if (isExisted != null)
                                {
                                    if (viewInfo.StatusId != isExisted.StatusId)
                                    {
                                        throw new Exception("View To Use is not active.");
                                    }
                                }
                            }

                            // The license limit is checked against the database name, and only
                            // when the move is to Active.
                            var hasError = _licenseHelperWrapper.IsExceedActiveQuery(existedDatabase.Database);
                            if (hasError)
                            {
                                throw new Exception("Number of active queries is exceeded license limitation.");
                            }
                        }

                        // Any transition that is not blocked is applied here, whatever the target
                        // status.
                        updatedObj.StatusId = newStt.StatusId;
                    }
                    else
                    {
                        // A blocked transition returns false with nothing saved, rather than
                        // throwing.
                        rs.IsSuccess = false;
                        return rs;
                    }
                }
                #endregion

                // Stamped on every path that reaches the save, including the one where the status
                // lookups failed.
                updatedObj.ChangedBy = existedUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                context.tQQSQLExecs.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;
                // True when at least one row was written.
                rs.IsSuccess = context.SaveChanges() > 0;

                return rs;
            }
        }
    }

    #endregion
}
