/*
 * Reads condition types from a PostgreSQL context for a paged list, a lookup by SQL data type, and
 * a fixed pair of list types. Each public override forwards to a worker method, which opens its
 * own context from the injected factory, orders the query through GetOrdering, applies filters and
 * maps entities to GetConditionTypeViewModel with AutoMapper's static Mapper. The list workers
 * build Dynamic LINQ where strings and page after counting. The data-type worker first rewrites
 * long PostgreSQL type names through DataTypeFiltersMapping, then filters on the linked data type.
 * Filter objects and the page number of the caller's model can be changed in place.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace WelveRio.Models.Repository
{
    public class ConditionTypeRepositoryPostgreSQL : ConditionTypeRepositoryBase
    {
        /// <summary>
        /// Context factory: every worker calls Create() in a using block, so each call gets its own
        /// context and disposes it before returning.
        /// </summary>
        private IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        public ConditionTypeRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
        }
        public override GetConditionTypesViewModel GetConditionTypes(QueryModel model)
        {
            try
            {
                return GetConditionTypesPostgreSQL(model);
            }
            catch (Exception)
            {

                // Rethrows the caught exception with its original stack trace, so callers see the
                // worker's failure unchanged.
                throw;
            }
        }
        public override GetConditionTypesViewModel GetConditionTypesByDataType(QueryModel model)
        {
            try
            {
                return GetConditionTypesByDataTypePostgreSQL(model);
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
                return GetForListTypesPostgreSQL(model);
            }
            catch (Exception)
            {

                throw;
            }
        }
        /// <summary>
        /// Returns the condition types linked to a SQL data type named in the filters, with no
        /// paging; ItemPerPage and CurrentPage are only echoed from the model. Each non-empty
        /// filter overwrites Data and TotalItems, so the last such filter decides the result. With
        /// no usable filter, both keep their defaults.
        /// </summary>
        public GetConditionTypesViewModel GetConditionTypesByDataTypePostgreSQL(QueryModel model)
        {
            using (var dbContext = _postgreSQLEQQDbContext.Create())
            {
                // Runs before the char check so that long names become aliases first; e.g.
                // 'timestamp with time zone' becomes 'timestamptz'. It rewrites the caller's
                // FilterModel objects.
                DataTypeFiltersMapping(model.Filters);
                GetConditionTypesViewModel viewModel = new GetConditionTypesViewModel() { ItemPerPage = model.Count, CurrentPage = model.Page };
                var query = dbContext.tQQConditionDataTypes.Include("tQQConditionType").Include("tQQSQLDataType").AsQueryable();

                if (model.Order != null)
                {
                    query = query.OrderBy(GetOrdering(query.ElementType, model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    query = query.OrderBy(s => s.ConditionDataTypeId);
                }
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    foreach (FilterModel item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            // Any value containing 'char', such as 'character varying' or
                            // 'bpchar', is collapsed to 'varchar'; the filter object is changed in
                            // place.
                            if(item.FilterValue.Contains("char"))
                            {
                                item.FilterValue = "varchar";
                            }
                            // Matches the data type exactly after the rewrites above and keeps
                            // only the linked condition types.
                            var data = query.Where(s => s.tQQSQLDataType.DataType == item.FilterValue).Select(s => s.tQQConditionType);
                            List<GetConditionTypeViewModel> filtered = data.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();
                            // A filter whose FieldName is exactly 'Output' also appends the
                            // condition type labelled 'Output', read straight from
                            // tQQConditionTypes whatever its data type, and it counts toward
                            // TotalItems.
                            if(item.FieldName.Equals("Output"))
                            {
                                GetConditionTypeViewModel outputType = dbContext.tQQConditionTypes.Where(a => a.Label.Equals("Output")).AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).FirstOrDefault();
                                filtered.Add(outputType);
                            }
                            viewModel.TotalItems = filtered.Count;
                            viewModel.Data = filtered;
                        }
                    }
                }

                return viewModel;
            }
        }
        /// <summary>
        /// General paged listing: orders, filters with Dynamic LINQ strings, counts, then pages.
        /// </summary>
        private GetConditionTypesViewModel GetConditionTypesPostgreSQL(QueryModel model)
        {
            using (var dbContext = _postgreSQLEQQDbContext.Create())
            {
                IQueryable<Models.ModelContexts.PostgreSQLContext.tQQConditionType> query = dbContext.tQQConditionTypes.AsQueryable();

                if (model.Order != null)
                {
                    query = query.OrderBy(GetOrdering(query.ElementType, model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    query = query.OrderBy(s => s.ConditionTypeId);
                }
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> stringWhere = new List<string>();
                    foreach (FilterModel item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                          
                            // Builds one predicate string per filter from the entity type, field
                            // name and value; filters with null or empty values add nothing.
                            string where = Utility.GetWhereConditionString(typeof(Models.ModelContexts.PostgreSQLContext.tQQConditionType), item.FieldName, item.FilterValue);
                            stringWhere.Add(where);
                        }
                    }
                    if (stringWhere.Count > 0)
                    {
                        // Several predicates are joined with ' AND ', so every filter must match;
                        // a single predicate is applied as it is.
                        if (stringWhere.Count > 1)
                        {
                            string where = string.Join(" AND ", stringWhere);
                            query = query.Where(where);
                        }
                        else
                        {
                            query = query.Where(stringWhere[0]);
                        }
                    }
                }
              
                // Counted after filtering but before Skip/Take, so TotalItems is the number of all
                // matching rows, not the page size.
                int totalPage = query.Count();

                // GetAll returns every match and reports page 1 by writing it back into the
                // caller's model.
                if (model.GetAll)
                {
                    model.Page = 1;
                }
                else
                {
                    // Pages are 1-based: Page 3 with Count 10 skips 20 rows and takes 10.
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }
                var data = query.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();
                GetConditionTypesViewModel viewModel = new GetConditionTypesViewModel()
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = totalPage,
                    CurrentPage = model.Page
                };
                return viewModel;
            }
        }

        /// <summary>
        /// Same pipeline as GetConditionTypesPostgreSQL, but the base query only admits
        /// ConditionTypeId 8 or 9, so filtering, counting and paging all work within those rows.
        /// </summary>
        private GetConditionTypesViewModel GetForListTypesPostgreSQL(QueryModel model)
        {
            using (var dbContext = _postgreSQLEQQDbContext.Create())
            {
                IQueryable<Models.ModelContexts.PostgreSQLContext.tQQConditionType> query = dbContext.tQQConditionTypes.Where(a => a.ConditionTypeId == 8 || a.ConditionTypeId == 9).AsQueryable();

                if (model.Order != null)
                {
                    query = query.OrderBy(GetOrdering(query.ElementType, model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    query = query.OrderBy(s => s.ConditionTypeId);
                }
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> stringWhere = new List<string>();
                    foreach (FilterModel item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {

                            string where = Utility.GetWhereConditionString(typeof(Models.ModelContexts.PostgreSQLContext.tQQConditionType), item.FieldName, item.FilterValue);
                            stringWhere.Add(where);
                        }
                    }
                    if (stringWhere.Count > 0)
                    {
                        if (stringWhere.Count > 1)
                        {
                            string where = string.Join(" AND ", stringWhere);
                            query = query.Where(where);
                        }
                        else
                        {
                            query = query.Where(stringWhere[0]);
                        }
                    }
                }

                int totalPage = query.Count();

                if (model.GetAll)
                {
                    model.Page = 1;
                }
                else
                {
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }
                var data = query.AsEnumerable().Select(f => Mapper.Map<GetConditionTypeViewModel>(f)).ToList();
                GetConditionTypesViewModel viewModel = new GetConditionTypesViewModel()
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = totalPage,
                    CurrentPage = model.Page
                };
                return viewModel;
            }
        }

        /// <summary>
        /// Turns a client field path and direction into a Dynamic LINQ ordering string. Each
        /// dot-separated part must be a public instance property of the current type, matched
        /// ignoring case, and the walk then moves into that property's type. For example,
        /// 'tqqsqldatatype.datatype' with 'DESC' on tQQConditionDataType gives
        /// 'tQQSQLDataType.DataType desc'.
        /// </summary>
        private static string GetOrdering(Type type, string fieldName, string direction)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                throw new ArgumentException("Invalid order field.");
            }
            List<string> path = new List<string>();
            foreach (string part in fieldName.Trim().Split('.'))
            {
                PropertyInfo property = type.GetProperty(part.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    throw new ArgumentException("Invalid order field.");
                }
                // Stores the declared property name rather than the client's spelling, so only
                // real property names reach the expression.
                path.Add(property.Name);
                type = property.PropertyType;
            }
            // A null or blank direction becomes an empty string, which passes the check and leaves
            // the path followed by a trailing space. Any value other than the four listed words is
            // rejected.
            string dir = (direction ?? string.Empty).Trim().ToLowerInvariant();
            if (dir != "" && dir != "asc" && dir != "ascending" && dir != "desc" && dir != "descending")
            {
                throw new ArgumentException("Invalid order direction.");
            }
            return string.Join(".", path) + " " + dir;
        }

        /// <summary>
        /// Maps PostgreSQL's long type names to the short aliases that the caller compares with
        /// tQQSQLDataType.DataType. Matching ignores case, and every other value is left as it is.
        /// A null list or null value is skipped, and the filter objects are changed in place.
        /// </summary>
        private void DataTypeFiltersMapping(List<FilterModel> filters)
        {
            if (filters == null)
            {
                return;
            }
            foreach (FilterModel filter in filters)
            {
                if (filter.FilterValue == null)
                {
                    continue;
                }
                switch (filter.FilterValue.ToLower())
                {
                    case "time with time zone":
                        filter.FilterValue = "timetz";
                        break;
                    case "timestamp with time zone":
                        filter.FilterValue = "timestamptz";
                        break;
                    case "timestamp without time zone":
                        filter.FilterValue = "timestamp";
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
