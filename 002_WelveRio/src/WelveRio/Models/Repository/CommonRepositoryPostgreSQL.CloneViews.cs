/*
 * Copies SQL view definitions, and the metadata rows that describe them, from one registered
 * PostgreSQL database to another. It checks the user, resolves the source and target databases,
 * and builds maps from source table and column ids to target ids by matching names. Each source
 * view then gets its own transaction. The view row is inserted or updated under the target name,
 * its SQL statements are executed, and its tables, columns, conditions, join columns and function
 * relations are re-inserted with translated ids. The method returns a map from each source view id
 * to its target view id, or null where copying failed, and appends progress lines to the caller's
 * log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Helpers;
using System.Data.Common;
using Npgsql;
using Newtonsoft.Json;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Repository class for common jobs
    /// </summary>
    public partial class CommonRepositoryPostgreSQL : CommonRepositoryBase
    {
        #region Clone SQL View From Dev to Prod
        /// <summary>
        /// Returns a dictionary keyed by every source view id: the new or reused target view id on
        /// success or skip, null on failure. Invalid user or database ids throw before any view is
        /// touched; failures of single views are caught, logged and recorded as null so the loop
        /// goes on.
        /// </summary>
        private Dictionary<int, int?> CloneViewsFromDBToDBPostgreSQL(CloneDataFromDBToDBBindingModel model, string userId, ref StringBuilder log)
        {
            Dictionary<int, int?> result = new Dictionary<int, int?>();

            // One context serves all the metadata reads and writes and is shared by every per-view
            // transaction below.
            using (PostgreSQLEQQueryEntities dbc = _postgreSQLEQQDbContext.Create())
            {
                // The user must exist with LockoutEnabled false. The matched row's UserName is
                // later stamped as CreatedBy on the copied function relations.
                tQQAspNetUser checkUserExist = dbc.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkUserExist == null)
                    throw new Exception("User Id is not found or inactive.");

                // Both database rows are read without tracking, so later changes to them are not
                // picked up by SaveChanges.
                var sourceDatabase = dbc.tQQDatabases.AsNoTracking().Where(s => s.DatabaseId == model.SourceDatabaseId).FirstOrDefault();
                var targetDatabase = dbc.tQQDatabases.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).FirstOrDefault();


                if (sourceDatabase == null)
                    throw new Exception("Invalid source database Id.");

                if (targetDatabase == null)
                    throw new Exception("Invalid target database Id.");

                // Source table rows are loaded into memory because the id mapping loop below walks
                // every one of them.
                List<tQQTable> listTableTableSource = dbc.tQQTables.AsNoTracking().Where(s => s.DatabaseId == model.SourceDatabaseId).ToList();
                IEnumerable<string> listTableNameSource = listTableTableSource.Select(s => s.TableName);

                List<tQQTable> listTableTableTarget = dbc.tQQTables.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).ToList();
                IEnumerable<string> listTableNameTarget = listTableTableTarget.Select(s => s.TableName);

                IEnumerable<string> availableTableNames = listTableNameSource.Where(s => listTableNameTarget.Contains(s));
                IEnumerable<tQQTable> destTableSources = listTableTableSource.Where(s => availableTableNames.Contains(s.TableName));
                List<tQQTable> destTables = availableTableNames.Select(s => dbc.tQQTables.AsNoTracking().Where(ss => ss.DatabaseId == model.TargetDatabaseId && ss.TableName == s).FirstOrDefault()).ToList();

                // map table Id
                Dictionary<int, int> tableIdMap = new Dictionary<int, int>();
                Dictionary<int, int> tableColumnIdMap = new Dictionary<int, int>();

                // The stored procedure is called with the target server instance and database name
                // before the target table list is read again below, so that read sees whatever
                // this call writes.
                var sqlRefind = "call public.\"pQQFillOutTableInformation\"(@ServerInstance, @DatabaseName)";

                NpgsqlParameter[] parameters = new NpgsqlParameter[]
                {
                    new NpgsqlParameter { ParameterName="@ServerInstance", Value= targetDatabase.ServerInstance, Direction=ParameterDirection.Input},
                    new NpgsqlParameter { ParameterName="@DatabaseName", Value= targetDatabase.Database, Direction=ParameterDirection.Input},
                };

                // Runs through _executor rather than the context, and outside any transaction used
                // later in this method.
                _executor.ExecuteNonQuery(sqlRefind, parameters);

                // The target tables are re-read after the procedure call, and only this list is
                // used to build the id maps.
                List<tQQTable> allowListTableInTarget = dbc.tQQTables.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).ToList();

                // Builds tableIdMap and tableColumnIdMap by name. For example, source table Orders
                // id 10 with column Amount id 101, and target table Orders id 55 with column
                // Amount id 702, give tableIdMap[10] = 55 and tableColumnIdMap[101] = 702. A
                // source table with no same-named target table adds nothing, and a later lookup of
                // its id throws.
                foreach (var item in listTableTableSource)
                {
                    // All columns of the source table are loaded, one query per table.
                    var sourceListColumns = dbc.tQQTableColumns.AsNoTracking().Where(s => s.TableId == item.TableId).ToList();
                    var destTable = allowListTableInTarget.Where(s => s.TableName == item.TableName).FirstOrDefault();
                    // When several target tables share a name, the first one returned is used.
                    if (destTable != null)
                    {
                        // Dictionary.Add throws on a repeated key. Each source table row is
                        // visited once, so each TableId is added once.
                        tableIdMap.Add(item.TableId, destTable.TableId);
                        var destTableColumns = dbc.tQQTableColumns.AsNoTracking().Where(s => s.TableId == destTable.TableId).ToList();
                        for (int i = 0; i < sourceListColumns.Count; i++)
                        {
                            // Columns are matched by exact ColumnName inside the matched table. A
                            // source column with no match is left out of tableColumnIdMap.
                            tQQTableColumn destColumn = destTableColumns.Where(s => s.ColumnName == sourceListColumns[i].ColumnName).FirstOrDefault();
                            if (destColumn != null)
                                tableColumnIdMap.Add(sourceListColumns[i].TableColumnId, destColumn.TableColumnId);
                        }
                    }
                }

                #region Clone SQL View
                // The log StringBuilder is passed by ref and only appended to, so the caller reads
                // the whole progress report after the call.
                log.AppendLine("Checking Views...");

                // create view in target from source
                List<tQQSQLView> viewSourceIds = dbc.tQQSQLViews.AsNoTracking().Where(s => s.SQLCatalog == sourceDatabase.Database).ToList();

                // Views belong to a database through SQLCatalog, which holds the database name,
                // not its id.
                List<tQQSQLView> viewInTargetIds = dbc.tQQSQLViews.AsNoTracking().Where(s => s.SQLCatalog == targetDatabase.Database).ToList();

                // Stripping "_" plus the catalog name gives a database-neutral name. For example,
                // vSales_DevDb in catalog DevDb becomes vSales, so it matches vSales_ProdDb in
                // catalog ProdDb.
                var viewTargetIds = viewSourceIds.Select(s => s.SQLName.Replace("_" + s.SQLCatalog, ""));

                var listViewNameTarget = viewInTargetIds.Select(s => s.SQLName.Replace("_" + s.SQLCatalog, ""));

                // Source views whose neutral name is absent from the target, as a list of neutral
                // names.
                var listViewNameToAdd = viewSourceIds.Where(s => !listViewNameTarget.Contains(s.SQLName.Replace("_" + s.SQLCatalog, ""))).Select(s => s.SQLName.Replace("_" + s.SQLCatalog, "")).ToList();

                // With Overwrite false, only source views that are missing from the target are
                // copied. With Overwrite true, every source view is copied, and same-named target
                // views are rebuilt in place.
                IEnumerable<tQQSQLView> viewsToCopy = !model.Overwrite ? viewSourceIds.Where(s => listViewNameToAdd.Contains(s.SQLName.Replace("_" + s.SQLCatalog, ""))) : viewSourceIds;

                // This count is the number of views to copy, while the per-view log lines below
                // count against all source views.
                log.AppendLine(String.Format("There are {0} views should be added.", viewsToCopy.Count()));

                // ct counts processed views for the [n/total] progress text. It is incremented in
                // the skip, success and failure branches alike.
                int ct = 0;

                // All source views are iterated, including those that will be skipped, so that
                // each one still gets an entry in result.
                foreach (var item in viewSourceIds)
                {
                    // item is an untracked source entity and is reused as the target entity. Its
                    // key and names are overwritten below before it is added or attached.
                    var viewToAdd = item;
                    var viewIdSource = viewToAdd.SQLViewId;
                    // Every occurrence of the source database name in SQLName becomes the target
                    // name. For example, vSales_DevDb becomes vSales_ProdDb when copying DevDb to
                    // ProdDb.
                    var viewSQLName = viewToAdd.SQLName.Replace(sourceDatabase.Database, targetDatabase.Database);
                    // Each view gets its own transaction, so a failure only undoes that view's
                    // metadata writes made through the context.
                    using (var dbTransaction = dbc.Database.BeginTransaction())
                    {
                        try
                        {
                            // A null here means Overwrite is false and the view's neutral name
                            // already exists in the target.
                            var checkViewToCopy = viewsToCopy.Where(s => s.SQLName == viewToAdd.SQLName).FirstOrDefault();
                            if (checkViewToCopy == null)
                            {
                                //check if view with name exist.
                                var viewExist = viewInTargetIds.Where(s => s.SQLName.Replace("_" + s.SQLCatalog, "") == viewToAdd.SQLName.Replace("_" + viewToAdd.SQLCatalog, "")).FirstOrDefault();
                                // A skipped view still increments ct and is logged with the same
                                // [n/total] format.
                                log.AppendLine(String.Format("Copying view {0} to {1} [{2}/{3}]: SKIPPED - ALREADY EXISTS", viewToAdd.SQLName, viewSQLName, ++ct, viewSourceIds.Count()));
                                // The skip maps the source id to the id of the existing target
                                // view with the same neutral name.
                                result.Add(viewIdSource, viewExist.SQLViewId);
                                // Nothing was written, so the transaction is disposed without
                                // commit before moving on.
                                dbTransaction.Dispose();
                                continue;
                            }
                            else
                            {
                                // Looks for a target view with exactly the translated name, which
                                // is where an overwrite lands.
                                var checkViewExist = dbc.tQQSQLViews.AsNoTracking().Where(s => s.SQLCatalog == targetDatabase.Database && s.SQLName == viewSQLName).FirstOrDefault();
                                if (checkViewExist != null)
                                {
                                    // Reusing the existing target key makes the save below an
                                    // update rather than an insert.
                                    viewToAdd.SQLViewId = checkViewExist.SQLViewId;
                                    // delete all.
                                    var joinColumnExist = dbc.tQQSQLViewJoinColumns.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (joinColumnExist.Count > 0)
                                    {
                                        dbc.tQQSQLViewJoinColumns.RemoveRange(joinColumnExist);
                                        dbc.SaveChanges();
                                    }

                                    // Conditions of the existing target view are removed next.
                                    var conExist = dbc.tQQSQLViewConditions.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (conExist.Count > 0)
                                    {
                                        dbc.tQQSQLViewConditions.RemoveRange(conExist);
                                        dbc.SaveChanges();
                                    }

                                    // Columns of the existing target view are removed after the
                                    // join columns and conditions.
                                    var columnViewExist = dbc.tQQSQLViewColumns.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (columnViewExist.Count > 0)
                                    {
                                        dbc.tQQSQLViewColumns.RemoveRange(columnViewExist);
                                        dbc.SaveChanges();
                                    }

                                    // View table rows of the existing target view are removed
                                    // after the rows above.
                                    var viewTableExist = dbc.tQQSQLViewTables.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (viewTableExist.Count > 0)
                                    {
                                        dbc.tQQSQLViewTables.RemoveRange(viewTableExist);
                                        dbc.SaveChanges();
                                    }

                                    // Function relations of the existing target view are removed
                                    // last.
                                    var relationExist = dbc.tQQSQLFunctionRelations.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (relationExist.Count > 0)
                                    {
                                        dbc.tQQSQLFunctionRelations.RemoveRange(relationExist);
                                        dbc.SaveChanges();
                                    }
                                }
                                else
                                    viewToAdd.SQLViewId = 0;

                                // Repoints the view at the target database. SourceDatabaseIDs
                                // receives the target DatabaseId as text.
                                viewToAdd.SQLCatalog = targetDatabase.Database;
                                viewToAdd.SQLName = viewSQLName;
                                viewToAdd.SourceDatabaseIDs = targetDatabase.DatabaseId.ToString();
                                // Views with IsCreatedView null or false carry their own SQL in
                                // ViewContent, which must be rewritten for the target. Views with
                                // IsCreatedView true are regenerated after commit instead.
                                if (viewToAdd.IsCreatedView == null || (viewToAdd.IsCreatedView != null && !viewToAdd.IsCreatedView.Value))
                                {
                                    // Database names inside the SQL text are swapped the same way
                                    // as in the view name.
                                    string newViewContent = viewToAdd.ViewContent.Replace(sourceDatabase.Database, targetDatabase.Database);

                                    // The parser reads the rewritten script to find the view name
                                    // it declares, and that name is then replaced with
                                    // viewSQLName.
                                    PostgreSQLParserHelper parser = new PostgreSQLParserHelper(newViewContent);
                                    parser.ParseFromScript();
                                    viewToAdd.ViewContent = newViewContent.Replace(parser.result.TechnicalImportedViewName, viewSQLName);
                                }

                                // Insert when there is no existing target view, otherwise attach
                                // the untracked entity as Modified so that all its columns are
                                // updated.
                                if (viewToAdd.SQLViewId == 0)
                                {
                                    dbc.tQQSQLViews.Add(viewToAdd);
                                    dbc.SaveChanges();
                                }
                                else
                                {
                                    // Marking the detached entity Modified attaches it to the
                                    // context and saves every property, not only changed ones.
                                    dbc.Entry(viewToAdd).State = EntityState.Modified;
                                    dbc.SaveChanges();
                                }


                                // The SQL is executed only after the metadata row is saved, so
                                // ViewContent here already holds the rewritten text.
                                if (viewToAdd.IsCreatedView == null || (viewToAdd.IsCreatedView != null && !viewToAdd.IsCreatedView.Value))
                                {
                                    // generate view content
                                    // Seperate statement into list.
                                    var rgx = new Regex(@"(?<=;)\s*", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                                    // For example, "DROP VIEW v; CREATE VIEW v AS SELECT 1;"
                                    // splits into "DROP VIEW v;", "CREATE VIEW v AS SELECT 1;" and
                                    // an empty trailing piece.
                                    string[] sqlCommands = rgx.Split(viewToAdd.ViewContent);

                                    // Executing the commands...
                                    foreach (var sqlCommand in sqlCommands)
                                    {
                                        // Empty and whitespace-only pieces, such as the trailing
                                        // one after the last semicolon, are not sent.
                                        if (sqlCommand.Length > 0 && !string.IsNullOrEmpty(sqlCommand.Trim()))
                                        {
                                            try
                                            {
                                                // Statements run through _executor, one call each.
                                                // An exception propagates to the outer catch, which
                                                // marks this view as failed.
                                                _executor.ExecuteNonQuery(sqlCommand);
                                            }
                                            catch
                                            {
                                                throw;
                                            }
                                        }
                                    }
                                }


                                // add view table
                                Dictionary<int, int> viewTableIdMap = new Dictionary<int, int>();
                                // Child rows are read from the source view by its original id,
                                // saved in viewIdSource before viewToAdd.SQLViewId was
                                // overwritten.
                                List<tQQSQLViewTable> viewTables = dbc.tQQSQLViewTables.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                                // Old keys are captured before they are zeroed, so that each can
                                // be paired by list index with the key generated on insert.
                                var viewTableKeys = viewTables.Select(s => s.SQLViewTableId).ToList();
                                for (int i = 0; i < viewTables.Count; i++)
                                {
                                    viewTables[i].SQLViewId = viewToAdd.SQLViewId;
                                    // A zero key makes the row insert with a database-generated
                                    // id. Because the rows are untracked, AddRange treats them as
                                    // new.
                                    viewTables[i].SQLViewTableId = 0;
                                    // Every referenced table must exist in the target by name.
                                    // Otherwise the whole view fails with this message.
                                    if (!tableIdMap.ContainsKey(viewTables[i].TableId))
                                        throw new Exception(String.Format("Table mapping error! Key Id {0} does not exist in Table Id Mapping.", viewTables[i].TableId));
                                    viewTables[i].TableId = tableIdMap[viewTables[i].TableId];
                                }

                                dbc.tQQSQLViewTables.AddRange(viewTables);
                                // After SaveChanges the entities hold their generated keys, so
                                // viewTables[i] now carries the new id for viewTableKeys[i].
                                dbc.SaveChanges();
                                for (int i = 0; i < viewTableKeys.Count; i++)
                                {
                                    // For example, old view table 300 saved as 812 gives
                                    // viewTableIdMap[300] = 812. Columns, conditions and join
                                    // columns use this map.
                                    viewTableIdMap.Add(viewTableKeys[i], viewTables[i].SQLViewTableId);
                                }

                                // add view column
                                Dictionary<int, int> viewColumnIdMap = new Dictionary<int, int>();
                                // View columns are copied the same way as view tables, with their
                                // own key list and map.
                                List<tQQSQLViewColumn> viewColumns = dbc.tQQSQLViewColumns.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                                var viewColumnKeys = viewColumns.Select(s => s.SQLViewColumnId).ToList();
                                for (int i = 0; i < viewColumns.Count; i++)
                                {
                                    viewColumns[i].SQLViewColumnId = 0;
                                    viewColumns[i].SQLViewId = viewToAdd.SQLViewId;
                                    // The indexer throws KeyNotFoundException if the column points
                                    // to a view table that was not copied from this view.
                                    if (viewColumns[i].SQLViewTableId.HasValue)
                                        viewColumns[i].SQLViewTableId = viewTableIdMap[viewColumns[i].SQLViewTableId.Value];
                                    if (viewColumns[i].TableColumnId.HasValue)
                                    {
                                        // Column references must resolve in tableColumnIdMap.
                                        // Otherwise the view fails with this message.
                                        if (!tableColumnIdMap.ContainsKey(viewColumns[i].TableColumnId.Value))
                                            throw new Exception(String.Format("Column mapping error! Key Id {0} does not exist in Column Id Mapping.", viewColumns[i].TableColumnId.Value));
                                        viewColumns[i].TableColumnId = tableColumnIdMap[viewColumns[i].TableColumnId.Value];
                                    }

                                }
                                dbc.tQQSQLViewColumns.AddRange(viewColumns);
                                // The saved columns now hold new keys for pairing in
                                // viewColumnIdMap, which the function relations use.
                                dbc.SaveChanges();
                                for (int i = 0; i < viewColumnKeys.Count; i++)
                                {
                                    viewColumnIdMap.Add(viewColumnKeys[i], viewColumns[i].SQLViewColumnId);
                                }

                                // view condition
                                Dictionary<int, int> viewConditionIdMap = new Dictionary<int, int>();
                                // Conditions are copied like columns. Missing keys surface as
                                // KeyNotFoundException from the indexers rather than as a custom
                                // message.
                                List<tQQSQLViewCondition> viewConditions = dbc.tQQSQLViewConditions.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                                var viewConditionKeys = viewConditions.Select(s => s.SQLViewConditionId).ToList();
                                for (int i = 0; i < viewConditions.Count; i++)
                                {
                                    viewConditions[i].SQLViewId = viewToAdd.SQLViewId;
                                    viewConditions[i].SQLViewConditionId = 0;
                                    if (viewConditions[i].TableColumnId.HasValue)
                                        viewConditions[i].TableColumnId = tableColumnIdMap[viewConditions[i].TableColumnId.Value];
                                    if (viewConditions[i].SQLViewTableId.HasValue)
                                        viewConditions[i].SQLViewTableId = viewTableIdMap[viewConditions[i].SQLViewTableId.Value];
                                }

                                dbc.tQQSQLViewConditions.AddRange(viewConditions);
                                dbc.SaveChanges();
                                // viewConditionIdMap is filled in the same list order as
                                // viewConditionKeys.
                                for (int i = 0; i < viewConditionKeys.Count; i++)
                                {
                                    viewConditionIdMap.Add(viewConditionKeys[i], viewConditions[i].SQLViewConditionId);
                                }

                                // view join column
                                List<tQQSQLViewJoinColumn> viewJoinColumns = dbc.tQQSQLViewJoinColumns.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                                for (int i = 0; i < viewJoinColumns.Count; i++)
                                {
                                    viewJoinColumns[i].SQLViewId = viewToAdd.SQLViewId;
                                    viewJoinColumns[i].SQLViewJoinColumnId = 0;

                                    if (viewJoinColumns[i].LeftViewTableId.HasValue)
                                        viewJoinColumns[i].LeftViewTableId = viewTableIdMap[viewJoinColumns[i].LeftViewTableId.Value];
                                    if (viewJoinColumns[i].RightViewTableId.HasValue)
                                        viewJoinColumns[i].RightViewTableId = viewTableIdMap[viewJoinColumns[i].RightViewTableId.Value];
                                    if (viewJoinColumns[i].LeftTableColumnId.HasValue)
                                        viewJoinColumns[i].LeftTableColumnId = tableColumnIdMap[viewJoinColumns[i].LeftTableColumnId.Value];
                                    if (viewJoinColumns[i].RightTableColumnId.HasValue)
                                        viewJoinColumns[i].RightTableColumnId = tableColumnIdMap[viewJoinColumns[i].RightTableColumnId.Value];
                                }
                                dbc.tQQSQLViewJoinColumns.AddRange(viewJoinColumns);
                                // Join columns need no id map of their own, because nothing below
                                // refers to them.
                                dbc.SaveChanges();


                                // view function relation
                                List<tQQSQLFunctionRelation> functionRelations = dbc.tQQSQLFunctionRelations.Where(fr => fr.SQLViewId == viewIdSource).ToList();

                                if (functionRelations.Any())
                                {
                                    // The new view's id, used both to link the new relations and
                                    // to find the copied conditions and columns.
                                    var newViewId = viewToAdd.SQLViewId;

                                    foreach (var originalFunctionRelation in functionRelations)
                                    {
                                        // A fresh argument node is serialized for every relation.
                                        // If ArgsJson is empty or has no Args, this node is saved
                                        // with its default contents.
                                        SQLViewFunctionArgNode argsNodeNew = new SQLViewFunctionArgNode();

                                        #region ViewCondition Id
                                        // Left null when the relation has no condition, or when
                                        // its condition cannot be found among the copied
                                        // conditions.
                                        int? newViewConditionId = null;
                                        if (originalFunctionRelation.SQLViewConditionId.HasValue)
                                        {
                                            var originalViewCondition = dbc.tQQSQLViewConditions.Where(v => v.FunctionId == ((int?)originalFunctionRelation.FunctionId)
                                                && v.SQLViewId == originalFunctionRelation.SQLViewId && v.SQLViewConditionId == originalFunctionRelation.SQLViewConditionId).FirstOrDefault();

                                            // Finds the copied condition through
                                            // viewConditionIdMap, requiring the same FunctionId
                                            // and the new view id. For example, old condition 40
                                            // mapped to 95 resolves to the copied row 95.
                                            var newViewCondition = viewConditions.FirstOrDefault(v => v.FunctionId == ((int?)originalFunctionRelation.FunctionId)
                                                && v.SQLViewId == ((int?)newViewId) && viewConditionIdMap.ContainsKey(originalFunctionRelation.SQLViewConditionId.Value) && v.SQLViewConditionId == viewConditionIdMap[originalFunctionRelation.SQLViewConditionId.Value]);

                                            newViewConditionId = newViewCondition?.SQLViewConditionId;
                                        }
                                        #endregion ViewCondition Id

                                        #region ViewColumn Id
                                        // Resolved the same way as the condition id, through
                                        // viewColumnIdMap.
                                        int? newViewColumnId = null;
                                        if (originalFunctionRelation.SQLViewColumnId.HasValue)
                                        {
                                            var originalViewColumn = dbc.tQQSQLViewColumns.Where(v => v.FunctionId == ((int?)originalFunctionRelation.FunctionId)
                                                && v.SQLViewId == originalFunctionRelation.SQLViewId && v.SQLViewColumnId == originalFunctionRelation.SQLViewColumnId).FirstOrDefault();

                                            // The ContainsKey check keeps an unmapped old column
                                            // id from throwing and leaves the result null.
                                            var newViewColumn = viewColumns.FirstOrDefault(v => v.FunctionId == ((int?)originalFunctionRelation.FunctionId)
                                                && v.SQLViewId == ((int?)newViewId) && viewColumnIdMap.ContainsKey(originalFunctionRelation.SQLViewColumnId.Value) && v.SQLViewColumnId == viewColumnIdMap[originalFunctionRelation.SQLViewColumnId.Value]);

                                            newViewColumnId = newViewColumn?.SQLViewColumnId;
                                        }
                                        #endregion ViewColumn Id

                                        #region Args
                                        // ArgsJson holds a serialized SQLViewFunctionArgNode whose
                                        // Args may reference source view tables and table columns
                                        // by id.
                                        if (!string.IsNullOrEmpty(originalFunctionRelation.ArgsJson))
                                        {
                                            var argsNode = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(originalFunctionRelation.ArgsJson);

                                            if (argsNode.Args != null)
                                            {
                                                // Name and SyntaxTemplate are carried over only when
                                                // Args is present.
                                                argsNodeNew.Name = argsNode.Name;
                                                argsNodeNew.SyntaxTemplate = argsNode.SyntaxTemplate;

                                                foreach (var arg in argsNode.Args)
                                                {
                                                    // An argument that refers to a column (both ids
                                                    // non-zero) needs its ids translated. Other
                                                    // arguments are copied as plain parameters.
                                                    if (arg.SQLViewTableId != 0 && arg.TableColumnID != 0)
                                                    {
                                                        // Looks up the source view table by its old id to
                                                        // learn its alias, because a view table's alias
                                                        // survives the copy while its id does not.
                                                        var newViewTable = dbc.tQQSQLViewTables.FirstOrDefault(vt => vt.SQLViewId == ((int?)viewIdSource)
                                                            && vt.SQLViewTableId == arg.SQLViewTableId);

                                                        // If the old view table is not found, the argument
                                                        // is dropped from the new node.
                                                        if (newViewTable != null)
                                                        {
                                                            var originalTableAlias = newViewTable.TableAlias;
                                                            // The copied view table in the new view with the
                                                            // same alias supplies the new SQLViewTableId.
                                                            var newViewTable2 = dbc.tQQSQLViewTables.FirstOrDefault(vt => vt.SQLViewId == ((int?)viewToAdd.SQLViewId)
                                                            && vt.TableAlias == originalTableAlias);

                                                            // The column id is translated through
                                                            // tableColumnIdMap, whose indexer throws if the
                                                            // column is unmapped. The other fields are copied as
                                                            // they are.
                                                            argsNodeNew.Args.Add(new ParameterViewInfoFunction()
                                                            {
                                                                SQLViewTableId = newViewTable2.SQLViewTableId,
                                                                TableColumnID = tableColumnIdMap[arg.TableColumnID],
                                                                ColumnName = arg.ColumnName,
                                                                TableAlias = arg.TableAlias,
                                                                DataType = arg.DataType,
                                                                ParameterName = arg.ParameterName,
                                                                ParameterType = arg.ParameterType,
                                                                ParameterOrder = arg.ParameterOrder,
                                                                ConstantValue = arg.ConstantValue,
                                                                IsRequired = arg.IsRequired,
                                                            });
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Constant or parameter arguments keep only their
                                                        // parameter fields. The view table and column ids
                                                        // stay at their defaults.
                                                        argsNodeNew.Args.Add(new ParameterViewInfoFunction()
                                                        {
                                                            ParameterName = arg.ParameterName,
                                                            ParameterType = arg.ParameterType,
                                                            ParameterOrder = arg.ParameterOrder,
                                                            ConstantValue = arg.ConstantValue,
                                                            IsRequired = arg.IsRequired
                                                        });
                                                    }
                                                }

                                            }

                                        }


                                        #endregion Args

                                        // A new relation row is built instead of editing the
                                        // tracked original. OrderIndex is always 1 and CreatedBy
                                        // is the checked user's UserName.
                                        var newFunctionRelation = new tQQSQLFunctionRelation()
                                        {
                                            FunctionId = originalFunctionRelation.FunctionId,
                                            SQLViewId = newViewId,
                                            SQLViewConditionId = newViewConditionId,
                                            SQLViewColumnId = newViewColumnId,
                                            RelationType = originalFunctionRelation.RelationType,
                                            ArgsJson = JsonConvert.SerializeObject(argsNodeNew),
                                            OrderIndex = 1,
                                            CreatedDate = DateTime.Now,
                                            CreatedBy = checkUserExist.UserName,
                                        };

                                        dbc.tQQSQLFunctionRelations.Add(newFunctionRelation);

                                    }

                                    // All new relations for the view are saved in one call.
                                    dbc.SaveChanges();
                                }

                            }


                            // Only after this commit do the view row and its copied children
                            // become permanent. Any exception before it leaves them uncommitted.
                            dbTransaction.Commit();
                            // A successful copy maps the source view id to the new or reused
                            // target id.
                            result.Add(viewIdSource, viewToAdd.SQLViewId);

                            // refresh View Create
                            try
                            {
                                // Views with IsCreatedView true get their SQL produced by
                                // GenerateView for the target database rather than from rewritten
                                // ViewContent.
                                if (viewToAdd.IsCreatedView != null && viewToAdd.IsCreatedView.Value)
                                {
                                    _manageViewRepository.GenerateView(new GenerateCreatedViewBindingModel()
                                    {
                                        DatabaseId = targetDatabase.DatabaseId,
                                        SQLViewId = viewToAdd.SQLViewId
                                    }, userId);
                                }
                            }
                            catch(Exception ex)
                            {
                                // A generation failure is logged in both logs but does not undo
                                // the committed copy, and the view is still reported as SUCCESS.
                                _log.Error(String.Format("Error when trying to generate view {0}", viewSQLName), ex);
                                log.AppendLine(String.Format("Error when trying to generate view {0}: {1}", viewSQLName, ex.Message));
                            }

                            log.AppendLine(String.Format("Copying view {0} to {1} [{2}/{3}]: SUCCESS", viewToAdd.SQLName, viewSQLName,++ ct, viewSourceIds.Count()));

                        }
                        catch (Exception ex)
                        {
                            // Disposing the uncommitted transaction discards this view's writes.
                            dbTransaction.Dispose();
                            // Detaching every tracked entry keeps pending adds, deletes or
                            // modifications from this view from being retried by the next view's
                            // SaveChanges.
                            foreach (var entry in dbc.ChangeTracker.Entries().ToList())
                            {
                                entry.State = System.Data.Entity.EntityState.Detached;
                            }
                            // viewToAdd.SQLName may already hold the target name here, since it is
                            // reassigned before most steps that can fail.
                            log.AppendLine(String.Format("Copying view {0} to {1} [{2}/{3}]: FAILED", viewToAdd.SQLName, viewSQLName, ++ ct, viewSourceIds.Count()));
                            log.AppendLine(String.Format("Error detail: {0}", ex.Message));
                            _log.Error(String.Format("Error in copying view {0}", viewToAdd.SQLName), ex);
                            // A failed view maps to null, and the loop goes on with the next
                            // source view.
                            result.Add(viewIdSource, null);
                            continue;
                        }
                    }

                }


                #endregion Clone SQL View


            }

            // The result holds one entry for each source view processed.
            return result;
        }
        #endregion Clone SQL View From Dev to Prod

    }
}
