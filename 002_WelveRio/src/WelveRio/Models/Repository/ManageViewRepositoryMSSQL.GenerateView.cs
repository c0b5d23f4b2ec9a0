/*
 * Builds and deploys a SQL Server view from a saved view definition. It first checks that the user
 * is active, the database is active and the view exists. The stored definition is then mapped to a
 * detail model, and its tables, joins, selected columns and conditions are filled in with names,
 * aliases and labels from lookup tables. That model goes to the view generator, whose drop and
 * create segments are run in that order. Finally the view row is marked as generated, and the
 * script is returned and written to a timestamped file. One context serves every lookup and the
 * final save.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using Constants = WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns a model with the combined script and a success flag. It throws a plain Exception
        /// with a specific message when the user is missing or locked out, the database is missing
        /// or inactive, or the view id matches nothing.
        /// </summary>
        private GenerateCreatedViewViewModel GenerateViewMSSQL(GenerateCreatedViewBindingModel model, string userId)
        {
            // This single context is used for every lookup below and for the final SaveChanges.
            // The using block disposes it even when an exception escapes.
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                var rstViewModel = new GenerateCreatedViewViewModel();
                // A user counts as active only when LockoutEnabled is false. The user record is
                // only checked for existence and is not used later.
                var user = context.tQQAspNetUsers
                        .Where(s => s.Id == userId && s.LockoutEnabled == false)
                        .FirstOrDefault();
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                var database = context.tQQDatabases
                               .Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true)
                               .FirstOrDefault();
                if (database == null)
                    throw new Exception("Database Id is not found or inactive.");

                // The four child collections are loaded with the view, so the mapper below has
                // columns, conditions, join columns and tables to work from.
                var selectedView = context.tQQSQLViews
                        .Include("tQQSQLViewColumns")
                        .Include("tQQSQLViewConditions")
                        .Include("tQQSQLViewJoinColumns")
                        .Include("tQQSQLViewTables")
                        .Where(s => s.SQLViewId == model.SQLViewId)
                        .FirstOrDefault();
                if (selectedView == null)
                    throw new Exception("View is not found.");

                var rstViewData = Mapper.Map<GetCreatedViewDetailViewModel>(selectedView);

                // Columns are ordered by label length first and then by ordinal text, which
                // matches spreadsheet column order. For example, "AA", "B" and "A" become A, B,
                // AA, whereas a plain string sort would give A, AA, B.
                var columnList = rstViewData.ViewSelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                rstViewData.ViewSelectedColumnsList = columnList;

                // The status text is looked up separately and becomes null if no status row
                // matches StatusId.
                rstViewData.Status = context.tQQStatus.Where(a => a.StatusId == rstViewData.StatusId).Select(a => a.StatusDescription).FirstOrDefault();

                // Controlling tables keep the order of the navigation collection. Dependent tables
                // below are explicitly ordered by OrderIndex.
                var viewControllingTables = selectedView.tQQSQLViewTables.Where(s => s.IsControllingTable == true).AsEnumerable();
                rstViewData.ViewControllingTableList = viewControllingTables.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                var viewDependentTables = selectedView.tQQSQLViewTables.Where(s => s.IsControllingTable == false).OrderBy(a => a.OrderIndex).AsEnumerable();
                rstViewData.ViewDependentTableList = viewDependentTables.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                for (int i = 0; i < rstViewData.ViewControllingTableList.Count; i++)
                {
                    // Update table name for control tables
                    var selectedTableId = rstViewData.ViewControllingTableList[i].TableId;
                    // A separate query runs for each table. When no table row matches, the name
                    // produced by the mapper is left unchanged.
                    var selectedControlTable = context.tQQTables.Where(s => s.TableId == selectedTableId).FirstOrDefault();
                    if (selectedControlTable != null)
                        rstViewData.ViewControllingTableList[i].TableName = selectedControlTable.TableName;
                }

                // Update names for the dependent tables
                for (int i = 0; i < rstViewData.ViewDependentTableList.Count; i++)
                {
                    // Update dependent table name
                    var selectedTableId = rstViewData.ViewDependentTableList[i].TableId;
                    var selectedDependentTable = context.tQQTables.Where(s => s.TableId == selectedTableId).FirstOrDefault();
                    if (selectedDependentTable != null)
                        rstViewData.ViewDependentTableList[i].TableName = selectedDependentTable.TableName;

                    for (int j = 0; j < rstViewData.ViewDependentTableList[i].JoinColumn.Count; j++)
                    {
                        var leftTableId = rstViewData.ViewDependentTableList[i].JoinColumn[j].LeftViewTableId;
                        // Each join side refers to a view-table row, not a base table. The alias
                        // comes from that row, and the table name from its related table.
                        var leftView = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == leftTableId).FirstOrDefault();
                        if (leftView != null)
                        {
                            rstViewData.ViewDependentTableList[i].JoinColumn[j].LeftTableAlias = leftView.TableAlias;
                            rstViewData.ViewDependentTableList[i].JoinColumn[j].LeftTableName = leftView.tQQTable.TableName;
                        }

                        var rightTableId = rstViewData.ViewDependentTableList[i].JoinColumn[j].RightViewTableId;
                        var rightView = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == rightTableId).FirstOrDefault();
                        if (rightView != null)
                        {
                            rstViewData.ViewDependentTableList[i].JoinColumn[j].RightTableAlias = rightView.TableAlias;
                            rstViewData.ViewDependentTableList[i].JoinColumn[j].RightTableName = rightView.tQQTable.TableName;
                        }

                        var leftColumnId = rstViewData.ViewDependentTableList[i].JoinColumn[j].LeftTableColumnId;
                        // Column ids point at table column rows. As with the tables, a missing row
                        // leaves the mapped value in place.
                        var leftColumn = context.tQQTableColumns.Where(s => s.TableColumnId == leftColumnId).FirstOrDefault();
                        if (leftColumn != null)
                            rstViewData.ViewDependentTableList[i].JoinColumn[j].LeftColumnName = leftColumn.ColumnName;

                        var rightColumnId = rstViewData.ViewDependentTableList[i].JoinColumn[j].RightTableColumnId;
                        var rightColumn = context.tQQTableColumns.Where(s => s.TableColumnId == rightColumnId).FirstOrDefault();
                        if (rightColumn != null)
                            rstViewData.ViewDependentTableList[i].JoinColumn[j].RightColumnName = rightColumn.ColumnName;


                        var joinTypeId = rstViewData.ViewDependentTableList[i].JoinColumn[j].JoinTypeId;
                        // The join type id becomes its description text on the join column model.
                        var joinType = context.tQQJoinTypes.Where(s => s.JoinTypeId == joinTypeId).FirstOrDefault();
                        if (joinType != null)
                            rstViewData.ViewDependentTableList[i].JoinColumn[j].JoinType = joinType.JoinTypeDescription;
                    }
                }

                for (int i = 0; i < rstViewData.ViewSelectedColumnsList.Count; i++)
                {
                    var viewTableId = rstViewData.ViewSelectedColumnsList[i].SQLViewTableId;
                    // Each selected column gets the alias of the view table it belongs to, so
                    // columns from the same table used twice under different aliases stay
                    // distinct.
                    var viewTable = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTable != null)
                        rstViewData.ViewSelectedColumnsList[i].TableAlias = viewTable.TableAlias;

                    var columnId = rstViewData.ViewSelectedColumnsList[i].TableColumnId;
                    var column = context.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (column != null)
                    {
                        rstViewData.ViewSelectedColumnsList[i].ColumnName = column.ColumnName;
                        // The data type flag is copied together with the column name.
                        rstViewData.ViewSelectedColumnsList[i].IsDataType = column.ISDataType;
                    }
                }

                for (int i = 0; i < rstViewData.ViewConditionsList.Count; i++)
                {
                    var viewTableId = rstViewData.ViewConditionsList[i].SQLViewTableId;
                    // Conditions get the same alias and column enrichment as selected columns,
                    // plus their condition type details.
                    var viewTable = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTable != null)
                        rstViewData.ViewConditionsList[i].TableAlias = viewTable.TableAlias;

                    var columnId = rstViewData.ViewConditionsList[i].TableColumnId;
                    var column = context.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (column != null)
                    {
                        rstViewData.ViewConditionsList[i].ColumnName = column.ColumnName;
                        rstViewData.ViewConditionsList[i].IsDataType = column.ISDataType;
                    }

                    var conditionTypeId = rstViewData.ViewConditionsList[i].ConditionTypeId;
                    var conditionType = context.tQQConditionTypes.Where(s => s.ConditionTypeId == conditionTypeId).FirstOrDefault();
                    if (conditionType != null)
                    {
                        // Both the short label and the longer description of the condition type
                        // are copied onto the condition.
                        rstViewData.ViewConditionsList[i].ConditionType = conditionType.Label;
                        rstViewData.ViewConditionsList[i].ConditionTypeDesc = conditionType.ConditionTypeDesc;
                    }

                    // Restore function argument details from the stored JSON
                    if (rstViewData.ViewConditionsList[i].HasFunction)
                    {
                        var selectedConditionField = rstViewData.ViewConditionsList[i];

                        // HasFunction being true assumes FunctionId has a value; calling Value on
                        // an empty nullable throws InvalidOperationException.
                        var selectedFunctionId = selectedConditionField.FunctionId.Value;
                        var selectedViewId = selectedConditionField.SQLViewId;
                        var selectedViewFilterId = selectedConditionField.SQLViewConditionId;

                        // The argument record is identified by three ids together: function, view
                        // and condition. The same function can therefore carry different arguments
                        // on different conditions.
                        var selectedFunctionIdWithArgs = context.tQQSQLFunctionRelations
                            .FirstOrDefault(f => f.FunctionId == selectedFunctionId
                                && f.SQLViewId == selectedViewId
                                && f.SQLViewConditionId == selectedViewFilterId);


                        // A matching relation row must exist for this condition. Its ArgsJson text
                        // is deserialized into the argument tree that replaces FunctionArgs.
                        var functionFieldsArgs = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(selectedFunctionIdWithArgs.ArgsJson);
                        rstViewData.ViewConditionsList[i].FunctionArgs = functionFieldsArgs;

                        // Fill missing argument data types from the function parameters
                        if (rstViewData.ViewConditionsList[i].FunctionArgs?.Args != null)
                        {
                            var selectedFunction = context.tQQSQLFunctions
                                .Include(f => f.tQQSQLFunctionParameters)
                                .FirstOrDefault(f => f.FunctionId == selectedFunctionId);

                            if (selectedFunction != null)
                            {
                                // Only arguments whose DataType is null or empty are changed.
                                // Stored data types always take precedence over the function
                                // definition.
                                foreach (var arg in rstViewData.ViewConditionsList[i].FunctionArgs.Args)
                                {
                                    // Get the complete information from the database for missing DataType
                                    if (string.IsNullOrEmpty(arg.DataType))
                                    {
                                        // A parameter is matched by exact ParameterName, and the
                                        // first match wins. When no parameter matches, DataType
                                        // stays empty.
                                        var functionParameter = selectedFunction.tQQSQLFunctionParameters
                                            .FirstOrDefault(p => p.ParameterName == arg.ParameterName);

                                        if (functionParameter != null)
                                        {
                                            arg.DataType = functionParameter.DataType;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Log the model data being used for SQL generation
                if (_log.IsDebugEnabled)
                {
                    var debugInfo = new System.Text.StringBuilder();
                    debugInfo.AppendLine($"=== MSSQL View Generation Debug - {DateTime.Now} ===");
                    debugInfo.AppendLine($"View Name: {rstViewData.ViewName}");
                    debugInfo.AppendLine($"Conditions Count: {rstViewData.ViewConditionsList?.Count ?? 0}");

                    // A null condition list is treated as zero conditions in both the count line
                    // and the loop bound.
                    for (int i = 0; i < (rstViewData.ViewConditionsList?.Count ?? 0); i++)
                    {
                        var condition = rstViewData.ViewConditionsList[i];
                        debugInfo.AppendLine($"Condition {i}: FunctionId={condition.FunctionId}, HasFunction={condition.HasFunction}, FunctionArgs={(condition.FunctionArgs != null ? "Not Null" : "Null")}, FunctionParamInfos={condition.FunctionParamInfos?.Count ?? 0}");

                        if (condition.HasFunction && condition.FunctionArgs != null)
                        {
                            debugInfo.AppendLine($"  FunctionArgs.SyntaxTemplate: {condition.FunctionArgs.SyntaxTemplate}");
                            // An empty list stands in for a null Args collection, so the foreach
                            // does not fail.
                            foreach (var arg in condition.FunctionArgs.Args ?? new List<ParameterViewInfoFunction>())
                            {
                                debugInfo.AppendLine($"  FunctionArg: Type={arg.ParameterType}, DataType='{arg.DataType}', ParameterName={arg.ParameterName}, Value={arg.ConstantValue}");
                            }
                        }
                    }
                    _log.Debug(debugInfo.ToString());
                }

                // The generator receives the fully enriched model and the MSSQL dialect constant.
                // Its segments are read several times below.
                var generator = new Helpers.ViewGenerator(rstViewData, Constants.DBSystemName.MSSQL);
                if (_log.IsDebugEnabled)
                {
                    _log.Debug($"Generated MSSQL View SQL:\n-- ===============================================\n{generator.CreateSegment}");
                }
                // Execute the generated SQL before saving
                var dropSql = generator.DropSegment;
                var createSql = generator.CreateSegment;

                // Drop runs before create, so an existing view of the same name is replaced. If
                // either call throws, nothing below runs: the status is not saved and no file is
                // written.
                _executor.ExecuteNonQuery(dropSql);
                _executor.ExecuteNonQuery(createSql);

                // The stored and returned script also contains the ANSI segment between drop and
                // create, although only drop and create are executed above.
                var viewGeneratedSqlStr = generator.DropSegment + generator.AnsiiSegment + generator.CreateSegment;

                // The Generated status is found by its description text. If no row has that
                // description, the view row is not updated and IsSuccess is not set here, but the
                // script is still returned and the file still written.
                var status = Utility.GetEnumDescription(Constants.Status.Generated);
                var generatedStatus = context.tQQStatus.Where(a => a.StatusDescription == status).FirstOrDefault();
                if (generatedStatus != null)
                {
                    selectedView.StatusId = generatedStatus.StatusId;
                    selectedView.ViewContent = viewGeneratedSqlStr;
                    selectedView.DropStatement = generator.DropSegment;
                    selectedView.CreateSegment = generator.CreateSegment;
                    context.tQQSQLViews.Attach(selectedView);
                    // Marking the whole entity Modified makes SaveChanges write every mapped
                    // column. Success means at least one row was affected.
                    context.Entry(selectedView).State = System.Data.Entity.EntityState.Modified;
                    rstViewModel.IsSuccess = context.SaveChanges() > 0;
                }
                rstViewModel.Script = viewGeneratedSqlStr;

                // Saving the generated SQL into the file system
                var generalSettings = context.tQQControls.FirstOrDefault();
                if (generalSettings != null)
                {
                    // Directory.CreateDirectory also creates any missing parent folders of the
                    // configured path.
                    if (!Directory.Exists(generalSettings.SavedSQLObjectsFolderPath))
                        Directory.CreateDirectory(generalSettings.SavedSQLObjectsFolderPath);
                    // The file name is SQLName, a space, and the local time in yyyy-MM-dd HH-mm-ss
                    // form plus .sql. Hyphens replace colons in the time because Windows file
                    // names cannot contain colons. Two generations within the same second produce
                    // the same name.
                    var generatedSqlNewPath = Path.Combine(generalSettings.SavedSQLObjectsFolderPath, (selectedView.SQLName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".sql").ToString());
                    // File.Create overwrites a file of the same name, and the using block closes
                    // the stream after the write.
                    using (var fs = File.Create(generatedSqlNewPath))
                    {
                        // Add some text to file  
                        Byte[] title = new UTF8Encoding(true).GetBytes(viewGeneratedSqlStr);
                        fs.Write(title, 0, title.Length);
                    }
                }
                // The script is returned whether or not the status row was found.
                return rstViewModel;
            }
        }
    }
}
