/*
 * Loads one saved view definition from the MySQL metadata context and expands it into a detail
 * model. The model holds selected columns, controlling and dependent tables, join columns,
 * conditions, suggested ON clauses, the target database's tables with their columns, and the saved
 * queries that read from the view. The user and the database are checked first, and a failed check
 * throws before the view is read. Names and labels are then filled in by one lookup per id against
 * the metadata tables. Stored procedures called through the same context supply the foreign-key ON
 * clauses and the schema listings.
 */
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;
using System.Web.UI;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepository : IManageViewRepository
    {
        /// <summary>
        /// Takes the view id, a request whose DatabaseId selects the target database, and a user
        /// id. Returns the filled model, or throws a plain Exception when the user, the database or
        /// the view is not found.
        /// </summary>
        private GetCreatedViewDetailViewModel GetDetailCreatedViewMySQL(int id, CommonEQQRequestModel model, string userId)
        {
            // Every lookup and procedure call below shares this one context, which is disposed
            // when the method returns or throws.
            using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
            {
                // A user with LockoutEnabled set is treated the same as a missing user and gets
                // the same message.
                var user = db.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception((string)"User Id is not found or inactive.");
                }

                // Only an active database row passes this check.
                var db_mapping = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (db_mapping == null)
                {
                    throw new Exception((string)"Database Id is not found or inactive.");
                }


                // The four Include paths load the view's columns, conditions, join columns and
                // tables together with the view row, so the mapper and the loops below can read
                // these collections.
                var rs_row = db.tqqsqlviews.Include("tqqsqlviewcolumns")
                    .Include("tqqsqlviewconditions")
                    .Include("tqqsqlviewjoincolumns")
                    .Include("tqqsqlviewtables").Where(s => s.SQLViewId == id).FirstOrDefault();
                if (rs_row == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Fetched again without the IsActive filter. The stored-procedure steps below run
                // only when this row is non-null.
                var db_account = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();

                // The loops below index into ViewSelectedColumnsList, ViewConditionsList and
                // JoinColumn and add to ViewSelectedTablesList without null checks, so the mapping
                // must leave these lists non-null.
                GetCreatedViewDetailViewModel rs = Mapper.Map<GetCreatedViewDetailViewModel>(rs_row);

                #region Select Clause
                // Ordering by length first and then ordinally gives spreadsheet column order. For
                // example, Z, AA, B and A sort as A, B, Z, AA, where a plain ordinal sort would
                // give A, AA, B, Z.
                rs.ViewSelectedColumnsList = rs.ViewSelectedColumnsList.OrderBy(p => p.ExcelColumn.Length)
                                                                  .ThenBy(p => p.ExcelColumn, StringComparer.Ordinal)
                                                                  .ToList();
                #endregion

                // Stays null when no status row matches StatusId.
                rs.Status = db.tqqstatus.Where(a => a.StatusId == rs.StatusId)
                              .Select(a => a.StatusDescription)
                              .FirstOrDefault();

                #region Controlling Tables Mapping from FROM and JOIN clauses
                // Controlling tables keep the order of the loaded collection, because no sort is
                // applied.
                rs.ViewControllingTableList = rs_row.tqqsqlviewtables
                                                    .Where(s => s.IsControllingTable == true)
                                                    .AsEnumerable()
                                                    .Select(f => Mapper.Map<GetViewTableListViewModel>(f))
                                                    .ToList();
                #endregion

                #region Create List of Related Tables
                // Dependent tables are ordered by OrderIndex. The ON-clause step below lets each
                // one relate only to controlling tables and to dependents that come earlier in
                // this order.
                var order_of_tables = rs_row.tqqsqlviewtables.Where(s => s.IsControllingTable == false)
                                                             .OrderBy(a => a.OrderIndex)
                                                             .AsEnumerable();

                rs.ViewDependentTableList = order_of_tables.Select(f => Mapper.Map<GetViewTableListViewModel>(f))
                                                           .ToList();
                #endregion

                #region On Clauses
                // Running lists of the tables already placed in the view, with names wrapped as
                // N'name', and their aliases. They are passed comma-joined to the foreign-key
                // procedure.
                var list_controlling_tables = new List<string>();
                var list_controlling_alias = new List<string>();

                for (int c = 0; c < rs.ViewControllingTableList.Count; c++)
                {
                    var viewTableId = rs.ViewControllingTableList[c].TableId;
                    var view_table = db.tqqtables.Where(s => s.TableId == viewTableId).FirstOrDefault();

                    // A controlling table with no match in tqqtables keeps its mapped name and is
                    // left out of both running lists.
                    if (view_table != null)
                    {
                        rs.ViewControllingTableList[c].TableName = view_table.TableName;
                        list_controlling_tables.Add($"N'{rs.ViewControllingTableList[c].TableName}'");
                        list_controlling_alias.Add(rs.ViewControllingTableList[c].TableAlias);
                    }
                }

                for (int c = 0; c < rs.ViewDependentTableList.Count; c++)
                {
                    var viewTableId = rs.ViewDependentTableList[c].TableId;
                    var view_table = db.tqqtables.Where(s => s.TableId == viewTableId).FirstOrDefault();

                    if (view_table != null)
                    {
                        rs.ViewDependentTableList[c].TableName = view_table.TableName;


                        // The wrapped name has the same N'…' form as the entries in the running
                        // list.
                        var dependentTable = $"N'{rs.ViewDependentTableList[c].TableName}'";
                        var dependentAlias = rs.ViewDependentTableList[c].TableAlias;


                        // When there is no database row, OnClauses keeps whatever the mapper
                        // produced.
                        if (db_account != null)
                        {
                            var query = $"call pQQSearchingFKRelationShip (@DatabaseName, @targetTable, @targetAlias, @relatingTables, @relatingAliases)";
                            // Each call binds by parameter name, so the target table and alias,
                            // plus the joined lists of earlier tables and aliases, reach the
                            // procedure under the names used in the call text.
                            MySqlParameter[] parmsGetDropView = {
                                new MySqlParameter() { ParameterName = "@DatabaseName", Value = db_account.Database, Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter() { ParameterName = "@targetTable", Value = dependentTable, Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter() { ParameterName = "@targetAlias", Value = dependentAlias, Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter() { ParameterName = "@relatingTables", Value = string.Join(",", list_controlling_tables), Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter() { ParameterName = "@relatingAliases", Value = string.Join(",", list_controlling_alias), Direction = System.Data.ParameterDirection.Input }
                            };
                            // Example: with controlling table A and dependents B then C, B is
                            // checked against "N'A'" and C against "N'A',N'B'".
                            var ds = db.Database.SqlQuery<GetOnClauseRelationshipViewModel>(query, parmsGetDropView).ToList();

                            rs.ViewDependentTableList[c].OnClauses = ds;
                        }
                    }

                    // Added outside the null check above, so later dependents still list this
                    // table when its name lookup failed. In that case the name is whatever the
                    // mapper produced.
                    list_controlling_tables.Add($"N'{rs.ViewDependentTableList[c].TableName}'");
                    list_controlling_alias.Add(rs.ViewDependentTableList[c].TableAlias);

                    #region Join Columns
                    // Each join column has its view-table ids resolved to an alias and a table
                    // name, its column ids resolved to column names, and its join type id resolved
                    // to a description. An id with no match leaves that field as mapped.
                    for (int h = 0; h < rs.ViewDependentTableList[c].JoinColumn.Count; h++)
                    {
                        var leftTableId = rs.ViewDependentTableList[c].JoinColumn[h].LeftViewTableId;
                        var leftTable = db.tqqsqlviewtables.Where(s => s.SQLViewTableId == leftTableId).FirstOrDefault();

                        if (leftTable != null)
                        {
                            rs.ViewDependentTableList[c].JoinColumn[h].LeftTableAlias = leftTable.TableAlias;
                            rs.ViewDependentTableList[c].JoinColumn[h].LeftTableName = leftTable.tqqtable.TableName;
                        }

                        var rightTableId = rs.ViewDependentTableList[c].JoinColumn[h].RightViewTableId;
                        var rightTable = db.tqqsqlviewtables.Where(s => s.SQLViewTableId == rightTableId).FirstOrDefault();

                        if (rightTable != null)
                        {
                            rs.ViewDependentTableList[c].JoinColumn[h].RightTableAlias = rightTable.TableAlias;
                            rs.ViewDependentTableList[c].JoinColumn[h].RightTableName = rightTable.tqqtable.TableName;
                        }

                        var leftColumnId = rs.ViewDependentTableList[c].JoinColumn[h].LeftTableColumnId;
                        var leftColumn = db.tqqtablecolumns.Where(s => s.TableColumnId == leftColumnId).FirstOrDefault();

                        if (leftColumn != null)
                        {
                            rs.ViewDependentTableList[c].JoinColumn[h].LeftColumnName = leftColumn.ColumnName;
                        }

                        var rightColumnId = rs.ViewDependentTableList[c].JoinColumn[h].RightTableColumnId;
                        var rightColumn = db.tqqtablecolumns.Where(s => s.TableColumnId == rightColumnId).FirstOrDefault();

                        if (rightColumn != null)
                        {
                            rs.ViewDependentTableList[c].JoinColumn[h].RightColumnName = rightColumn.ColumnName;
                        }

                        var joinTypeId = rs.ViewDependentTableList[c].JoinColumn[h].JoinTypeId;
                        var joinType = db.tqqjointypes.Where(s => s.JoinTypeId == joinTypeId).FirstOrDefault();

                        if (joinType != null)
                        {
                            rs.ViewDependentTableList[c].JoinColumn[h].JoinType = joinType.JoinTypeDescription;
                        }
                    }
                    #endregion
                }
                #endregion

                #region Select Clause
                // Fills the alias, column name and data-type flag of each selected column through
                // its view-table id and column id. Each lookup is skipped when no row matches.
                for (var sel = 0; sel < rs.ViewSelectedColumnsList.Count; sel++)
                {
                    var viewTableId = rs.ViewSelectedColumnsList[sel].SQLViewTableId;
                    var viewTable = db.tqqsqlviewtables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTable != null)
                    {
                        rs.ViewSelectedColumnsList[sel].TableAlias = viewTable.TableAlias;
                    }

                    var columnId = rs.ViewSelectedColumnsList[sel].TableColumnId;
                    var tableColumn = db.tqqtablecolumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (tableColumn != null)
                    {
                        rs.ViewSelectedColumnsList[sel].ColumnName = tableColumn.ColumnName;
                        rs.ViewSelectedColumnsList[sel].IsDataType = tableColumn.ISDataType;
                    }
                }
                #endregion

                #region Where Clause
                // Resolves the column, the table alias and the condition-type label of each WHERE
                // condition in the same way. A missing row leaves the mapped values.
                for (var cond = 0; cond < rs.ViewConditionsList.Count; cond++)
                {
                    var columnId = rs.ViewConditionsList[cond].TableColumnId;
                    var tableColumn = db.tqqtablecolumns.Where(s => s.TableColumnId == columnId).FirstOrDefault();
                    if (tableColumn != null)
                    {
                        rs.ViewConditionsList[cond].ColumnName = tableColumn.ColumnName;
                        rs.ViewConditionsList[cond].IsDataType = tableColumn.ISDataType;
                    }

                    var viewTableId = rs.ViewConditionsList[cond].SQLViewTableId;
                    var viewTable = db.tqqsqlviewtables.Where(s => s.SQLViewTableId == viewTableId).FirstOrDefault();
                    if (viewTable != null)
                    {
                        rs.ViewConditionsList[cond].TableAlias = viewTable.TableAlias;
                    }

                    var conditionTypeId = rs.ViewConditionsList[cond].ConditionTypeId;
                    var conditionType = db.tqqconditiontypes.Where(s => s.ConditionTypeId == conditionTypeId).FirstOrDefault();
                    if (conditionType != null)
                    {
                        rs.ViewConditionsList[cond].ConditionType = conditionType.Label;
                    }
                }
                #endregion

                #region Database Tables and Columns
                // The schema listing runs only when the database row was found. Otherwise
                // DatabaseTablesList and ViewSelectedTablesList keep their mapped contents.
                if (db_account != null)
                {
                    var queryTables = $"call pQQGetListOfTables (@DatabaseName)";
                    MySqlParameter[] parmsGetDropView = {
                        new MySqlParameter() { ParameterName = "@DatabaseName", Value = db_account.Database, Direction = System.Data.ParameterDirection.Input }
                    };
                    // Lists every table of the named database for the model.
                    var dsTables = db.Database.SqlQuery<GetViewDatabaseTableListViewModel>(queryTables, parmsGetDropView).ToList();
                    rs.DatabaseTablesList = dsTables;

                    var queryColumnsFromTable = $"call pQQGetColumnsOfTable (@tableName, @DatabaseName)";

                    // ViewSelectedTablesList gets controlling tables first, then dependents, each
                    // paired with the columns returned for its name by pQQGetColumnsOfTable.
                    for (var c = 0; c < rs.ViewControllingTableList.Count; c++)
                    {
                        var table = new GetViewSelectedTableListViewModel();
                        table.Table = rs.ViewControllingTableList[c].TableName;
                        table.SQLViewTableId = rs.ViewControllingTableList[c].SQLViewTableId;
                        table.TableAlias = rs.ViewControllingTableList[c].TableAlias;


                        // A new parameter array is built for each call, because a parameter object
                        // is bound to one execution and cannot be reused.
                        MySqlParameter[] parmsGetDropViews = {
                                new MySqlParameter() { ParameterName = "@DatabaseName", Value = db_account.Database, Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter() { ParameterName = "@tableName", Value = table.Table, Direction = System.Data.ParameterDirection.Input }
                            };
                        var dsDataColumns = db.Database.SqlQuery<GetViewSelectedTableColumnListViewModel>(queryColumnsFromTable, parmsGetDropViews).ToList();

                        rs.ViewSelectedTablesList.Add(table);
                        // Index c points at the table just added only when ViewSelectedTablesList
                        // starts empty. Writing through table.Columns would not depend on that.
                        rs.ViewSelectedTablesList[c].Columns = dsDataColumns;
                    }

                    for (var c = 0; c < rs.ViewDependentTableList.Count; c++)
                    {
                        var table = new GetViewSelectedTableListViewModel();
                        table.Table = rs.ViewDependentTableList[c].TableName;
                        table.SQLViewTableId = rs.ViewDependentTableList[c].SQLViewTableId;
                        table.TableAlias = rs.ViewDependentTableList[c].TableAlias;

                        MySqlParameter[] parmsGetDropViews = {
                                new MySqlParameter() { ParameterName = "@DatabaseName", Value = db_account.Database, Direction = System.Data.ParameterDirection.Input },
                                new MySqlParameter() { ParameterName = "@tableName", Value = table.Table, Direction = System.Data.ParameterDirection.Input }
                            };
                        var dsDataColumns = db.Database.SqlQuery<GetViewSelectedTableColumnListViewModel>(queryColumnsFromTable, parmsGetDropViews).ToList();

                        rs.ViewSelectedTablesList.Add(table);
                        // Dependents sit after all controlling tables. For example, with two
                        // controlling tables, dependent c = 1 is at index 3. Like the loop above,
                        // this relies on the list starting empty.
                        rs.ViewSelectedTablesList[rs.ViewControllingTableList.Count + c].Columns = dsDataColumns;
                    }
                }
                #endregion

                #region Check if this View has been using in Query
                // Finds saved queries whose FromObjectName equals the view's SQLName. These are
                // listed as the queries that read from this view.
                var SQLExecs = db.tqqsqlexecs.Where(a => a.FromObjectName.Equals(rs.SQLName)).AsEnumerable();
                rs.QueryUsingViewList = SQLExecs.Select(f => Mapper.Map<GetQueryUsingViewViewModel>(f))
                                                .ToList();

                foreach (var item in rs.QueryUsingViewList)
                {
                    // Each query's status is looked up separately and stays null when there is no
                    // matching status row.
                    item.Status = db.tqqstatus.Where(a => a.StatusId == item.StatusId)
                                           .Select(a => a.StatusDescription)
                                           .FirstOrDefault();
                }
                #endregion

                // The model is returned after all lookups have finished, while the context is
                // still open. The context is disposed as the using block exits.
                return rs;
            }
        }
    }
}
