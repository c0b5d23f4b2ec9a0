/*
 * Copies the stored definitions of SQL views from one registered MySQL database to another, as one
 * part of a partial repository class. It checks both database ids, calls a stored procedure with
 * the target's server instance and database name, and builds source-to-target id maps for tables
 * and columns by matching names without regard to case. Each source view is then handled in its
 * own transaction: it is skipped, or its view row is inserted or overwritten and its tables,
 * columns, conditions and join columns are copied with remapped ids. After that its rewritten
 * script is run. The returned dictionary maps each source view id to its target id, or to null on
 * failure, while progress lines go to the caller's log and errors to _log.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Web.UI.WebControls;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Models.IRepository;
using System.Dynamic;
using Newtonsoft.Json;
using System.Text;
using System.Data.SqlClient;
using WelveRio.Models.Objects;
using System.Text.RegularExpressions;
using Microsoft.Reporting.WebForms;
using WelveRio.Common;
using System.Web.Management;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using AutoMapper;
using System.Web.Http.Results;
using WelveRio.Models.ModelContexts.MySQLContext;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepository : ICommonRepository
    {     
        private Dictionary<int, int?> CloneViewsFromDBToDBMySQL(CloneDataFromDBToDBBindingModel model, string userId, ref StringBuilder log)
        {
            // Keyed by source SQLViewId; a null value marks a view whose copy failed and was
            // rolled back.
            var result = new Dictionary<int, int?>();
            using (var entities = new MySQLEQQueryEntities())
            {
                // Both database rows are read untracked, so these lookups leave nothing in the
                // context for the later SaveChanges calls to write.
                var checkSourceDBId = entities.tqqdatabases.Where(s => s.DatabaseId == model.SourceDatabaseId).AsNoTracking().FirstOrDefault();
                var checkTargetDBId = entities.tqqdatabases.Where(s => s.DatabaseId == model.TargetDatabaseId).AsNoTracking().FirstOrDefault();

                if (checkSourceDBId == null)
                {
                    throw new Exception("Invalid source database Id.");
                }

                if (checkTargetDBId == null)
                {
                    throw new Exception("Invalid target database Id.");
                }

                // The source table rows are kept as a list because the mapping loop below walks
                // them once per table.
                var sourceTQQTable = entities.tqqtables.Where(s => s.DatabaseId == model.SourceDatabaseId).AsNoTracking().ToList();
                var sourceTQQTableName = sourceTQQTable.Select(s => s.TableName);

                var destTQQTable = entities.tqqtables.Where(s => s.DatabaseId == model.TargetDatabaseId).AsNoTracking().ToList();
                var destinationTQQTableName = destTQQTable.Select(s => s.TableName);
                var availableTableNames = sourceTQQTableName.Where(s => !destinationTQQTableName.Contains(s));

                var sourceTQQTableInTarget = sourceTQQTable.Where(s => availableTableNames.Contains(s.TableName));

                var newTargetTQQTables = availableTableNames.Select(s => new tQQTable() { TableName = s, DatabaseId = model.TargetDatabaseId }).ToList();
                var tableIdMapping = new Dictionary<int, int>();
                var columnIdMapping = new Dictionary<int, int>();

                // The target's server instance and database name are passed as input parameters to
                // the stored procedure before any table or column ids are mapped.
                string sqlStatement = "call pQQFillOutTableInformation (@ServerInstance, @DatabaseName)";

                MySqlParameter[] parameters = new MySqlParameter[]
                {
                    new MySqlParameter { ParameterName = "@ServerInstance", Value = checkTargetDBId.ServerInstance, Direction = System.Data.ParameterDirection.Input },
                    new MySqlParameter { ParameterName = "@DatabaseName", Value = checkTargetDBId.Database, Direction = System.Data.ParameterDirection.Input },
                                    
                };

                entities.Database.ExecuteSqlCommand(sqlStatement, parameters);

                // The target table list is read again after the procedure call, so the mapping
                // below uses the target's table rows as they stand after it.
                destTQQTable = entities.tqqtables.Where(s => s.DatabaseId == model.TargetDatabaseId).AsNoTracking().ToList();

                // Every source table whose name matches a target table, ignoring case, gets an
                // entry in tableIdMapping. Source tables with no match get none, so any view that
                // uses them fails later with the table mapping error.
                foreach (var item in sourceTQQTable)
                {
                    // Columns are loaded for every source table, including tables that end up with
                    // no target match.
                    var sourceListColumns = entities.tqqtablecolumns.Where(s => s.TableId == item.TableId).AsNoTracking().ToList();
                    var destTable = destTQQTable.Where(s => String.Equals(s.TableName, item.TableName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (destTable != null )
                    {
                        tableIdMapping.Add(item.TableId, destTable.TableId);
                        var destListColumns = entities.tqqtablecolumns.Where(s => s.TableId == destTable.TableId).AsNoTracking().ToList();
                        for (int i = 0; i < sourceListColumns.Count(); i++)
                        {
                            // Columns are paired by name ignoring case, so a source column
                            // "OrderId" maps to a target column "orderid". Source columns with no
                            // target match get no entry in columnIdMapping.
                            var destListColumn = destListColumns.Where(s => String.Equals(s.ColumnName, sourceListColumns[i].ColumnName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                            if (destListColumn != null)
                            {
                                // Source column ids are unique, so this Add sees each key once; a
                                // second Add with the same key would throw.
                                columnIdMapping.Add(sourceListColumns[i].TableColumnId, destListColumn.TableColumnId);
                            }
                        }
                    }
                }

                log.AppendLine("Checking Views...");
                // Views are picked by SQLCatalog equal to the database name, not by database id.
                var sourceSqlViewsTQQ = entities.tqqsqlviews.Where(s => s.SQLCatalog == checkSourceDBId.Database).AsNoTracking().ToList();
                var destSqlViewsTQQ = entities.tqqsqlviews.Where(s => s.SQLCatalog == checkTargetDBId.Database).AsNoTracking().ToList();

                // The "_" plus catalog suffix is taken off so that views can be compared across
                // databases; for catalog "A", the name "Sales_A" becomes "Sales".
                var destListViewName = sourceSqlViewsTQQ.Select(s => s.SQLName.Replace("_" + s.SQLCatalog, ""));
                var listViewNameTarget = destSqlViewsTQQ.Select(s => s.SQLName.Replace("_" + s.SQLCatalog, ""));

                // The base names not yet in the target get the source database name appended
                // again, so they match the source SQLName values; for example, "Sales" becomes
                // "Sales_A" again.
                var listViewNameToAdd = destListViewName.Where(s => !listViewNameTarget.Contains(s)).Select(s => s + "_" + checkSourceDBId.Database).ToList();
                // With Overwrite set, every source view counts as one to add, so none is skipped
                // below.
                var viewsToAdd = !model.Overwrite ? sourceSqlViewsTQQ.Where(s => (listViewNameToAdd.Contains(s.SQLName))) : sourceSqlViewsTQQ;
                log.AppendLine(string.Format("There are {0} views should be added.", viewsToAdd.Count()));

                // One counter numbers the progress lines for skipped, copied and failed views
                // alike, against the full source count.
                int x = 0;
                foreach (var viewToAdd in sourceSqlViewsTQQ)
                {
                    var viewIdSource = viewToAdd.SQLViewId;
                    // Every occurrence of the source database name in SQLName is replaced by the
                    // target name; with source "A" and target "B", "Sales_A" becomes "Sales_B".
                    var viewSQLName = viewToAdd.SQLName.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                    using (var transaction = entities.Database.BeginTransaction())
                    {
                        try
                        {
                            // A view that is not in viewsToAdd already has a same-named view in
                            // the target.
                            var checkViewToAdd = viewsToAdd.Where(s => s.SQLName == viewToAdd.SQLName).FirstOrDefault();
                            if (checkViewToAdd == null)
                            {
                                // The existing view is looked up by its rewritten name across all
                                // catalogs, and its id is recorded as the target of this source
                                // view.
                                var checkViewExist1 = entities.tqqsqlviews.Where(s => s.SQLName == viewSQLName).AsNoTracking().FirstOrDefault();
                                log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: SKIPPED - ALREADY EXISTS", viewToAdd.SQLName, viewSQLName, ++x, sourceSqlViewsTQQ.Count()));
                                result.Add(viewIdSource, checkViewExist1.SQLViewId);
                                // Nothing has been written in this transaction yet, so disposing
                                // it only ends it before moving to the next view.
                                transaction.Dispose();
                                continue;
                            }

                            // Only an existing view in the target's catalog is overwritten; its id
                            // is reused, so the update below replaces that row instead of adding a
                            // new one.
                            var checkViewExist = entities.tqqsqlviews.Where(s => s.SQLCatalog == checkTargetDBId.Database && s.SQLName == viewSQLName).AsNoTracking().FirstOrDefault();
                            if (checkViewExist != null)
                            {
                                //Delete all belonging tqqsqlviewjoincolumns
                                viewToAdd.SQLViewId = checkViewExist.SQLViewId;
                                // Child rows are removed in a set order: join columns, then
                                // conditions, then columns, and last the view tables that those
                                // rows point to by SQLViewTableId.
                                var sourceViewJoinColumnInDB = entities.tqqsqlviewjoincolumns.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                if (sourceViewJoinColumnInDB.Count > 0)
                                {
                                    entities.tqqsqlviewjoincolumns.RemoveRange(sourceViewJoinColumnInDB);
                                    entities.SaveChanges();
                                }

                                //Delete all belonging tqqsqlviewconditions
                                var sourceViewConditionsInDB = entities.tqqsqlviewconditions.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                if (sourceViewConditionsInDB.Count > 0)
                                {
                                    entities.tqqsqlviewconditions.RemoveRange(sourceViewConditionsInDB);
                                    entities.SaveChanges();
                                }

                                //Delete all belonging tqqsqlviewcolumns
                                var sourceViewColumnsInDB = entities.tqqsqlviewcolumns.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                if (sourceViewColumnsInDB.Count > 0)
                                {
                                    entities.tqqsqlviewcolumns.RemoveRange(sourceViewColumnsInDB);
                                    entities.SaveChanges();
                                }

                                //Delete all belonging tqqsqlviewtables
                                var sourceSqlViewTableInDB = entities.tqqsqlviewtables.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                if (sourceSqlViewTableInDB.Count > 0)
                                {
                                    entities.tqqsqlviewtables.RemoveRange(sourceSqlViewTableInDB);
                                    entities.SaveChanges();
                                }
                            }
                            else
                            {
                                // An id of 0 marks the view as new, which selects the Add branch
                                // below.
                                viewToAdd.SQLViewId = 0;
                            }
                            viewToAdd.SQLCatalog = checkTargetDBId.Database;
                            viewToAdd.SQLName = viewSQLName;
                            viewToAdd.SourceDatabaseIDs = checkTargetDBId.DatabaseId.ToString();
                            // Only views whose IsCreatedView is false or null have their script
                            // rewritten here. Created views are built through GenerateView after
                            // the commit.
                            if (!viewToAdd.IsCreatedView.GetValueOrDefault(false))
                            {
                                // The script first has the source database name swapped for the
                                // target name. The parser then reads the imported view name from
                                // that text, and that name is replaced by viewSQLName.
                                var viewContent = viewToAdd.ViewContent.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                                var parser = new MySQLParserHelper(viewContent);
                                parser.ParseFromScript();
                                viewToAdd.ViewContent = viewContent.Replace(parser.result.TechnicalImportedViewName, viewSQLName);
                            }
                            // The view entity was loaded untracked, so an overwritten view has to
                            // be attached as Modified; a new one is added, and SaveChanges gives
                            // it a new SQLViewId.
                            if (viewToAdd.SQLViewId == 0)
                            {
                                entities.tqqsqlviews.Add(viewToAdd);
                                entities.SaveChanges();
                            }
                            else
                            {
                                entities.Entry(viewToAdd).State = EntityState.Modified;
                                entities.SaveChanges();
                            }
                            var viewTablesIdMapping = new Dictionary<int, int>();
                            // Child rows are read by the source view id kept in viewIdSource,
                            // because viewToAdd.SQLViewId already holds the target id at this
                            // point.
                            var viewTables = entities.tqqsqlviewtables.Where(s => s.SQLViewId == viewIdSource).AsNoTracking().ToList();
                            // The old ids are saved before they are reset to 0. After SaveChanges
                            // fills in new ids, index i in both lists refers to the same row, and
                            // that is how viewTablesIdMapping is built.
                            var viewTablesIds = viewTables.Select(s => s.SQLViewTableId).ToList();
                            for (int i = 0; i < viewTables.Count; i++)
                            {
                                viewTables[i].SQLViewId = viewToAdd.SQLViewId;
                                viewTables[i].SQLViewTableId = 0;
                                // A view table whose source table has no target match throws here,
                                // and the catch below rolls back the whole view.
                                if (!tableIdMapping.ContainsKey(viewTables[i].TableId))
                                {
                                    throw new Exception(string.Format("Table mapping error! Key Id {0} does not exist in Table Id Mapping.", viewTables[i].TableId));
                                }
                                viewTables[i].TableId = tableIdMapping[viewTables[i].TableId];
                            }
                            // View tables have to be saved before columns, conditions and join
                            // columns, because all three use viewTablesIdMapping.
                            entities.tqqsqlviewtables.AddRange(viewTables);
                            entities.SaveChanges();
                            for (int i = 0; i < viewTablesIds.Count; i++)
                            {
                                viewTablesIdMapping.Add(viewTablesIds[i], viewTables[i].SQLViewTableId);
                            }

                            var viewColumnsIdMapping = new Dictionary<int, int>();
                            var viewColumns = entities.tqqsqlviewcolumns.Where(s => s.SQLViewId == viewIdSource).AsNoTracking().ToList();
                            var viewColumnsIds = viewColumns.Select(s => s.SQLViewColumnId).ToList();
                            for (int i = 0; i < viewColumns.Count; i++)
                            {
                                viewColumns[i].SQLViewColumnId = 0;
                                viewColumns[i].SQLViewId = viewToAdd.SQLViewId;
                                if (viewColumns[i].SQLViewTableId.HasValue)
                                {
                                    // This indexer throws KeyNotFoundException for an id that is
                                    // not among this view's tables, and that exception also lands
                                    // in the catch for the view.
                                    viewColumns[i].SQLViewTableId = viewTablesIdMapping[viewColumns[i].SQLViewTableId.Value];
                                }
                                if (viewColumns[i].TableColumnId.HasValue)
                                {
                                    if (!columnIdMapping.ContainsKey(viewColumns[i].TableColumnId.Value))
                                    {
                                        throw new Exception(string.Format("Column mapping error! Key Id {0} does not exist in Column Id Mapping.", viewColumns[i].TableColumnId.Value));
                                    }
                                    viewColumns[i].TableColumnId = columnIdMapping[viewColumns[i].TableColumnId.Value];
                                }
                            }
                            entities.tqqsqlviewcolumns.AddRange(viewColumns);
                            entities.SaveChanges();
                            // Pairs each old column id with its new one by index, as done for the
                            // tables. Conditions and join columns below do not use this map.
                            for (int i = 0; i < viewColumnsIds.Count; i++)
                            {
                                viewColumnsIdMapping.Add(viewColumnsIds[i], viewColumns[i].SQLViewColumnId);
                            }

                            var viewConditions = entities.tqqsqlviewconditions.Where(s => s.SQLViewId == viewIdSource).AsNoTracking().ToList();
                            for (int i = 0; i < viewConditions.Count; i++)
                            {
                                viewConditions[i].SQLViewId = viewToAdd.SQLViewId;
                                viewConditions[i].SQLViewConditionId = 0;
                                if (viewConditions[i].TableColumnId.HasValue)
                                {
                                    // Conditions and join columns use direct indexer lookups
                                    // without a ContainsKey check, so a missing id throws
                                    // KeyNotFoundException and the view's copy fails.
                                    viewConditions[i].TableColumnId = columnIdMapping[viewConditions[i].TableColumnId.Value];
                                }
                                if (viewConditions[i].SQLViewTableId.HasValue)
                                {
                                    viewConditions[i].SQLViewTableId = viewTablesIdMapping[viewConditions[i].SQLViewTableId.Value];
                                }
                            }
                            entities.tqqsqlviewconditions.AddRange(viewConditions);
                            entities.SaveChanges();

                            var viewJoinColumns = entities.tqqsqlviewjoincolumns.Where(s => s.SQLViewId == viewIdSource).AsNoTracking().ToList();
                            for (int i = 0; i < viewJoinColumns.Count; i++)
                            {
                                viewJoinColumns[i].SQLViewId = viewToAdd.SQLViewId;
                                viewJoinColumns[i].SQLViewJoinColumnId = 0;
                                // Each of the four references is remapped only when it has a
                                // value; null sides are kept as null.
                                if (viewJoinColumns[i].LeftViewTableId.HasValue)
                                {
                                    viewJoinColumns[i].LeftViewTableId = viewTablesIdMapping[viewJoinColumns[i].LeftViewTableId.Value];
                                }
                                if (viewJoinColumns[i].RightViewTableId.HasValue)
                                {
                                    viewJoinColumns[i].RightViewTableId = viewTablesIdMapping[viewJoinColumns[i].RightViewTableId.Value];
                                }
                                if (viewJoinColumns[i].LeftTableColumnId.HasValue)
                                {
                                    viewJoinColumns[i].LeftTableColumnId = columnIdMapping[viewJoinColumns[i].LeftTableColumnId.Value];
                                }
                                if (viewJoinColumns[i].RightTableColumnId.HasValue)
                                {
                                    viewJoinColumns[i].RightTableColumnId = columnIdMapping[viewJoinColumns[i].RightTableColumnId.Value];
                                }
                            }
                            entities.tqqsqlviewjoincolumns.AddRange(viewJoinColumns);
                            entities.SaveChanges();
                            if (!viewToAdd.IsCreatedView.GetValueOrDefault(false))
                            {
                                // The split point is any whitespace that follows a semicolon, and
                                // each semicolon stays on its statement. "DROP VIEW v; CREATE VIEW
                                // v AS SELECT 1;" splits into "DROP VIEW v;" and "CREATE VIEW v AS
                                // SELECT 1;".
                                var rgx = new Regex(@"(?<=;)\s*", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                                string[] sqlStatements = rgx.Split(viewToAdd.ViewContent);
                                foreach (var item in sqlStatements)
                                {
                                    // Empty or whitespace-only pieces are skipped, such as the
                                    // piece left after a closing semicolon.
                                    if (item.Length > 0 && !string.IsNullOrEmpty(item.Trim()))
                                    {
                                        try
                                        {
                                            // Statements run inside the view's transaction, so a
                                            // failing statement throws to the outer catch before
                                            // Commit.
                                            entities.Database.ExecuteSqlCommand(item);
                                        }
                                        catch
                                        {
                                            throw;
                                        }
                                    }
                                }
                            }
                            // The commit comes before GenerateView, so the copied metadata stays
                            // saved even if generation fails.
                            transaction.Commit();
                            result.Add(viewIdSource, viewToAdd.SQLViewId);

                            try
                            {
                                // A failure to generate a created view is logged to both logs, and
                                // the view still counts as copied, keeping its new id in the
                                // result.
                                if (viewToAdd.IsCreatedView.GetValueOrDefault(false))
                                {
                                    _manageViewRepository.GenerateView(new GenerateCreatedViewBindingModel()
                                    {
                                        DatabaseId = checkTargetDBId.DatabaseId,
                                        SQLViewId = viewToAdd.SQLViewId
                                    }, userId);
                                }
                            }
                            catch (Exception ex)
                            {
                                _log.Error($"Error when trying to generate view {viewSQLName}", ex);
                                log.AppendLine($"Error when trying to generate view {viewSQLName}: {ex.Message}");
                            }

                            // This progress line reads viewToAdd.SQLName after it was rewritten,
                            // so both names printed are the target name.
                            log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: SUCCESS", viewToAdd.SQLName, viewSQLName, ++x, sourceSqlViewsTQQ.Count()));
                        }
                        catch (Exception ex)
                        {
                            // Disposing the uncommitted transaction rolls back this view's writes.
                            transaction.Dispose();
                            // Every tracked entry is detached, so the next view's SaveChanges does
                            // not send this view's rejected changes again.
                            foreach (var entry in entities.ChangeTracker.Entries().ToList())
                            {
                                entry.State = EntityState.Detached;
                            }
                            log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: FAILED", viewToAdd.SQLName, viewSQLName, ++x, sourceSqlViewsTQQ.Count()));
                            log.AppendLine($"Error detail: {ex.Message}");
                            _log.Error($"Error in copying view {viewToAdd.SQLName}", ex);
                            // A failure here stops only this view. Later views still go ahead, and
                            // any of them that refer to this one see it as null in the result.
                            result.Add(viewIdSource, null);
                            continue;
                        }
                    }
                }
            }
            return result;
        }
    }
}
