/*
 * Serves a filtered, sorted and paged list of SQL data type rows whose ExcelOK flag is true,
 * reading from SQL Server or MySQL depending on the globally selected database system.
 * GetDataTypes picks the backend, and each backend method builds the same query over its own
 * entity type. Ordering and filter field names are checked against the entity's properties before
 * they are placed into Dynamic LINQ strings. The total count is taken before paging, so the result
 * carries both the current page and the full match count.
 */
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Models.IRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic;
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    public class SQLDataTypeRepository : ISQLDataTypeRepository
    {
        public GetSQLDataTypesViewModel GetDataTypes(QueryModel model)
        {
            try
            {
                // ConnectionSQLModel.DBSystem is read on every call, so switching it changes the
                // backend for the next request; any other value yields null rather than an
                // exception.
                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return GetDataTypesMSSQL(model);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return GetDataTypesMySQL(model);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the whole query inside one context, and the list is materialized before the context
        /// is disposed.
        /// </summary>
        private GetSQLDataTypesViewModel GetDataTypesMSSQL(QueryModel model)
        {
            using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
            {
                var sqlDataTypes = context.tQQSQLDataTypes.Where(a => a.ExcelOK == true).AsQueryable();

                // A requested order replaces the default key; without one, DataTypeId gives
                // Skip/Take a stable order.
                if (model.Order != null)
                {
                    sqlDataTypes = sqlDataTypes.OrderBy(GetOrderingString(typeof(tQQSQLDataType), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    sqlDataTypes = sqlDataTypes.OrderBy(s => s.DataTypeId);
                }

                // Each filter with a non-empty value becomes one condition; filters with null or
                // empty values are ignored, so a list of only empty filters adds no Where at all.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> expressions = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!String.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Throws ArgumentException before the field name is placed into the
                            // expression text, so an unknown name never reaches the dynamic
                            // parser.
                            EnsurePropertyOf(typeof(tQQSQLDataType), filter.FieldName);
                            string expression = Utility.GetWhereConditionString(typeof(tQQSQLDataType), filter.FieldName, filter.FilterValue);
                            expressions.Add(expression);
                        }
                    }
                    if (expressions.Count > 0)
                    {
                        // Two filters on Name and Type become "cond1 AND cond2"; a single
                        // condition is applied as is.
                        if (expressions.Count > 1)
                        {
                            string dynamicExpression = string.Join(" AND ", expressions);
                            sqlDataTypes = sqlDataTypes.Where(dynamicExpression);
                        }
                        else
                        {
                            sqlDataTypes = sqlDataTypes.Where(expressions[0]);
                        }
                    }
                }
                // Counted after filtering but before paging, so TotalItems is the number of all
                // matching rows.
                int count = sqlDataTypes.Count();

                // GetAll returns every matching row and reports page 1, while ItemPerPage still
                // echoes the requested Count. Otherwise Page 3 with Count 10 skips 20 rows and
                // takes rows 21 to 30.
                if (model.GetAll)
                    model.Page = 1;
                else
                    sqlDataTypes = sqlDataTypes.Skip((model.Page - 1) * model.Count).Take(model.Count);

                // AsEnumerable runs the SQL first, then AutoMapper converts each entity in memory.
                var sqlDataTypesList = sqlDataTypes.AsEnumerable().Select(f => Mapper.Map<GetSQLDataTypeViewModel>(f)).ToList();

                GetSQLDataTypesViewModel result = new GetSQLDataTypesViewModel
                {
                    Data = sqlDataTypesList,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };

                return result;
            }
        }

        /// <summary>
        /// Same steps as the SQL Server path, over the MySQL context and its lower-case entity set
        /// and type.
        /// </summary>
        private GetSQLDataTypesViewModel GetDataTypesMySQL(QueryModel model)
        {
            using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
            {
                var sqlDataTypes = context.tqqsqldatatypes.Where(a => a.ExcelOK == true).AsQueryable();

                if (model.Order != null)
                {
                    sqlDataTypes = sqlDataTypes.OrderBy(GetOrderingString(typeof(tqqsqldatatype), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    sqlDataTypes = sqlDataTypes.OrderBy(s => s.DataTypeId);
                }
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> expressions = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!String.IsNullOrEmpty(filter.FilterValue))
                        {
                            EnsurePropertyOf(typeof(tqqsqldatatype), filter.FieldName);
                            string expression = Utility.GetWhereConditionString(typeof(tqqsqldatatype), filter.FieldName, filter.FilterValue);
                            expressions.Add(expression);
                        }
                    }
                    if (expressions.Count > 0)
                    {
                        if (expressions.Count > 1)
                        {
                            string dynamicExpression = string.Join(" AND ", expressions);
                            sqlDataTypes = sqlDataTypes.Where(dynamicExpression);
                        }
                        else
                        {
                            sqlDataTypes = sqlDataTypes.Where(expressions[0]);
                        }
                    }
                }

                int count = sqlDataTypes.Count();

                if (model.GetAll)
                    model.Page = 1;
                else
                    sqlDataTypes = sqlDataTypes.Skip((model.Page - 1) * model.Count).Take(model.Count);

                var sqlDataTypesList = sqlDataTypes.AsEnumerable().Select(f => Mapper.Map<GetSQLDataTypeViewModel>(f)).ToList();
                GetSQLDataTypesViewModel result = new GetSQLDataTypesViewModel
                {
                    Data = sqlDataTypesList,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };

                return result;
            }
        }

        /// <summary>
        /// Field names match entity property names ignoring case; a null or empty name is rejected
        /// the same way as an unknown one.
        /// </summary>
        private static void EnsurePropertyOf(Type type, string fieldName)
        {
            if (String.IsNullOrEmpty(fieldName) ||
                !type.GetProperties().Any(p => String.Equals(p.Name, fieldName, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("Unknown field name: " + fieldName);
            }
        }

        /// <summary>
        /// Builds a Dynamic LINQ ordering clause such as "Name desc". Only asc, ascending, desc or
        /// descending are accepted, in any case and with surrounding spaces trimmed. A null or
        /// blank direction gives "Name " and so the parser's default ascending order.
        /// </summary>
        private static string GetOrderingString(Type type, string fieldName, string direction)
        {
            EnsurePropertyOf(type, fieldName);
            string dir = (direction ?? String.Empty).Trim();
            if (dir.Length > 0 &&
                !new[] { "asc", "ascending", "desc", "descending" }.Contains(dir, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Unknown sort direction: " + direction);
            }
            return fieldName + " " + dir;
        }
    }

}
