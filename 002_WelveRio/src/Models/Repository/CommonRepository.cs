/*
 * Copies SQL view definitions stored in the tQQ metadata tables from one registered database to
 * another on SQL Server. It returns a map from each source view id to its target view id, or to
 * null where the copy failed. It first resolves both databases, refreshes the target's table
 * metadata through a stored procedure, and pairs source tables and columns with target ones by
 * name. Each source view is then handled in its own transaction: skipped when it already exists
 * and Overwrite is off, otherwise inserted or overwritten with its name and SQL text retargeted,
 * its script executed for imported views, and its view tables, columns, conditions and joins
 * re-created with ids translated through the mappings. Progress and failures go both to the
 * caller's log builder and to _log, and a failed view does not stop the loop.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Helpers;
using Microsoft.Owin;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using Unity.Injection;
using RestRequest = RestSharp.RestRequest;
using WelveRio.Models.DataModels;
using System.Data.SqlClient;
using WelveRio.Models.DTO;
using ClosedXML.Excel;
using System.Xml.Schema;
using System.Security.Policy;
using AutoMapper;
using System.Web.UI;
using System.Collections;
using Newtonsoft.Json;
using OpenHtmlToPdf;
using WelveRio.Helpers.ResponseObject;
using System.Web.Http.ModelBinding;
using System.Xml.Serialization;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.Infrastructure.Annotations;
using System.Runtime.InteropServices;
using Portable.Licensing.Model;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepository : ICommonRepository
    {
        #region Clone Data From DB to DB
        /// <returns>Dictionary of view id in source DB and id in destination DB </returns>
        private Dictionary<int, int?> CloneViewsFromDBToDBMSSQL(CloneDataFromDBToDBBindingModel model, string userId, ref StringBuilder log)
        {

            // Keyed by source SQLViewId; the value is the target SQLViewId, or null when copying
            // that view failed and its transaction was rolled back.
            Dictionary<int, int?> result = new Dictionary<int, int?>();

            using (var ctxSql = new SQLServerEQQueryEntities())
            {
                // Both lookups are read-only with no tracking; a missing source or target row
                // stops the whole clone before anything is written.
                var checkSourceDBId = ctxSql.tQQDatabases.AsNoTracking().Where(s => s.DatabaseId == model.SourceDatabaseId).FirstOrDefault();
                var checkTargetDBId = ctxSql.tQQDatabases.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).FirstOrDefault();
                if (checkSourceDBId == null)
                {
                    throw new Exception("Invalid source database Id.");
                }
                if (checkTargetDBId == null)
                {
                    throw new Exception("Invalid target database Id.");
                }

                // Source tables are read once here; the target list read on the next statement is
                // replaced after the stored procedure runs, so the mapping never uses this first
                // read.
                List<tQQTable> listTableSource = ctxSql.tQQTables.AsNoTracking().Where(s => s.DatabaseId == model.SourceDatabaseId).ToList();

                List<tQQTable> listTableExistTarget = ctxSql.tQQTables.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).ToList();

                //dictionary for mapping table Id
                Dictionary<int, int> mappingTableId = new Dictionary<int, int>();
                //dictionnary for mapping column Id
                Dictionary<int, int> mappingColumnId = new Dictionary<int, int>();

                //fill out table information in target
                string sqlCMD = "pQQFillOutTableInformation @ServerInstance, @Database, @Schema";
                // Runs the procedure for the target's server instance, database and schema before
                // the target tables and columns are read again, since the name-based mapping can
                // only pair tables that the metadata lists at that point.
                ctxSql.Database.ExecuteSqlCommand(sqlCMD, new[] {
                    new SqlParameter() {
                        ParameterName = "@ServerInstance",
                        Value = checkTargetDBId.ServerInstance,
                        Direction = System.Data.ParameterDirection.Input,

                        },
                        new SqlParameter() {
                        ParameterName = "@Database",
                        Value = checkTargetDBId.Database,
                        Direction = System.Data.ParameterDirection.Input,

                        },
                        new SqlParameter() {
                        ParameterName = "@Schema",
                        Value = checkTargetDBId.Schema,
                        Direction = System.Data.ParameterDirection.Input,
                        },
                });

                // Re-read after the procedure so the mapping sees the refreshed target tables.
                listTableExistTarget = ctxSql.tQQTables.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).ToList();
                foreach (var item in listTableSource)
                {
                    List<tQQTableColumn> sourceListColumns = ctxSql.tQQTableColumns.AsNoTracking().Where(s => s.TableId == item.TableId).ToList();
                    // Tables are paired by exact TableName, taking the first match; a source table
                    // with no namesake in the target gets no entry, and any view that uses it
                    // later fails the table mapping check.
                    tQQTable destTable = listTableExistTarget.Where(s => s.TableName == item.TableName).FirstOrDefault();

                    if (destTable != null)
                    {
                        mappingTableId.Add(item.TableId, destTable.TableId);
                        var destTableColumns = ctxSql.tQQTableColumns.AsNoTracking().Where(s => s.TableId == destTable.TableId).ToList();

                        for (int i = 0; i < sourceListColumns.Count; i++)
                        {
                            // Columns are paired by ColumnName within the paired table, so source
                            // column 12 named CustomerId and target column 40 with the same name
                            // give mappingColumnId 12 → 40; unmatched columns are left out.
                            var newColumn = destTableColumns.Where(s => s.ColumnName == sourceListColumns[i].ColumnName).FirstOrDefault();
                            if (newColumn != null)
                            {
                                mappingColumnId.Add(sourceListColumns[i].TableColumnId, newColumn.TableColumnId);
                            }
                        }
                    }
                }

                log.AppendLine("Checking Views...");

                List<tQQSQLView> sqlViewsToClone = ctxSql.tQQSQLViews.AsNoTracking().Where(s => s.SQLCatalog == checkSourceDBId.Database).ToList();
                List<tQQSQLView> sqlViewsExistTarget = ctxSql.tQQSQLViews.AsNoTracking().Where(s => s.SQLCatalog == checkTargetDBId.Database).ToList();


                // Names are compared with the catalog suffix removed: a source view Orders_SrcDb
                // in catalog SrcDb and a target view Orders_DstDb in catalog DstDb both reduce to
                // Orders, so Orders counts as already present in the target.
                var listViewNameSource = sqlViewsToClone.Select(s => s.SQLName.Replace("_" + s.SQLCatalog, ""));
                var listViewNameTarget = sqlViewsExistTarget.Select(s => s.SQLName.Replace("_" + s.SQLCatalog, ""));
                // The missing base names are turned back into full source names by appending an
                // underscore and the source database name, so they can be matched against SQLName
                // below.
                var listViewNameToAdd = listViewNameSource.Where(s => !listViewNameTarget.Contains(s)).Select(s => s + "_" + checkSourceDBId.Database).ToList(); //<= MODIFY LIST NAME
                // With Overwrite on, every source view is processed; with it off, only views whose
                // base name is absent from the target.
                IEnumerable<tQQSQLView> finalSQLViewToClone = !model.Overwrite ? sqlViewsToClone.Where(s => listViewNameToAdd.Contains(s.SQLName)) : sqlViewsToClone;
                log.AppendLine(string.Format("There are {0} views should be added.", finalSQLViewToClone.Count()));

                // Counts every view visited, whether skipped, copied or failed, for the [n/total]
                // progress in the log; the total is all source views, not only those to be copied.
                int processedCount = 0;
                //go throught all views
                foreach (tQQSQLView viewToAdd in sqlViewsToClone)
                {
                    // The source id is kept because viewToAdd's SQLViewId is overwritten below,
                    // while the child rows are still read by the source id.
                    int viewIdSource = viewToAdd.SQLViewId;
                    // Every occurrence of the source database name in the view name is replaced,
                    // e.g. Orders_SrcDb becomes Orders_DstDb.
                    string viewSQLName = viewToAdd.SQLName.Replace(checkSourceDBId.Database, checkTargetDBId.Database);

                    // Each view gets its own transaction so a failure rolls back only that view's
                    // changes; views committed earlier stay.
                    DbContextTransaction tran = ctxSql.Database.BeginTransaction();
                    try
                    {

                        // A null here means the view was filtered out because a namesake already
                        // exists in the target and Overwrite is off.
                        var settingSQL = finalSQLViewToClone.Where(s => s.SQLName == viewToAdd.SQLName).FirstOrDefault();
                        if (settingSQL == null)
                        {

                            // Looks up the existing target view by its rewritten name so the
                            // result still maps the source id to a target id; the transaction is
                            // discarded unused.
                            var checkViewNameExisted = ctxSql.tQQSQLViews.AsNoTracking().Where(s => s.SQLName == viewSQLName).FirstOrDefault();
                            log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: SKIPPED - ALREADY EXISTS", viewToAdd.SQLName, viewSQLName, ++processedCount, sqlViewsToClone.Count()));
                            result.Add(viewIdSource, checkViewNameExisted.SQLViewId);
                            tran.Dispose();
                            continue;
                        }
                        // Overwrite path: a view with the rewritten name in the target catalog
                        // keeps its id, and all of its child rows are deleted so they can be
                        // re-created from the source.
                        var checkViewExist = ctxSql.tQQSQLViews.AsNoTracking().Where(s => s.SQLCatalog == checkTargetDBId.Database && s.SQLName == viewSQLName).FirstOrDefault();
                        if (checkViewExist != null)
                        {
                            //clear all old tables, columns, conditions, joins of the existed views 
                            viewToAdd.SQLViewId = checkViewExist.SQLViewId;

                            // Deletion runs joins, conditions, columns, then tables, so rows that
                            // carry SQLViewTableId are gone before the view tables they point to;
                            // each step is saved separately inside the same transaction.
                            var oldJoinColumns = ctxSql.tQQSQLViewJoinColumns.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                            if (oldJoinColumns.Count > 0)
                            {
                                ctxSql.tQQSQLViewJoinColumns.RemoveRange(oldJoinColumns);
                                ctxSql.SaveChanges();
                            }

                            var oldConditions = ctxSql.tQQSQLViewConditions.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                            if (oldConditions.Count > 0)
                            {
                                ctxSql.tQQSQLViewConditions.RemoveRange(oldConditions);
                                ctxSql.SaveChanges();
                            }

                            var oldColumns = ctxSql.tQQSQLViewColumns.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                            if (oldColumns.Count > 0)
                            {
                                ctxSql.tQQSQLViewColumns.RemoveRange(oldColumns);
                                ctxSql.SaveChanges();
                            }

                            var oldTables = ctxSql.tQQSQLViewTables.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                            if (oldTables.Count > 0)
                            {
                                ctxSql.tQQSQLViewTables.RemoveRange(oldTables);
                                ctxSql.SaveChanges();
                            }
                        }
                        else
                        {
                            // Id 0 marks the entity for insertion, after which the
                            // database-generated id is read back into viewToAdd.SQLViewId and used
                            // for all child rows.
                            viewToAdd.SQLViewId = 0;
                        }
                        viewToAdd.SQLCatalog = checkTargetDBId.Database;
                        viewToAdd.SQLName = viewSQLName;
                        // SourceDatabaseIDs is set to the target database id alone.
                        viewToAdd.SourceDatabaseIDs = checkTargetDBId.DatabaseId.ToString();
                        // Imported views, where IsCreatedView is false or null, carry raw SQL that
                        // must be retargeted; created views are generated after commit instead.
                        if (viewToAdd.IsCreatedView != true)
                        {
                            //vì xài MSSqlParser Helper lọc string của MSSQL nên cần thay DB cũ bằng DB mới trước
                            string oldViewContent = viewToAdd.ViewContent.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                            MSSQLParserHelper sqlHelper = new Helpers.MSSQLParserHelper();
                            MSSQLParserResult parseResult = sqlHelper.ParseImportView(oldViewContent);
                            // Every occurrence of the name reported by the parser is replaced by
                            // the rewritten view name, so the stored and executed script use the
                            // target name.
                            viewToAdd.ViewContent = oldViewContent.Replace(parseResult.Visitor.TechnicalImportedViewName, viewSQLName);
                        }
                        
                        if (viewToAdd.SQLViewId == 0)
                        {
                            //add new view
                            ctxSql.tQQSQLViews.Add(viewToAdd);
                            ctxSql.SaveChanges();
                        }
                        else
                        {
                            // viewToAdd came from a no-tracking query, so it is attached and
                            // marked Modified, which writes all of its properties over the
                            // existing row.
                            ctxSql.Entry(viewToAdd).State = EntityState.Modified;
                            ctxSql.SaveChanges();
                        }
                        if (viewToAdd.IsCreatedView != true)
                        {
                            //run spCreate from this view content
                            Regex regex = new Regex(@"^\s*\bGO\b", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                            // The script is split on lines starting with GO, in any case and after
                            // optional whitespace, because GO separates batches for client tools
                            // and is not accepted by the server; each non-blank piece is run in
                            // order.
                            string[] linesWithoutGO = regex.Split(viewToAdd.ViewContent);
                            foreach (string value in linesWithoutGO)
                            {
                                if (value.Length > 0 && !string.IsNullOrEmpty(value.Trim()))
                                {
                                    try
                                    {
                                        // Any failure in a batch propagates to the outer catch,
                                        // which rolls back this view.
                                        ctxSql.Database.ExecuteSqlCommand(value);
                                    }
                                    catch (Exception ex)
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                        //if success, start mapping views, columns, tables, conditions, joins

                        //mapping tables
                        Dictionary<int, int> mappingViewTableCloneValue = new Dictionary<int, int>();
                        // Child rows are read from the source view without tracking, so they can
                        // be re-pointed and added as new rows.
                        var viewToAddTables = ctxSql.tQQSQLViewTables.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                        var OldViewTablesId = viewToAddTables.Select(s => s.SQLViewTableId).ToList();
                        for (int i = 0; i < viewToAddTables.Count; i++)
                        {
                            viewToAddTables[i].SQLViewId = viewToAdd.SQLViewId;
                            // Resetting the key to 0 makes AddRange insert a new row instead of
                            // reusing the source id.
                            viewToAddTables[i].SQLViewTableId = 0;
                            // A view table whose source table had no name match in the target
                            // aborts this view.
                            if (!mappingTableId.ContainsKey(viewToAddTables[i].TableId))
                            {
                                throw new Exception(string.Format("Table mapping error! Key Id {0} does not exist in Table Id Mapping.", viewToAddTables[i].TableId));
                            }
                            viewToAddTables[i].TableId = mappingTableId[viewToAddTables[i].TableId];
                        }
                        ctxSql.tQQSQLViewTables.AddRange(viewToAddTables);
                        ctxSql.SaveChanges();
                        // AddRange keeps list order and SaveChanges fills in the new keys, so
                        // index i pairs old and new ids; old view tables 5 and 6 saved as 91 and
                        // 92 give 5 → 91 and 6 → 92.
                        for (int i = 0; i < OldViewTablesId.Count; i++)
                        {
                            mappingViewTableCloneValue.Add(OldViewTablesId[i], viewToAddTables[i].SQLViewTableId);
                        }

                        //mapping columns
                        Dictionary<int, int> mappingViewColumnCloneValue = new Dictionary<int, int>();
                        var viewToAddColumns = ctxSql.tQQSQLViewColumns.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                        var OldViewColumnsId = viewToAddColumns.Select(s => s.SQLViewColumnId).ToList();
                        for (int i = 0; i < viewToAddColumns.Count; i++)
                        {
                            viewToAddColumns[i].SQLViewColumnId = 0;
                            viewToAddColumns[i].SQLViewId = viewToAdd.SQLViewId;
                            if (viewToAddColumns[i].SQLViewTableId != null)
                            {
                                // The indexer is used directly, so a view column pointing at a
                                // view table outside this view's list throws KeyNotFoundException
                                // and fails the view.
                                viewToAddColumns[i].SQLViewTableId = mappingViewTableCloneValue[viewToAddColumns[i].SQLViewTableId.Value];
                            }
                            if (viewToAddColumns[i].TableColumnId != null)
                            {
                                // A column whose source table column had no namesake in the target
                                // aborts the view with a readable message.
                                if (!mappingColumnId.ContainsKey(viewToAddColumns[i].TableColumnId.Value))
                                {
                                    throw new Exception(string.Format("Column mapping error! Key Id {0} does not exist in Column Id Mapping.", viewToAddColumns[i].TableColumnId.Value));
                                }
                                viewToAddColumns[i].TableColumnId = mappingColumnId[viewToAddColumns[i].TableColumnId.Value];
                            }
                        }
                        ctxSql.tQQSQLViewColumns.AddRange(viewToAddColumns);
                        ctxSql.SaveChanges();
                        for (int i = 0; i < OldViewColumnsId.Count; i++)
                        {
                            mappingViewColumnCloneValue.Add(OldViewColumnsId[i], viewToAddColumns[i].SQLViewColumnId);
                        }

                        //mapping conditions
                        var viewToAddConditions = ctxSql.tQQSQLViewConditions.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                        // Conditions and joins are re-created after tables and columns because
                        // they reference the new view-table ids; unlike tables and columns they
                        // use the dictionary indexers directly, so a missing key raises
                        // KeyNotFoundException.
                        for (int i = 0; i < viewToAddConditions.Count; i++)
                        {
                            viewToAddConditions[i].SQLViewId = viewToAdd.SQLViewId;
                            viewToAddConditions[i].SQLViewConditionId = 0;
                            if (viewToAddConditions[i].TableColumnId != null)
                            {
                                viewToAddConditions[i].TableColumnId = mappingColumnId[viewToAddConditions[i].TableColumnId.Value];
                            }
                            if (viewToAddConditions[i].SQLViewTableId != null)
                            {
                                viewToAddConditions[i].SQLViewTableId = mappingViewTableCloneValue[viewToAddConditions[i].SQLViewTableId.Value];
                            }
                        }
                        ctxSql.tQQSQLViewConditions.AddRange(viewToAddConditions);
                        ctxSql.SaveChanges();

                        //mapping joins
                        var viewToAddJoins = ctxSql.tQQSQLViewJoinColumns.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                        // Each side of a join, left and right, is translated separately, and a
                        // null side stays null.
                        for (int i = 0; i < viewToAddJoins.Count; i++)
                        {
                            viewToAddJoins[i].SQLViewId = viewToAdd.SQLViewId;
                            viewToAddJoins[i].SQLViewJoinColumnId = 0;
                            if (viewToAddJoins[i].LeftViewTableId != null)
                            {
                                viewToAddJoins[i].LeftViewTableId = mappingViewTableCloneValue[viewToAddJoins[i].LeftViewTableId.Value];
                            }
                            if (viewToAddJoins[i].RightViewTableId != null)
                            {
                                viewToAddJoins[i].RightViewTableId = mappingViewTableCloneValue[viewToAddJoins[i].RightViewTableId.Value];
                            }
                            if (viewToAddJoins[i].LeftTableColumnId != null)
                            {
                                viewToAddJoins[i].LeftTableColumnId = mappingColumnId[viewToAddJoins[i].LeftTableColumnId.Value];
                            }
                            if (viewToAddJoins[i].RightTableColumnId != null)
                            {
                                viewToAddJoins[i].RightTableColumnId = mappingColumnId[viewToAddJoins[i].RightTableColumnId.Value];
                            }
                        }
                        ctxSql.tQQSQLViewJoinColumns.AddRange(viewToAddJoins);
                        ctxSql.SaveChanges();

                        // Commit happens before the result entry is added, so a later error in
                        // view generation does not roll back the copy or remove it from the
                        // result.
                        tran.Commit();
                        result.Add(viewIdSource, viewToAdd.SQLViewId);
                        //generate new view
                        try
                        {
                            // Created views are built by _manageViewRepository against the target
                            // database only after their metadata is committed; a generation error
                            // is logged and the view still counts as copied.
                            if (viewToAdd.IsCreatedView == true)
                            {
                                _manageViewRepository.GenerateView(new GenerateCreatedViewBindingModel()
                                {
                                    DatabaseId = checkTargetDBId.DatabaseId,
                                    SQLViewId = viewToAdd.SQLViewId,
                                }, userId);
                            }

                        }
                        catch (Exception ex)
                        {
                            _log.Error(string.Format("Error when trying to generate view {0}", viewSQLName), ex);
                            log.AppendLine(string.Format("Error when trying to generate view {0}: {1}", viewSQLName, ex.Message));
                        }
                        log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: SUCCESS", viewToAdd.SQLName, viewSQLName, ++processedCount, sqlViewsToClone.Count()));
                    }
                    catch (Exception ex)
                    {
                        // Disposing without Commit rolls back this view's work, and detaching
                        // every tracked entry clears the failed entities so the next view's
                        // SaveChanges does not try to write them again.
                        tran.Dispose();
                        foreach (var entry in ctxSql.ChangeTracker.Entries().ToList())
                        {
                            entry.State = EntityState.Detached;
                        }
                        log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: FAILED", viewToAdd.SQLName, viewSQLName, ++processedCount, sqlViewsToClone.Count()));
                        log.AppendLine(string.Format("Error detail: {0}", ex.Message));
                        _log.Error(string.Format("Error in copying view {0}", viewToAdd.SQLName), ex);
                        // A null value records the failed view for the caller.
                        result.Add(viewIdSource, null);
                    }

                }
            }
            // Each visited source view has added one entry, either a target id or null.
            return result;
        #endregion
        }
    }
}
