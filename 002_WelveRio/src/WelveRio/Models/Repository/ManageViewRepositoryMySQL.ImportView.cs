/*
 * Handles imported views on the MySQL system database: it lists the views a database can use,
 * reads an uploaded view script to propose names, and replaces an imported view's SQL and
 * metadata. Each method opens its own context and first rejects a locked-out user or an inactive
 * database. Scripts are checked by MySQLParserHelper, whose first error message is thrown as an
 * exception. The technical name must stay unique and within 64 characters, and the script may only
 * reference the chosen database.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        #region MySQL methods
        /// <summary>
        /// Returns the active views whose catalog is the request's database. It also adds the view
        /// read by the given exec record when that view is not active, so a query's current source
        /// still appears in the list.
        /// </summary>
        private GetViewsToUseViewModel GetViewsToUseMySQL(CommonEQQRequestModel model,
           int sqlExecId, string userId)
        {
            using (var mySQLEQQEntitiesModel = _mySQLEQQDbContext.Create())
            {
                // A user with LockoutEnabled set is treated the same as a missing user.
                var user = mySQLEQQEntitiesModel.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled)
                    .FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var checkDB = mySQLEQQEntitiesModel.tqqdatabases.
                    Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                GetViewsToUseViewModel imv = new GetViewsToUseViewModel();
                var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                var sttActive = mySQLEQQEntitiesModel.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr))
                    .FirstOrDefault();
                // When no status row carries the Active description, Data is left unset.
                if (sttActive != null)
                {
                    var importedViewList = mySQLEQQEntitiesModel.tqqsqlviews.Where(a => a.SQLCatalog.Equals(checkDB.Database)
                        && a.StatusId == sttActive.StatusId).AsEnumerable().Select(f => Mapper.Map<ViewToUseViewModel>(f)).ToList();
                    imv.Data = importedViewList;
                    foreach (var item in imv.Data)
                    {
                        // Looks up each view's status text with a separate query.
                        item.ViewStatus = mySQLEQQEntitiesModel.tqqstatus.Where(a => a.StatusId == item.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                    }
                }

                // FromObjectName of the exec record is matched against the views' SQLName.
                var query = mySQLEQQEntitiesModel.tqqsqlexecs.Where(a => a.SQLExecId == sqlExecId).FirstOrDefault();
                if (query != null)
                {
                    var view = mySQLEQQEntitiesModel.tqqsqlviews.Where(a => a.SQLName.Equals(query.FromObjectName)).FirstOrDefault();
                    if (view != null)
                    {
                        if (view.StatusId != sttActive.StatusId)
                        {
                            var vm = Mapper.Map<ViewToUseViewModel>(view);
                            vm.ViewStatus = mySQLEQQEntitiesModel.tqqstatus.Where(a => a.StatusId == view.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                            imv.Data.Add(vm);
                        }
                    }
                }
                return imv;
            }
        }

        /// <summary>
        /// Parses an uploaded script without running it. It returns the technical name and a
        /// display name derived from it, after the length, uniqueness and database checks pass.
        /// </summary>
        private ImportedViewInfoViewModel GetImportViewInfoFromUploadFileMySQL(ImportViewBindingModel model,
            string userId)
        {
            using (var mySQLEQQEntitiesModel = _mySQLEQQDbContext.Create())
            {
                var user = mySQLEQQEntitiesModel.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled)
                    .FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var checkDB = mySQLEQQEntitiesModel.tqqdatabases.
                    Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }


                ImportedViewInfoViewModel iv = new ImportedViewInfoViewModel();

                string content = string.Empty;
                // A missing upload is parsed as empty text, so any complaint comes from the
                // parser.
                if (model.Data != null)
                {
                    content = Utility.ReadTextFromBinary(model.Data);
                }
                var parserHelper = new MySQLParserHelper(content);
                parserHelper.ParseFromScript();
                if (parserHelper.result.ErrorMsgs != null && parserHelper.result.ErrorMsgs.Count > 0)
                {
                    // Only the first error is reported, because the throw leaves the loop.
                    foreach (var errMsg in parserHelper.result.ErrorMsgs)
                    {
                        throw new Exception(errMsg);
                    }
                }
                else
                {
                    if (parserHelper.result.TechnicalImportedViewName.Length > 64)
                    {
                        throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.",
                            64));
                    }

                    IQueryable<tqqsqlview> viewList;

                    // A positive SqlViewId means an existing view is being re-uploaded, so its own
                    // row does not count as a clash.
                    if (model.SqlViewId > 0)
                    {
                        viewList = mySQLEQQEntitiesModel.tqqsqlviews.Where(a => a.SQLName.Equals(parserHelper.result.TechnicalImportedViewName)
                                && a.SQLViewId != model.SqlViewId);
                    }
                    else
                    {
                        viewList = mySQLEQQEntitiesModel.tqqsqlviews
                            .Where(a => a.SQLName.Equals(parserHelper.result.TechnicalImportedViewName));
                    }

                    if (viewList.Count() > 0)
                    {
                        throw new Exception("This technical name already exists on either database or view management table.");
                    }


                    var paramDatabase = mySQLEQQEntitiesModel.tqqdatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                    if (paramDatabase != null)
                    {
                        // Each database name referenced after FROM or JOIN must equal the chosen
                        // database, ignoring case, or the import is refused.
                        var databaseNames = GetDatabaseNames(content);
                        foreach (var dbName in databaseNames)
                        {
                            if (!dbName.Trim().ToLower().Equals(paramDatabase.Database.ToLower()))
                            {
                                throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", paramDatabase.Database));
                            }
                        }


                        iv.SQLName = parserHelper.result.TechnicalImportedViewName;
                        // Removes every occurrence of "vqq" in the listed case mixes, not only a
                        // prefix.
                        Regex regex = new Regex("vQQ|vqq|vQq|vqQ|VQQ|VqQ|VQq|Vqq");
                        var vName = regex.Replace(iv.SQLName, "");
                        // The database name sits inside brackets, so it forms a character set, and
                        // any trailing run of its letters after an underscore is cut. With
                        // database "Sales", "vQQ_order_list_Sales" becomes "_order_list", then
                        // "order list", then "Order List".
                        Regex re = new Regex("_[" + paramDatabase.Database + "]+$", RegexOptions.IgnoreCase);
                        vName = re.Replace(vName, "");
                        vName = vName.Replace("_", " ").Trim();
                        // The fixed en-US culture with user overrides off keeps the title casing
                        // the same on every server.
                        System.Globalization.CultureInfo cultInfo = new System.Globalization.CultureInfo("en-US", false);
                        var TexInfo = cultInfo.TextInfo;
                        iv.ViewName = TexInfo.ToTitleCase(vName);
                    }
                }

                return iv;
            }
        }
        /// <summary>
        /// Updates an imported view. With a non-empty upload, it drops the old view, runs the new
        /// script and records the new SQL. Without one, it changes only the display name, tip,
        /// description, status and changer.
        /// </summary>
        private UpdateImportedViewViewModel UpdateImportedViewMySQL(ImportViewBindingModel model,
            string userId)
        {
            using (var mySQLEQQEntitiesModel = _mySQLEQQDbContext.Create())
            {
                var user = mySQLEQQEntitiesModel.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled)
                .FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var checkDB = mySQLEQQEntitiesModel.tqqdatabases.
                    Where(s => s.DatabaseId == model.UsingDatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                UpdateImportedViewViewModel iv = new UpdateImportedViewViewModel();
                var view = mySQLEQQEntitiesModel.tqqsqlviews.Where(a => a.SQLViewId == model.SqlViewId).FirstOrDefault();
                if (view == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                string content = string.Empty;
                if (model.Data != null)
                {
                    content = Utility.ReadTextFromBinary(model.Data);
                }

                if (!string.IsNullOrEmpty(content))
                {
                    var parserHelper = new MySQLParserHelper(content);
                    parserHelper.ParseFromScript();
                    if (parserHelper.result.ErrorMsgs != null && parserHelper.result.ErrorMsgs.Count > 0)
                    {
                        foreach (var errMsg in parserHelper.result.ErrorMsgs)
                        {
                            throw new Exception(errMsg);
                        }
                    }
                    else
                    {
                        if (parserHelper.result.TechnicalImportedViewName.Length > 64)
                        {
                            throw new Exception(string.Format("Technical name of this view exceeds limit length {0}. Please shorten your view name.",
                                64));
                        }

                        var viewList = mySQLEQQEntitiesModel.tqqsqlviews
                            .Where(a => a.SQLName.Equals(parserHelper.result.TechnicalImportedViewName)
                                && a.SQLViewId != model.SqlViewId);
                        if (viewList.Count() > 0)
                        {
                            throw new Exception("This technical name already exists on either database or view management table.");
                        }


                        // A rename is refused while any exec record still reads from the stored
                        // name, because that query would lose its source.
                        if (!parserHelper.result.TechnicalImportedViewName.ToLower().Equals(view.SQLName.ToLower()))
                        {
                            var queryList = mySQLEQQEntitiesModel.tqqsqlexecs.Where(a => a.FromObjectName
                            .Equals(view.SQLName)).ToList();
                            if (queryList.Count > 0)
                            {
                                throw new Exception("Some queries are using this view, you cannot change the view name in your new uploaded file.");
                            }
                        }

                        var paramDatabase = mySQLEQQEntitiesModel.tqqdatabases.Where(a => a.DatabaseId == model.UsingDatabaseId).FirstOrDefault();
                        if (paramDatabase != null)
                        {
                            var databaseNames = GetDatabaseNames(content);
                            foreach (var dbName in databaseNames)
                            {
                                if (!dbName.Trim().ToLower().Equals(paramDatabase.Database.ToLower()))
                                {
                                    throw new Exception(string.Format("Create view failed! You cannot create view outside of {0} database.", paramDatabase.Database));
                                }
                            }

                            // The old view is dropped before the new script runs, so a script that
                            // keeps the same name can create it again. The backtick doubling keeps
                            // the name inside one quoted identifier.
                            _executor.ExecuteNonQuery(string.Format("DROP VIEW IF EXISTS `EQQuery`.`{0}`", view.SQLName.Replace("`", "``")));
                            // Splits the script into statements at semicolon lines, so each piece
                            // runs as its own command; blank pieces are skipped.
                            Regex regex = new Regex(@"^\s*\b;\b", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                            var queries = regex.Split(content);
                            try
                            {
                                foreach (var query in queries)
                                {
                                    if (query.Length > 0 && !string.IsNullOrEmpty(query.Trim()))
                                    {
                                        _executor.ExecuteNonQuery(query);
                                    }
                                }
                            }
                            catch
                            {
                                // When a statement fails, anything created under the new name is
                                // dropped and the stored ViewContent is run again to restore the
                                // previous view. The original error is then rethrown, and no
                                // metadata is saved.
                                _executor.ExecuteNonQuery(string.Format("DROP VIEW IF EXISTS `EQQuery`.`{0}`", parserHelper.result.TechnicalImportedViewName.Replace("`", "``")));
                                foreach (var oldQuery in regex.Split(view.ViewContent ?? string.Empty))
                                {
                                    if (oldQuery.Length > 0 && !string.IsNullOrEmpty(oldQuery.Trim()))
                                    {
                                        _executor.ExecuteNonQuery(oldQuery);
                                    }
                                }
                                throw;
                            }

                            // These fields change only after the whole script has run. The
                            // catalog, schema and server come from the chosen database row.
                            view.SQLName = parserHelper.result.TechnicalImportedViewName;
                            view.ViewName = model.ViewName;
                            view.ViewContent = content;
                            view.SQLCatalog = paramDatabase.Database;
                            view.SQLSchema = paramDatabase.Schema;
                            view.SourceServerName = paramDatabase.ServerInstance;
                            view.SQLTip = model.ViewTip;
                            view.SQLComment = model.ViewDescr;
                            view.DateLastChanged = DateTime.Now;
                            // A false IsCreatedView marks the view as imported from a script.
                            view.IsCreatedView = false;

                            // Every successful update returns the view to the AllSaved status.
                            var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                            var stt = mySQLEQQEntitiesModel.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                            if (stt != null)
                            {
                                view.StatusId = stt.StatusId;
                            }

                            var curUser = mySQLEQQEntitiesModel.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                            if (curUser != null)
                            {
                                view.ChangedBy = curUser.UserName;
                            }

                            // Marking the entity Modified writes all of its columns on
                            // SaveChanges, not just the changed ones.
                            mySQLEQQEntitiesModel.tqqsqlviews.Attach(view);
                            mySQLEQQEntitiesModel.Entry(view).State = System.Data.Entity.EntityState.Modified;
                            mySQLEQQEntitiesModel.SaveChanges();
                            iv.IsSuccess = true;
                            iv.ViewStatus = stt.StatusDescription;
                            iv.ViewContent = view.ViewContent;
                        }
                    }
                }
                else
                {
                    // Without an upload, the stored SQL and technical name stay as they are, and
                    // nothing runs against the database.
                    view.ViewName = model.ViewName;
                    view.SQLTip = model.ViewTip;
                    view.SQLComment = model.ViewDescr;
                    view.DateLastChanged = DateTime.Now;

                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = mySQLEQQEntitiesModel.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        view.StatusId = stt.StatusId;
                    }

                    var curUser = mySQLEQQEntitiesModel.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                    if (curUser != null)
                    {
                        view.ChangedBy = curUser.UserName;
                    }

                    mySQLEQQEntitiesModel.tqqsqlviews.Attach(view);
                    mySQLEQQEntitiesModel.Entry(view).State = System.Data.Entity.EntityState.Modified;
                    mySQLEQQEntitiesModel.SaveChanges();
                    iv.IsSuccess = true;
                    iv.ViewStatus = stt.StatusDescription;
                }

                return iv;
            }
        }


        #endregion MySQL methods
    }
}
