/*
 * Saves an edited view definition through the PostgreSQL metadata context, then rebuilds the
 * editor's table, column and condition lists from that saved state. One context from
 * _postgreSQLEQQDbContext.Create() serves the whole method. First the user and database are
 * checked. Then the view row and its table rows are attached or added, orphaned join columns,
 * columns, conditions and tables are removed, and SaveChanges runs. Join columns are inserted
 * after that and saved in a second call. The view is then reloaded with its child collections, and
 * _executor runs fQQSearchingFKRelationShip and fQQGetColumnsOfTable to fill ON-clause candidates
 * and per-table column lists. The returned selected columns and conditions come from the request,
 * filtered to the table ids kept in this update.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Throws a plain Exception when the user is missing or locked out, or when the database is
        /// missing or inactive. Both checks run before anything is tracked, so a failure there
        /// writes nothing. The order below matters: the first SaveChanges gives new view tables
        /// their ids, and the join-column lookups need those ids before the second SaveChanges.
        /// </summary>
        private UpdateViewTablesListViewModel UpdateTableListPostgreSQL(UpdateCreatedViewBindingModel model, string userId)
        {
            // All lookups, including those after each SaveChanges, share this one context, so
            // entities attached or added earlier are still tracked when later queries run.
            using (var entityConnection = _postgreSQLEQQDbContext.Create())
            {
                // Only a user with LockoutEnabled false passes. Its UserName becomes ChangedBy on
                // the view.
                var userDetail = entityConnection.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);
                if (userDetail == null) { throw new Exception("User Id is not found or inactive."); }

                // model.DatabaseId is also the scope for resolving table names to TableId below,
                // so an unknown or inactive database stops the update before any change is
                // tracked.
                var db = entityConnection.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (db == null) { throw new Exception("Database Id is not found or inactive."); }

                var updatedObj = Mapper.Map<tQQSQLView>(model);
                var exVtsListQuery = entityConnection.tQQSQLViews.Where(s => s.SQLViewId == updatedObj.SQLViewId);
                if (exVtsListQuery == null) { throw new Exception(string.Format("{0} is not found.", "View")); }
                // Status is chosen from the request. It is AllSaved only when there is at least
                // one controlling table and at least one selected column, otherwise InProcess. For
                // example, one controlling table and zero selected columns gives InProcess. If the
                // status row is not found, StatusId keeps the value the mapper set.
                if (model.ViewControllingTableList.Count > 0 && model.ViewSelectedColumnsList.Count > 0)
                {
                    // The enum's description text is matched against StatusDescription, so the
                    // stored text must equal the enum description exactly.
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var allSaved = entityConnection.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (allSaved != null)
                    {
                        updatedObj.StatusId = allSaved.StatusId;
                    }
                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var inProcess = entityConnection.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (inProcess != null)
                    {
                        updatedObj.StatusId = inProcess.StatusId;
                    }
                }
                updatedObj.ChangedBy = userDetail.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                entityConnection.tQQSQLViews.Attach(updatedObj);
                entityConnection.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                // Holds the SQLViewTableId of every existing table row sent back in this request.
                // It decides which columns, conditions and tables survive the deletions below, and
                // which request columns and conditions appear in the result. New rows have id 0
                // and are never added to it.
                var listUpdatedIDs = new List<int>();
                // Fetched again without the lockout filter. The same Id already matched
                // userDetail, so UserName is available for the audit fields below.
                var userinfo = entityConnection.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);

                // A SQLViewTableId of 0 marks a new controlling table, and any other value marks
                // an existing row to overwrite.
                foreach (ViewTableListBindingModel item in model.ViewControllingTableList)
                {
                    var add = Mapper.Map<tQQSQLViewTable>(item);
                    if (add.SQLViewTableId == 0)
                    {
                        // A new row is tied to a real table by name within model.DatabaseId. If no
                        // table has that name, the item is neither added nor recorded, so it is
                        // dropped from the view.
                        var table = entityConnection.tQQTables.FirstOrDefault(s => s.TableName == item.TableName && s.DatabaseId == model.DatabaseId);
                        if (table != null)
                        {
                            add.TableId = table.TableId;
                            add.DateLastChanged = DateTime.Now;
                            add.DateCreated = DateTime.Now;
                            add.CreatedBy = userinfo.UserName;
                            add.ChangedBy = userinfo.UserName;
                            // Each new controlling table gets OrderIndex 1. New dependent tables
                            // below keep whatever OrderIndex the mapper set.
                            add.OrderIndex = 1;
                            entityConnection.tQQSQLViewTables.Add(add);
                        }
                    }
                    else
                    {
                        add.DateLastChanged = DateTime.Now;
                        add.ChangedBy = userinfo.UserName;
                        // The id is recorded before attaching so the orphan queries below treat
                        // this row as kept.
                        listUpdatedIDs.Add(add.SQLViewTableId);
                        entityConnection.tQQSQLViewTables.Attach(add);
                        entityConnection.Entry(add).State = System.Data.Entity.EntityState.Modified;
                    }
                }
                // Same add-or-overwrite handling as the controlling loop, applied to dependent
                // tables. Their ids also go into listUpdatedIDs.
                foreach (ViewTableListBindingModel item in model.ViewDependentTableList)
                {
                    var col = Mapper.Map<tQQSQLViewTable>(item);
                    if (col.SQLViewTableId == 0)
                    {
                        var table = entityConnection.tQQTables.FirstOrDefault(s => s.TableName == item.TableName && s.DatabaseId == model.DatabaseId);
                        if (table != null)
                        {
                            col.TableId = table.TableId;
                            col.DateLastChanged = DateTime.Now;
                            col.DateCreated = DateTime.Now;
                            col.CreatedBy = userinfo.UserName;
                            col.ChangedBy = userinfo.UserName;
                            entityConnection.tQQSQLViewTables.Add(col);
                        }
                    }
                    else
                    {
                        col.DateLastChanged = DateTime.Now;
                        col.ChangedBy = userinfo.UserName;
                        listUpdatedIDs.Add(col.SQLViewTableId);
                        entityConnection.tQQSQLViewTables.Attach(col);
                        entityConnection.Entry(col).State = System.Data.Entity.EntityState.Modified;
                    }
                }                

                //clear join column list then insert with updated data
                var orphanJoinCol = entityConnection.tQQSQLViewJoinColumns.Where(s => s.SQLViewId == model.SQLViewId).ToList();
                entityConnection.tQQSQLViewJoinColumns.RemoveRange(orphanJoinCol);

                //delete extra columns not in updated list
                var orphanCol = entityConnection.tQQSQLViewColumns.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains((int)s.SQLViewTableId) && s.SQLViewTableId != null).ToList();
                entityConnection.tQQSQLViewColumns.RemoveRange(orphanCol);

                //delete extra where conditions not in updated list
                var whereCond = entityConnection.tQQSQLViewConditions.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains((int)s.SQLViewTableId) && s.SQLViewTableId != null).ToList();
                entityConnection.tQQSQLViewConditions.RemoveRange(whereCond);

                //delete extra tables not in updated list
                var orphanTables = entityConnection.tQQSQLViewTables.Where(s => s.SQLViewId == model.SQLViewId && !listUpdatedIDs.Contains(s.SQLViewTableId)).ToList();
                entityConnection.tQQSQLViewTables.RemoveRange(orphanTables);

                entityConnection.SaveChanges();

                if (model.ViewDependentTableList.Count > 0)
                {
                    foreach (ViewTableListBindingModel model_dependentTable in model.ViewDependentTableList)
                    {
                        foreach (ViewJoinColumnBindingModel joinCol in model_dependentTable.JoinColumn)
                        {
                            var join = Mapper.Map<tQQSQLViewJoinColumn>(joinCol);
                            // Resetting the id makes every join an insert rather than a reuse of a
                            // deleted row's key.
                            join.SQLViewJoinColumnId = 0;
                            join.DateLastChanged = DateTime.Now;
                            join.DateCreated = DateTime.Now;
                            join.CreatedBy = userinfo.UserName;
                            join.ChangedBy = userinfo.UserName;
                            // The left side is found by alias within joinCol.SQLViewId. When the
                            // alias is found, the column is found by ColumnName within that
                            // table's TableId, and a missing column sets LeftTableColumnId to
                            // null. When the alias is not found, both ids keep their mapped
                            // values.
                            var leftTable = entityConnection.tQQSQLViewTables.FirstOrDefault(a => a.TableAlias == joinCol.LeftTableAlias && a.SQLViewId == joinCol.SQLViewId);
                            if (leftTable != null)
                            {
                                join.LeftViewTableId = leftTable.SQLViewTableId;
                                var leftColTable = entityConnection.tQQTableColumns.FirstOrDefault(a => a.TableId == leftTable.TableId && a.ColumnName == joinCol.LeftColumnName);
                                if (leftColTable != null)
                                {
                                    join.LeftTableColumnId = leftColTable.TableColumnId;
                                }
                                else
                                {
                                    join.LeftTableColumnId = null;
                                }
                            }
                            // Mirrors the left-side resolution for the right side of the join.
                            var rightTable = entityConnection.tQQSQLViewTables.FirstOrDefault(a => a.TableAlias == joinCol.RightTableAlias && a.SQLViewId == joinCol.SQLViewId);
                            if (rightTable != null)
                            {
                                join.RightViewTableId = rightTable.SQLViewTableId;
                                var rightColTable = entityConnection.tQQTableColumns.FirstOrDefault(a => a.TableId == rightTable.TableId && a.ColumnName == joinCol.RightColumnName);
                                if (rightColTable != null)
                                {
                                    join.RightTableColumnId = rightColTable.TableColumnId;
                                }
                                else
                                {
                                    join.RightTableColumnId = null;
                                }
                            }
                            entityConnection.tQQSQLViewJoinColumns.Add(join);
                        }
                    }
                    // The second save inserts the rebuilt join columns.
                    entityConnection.SaveChanges();
                }
                var viewTablesList = new UpdateViewTablesListViewModel();
                // Reloads the view with its columns, conditions, join columns and tables so the
                // response reflects what was just saved.
                var dbView = entityConnection.tQQSQLViews.Include(v => v.tQQSQLViewColumns).Include(v => v.tQQSQLViewConditions).
                    Include(v => v.tQQSQLViewJoinColumns).Include(v => v.tQQSQLViewTables).Where(s => s.SQLViewId == model.SQLViewId).FirstOrDefault();

                if (dbView == null) { throw new Exception(string.Format("{0} is not found.", "View")); }
                var dbViewDetail = Mapper.Map<GetCreatedViewDetailViewModel>(dbView);

                var ctrlTables = dbView.tQQSQLViewTables.Where(s => s.IsControllingTable == true).AsEnumerable();
                dbViewDetail.ViewControllingTableList = ctrlTables.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                // Dependent tables are ordered by DateLastChanged, the timestamps set in the loops
                // above.
                var depTables = dbView.tQQSQLViewTables.Where(s => s.IsControllingTable == false).OrderBy(a => a.DateLastChanged).AsEnumerable();
                dbViewDetail.ViewDependentTableList = depTables.Select(f => Mapper.Map<GetViewTableListViewModel>(f)).ToList();

                // These lists grow as the loops run. Controlling tables are added first, and each
                // dependent table is appended after its own relationship query, so dependent table
                // i is compared against all controlling tables plus dependents 0 to i-1. Example:
                // controlling A and dependents B then C give B the list N'A' and C the list
                // N'A',N'B'.
                var relatingTableList = new List<string>();
                var relatingTableAliasList = new List<string>();
                var tempDb = entityConnection.tQQDatabases.FirstOrDefault(s => s.DatabaseId  == model.DatabaseId);
                for (int i = 0; i < dbViewDetail.ViewControllingTableList.Count; i++)
                {
                    var conTableId = dbViewDetail.ViewControllingTableList[i].TableId;
                    var table = entityConnection.tQQTables.FirstOrDefault(s => s.TableId == conTableId);
                    if (table != null)
                    {
                        dbViewDetail.ViewControllingTableList[i].TableName = table.TableName;  
                        // Each name is wrapped as N'name' and later comma-joined into a single
                        // text parameter.
                        relatingTableList.Add("N'" + dbViewDetail.ViewControllingTableList[i].TableName + "'");
                        relatingTableAliasList.Add(dbViewDetail.ViewControllingTableList[i].TableAlias);
                    }
                }
                for (int i = 0; i < dbViewDetail.ViewDependentTableList.Count; i++)
                {
                    var childTableId = dbViewDetail.ViewDependentTableList[i].TableId;
                    var table = entityConnection.tQQTables.FirstOrDefault(s => s.TableId == childTableId);
                    if (table != null)
                    {
                        dbViewDetail.ViewDependentTableList[i].TableName = table.TableName;
                        var QTableName = "N'" + dbViewDetail.ViewDependentTableList[i].TableName + "'";
                        var QTableAlias = dbViewDetail.ViewDependentTableList[i].TableAlias;
                        // When the database row is missing, OnClauses keeps whatever the mapper
                        // set.
                        if (tempDb != null)
                        {
                            // Values go in as NpgsqlParameter objects rather than being
                            // concatenated into the query text.
                            var spQuery = "SELECT * FROM public.\"fQQSearchingFKRelationShip\"(@DatabaseName, @targetTable, @targetAlias, @relatingTables, @relatingAliases);";
                            NpgsqlParameter[] sParams = {
                                new NpgsqlParameter() {ParameterName = "@DatabaseName", Value = tempDb.Database, Direction = ParameterDirection.Input},
                                new NpgsqlParameter() {ParameterName = "@targetTable", Value = QTableName, Direction = ParameterDirection.Input},
                                new NpgsqlParameter() {ParameterName = "@targetAlias", Value = QTableAlias, Direction = ParameterDirection.Input},
                                new NpgsqlParameter() {ParameterName = "@relatingTables", Value = String.Join(",",relatingTableList), Direction = ParameterDirection.Input},
                                new NpgsqlParameter() {ParameterName = "@relatingAliases", Value = String.Join(",", relatingTableAliasList), Direction = ParameterDirection.Input}
                             };
                            var spResults = _executor.ExecuteRawQuery<GetOnClauseRelationshipViewModel>(spQuery, sParams);
                            dbViewDetail.ViewDependentTableList[i].OnClauses = spResults;
                        }
                    }
                    // This appends even when the table lookup failed, using the TableName the
                    // mapper set.
                    relatingTableList.Add("N'" + dbViewDetail.ViewDependentTableList[i].TableName + "'");
                    relatingTableAliasList.Add(dbViewDetail.ViewDependentTableList[i].TableAlias);
                    // For each join column of this dependent table, id lookups fill the aliases,
                    // table names (through the tQQTable navigation), column names and join type
                    // description. A lookup that finds nothing leaves that field as mapped.
                    for (int k = 0; k < dbViewDetail.ViewDependentTableList[i].JoinColumn.Count; k++)
                    {
                        var leftTableId = dbViewDetail.ViewDependentTableList[i].JoinColumn[k].LeftViewTableId;
                        var leftTable = entityConnection.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == leftTableId);
                        if (leftTable != null)
                        {
                            dbViewDetail.ViewDependentTableList[i].JoinColumn[k].LeftTableAlias = leftTable.TableAlias;
                            dbViewDetail.ViewDependentTableList[i].JoinColumn[k].LeftTableName = leftTable.tQQTable.TableName;
                            
                        }

                        var rightTableId = dbViewDetail.ViewDependentTableList[i].JoinColumn[k].RightViewTableId;
                        var rightTable = entityConnection.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == rightTableId);
                        if (rightTable != null)
                        {
                            dbViewDetail.ViewDependentTableList[i].JoinColumn[k].RightTableAlias = rightTable.TableAlias;
                            dbViewDetail.ViewDependentTableList[i].JoinColumn[k].RightTableName = rightTable.tQQTable.TableName;
                        }

                        var leftColumnId = dbViewDetail.ViewDependentTableList[i].JoinColumn[k].LeftTableColumnId;
                        var leftCol = entityConnection.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == leftColumnId);
                        if (leftCol != null)
                        {
                            dbViewDetail.ViewDependentTableList[i].JoinColumn[k].LeftColumnName = leftCol.ColumnName;
                        }

                        var rightColumnId = dbViewDetail.ViewDependentTableList[i].JoinColumn[k].RightTableColumnId;
                        var rightCol = entityConnection.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == rightColumnId);
                        if (rightCol != null)
                        {
                            dbViewDetail.ViewDependentTableList[i].JoinColumn[k].RightColumnName = rightCol.ColumnName;
                        }

                        var joinTypeId = dbViewDetail.ViewDependentTableList[i].JoinColumn[k].JoinTypeId;
                        var joinType = entityConnection.tQQJoinTypes.FirstOrDefault(s => s.JoinTypeId == joinTypeId);
                        if (joinType != null)
                        {
                            dbViewDetail.ViewDependentTableList[i].JoinColumn[k].JoinType = joinType.JoinTypeDescription;
                        }
                    }
                }
                // The lists are assigned by reference, so the TableName writes in the loops below
                // also land in viewTablesList.
                viewTablesList.ViewControllingTableList = dbViewDetail.ViewControllingTableList;
                viewTablesList.ViewDependentTableList = dbViewDetail.ViewDependentTableList;
                

                // One query text serves every table. Only the parameters change per call.
                var spQueryColumn = "SELECT * FROM public.\"fQQGetColumnsOfTable\"(@tableName, @DatabaseName)";
                for (int i = 0; i < dbViewDetail.ViewControllingTableList.Count; i++)
                {
                    var tableId = dbViewDetail.ViewControllingTableList[i].TableId;
                    var table = entityConnection.tQQTables.FirstOrDefault(s => s.TableId == tableId);
                    if (table != null)
                    {
                        dbViewDetail.ViewControllingTableList[i].TableName = table.TableName;
                    }
                    // Each controlling table gets a selected-table entry whose Columns come live
                    // from fQQGetColumnsOfTable for its name in tempDb.Database.
                    GetViewSelectedTableListViewModel selectTable = new GetViewSelectedTableListViewModel();
                    selectTable.Table = dbViewDetail.ViewControllingTableList[i].TableName;
                    selectTable.SQLViewTableId = dbViewDetail.ViewControllingTableList[i].SQLViewTableId;
                    selectTable.TableAlias = dbViewDetail.ViewControllingTableList[i].TableAlias;
                    NpgsqlParameter[] sqlParam = {
                                new NpgsqlParameter() {ParameterName = "@DatabaseName", Value = tempDb.Database, Direction = ParameterDirection.Input},
                                new NpgsqlParameter() {ParameterName = "@tableName", Value = selectTable.Table, Direction = ParameterDirection.Input}                                
                             };
                    var selectedCols = _executor.ExecuteRawQuery<GetViewSelectedTableColumnListViewModel>(spQueryColumn, sqlParam);
                    viewTablesList.ViewSelectedTablesList.Add(selectTable);
                    // Position i is the entry just added only while ViewSelectedTablesList starts
                    // out empty in the new view model.
                    viewTablesList.ViewSelectedTablesList[i].Columns = selectedCols;
                }

                // Dependent tables follow the controlling ones in ViewSelectedTablesList. Here
                // Columns is set on the local entry directly.
                for (int i = 0; i < dbViewDetail.ViewDependentTableList.Count; i++)
                {
                    var tableId = dbViewDetail.ViewDependentTableList[i].TableId;
                    var table = entityConnection.tQQTables.FirstOrDefault(s => s.TableId == tableId);
                    if (table != null)
                    {
                        dbViewDetail.ViewDependentTableList[i].TableName = table.TableName;
                    }
                    GetViewSelectedTableListViewModel depSelectTable = new GetViewSelectedTableListViewModel();
                    depSelectTable.Table = dbViewDetail.ViewDependentTableList[i].TableName;
                    depSelectTable.SQLViewTableId = dbViewDetail.ViewDependentTableList[i].SQLViewTableId;
                    depSelectTable.TableAlias = dbViewDetail.ViewDependentTableList[i].TableAlias;
                    NpgsqlParameter[] sqlParam = {
                                new NpgsqlParameter() {ParameterName = "@DatabaseName", Value = tempDb.Database, Direction = ParameterDirection.Input},
                                new NpgsqlParameter() {ParameterName = "@tableName", Value = depSelectTable.Table, Direction = ParameterDirection.Input}
                             };
                    var selectedCols = _executor.ExecuteRawQuery<GetViewSelectedTableColumnListViewModel>(spQueryColumn, sqlParam);
                    viewTablesList.ViewSelectedTablesList.Add(depSelectTable);
                    depSelectTable.Columns = selectedCols;
                }

                // Selected columns are taken from the request, not the database, and are never
                // added to the context, so they are not saved here. A column is kept when its
                // SQLViewTableId is in listUpdatedIDs or is 0. Example: with {4,7}, columns on 4
                // and 0 stay and a column on 9 is dropped.
                var dbViewColumns = model.ViewSelectedColumnsList.Select(f => Mapper.Map<tQQSQLViewColumn>(f))
                                                                       .Where(r => listUpdatedIDs.Any(a => a == r.SQLViewTableId) || r.SQLViewTableId == 0)
                                                                       .ToList();
                viewTablesList.ViewSelectedColumnsList = dbViewColumns.Select(f => Mapper.Map<GetViewColumnListViewModel>(f)).ToList();
                // Each kept column gets its TableAlias, ColumnName and IsDataType from id lookups,
                // and a missed lookup leaves the mapped value.
                for (int i = 0; i < viewTablesList.ViewSelectedColumnsList.Count; i++)
                {
                    var viewTableId = viewTablesList.ViewSelectedColumnsList[i].SQLViewTableId;
                    var viewTable = entityConnection.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == viewTableId);
                    if (viewTable != null)
                    {
                        viewTablesList.ViewSelectedColumnsList[i].TableAlias = viewTable.TableAlias;
                    }
                    var columnId = viewTablesList.ViewSelectedColumnsList[i].TableColumnId;
                    var column = entityConnection.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == columnId);
                    if (column != null)
                    {
                        viewTablesList.ViewSelectedColumnsList[i].ColumnName = column.ColumnName;
                        viewTablesList.ViewSelectedColumnsList[i].IsDataType = column.ISDataType;
                    }
                }

                // Conditions use the same id filter as columns and are likewise only mapped, not
                // saved.
                var dbViewConditions = model.ViewConditionsList.Select(f => Mapper.Map<tQQSQLViewCondition>(f))
                                                                       .Where(r => listUpdatedIDs.Any(a => a == r.SQLViewTableId) || r.SQLViewTableId == 0)
                                                                       .ToList();
                viewTablesList.ViewConditionsList = dbViewConditions.Select(f => Mapper.Map<GetViewConditionListViewModel>(f)).ToList();
                for (int i = 0; i < viewTablesList.ViewConditionsList.Count; i++)
                {
                    var columnId = viewTablesList.ViewConditionsList[i].TableColumnId;
                    var column = entityConnection.tQQTableColumns.FirstOrDefault(s => s.TableColumnId == columnId);
                    if (column != null)
                    {
                        viewTablesList.ViewConditionsList[i].ColumnName = column.ColumnName;
                        viewTablesList.ViewConditionsList[i].IsDataType = column.ISDataType;
                    }

                    var viewTableId = viewTablesList.ViewConditionsList[i].SQLViewTableId;
                    var viewTable = entityConnection.tQQSQLViewTables.FirstOrDefault(s => s.SQLViewTableId == viewTableId);
                    if (viewTable != null)
                    {
                        viewTablesList.ViewConditionsList[i].TableAlias = viewTable.TableAlias;
                    }

                    // Adds the condition type's Label to the fields filled for each condition,
                    // next to the column and alias lookups above.
                    var conditionTypeId = viewTablesList.ViewConditionsList[i].ConditionTypeId;
                    var conditionType = entityConnection.tQQConditionTypes.FirstOrDefault(s => s.ConditionTypeId == conditionTypeId);
                    if (conditionType != null)
                    {
                        viewTablesList.ViewConditionsList[i].ConditionType = conditionType.Label;
                    }
                }

                viewTablesList.ViewStatus = dbView.tQQStatus.StatusDescription;

                return viewTablesList;
            }
        }
    }
}
