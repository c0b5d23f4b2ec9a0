/*
 * Returns the SQL data type rows marked ExcelOK from the MySQL context as a sorted, filtered and
 * paged list of view models. GetDataTypes delegates to GetDataTypesMySQL, which creates a context
 * for each call and chains ordering, filters and paging onto one deferred query. That query is
 * counted and then fetched before the context is disposed. GetOrderingString checks the requested
 * sort before it reaches dynamic LINQ. A GetAll request has its Page set to 1 on the caller's
 * QueryModel.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System.Linq.Dynamic.Core;
using WelveRio.Models.ModelContexts.MySQLContext;

#endregion

namespace WelveRio.Models.Repository
{
    public class SQLDataTypeRepositoryMySQL : SQLDataTypeRepositoryBase
    {
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;

        public SQLDataTypeRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
        }

        public override GetSQLDataTypesViewModel GetDataTypes(QueryModel model)
        {
            try
            {
                return GetDataTypesMySQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetSQLDataTypesViewModel GetDataTypesMySQL(QueryModel model)
        {
            // Everything that touches the database, including the final ToList, must stay inside
            // this block, because the context is disposed at its end.
            using (var _context = _mySQLEQQDbContext.Create())
            {
                var entryDatas = _context.tqqsqldatatypes.Where(a => a.ExcelOK == true).AsQueryable();

                if (model.Order != null)
                    entryDatas = entryDatas.OrderBy(GetOrderingString(typeof(tqqsqldatatype), model.Order.FieldName, Convert.ToString(model.Order.Type)));
                else
                    entryDatas = entryDatas.OrderBy(s => s.DataTypeId);

                //Apply Filter
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> filterQuerySet = new List<string>();
                    foreach (var filter in model.Filters)
                    {
                        // Empty filter values are skipped. If none remain, no Where is added.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            //filter query is created here based on FieldName passed
                            string filterQuery = Utility.GetWhereConditionString(typeof(tqqsqldatatype), filter.FieldName, filter.FilterValue);
                            filterQuerySet.Add(filterQuery);

                        }

                    }

                    if (filterQuerySet.Count > 0)
                    {
                        if (filterQuerySet.Count > 1)
                        {
                            // All conditions must hold: two filters become "condA AND condB" in
                            // one dynamic Where.
                            string query = string.Join(" AND ", filterQuerySet);
                            entryDatas = entryDatas.Where(query);
                        }
                        else
                            entryDatas = entryDatas.Where(filterQuerySet[0]);
                    }
                }

                // This count is taken after filtering but before Skip and Take, so it is the total
                // across all pages.
                var totalEntryDatas = entryDatas.Count(); //count of all data without apply pagination

                //Apply Pagination if Needed
                if (model.GetAll)  //If all data is needed the page should be 1
                    model.Page = 1;
                else
                    entryDatas = entryDatas.Skip((model.Page - 1) * model.Count).Take(model.Count);



                // AsEnumerable makes the mapping run on the fetched rows. With Page 2 and Count
                // 25, rows 26 to 50 of the filtered, ordered set are returned.
                var entryDataView = entryDatas.AsEnumerable().Select(f => Mapper.Map<GetSQLDataTypeViewModel>(f)).ToList();


                // ItemPerPage reports model.Count even when GetAll returned the whole set.
                var entryDatasView = new GetSQLDataTypesViewModel
                {
                    Data = entryDataView,
                    ItemPerPage = model.Count,
                    TotalItems = totalEntryDatas,
                    CurrentPage = model.Page,
                };


                return entryDatasView;
            }
        }

        /// <summary>
        /// Maps a client sort field and direction onto a dynamic LINQ ordering string using the
        /// property's declared name. For example, "exCelOk" with "asc" gives "ExcelOK asc". A blank
        /// direction returns the name alone, which sorts ascending. Unknown fields and directions
        /// other than asc, ascending, desc or descending throw ArgumentException.
        /// </summary>
        private static string GetOrderingString(Type entityType, string fieldName, string direction)
        {
            var property = entityType.GetProperty(fieldName ?? string.Empty, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
                throw new ArgumentException("Unknown order field.", nameof(fieldName));

            var dir = (direction ?? string.Empty).Trim();
            if (dir.Length == 0)
                return property.Name;

            if (dir.Equals("asc", StringComparison.OrdinalIgnoreCase) || dir.Equals("ascending", StringComparison.OrdinalIgnoreCase)
                || dir.Equals("desc", StringComparison.OrdinalIgnoreCase) || dir.Equals("descending", StringComparison.OrdinalIgnoreCase))
                return property.Name + " " + dir;

            throw new ArgumentException("Unknown order direction.", nameof(direction));
        }
    }
}
