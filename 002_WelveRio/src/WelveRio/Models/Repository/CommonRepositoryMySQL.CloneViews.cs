/*
 * Copies the saved view definitions of one registered database into another inside the MySQL
 * metadata store. It first runs a procedure for the target and then pairs source tables and
 * columns with target ones by name. It then walks every source view: a view outside the copy set
 * is mapped to the target view with the same normalized name, and every other view is written as a
 * new or overwritten target row, together with its tables, columns, conditions, join columns and
 * function relations, with each id translated through the name-based maps. Each view runs in its
 * own transaction, so a failure rolls back only that view, detaches the tracked entities and
 * records null, and the loop goes on. Progress lines go to the caller's StringBuilder.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepositoryMySQL : CommonRepositoryBase
    {
        /// <summary>
        /// Returns one entry per source view: the source view id maps to the target view id it was
        /// copied to or matched with, or to null when copying it failed. The method throws before
        /// any copying when the user or either database id is not found; errors inside a view are
        /// caught and logged.
        /// </summary>
        private Dictionary<int, int?> CloneViewsFromDBToDBMySQL(CloneDataFromDBToDBBindingModel model, string userId, ref StringBuilder log)
        {
            // One context serves the whole run, so after a failed view its change tracker is
            // cleared to keep that view's pending rows out of later saves.
            using (var context = _mySQLEQQDbContext.Create())
            {
                // The user must exist and have LockoutEnabled false. The row is kept because its
                // UserName becomes CreatedBy on each copied function relation.
                var checkUserBool = context.tqqaspnetusers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                if (checkUserBool == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // Both database rows are read without tracking. Their Database names drive every
                // catalog filter and text replacement below.
                var sourceDatabase = context.tqqdatabases.AsNoTracking().FirstOrDefault(s => s.DatabaseId == model.SourceDatabaseId);
                var targetDatabase = context.tqqdatabases.AsNoTracking().FirstOrDefault(s => s.DatabaseId == model.TargetDatabaseId);
                if (sourceDatabase == null)
                {
                    throw new Exception("Invalid source database Id.");
                }
                if (targetDatabase == null)
                {
                    throw new Exception("Invalid target database Id.");
                }
                var listTableSource = context.tqqtables.AsNoTracking().Where(s => s.DatabaseId == model.SourceDatabaseId).ToList();
                // These two maps send source TableId to target TableId and source TableColumnId to
                // target TableColumnId. Every table and column reference in the copied view rows
                // is replaced through them.
                var tableIdMapping = new Dictionary<int, int>();
                var columnIdMapping = new Dictionary<int, int>();
                
                // The procedure gets the target server instance and database name and runs before
                // the target table list is read, so that read sees whatever rows the procedure
                // writes.
                var sqlPopulateTableInformation = "call pQQFillOutTableInformation (@ServerInstance, @DatabaseName)";
                var param = new MySqlParameter[]
                {
                            new MySqlParameter()
                            {
                                ParameterName = "@ServerInstance",
                                Value = targetDatabase.ServerInstance,
                                Direction = System.Data.ParameterDirection.Input
                            },
                            new MySqlParameter()
                            {
                                ParameterName = "@DatabaseName",
                                Value = targetDatabase.Database,
                                Direction = System.Data.ParameterDirection.Input
                            }
                };
                _executor.ExecuteNonQuery(sqlPopulateTableInformation, param);
                // This read happens only after the procedure call above has run.
                var listTableTarget = context.tqqtables.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).ToList();
                //get table and column Id mapping
                foreach (var item in listTableSource)
                {
                    // Tables match on exact TableName, and columns match on exact ColumnName
                    // within a matched table pair. A source table or column with no match gets no
                    // entry, and a view that uses it later fails with a mapping error. Example:
                    // source Orders (id 10) with Total (id 55) and target Orders (id 80) with
                    // Total (id 300) give 10→80 and 55→300.
                    var listColumnSource = context.tqqtablecolumns.AsNoTracking().Where(s => s.TableId == item.TableId).ToList();
                    // When the target holds several tables with the same name, the first one
                    // returned wins.
                    var destTable = listTableTarget.Where(s => s.TableName == item.TableName).FirstOrDefault();
                    if (destTable != null)
                    {
                        tableIdMapping.Add(item.TableId, destTable.TableId);
                        var listColumnTarget = context.tqqtablecolumns.AsNoTracking().Where(s => s.TableId == destTable.TableId).ToList();
                        for (int i = 0; i < listColumnSource.Count; i++)
                        {
                            var colTarget = listColumnTarget.Where(s => s.ColumnName == listColumnSource[i].ColumnName).FirstOrDefault();
                            if (colTarget != null)
                            {
                                columnIdMapping.Add(listColumnSource[i].TableColumnId, colTarget.TableColumnId);
                            }
                        }
                    }
                }
                log.AppendLine("Checking Views...");
                // Views are selected by catalog equal to the database name, not by database id.
                // They are read untracked, so each entity can be reused below as the target row
                // while the source row stays unchanged.
                var sourceViews = context.tqqsqlviews.AsNoTracking().Where(s => s.SQLCatalog == sourceDatabase.Database).ToList();
                // Names are compared without their "_" + catalog part. Example: SQLName
                // v_sales_srcdb in catalog srcdb becomes v_sales.
                var listSourceViewNameSource = sourceViews.Select(s => s.SQLName.Replace("_" + s.SQLCatalog, ""));
                var listTargetViewNameSource = context.tqqsqlviews.AsNoTracking().Where(s => s.SQLCatalog == targetDatabase.Database).ToList().Select(s => s.SQLName.Replace("_" + s.SQLCatalog, ""));
                // Keeps the normalized source names that are missing from the target, rewritten
                // with the target database name. The Contains test runs on each name before that
                // rewrite.
                var listViewNameToAdd = listSourceViewNameSource.Where(s => !listTargetViewNameSource.Contains(s)).Select(s => s.Replace(sourceDatabase.Database, targetDatabase.Database)).ToList();
                // This is the copy set. With Overwrite on it holds every source view; otherwise it
                // holds only views whose normalized, rewritten name is in the to-add list.
                // Example: with source views a and b and a target that already has a, Overwrite
                // off gives {b}, so a is mapped to the existing target view and b is copied.
                var viewsAvailableOverwrite = model.Overwrite ? sourceViews : sourceViews.Where(s => listViewNameToAdd.Contains(s.SQLName.Replace("_" + s.SQLCatalog, "").Replace(sourceDatabase.Database, targetDatabase.Database))).ToList();
                // The logged count is the size of the copy set, while the progress lines below
                // count against all source views.
                log.AppendLine(string.Format("There are {0} views should be added.", viewsAvailableOverwrite.Count()));
                int viewIndex = 0;
                var dicResult = new Dictionary<int, int?>();
                foreach (var viewToAdd in sourceViews)
                {
                    var viewIdSource = viewToAdd.SQLViewId;
                    // The target name is the source SQLName with every occurrence of the source
                    // database name replaced by the target name.
                    var viewSQLName = viewToAdd.SQLName.Replace(sourceDatabase.Database, targetDatabase.Database);
                    // Each view gets its own transaction, so an error rolls back only that view's
                    // deletes and inserts, and views already committed stay.
                    using (var transactionView = context.Database.BeginTransaction())
                    {
                        try
                        {
                            var isExist = viewsAvailableOverwrite.FirstOrDefault(s => s.SQLViewId == viewIdSource);
                            // A view outside the copy set is not rewritten. The result maps it to
                            // the target view whose normalized name equals its own after the
                            // database-name rewrite.
                            if (isExist == null)
                            {
                                var checkViewExist = context.tqqsqlviews.AsNoTracking().Where(s => s.SQLCatalog == targetDatabase.Database).ToList()
                                    .FirstOrDefault(s => s.SQLName.Replace("_" + s.SQLCatalog, "") == viewToAdd.SQLName.Replace("_" + viewToAdd.SQLCatalog, "").Replace(sourceDatabase.Database, targetDatabase.Database));
                                // The progress counter advances in every branch and is shown
                                // against the total number of source views.
                                log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: SKIPPED - ALREADY EXISTS", viewToAdd.SQLName, viewSQLName, ++viewIndex, sourceViews.Count()));
                                dicResult.Add(viewIdSource, checkViewExist.SQLViewId);
                                // Nothing was written in this branch, so the transaction is
                                // disposed without a commit.
                                transactionView.Dispose();
                            }
                            else
                            {
                                // Inside the copy set, an existing target view is matched by the
                                // exact rewritten SQLName, which is stricter than the normalized
                                // match used for skipped views.
                                var checkViewExist = context.tqqsqlviews.AsNoTracking().FirstOrDefault(s => s.SQLCatalog == targetDatabase.Database && s.SQLName == viewSQLName);
                                if (checkViewExist != null)
                                {
                                    // The source entity takes the existing target id, so it is
                                    // saved as an update of that row. The old detail rows are
                                    // removed first and the copies are inserted below, each set
                                    // saved separately inside the view's transaction.
                                    viewToAdd.SQLViewId = checkViewExist.SQLViewId;
                                    //Delete detail information of this view
                                    //Deleting Join Columns
                                    var listJoinColumn = context.tqqsqlviewjoincolumns.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (listJoinColumn.Count > 0)
                                    {
                                        context.tqqsqlviewjoincolumns.RemoveRange(listJoinColumn);
                                        context.SaveChanges();
                                    }
                                    //Deleting Conditions
                                    var listCondition = context.tqqsqlviewconditions.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (listCondition.Count > 0)
                                    {
                                        context.tqqsqlviewconditions.RemoveRange(listCondition);
                                        context.SaveChanges();
                                    }
                                    //Deleting Columns
                                    var listColumn = context.tqqsqlviewcolumns.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (listColumn.Count > 0)
                                    {
                                        context.tqqsqlviewcolumns.RemoveRange(listColumn);
                                        context.SaveChanges();
                                    }
                                    //Deleting Tables
                                    var listTable = context.tqqsqlviewtables.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (listTable.Count > 0)
                                    {
                                        context.tqqsqlviewtables.RemoveRange(listTable);
                                        context.SaveChanges();
                                    }
                                    //Deleting Functions
                                    var listFunction = context.tqqsqlfunctionrelations.Where(s => s.SQLViewId == checkViewExist.SQLViewId).ToList();
                                    if (listFunction.Count > 0)
                                    {
                                        context.tqqsqlfunctionrelations.RemoveRange(listFunction);
                                        context.SaveChanges();
                                    }
                                }
                                else
                                {
                                    // Id 0 marks the view as new. The branch below adds it, and
                                    // SaveChanges fills in the generated id.
                                    viewToAdd.SQLViewId = 0;
                                }
                                viewToAdd.SQLCatalog = targetDatabase.Database;
                                viewToAdd.SQLName = viewSQLName;
                                // SourceDatabaseIDs is overwritten with the target database id as
                                // text, replacing whatever the source view held.
                                viewToAdd.SourceDatabaseIDs = targetDatabase.DatabaseId.ToString();

                                /////////////// Translating View Script /////////////
                                if (viewToAdd.IsCreatedView == null || viewToAdd.IsCreatedView == false)
                                {
                                    // Only for views whose IsCreatedView is null or false: every
                                    // source database name in the script becomes the target name,
                                    // and then the parser's TechnicalImportedViewName becomes the
                                    // new view name, so both the stored script and the statements
                                    // run from it name the target objects.
                                    var translatedViewScript = viewToAdd.ViewContent.Replace(sourceDatabase.Database, targetDatabase.Database);
                                    var mySQLHelper = new MySQLParserHelper(translatedViewScript);
                                    mySQLHelper.ParseFromScript();
                                    viewToAdd.ViewContent = translatedViewScript.Replace(mySQLHelper.result.TechnicalImportedViewName, viewSQLName);
                                }
                                /////////////////////////////////////
                                //if ViewId is not exist, add new
                                if (viewToAdd.SQLViewId == 0)
                                {
                                    // The view is added as a new row. SaveChanges sets
                                    // viewToAdd.SQLViewId, which every copied detail row below
                                    // takes.
                                    context.tqqsqlviews.Add(viewToAdd);
                                    context.SaveChanges();
                                }
                                else
                                {
                                    // The untracked entity is attached as modified, so all its
                                    // columns are written over the existing target row.
                                    context.Entry(viewToAdd).State = EntityState.Modified;
                                    context.SaveChanges();
                                }
                                //If Created View -> don't create SQL like EQQ
                                if (viewToAdd.IsCreatedView == null || viewToAdd.IsCreatedView == false)
                                {
                                    //Create SQL View
                                    var regex = new Regex(@"(?<=;)\s*", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                                    // Splits the script just after each semicolon and drops the
                                    // whitespace that follows, so each statement keeps its own
                                    // semicolon. Example: "DROP VIEW x;  CREATE VIEW x AS ...;"
                                    // gives "DROP VIEW x;", "CREATE VIEW x AS ...;" and a trailing
                                    // empty string.
                                    var viewScript = regex.Split(viewToAdd.ViewContent);
                                    foreach (var sqlView in viewScript)
                                    {
                                        // Empty and whitespace-only pieces, such as the one after
                                        // the last semicolon, are not sent. An execution error
                                        // propagates to the outer catch and fails the whole view.
                                        if (sqlView.Length > 0 && !string.IsNullOrEmpty(sqlView.Trim()))
                                            try
                                            {
                                                _executor.ExecuteNonQuery(sqlView);
                                            }catch(Exception)
                                            {
                                                throw;
                                            }
                                    }
                                }
                                // Maps each source view-table row id to the id of its copy. The
                                // column, condition and join rows look up their view-table
                                // references here.
                                var dicTableIdMapping = new Dictionary<int, int>();
                                // The rows are read again by source view id without tracking, so
                                // the loaded objects can be changed and inserted as copies.
                                var listSourceViewTable = context.tqqsqlviewtables.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                                // The old ids are saved before the loop zeroes them, because the
                                // mapping below pairs this list and the inserted list by position.
                                var listViewSourceViewTableId = listSourceViewTable.Select(s => s.SQLViewTableId).ToList();
                                for (int i = 0; i < listSourceViewTable.Count; i++)
                                {
                                    listSourceViewTable[i].SQLViewId = viewToAdd.SQLViewId;
                                    // The id is zeroed so the row is inserted as new and gets a
                                    // generated id. TableId then switches to the target table, and
                                    // an unmapped table stops the view with an error.
                                    listSourceViewTable[i].SQLViewTableId = 0;
                                    if (!tableIdMapping.ContainsKey(listSourceViewTable[i].TableId))
                                    {
                                        throw new Exception(string.Format("Table mapping error! Key Id {0} does not exist in Table Id Mapping.", listSourceViewTable[i].TableId));
                                    }
                                    listSourceViewTable[i].TableId = tableIdMapping[listSourceViewTable[i].TableId];
                                }
                                context.tqqsqlviewtables.AddRange(listSourceViewTable);
                                context.SaveChanges();

                                // After SaveChanges the same objects hold their new ids, so index
                                // i pairs an old id with a new one. Example: old ids [7, 9]
                                // inserted as [120, 121] give 7→120 and 9→121.
                                for (int i = 0; i < listViewSourceViewTableId.Count; i++)
                                {
                                    dicTableIdMapping.Add(listViewSourceViewTableId[i], listSourceViewTable[i].SQLViewTableId);
                                }

                                var dicColumnIdMapping = new Dictionary<int, int>();
                                // Columns follow the same pattern: view-table references go
                                // through dicTableIdMapping and table column references through
                                // columnIdMapping, with an explicit error for an unmapped table
                                // column.
                                var listSourceViewColumn = context.tqqsqlviewcolumns.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                                var listViewSourceColumnId = listSourceViewColumn.Select(s => s.SQLViewColumnId).ToList();
                                for (int i = 0; i < listSourceViewColumn.Count; i++)
                                {
                                    listSourceViewColumn[i].SQLViewColumnId = 0;
                                    listSourceViewColumn[i].SQLViewId = viewToAdd.SQLViewId;
                                    if (listSourceViewColumn[i].SQLViewTableId != null)
                                    {
                                        // A view-table id missing from the map throws here, which
                                        // fails the whole view.
                                        listSourceViewColumn[i].SQLViewTableId = dicTableIdMapping[listSourceViewColumn[i].SQLViewTableId.Value];
                                    }
                                    if (listSourceViewColumn[i].TableColumnId != null)
                                    {
                                        if (!columnIdMapping.ContainsKey(listSourceViewColumn[i].TableColumnId.Value))
                                        {
                                            throw new Exception(string.Format("Column mapping error! Key Id {0} does not exist in Column Id Mapping.", listSourceViewColumn[i].TableColumnId.Value));
                                        }
                                        listSourceViewColumn[i].TableColumnId = columnIdMapping[listSourceViewColumn[i].TableColumnId.Value];
                                    }
                                }
                                context.tqqsqlviewcolumns.AddRange(listSourceViewColumn);
                                context.SaveChanges();

                                for (int i = 0; i < listSourceViewColumn.Count; i++)
                                {
                                    dicColumnIdMapping.Add(listViewSourceColumnId[i], listSourceViewColumn[i].SQLViewColumnId);
                                }

                                // Conditions are copied with their view, view-table and column
                                // references remapped. No map of old to new condition ids is kept,
                                // so the function relations below find the new conditions by their
                                // values.
                                var listSourceViewCondition = context.tqqsqlviewconditions.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                                for (int i = 0; i < listSourceViewCondition.Count; i++)
                                {
                                    listSourceViewCondition[i].SQLViewId = viewToAdd.SQLViewId;
                                    listSourceViewCondition[i].SQLViewConditionId = 0;
                                    if (listSourceViewCondition[i].TableColumnId != null)
                                    {
                                        listSourceViewCondition[i].TableColumnId = columnIdMapping[listSourceViewCondition[i].TableColumnId.Value];
                                    }
                                    if (listSourceViewCondition[i].SQLViewTableId != null)
                                    {
                                        listSourceViewCondition[i].SQLViewTableId = dicTableIdMapping[listSourceViewCondition[i].SQLViewTableId.Value];
                                    }
                                }
                                context.tqqsqlviewconditions.AddRange(listSourceViewCondition);
                                context.SaveChanges();

                                // Each join column carries two view-table and two table-column
                                // references, and each one is remapped when present.
                                var listSourceViewJoinColumn = context.tqqsqlviewjoincolumns.AsNoTracking().Where(s => s.SQLViewId == viewIdSource).ToList();
                                for (int i = 0; i < listSourceViewJoinColumn.Count; i++)
                                {
                                    listSourceViewJoinColumn[i].SQLViewId = viewToAdd.SQLViewId;
                                    listSourceViewJoinColumn[i].SQLViewJoinColumnId = 0;
                                    if (listSourceViewJoinColumn[i].LeftViewTableId != null)
                                    {
                                        listSourceViewJoinColumn[i].LeftViewTableId = dicTableIdMapping[listSourceViewJoinColumn[i].LeftViewTableId.Value];
                                    }
                                    if (listSourceViewJoinColumn[i].RightViewTableId != null)
                                    {
                                        listSourceViewJoinColumn[i].RightViewTableId = dicTableIdMapping[listSourceViewJoinColumn[i].RightViewTableId.Value];
                                    }
                                    if (listSourceViewJoinColumn[i].LeftTableColumnId != null)
                                    {
                                        listSourceViewJoinColumn[i].LeftTableColumnId = columnIdMapping[listSourceViewJoinColumn[i].LeftTableColumnId.Value];
                                    }
                                    if (listSourceViewJoinColumn[i].RightTableColumnId != null)
                                    {
                                        listSourceViewJoinColumn[i].RightTableColumnId = columnIdMapping[listSourceViewJoinColumn[i].RightTableColumnId.Value];
                                    }
                                }
                                context.tqqsqlviewjoincolumns.AddRange(listSourceViewJoinColumn);
                                context.SaveChanges();

                                // Relations are read by source view id and left in place. A new
                                // relation row pointing at the new view is built for each one.
                                var listSourceViewFunctionRelation = context.tqqsqlfunctionrelations.Where(fr => fr.SQLViewId == viewIdSource).ToList();
                                if (listSourceViewFunctionRelation.Any())
                                {
                                    var newViewId = viewToAdd.SQLViewId;
                                    foreach (var originalFunctionRelation in listSourceViewFunctionRelation)
                                    {
                                        //Update SQLViewCondition Id and SQLViewColumnId in case that original function arguments are based on Column or Condition
                                        var argjsonNode = new SQLViewFunctionArgNode();

                                        // A relation tied to a condition is re-pointed at the
                                        // copied condition that matches the original on FromValue,
                                        // FunctionId, ToValue and the remapped view-table and
                                        // table-column ids. When none matches, the new relation
                                        // has no condition id.
                                        int? updatedViewConditionIdByFunction = null;
                                        if (originalFunctionRelation.SQLViewConditionId != null)
                                        {
                                            // The original condition is read from the database by
                                            // the source view id and the original condition id, so
                                            // it is the source row and not a copy.
                                            var originalViewCondition = context.tqqsqlviewconditions.FirstOrDefault(v =>
                                                v.FunctionId == originalFunctionRelation.FunctionId &&
                                                v.SQLViewId == originalFunctionRelation.SQLViewId &&
                                                v.SQLViewConditionId == originalFunctionRelation.SQLViewConditionId);
                                            // The candidates come from the new view entity's
                                            // tqqsqlviewconditions collection, not from a query.
                                            // Each value test passes when both sides are equal or
                                            // both are null.
                                            var updatedViewCondition = viewToAdd.tqqsqlviewconditions.FirstOrDefault(v =>
                                                        (v.FromValue?.Equals(originalViewCondition.FromValue) == true || v.FromValue == originalViewCondition.FromValue) &&
                                                        v.FunctionId == originalViewCondition.FunctionId &&
                                                        (v.ToValue?.Equals(originalViewCondition.ToValue) == true || v.ToValue == originalViewCondition.ToValue) &&
                                                        v.SQLViewTableId == (originalViewCondition.SQLViewTableId == null ? (int?)null : dicTableIdMapping[originalViewCondition.SQLViewTableId.Value]) &&
                                                        v.TableColumnId == (originalViewCondition.TableColumnId == null ? (int?)null : columnIdMapping[originalViewCondition.TableColumnId.Value]));
                                            updatedViewConditionIdByFunction = updatedViewCondition?.SQLViewConditionId;
                                        }
                                        // Columns are re-pointed the same way, matching on the
                                        // remapped table and column references plus ExcelColumn,
                                        // NewColumnName, Expression and FunctionId.
                                        int? updatedViewColumnIdByFunction = null;
                                        if (originalFunctionRelation.SQLViewColumnId != null)
                                        {
                                            var originalViewColumn = context.tqqsqlviewcolumns.FirstOrDefault(v =>
                                                v.FunctionId == originalFunctionRelation.FunctionId &&
                                                v.SQLViewId == originalFunctionRelation.SQLViewId &&
                                                v.SQLViewColumnId == originalFunctionRelation.SQLViewColumnId);
                                            var updatedViewColumn = viewToAdd.tqqsqlviewcolumns.FirstOrDefault(v =>
                                                        v.SQLViewTableId == (originalViewColumn.SQLViewTableId == null ? (int?)null : dicTableIdMapping[originalViewColumn.SQLViewTableId.Value]) &&
                                                        v.TableColumnId == (originalViewColumn.TableColumnId == null ? (int?)null : columnIdMapping[originalViewColumn.TableColumnId.Value]) &&
                                                        v.ExcelColumn == originalViewColumn.ExcelColumn &&
                                                        v.NewColumnName == originalViewColumn.NewColumnName &&
                                                        v.Expression == originalViewColumn.Expression &&
                                                        v.FunctionId == originalViewColumn.FunctionId);
                                            updatedViewColumnIdByFunction = updatedViewColumn?.SQLViewColumnId;
                                        }
                                        // The arguments are rebuilt into a fresh node. With an
                                        // empty ArgsJson the node keeps its defaults and is saved
                                        // in that state.
                                        if (!string.IsNullOrEmpty(originalFunctionRelation.ArgsJson))
                                        {
                                            // Name and SyntaxTemplate are copied from the stored
                                            // JSON only when it has an Args list.
                                            var argjson = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(originalFunctionRelation.ArgsJson);
                                            if (argjson.Args != null)
                                            {
                                                argjsonNode.Name = argjson.Name;
                                                argjsonNode.SyntaxTemplate = argjson.SyntaxTemplate;
                                                foreach (var arg in argjson.Args)
                                                {
                                                    // An argument bound to a column (both ids non-zero)
                                                    // moves to the new view through its table alias, and
                                                    // its column id goes through columnIdMapping. If the
                                                    // original view table is not found, the argument is
                                                    // left out.
                                                    if (arg.SQLViewTableId != 0 && arg.TableColumnID != 0)
                                                    {
                                                        //Get original table alias
                                                        var originalTable = context.tqqsqlviewtables.FirstOrDefault(vt => vt.SQLViewId == viewIdSource && vt.SQLViewTableId == arg.SQLViewTableId);
                                                        if (originalTable != null)
                                                        {
                                                            // The new view's table is found by that alias with a
                                                            // database query, which sees the view tables
                                                            // inserted for the new view earlier in this
                                                            // transaction.
                                                            var originalTableAlias = originalTable.TableAlias;
                                                            //Get new updated table
                                                            var updatedTable = context.tqqsqlviewtables.FirstOrDefault(vt => vt.SQLViewId == newViewId && vt.TableAlias == originalTableAlias);
                                                            argjsonNode.Args.Add(new ParameterViewInfoFunction()
                                                            {
                                                                SQLViewTableId =updatedTable.SQLViewTableId,
                                                                TableColumnID = columnIdMapping[arg.TableColumnID],
                                                                ColumnName = arg.ColumnName,
                                                                TableAlias = arg.TableAlias,
                                                                DataType = arg.DataType,
                                                                ParameterName = arg.ParameterName,
                                                                ParameterType = arg.ParameterType,
                                                                ParameterOrder = arg.ParameterOrder,
                                                                ConstantValue = arg.ConstantValue,
                                                                IsRequired = arg.IsRequired
                                                            });
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // An argument with no column binding keeps only its
                                                        // parameter fields and constant value.
                                                        argjsonNode.Args.Add(new ParameterViewInfoFunction()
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
                                        // Every copied relation gets OrderIndex 1 and the current
                                        // local time as CreatedDate, whatever the original held.
                                        tqqsqlfunctionrelation newFn = new tqqsqlfunctionrelation()
                                        {
                                            FunctionId = originalFunctionRelation.FunctionId,
                                            SQLViewId = newViewId,
                                            SQLViewConditionId = updatedViewConditionIdByFunction,
                                            SQLViewColumnId = updatedViewColumnIdByFunction,
                                            RelationType = originalFunctionRelation.RelationType,
                                            ArgsJson = JsonConvert.SerializeObject(argjsonNode),
                                            OrderIndex = 1,
                                            CreatedDate = DateTime.Now,
                                            CreatedBy = checkUserBool.UserName
                                        };
                                        context.tqqsqlfunctionrelations.Add(newFn);
                                    }
                                    // All new relations of the view are saved together.
                                    context.SaveChanges();
                                }
                                // The commit comes before generation, so the copied metadata stays
                                // even if generating the view fails.
                                transactionView.Commit();
                                dicResult.Add(viewIdSource, viewToAdd.SQLViewId);
                                //Generate actual view
                                try
                                {
                                    // Only views with IsCreatedView true are generated through the
                                    // view repository, because script-based views were already
                                    // executed above. A generation error is written to both logs,
                                    // and the view is still reported as SUCCESS.
                                    if(viewToAdd.IsCreatedView == true)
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
                                    _log.Error(string.Format("Error when trying to generate view {0}", viewSQLName), ex);
                                    log.AppendLine(string.Format("Error when trying to generate view {0}: {1}", viewSQLName, ex.Message));
                                }
                                
                                log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: SUCCESS", viewToAdd.SQLName, viewSQLName, ++viewIndex, sourceViews.Count()));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Disposing the uncommitted transaction rolls back this view's writes.
                            // Every tracked entry is then detached, because otherwise the next
                            // view's SaveChanges would send the failed view's added or modified
                            // entities again.
                            transactionView.Dispose();
                            foreach (var entry in context.ChangeTracker.Entries().ToList())
                            {
                                entry.State = System.Data.Entity.EntityState.Detached;
                            }
                            log.AppendLine(string.Format("Copying view {0} to {1} [{2}/{3}]: FAILED", viewToAdd.SQLName, viewSQLName, ++viewIndex, sourceViews.Count()));
                            log.AppendLine(string.Format("Error detail: {0}", ex.Message));
                            _log.Error(string.Format("Error in copying view {0}", viewToAdd.SQLName), ex);
                            // A failed view maps to null, so the caller can tell it apart from a
                            // copied or matched one.
                            dicResult.Add(viewIdSource, null);
                        }
                    }
                }
                return dicResult;
            }
        }
    }
}
