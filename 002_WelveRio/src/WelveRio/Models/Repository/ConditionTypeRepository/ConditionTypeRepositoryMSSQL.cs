/*
 * Reads condition-type rows from a SQL Server context, orders and filters them, and maps them to
 * view models for three public queries. Each query opens its own context from the injected
 * factory, applies an ordering, and then applies filters. Two queries also count and page the
 * results, while the by-data-type query returns every match without paging. Order field and
 * direction are checked against the entity's properties before being handed to Dynamic LINQ as a
 * string. Rows are pulled into memory before AutoMapper runs, inside the using block, so the
 * context is still open while they load.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Linq.Dynamic.Core;

namespace WelveRio.Models.Repository
{
    public class ConditionTypeRepositoryMSSQL : ConditionTypeRepositoryBase
    {
        /// <summary>
        /// Factory for database contexts; every query calls Create() once and disposes that context
        /// when the query returns.
        /// </summary>
        private readonly IRepository.ISQLServerEQQDbContext _sQLServerEQQDbContext;
        public ConditionTypeRepositoryMSSQL(IRepository.ISQLServerEQQDbContext sQLServerEQQDbContext)
        {
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
        }

        /// <summary>
        /// The only direction words accepted, compared ignoring case; an empty direction is also
        /// allowed and leaves the default ascending order.
        /// </summary>
        private static readonly string[] OrderDirections = { "asc", "ascending", "desc", "descending" };

        /// <summary>
        /// Turns a caller-supplied field and direction into a Dynamic LINQ order clause, throwing
        /// ArgumentException for an unknown field or direction.
        /// </summary>
        private static string BuildOrderExpression(Type entityType, string fieldName, string direction)
        {
            // The trimmed name is matched to a public instance property ignoring case, so " label
            // " resolves to Label; a null name becomes empty and finds no property.
            PropertyInfo property = entityType.GetProperty((fieldName ?? string.Empty).Trim(),
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new ArgumentException("Unknown order field.", "fieldName");
            }
            string dir = (direction ?? string.Empty).Trim();
            if (dir.Length > 0 && !OrderDirections.Contains(dir, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Unknown order direction.", "direction");
            }
            // The property's declared spelling is used rather than the caller's, e.g. field
            // "label" with direction "DESC" gives "Label DESC", and field "label" with no
            // direction gives "Label".
            return dir.Length > 0 ? property.Name + " " + dir : property.Name;
        }
        /// <summary>
        /// Each public override only forwards to its MSSQL worker, and exceptions reach the caller
        /// unchanged.
        /// </summary>
        public override GetConditionTypesViewModel GetConditionTypes(QueryModel model)
        {
            try
            {
                return GetConditionTypesMSSQL(model);

            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetConditionTypesViewModel GetConditionTypesByDataType(QueryModel model)
        {
            try
            {
                return GetConditionTypesByDataTypeMSSQL(model);
            }
            catch (Exception)
            {
                throw;
            }

        }
        public override GetConditionTypesViewModel GetForListTypes(QueryModel model)
        {
            try
            {
                return GetForListTypesMSSQL(model);
            }
            catch (Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Returns the condition types linked to a SQL data type named in a filter; paging numbers
        /// are copied from the model but no paging is applied.
        /// </summary>
        public GetConditionTypesViewModel GetConditionTypesByDataTypeMSSQL(QueryModel model)
        {
            using (SQLServerEQQueryEntities db = _sQLServerEQQDbContext.Create())
            {
                GetConditionTypesViewModel result = new GetConditionTypesViewModel()
                {
                    ItemPerPage = model.Count,
                    CurrentPage = model.Page
                };

                // Queries the link rows with both navigations eager-loaded, because the filter
                // reads tQQSQLDataType and the projection reads tQQConditionType.
                IQueryable<tQQConditionDataType> data = db.tQQConditionDataTypes.Include("tQQConditionTypes").Include("tQQSQLDataTypes").AsQueryable();

                if (model.Order != null)
                {
                    data = data.OrderBy(BuildOrderExpression(typeof(tQQConditionDataType), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    data = data.OrderBy(s => s.ConditionDataTypeId);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> lstWhereCondition = new List<string>();

                    foreach (var item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            // Any value containing "char", such as "nvarchar" or "char", becomes
                            // "varchar"; this overwrites the caller's filter object.
                            if (item.FilterValue.Contains("char"))
                            {
                                item.FilterValue = "varchar";
                            }
                            // Each filter with a value rebuilds the list from scratch, so when
                            // several filters have values only the last one decides Data and
                            // TotalItems.
                            var dataItem = data.Where(s => s.tQQSQLDataType.DataType == item.FilterValue).Select(s => s.tQQConditionType);
                            var modelResult = dataItem.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();
                            //add more output for Output Column
                            if (item.FieldName.Equals("Output"))
                            {
                                // For a filter whose FieldName is exactly "Output"
                                // (case-sensitive), the row labelled "Output" is appended; if no
                                // such row exists, the appended entry is null. FieldName must not
                                // be null here.
                                var outPut = db.tQQConditionTypes.Where(a => a.Label.Equals("Output"))
                                     .AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).FirstOrDefault();
                                modelResult.Add(outPut);

                            }

                            // The count includes the appended Output entry, so a data type with 3
                            // links gives TotalItems 4 for the Output field.
                            result.TotalItems = modelResult.Count;
                            result.Data = modelResult;
                        }
                    }

                }
                // With no filters, or only empty filter values, Data and TotalItems are left
                // unset.
                return result;
            }
        }
        /// <summary>
        /// Returns one page of all condition types, ordered and filtered by the model.
        /// </summary>
        private GetConditionTypesViewModel GetConditionTypesMSSQL(QueryModel model)
        {
            using (SQLServerEQQueryEntities db = _sQLServerEQQDbContext.Create())
            {

                IQueryable<tQQConditionType> data = db.tQQConditionTypes.AsQueryable();

                if (model.Order != null)
                {
                    data = data.OrderBy(BuildOrderExpression(typeof(tQQConditionType), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    data = data.OrderBy(s => s.ConditionTypeId);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> lstWhereCondition = new List<string>();

                    foreach (var item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            // Each non-empty filter becomes a predicate string from the helper;
                            // empty values are skipped, so they do not narrow the result.
                            string whereCondition = Utility.GetWhereConditionString(typeof(tQQConditionType), item.FieldName, item.FilterValue);
                            lstWhereCondition.Add(whereCondition);
                        }
                    }

                    if (lstWhereCondition.Count > 0)
                    {
                        // Several predicates are joined with AND, so a row must match every
                        // filter.
                        if (lstWhereCondition.Count > 1)
                        {
                            string whereQuery = string.Join(" AND ", lstWhereCondition);
                            data = data.Where(whereQuery);

                        }
                        else
                        {
                            data = data.Where(lstWhereCondition[0]);
                        }
                    }

                }
                // Counted after filtering but before paging, so TotalItems is the size of the
                // whole match set.
                int total = data.Count();

                // GetAll returns every match and sets the caller's Page to 1. Otherwise Page is
                // 1-based: Page 3 with Count 10 skips 20 rows and takes 10.
                if (model.GetAll)
                {
                    model.Page = 1;
                }
                else
                {
                    //Paging
                    data = data.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }
                //Get filtered items
                var result = data.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();

                return new GetConditionTypesViewModel() { Data = result, ItemPerPage = model.Count, TotalItems = total, CurrentPage = model.Page };
            }
        }
        /// <summary>
        /// Works like GetConditionTypesMSSQL, but only rows with ConditionTypeId 8 or 9 are
        /// eligible, before any ordering or filter.
        /// </summary>
        private GetConditionTypesViewModel GetForListTypesMSSQL(QueryModel model)
        {
            using (SQLServerEQQueryEntities db = _sQLServerEQQDbContext.Create())
            {


                // The ID restriction is applied first, so later filters can only narrow these rows
                // further and TotalItems is at most 2.
                IQueryable<tQQConditionType> data = db.tQQConditionTypes.Where(a=>a.ConditionTypeId==8 || a.ConditionTypeId==9).AsQueryable();

                if (model.Order != null)
                {
                    data = data.OrderBy(BuildOrderExpression(typeof(tQQConditionType), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    data = data.OrderBy(s => s.ConditionTypeId);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> lstWhereCondition = new List<string>();

                    foreach (var item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            string whereCondition = Utility.GetWhereConditionString(typeof(tQQConditionType), item.FieldName, item.FilterValue);
                            lstWhereCondition.Add(whereCondition);
                        }
                    }

                    if (lstWhereCondition.Count > 0)
                    {
                        if (lstWhereCondition.Count > 1)
                        {
                            string whereQuery = string.Join(" AND ", lstWhereCondition);
                            data = data.Where(whereQuery);

                        }
                        else
                        {
                            data = data.Where(lstWhereCondition[0]);
                        }
                    }

                }
                int total = data.Count();

                if (model.GetAll)
                {
                    model.Page = 1;
                }
                else
                {
                    //Paging
                    data = data.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }
                //Get filtered items
                var result = data.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();

                return new GetConditionTypesViewModel() { Data = result, ItemPerPage = model.Count, TotalItems = total, CurrentPage = model.Page };
            }
        }
    }
}
