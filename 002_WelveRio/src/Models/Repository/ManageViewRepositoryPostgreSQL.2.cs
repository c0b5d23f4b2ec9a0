/*
 * Assembles the full detail model for one saved SQL view from the PostgreSQL metadata store, in a
 * single method that opens its own context per call. It first checks that the user, the database
 * and the view exist, then maps the view entity with AutoMapper and fills in names, aliases, data
 * types, join details and function parameter bindings with one lookup per item. For each dependent
 * table it also calls the database function fQQSearchingFKRelationShip through _executor, which
 * needs the tables handled so far, so the order of the table loops matters. When the database row
 * is found, it adds the database's table list and each view table's columns through further
 * database functions. Last, it attaches the stored queries whose source object is this view, with
 * their status text.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using WelveRio.Models.Helpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.DataControllerModels;
using Newtonsoft.Json;
using System.Data;
using Npgsql;
using System.Data.Entity;
using WelveRio.Helpers;
using Microsoft.AspNet.Identity;
using WelveRio.vtestgg.controllers;

namespace WelveRio.Models.Repository
{    
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns the detail model for the view whose SQLViewId is id. model.DatabaseId chooses
        /// the metadata database, and userId only has to match a user whose LockoutEnabled is
        /// false. A missing or inactive user, a missing or inactive database, or a missing view
        /// each throws a plain Exception with a short message.
        /// </summary>
        private GetCreatedViewDetailViewModel GetDetailCreatedViewPostgreSQL(int id, CommonEQQRequestModel model, string userId)
        {          
            // Every lookup and mapping below uses this one context, and the using block disposes
            // it when the method returns or throws.
            using (var _postgreSQLEQQDB = _postgreSQLEQQDbContext.Create())
            {
                // The user row is only checked for existence. Nothing later reads its fields.
                var user = _postgreSQLEQQDB.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // Only a database row with IsActive set to true passes this check.
                var database =  _postgreSQLEQQDB.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The four child collections are loaded eagerly, so the mapping and the
                // controlling and dependent filters on entity.tQQSQLViewTables work on data
                // already in memory.
                var entity = _postgreSQLEQQDB.tQQSQLViews
                    .Include(v => v.tQQSQLViewColumns)
                    .Include(v => v.tQQSQLViewConditions)
                    .Include(v => v.tQQSQLViewJoinColumns)
                    .Include(v => v.tQQSQLViewTables)
                    .Where(s => s.SQLViewId == id).FirstOrDefault();

                if (entity == null)
                {
                    // This yields the message "View is not found.".
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The same DatabaseId is looked up again, this time without the IsActive filter.
                // The null checks on database1 below decide whether the foreign-key search and the
                // table and column lists are run at all.
                var database1 = _postgreSQLEQQDB.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId);
                var rs = Mapper.Map<GetCreatedViewDetailViewModel>(entity);

                // Columns are put in spreadsheet order: shorter ExcelColumn values first, then
                // ordinal order within the same length. For example, "B", "AA", "A" becomes "A",
                // "B", "AA". Each ExcelColumn must be non-null, or reading Length throws.
                rs.ViewSelectedColumnsList = rs.ViewSelectedColumnsList.OrderBy(p => p.ExcelColumn.Length)
                   .ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                // Status stays null when no status row matches StatusId.
                rs.Status = _postgreSQLEQQDB.tQQStatuses.Where(a => a.StatusId == rs.StatusId).Select(a => a.StatusDescription).FirstOrDefault();

                // Controlling tables keep the order of the loaded collection. Dependent tables are
                // sorted by OrderIndex, because each one is related only to the tables that come
                // before it.
                var ViewControllingTablesNeedShowOnCreateView = entity.tQQSQLViewTables.Where(s => s.IsControllingTable == true).AsEnumerable();
                rs.ViewControllingTableList = ViewControllingTablesNeedShowOnCreateView.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                var ViewDependentTablesNeedShow = entity.tQQSQLViewTables.Where(s => s.IsControllingTable == false).OrderBy(a => a.OrderIndex).AsEnumerable();
                rs.ViewDependentTableList =
                    ViewDependentTablesNeedShow.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                // Both lists grow together, one entry per table handled so far. relatingTableName
                // keeps each name wrapped as N'name', and relatingAlias keeps the alias at the
                // same position.
                List<string> relatingTableName = new List<string>();
                List<string> relatingAlias = new List<string>();
                // Controlling tables get their TableName from tQQTables and become the first
                // relating tables. A controlling table whose TableId has no row is left out of
                // both lists.
                for (int i = 0; i < rs.ViewControllingTableList.Count; i++)
                {
                    int reId = rs.ViewControllingTableList[i].TableId;
                    var table = _postgreSQLEQQDB.tQQTables.FirstOrDefault(s => s.TableId == reId);

                    if (table != null)
                    {
                        rs.ViewControllingTableList[i].TableName = table.TableName;
                        // For example, table "orders" is stored as "N'orders'". Later string.Join
                        // gives "N'orders',N'customers'" for two tables.
                        relatingTableName.Add("N'" + rs.ViewControllingTableList[i].TableName + "'");
                        relatingAlias.Add(rs.ViewControllingTableList[i].TableAlias);
                    }

                }

                // Each dependent table is searched for foreign-key relationships against every
                // table handled before it, and then added to the relating lists so later dependent
                // tables can join to it.
                for (int j = 0; j < rs.ViewDependentTableList.Count; j++)
                {
                    int reId = rs.ViewDependentTableList[j].TableId;
                    var table = _postgreSQLEQQDB.tQQTables.FirstOrDefault(s => s.TableId == reId);
                    if (table != null)
                    {
                        rs.ViewDependentTableList[j].TableName = table.TableName;

                        var targetTable = "N'" + rs.ViewDependentTableList[j].TableName + "'";
                        var targetAlias = rs.ViewDependentTableList[j].TableAlias;

                        if (database1 != null)
                        {
                            // The database function receives the database name, the target table
                            // and alias, and the comma-joined relating names and aliases. The rows
                            // it returns become this table's OnClauses.
                            string query = "SELECT * FROM public.\"fQQSearchingFKRelationShip\"(@DatabaseName, @targetTable, @targetAlias, @relatingTables, @relatingAliases)";
                            NpgsqlParameter[] param =
                                {
                                   new NpgsqlParameter
                                   {
                                     ParameterName="@DatabaseName",
                                     Value = database1.Database,
                                     Direction = ParameterDirection.Input
                                   },
                                   new NpgsqlParameter
                                   {
                                     ParameterName="@targetTable",
                                     Value = targetTable,
                                     Direction = ParameterDirection.Input
                                   },
                                   new NpgsqlParameter
                                   {
                                     ParameterName="@targetAlias",
                                     Value = targetAlias,
                                     Direction = ParameterDirection.Input
                                   },
                                   new NpgsqlParameter
                                   {
                                     ParameterName="@relatingTables",
                                     Value = string.Join(",", relatingTableName),
                                     Direction = ParameterDirection.Input
                                   },
                                   new NpgsqlParameter
                                   {
                                     ParameterName="@relatingAliases",
                                     Value = string.Join(",", relatingAlias),
                                     Direction = ParameterDirection.Input
                                   }                               
                                };

                            // If database1 is null, this call is skipped and OnClauses keeps
                            // whatever the mapping gave it.
                            var onClauseNeedShow = _executor.ExecuteRawQuery<GetOnClauseRelationshipViewModel>(query, param);
                            rs.ViewDependentTableList[j].OnClauses = onClauseNeedShow;
                        }
                    }

                    // Unlike the controlling loop, a dependent table is added even when its
                    // TableId has no row. In that case it uses the mapped TableName, and a null
                    // name becomes "N''".
                    relatingTableName.Add("N'" + rs.ViewDependentTableList[j].TableName + "'");
                    relatingAlias.Add(rs.ViewDependentTableList[j].TableAlias);
                    // Each join column gets the aliases and table names of its left and right view
                    // tables, its left and right column names, and its join type description. Each
                    // comes from a separate lookup, and any id with no match leaves that field as
                    // mapped.
                    for (int i = 0; i < rs.ViewDependentTableList[j].JoinColumn.Count; i++)
                    {
                        int leftTableId = rs.ViewDependentTableList[j].JoinColumn[i].LeftViewTableId;
                        var leftTable = _postgreSQLEQQDB.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == leftTableId);
                        if (leftTable != null)
                        {
                            rs.ViewDependentTableList[j].JoinColumn[i].LeftTableAlias = leftTable.TableAlias;
                            // This reads the tQQTable navigation of the view-table row, which must
                            // be set when the row exists.
                            rs.ViewDependentTableList[j].JoinColumn[i].LeftTableName = leftTable.tQQTable.TableName;
                        }

                        int rightTableId = rs.ViewDependentTableList[j].JoinColumn[i].RightViewTableId;
                        var rightTable = _postgreSQLEQQDB.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == rightTableId);
                        if (rightTable != null)
                        {
                            rs.ViewDependentTableList[j].JoinColumn[i].RightTableAlias = rightTable.TableAlias;
                            rs.ViewDependentTableList[j].JoinColumn[i].RightTableName = rightTable.tQQTable.TableName;
                        }

                        int leftColumnId = rs.ViewDependentTableList[j].JoinColumn[i].LeftTableColumnId;
                        var leftColumn = _postgreSQLEQQDB.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == leftColumnId);
                        if (leftColumn != null)
                        {
                            rs.ViewDependentTableList[j].JoinColumn[i].LeftColumnName = leftColumn.ColumnName;
                        }

                        int rightColumnId = rs.ViewDependentTableList[j].JoinColumn[i].RightTableColumnId;
                        var rightColumn = _postgreSQLEQQDB.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == rightColumnId);
                        if (rightColumn != null)
                        {
                            rs.ViewDependentTableList[j].JoinColumn[i].RightColumnName = rightColumn.ColumnName;
                        }

                        int joinTypeId = rs.ViewDependentTableList[j].JoinColumn[i].JoinTypeId;
                        var jointType = _postgreSQLEQQDB.tQQJoinTypes.FirstOrDefault(s => s.JoinTypeId == joinTypeId);
                        if (jointType != null)
                        {
                            rs.ViewDependentTableList[j].JoinColumn[i].JoinType = jointType.JoinTypeDescription;
                        }
                    }
                }

                // Each selected column gets its table alias, its column name, its data type and,
                // when it has a function, one parameter binding per function parameter.
                for (int i = 0; i < rs.ViewSelectedColumnsList.Count; i++)
                {
                    int viewTableId = rs.ViewSelectedColumnsList[i].SQLViewTableId;
                    var viewTable = _postgreSQLEQQDB.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == viewTableId);
                    if (viewTable != null)
                    {
                        rs.ViewSelectedColumnsList[i].TableAlias = viewTable.TableAlias;
                    }

                    int columnId = rs.ViewSelectedColumnsList[i].TableColumnId;
                    var columnName = _postgreSQLEQQDB.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == columnId);
                    if (columnName != null)
                    {
                        rs.ViewSelectedColumnsList[i].ColumnName = columnName.ColumnName;
                        rs.ViewSelectedColumnsList[i].IsDataType = columnName.ISDataType;
                    }

                    // When HasFunction is true, FunctionId must have a value, or reading Value
                    // throws.
                    if (rs.ViewSelectedColumnsList[i].HasFunction)
                    {
                        var view = rs.ViewSelectedColumnsList[i];
                        // view is the same list entry, so the assignments below change rs
                        // directly.
                        int functionId = view.FunctionId.Value;
                        int viewId = view.SQLViewId;
                        int viewColumnId = view.SQLViewColumnId;

                        var functionEntity = _postgreSQLEQQDB.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters).FirstOrDefault(f => f.FunctionId == functionId);
                        List<int> categoryEntityIDs = _postgreSQLEQQDB.tQQSQLFunctionCatTags.Where(c => c.FunctionId == functionId).Select(c => c.FunctionCategoryId).ToList();

                        // The stored argument mapping is found by view id and view column id. If
                        // none exists, a log line is written and this column keeps no parameter
                        // bindings or category ids.
                        var tuple = _postgreSQLEQQDB.tQQSQLFunctionRelations.FirstOrDefault(fr => fr.SQLViewId == viewId && fr.SQLViewColumnId == viewColumnId);

                        if (tuple == null)
                        {
                            Utility.LogInformation($"Missing function relation for ViewId: {viewId}, ColumnId: {viewColumnId}, FunctionId: {functionId}");
                            continue;
                        }

                        // ArgsJson is parsed into a node whose Args are matched to the function's
                        // declared parameters by ParameterOrder.
                        var funcRef = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(tuple.ArgsJson);

                        // One binding is added per declared parameter, in the order the parameters
                        // are loaded. Every parameter needs an arg with the same ParameterOrder,
                        // or paramFuncView is null and the next line throws.
                        foreach (var param in functionEntity.tQQSQLFunctionParameters)
                        {
                            var paramFuncView = funcRef.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);

                            // A constant parameter clears the table and column fields and keeps
                            // ConstantValue. Any other type keeps the column reference and data
                            // type and sets ConstantValue to null. For example, ParameterType
                            // "Constant" with value "5" gives SQLViewTableId 0, ColumnName "",
                            // ConstantValue "5".
                            bool isConstant = paramFuncView.ParameterType == "Constant";
                            // This assigns the same list on every pass, so a function with no
                            // parameters leaves FunctionCategoryIds as mapped here. The conditions
                            // loop sets it before its parameter loop instead.
                            view.FunctionCategoryIds = categoryEntityIDs;
                            view.FunctionParamInfos.Add(new FunctionParamViewBindingModel
                            {
                                SQLViewTableId = isConstant ? 0 : paramFuncView.SQLViewTableId,
                                TableColumnID = isConstant ? 0 : paramFuncView.TableColumnID,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : paramFuncView.ColumnName,
                                ParameterType = paramFuncView.ParameterType,
                                TableAlias = isConstant ? string.Empty : paramFuncView.TableAlias,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? paramFuncView.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });
                        }
                    }
                }

                // Conditions are filled the same way as selected columns. In addition, each one
                // gets the Label of its condition type.
                for (int i = 0; i < rs.ViewConditionsList.Count; i++)
                {
                    int columnId = rs.ViewConditionsList[i].TableColumnId;
                    var column = _postgreSQLEQQDB.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == columnId);
                    if (column != null)
                    {
                        rs.ViewConditionsList[i].ColumnName = column.ColumnName;
                        rs.ViewConditionsList[i].IsDataType = column.ISDataType;
                    }

                    int viewTableId = rs.ViewConditionsList[i].SQLViewTableId;
                    var viewTable = _postgreSQLEQQDB.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == viewTableId);
                    if (viewTable != null)
                    {
                        rs.ViewConditionsList[i].TableAlias = viewTable.TableAlias;
                    }

                    int conditionTypeId = rs.ViewConditionsList[i].ConditionTypeId;
                    var conditionType = _postgreSQLEQQDB.tQQConditionTypes.FirstOrDefault(s => s.ConditionTypeId == conditionTypeId);
                    if (conditionType != null)
                    {
                        rs.ViewConditionsList[i].ConditionType = conditionType.Label;
                    }

                    if (rs.ViewConditionsList[i].HasFunction)
                    {
                        var view = rs.ViewConditionsList[i];
                        // As with columns, HasFunction requires FunctionId to have a value.
                        int functionId = view.FunctionId.Value;
                        int viewId = view.SQLViewId;
                        int viewConditionId = view.SQLViewConditionId;

                        var functionEntity = _postgreSQLEQQDB.tQQSQLFunctions.Include(f => f.tQQSQLFunctionParameters).FirstOrDefault(f => f.FunctionId == functionId);

                        // For conditions, the argument mapping is matched on SQLViewConditionId
                        // instead of SQLViewColumnId.
                        var tuple = _postgreSQLEQQDB.tQQSQLFunctionRelations.FirstOrDefault(fr => fr.SQLViewId == viewId && fr.SQLViewConditionId == viewConditionId);

                        if (tuple == null)
                        {
                            Utility.LogInformation($"Missing function relation for ViewId: {viewId}, ConditionId: {viewConditionId}, FunctionId: {functionId}");
                            continue;
                        }

                        var funcRef = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(tuple.ArgsJson);
                        List<int> categoryEntityIDs = _postgreSQLEQQDB.tQQSQLFunctionCatTags.Where(c => c.FunctionId == functionId).Select(c => c.FunctionCategoryId).ToList();
                        view.FunctionCategoryIds = categoryEntityIDs;

                        foreach (var param in functionEntity.tQQSQLFunctionParameters)
                        {
                            // The same rules hold as for columns: every declared parameter order
                            // must have a matching arg, and a constant parameter keeps only its
                            // value.
                            var paramFuncView = funcRef.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            bool isConstant = paramFuncView.ParameterType == "Constant";
                            view.FunctionParamInfos.Add(new FunctionParamViewBindingModel
                            {
                                SQLViewTableId = isConstant ? 0 : paramFuncView.SQLViewTableId,
                                TableColumnID = isConstant ? 0 : paramFuncView.TableColumnID,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : paramFuncView.ColumnName,
                                ParameterType = paramFuncView.ParameterType,
                                TableAlias = isConstant ? string.Empty : paramFuncView.TableAlias,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? paramFuncView.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });

                        }
                    }
                }

                // Without the database row, DatabaseTablesList and ViewSelectedTablesList stay as
                // the mapping left them.
                if (database1 != null)
                {
                    // The database function returns the list of tables in the named database. It
                    // fills DatabaseTablesList.
                    string query1 = "SELECT * FROM public.\"fQQGetListOfTables\"(@DatabaseName)";
                    NpgsqlParameter[] param =
                        {
                           new NpgsqlParameter
                           {
                             ParameterName="@DatabaseName",
                             Value = database1.Database,
                             Direction = ParameterDirection.Input
                           }

                        };

                    var DatabasesTableResult = _executor.ExecuteRawQuery<GetViewDatabaseTableListViewModel>(query1, param);
                    rs.DatabaseTablesList = DatabasesTableResult;

                    // The same query text is reused for every view table, with a new parameter
                    // array for each call. The function takes the table name first and the
                    // database name second.
                    string query2 = "SELECT * FROM public.\"fQQGetColumnsOfTable\"(@tableName, @DatabaseName)";
                    // Controlling tables are added first, then dependent tables.
                    // ViewSelectedTablesList therefore follows the same order as the two table
                    // lists.
                    for (int i = 0; i < rs.ViewControllingTableList.Count; i++)
                    {
                        GetViewSelectedTableListViewModel selectedTable = new GetViewSelectedTableListViewModel()
                        {
                            Table = rs.ViewControllingTableList[i].TableName,
                            SQLViewTableId = rs.ViewControllingTableList[i].SQLViewTableId,
                            TableAlias = rs.ViewControllingTableList[i].TableAlias
                        };
                        NpgsqlParameter[] param2 =
                        {
                           new NpgsqlParameter
                           {
                             ParameterName="@DatabaseName",
                             Value = database1.Database,
                             Direction = ParameterDirection.Input
                           },

                           new NpgsqlParameter
                           {
                             ParameterName="@tableName",
                             Value = selectedTable.Table,
                             Direction = ParameterDirection.Input
                           },
                        };

                        var DatabaseColumnResult = _executor.ExecuteRawQuery<GetViewSelectedTableColumnListViewModel>(query2, param2);
                        // The next line reads the new entry back by index i. This finds the table
                        // just added only if ViewSelectedTablesList had no entries before the
                        // loop.
                        rs.ViewSelectedTablesList.Add(selectedTable);
                        rs.ViewSelectedTablesList[i].Columns = DatabaseColumnResult;
                    }

                    for (int i = 0; i < rs.ViewDependentTableList.Count; i++)
                    {
                        GetViewSelectedTableListViewModel selectedTable = new GetViewSelectedTableListViewModel()
                        {
                            Table = rs.ViewDependentTableList[i].TableName,
                            SQLViewTableId = rs.ViewDependentTableList[i].SQLViewTableId,
                            TableAlias = rs.ViewDependentTableList[i].TableAlias
                        };
                        NpgsqlParameter[] param2 =
                        {
                           new NpgsqlParameter
                           {
                             ParameterName="@DatabaseName",
                             Value = database1.Database,
                             Direction = ParameterDirection.Input
                           },

                           new NpgsqlParameter
                           {
                             ParameterName="@tableName",
                             Value = selectedTable.Table,
                             Direction = ParameterDirection.Input
                           },
                        };

                        var DatabaseColumnResult = _executor.ExecuteRawQuery<GetViewSelectedTableColumnListViewModel>(query2, param2);
                        rs.ViewSelectedTablesList.Add(selectedTable);
                        // Here Columns is set on the new object directly, so this loop does not
                        // depend on list positions.
                        selectedTable.Columns = DatabaseColumnResult;
                    }
                }

                // Stored query rows are matched when their FromObjectName equals the view's
                // SQLName. Their mapped models become QueryUsingViewList.
                var queriesUsingViewEntityNeedShow = _postgreSQLEQQDB.tQQSQLExecs.Where(a => a.FromObjectName.Equals(rs.SQLName)).AsEnumerable();

                rs.QueryUsingViewList = queriesUsingViewEntityNeedShow.Select(f => Mapper.Map<GetQueryUsingViewViewModel>(f)).ToList();

                // Each query's status text is looked up on its own and stays null when no status
                // row matches.
                foreach (var item in rs.QueryUsingViewList)
                {
                    item.Status = _postgreSQLEQQDB.tQQStatuses.Where(a => a.StatusId == item.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                }
                // The model is returned while the context is still open. The using block disposes
                // the context right after.
                return rs;
            }
        }
    }
}
