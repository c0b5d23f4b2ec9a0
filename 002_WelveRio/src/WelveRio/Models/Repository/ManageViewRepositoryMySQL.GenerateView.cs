/*
 * Loads a saved SQL view definition from the MySQL metadata context, builds the view's drop and
 * create statements, runs them, and records the resulting script. The view entity is mapped to a
 * detail view model. Loops then fill that model's tables, join columns, selected columns and
 * conditions with names, aliases, data types and labels, one lookup per item. The filled model
 * goes to ViewGenerator, whose drop and create segments are executed through _executor. The
 * combined script is saved back onto the same tracked view entity with the Generated status. When
 * a control row exists, the script is also written to a timestamped .sql file.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.MySQLContext;
using log4net;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Transactions;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns a result whose Script holds the drop, ANSI and create segments joined together.
        /// IsSuccess is true only when a Generated status row exists and SaveChanges writes at
        /// least one entry. Throws when the user is missing or locked out, when the database is
        /// missing or inactive, or when the view is missing.
        /// </summary>
        private GenerateCreatedViewViewModel GenerateViewMySQL(GenerateCreatedViewBindingModel model, string userId)
        {
            // One context serves every lookup and the final save, so the viewInfo entity loaded
            // here is the one updated at the end; the context is disposed when the using block
            // exits.
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                GenerateCreatedViewViewModel result = new GenerateCreatedViewViewModel();

                // A user counts only when LockoutEnabled is false; a locked-out user is treated
                // the same as an unknown id.
                tqqaspnetuser userInfo = context.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userInfo == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // The database must exist and be active, or generation stops with an exception
                // before anything is executed.
                tqqdatabase databaseInfo = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (databaseInfo == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Eager-loads the view's column, condition, join column and table collections in
                // the same query, so they are available to the mapping and to the table filtering
                // that follows.
                tqqsqlview viewInfo = context.tqqsqlviews.Include("tQQSQLViewColumns")
                                                        .Include("tQQSQLViewConditions")
                                                        .Include("tQQSQLViewJoinColumns")
                                                        .Include("tQQSQLViewTables")
                                                        .Where(s => s.SQLViewId == model.SQLViewId).FirstOrDefault();
                if (viewInfo == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The remaining steps work on this view model; the entity is changed again only in
                // the status update near the end.
                GetCreatedViewDetailViewModel viewInfoViewModel = Mapper.Map<GetCreatedViewDetailViewModel>(viewInfo);

                // sort : if (a.Length < b.Length) return -1
                //        if (a.Length > b.Length) return 1
                //        Ordinal is string comparing method
                viewInfoViewModel.ViewSelectedColumnsList = viewInfoViewModel.ViewSelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();

                // Resolves the status text from StatusId; it stays null when no status row
                // matches.
                viewInfoViewModel.Status = context.tqqstatus.Where(a => a.StatusId == viewInfoViewModel.StatusId).Select(a => a.StatusDescription).FirstOrDefault();

                // Controlling tables keep the order in which the loaded collection returns them,
                // because no ordering is applied.
                var controllingTables = viewInfo.tqqsqlviewtables.Where(s => s.IsControllingTable == true).AsEnumerable();
                viewInfoViewModel.ViewControllingTableList = controllingTables.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                // Dependent tables are sorted by OrderIndex ascending, so OrderIndex values 3, 1,
                // 2 give a list ordered 1, 2, 3.
                var dependentTables = viewInfo.tqqsqlviewtables.Where(s => s.IsControllingTable == false).OrderBy(a => a.OrderIndex).AsEnumerable();
                viewInfoViewModel.ViewDependentTableList = dependentTables.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                // controling table
                for (int i = 0; i < viewInfoViewModel.ViewControllingTableList.Count; i++)
                {
                    // Each table id costs a separate query; when no table row matches, TableName
                    // keeps the value the mapping gave it.
                    var tableId = viewInfoViewModel.ViewControllingTableList[i].TableId;
                    tqqtable tableInfo = context.tqqtables.Where(s => s.TableId == tableId).FirstOrDefault();

                    if (tableInfo != null)
                    {
                        viewInfoViewModel.ViewControllingTableList[i].TableName = tableInfo.TableName;
                    }
                }

                // Dependent tables also carry join columns, so this loop resolves their names as
                // well as the table names.
                for (int i = 0; i < viewInfoViewModel.ViewDependentTableList.Count; i++)
                {
                    var tableId = viewInfoViewModel.ViewDependentTableList[i].TableId;
                    tqqtable tableInfo = context.tqqtables.Where(s => s.TableId == tableId).FirstOrDefault();

                    if (tableInfo != null)
                    {
                        viewInfoViewModel.ViewDependentTableList[i].TableName = tableInfo.TableName;
                    }

                    // join columns
                    for (int j = 0; j < viewInfoViewModel.ViewDependentTableList[i].JoinColumn.Count; j++)
                    {
                        // LeftViewTableId and RightViewTableId point at rows of the view's own
                        // table list (SQLViewTableId), not at tqqtables. The alias comes from that
                        // row and the real table name comes through its tqqtable navigation.
                        var leftTableId = viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].LeftViewTableId;
                        tqqsqlviewtable leftViewTableInfo1 = context.tqqsqlviewtables.Where(s => s.SQLViewTableId == leftTableId).FirstOrDefault();

                        if (leftViewTableInfo1 != null)
                        {
                            viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].LeftTableAlias = leftViewTableInfo1.TableAlias;
                            viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].LeftTableName = leftViewTableInfo1.tqqtable.TableName;
                        }

                        var rightTableId = viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].RightViewTableId;
                        tqqsqlviewtable rightViewTableInfo1 = context.tqqsqlviewtables.Where(s => s.SQLViewTableId == rightTableId).FirstOrDefault();

                        if (rightViewTableInfo1 != null)
                        {
                            viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].RightTableAlias = rightViewTableInfo1.TableAlias;
                            viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].RightTableName = rightViewTableInfo1.tqqtable.TableName;
                        }

                        // Join column ids are TableColumnId values in tqqtablecolumns; a missing
                        // column leaves the name unchanged.
                        var leftColumnId = viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].LeftTableColumnId;
                        tqqtablecolumn leftColumnInfo1 = context.tqqtablecolumns.Where(s => s.TableColumnId == leftColumnId).FirstOrDefault();

                        if (leftColumnInfo1 != null)
                        {
                            viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].LeftColumnName = leftColumnInfo1.ColumnName;
                        }

                        var rightColumnId = viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].RightTableColumnId;
                        tqqtablecolumn rightColumnInfo1 = context.tqqtablecolumns.Where(s => s.TableColumnId == rightColumnId).FirstOrDefault();

                        if (rightColumnInfo1 != null)
                        {
                            viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].RightColumnName = rightColumnInfo1.ColumnName;
                        }

                        // The join type id is turned into its description text, which is stored on
                        // the join column as JoinType.
                        var joinTypeId = viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].JoinTypeId;
                        tqqjointype joinTypeInfo1 = context.tqqjointypes.Where(s => s.JoinTypeId == joinTypeId).FirstOrDefault();
                        if (joinTypeInfo1 != null)
                        {
                            viewInfoViewModel.ViewDependentTableList[i].JoinColumn[j].JoinType = joinTypeInfo1.JoinTypeDescription;
                        }
                    }
                }

                // For each selected column, the alias comes from its view table row, and the
                // column name and ISDataType flag come from the column definition.
                for (int i = 0; i < viewInfoViewModel.ViewSelectedColumnsList.Count; i++)
                {
                    // table name
                    var viewTableId = viewInfoViewModel.ViewSelectedColumnsList[i].SQLViewTableId;
                    tqqsqlviewtable viewTableInfo1 = context.tqqsqlviewtables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();

                    if (viewTableInfo1 != null)
                    {
                        viewInfoViewModel.ViewSelectedColumnsList[i].TableAlias = viewTableInfo1.TableAlias;
                    }


                    // column name
                    var columnId = viewInfoViewModel.ViewSelectedColumnsList[i].TableColumnId;
                    tqqtablecolumn columnInfo1 = context.tqqtablecolumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();

                    if (columnInfo1 != null)
                    {
                        viewInfoViewModel.ViewSelectedColumnsList[i].ColumnName = columnInfo1.ColumnName;
                        viewInfoViewModel.ViewSelectedColumnsList[i].IsDataType = columnInfo1.ISDataType;
                    }
                }

                // Conditions are resolved like selected columns, plus the condition type's Label
                // and ConditionTypeDesc.
                for (int i = 0; i < viewInfoViewModel.ViewConditionsList.Count; i++)
                {
                    // table name
                    var viewTableId = viewInfoViewModel.ViewConditionsList[i].SQLViewTableId;
                    tqqsqlviewtable viewTableInfo1 = context.tqqsqlviewtables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();

                    if (viewTableInfo1 != null)
                    {
                        viewInfoViewModel.ViewConditionsList[i].TableAlias = viewTableInfo1.TableAlias;
                    }

                    // column name
                    var columnId = viewInfoViewModel.ViewConditionsList[i].TableColumnId;
                    tqqtablecolumn columnInfo1 = context.tqqtablecolumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();

                    if (columnInfo1 != null)
                    {
                        viewInfoViewModel.ViewConditionsList[i].ColumnName = columnInfo1.ColumnName;
                        viewInfoViewModel.ViewConditionsList[i].IsDataType = columnInfo1.ISDataType;
                    }

                    // condition type label
                    var conditionTypeId = viewInfoViewModel.ViewConditionsList[i].ConditionTypeId;
                    tqqconditiontype conditionTypeInfo1 = context.tqqconditiontypes.Where(s => s.ConditionTypeId == conditionTypeId).FirstOrDefault();

                    if (conditionTypeInfo1 != null)
                    {
                        viewInfoViewModel.ViewConditionsList[i].ConditionType = conditionTypeInfo1.Label;
                        viewInfoViewModel.ViewConditionsList[i].ConditionTypeDesc = conditionTypeInfo1.ConditionTypeDesc;
                    }


                    // Only conditions flagged HasFunction are read further. Such a condition is
                    // expected to carry a FunctionId, because .Value is read directly.
                    if (viewInfoViewModel.ViewConditionsList[i].HasFunction)
                    {
                        var conItem = viewInfoViewModel.ViewConditionsList[i];
                        int functionId = conItem.FunctionId.Value;
                        int viewId = conItem.SQLViewId;
                        int viewConditionId = conItem.SQLViewConditionId;

                        // The function relation is matched on function, view and condition ids
                        // together, so the same function used in two conditions keeps separate
                        // argument sets.
                        var functionRelation = context.tqqsqlfunctionrelations.FirstOrDefault(
                                f => f.FunctionId == functionId && f.SQLViewId == viewId && f.SQLViewConditionId == viewConditionId);

                        // ArgsJson is deserialized into an argument node that holds the syntax
                        // template and its argument list.
                        viewInfoViewModel.ViewConditionsList[i].FunctionArgs = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(functionRelation.ArgsJson);

                        // Populate DataType for function parameters from original function definition
                        if (viewInfoViewModel.ViewConditionsList[i].FunctionArgs?.Args != null)
                        {
                            // Loads the function with its parameter definitions in one query.
                            // These definitions fill in data types that the stored arguments lack.
                            var function = context.tqqsqlfunctions.Include(f => f.tqqsqlfunctionparameters)
                                                                 .FirstOrDefault(f => f.FunctionId == functionId);
                            if (function != null)
                            {
                                foreach (var arg in viewInfoViewModel.ViewConditionsList[i].FunctionArgs.Args)
                                {
                                    // Only arguments with a null or empty DataType are filled. The
                                    // match is on an exactly equal ParameterName. For example, an
                                    // argument named X with an empty DataType takes the DataType
                                    // of parameter X. An argument that already has a type keeps
                                    // it, and one with no matching parameter stays empty.
                                    if (string.IsNullOrEmpty(arg.DataType))
                                    {
                                        // Find the corresponding parameter definition in the original function
                                        var paramDef = function.tqqsqlfunctionparameters.FirstOrDefault(
                                            p => p.ParameterName == arg.ParameterName);
                                        if (paramDef != null)
                                        {
                                            arg.DataType = paramDef.DataType;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Debug logging for MySQL function parameters
                if (_log.IsDebugEnabled)
                {
                    // The text is built only when debug logging is on, so normal runs skip the
                    // string work. The ?? 0 guards cover a null condition list.
                    var debugInfo = new StringBuilder();
                    debugInfo.AppendLine($"=== MySQL View Generation Debug - {DateTime.Now} ===");
                    debugInfo.AppendLine($"View Name: {viewInfoViewModel.ViewName}");
                    debugInfo.AppendLine($"Conditions Count: {viewInfoViewModel.ViewConditionsList?.Count ?? 0}");

                    for (int i = 0; i < (viewInfoViewModel.ViewConditionsList?.Count ?? 0); i++)
                    {
                        var condition = viewInfoViewModel.ViewConditionsList[i];
                        // Logs each condition's function id, flag, whether its arguments were
                        // loaded, and its parameter info count.
                        debugInfo.AppendLine($"Condition {i}: FunctionId={condition.FunctionId}, HasFunction={condition.HasFunction}, FunctionArgs={(condition.FunctionArgs != null ? "Not Null" : "Null")}, FunctionParamInfos={condition.FunctionParamInfos?.Count ?? 0}");

                        if (condition.HasFunction && condition.FunctionArgs != null)
                        {
                            debugInfo.AppendLine($"  FunctionArgs.SyntaxTemplate: {condition.FunctionArgs.SyntaxTemplate}");
                            foreach (var arg in condition.FunctionArgs.Args ?? new List<ParameterViewInfoFunction>())
                            {
                                debugInfo.AppendLine($"  FunctionArg: Type={arg.ParameterType}, DataType='{arg.DataType}', ParameterName={arg.ParameterName}, Value={arg.ConstantValue}");
                            }
                        }
                    }

                    _log.Debug(debugInfo.ToString());
                }

                // The generator receives the fully resolved model, since it needs table names,
                // aliases, join details and condition labels to produce its segments.
                ViewGenerator viewGeneratorMySQL = new ViewGenerator(viewInfoViewModel, Constants.DBSystemName.MySQL);

                if (_log.IsDebugEnabled)
                {
                    // Only the create segment is logged, and only at debug level.
                    _log.Debug($"Generated MySQL View SQL:\n-- ===============================================\n{viewGeneratorMySQL.CreateSegment}");
                }

                // The drop segment runs first and the create segment second, as two separate
                // statements; the ANSI segment is not executed, only kept in the stored script.
                _executor.ExecuteNonQuery(viewGeneratorMySQL.DropSegment);
                _executor.ExecuteNonQuery(viewGeneratorMySQL.CreateSegment);

                // The order is drop, then ANSI, then create. This same text becomes ViewContent,
                // the returned Script and the saved file contents.
                string total = viewGeneratorMySQL.DropSegment + viewGeneratorMySQL.AnsiiSegment + viewGeneratorMySQL.CreateSegment;
                string sttStr = Utility.GetEnumDescription(Constants.Status.Generated);
                // The Generated status is found by its enum description text. When no row matches,
                // the view row is not updated and IsSuccess stays false, even though the
                // statements have already run.
                tqqstatu sttInfo = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();

                if (sttInfo != null)
                {
                    viewInfo.StatusId = sttInfo.StatusId;
                    viewInfo.ViewContent = total;
                    viewInfo.DropStatement = viewGeneratorMySQL.DropSegment;
                    viewInfo.CreateSegment = viewGeneratorMySQL.CreateSegment;
                    // The entity was loaded by this same context. Setting its state to Modified
                    // marks every scalar property as changed, so SaveChanges writes the whole row.
                    context.tqqsqlviews.Attach(viewInfo);
                    context.Entry(viewInfo).State = EntityState.Modified;

                    // SaveChanges returns the number of state entries written, so any write counts
                    // as success.
                    result.IsSuccess = context.SaveChanges() > 0;
                }

                // Script is set whether or not the status update happened.
                result.Script = total;

                // Only the first control row is used. With no control row, no file is written.
                tqqcontrol controlInfo = context.tqqcontrols.FirstOrDefault();

                if (controlInfo != null)
                {
                    if (!Directory.Exists(controlInfo.SavedSQLObjectsFolderPath))
                    {
                        // CreateDirectory also creates any missing parent folders in the path.
                        Directory.CreateDirectory(controlInfo.SavedSQLObjectsFolderPath);
                    }

                    // The time uses hyphens, so the name holds no colons. A second generation of
                    // the same view within the same second gets the same name, and File.Create
                    // then replaces that file.
                    string savedSQLPath = Path.Combine(controlInfo.SavedSQLObjectsFolderPath, viewInfo.SQLName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".sql");
                    using (FileStream fs = File.Create(savedSQLPath))
                    {
                        // GetBytes returns only the encoded text. The byte order mark that the
                        // true flag enables comes from GetPreamble, which is not written, so the
                        // file starts directly with the script.
                        byte[] info = new UTF8Encoding(true).GetBytes(total);
                        fs.Write(info, 0, info.Length);
                    }
                }

                // The result goes back to the caller after the file step, so a file system error
                // throws before the result is returned, even though the view has already been
                // saved.
                return result;
            }
        }
    }
}
