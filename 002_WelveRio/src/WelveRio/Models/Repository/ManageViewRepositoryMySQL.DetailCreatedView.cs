/*
 * Builds the full detail model for one saved SQL view. It first checks that the user exists and is
 * not locked out, and that the database is active. It then maps the stored view and fills in its
 * tables, join columns, selected columns, conditions and function parameter bindings with lookups
 * against the same context. Where the database record is found, it calls MySQL stored procedures
 * to get foreign-key join suggestions, the database's table list and each view table's columns. It
 * ends by listing the saved queries whose FromObjectName equals the view's SQL name, each with its
 * status.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.DataControllerModels;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns the detail model for the view with SQLViewId id, using model.DatabaseId as the
        /// database whose schema is read and userId as the requesting user; throws a plain
        /// Exception when the user, the database or the view is not found.
        /// </summary>
        private GetCreatedViewDetailViewModel GetDetailCreatedViewMySQL(int id, CommonEQQRequestModel model, string userId)
        {
            // One context serves every lookup below and is disposed when the method returns, so no
            // entity loaded here should be used after that.
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // A user counts as usable only when the Id matches and LockoutEnabled is false; a
                // locked-out account is treated the same as an unknown one.
                tqqaspnetuser User = context.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (User == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // Only an active database passes this check; the error is raised before any view
                // data is read.
                tqqdatabase Database = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();

                if (Database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                //perform query to get the tqqSQL tqqTable
                tqqsqlview View = context.tqqsqlviews.Include("tQQSQLViewColumns").Include("tQQSQLViewConditions").Include("tQQSQLViewJoinColumns").Include("tQQSQLViewTables").Where(s => s.SQLViewId == id).FirstOrDefault();

                //check if tqqSQL exists
                if (View == null)
                {
                    // Raised when no view row has this id; the message reads "View is not found.".
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Queries the same DatabaseId again without the IsActive filter; its Database
                // value names the schema passed to every stored procedure below.
                tqqdatabase DatabaseExec = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();

                //map tqqnew domain to view model
                GetCreatedViewDetailViewModel rs = Mapper.Map<GetCreatedViewDetailViewModel>(View);

                //sort view selected columns list
                rs.ViewSelectedColumnsList = rs.ViewSelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();

                // status
                rs.Status = context.tqqstatus.Where(a => a.StatusId == rs.StatusId).Select(a => a.StatusDescription).FirstOrDefault();

                //sort controlling table list
                rs.ViewControllingTableList = View.tqqsqlviewtables.Where(s => s.IsControllingTable == true).AsEnumerable().Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                //sort dependent table list
                rs.ViewDependentTableList = View.tqqsqlviewtables.Where(s => s.IsControllingTable == false).OrderBy(a => a.OrderIndex).AsEnumerable().Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                // sp and parms are reused for each stored procedure call, so each call sets both
                // before executing.
                string sp;

                MySqlParameter[] parms;

                // These two lists grow in step, one quoted name and one alias per table, and are
                // passed joined by commas to the foreign-key search.
                List<string> controllingTableNames = new List<string>();
                List<string> relatedTableAliases = new List<string>();

                //locate string table name for controlling table id
                for (int i = 0; i < rs.ViewControllingTableList.Count; i++)
                {
                    // Fills in TableName for each controlling table; a table id with no matching
                    // row leaves the name unset and keeps that table out of the relating lists.
                    int tableId = rs.ViewControllingTableList[i].TableId;

                    tqqtable tTable = context.tqqtables.Where(s => s.TableId == tableId).FirstOrDefault();

                    if (tTable != null)
                    {
                        rs.ViewControllingTableList[i].TableName = tTable.TableName;

                        // Each name is wrapped as an N-prefixed quoted literal. For example,
                        // orders becomes N'orders', and two tables join to "N'orders',N'items'".
                        controllingTableNames.Add("N'" + rs.ViewControllingTableList[i].TableName + "'");
                        relatedTableAliases.Add(rs.ViewControllingTableList[i].TableAlias);
                    }
                }

                // Receives the relationship rows returned for each dependent table in turn.
                List<GetOnClauseRelationshipViewModel> onClauses;

                //locate directly related tables
                for (int i = 0; i < rs.ViewDependentTableList.Count; i++)
                {
                    // Dependent tables are visited in OrderIndex order, which controls which
                    // tables each one is searched against.
                    int tableId = rs.ViewDependentTableList[i].TableId;

                    tqqtable tTable = context.tqqtables.Where(s => s.TableId == tableId).FirstOrDefault();

                    if (tTable != null)
                    {

                        rs.ViewDependentTableList[i].TableName = tTable.TableName;

                        // Same quoting as for controlling tables, so the target matches the format
                        // of the relating list.
                        string newTableName = "N'" + rs.ViewDependentTableList[i].TableName + "'";

                        string newTableAlias = rs.ViewDependentTableList[i].TableAlias;

                        // Without a database record no join suggestions are fetched, and OnClauses
                        // keeps whatever the mapping gave it.
                        if (DatabaseExec != null)
                        {
                            // Passes the schema, the target table and alias, and the comma-joined
                            // names and aliases of all tables placed so far.
                            sp = "call pQQSearchingFKRelationShip (@DatabaseName, @targetTable, @targetAlias, @relatingTables, @relatingAliases)";

                            parms = new MySqlParameter[]
                            {
                                new MySqlParameter { ParameterName = "@DatabaseName", Value = DatabaseExec.Database, Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter { ParameterName = "@targetTable", Value = newTableName, Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter { ParameterName = "@targetAlias", Value = newTableAlias, Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter { ParameterName = "@relatingTables", Value = string.Join(",", controllingTableNames), Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter { ParameterName = "@relatingAliases", Value = string.Join(",", relatedTableAliases), Direction = System.Data.ParameterDirection.Input }
                            };

                            // The rows returned by the procedure become this dependent table's
                            // OnClauses.
                            onClauses = _executor.ExecuteStoredProcedure<GetOnClauseRelationshipViewModel>(sp, parms);

                            rs.ViewDependentTableList[i].OnClauses = onClauses;
                        }
                    }

                    // Appending after the search means each later dependent table is searched
                    // against the controlling tables plus all earlier dependents. With controlling
                    // A and dependents B then C, B is searched against A, and C against A and B.
                    controllingTableNames.Add("N'" + rs.ViewDependentTableList[i].TableName + "'");
                    relatedTableAliases.Add(rs.ViewDependentTableList[i].TableAlias);

                    // Resolves each join column's ids into readable fields; any id with no match
                    // leaves that field as the mapping left it.
                    for (int j = 0; j < rs.ViewDependentTableList[i].JoinColumn.Count; j++)
                    {
                        int leftTableId = rs.ViewDependentTableList[i].JoinColumn[j].LeftViewTableId;
                        tqqsqlviewtable leftViewTable = context.tqqsqlviewtables.Where(s => s.SQLViewTableId == leftTableId).FirstOrDefault();

                        if (leftViewTable != null)
                        {
                            rs.ViewDependentTableList[i].JoinColumn[j].LeftTableAlias = leftViewTable.TableAlias;
                            // The table name comes through the view table's tqqtable navigation,
                            // while the alias is read from the view table row itself.
                            rs.ViewDependentTableList[i].JoinColumn[j].LeftTableName = leftViewTable.tqqtable.TableName;
                        }

                        int rightTableId = rs.ViewDependentTableList[i].JoinColumn[j].RightViewTableId;
                        tqqsqlviewtable rightViewTable = context.tqqsqlviewtables.Where(s => s.SQLViewTableId == rightTableId).FirstOrDefault();

                        if (rightViewTable != null)
                        {
                            rs.ViewDependentTableList[i].JoinColumn[j].RightTableAlias = rightViewTable.TableAlias;
                            rs.ViewDependentTableList[i].JoinColumn[j].RightTableName = rightViewTable.tqqtable.TableName;
                        }

                        // Column ids point at tqqtablecolumns rows, not at view tables, so they
                        // are looked up separately from the aliases.
                        int leftColumnId = rs.ViewDependentTableList[i].JoinColumn[j].LeftTableColumnId;
                        tqqtablecolumn leftColumn = context.tqqtablecolumns.Where(s => s.TableColumnId == leftColumnId).FirstOrDefault();

                        if (leftColumn != null)
                        {
                            rs.ViewDependentTableList[i].JoinColumn[j].LeftColumnName = leftColumn.ColumnName;
                        }

                        int rightColumnId = rs.ViewDependentTableList[i].JoinColumn[j].RightTableColumnId;
                        tqqtablecolumn rightColumn = context.tqqtablecolumns.Where(s => s.TableColumnId == rightColumnId).FirstOrDefault();

                        if (rightColumn != null)
                        {
                            rs.ViewDependentTableList[i].JoinColumn[j].RightColumnName = rightColumn.ColumnName;
                        }

                        // Stores the join type's description text in place of its id.
                        int joinTypeId = rs.ViewDependentTableList[i].JoinColumn[j].JoinTypeId;
                        tqqjointype joinType = context.tqqjointypes.Where(s => s.JoinTypeId == joinTypeId).FirstOrDefault();

                        if (joinType != null)
                        {
                            rs.ViewDependentTableList[i].JoinColumn[j].JoinType = joinType.JoinTypeDescription;
                        }
                    }
                }

                //get table and columns name for selected
                for (int i = 0; i < rs.ViewSelectedColumnsList.Count; i++)
                {
                    // Selected columns are handled in the order set by the Excel column sort
                    // above.
                    int viewTableId = rs.ViewSelectedColumnsList[i].SQLViewTableId;
                    tqqsqlviewtable viewTable = context.tqqsqlviewtables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTable != null)
                    {
                        rs.ViewSelectedColumnsList[i].TableAlias = viewTable.TableAlias;
                    }

                    int columnId = rs.ViewSelectedColumnsList[i].TableColumnId;
                    // Besides the name, the column's ISDataType is copied so the client knows the
                    // column's data type.
                    tqqtablecolumn column = context.tqqtablecolumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (column != null)
                    {
                        rs.ViewSelectedColumnsList[i].ColumnName = column.ColumnName;
                        rs.ViewSelectedColumnsList[i].IsDataType = column.ISDataType;
                    }

                    // fetch function usages
                    if (rs.ViewSelectedColumnsList[i].HasFunction)
                    {
                        // fn is the same list element, so the additions below change rs directly.
                        var fn = rs.ViewSelectedColumnsList[i];
                        // FunctionId is nullable; it is read only inside the HasFunction branch.
                        int functionId = fn.FunctionId.Value;
                        int viewId = fn.SQLViewId;
                        int viewColumnId = fn.SQLViewColumnId;

                        tqqsqlfunction detailFunc = context.tqqsqlfunctions
                            .Include(f => f.tqqsqlfunctionparameters)
                            .FirstOrDefault(f => f.FunctionId == functionId);

                        // Collects every category id tagged on this function.
                        List<int> functionCategoryIds = context.tqqsqlfunctioncattags
                                    .Where(c => c.FunctionId == functionId)
                                    .Select(c => c.FunctionCategoryId)
                                    .ToList();

                        // The relation row for a selected column is keyed by view id and view
                        // column id; conditions use the condition id instead.
                        tqqsqlfunctionrelation relation = context.tqqsqlfunctionrelations
                            .FirstOrDefault(fr => fr.SQLViewId == viewId && fr.SQLViewColumnId == viewColumnId);

                        if (relation == null)
                        {
                            Utility.LogInformation($"Missing function relation for ViewId: {viewId}, ColumnId: {viewColumnId}, FunctionId: {functionId}");
                            // Skips only the function bindings for this column; its alias, name
                            // and data type were already set above.
                            continue;
                        }

                        // ArgsJson holds the arguments the user chose for this use of the
                        // function; they are matched to the function's parameters by
                        // ParameterOrder.
                        var fnArgs = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(relation.ArgsJson);

                        // One binding is added per function parameter that has a matching
                        // argument, in the order the parameters are enumerated; parameters with no
                        // argument are left out.
                        foreach (var param in detailFunc.tqqsqlfunctionparameters)
                        {
                            var pInfo = fnArgs.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            if (pInfo == null)
                            {
                                continue;
                            }
                            // The type check is an exact, case-sensitive comparison with
                            // "Constant".
                            var isConstant = pInfo.ParameterType == "Constant";

                            // Assigned inside the loop, so it is set only when at least one
                            // parameter matches an argument. A column whose function has no
                            // matching arguments keeps the FunctionCategoryIds the mapping gave
                            // it.
                            fn.FunctionCategoryIds = functionCategoryIds;
                            // A constant binding has zero ids, empty name, alias and data type,
                            // and carries ConstantValue. A column binding carries the argument's
                            // table and column and the parameter's DataType, with ConstantValue
                            // null.
                            fn.FunctionParamInfos.Add(new FunctionParamViewBindingModel
                            {
                                SQLViewTableId = isConstant ? 0 : pInfo.SQLViewTableId,
                                TableColumnID = isConstant ? 0 : pInfo.TableColumnID,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : pInfo.ColumnName,
                                ParameterType = pInfo.ParameterType,
                                TableAlias = isConstant ? string.Empty : pInfo.TableAlias,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? pInfo.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });
                        }
                    }
                }

                // Process view conditions
                for (int i = 0; i < rs.ViewConditionsList.Count; i++)
                {
                    // Conditions get the same column, alias and data type resolution as selected
                    // columns.
                    int columnId = rs.ViewConditionsList[i].TableColumnId;
                    tqqtablecolumn column = context.tqqtablecolumns
                                                .Where(s => s.TableColumnId == columnId)
                                                .FirstOrDefault();
                    if (column != null)
                    {
                        rs.ViewConditionsList[i].ColumnName = column.ColumnName;
                        rs.ViewConditionsList[i].IsDataType = column.ISDataType;
                    }

                    int viewTableId = rs.ViewConditionsList[i].SQLViewTableId;
                    tqqsqlviewtable viewTable = context.tqqsqlviewtables
                                                .Where(s => s.SQLViewTableId == viewTableId)
                                                .FirstOrDefault();
                    if (viewTable != null)
                    {
                        rs.ViewConditionsList[i].TableAlias = viewTable.TableAlias;
                    }

                    // Stores the condition type's Label in place of its id.
                    int conditionTypeId = rs.ViewConditionsList[i].ConditionTypeId;
                    tqqconditiontype conditionType = context.tqqconditiontypes
                                                    .Where(s => s.ConditionTypeId == conditionTypeId)
                                                    .FirstOrDefault();
                    if (conditionType != null)
                    {
                        rs.ViewConditionsList[i].ConditionType = conditionType.Label;
                    }

                    // fetch function‑based conditions
                    if (rs.ViewConditionsList[i].HasFunction)
                    {
                        // fn refers to the condition in rs, so bindings added here appear in the
                        // result.
                        var fn = rs.ViewConditionsList[i];
                        int functionId = fn.FunctionId.Value;
                        int viewId = fn.SQLViewId;
                        // Function arguments for a condition are keyed by SQLViewConditionId
                        // rather than by a view column id.
                        int viewConditionId = fn.SQLViewConditionId;

                        tqqsqlfunction detailFunc = context.tqqsqlfunctions
                            .Include(f => f.tqqsqlfunctionparameters)
                            .FirstOrDefault(f => f.FunctionId == functionId);

                        tqqsqlfunctionrelation relation = context.tqqsqlfunctionrelations
                            .FirstOrDefault(fr => fr.SQLViewId == viewId && fr.SQLViewConditionId == viewConditionId);

                        if (relation == null)
                        {
                            Utility.LogInformation($"Missing function relation for ViewId: {viewId}, ConditionId: {viewConditionId}, FunctionId: {functionId}");
                            // Skips only this condition's function bindings and category ids; the
                            // fields set above remain.
                            continue;
                        }

                        var fnArgs = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(relation.ArgsJson);

                        List<int> functionCategoryIds = context.tqqsqlfunctioncattags
                                    .Where(c => c.FunctionId == functionId)
                                    .Select(c => c.FunctionCategoryId)
                                    .ToList();

                        // Unlike the selected-column branch, category ids are set before the
                        // parameter loop, so they are present even when no argument matches.
                        fn.FunctionCategoryIds = functionCategoryIds;

                        foreach (var param in detailFunc.tqqsqlfunctionparameters)
                        {
                            // Arguments are matched to parameters by ParameterOrder; an argument
                            // whose order has no parameter is ignored.
                            var pInfo = fnArgs.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            if (pInfo == null)
                            {
                                continue;
                            }
                            // Same exact "Constant" check as for selected columns.
                            var isConstant = pInfo.ParameterType == "Constant";

                            // Bindings are built the same way as for selected columns.
                            fn.FunctionParamInfos.Add(new FunctionParamViewBindingModel
                            {
                                SQLViewTableId = isConstant ? 0 : pInfo.SQLViewTableId,
                                TableColumnID = isConstant ? 0 : pInfo.TableColumnID,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : pInfo.ColumnName,
                                ParameterType = pInfo.ParameterType,
                                TableAlias = isConstant ? string.Empty : pInfo.TableAlias,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? pInfo.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });
                        }
                    }
                }

                // Schema data is loaded only when the database record was found; otherwise
                // DatabaseTablesList and ViewSelectedTablesList keep their mapped values.
                if (DatabaseExec != null)
                {
                    sp = "call pQQGetListOfTables (@DatabaseName)";

                    parms = new MySqlParameter[]
                        {
                            new MySqlParameter { ParameterName = "@DatabaseName", Value = DatabaseExec.Database, Direction = System.Data.ParameterDirection.Input }
                        };

                    // Holds every table the procedure lists for the schema, shown whether or not
                    // the view uses it.
                    List<GetViewDatabaseTableListViewModel> listTables = _executor.ExecuteStoredProcedure<GetViewDatabaseTableListViewModel>(sp, parms);
                    rs.DatabaseTablesList = listTables;

                    // Locate columns for controlling tables
                    sp = "call pQQGetColumnsOfTable (@tableName, @DatabaseName)";

                    // Controlling tables are added before dependent tables, so
                    // ViewSelectedTablesList follows that order.
                    for (int i = 0; i < rs.ViewControllingTableList.Count; i++)
                    {
                        // Uses the TableName resolved earlier; a controlling table whose name was
                        // not found passes an unset name to the procedure.
                        GetViewSelectedTableListViewModel selected = new GetViewSelectedTableListViewModel
                        {
                            Table = rs.ViewControllingTableList[i].TableName,
                            SQLViewTableId = rs.ViewControllingTableList[i].SQLViewTableId,
                            TableAlias = rs.ViewControllingTableList[i].TableAlias
                        };

                        // Parameters are matched by name, so the array order differs from the call
                        // text without effect.
                        parms = new MySqlParameter[]
                        {
                            new MySqlParameter { ParameterName = "@DatabaseName", Value = DatabaseExec.Database, Direction = System.Data.ParameterDirection.Input },
                            new MySqlParameter { ParameterName = "@tableName", Value = selected.Table, Direction = System.Data.ParameterDirection.Input }
                        };

                        List<GetViewSelectedTableColumnListViewModel> listColumns = _executor.ExecuteStoredProcedure<GetViewSelectedTableColumnListViewModel>(sp, parms);

                        rs.ViewSelectedTablesList.Add(selected);
                        // Sets Columns through the list entry at index i, which is this selected
                        // object only if the list was empty before the loop.
                        rs.ViewSelectedTablesList[i].Columns = listColumns;
                    }

                    // Locate columns for dependent tables
                    for (int i = 0; i < rs.ViewDependentTableList.Count; i++)
                    {
                        // Same column lookup for each dependent table, using the name resolved in
                        // the dependency loop.
                        GetViewSelectedTableListViewModel selected = new GetViewSelectedTableListViewModel
                        {
                            Table = rs.ViewDependentTableList[i].TableName,
                            SQLViewTableId = rs.ViewDependentTableList[i].SQLViewTableId,
                            TableAlias = rs.ViewDependentTableList[i].TableAlias
                        };

                        parms = new MySqlParameter[]
                        {
                            new MySqlParameter { ParameterName = "@DatabaseName", Value = DatabaseExec.Database, Direction = System.Data.ParameterDirection.Input },
                            new MySqlParameter { ParameterName = "@tableName", Value = selected.Table, Direction = System.Data.ParameterDirection.Input }
                        };

                        // One procedure call per dependent table, in OrderIndex order.
                        List<GetViewSelectedTableColumnListViewModel> listColumns = _executor.ExecuteStoredProcedure<GetViewSelectedTableColumnListViewModel>(sp, parms);

                        rs.ViewSelectedTablesList.Add(selected);
                        // selected is the same object just added, so setting Columns here updates
                        // the list entry.
                        selected.Columns = listColumns;
                    }
                }

                // query that are using view
                IEnumerable<tqqsqlexec> sqlList = context.tqqsqlexecs.Where(a => a.FromObjectName.Equals(rs.SQLName)).AsEnumerable();

                //map tqqnew domain to view model
                rs.QueryUsingViewList = sqlList.Select(f => Mapper.Map<GetQueryUsingViewViewModel>(f)).ToList();

                // status
                foreach (var item in rs.QueryUsingViewList)
                {
                    // One status lookup per query; a StatusId with no row leaves Status null.
                    item.Status = context.tqqstatus.Where(a => a.StatusId == item.StatusId).Select(a => a.StatusDescription).FirstOrDefault();
                }

                // Returns the model after all lookups, while the context is still open.
                return rs;
            }
        }
    }
}
