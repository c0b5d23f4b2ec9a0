/*
 * Reads condition types from a SQL Server or MySQL database, chosen by the static
 * ConnectionSQLModel.DBSystem setting, and returns them as a page of mapped view models. Each of
 * the three public entry points checks that setting and forwards the QueryModel to a matching
 * MSSQL or MySQL method. Any other database system gets null. Every engine-specific method opens
 * its own context for the one call and applies ordering and filters from the QueryModel. It then
 * maps entities to GetConditionTypeViewModel through the static AutoMapper Mapper and fills a
 * GetConditionTypesViewModel.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Holds no fields and each method creates and disposes its own database context, so calls
    /// share only the static DBSystem setting and the AutoMapper configuration.
    /// </summary>
    public class ConditionTypeRepository : IConditionTypeRepository
    {
        /// <summary>
        /// To Get Condition Types
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public GetConditionTypesViewModel GetConditionTypes(QueryModel model)
        {
            try
            {
                // DBSystem is read on every call, so changing it at runtime sends later calls to
                // the other engine.
                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return this.GetConditionTypesMSSQL(model);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return this.GetConditionTypesMySQL(model);
                }
                // Reached when DBSystem matches neither engine; callers receive null rather than
                // an empty response object.
                return null;
            }
            catch (Exception)
            {
                // The bare throw keeps the original stack trace, so a database or mapping failure
                // reaches the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// To Get Condition Types Based On Data Types
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public GetConditionTypesViewModel GetConditionTypesByDataType(QueryModel model)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    // Both targets of this switch are public, so callers can also reach an engine
                    // directly without going through DBSystem.
                    return this.GetConditionTypesByDataTypeMSSQL(model);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return this.GetConditionTypesByDataTypeMySQL(model);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// To Get List Types
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public GetConditionTypesViewModel GetForListTypes(QueryModel model)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    // Both list-type targets restrict results to two fixed ConditionTypeId values
                    // before any filter is applied.
                    return this.GetForListTypesMSSQL(model);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return this.GetForListTypesMySQL(model);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// GetConditionTypesByDataTypeMSSQL will help to get condition type based to data type for MSSQL
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public GetConditionTypesViewModel GetConditionTypesByDataTypeMSSQL(QueryModel model)
        {
            using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
            {
                // Only the paging echo is set here; TotalItems and Data stay unset unless a filter
                // with a value runs below, so with no usable filter the response carries no rows.
                GetConditionTypesViewModel retResponse = new GetConditionTypesViewModel()
                {
                    ItemPerPage = model.Count,
                    CurrentPage = model.Page
                };

                // Starts from the link table between condition types and SQL data types,
                // eager-loading both sides so each row's data type and condition type can be read.
                var types = db.tQQConditionDataTypes.Include("tQQConditionType").Include("tQQSQLDataType").AsQueryable();

                // The order string is FieldName, a space, then Type, for example
                // "ConditionDataTypeId desc", and System.Linq.Dynamic parses it; without an Order,
                // rows sort by ConditionDataTypeId.
                if (model.Order != null)
                    types = (IQueryable<tQQConditionDataType>)types.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                else
                    types = types.OrderBy(s => s.ConditionDataTypeId);

                // No Skip or Take is applied here, so every matching condition type is returned
                // whatever Page and Count say.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    // Each filter with a value replaces Data and TotalItems, so when several
                    // qualify the last one decides the response. FieldName is only compared
                    // against "Output".
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Any value containing "char" becomes "varchar": "nvarchar", "char"
                            // and "varchar" all match the varchar row. Contains is case-sensitive,
                            // so "CHAR" is left unchanged. The new value is written back into the
                            // caller's FilterModel.
                            if (filter.FilterValue.Contains("char"))
                            {
                                filter.FilterValue = "varchar";
                            }
                            // ToList runs the query at once, one round trip per filter. With no
                            // Distinct, a condition type linked to the data type by two link rows
                            // appears twice.
                            var conTypes = types.Where(s => s.tQQSQLDataType.DataType == filter.FilterValue).Select(s => s.tQQConditionType).ToList();
                            // AsEnumerable moves the mapping into memory, because Mapper.Map
                            // cannot be translated into SQL.
                            var convertedDtaa = conTypes.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();
                            if (filter.FieldName.Equals("Output"))
                            {
                                // Appends the condition type labelled "Output" after the data-type
                                // matches. If no such row exists, FirstOrDefault yields null, and
                                // that null entry is still added and counted.
                                var outPutType = db.tQQConditionTypes.Where(a => a.Label.Equals("Output")).AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).FirstOrDefault();
                                convertedDtaa.Add(outPutType);
                            }
                            // Counted after the Output entry is added, so TotalItems equals the
                            // length of Data; three matches plus Output give 4.
                            var count = convertedDtaa.Count;
                            retResponse.TotalItems = count;
                            retResponse.Data = convertedDtaa;
                        }
                    }
                }
                return retResponse;
            }
        }

        /// <summary>
        /// Returns one page of condition types filtered by string predicates, with TotalItems
        /// counting every filtered row before paging.
        /// </summary>
        private GetConditionTypesViewModel GetConditionTypesMSSQL(QueryModel model)
        {
            using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
            {
                var types = db.tQQConditionTypes.AsQueryable();
                // Same Dynamic LINQ ordering as above; without an Order, rows sort by
                // ConditionTypeId, so Skip and Take below work on a stable order.
                if (model.Order != null)
                    types = types.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                else
                    types = types.OrderBy(s => s.ConditionTypeId);

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> filterWhereConditions = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        // Filters with a null or empty value are skipped and add no condition.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Utility.GetWhereConditionString turns the field name and value into
                            // a Dynamic LINQ predicate string resolved against tQQConditionType's
                            // properties.
                            string whereCondition = Utility.GetWhereConditionString(typeof(tQQConditionType), filter.FieldName, filter.FilterValue);
                            filterWhereConditions.Add(whereCondition);
                        }
                    }
                    if (filterWhereConditions.Count > 0)
                    {
                        // Several conditions are joined with AND, so a row must satisfy every
                        // filter; a single condition is passed on as it is.
                        if (filterWhereConditions.Count > 1)
                            types = types.Where(string.Join(" AND ", filterWhereConditions));
                        else
                            types = types.Where(filterWhereConditions[0]);
                    }
                }

                // Counted before Skip and Take so TotalItems reports the full filtered total, not
                // the page size.
                int count = types.Count();
                // GetAll returns every row and sets Page to 1 on the caller's model so CurrentPage
                // reads 1. Otherwise Page 3 with Count 10 skips 20 rows and takes rows 21 to 30.
                if (model.GetAll)
                    model.Page = 1;
                else
                    types = types.Skip((model.Page - 1) * model.Count).Take(model.Count);

                // Runs the ordered, filtered and paged query, then maps each entity in memory.
                var convertedDtaa = types.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();

                GetConditionTypesViewModel retResponse = new GetConditionTypesViewModel()
                {
                    Data = convertedDtaa,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };
                return retResponse;
            }
        }

        /// <summary>
        /// GetForListTypesMSSQL will help to get list types for MSSQL
        /// </summary>
        /// <param name="model"></param>
        private GetConditionTypesViewModel GetForListTypesMSSQL(QueryModel model)
        {
            using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
            {
                // Only rows whose ConditionTypeId is 8 or 9 pass this first Where. Ordering,
                // filters and paging then work within those rows.
                var types = db.tQQConditionTypes.Where(a => a.ConditionTypeId == 8 || a.ConditionTypeId == 9).AsQueryable();
                if (model.Order != null)
                    types = types.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                else
                    types = types.OrderBy(s => s.ConditionTypeId);

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> filterWhereConditions = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            string whereCondition = Utility.GetWhereConditionString(typeof(tQQConditionType), filter.FieldName, filter.FilterValue);
                            filterWhereConditions.Add(whereCondition);
                        }
                    }
                    if (filterWhereConditions.Count > 0)
                    {
                        if (filterWhereConditions.Count > 1)
                            types = types.Where(string.Join(" AND ", filterWhereConditions));
                        else
                            types = types.Where(filterWhereConditions[0]);
                    }
                }

                // Counts the rows left after the id and filter conditions. With GetAll false, Page
                // 2 and Count 1, only the second of them is returned, while TotalItems still
                // counts them all.
                int count = types.Count();
                if (model.GetAll)
                    model.Page = 1;
                else
                    types = types.Skip((model.Page - 1) * model.Count).Take(model.Count);

                var convertedDtaa = types.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();

                GetConditionTypesViewModel retResponse = new GetConditionTypesViewModel()
                {
                    Data = convertedDtaa,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };
                return retResponse;
            }
        }

        /// <summary>
        /// GetConditionTypesByDataTypeMySQL will help to get condition type based to datat type for MySQL
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public GetConditionTypesViewModel GetConditionTypesByDataTypeMySQL(QueryModel model)
        {
            // Follows the SQL Server by-data-type steps against the MySQL context, using its
            // lowercase entity set and navigation names.
            using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
            {
                // As on SQL Server, only Page and Count are echoed here; Data stays unset when no
                // filter carries a value.
                GetConditionTypesViewModel retResponse = new GetConditionTypesViewModel()
                {
                    ItemPerPage = model.Count,
                    CurrentPage = model.Page
                };

                // Eager-loads the condition type and SQL data type on each link row, so DataType
                // and the condition type are available in the query below.
                var types = db.tqqconditiondatatypes.Include("tqqconditiontype").Include("tqqsqldatatype").AsQueryable();

                if (model.Order != null)
                    types = (IQueryable<tqqconditiondatatype>)types.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                else
                    types = types.OrderBy(s => s.ConditionDataTypeId);

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // The "char" to "varchar" rewrite also changes the caller's
                            // FilterModel here.
                            if (filter.FilterValue.Contains("char"))
                            {
                                filter.FilterValue = "varchar";
                            }
                            // Executes once per qualifying filter; the last such filter's results
                            // end up in the response.
                            var conTypes = types.Where(s => s.tqqsqldatatype.DataType == filter.FilterValue).Select(s => s.tqqconditiontype).ToList();
                            var convertedDtaa = conTypes.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();
                            if (filter.FieldName.Equals("Output"))
                            {
                                // Looks up the "Output" label in tqqconditiontypes; a missing row
                                // adds a null entry that TotalItems counts.
                                var outPutType = db.tqqconditiontypes.Where(a => a.Label.Equals("Output")).AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).FirstOrDefault();
                                convertedDtaa.Add(outPutType);
                            }
                            var count = convertedDtaa.Count;
                            retResponse.TotalItems = count;
                            retResponse.Data = convertedDtaa;
                        }
                    }
                }
                return retResponse;
            }
        }

        /// <summary>
        /// GetConditionTypesMySQL will help to get condition types for MySQL
        /// </summary>
        /// <param name="model"></param>
        private GetConditionTypesViewModel GetConditionTypesMySQL(QueryModel model)
        {
            // Pages and filters MySQL condition types with the same counting and paging rules as
            // the SQL Server version.
            using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
            {
                var types = db.tqqconditiontypes.AsQueryable();
                if (model.Order != null)
                    types = types.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                else
                    types = types.OrderBy(s => s.ConditionTypeId);

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> filterWhereConditions = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Field names are resolved against tQQConditionType, so each filtered
                            // field must exist with the same type on tqqconditiontype for the
                            // predicate to apply to this query.
                            string whereCondition = Utility.GetWhereConditionString(typeof(tQQConditionType), filter.FieldName, filter.FilterValue);
                            filterWhereConditions.Add(whereCondition);
                        }
                    }
                    if (filterWhereConditions.Count > 0)
                    {
                        if (filterWhereConditions.Count > 1)
                            types = types.Where(string.Join(" AND ", filterWhereConditions));
                        else
                            types = types.Where(filterWhereConditions[0]);
                    }
                }

                int count = types.Count();
                // GetAll resets the caller's Page to 1; otherwise (Page - 1) * Count rows are
                // skipped before Count rows are taken.
                if (model.GetAll)
                    model.Page = 1;
                else
                    types = types.Skip((model.Page - 1) * model.Count).Take(model.Count);

                var convertedDtaa = types.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();

                GetConditionTypesViewModel retResponse = new GetConditionTypesViewModel()
                {
                    Data = convertedDtaa,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };
                return retResponse;
            }
        }

        /// <summary>
        /// GetForListTypesMySQL will help to get list types for MySQL
        /// </summary>
        /// <param name="model"></param>
        private GetConditionTypesViewModel GetForListTypesMySQL(QueryModel model)
        {
            using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
            {
                // Like the SQL Server list types, only ConditionTypeId 8 or 9 pass before ordering
                // and filters.
                var types = db.tqqconditiontypes.Where(a => a.ConditionTypeId == 8 || a.ConditionTypeId == 9).AsQueryable();
                if (model.Order != null)
                    types = types.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                else
                    types = types.OrderBy(s => s.ConditionTypeId);

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> filterWhereConditions = new List<string>();
                    foreach (FilterModel filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Predicates are built from the tQQConditionType property types, as in
                            // the other MySQL method.
                            string whereCondition = Utility.GetWhereConditionString(typeof(tQQConditionType), filter.FieldName, filter.FilterValue);
                            filterWhereConditions.Add(whereCondition);
                        }
                    }
                    if (filterWhereConditions.Count > 0)
                    {
                        if (filterWhereConditions.Count > 1)
                            types = types.Where(string.Join(" AND ", filterWhereConditions));
                        else
                            types = types.Where(filterWhereConditions[0]);
                    }
                }

                // Taken before paging, so TotalItems can be larger than the number of rows in
                // Data.
                int count = types.Count();
                if (model.GetAll)
                    model.Page = 1;
                else
                    types = types.Skip((model.Page - 1) * model.Count).Take(model.Count);

                var convertedDtaa = types.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();

                GetConditionTypesViewModel retResponse = new GetConditionTypesViewModel()
                {
                    Data = convertedDtaa,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };
                return retResponse;
            }
        }
    }
}
