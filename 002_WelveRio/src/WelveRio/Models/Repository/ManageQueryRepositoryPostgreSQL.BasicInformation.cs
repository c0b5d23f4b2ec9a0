/*
 * Creates and updates saved query records (tQQSQLExec) in a PostgreSQL-backed Entity Framework
 * context. The basic-information update, creation, query-type change and status change each open
 * their own context from _postgreSQLEQQDbContext. Each first checks that the calling user exists
 * and is not locked out and that the target database is active, then writes the record and stamps
 * the changing user and time. Problems are reported by throwing Exception with a readable message.
 * The basic-information update also manages an Excel template file under the control row's
 * SavedSQLObjectsFolderPath, using ResolveTemplatePath to keep file names inside that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using System.Data.Entity;
using WelveRio.Helpers;
using System.IO;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {

        /// <summary>
        /// This is a subroutine updates the basic information of the selected query .
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        private UpdateQueryBasicInformationViewModel UpdateBasicInformationPostgreSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            // One context serves every read and write in this method; the template file work below
            // runs inside it, but only after SaveChanges has committed the row.
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                // The first control row is taken with no ordering; when there is none, all
                // template file deletion and writing below is skipped without error.
                tQQControl control = db.tQQControls.FirstOrDefault();

                #region Statements: Check incoming objects

                // The limit is 64 characters: a 65-character name is rejected before any database
                // lookup.
                if (model.ProcName.Length > 64)
                    throw new Exception(string.Format("Technical name of this query exceeds limit length {0}. Please shorten your query name.", 64));

                // The user must exist and have LockoutEnabled false; otherwise the update is
                // refused.
                tQQAspNetUser user = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                // The database row is only validated here; it must exist and be active.
                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (database == null)
                    throw new Exception("Database Id is not found or inactive.");

                // Because this mapped object is later attached and marked Modified as a whole,
                // every column is written from what the mapping put into it, not merged with the
                // stored row.
                tQQSQLExec updatedObj = Mapper.Map<tQQSQLExec>(model);

                #endregion

                #region Statements: Check if database object is existed

                // The stored copy is loaded without tracking so that attaching updatedObj, which
                // has the same key, does not clash with a tracked instance; it also keeps the old
                // template name for cleanup after saving.
                tQQSQLExec q = db.tQQSQLExecs.Include(e => e.tQQSQLCreatorColumns).AsNoTracking()
                    .FirstOrDefault(s => s.SQLExecId == model.SQLExecId);
                if (q == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                #endregion

                // When TwoLevelExport is null or false, any incoming CollectionId is dropped.
                if (!updatedObj.TwoLevelExport.HasValue || !updatedObj.TwoLevelExport.Value)
                {
                    updatedObj.CollectionId = null;
                }
                else
                {
                    // With two-level export on, a non-empty CollectionId is required.
                    if (string.IsNullOrEmpty(updatedObj.CollectionId))
                        throw new Exception("Collection Id field can not be null!");

                    // The column check runs in memory on the loaded columns with case-sensitive
                    // matching, and only when the query has columns: with columns OrderId and
                    // Name, OrderId passes and orderid throws; with no columns, any non-empty
                    // value is accepted.
                    if (q.tQQSQLCreatorColumns.Any())
                    {
                        tQQSQLCreatorColumn field = q.tQQSQLCreatorColumns.FirstOrDefault(s => s.ColumnName == updatedObj.CollectionId);
                        if (field == null)
                            throw new Exception(string.Format("Collection Id field name '{0}' does not exist in list of columns!", updatedObj.CollectionId));
                    }
                }


                // Without a formatted template, the three template fields are cleared; a null
                // ExcelTemplateToUse then counts as a change, so a previously stored template file
                // is deleted after saving.
                if (!model.HasFormattedTemplate.HasValue || !model.HasFormattedTemplate.Value)
                {
                    updatedObj.WorksheetToPopulate = null;
                    updatedObj.ExcelTemplateToUse = null;
                    updatedObj.FirstDataColumn = null;
                }

                #region Statements: Check if query name is in used

                // The name must be unique among all other queries; the record's own id is excluded
                // so keeping its current name is allowed.
                tQQSQLExec duplicate = db.tQQSQLExecs.FirstOrDefault(l => l.ProcName == updatedObj.ProcName && l.SQLExecId != updatedObj.SQLExecId);
                if (duplicate != null)
                    throw new Exception("Query name is in used.");


                #endregion

                #region Statements: update Changed by

                // This is the same user already confirmed above, looked up again to take the user
                // name.
                tQQAspNetUser changedUser = db.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                if (changedUser != null)
                    updatedObj.ChangedBy = changedUser.UserName;
                // Local server time is stored.
                updatedObj.DateLastChanged = DateTime.Now;

                #endregion

                #region Statements: Update status

                // The status follows the selected columns: a non-empty list gives All Saved, an
                // empty one gives In Process; if no status row has that description, the mapped
                // StatusId is kept.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    // Update status to All Saved
                    tQQStatus sta = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sta != null)
                        updatedObj.StatusId = sta.StatusId;
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    // Update status to In Process
                    tQQStatus sta = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sta != null)
                        updatedObj.StatusId = sta.StatusId;
                }

                #endregion

                // Update default result option
                var resultOption = new
                {
                    ResultOptionEnabled = model.ResultOptionEnabled,
                    DefaultExportFormat = model.DefaultExportFormat
                };

                // Attaching and marking Modified makes SaveChanges issue a full-row update for
                // this key.
                db.tQQSQLExecs.Attach(updatedObj);
                db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                var rs = new UpdateQueryBasicInformationViewModel();
                // Success means at least one row was written.
                rs.IsSuccess = db.SaveChanges() > 0;

                // The old template is removed only after a successful save, when there was one and
                // its name differs from the new one; for example, old a.xlsx and new b.xlsx
                // deletes a.xlsx, while an unchanged name keeps the file.
                if (rs.IsSuccess && !string.IsNullOrEmpty(q.ExcelTemplateToUse) && q.ExcelTemplateToUse != updatedObj.ExcelTemplateToUse)
                {
                    if (control != null)
                    {
                        // The folder is created if missing, even on this deletion-only path.
                        if (!Directory.Exists(control.SavedSQLObjectsFolderPath))
                            Directory.CreateDirectory(control.SavedSQLObjectsFolderPath);
                        // A null path means the stored name would resolve outside the folder, so
                        // nothing is deleted.
                        string oldPath = ResolveTemplatePath(control.SavedSQLObjectsFolderPath, q.ExcelTemplateToUse);
                        if (oldPath != null && File.Exists(oldPath))
                        {
                            // Deletion errors are swallowed so a committed update is still
                            // reported as successful.
                            try
                            {
                                File.Delete(oldPath);
                            }
                            catch
                            {
                                //ignore
                            }
                        }
                    }
                }
                // Update result
                rs.QueryStatus = db.tQQStatuses.Where(a => a.StatusId == updatedObj.StatusId).Select(a => a.StatusDescription).FirstOrDefault();

                // update binary data
                if (rs.IsSuccess && model.ExcelTemplateToUseBase64 != null)
                {
                    // Uploaded template bytes are written only after a successful save and only
                    // when a control row exists; otherwise they are discarded silently.
                    if (control != null)
                    {
                        if (!Directory.Exists(control.SavedSQLObjectsFolderPath))
                            Directory.CreateDirectory(control.SavedSQLObjectsFolderPath);
                        // The row is already saved here, so an invalid name throws and leaves the
                        // updated row without its file.
                        string filePath = ResolveTemplatePath(control.SavedSQLObjectsFolderPath, model.ExcelTemplateToUse);
                        if (filePath == null)
                            throw new Exception("Excel template file name is invalid.");
                        // File.Create overwrites any existing file of the same name.
                        using (FileStream fs = File.Create(filePath))
                        {
                            fs.Write(model.ExcelTemplateToUseBase64, 0, model.ExcelTemplateToUseBase64.Length);
                        }
                    }
                }

                // QueryStatus holds the description of the status just written, or null if none
                // matched.
                return rs;
            }
        }

        /// <summary>
        /// Returns the full path for fileName inside baseFolder, or null when it would escape the
        /// folder. Both paths are normalised; for example, base C:\T with x.xlsx gives C:\T\x.xlsx,
        /// while ..\y.xlsx gives C:\y.xlsx, which does not start with C:\T\ and yields null. An
        /// absolute fileName replaces the root in Path.Combine and is caught the same way.
        /// </summary>
        private static string ResolveTemplatePath(string baseFolder, string fileName)
        {
            string root = Path.GetFullPath(baseFolder);
            // The trailing separator stops a sibling folder such as C:\T2 from passing the prefix
            // test for C:\T.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, fileName));
            // A name that resolves to the folder itself, such as an empty string, is also rejected
            // by the length test.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Length == root.Length)
                return null;
            return full;
        }

        /// <summary>
        /// This is a subroutine creates a new query.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private AddCreatedQueryViewModel CreateBasicInformationPostgreSQL(AddCreatedQueryBindingModel model, string userId)
        {
            // Creation runs in its own context; the entity is added and saved once at the end.
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                #region Statements: Check incoming objects

                // The same 64-character limit applies as for updates.
                if (model.ProcName.Length > 64)
                    throw new Exception(string.Format("Technical name of this query exceeds limit length {0}. Please shorten your query name.", 64));

                tQQAspNetUser user = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (database == null)
                    throw new Exception("Database Id is not found or inactive.");

                // Several mapped values are overwritten below by fixed defaults.
                tQQSQLExec createdObj = Mapper.Map<tQQSQLExec>(model);

                #endregion

                #region Statements: Check if query name is in used

                // Any existing query with exactly this name blocks creation.
                tQQSQLExec q = db.tQQSQLExecs.FirstOrDefault(a => a.ProcName == model.ProcName);
                if (q != null)
                    throw new Exception("Query name is in used.");


                #endregion

                #region Statements: Update Status

                // New queries start In Process when that status row exists; otherwise the mapped
                // StatusId stays.
                var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                tQQStatus sta = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                if (sta != null)
                    createdObj.StatusId = sta.StatusId;

                #endregion

                #region Statements: Update Created By, Changed By, Date Created, Date Last Changed

                // The creator is also recorded as the last changer.
                tQQAspNetUser createdUser = db.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                if (createdUser != null)
                {
                    createdObj.CreatedBy = createdUser.UserName;
                    createdObj.ChangedBy = createdUser.UserName;
                }
                // The two timestamps come from separate DateTime.Now calls and can differ
                // slightly.
                createdObj.DateCreated = DateTime.Now;
                createdObj.DateLastChanged = DateTime.Now;

                #endregion

                #region Statements: Default has grouping and epilogue

                // Grouping is off and the epilogue empty regardless of the model.
                createdObj.HasGrouping = false;
                createdObj.Epilogue = string.Empty;

                #endregion

                #region Statements: Default To use Recordset type

                // The SQL type row is matched on the enum member's name text.
                tQQTypeSQL ts = db.tQQTypeSQLs.FirstOrDefault(a => a.SQLType.Equals(Constants.TypeSQL.Recordset.ToString()));
                if (ts != null)
                    createdObj.SQLTypeKey = ts.SQLTypeKey;

                #endregion

                #region Statements: Update Source Name, SQLCatalog, SQLSchema

                // Server instance, catalog and schema are copied from the chosen database row.
                tQQDatabase db1 = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId);
                if (db1 != null)
                {
                    createdObj.SourceServerName = db1.ServerInstance;
                    createdObj.SQLCatalog = db1.Database;
                    createdObj.SQLSchema = db1.Schema;
                }

                #endregion

                // SQLExecId is read after SaveChanges so that a key generated by the database on
                // insert is the one returned.
                db.tQQSQLExecs.Add(createdObj);
                db.SaveChanges();

                var result = new AddCreatedQueryViewModel
                {
                    SQLExecId = createdObj.SQLExecId
                };
                return result;
            }
        }

        /// <summary>
        /// This is a subroutine updates the query type.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private BooleanViewModel UpdateQueryTypePostgreSQL(UpdateQueryTypeBindingModel model, string userId)
        {
            // A query-type change validates the user, database and query, then saves the new key.
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                #region Statements: Check incoming objects

                // The user must exist and not be locked out.
                tQQAspNetUser updateUser = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (updateUser == null)
                    throw new Exception("User Id is not found or inactive.");

                // The database must exist and be active.
                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (database == null)
                    throw new Exception("Database Id is not found or inactive.");

                IQueryable<tQQSQLExec> doesExist = db.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (doesExist == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                // The query runs here; a missing record throws the not-found message.
                var updatedObj = doesExist.FirstOrDefault();
                if (updatedObj == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                var result = new BooleanViewModel(false);

                #endregion

                #region Statements: Update Query Type

                // The new type key is taken from the model as given.
                updatedObj.QuickQueryTypeKey = model.NewQueryTypeKey;

                #endregion

                #region Statements: Update Changed By, Date Last Changed

                // The changer's name comes from the user validated above.
                updatedObj.ChangedBy = updateUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                #endregion

                // updatedObj is already tracked by this context, so Attach changes nothing and
                // Modified marks every column for update.
                db.tQQSQLExecs.Attach(updatedObj);
                db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                // Success means at least one row was written.
                result.IsSuccess = db.SaveChanges() > 0;
                return result;
            }
        }

        /// <summary>
        /// This is a subroutine updates the query status.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private BooleanViewModel UpdateQueryStatusPostgreSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            // A status change validates the user, database and query, then applies the transition
            // rules below.
            using (PostgreSQLEQQueryEntities db = _postgreSQLEQQDbContext.Create())
            {
                // The user must exist and not be locked out.
                tQQAspNetUser updateUser = db.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (updateUser == null)
                    throw new Exception("User Id is not found or inactive.");


                // The active database row is also used for the licence check.
                var database = db.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (database == null)
                    throw new Exception("Database Id is not found or inactive.");

                IQueryable<tQQSQLExec> doesExist = db.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (doesExist == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                // A missing query throws the not-found message.
                var updatedObj = doesExist.FirstOrDefault();
                if (updatedObj == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                var result = new BooleanViewModel(false);
                #region Statements: Check status to be changes

                // If either status id has no row, the transition block is skipped, and only the
                // changer and date are saved, which can still report success.
                tQQStatus originalStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusId == updatedObj.StatusId);
                tQQStatus newStatus = db.tQQStatuses.FirstOrDefault(a => a.StatusId == model.NewStatusId);
                if (originalStatus != null && newStatus != null)
                {
                    var aStatus = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var bStatus = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var cStatus = Utility.GetEnumDescription(Constants.Status.Void);
                    // A query whose current status is one of these three cannot change status
                    // here.
                    List<string> ignoredStatus = new List<string>() { aStatus, bStatus, cStatus };

                    #region Statements: Not ignored statuses
                    // The current description is tested for containing each listed text as a
                    // substring; for example, a query currently Void returns false before anything
                    // is saved.
                    if (!ignoredStatus.Any(originalStatus.StatusDescription.Contains))
                    #endregion
                    {
                        #region Statements: Check to_use_view in use

                        // Extra checks apply only when moving to Active.
                        if (newStatus.StatusDescription.Equals(Utility.GetEnumDescription(Constants.Status.Active)))
                        {
                            // The view is matched by its name against FromObjectName; with no
                            // matching view the view check is skipped.
                            tQQSQLView v = db.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(updatedObj.FromObjectName));
                            if (v != null)
                            {
                                var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                                var viewActive = db.tQQStatuses.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));
                                if (viewActive != null)
                                {
                                    // A matching view must itself be Active.
                                    if (v.StatusId != viewActive.StatusId)
                                        throw new Exception("View To Use is not active.");
                                }
                            }
                            // The licence limit is checked against the database name; exceeding it
                            // throws and nothing is saved.
                            var isExceedActiveQuery = _licenseHelperWrapper.IsExceedActiveQuery(database.Database);
                            if (isExceedActiveQuery)
                                throw new Exception("Number of active queries is exceeded license limitation.");

                        }
                        #endregion

                        // Update new Status
                        updatedObj.StatusId = newStatus.StatusId;
                    }
                    #region Statements: Ignored statuses
                    else
                    {
                        // Refused transitions return false without saving anything.
                        result.IsSuccess = false;
                        return result;
                    }
                    #endregion
                }

                #endregion

                #region Statements: Update Changed By, Date Last Changed

                // The changer and date are stamped even when the status block was skipped.
                updatedObj.ChangedBy = updateUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                #endregion

                // Same full-row update of the tracked entity as in the type change.
                db.tQQSQLExecs.Attach(updatedObj);
                db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                // Success means at least one row was written.
                result.IsSuccess = db.SaveChanges() > 0;
                return result;
            }
        }
    }
}
