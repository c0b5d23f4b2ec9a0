/*
 * Implements two MySQL-side operations of the view-management repository, each opening its own
 * MySQLEQQueryEntities context per call. GetManageViewsMySQL first checks that the user exists
 * with LockoutEnabled false, then builds a Dynamic LINQ query over stored view records from the
 * request's order, filters and paging. It then fills each returned row with its status description
 * and its column list read from INFORMATION_SCHEMA. UnionAllAnyViewMySQL builds a script that
 * drops and recreates a view whose body unions the selected views. It stores that script on the
 * passed record and runs it one statement at a time.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic;
using System.Text;
using System.Text.RegularExpressions;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepository : IManageViewRepository
    {
        /// <summary>
        /// Get View Manage Views in MySQL DBMS
        /// </summary>
        private GetViewsManageViewModel GetManageViewsMySQL(QueryModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                // The user check runs before any view query, so an unknown user or one with
                // LockoutEnabled true gets an exception and no data.
                var objUser = context.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (objUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var query = context.tqqsqlviews.AsQueryable();
                if (model.Order != null)
                {
                    // Field name and sort type are joined into a Dynamic LINQ order string, e.g.
                    // FieldName "ViewName" with Type "desc" gives "ViewName desc"; without an
                    // Order the rows sort by SQLName ascending.
                    query = query.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    query = query.OrderBy(s => s.SQLName);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> conditionStrings = new List<string>();
                    foreach (FilterModel filterItem in model.Filters)
                    {
                        // A filter with a null or empty value is skipped entirely and adds no
                        // condition.
                        if (!string.IsNullOrEmpty(filterItem.FilterValue))
                        {
                            if (filterItem.FieldName == "StatusId")
                            {
                                string conditionString = string.Empty;
                                // A StatusId value is split on commas into an OR group, e.g. "1,3"
                                // becomes "(StatusId=1 or StatusId=3)", with each piece inserted
                                // as written.
                                string[] values = filterItem.FilterValue.Split(new char[] { ',' });
                                foreach (string value in values)
                                {
                                    if (!string.IsNullOrEmpty(conditionString))
                                    {
                                        conditionString += " or ";
                                    }
                                    conditionString += string.Format("{0}={1}", filterItem.FieldName, value);
                                }
                                conditionString = "(" + conditionString + ")";
                                conditionStrings.Add(conditionString);
                            }
                            else if (filterItem.FieldName == "DatabaseId")
                            {
                                int dbId;
                                // If the value does not parse, dbId stays 0 and is looked up like
                                // any other id; with no matching active database the exception
                                // below is thrown.
                                Int32.TryParse(filterItem.FilterValue, out dbId);
                                var objDatabase = context.tqqdatabases.Where(s => s.DatabaseId == dbId && s.IsActive == true).FirstOrDefault();
                                if (objDatabase != null)
                                {
                                    // The database id filter becomes a match on SQLCatalog against
                                    // that database's name, since view records are filtered by
                                    // catalog here.
                                    string conditionString = string.Format("SQLCatalog = \"{0}\"", objDatabase.Database);
                                    conditionStrings.Add(conditionString);
                                }
                                else
                                {
                                    throw new Exception("Database Id is not found or inactive.");
                                }
                            }
                            else
                            {
                                // Every other field is turned into a condition by the shared
                                // helper, which receives the view type, the field name and the raw
                                // value.
                                var conditionString = Utility.GetWhereConditionString(typeof(tQQSQLView), filterItem.FieldName, filterItem.FilterValue, null);
                                conditionStrings.Add(conditionString);
                            }
                        }
                    }

                    // All collected conditions must hold together, so two or more are joined with
                    // AND into one Where clause.
                    if (conditionStrings.Count > 0)
                    {
                        if (conditionStrings.Count > 1)
                        {
                            string conditionString = string.Join(" AND ", conditionStrings);
                            query = query.Where(conditionString);
                        }
                        else
                        {
                            query = query.Where(conditionStrings[0]);
                        }
                    }
                }

                // The total is counted after filtering but before paging, so TotalItems reflects
                // the whole filtered set.
                int totalItem = query.Count();
                if (model.GetAll)
                {
                    // With GetAll every filtered row is returned and the page is reported as 1.
                    model.Page = 1;
                }
                else
                {
                    // Page is 1-based: Page 3 with Count 10 skips 20 rows and takes 10.
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }

                // AsEnumerable runs the database query first, so the AutoMapper mapping happens in
                // memory.
                var views = query.AsEnumerable().Select(f => Mapper.Map<GetViewManageViewModel>(f))
                        .ToList();
                foreach (var item in views)
                {
                    // Each row costs one status lookup and one column query; a missing status
                    // leaves Status as an empty string.
                    var objStatus = context.tqqstatus.Where(a => a.StatusId == item.StatusId).FirstOrDefault();
                    item.Status = objStatus != null ? objStatus.StatusDescription : string.Empty;

                    // Columns are matched only by TABLE_NAME, passed as a parameter holding the
                    // view's SQLName.
                    string sqlColumns = "select COLUMN_NAME as ColumnName,DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";
                    MySqlParameter[] parameters = new MySqlParameter[]
                    {
                        new MySqlParameter
                        {
                            ParameterName = "@Table",
                            Value = item.SQLName,
                            Direction = ParameterDirection.Input
                        }
                    };
                    var columns = context.Database.SqlQuery<GetQueryViewColumnViewModel>(sqlColumns, parameters).ToList();
                    item.ViewColumnsList = columns;
                }

                GetViewsManageViewModel result = new GetViewsManageViewModel();
                result.Data = views;
                // ItemPerPage echoes the requested Count even when GetAll returned every row.
                result.ItemPerPage = model.Count;
                result.TotalItems = totalItem;
                result.CurrentPage = model.Page;
                return result;
            }
        }

        private UnionAllAnyViewModel UnionAllAnyViewMySQL(tqqsqlview tqqsqlview, List<SelectedViewsUnionAll> models, string unionType, string userId)
        {
            try
            {
                StringBuilder sbView = new StringBuilder();
                // The union body is generated from the selected views before the context is
                // opened.
                string createViewUnionAll = GenerateCreatedViewUnionAll(models, unionType, userId);
                using (var context = new MySQLEQQueryEntities())
                {
                    GetCreatedViewDetailViewModel viewModel1 = new GetCreatedViewDetailViewModel();
                    viewModel1.SQLName = tqqsqlview.SQLName;
                    // The script order is the drop segment, then the create header, then the union
                    // body after a blank line, so the old view is gone before it is recreated.
                    string droppedViewString = GenerateHelper.GenerateMySQLDroppedViewSegment(viewModel1);
                    sbView.AppendLine(droppedViewString);

                    GetCreatedViewDetailViewModel viewModel = new GetCreatedViewDetailViewModel();
                    viewModel.SQLName = tqqsqlview.SQLName;
                    viewModel.ViewName = tqqsqlview.ViewName;
                    viewModel.CreatedBy = tqqsqlview.CreatedBy;
                    string createdString = GenerateHelper.GenerateMySQLCreatedViewSegment(viewModel);
                    sbView.AppendLine(createdString);
                    sbView.AppendLine("\r\n" + createViewUnionAll);

                    //Create view
                    tqqsqlview.ViewContent = sbView.ToString();
                    // The lookbehind splits right after each semicolon and consumes the following
                    // whitespace, so each piece keeps its own semicolon; e.g. "A;\r\nB;" yields
                    // "A;", "B;" and an empty tail.
                    Regex myRegexObj = new Regex("(?<=;)\\s*", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    var sqlExecutes = myRegexObj.Split(tqqsqlview.ViewContent);
                    foreach (string sqlExecute in sqlExecutes)
                    {
                        // Empty or whitespace-only pieces, such as that tail, are not sent to the
                        // database.
                        if (sqlExecute.Length > 0 && !string.IsNullOrEmpty(sqlExecute.Trim()))
                        {
                            // Statements run one by one in order; if one fails, the earlier ones
                            // have already taken effect and the exception propagates.
                            context.Database.ExecuteSqlCommand(sqlExecute);
                        }
                    }

                    UnionAllAnyViewModel model = new UnionAllAnyViewModel();
                    model.SQLName = tqqsqlview.SQLName;
                    model.ViewName = tqqsqlview.ViewName;
                    return model;
                }
            }
            catch (Exception)
            {
                // The bare rethrow keeps the original stack trace; nothing here handles the error.
                throw;
            }
        }
    }
}
