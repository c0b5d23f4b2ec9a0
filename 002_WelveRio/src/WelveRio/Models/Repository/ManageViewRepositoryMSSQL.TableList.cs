/*
 * Saves a view's edited table list to the SQL Server metadata store, then returns a rebuilt
 * description of the view's tables, columns and conditions. It first checks that the user and the
 * database exist. It then sets the view's status, attaches the view and its controlling and
 * dependent tables as added or modified, and deletes the join columns, tables, columns and
 * conditions that are no longer kept before saving. A second pass recreates the join columns from
 * the dependent tables' join definitions and saves again. The last phase reloads the view and
 * fills in names, aliases and join types, and uses `_executor` to run stored procedures that
 * return foreign-key on-clauses and each table's columns. One context serves every step, and the
 * first save must come before the join-column pass because that pass looks up rows with database
 * queries.
 */
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using MySql.Data.MySqlClient;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using WelveRio.Helpers;
using System.Data;
using System.Data.Entity;
using Microsoft.AspNet.Identity;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL: ManageViewRepositoryBase
    {
        #region Update Table List        

        /// <summary>
        /// Update Table List
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private UpdateViewTablesListViewModel UpdateTableListMSSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            // The factory's context is cast to the concrete entity type so its sets can be used,
            // and the using block disposes it when the method ends or throws.
            using (var context = (SQLServerEQQueryEntities)_sQLServerEQQDbContext.Create())
            {

                // A user whose LockoutEnabled flag is set counts as inactive and is rejected, the
                // same as a missing user.
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // The target database must exist and be marked active. Otherwise the method throws
                // before anything is changed.
                var database = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The mapped view carries the caller's values, including SQLViewId. It is attached
                // as Modified below, so every mapped property overwrites the stored row on save.
                var updatedObj = Mapper.Map<tQQSQLView>(model);
                var existingObj = context.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (existingObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Status rule: the view is AllSaved only when both the controlling table list and
                // the selected column list are non-empty. For example, two tables and zero columns
                // give InProcess. The status row is found by matching the enum's description text,
                // and if no row matches, StatusId keeps whatever value the mapping produced.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stt = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }

                // Audit fields use the validated user's name and the local server time.
                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // Attaching and then setting the state to Modified sends an UPDATE for all columns
                // without loading the stored row first.
                context.tQQSQLViews.Attach(updatedObj);
                context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                // Collects the ids of existing view-table rows that the request keeps. Later the
                // list decides which tables, columns and conditions get deleted, and which request
                // columns and conditions appear in the result.
                var listUpdatedIDs = new List<int>();
                // This user row supplies the audit names written on view-table and join-column
                // rows.
                var user1 = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                foreach (var item in model.ViewControllingTableList)
                {

                    var viewTable = Mapper.Map<tQQSQLViewTable>(item);
                    // An id of 0 marks a new table. It is matched by table name within the
                    // request's database, and if no table matches, the item is skipped and not
                    // stored.
                    if (viewTable.SQLViewTableId == 0)
                    {
                        var t = context.tQQTables.Where(s => s.TableName == item.TableName && s.DatabaseId == model.DatabaseId).FirstOrDefault();
                        if (t != null)
                        {
                            viewTable.TableId = t.TableId;
                            viewTable.DateLastChanged = DateTime.Now;
                            viewTable.DateCreated = DateTime.Now;
                            viewTable.CreatedBy = user1.UserName;
                            viewTable.ChangedBy = user1.UserName;
                            // Newly inserted controlling tables always get OrderIndex 1. New
                            // dependent tables below keep the mapped value.
                            viewTable.OrderIndex = 1;
                            context.tQQSQLViewTables.Add(viewTable);
                        }
                    }
                    else
                    {
                        // Existing rows are updated in place and their ids recorded, which keeps
                        // them and their columns and conditions out of the deletions below.
                        viewTable.DateLastChanged = DateTime.Now;
                        viewTable.ChangedBy = user1.UserName;
                        listUpdatedIDs.Add(viewTable.SQLViewTableId);
                        context.tQQSQLViewTables.Attach(viewTable);
                        context.Entry(viewTable).State = System.Data.Entity.EntityState.Modified;
                    }

                }

                #region Update Controlling Table : List Joined
                // Dependent (joined) tables follow the same add-or-update rule as controlling
                // tables, and they share listUpdatedIDs.
                foreach (var item in model.ViewDependentTableList)
                {
                    var viewTable = Mapper.Map<tQQSQLViewTable>(item);

                    if (viewTable.SQLViewTableId == 0)
                    {
                        var t = context.tQQTables.Where(s => s.TableName == item.TableName && s.DatabaseId == model.DatabaseId).FirstOrDefault();
                        if (t != null)
                        {
                            viewTable.TableId = t.TableId;
                            viewTable.DateLastChanged = DateTime.Now;
                            viewTable.DateCreated = DateTime.Now;
                            viewTable.CreatedBy = user1.UserName;
                            viewTable.ChangedBy = user1.UserName;
                            context.tQQSQLViewTables.Add(viewTable);
                        }
                    }
                    else
                    {
                        viewTable.DateLastChanged = DateTime.Now;
                        viewTable.ChangedBy = user1.UserName;
                        listUpdatedIDs.Add(viewTable.SQLViewTableId);
                        context.tQQSQLViewTables.Attach(viewTable);
                        context.Entry(viewTable).State = System.Data.Entity.EntityState.Modified;
                    }
                }
                #endregion

                    #region Remove all columns, conditions were in the previous list                

                // Remove Join Column
                var cols = context.tQQSQLViewJoinColumns.Where(s => s.SQLViewId == model.SQLViewId).ToList();
                // Every join column of the view is deleted whatever the request holds, because
                // they are all rebuilt from ViewDependentTableList after the first save.
                context.tQQSQLViewJoinColumns.RemoveRange(cols);

                // Remove Joined table columns
                var cols1 = context.tQQSQLViewColumns.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewTableId.Value) && s.SQLViewTableId.HasValue).ToList();
                // Only columns tied to a view table outside listUpdatedIDs are deleted. Columns
                // with no SQLViewTableId fail the HasValue test and stay.
                context.tQQSQLViewColumns.RemoveRange(cols1);

                // Remove Joined table Conditions
                var condi1 = context.tQQSQLViewConditions.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewTableId.Value) && s.SQLViewTableId.HasValue).ToList();
                // Conditions are deleted by the same rule as columns: unkept table id removed,
                // null table id kept.
                context.tQQSQLViewConditions.RemoveRange(condi1);

                // Remove Joined tables
                var table1 = context.tQQSQLViewTables.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewTableId)).ToList();
                // Stored view tables whose ids were not recorded are removed. Rows added above are
                // not in the database yet, so this query does not return them. For example, if the
                // view stored 5, 6 and 7 and the request keeps 5 and 7 plus a new table, only 6 is
                // removed.
                context.tQQSQLViewTables.RemoveRange(table1);

                #endregion

                // One save commits the view update, the table inserts and updates, and all
                // deletions. The alias lookups below query the database, so they find the new
                // tables only after this save.
                context.SaveChanges();

                #region update Join Column
                // Join columns are rebuilt only when there is at least one dependent table.
                if (model.ViewDependentTableList.Count > 0)
                {
                    #region Update Join Clause List
                    foreach (var item in model.ViewDependentTableList)
                    {
                        // Join clause
                        foreach (var joinCol in item.JoinColumn)
                        {
                            // Resetting the key to 0 makes each join column a fresh insert, which
                            // fits the deletion of all earlier join columns.
                            var clsObj = Mapper.Map<tQQSQLViewJoinColumn>(joinCol);
                            clsObj.SQLViewJoinColumnId = 0;
                            clsObj.DateLastChanged = DateTime.Now;
                            clsObj.DateCreated = DateTime.Now;
                            clsObj.CreatedBy = user1.UserName;
                            clsObj.ChangedBy = user1.UserName;

                            // The left side is found by alias within the join column's own
                            // SQLViewId, and then its column by name in that table. If the column
                            // is missing, LeftTableColumnId becomes null. If the alias is missing,
                            // both left ids keep their mapped values.
                            var leftTable = context.tQQSQLViewTables.Where(a => a.TableAlias == joinCol.LeftTableAlias && a.SQLViewId == joinCol.SQLViewId).FirstOrDefault();
                            if (leftTable != null)
                            {
                                clsObj.LeftViewTableId = leftTable.SQLViewTableId;
                                var leftCol = context.tQQTableColumns.Where(a => a.TableId == leftTable.TableId && a.ColumnName == joinCol.LeftColumnName).FirstOrDefault();
                                if (leftCol != null)
                                {
                                    clsObj.LeftTableColumnId = leftCol.TableColumnId;
                                }
                                else
                                {
                                    clsObj.LeftTableColumnId = null;
                                }
                            }

                            // The right side resolves the same way as the left, using the right
                            // alias and column name.
                            var rightTable = context.tQQSQLViewTables.Where(a => a.TableAlias == joinCol.RightTableAlias && a.SQLViewId == joinCol.SQLViewId).FirstOrDefault();
                            if (rightTable != null)
                            {
                                clsObj.RightViewTableId = rightTable.SQLViewTableId;
                                var rightCol = context.tQQTableColumns.Where(a => a.TableId == rightTable.TableId && a.ColumnName == joinCol.RightColumnName).FirstOrDefault();
                                if (rightCol != null)
                                {
                                    clsObj.RightTableColumnId = rightCol.TableColumnId;
                                }
                                else
                                {
                                    clsObj.RightTableColumnId = null;
                                }
                            }

                            // Each join column is queued here, and all of them are inserted
                            // together by the save that follows the loop.
                            context.tQQSQLViewJoinColumns.Add(clsObj);
                        }
                    }

                    // save context
                    context.SaveChanges();
                    #endregion
                }
                #endregion

                // return
                var viewReturn = new UpdateViewTablesListViewModel();

                // Reloads the view with its columns, conditions, join columns and tables eagerly
                // included, so the result reflects both saves.
                var viewObj = context.tQQSQLViews.Where(s => s.SQLViewId == model.SQLViewId).Include("tQQSQLViewColumns").Include("tQQSQLViewConditions").Include("tQQSQLViewJoinColumns").Include("tQQSQLViewTables").FirstOrDefault();
                if (viewObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                // The detail model is only a staging copy. Its table lists are filled in below and
                // then handed to the return model.
                var viewGetObj = Mapper.Map<GetCreatedViewDetailViewModel>(viewObj);

                //##Step1 :   Get View's Controlling Table Object List

                var ctObjs = viewObj.tQQSQLViewTables.Where(s => s.IsControllingTable == true).AsEnumerable();
                // Controlling tables are the view tables whose IsControllingTable flag is true.
                viewGetObj.ViewControllingTableList = ctObjs.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                //##Step 2:   Get View's Dependent Table Object List

                ctObjs = viewObj.tQQSQLViewTables.Where(s => s.IsControllingTable == false).OrderBy(a => a.DateLastChanged).AsEnumerable();
                // Dependent tables are sorted by DateLastChanged ascending. The order matters
                // because each dependent table's relationship search considers only the tables
                // placed before it.
                viewGetObj.ViewDependentTableList = ctObjs.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                // These lists hold the quoted N'name' values and the aliases of tables already
                // handled, and are passed comma-joined to the foreign-key search.
                var tableCheckingList = new List<string>();
                var tableAliasCheckingList = new List<string>();
                // This database row supplies the Database and Schema values passed to every stored
                // procedure below.
                var viewDatabase = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();

                #region .a  Get Table Name       
                // Controlling tables get their names and are put into the checking lists first.
                // For example, a controlling table Orders with alias o gives ["N'Orders'"] and
                // ["o"].
                for (int i = 0; i < viewGetObj.ViewControllingTableList.Count; i++)
                {
                    var tableId = viewGetObj.ViewControllingTableList[i].TableId;
                    var tt = context.tQQTables.Where(s => s.TableId == tableId).FirstOrDefault();
                    if (tt != null)
                    {
                        viewGetObj.ViewControllingTableList[i].TableName = tt.TableName;
                        tableCheckingList.Add("N'" + viewGetObj.ViewControllingTableList[i].TableName + "'");
                        tableAliasCheckingList.Add(viewGetObj.ViewControllingTableList[i].TableAlias);
                    }
                }

                // For each dependent table, pQQSearchingFKRelationShip is given that table plus
                // every table listed so far, and its rows become the table's OnClauses. For
                // example, the second dependent table is checked against the controlling tables
                // and the first dependent table.
                for (int i = 0; i < viewGetObj.ViewDependentTableList.Count; i++)
                {
                    var tableId = viewGetObj.ViewDependentTableList[i].TableId;
                    var tt = context.tQQTables.Where(s => s.TableId == tableId).FirstOrDefault();
                    if (tt != null)
                    {
                        viewGetObj.ViewDependentTableList[i].TableName = tt.TableName;

                        string targetTable = "N'" + viewGetObj.ViewDependentTableList[i].TableName + "'";
                        string targetAlias = viewGetObj.ViewDependentTableList[i].TableAlias;
                        if (viewDatabase != null)
                        {
                            // Parameters are passed by name in the call text, so each name must
                            // match one in the parameter array.
                            string storedProcedure = "pQQSearchingFKRelationShip @Database, @targetTable, @targetAlias, @relatingTables, @relatingAliases";
                            SqlParameter[] parameters = new SqlParameter[]{
                                    new SqlParameter() { ParameterName = "@Database", Value = viewDatabase.Database, Direction = ParameterDirection.Input },
                                    new SqlParameter() { ParameterName = "@targetTable", Value = targetTable, Direction = ParameterDirection.Input },
                                    new SqlParameter() { ParameterName = "@targetAlias", Value = targetAlias, Direction = ParameterDirection.Input },
                                    new SqlParameter() { ParameterName = "@relatingTables", Value = string.Join(",", tableCheckingList), Direction = ParameterDirection.Input },
                                    new SqlParameter() { ParameterName = "@relatingAliases", Value = string.Join(",", tableAliasCheckingList), Direction = ParameterDirection.Input }
                                };

                            // The executor runs the procedure and maps each result row to an
                            // on-clause model.
                            List<GetOnClauseRelationshipViewModel> result = this._executor.ExecuteStoredProcedure<GetOnClauseRelationshipViewModel>(storedProcedure, parameters);
                            viewGetObj.ViewDependentTableList[i].OnClauses = result;
                        }
                    }
                    // The table is appended only after its own search, so it is never compared
                    // with itself. It is appended even when its name lookup found nothing.
                    tableCheckingList.Add("N'" + viewGetObj.ViewDependentTableList[i].TableName + "'");
                    tableAliasCheckingList.Add(viewGetObj.ViewDependentTableList[i].TableAlias);

                    // Get Table Name For Join Column
                    for (int col = 0; col < viewGetObj.ViewDependentTableList[i].JoinColumn.Count; col++)
                    {
                        // The join column's view-table ids are turned into aliases and real table
                        // names through the tQQTable navigation, and its column ids into column
                        // names. Any lookup that finds no row leaves the mapped field unchanged.
                        var leftTableId = viewGetObj.ViewDependentTableList[i].JoinColumn[col].LeftViewTableId;
                        var leftTable = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == leftTableId).FirstOrDefault();
                        if (leftTable != null)
                        {
                            viewGetObj.ViewDependentTableList[i].JoinColumn[col].LeftTableAlias = leftTable.TableAlias;
                            viewGetObj.ViewDependentTableList[i].JoinColumn[col].LeftTableName = leftTable.tQQTable.TableName;
                        }
                        var rightTableId = viewGetObj.ViewDependentTableList[i].JoinColumn[col].RightViewTableId;
                        var rightTable = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == rightTableId).FirstOrDefault();
                        if (rightTable != null)
                        {
                            viewGetObj.ViewDependentTableList[i].JoinColumn[col].RightTableAlias = rightTable.TableAlias;
                            viewGetObj.ViewDependentTableList[i].JoinColumn[col].RightTableName = rightTable.tQQTable.TableName;
                        }
                        var leftColumnId = viewGetObj.ViewDependentTableList[i].JoinColumn[col].LeftTableColumnId;
                        var leftColumn = context.tQQTableColumns.Where(s => s.TableColumnId == leftColumnId).FirstOrDefault();
                        if (leftColumn != null)
                        {
                            viewGetObj.ViewDependentTableList[i].JoinColumn[col].LeftColumnName = leftColumn.ColumnName;
                        }
                        var rightColumnId = viewGetObj.ViewDependentTableList[i].JoinColumn[col].RightTableColumnId;
                        var rightColumn = context.tQQTableColumns.Where(s => s.TableColumnId == rightColumnId).FirstOrDefault();
                        if (rightColumn != null)
                        {
                            viewGetObj.ViewDependentTableList[i].JoinColumn[col].RightColumnName = rightColumn.ColumnName;
                        }

                        // The join type id becomes its readable description.
                        var joinTypeId = viewGetObj.ViewDependentTableList[i].JoinColumn[col].JoinTypeId;
                        var joinType = context.tQQJoinTypes.Where(s => s.JoinTypeId == joinTypeId).FirstOrDefault();
                        if (joinType != null)
                        {
                            viewGetObj.ViewDependentTableList[i].JoinColumn[col].JoinType = joinType.JoinTypeDescription;
                        }
                    }
                }
                #endregion

                #region .b  Get Table Name For Columns        
                //Response.ViewControllingTableList 
                viewReturn.ViewControllingTableList = viewGetObj.ViewControllingTableList;
                // These assignments share the same list instances with viewGetObj, so names set in
                // the loops below also show in the returned lists.
                viewReturn.ViewDependentTableList = viewGetObj.ViewDependentTableList;

                //################################################ Controlling Table : List Columns
                var store = @"pQQGetColumnsOfTable @table, @Database, @Schema";
                // Each controlling table's live columns come from pQQGetColumnsOfTable, called
                // with the table name, database and schema.
                for (int i = 0; i < viewGetObj.ViewControllingTableList.Count; i++)
                {
                    var tableId = viewGetObj.ViewControllingTableList[i].TableId;
                    var tt = context.tQQTables.Where(s => s.TableId == tableId).FirstOrDefault();
                    if (tt != null)
                    {
                        viewGetObj.ViewControllingTableList[i].TableName = tt.TableName;
                    }
                    var tableObj = new GetViewSelectedTableListViewModel()
                    {
                        Table = viewGetObj.ViewControllingTableList[i].TableName,
                        SQLViewTableId = viewGetObj.ViewControllingTableList[i].SQLViewTableId,
                        TableAlias = viewGetObj.ViewControllingTableList[i].TableAlias
                    };

                    SqlParameter[] parameters = new SqlParameter[]{
                                    new SqlParameter() { ParameterName = "@Database", Value =  viewDatabase.Database , Direction = ParameterDirection.Input},
                                    new SqlParameter(){ ParameterName = "@Schema", Value =viewDatabase.Schema, Direction = ParameterDirection.Input},
                                    new SqlParameter() { ParameterName = "@table", Value =  tableObj.Table , Direction = ParameterDirection.Input}
                                    };
                    List<GetViewSelectedTableColumnListViewModel> columns = this._executor.ExecuteStoredProcedure<GetViewSelectedTableColumnListViewModel>(store, parameters);
                    // The entry just added is reached by index i, and its Columns are set to the
                    // procedure result.
                    viewReturn.ViewSelectedTablesList.Add(tableObj);
                    viewReturn.ViewSelectedTablesList[i].Columns = columns;
                }

                // ###### Controlling Table : List Joined Columns
                for (int i = 0; i < viewGetObj.ViewDependentTableList.Count; i++)
                {
                    // Dependent tables are appended after the controlling ones, so
                    // ViewSelectedTablesList holds the controlling tables first and the joined
                    // tables after them.
                    var tableId = viewGetObj.ViewDependentTableList[i].TableId;
                    var tt = context.tQQTables.Where(s => s.TableId == tableId).FirstOrDefault();
                    if (tt != null)
                    {
                        viewGetObj.ViewDependentTableList[i].TableName = tt.TableName;
                    }

                    var tableObj = new GetViewSelectedTableListViewModel()
                    {
                        Table = viewGetObj.ViewDependentTableList[i].TableName,
                        SQLViewTableId = viewGetObj.ViewDependentTableList[i].SQLViewTableId,
                        TableAlias = viewGetObj.ViewDependentTableList[i].TableAlias
                    };

                    SqlParameter[] parameters = new SqlParameter[]{
                                    new SqlParameter() { ParameterName = "@Database", Value = viewDatabase.Database, Direction = ParameterDirection.Input},
                                    new SqlParameter() { ParameterName = "@Schema", Value = viewDatabase.Schema, Direction = ParameterDirection.Input},
                                    new SqlParameter() { ParameterName = "@table", Value = tableObj.Table, Direction = ParameterDirection.Input}
                                };
                    List<GetViewSelectedTableColumnListViewModel> columns = this._executor.ExecuteStoredProcedure<GetViewSelectedTableColumnListViewModel>(store, parameters);
                    tableObj.Columns = columns;
                    viewReturn.ViewSelectedTablesList.Add(tableObj);
                }
                #endregion

                #region .c  Get Columns List
                // Get Column's List
                var cObjs = model.ViewSelectedColumnsList.Select(f => Mapper.Map<tQQSQLViewColumn>(f)).Where(r => listUpdatedIDs.Any(a => a == r.SQLViewTableId) || r.SQLViewTableId == 0).ToList();
                // Returned columns come from the request, not the database. A column is kept only
                // if its view-table id was recorded or is 0, which marks a new table. For example,
                // with kept ids {5, 7}, a column on table 6 is dropped and one on table 0 stays.
                viewReturn.ViewSelectedColumnsList = cObjs.Select(f => Mapper.Map<GetViewColumnListViewModel>(f)).ToList();

                // Bind Column Name
                for (int i = 0; i < viewReturn.ViewSelectedColumnsList.Count; i++)
                {

                    // The alias is read from the stored view-table row. An id of 0 matches no row,
                    // so such a column keeps its mapped alias.
                    var viewTableId = viewReturn.ViewSelectedColumnsList[i].SQLViewTableId;
                    var viewTableObj = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTableObj != null)
                    {
                        viewReturn.ViewSelectedColumnsList[i].TableAlias = viewTableObj.TableAlias;
                    }

                    // The column name and the ISDataType flag come from the table-column metadata.
                    var columnId = viewReturn.ViewSelectedColumnsList[i].TableColumnId;
                    var columnObj = context.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (columnObj != null)
                    {
                        viewReturn.ViewSelectedColumnsList[i].ColumnName = columnObj.ColumnName;
                        viewReturn.ViewSelectedColumnsList[i].IsDataType = columnObj.ISDataType;
                    }
                }
                #endregion

                #region .d    Get Condition List

                // Conditions from the request are kept by the same rule as the columns: a recorded
                // table id or 0.
                var cn_Objs = model.ViewConditionsList.Select(f => Mapper.Map<tQQSQLViewCondition>(f)).Where(r => listUpdatedIDs.Any(a => a == r.SQLViewTableId) || r.SQLViewTableId == 0).ToList();

                viewReturn.ViewConditionsList = cn_Objs.Select(f => Mapper.Map<GetViewConditionListViewModel>(f)).ToList();

                // Each condition gets its column name, type flag, table alias and condition-type
                // label. Any lookup that finds no row leaves its field unchanged.
                for (int i = 0; i < viewReturn.ViewConditionsList.Count; i++)
                {

                    var columnId = viewReturn.ViewConditionsList[i].TableColumnId;
                    var columnObj = context.tQQTableColumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (columnObj != null)
                    {
                        viewReturn.ViewConditionsList[i].ColumnName = columnObj.ColumnName;
                        viewReturn.ViewConditionsList[i].IsDataType = columnObj.ISDataType;
                    }
                    var viewTableId = viewReturn.ViewConditionsList[i].SQLViewTableId;
                    var viewTableObj = context.tQQSQLViewTables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTableObj != null)
                    {
                        viewReturn.ViewConditionsList[i].TableAlias = viewTableObj.TableAlias;
                    }
                    var conditionTypeId = viewReturn.ViewConditionsList[i].ConditionTypeId;

                    var conditionTypeObj = context.tQQConditionTypes.Where(s => s.ConditionTypeId == conditionTypeId).FirstOrDefault();
                    if (conditionTypeObj != null)
                    {
                        viewReturn.ViewConditionsList[i].ConditionType = conditionTypeObj.Label;
                    }
                }



                #endregion
                // The status comes from the reloaded view, so it shows the AllSaved or InProcess
                // value set at the top.
                viewReturn.ViewStatus = viewObj.tQQStatu.StatusDescription;
                return viewReturn;
            }
        }
        #endregion
    }
}
