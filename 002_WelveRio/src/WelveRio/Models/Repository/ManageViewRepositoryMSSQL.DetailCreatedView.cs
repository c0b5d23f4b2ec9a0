/*
 * Builds the detail model for one saved SQL view. It first checks that the user is not locked out
 * and that the database is active, then loads the view with its columns, conditions, joins and
 * tables and maps it through AutoMapper. Names, aliases and labels are then filled in with one
 * lookup per item, all in a single context. Dependent tables are taken in OrderIndex order, and
 * each is searched for foreign-key ON clauses against the controlling tables and every dependent
 * before it. Function arguments come from JSON in a relation row, and stored procedures run
 * through _executor supply the database's tables and each view table's columns.
 */
using AutoMapper;
using WelveRio.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL: ManageViewRepositoryBase
    {

        /// <summary>
        /// get List of Tables of just saved View SQL (EQQ's SQL Server)
        /// </summary>
        private GetCreatedViewDetailViewModel GetDetailCreatedViewMSSQL(int id, CommonEQQRequestModel model, String userId)
        {
            // Every lookup below runs in this one context, including the navigation reads such as
            // leftTable.tQQTable, so they must stay inside the using block that disposes it at the
            // end.
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // The caller must be an existing user whose LockoutEnabled flag is false. Any
                // other case throws before the view is read.
                tQQAspNetUser user = (from s in context.tQQAspNetUsers
                    where s.Id == userId && !s.LockoutEnabled
                    select s).FirstOrDefault();

                if (user == null)
                {
                    // A plain Exception is thrown with no specific type, so callers can only tell
                    // these failures apart by their message text.
                    throw new Exception("User Id is not found or inactive.");
                }

                // Only a row with IsActive set counts here. An inactive or unknown DatabaseId
                // stops the method.
                tQQDatabase database = (from s in context.tQQDatabases
                    where s.DatabaseId == model.DatabaseId && s.IsActive == true
                    select s).FirstOrDefault();

                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Eager-loading the four child collections lets the mapping and the later LINQ
                // over getSQLView.tQQSQLViewTables work on loaded data. Without the Include calls
                // those collections would not be filled by this query.
                tQQSQLView getSQLView = (from s in context.tQQSQLViews.Include("tQQSQLViewColumns").Include("tQQSQLViewConditions").Include("tQQSQLViewJoinColumns").Include("tQQSQLViewTables")
                    where s.SQLViewId == id
                    select s).FirstOrDefault();

                if (getSQLView == null)
                {
                    // The lookup is by SQLViewId alone and does not check that the view belongs to
                    // model.DatabaseId.
                    throw new Exception(String.Format("{0} is not found.", "View"));
                }

                // The same DatabaseId is read again without the IsActive filter. Its Database and
                // Schema values are the arguments for every stored procedure below, and each such
                // call is guarded by a null check on it.
                tQQDatabase getSqlViewDatabaseContext = (from s in context.tQQDatabases
                    where s.DatabaseId == model.DatabaseId
                    select s).FirstOrDefault();
               

                // The AutoMapper profile has to fill ViewSelectedColumnsList, ViewConditionsList,
                // ViewSelectedTablesList, FunctionParamInfos and each table model's JoinColumn.
                // All of them are iterated or added to below without null checks.
                GetCreatedViewDetailViewModel viewDetail =
                    Mapper.Map<GetCreatedViewDetailViewModel>(getSQLView);

                // The columns are sorted like spreadsheet letters, first by length and then
                // ordinally. For example, Z, B, AA and A come out as A, B, Z, AA, because every
                // one-letter name sorts before any two-letter name.
                viewDetail.ViewSelectedColumnsList = viewDetail.ViewSelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                // Status gets the description text for StatusId, or null when no status row
                // matches.
                viewDetail.Status = (from a in context.tQQStatus where a.StatusId == viewDetail.StatusId select a.StatusDescription).FirstOrDefault();
                // Controlling tables have no orderby, so they keep the order of the loaded
                // collection.
                IEnumerable<tQQSQLViewTable> controllingTableList = from s in getSQLView.tQQSQLViewTables where s.IsControllingTable == true select s; 
                viewDetail.ViewControllingTableList = controllingTableList.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                // Dependent tables are sorted by OrderIndex. That order decides which earlier
                // tables each one is searched against for relationships.
                IEnumerable<tQQSQLViewTable> dependentTableList =
                    (from s in getSQLView.tQQSQLViewTables where s.IsControllingTable == false orderby s.OrderIndex select s).AsEnumerable();

                viewDetail.ViewDependentTableList =
                    dependentTableList.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();


                // These two lists grow as tables are resolved and are passed to the FK search as
                // @relatingTables and @relatingAliases. Their positions stay paired, so the nth
                // alias belongs to the nth table.
                List<string> cTables = new List<string>();
                List<string> cAliases = new List<string>();

                // Each controlling table gets its TableName from tQQTables. A table id with no
                // match is left out of the relating lists altogether.
                for (int x = 0; x < viewDetail.ViewControllingTableList.Count; x++)
                {
                    int cTableId = viewDetail.ViewControllingTableList[x].TableId;
                    var cTables2 = (from s in context.tQQTables
                        where s.TableId == cTableId
                        select s).FirstOrDefault();
                    if (cTables2 != null)
                    {
                        viewDetail.ViewControllingTableList[x].TableName = cTables2.TableName;
                        // Names are wrapped as N'...' literals and later joined with commas. For
                        // example, Orders and Customers become N'Orders',N'Customers', while their
                        // aliases o and c become o,c.
                        cTables.Add("N'" + viewDetail.ViewControllingTableList[x].TableName + "'");
                        cAliases.Add(viewDetail.ViewControllingTableList[x].TableAlias);
                    }
                }
                // The loop does three things for each dependent table: it finds its relationships
                // to the tables already gathered, then adds it to that gathered set, then resolves
                // the names in its join columns.
                for (int i = 0; i < viewDetail.ViewDependentTableList.Count; i++)
                {
                    int tableId = viewDetail.ViewDependentTableList[i].TableId;
                    var table = (from s in context.tQQTables
                        where s.TableId == tableId
                        select s).FirstOrDefault();
                    if (table != null)
                    {
                        viewDetail.ViewDependentTableList[i].TableName = table.TableName;
                        // The target table uses the same N'...' form as the relating list, but it
                        // is a single entry.
                        string dTables = "N'" + viewDetail.ViewDependentTableList[i].TableName + "'";
                        string dAliases = viewDetail.ViewDependentTableList[i].TableAlias;

                        if (getSqlViewDatabaseContext != null)
                        {
                            // The procedure takes the source database, the target table and alias,
                            // and the comma-joined lists of earlier tables and aliases.
                            var sqlStoredProc = "pQQSearchingFKRelationShip @Database, @targetTable, @targetAlias, @relatingTables, @relatingAliases";



                            var sqlParams = new[]
                                            {
                                                new SqlParameter
                                                {
                                                    ParameterName = "@Database",
                                                    Value = getSqlViewDatabaseContext.Database,
                                                    Direction = System.Data.ParameterDirection.Input
                                                },
                                                new SqlParameter
                                                {
                                                    ParameterName = "@targetTable",
                                                    Value = dTables,
                                                    Direction = System.Data.ParameterDirection.Input
                                                },
                                                new SqlParameter
                                                {
                                                    ParameterName = "@targetAlias",
                                                    Value = dAliases,
                                                    Direction = System.Data.ParameterDirection.Input
                                                },
                                                new SqlParameter
                                                {
                                                    ParameterName = "@relatingTables",
                                                    Value = string.Join(",", cTables),
                                                    Direction = System.Data.ParameterDirection.Input
                                                },
                                                new SqlParameter
                                                {
                                                    ParameterName = "@relatingAliases",
                                                    Value = string.Join(",",cAliases),
                                                    Direction = System.Data.ParameterDirection.Input
                                                }
                                            };
                            // The rows returned become this dependent table's OnClauses. If the
                            // table id did not resolve or the database row is missing, OnClauses
                            // keeps whatever the mapping gave it.
                            List<GetOnClauseRelationshipViewModel> onClauses = _executor.ExecuteStoredProcedure<GetOnClauseRelationshipViewModel>(sqlStoredProc, sqlParams);

                            viewDetail.ViewDependentTableList[i].OnClauses = onClauses;

                        }
                    }

                    // Adding the current dependent here means later dependents are searched
                    // against it too. With controlling A followed by dependents B and C, B is
                    // searched against N'A' and C against N'A',N'B'.
                    cTables.Add("N'" + viewDetail.ViewDependentTableList[i].TableName + "'");
                    cAliases.Add(viewDetail.ViewDependentTableList[i].TableAlias);

                    // Each saved join column stores only ids. The ids are turned into aliases,
                    // table names, column names and a join type description, one query each. Any
                    // id that does not resolve leaves that field as the mapping set it.
                    for(int j = 0; j < viewDetail.ViewDependentTableList[i].JoinColumn.Count; j++)
                    {
                        // LeftViewTableId refers to a tQQSQLViewTables row, the table's use within
                        // this view, and not to tQQTables. That is why the alias comes from it and
                        // the name comes from its tQQTable navigation.
                        int leftTableId = viewDetail.ViewDependentTableList[i].JoinColumn[j].LeftViewTableId;
                        var leftTable = (from s in context.tQQSQLViewTables
                            where s.SQLViewTableId == leftTableId
                            select s).FirstOrDefault();
                        if (leftTable != null)
                        {
                            viewDetail.ViewDependentTableList[i].JoinColumn[j].LeftTableAlias = leftTable.TableAlias;
                            viewDetail.ViewDependentTableList[i].JoinColumn[j].LeftTableName = leftTable.tQQTable.TableName;
                        }

                        int rightTableId = viewDetail.ViewDependentTableList[i].JoinColumn[j].RightViewTableId;
                        var rightTable = (from s in context.tQQSQLViewTables
                            where s.SQLViewTableId == rightTableId
                            select s).FirstOrDefault();
                        if (rightTable != null)
                        {
                            viewDetail.ViewDependentTableList[i].JoinColumn[j].RightTableAlias = rightTable.TableAlias;
                            viewDetail.ViewDependentTableList[i].JoinColumn[j].RightTableName = rightTable.tQQTable.TableName;
                        }

                        // Column ids refer to tQQTableColumns directly, so only the column name is
                        // read from there.
                        int leftColumnId = viewDetail.ViewDependentTableList[i].JoinColumn[j].LeftTableColumnId;
                        var leftColumn = (from s in context.tQQTableColumns
                            where s.TableColumnId == leftColumnId
                            select s).FirstOrDefault();
                        if (leftColumn != null)
                        {
                            viewDetail.ViewDependentTableList[i].JoinColumn[j].LeftColumnName = leftColumn.ColumnName;
                        }

                        int rightColumnId = viewDetail.ViewDependentTableList[i].JoinColumn[j].RightTableColumnId;
                        var rightColumn = (from s in context.tQQTableColumns
                            where s.TableColumnId == rightColumnId
                            select s).FirstOrDefault();
                        if (rightColumn != null)
                        {
                            viewDetail.ViewDependentTableList[i].JoinColumn[j].RightColumnName = rightColumn.ColumnName;
                        }

                        // JoinType receives the description text from tQQJoinTypes for the stored
                        // JoinTypeId.
                        int joinTypeId = viewDetail.ViewDependentTableList[i].JoinColumn[j].JoinTypeId;
                        var joinType = (from s in context.tQQJoinTypes
                            where s.JoinTypeId == joinTypeId
                            select s).FirstOrDefault();
                        if (joinType != null)
                        {
                            viewDetail.ViewDependentTableList[i].JoinColumn[j].JoinType = joinType.JoinTypeDescription;
                        }
                    }

                }

                // For each selected column, this fills in the view-level alias, the real column
                // name and data type, and, for function columns, the category ids and parameter
                // bindings.
                foreach (var column in viewDetail.ViewSelectedColumnsList)
                {
                    // SQLViewTableId is passed through Convert.ToInt32 before the query, unlike
                    // TableColumnId below, which is already an int.
                    int viewTableId = Convert.ToInt32(column.SQLViewTableId);
                    var viewTable = (from s in context.tQQSQLViewTables
                        where s.SQLViewTableId == viewTableId
                        select s).FirstOrDefault();
                    if (viewTable != null)
                    {
                        column.TableAlias = viewTable.TableAlias;
                    }

                    int columnId = column.TableColumnId;
                    var table = (from s in context.tQQTableColumns
                        where s.TableColumnId == columnId
                        select s).FirstOrDefault();
                    if (table != null)
                    {
                        column.ColumnName = table.ColumnName;
                        column.IsDataType = table.ISDataType;
                    }
                    // When HasFunction is true, FunctionId must have a value, because .Value below
                    // throws InvalidOperationException if it does not.
                    if (column.HasFunction)
                    {
                        var viewFunc = column;
                        var functionId = viewFunc.FunctionId.Value;
                        var viewId = viewFunc.SQLViewId;
                        var viewColumnId = viewFunc.SQLViewColumnId;
                        var func = context.tQQSQLFunctions
                            .Include(f => f.tQQSQLFunctionParameters)
                            .FirstOrDefault(f => f.FunctionId == functionId);

                        // The category ids are set before the relation check. Because of this, a
                        // column whose relation row is missing still carries its
                        // FunctionCategoryIds.
                        var categoryIds = context.tQQSQLFunctionCatTags
                            .Where(c => c.FunctionId == functionId)
                            .Select(c => c.FunctionCategoryId)
                            .ToList();

                        viewFunc.FunctionCategoryIds = categoryIds;

                        // The argument bindings for this use of the function are keyed by view id
                        // and view column id.
                        var relation = context.tQQSQLFunctionRelations
                            .FirstOrDefault(fr => fr.SQLViewId == viewId
                                                  && fr.SQLViewColumnId == viewColumnId
                                                  );
                        if (relation == null)
                        {
                            Utility.LogInformation($"Missing function relation for ViewId: {viewId}, " +
                                                   $"ColumnId: {viewColumnId}, " +
                                                   $"FunctionId: {functionId}");
                            // Without a relation row the column keeps no parameter bindings. The
                            // loop moves on to the next column after logging the ids.
                            continue;
                        }

                        // ArgsJson holds one node whose Args list gives an entry for each
                        // argument, each carrying its ParameterOrder.
                        var argStructure = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(relation.ArgsJson);
                        //Map parameter names to ordered values
                        foreach (var param in func.tQQSQLFunctionParameters)
                        {
                            // Arguments are matched to the function's defined parameters by
                            // ParameterOrder. A parameter with no matching argument is skipped, so
                            // FunctionParamInfos can end up with fewer entries than the function
                            // has parameters.
                            var argNode = argStructure.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            if (argNode == null)
                            {
                                continue;
                            }
                            // The string comparison is exact and case-sensitive. Any other
                            // ParameterType, whatever its text, is treated as a column reference.
                            var isConstant = argNode.ParameterType == "Constant";

                            // For a constant, the column fields are zeroed or emptied and only
                            // ConstantValue is kept. For a column reference it is the other way
                            // round, with ConstantValue null. IsDataType comes from the function
                            // parameter's DataType and not from the column.
                            viewFunc.FunctionParamInfos.Add(new FunctionParamViewBindingModel
                            {
                                SQLViewTableId = isConstant ? 0 : argNode.SQLViewTableId,
                                TableColumnID = isConstant ? 0 : argNode.TableColumnID,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : argNode.ColumnName,
                                ParameterType = argNode.ParameterType,
                                TableAlias = isConstant ? string.Empty : argNode.TableAlias,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? argNode.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });
                        }
                    }
                }

                // Conditions get the same enrichment as selected columns, plus the label of their
                // condition type.
                foreach (var condition in viewDetail.ViewConditionsList)
                {
                    int columnId = condition.TableColumnId;
                    var selectedColumn = (from s in context.tQQTableColumns
                        where s.TableColumnId == columnId
                        select s).FirstOrDefault();
                    if (selectedColumn != null)
                    {
                        condition.ColumnName = selectedColumn.ColumnName;
                        condition.IsDataType = selectedColumn.ISDataType;
                    }
                    // As with columns, the view table id passes through Convert.ToInt32 before the
                    // alias lookup.
                    int viewTableId = Convert.ToInt32(condition.SQLViewTableId);
                    var viewTable = (from s in context.tQQSQLViewTables
                        where s.SQLViewTableId == viewTableId
                        select s).FirstOrDefault();
                    if (viewTable != null)
                    {
                        condition.TableAlias = viewTable.TableAlias;
                    }

                    int conditionTypeId = condition.ConditionTypeId;
                    var conditionType = (from s in context.tQQConditionTypes
                                      where s.ConditionTypeId == conditionTypeId
                                      select s).FirstOrDefault();
                    if (conditionType != null)
                    {
                        // ConditionType receives the Label column from tQQConditionTypes.
                        condition.ConditionType = conditionType.Label;
                    }

                    if (condition.HasFunction)
                    {
                        GetViewConditionListViewModel viewFunc = condition;
                        // As with columns, a condition marked HasFunction with a null FunctionId
                        // throws here.
                        var functionId = viewFunc.FunctionId.Value;
                        var viewId = viewFunc.SQLViewId;
                        var viewConditionId = viewFunc.SQLViewConditionId;
                        var func = context.tQQSQLFunctions
                            .Include(f => f.tQQSQLFunctionParameters)
                            .FirstOrDefault(f => f.FunctionId == functionId);

                        // Bindings for a condition are keyed by SQLViewConditionId and not by a
                        // view column id.
                        var relation = context.tQQSQLFunctionRelations
                            .FirstOrDefault(fr => fr.SQLViewId == viewId
                                                  && fr.SQLViewConditionId == viewConditionId
                            );
                        if (relation == null)
                        {
                            Utility.LogInformation($"Missing function relation for ViewId: {viewId}, " +
                                                   $"ConditionId: {viewConditionId}, " +
                                                   $"FunctionId: {functionId}");
                            // Here the skip happens before the category ids are read, so a
                            // condition with no relation row gets neither FunctionCategoryIds nor
                            // parameter bindings.
                            continue;
                        }

                        var argStructure = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(relation.ArgsJson);

                        var categoryIds = context.tQQSQLFunctionCatTags
                            .Where(c => c.FunctionId == functionId)
                            .Select(c => c.FunctionCategoryId)
                            .ToList();

                        viewFunc.FunctionCategoryIds = categoryIds;

                        //Map parameter names to ordered values
                        foreach (var param in func.tQQSQLFunctionParameters)
                        {
                            // Arguments are matched to parameters by ParameterOrder, and missing
                            // arguments are skipped, exactly as in the column branch.
                            var argNode = argStructure.Args.FirstOrDefault(a => a.ParameterOrder == param.ParameterOrder);
                            if (argNode == null)
                            {
                                continue;
                            }
                            var isConstant = argNode.ParameterType == "Constant";

                            viewFunc.FunctionParamInfos.Add(new FunctionParamViewBindingModel
                            {
                                SQLViewTableId = isConstant ? 0 : argNode.SQLViewTableId,
                                TableColumnID = isConstant ? 0 : argNode.TableColumnID,
                                ParamName = param.ParameterName,
                                ColumnName = isConstant ? string.Empty : argNode.ColumnName,
                                ParameterType = argNode.ParameterType,
                                TableAlias = isConstant ? string.Empty : argNode.TableAlias,
                                IsDataType = isConstant ? string.Empty : param.DataType,
                                ConstantValue = isConstant ? argNode.ConstantValue : null,
                                ParameterOrder = param.ParameterOrder,
                                IsRequired = param.IsRequired
                            });
                        }
                    }
                } 
                
                // Everything in this block needs the database row, because its Database and Schema
                // values feed every procedure call. When the row is missing, DatabaseTablesList
                // and the column lists are left as mapped.
                if (getSqlViewDatabaseContext != null)
                {
                    var sqlStoredProc = "pQQGetListOfTables @Database, @Schema";
                    var sqlParams = new[]
                    {
                        new SqlParameter
                        {
                            ParameterName = "@Database",
                            Value = getSqlViewDatabaseContext.Database,
                            Direction = System.Data.ParameterDirection.Input
                        },
                        new SqlParameter
                        {
                            ParameterName = "@Schema",
                            Value = getSqlViewDatabaseContext.Schema,
                            Direction = System.Data.ParameterDirection.Input
                        }
                    };
                    // DatabaseTablesList is taken from the rows pQQGetListOfTables returns for
                    // this database and schema.
                    List<GetViewDatabaseTableListViewModel> tables = _executor.ExecuteStoredProcedure<GetViewDatabaseTableListViewModel>(sqlStoredProc, sqlParams);

                    viewDetail.DatabaseTablesList = tables;

                    // A selected-table entry is added for each controlling table, and then one for
                    // each dependent table. The final list therefore holds the controlling tables
                    // first, followed by the dependents in OrderIndex order.
                    if (viewDetail.ViewControllingTableList != null)
                    {
                        //To get list of columns of selected tables.
                        sqlStoredProc = "pQQGetColumnsOfTable @table, @Database, @Schema";
                        for (int i = 0; i < viewDetail.ViewControllingTableList.Count; i++)
                        {
                            // The entry carries the resolved TableName together with the
                            // view-level SQLViewTableId and alias, which lets the columns be tied
                            // back to a table's use in the view.
                            var tableList = new GetViewSelectedTableListViewModel
                            {
                                Table = viewDetail.ViewControllingTableList[i].TableName,
                                SQLViewTableId = viewDetail.ViewControllingTableList[i].SQLViewTableId,
                                TableAlias = viewDetail.ViewControllingTableList[i].TableAlias
                            };
                            sqlParams = new[]
                            {
                                new SqlParameter
                                {
                                    ParameterName = "@Database",
                                    Value = getSqlViewDatabaseContext.Database,
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new SqlParameter
                                {
                                    ParameterName = "@Schema",
                                    Value = getSqlViewDatabaseContext.Schema,
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new SqlParameter
                                {
                                    ParameterName = "@table",
                                    Value = tableList.Table,
                                    Direction = System.Data.ParameterDirection.Input
                                }
                            };

                            // There is one procedure round trip per table, so a view with n tables
                            // makes n calls here in addition to those for the dependents.
                            List<GetViewSelectedTableColumnListViewModel> tableColumns = _executor.ExecuteStoredProcedure<GetViewSelectedTableColumnListViewModel>(sqlStoredProc, sqlParams);

                            viewDetail.ViewSelectedTablesList.Add(tableList);
                            // Index i is the entry just added only when ViewSelectedTablesList
                            // held nothing before this loop began.
                            viewDetail.ViewSelectedTablesList[i].Columns = tableColumns;
                        }

                    }

                    if (viewDetail.ViewDependentTableList != null)
                    {
                        //To get list of columns of selected tables.
                        sqlStoredProc = "pQQGetColumnsOfTable @table, @Database, @Schema";
                        for (int i = 0; i < viewDetail.ViewDependentTableList.Count; i++)
                        {
                            var tableList = new GetViewSelectedTableListViewModel
                            {
                                Table = viewDetail.ViewDependentTableList[i].TableName,
                                SQLViewTableId = viewDetail.ViewDependentTableList[i].SQLViewTableId,
                                TableAlias = viewDetail.ViewDependentTableList[i].TableAlias
                            };
                            sqlParams = new[]
                            {
                                new SqlParameter
                                {
                                    ParameterName = "@Database",
                                    Value = getSqlViewDatabaseContext.Database,
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new SqlParameter
                                {
                                    ParameterName = "@Schema",
                                    Value = getSqlViewDatabaseContext.Schema,
                                    Direction = System.Data.ParameterDirection.Input
                                },
                                new SqlParameter
                                {
                                    ParameterName = "@table",
                                    Value = tableList.Table,
                                    Direction = System.Data.ParameterDirection.Input
                                }
                            };

                            // This is the same per-table column call as for controlling tables,
                            // run once for each dependent table.
                            List<GetViewSelectedTableColumnListViewModel> tableColumns = _executor.ExecuteStoredProcedure<GetViewSelectedTableColumnListViewModel>(sqlStoredProc, sqlParams);

                            viewDetail.ViewSelectedTablesList.Add(tableList);
                            // Using the last index attaches the columns to the entry just
                            // appended, no matter how many entries were there before.
                            viewDetail.ViewSelectedTablesList[viewDetail.ViewSelectedTablesList.Count - 1].Columns = tableColumns;

                        }

                    }                    
                }

                // The queries that read from this view are found by matching FromObjectName
                // against the view's SQLName. The query is deferred and runs when it is mapped on
                // the next line.
                IEnumerable<tQQSQLExec> usingViewList =
                    from s in context.tQQSQLExecs where s.FromObjectName.Equals(viewDetail.SQLName) select s;
                viewDetail.QueryUsingViewList = usingViewList.Select(f => Mapper.Map<GetQueryUsingViewViewModel>(f)).ToList();

                foreach (var item in viewDetail.QueryUsingViewList)
                {
                    // Status is looked up for each query in a separate round trip, and it stays
                    // null when the StatusId has no match.
                    item.Status = (from a in context.tQQStatus where a.StatusId == item.StatusId select a.StatusDescription).FirstOrDefault();
                }

                // The context is disposed after this point, so everything the caller needs has
                // already been copied into viewDetail.
                return viewDetail;
            }
        }
    }
}
