/*
 * Generates a PostgreSQL view from a stored view definition. It checks that the user and database
 * are active, then loads the view with its columns, conditions, join columns and tables, and fills
 * in table names, aliases, column names, join types, condition types and function argument data
 * types with one lookup query per item. It then drops empty conditions, builds drop and create SQL
 * with ViewGenerator, runs both, records the script and the Generated status on the view row, and
 * writes the combined script to a timestamped .sql file. Every lookup and the final save share one
 * context that lives for the whole call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.DataControllerModels;
using AutoMapper;
using log4net;
using WelveRio.Helpers;
using WelveRio.Models.IRepositoryHelpers;
using Newtonsoft.Json;
using System.IO;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns a result whose Script holds the drop, ANSI and create segments joined in that
        /// order. IsSuccess is true only when the Generated status row exists and SaveChanges
        /// reports at least one changed row. A missing user, database, view or function relation
        /// ends the call with an exception.
        /// </summary>
        private GenerateCreatedViewViewModel GenerateViewPostgreSQL(GenerateCreatedViewBindingModel model, string userId)
        {
            // One context serves all reads and the final save, so the view entity loaded below can
            // be attached and saved by the same context before it is disposed.
            using (var _context = _postgreSQLEQQDbContext.Create())
            {
                GenerateCreatedViewViewModel retval = new GenerateCreatedViewViewModel();
                // The user must exist with LockoutEnabled false, otherwise generation stops here
                // before any SQL is run.
                tQQAspNetUser aspNetUser = _context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (aspNetUser == null)
                {
                    throw new System.Exception("User Id is not found or inactive.");
                }
                // The database must exist with IsActive true, which is checked before any SQL is
                // executed.
                tQQDatabase databaseInfo = _context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (databaseInfo == null)
                {
                    throw new System.Exception("Database Id is not found or inactive.");
                }

                //get view data
                var sqlViewInfo = _context.tQQSQLViews.Include(v => v.tQQSQLViewColumns).Include(v => v.tQQSQLViewConditions).Include(v => v.tQQSQLViewJoinColumns).Include(v => v.tQQSQLViewTables)
                    .Where(s => s.SQLViewId == model.SQLViewId).FirstOrDefault();
                // The Include calls load the child collections with the view, so the mapping below
                // can see its columns, conditions, join columns and tables.
                if (sqlViewInfo == null)
                {
                    throw new System.Exception(string.Format("{0} is not found.", "View"));
                }
                else
                {
                    var view = AutoMapper.Mapper.Map<GetCreatedViewDetailViewModel>(sqlViewInfo);
                    // Sorting by length first and then ordinally puts spreadsheet-style column
                    // letters in column order, for example B, AA, A, Z becomes A, B, Z, AA, so the
                    // generated select list follows that order.
                    view.ViewSelectedColumnsList = view.ViewSelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                    // Status stays null when no status row matches StatusId.
                    view.Status = _context.tQQStatuses.Where(a => a.StatusId == view.StatusId).Select(a => a.StatusDescription).FirstOrDefault();

                    //getting controlling tables with table name
                    var cTable = sqlViewInfo.tQQSQLViewTables.Where(s => s.IsControllingTable == true).AsEnumerable();
                    // Controlling tables keep their stored order, while dependent tables are
                    // ordered by OrderIndex.
                    view.ViewControllingTableList = cTable.Select(f => AutoMapper.Mapper.Map<GetViewTableListViewModel>(f)).ToList();
                    var tblList = sqlViewInfo.tQQSQLViewTables.Where(s => s.IsControllingTable == false).OrderBy(a => a.OrderIndex).AsEnumerable();
                    view.ViewDependentTableList = tblList.Select(f => AutoMapper.Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                    //getting controlling tables distineted table names
                    foreach (var item in view.ViewControllingTableList)
                    {
                        // Each table name costs a separate query. When no table row matches, the
                        // name stays as the mapper set it.
                        int tblid = item.TableId;
                        var ctblName = _context.tQQTables.Where(s => s.TableId == tblid).FirstOrDefault();
                        if (ctblName != null)
                        {
                            item.TableName = ctblName.TableName;
                        }
                    }
                    //getting dependent tables distineted table names
                    foreach (var item in view.ViewDependentTableList)
                    {
                        int tblid = item.TableId;
                        var dtblName = _context.tQQTables.Where(s => s.TableId == tblid).FirstOrDefault();
                        if (dtblName != null)
                        {
                            item.TableName = dtblName.TableName;
                        }
                        // Each join column is completed with five lookups: the aliases and table
                        // names of the left and right view tables, the two column names, and the
                        // join type description. Any lookup that finds no row leaves that field
                        // unchanged.
                        foreach (var jc in item.JoinColumn)
                        {
                            int leftTableId = jc.LeftViewTableId;
                            var leftTable = _context.tQQSQLViewTables.Where(s => s.SQLViewTableId == leftTableId).FirstOrDefault();
                            if (leftTable != null)
                            {
                                jc.LeftTableAlias = leftTable.TableAlias;
                                jc.LeftTableName = leftTable.tQQTable.TableName;
                            }
                            int rightTableId = jc.RightViewTableId;
                            var rightTable = _context.tQQSQLViewTables.Where(s => s.SQLViewTableId == rightTableId).FirstOrDefault();
                            if (rightTable != null)
                            {
                                jc.RightTableAlias = rightTable.TableAlias;
                                jc.RightTableName = rightTable.tQQTable.TableName;
                            }
                            int leftColumnId = jc.LeftTableColumnId;
                            var leftColumn = _context.tQQTableColumns.Where(s => s.TableColumnId == leftColumnId).FirstOrDefault();
                            if (leftColumn != null)
                            {
                                jc.LeftColumnName = leftColumn.ColumnName;
                            }
                            int rightColumnId = jc.RightTableColumnId;
                            var rightTableColumn = _context.tQQTableColumns.Where(s => s.TableColumnId == rightColumnId).FirstOrDefault();
                            if (rightTableColumn != null)
                            {
                                jc.RightColumnName = rightTableColumn.ColumnName;
                            }
                            int jointTypeId = jc.JoinTypeId;
                            var jointType = _context.tQQJoinTypes.Where(s => s.JoinTypeId == jointTypeId).FirstOrDefault();
                            if (jointType != null)
                            {
                                jc.JoinType = jointType.JoinTypeDescription;
                            }
                        }
                    }

                    //getting columns to use for view
                    for (int i = 0; i < view.ViewSelectedColumnsList.Count; i++)
                    {
                        // Each selected column gets its table alias from the view table, plus its
                        // column name and ISDataType flag from the table column. Rows that are not
                        // found leave the mapped values in place.
                        int viewTableId = view.ViewSelectedColumnsList[i].SQLViewTableId;
                        var vTable = _context.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                        if (vTable != null)
                        {
                            view.ViewSelectedColumnsList[i].TableAlias = vTable.TableAlias;
                        }
                        int columnId = view.ViewSelectedColumnsList[i].TableColumnId;
                        var tableColumn = _context.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                        if (tableColumn != null)
                        {
                            view.ViewSelectedColumnsList[i].ColumnName = tableColumn.ColumnName;
                            view.ViewSelectedColumnsList[i].IsDataType = tableColumn.ISDataType;
                        }
                    }

                    //getting condition columns to use for view
                    for (int i = 0; i < view.ViewConditionsList.Count; i++)
                    {
                        // Conditions are completed like selected columns, and also get the label
                        // and description of their condition type.
                        int viewTableId = view.ViewConditionsList[i].SQLViewTableId;
                        var vTable = _context.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                        if (vTable != null)
                        {
                            view.ViewConditionsList[i].TableAlias = vTable.TableAlias;
                        }
                        int columnId = view.ViewConditionsList[i].TableColumnId;
                        var tableColumn = _context.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                        if (tableColumn != null)
                        {
                            view.ViewConditionsList[i].ColumnName = tableColumn.ColumnName;
                            view.ViewConditionsList[i].IsDataType = tableColumn.ISDataType;
                        }
                        //getting condition type to use for view
                        int conditionTypeId = view.ViewConditionsList[i].ConditionTypeId;
                        var conditionType = _context.tQQConditionTypes.Where(s => s.ConditionTypeId == conditionTypeId).FirstOrDefault();
                        if (conditionType != null)
                        {
                            view.ViewConditionsList[i].ConditionType = conditionType.Label;
                            view.ViewConditionsList[i].ConditionTypeDesc = conditionType.ConditionTypeDesc;
                        }
                        if (view.ViewConditionsList[i].HasFunction)
                        {
                            var viewCondition = view.ViewConditionsList[i];
                            // HasFunction being true requires FunctionId to hold a value, because
                            // .Value is read without a check.
                            int functionId = viewCondition.FunctionId.Value;
                            int viewId = viewCondition.SQLViewId;
                            int viewConditionId = viewCondition.SQLViewConditionId;
                            // The relation row is matched on function, view and condition
                            // together. A matching row is required here, because its ArgsJson is
                            // read directly and deserialized into the argument tree.
                            var functionRelation = _context.tQQSQLFunctionRelations.Where(f => f.FunctionId == functionId && f.SQLViewId == viewId && f.SQLViewConditionId == viewConditionId).FirstOrDefault();
                            view.ViewConditionsList[i].FunctionArgs = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(functionRelation.ArgsJson);
                            // get function args data type from DB
                            if (view.ViewConditionsList[i].FunctionArgs?.Args != null)
                            {
                                var functionParameterDataTypes = _context.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters).Where(f => f.FunctionId == functionId).FirstOrDefault();
                                if (functionParameterDataTypes != null)
                                {
                                    foreach (var arg in view.ViewConditionsList[i].FunctionArgs.Args)
                                    {
                                        // Only arguments with no data type are filled in, from the
                                        // function parameter with the same name, so data types
                                        // already stored in ArgsJson take precedence.
                                        if (string.IsNullOrEmpty(arg.DataType))
                                        {
                                            var parameter = functionParameterDataTypes.tQQSQLFunctionParameters.FirstOrDefault(p => p.ParameterName == arg.ParameterName);
                                            if (parameter != null)
                                            {
                                                arg.DataType = parameter.DataType;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Debug log before view generation using PostgreSQL
                    if (_log.IsDebugEnabled)
                    {
                        // The debug text is built only when debug logging is on, so the loop over
                        // conditions costs nothing otherwise.
                        var debugSb = new System.Text.StringBuilder();
                        debugSb.AppendLine($"=== PostgreSQL View Generation Debug - {DateTime.Now} ===");
                        debugSb.AppendLine($"View Name: {view.ViewName}");
                        debugSb.AppendLine($"Conditions Count: {view.ViewConditionsList?.Count ?? 0}");
                        for (int i = 0; i < (view.ViewConditionsList?.Count ?? 0); i++)
                        {
                            var cond = view.ViewConditionsList[i];
                            // FunctionParamInfos is reported as 0 when it is null, and
                            // FunctionArgs only as Not Null or Null, to keep the line short.
                            debugSb.AppendLine($"Condition {i}: FunctionId={cond.FunctionId}, HasFunction={cond.HasFunction}, FunctionArgs={(cond.FunctionArgs != null ? "Not Null" : "Null")}, FunctionParamInfos={cond.FunctionParamInfos?.Count ?? 0}");
                            if (cond.HasFunction && cond.FunctionArgs != null)
                            {
                                debugSb.AppendLine($"  FunctionArgs.SyntaxTemplate: {cond.FunctionArgs.SyntaxTemplate}");
                                // A condition with a function but no argument list falls back to
                                // an empty list, so the loop simply writes nothing.
                                foreach (var arg in cond.FunctionArgs.Args ?? new List<ParameterViewInfoFunction>())
                                {
                                    debugSb.AppendLine($"  FunctionArg: Type={arg.ParameterType}, DataType='{arg.DataType}', ParameterName={arg.ParameterName}, Value={arg.ConstantValue}");
                                }
                            }
                        }
                        _log.Debug(debugSb.ToString());
                    }

                    //start:filtering, remove conditions where value is empty
                    FilterInputCondition(view);
                    //end:filtering, remove conditions where value is empty

                    ViewGenerator viewGenerator = new ViewGenerator(view, Constants.DBSystemName.PostgreSQL);

                    // Debug log the generated SQL for PostgreSQL
                    if (_log.IsDebugEnabled)
                    {
                        // The create segment is logged before it is executed, so the SQL is in the
                        // log even if execution throws.
                        _log.Debug($"Generated PostgreSQL View SQL:\n-- ===============================================\n{viewGenerator.CreateSegment}");
                    }
                    //start:execution of SQL script for view creation
                    _executor.ExecuteNonQuery(viewGenerator.DropSegment, new object[0]);
                    // The drop segment runs first, so a view of the same name is removed before it
                    // is created again. Both are run with no parameters because the generated SQL
                    // is complete text.
                    _executor.ExecuteNonQuery(viewGenerator.CreateSegment, new object[0]);
                    //end:execution of SQL script for view creation

                    string qr = viewGenerator.DropSegment + viewGenerator.AnsiiSegment + viewGenerator.CreateSegment;
                    // The Generated status is found by its enum description text. If no status row
                    // has that text, nothing below is saved and IsSuccess stays false, although
                    // the view has already been created in the database.
                    string sttStr = Utility.GetEnumDescription(Constants.Status.Generated);
                    var statusInfo = _context.tQQStatuses.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (statusInfo != null)
                    {
                        sqlViewInfo.StatusId = statusInfo.StatusId;
                        sqlViewInfo.ViewContent = qr;
                        sqlViewInfo.DropStatement = viewGenerator.DropSegment;
                        sqlViewInfo.CreateSegment = viewGenerator.CreateSegment;
                        // Attaching the entity and marking it Modified makes SaveChanges write all
                        // of its columns, including the new status, script, drop statement and
                        // create segment.
                        _context.tQQSQLViews.Attach(sqlViewInfo);
                        _context.Entry(sqlViewInfo).State = System.Data.Entity.EntityState.Modified;
                        retval.IsSuccess = _context.SaveChanges() > 0;
                    }
                    // Script is returned even when the status row was missing and nothing was
                    // saved.
                    retval.Script = qr;

                    // The folder comes from the first control row. Without a control row, no file
                    // is written.
                    var control = _context.tQQControls.FirstOrDefault();
                    if (control != null)
                    {
                        // CreateDirectory is called only when the folder is missing, and it also
                        // creates any missing parent folders.
                        if (!Directory.Exists(control.SavedSQLObjectsFolderPath))
                        {
                            Directory.CreateDirectory(control.SavedSQLObjectsFolderPath);
                        }

                        // The name is SQLName, a space, then the local time in yyyy-MM-dd HH-mm-ss
                        // format. The time uses hyphens instead of colons, which Windows file
                        // names do not allow. Two generations of the same view in the same second
                        // share a name, and File.Create overwrites the earlier file.
                        string filePath = Path.Combine(control.SavedSQLObjectsFolderPath, sqlViewInfo.SQLName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".sql");
                        using (FileStream fs = File.Create(filePath))
                        {
                            // GetBytes returns only the encoded characters. The byte order mark
                            // enabled by the true flag would come only from GetPreamble, which is
                            // not written here.
                            byte[] txt = new UTF8Encoding(true).GetBytes(qr);
                            fs.Write(txt, 0, txt.Length);
                        }
                    }
                }
                // Reached only when the view was found. Every failed check before this point
                // throws instead of returning.
                return retval;
            }
        }
    }
}
