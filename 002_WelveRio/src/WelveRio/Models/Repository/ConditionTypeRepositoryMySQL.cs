/*
 * Reads condition-type records through a MySQL context and returns them as paged view models. Each
 * public override passes control to a worker method and rethrows any exception unchanged. The list
 * workers open a fresh context per call, then apply ordering, then string filters, then count,
 * then page, and finally map rows with AutoMapper. Ordering comes either from a caller field that
 * BuildOrdering checks against the entity type or from the id by default. The data-type lookup
 * differs: it does no paging, and only the last filter with a value decides its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System.Linq.Dynamic.Core;

namespace WelveRio.Models.Repository
{
    public class ConditionTypeRepositoryMySQL : ConditionTypeRepositoryBase
    {
        /// <summary>
        /// Factory for contexts; each worker calls Create and disposes what it gets, so no context
        /// outlives a single call.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;

        public ConditionTypeRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
        }

        #region ConditionType Operations

        /// <summary>
        /// The empty catch with a bare throw keeps the original stack trace, so callers see the
        /// worker's exception as if it were uncaught here; the two overrides below follow the same
        /// pattern.
        /// </summary>
        public override GetConditionTypesViewModel GetConditionTypes(QueryModel model)
        {
            try
            {
                return GetConditionTypesMySQL(model);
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
                return GetConditionTypesByDataTypeMySQL(model);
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
                return GetForListTypesMySQL(model);
            }
            catch (Exception)
            {

                throw;
            }
        }

        #endregion

        #region ConditionType Operations Returns

        /// <summary>
        /// ItemPerPage and CurrentPage are copied from the model, but no Skip or Take is applied.
        /// Data and TotalItems are set only when at least one filter has a non-empty value;
        /// otherwise they are left unset here.
        /// </summary>
        public GetConditionTypesViewModel GetConditionTypesByDataTypeMySQL(QueryModel model)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                GetConditionTypesViewModel result = new GetConditionTypesViewModel
                {
                    ItemPerPage = model.Count,
                    CurrentPage = model.Page
                };

                // Navigation paths are named by string, so renaming those entity properties would
                // break this only at run time.
                IQueryable<tqqconditiondatatype> query = context.tqqconditiondatatypes.Include("tqqconditiontypes").Include("tqqsqldatatypes").AsQueryable<tqqconditiondatatype>();

                if (model.Order != null)
                {
                    query = query.OrderBy(BuildOrdering(typeof(tqqconditiondatatype), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    query = query.OrderBy(s => s.ConditionDataTypeId);
                }

                #region Filters

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    foreach (FilterModel item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            // Any value containing "char", such as "nvarchar" or "char", becomes
                            // "varchar". This rewrites the caller's FilterModel object in place.
                            if (item.FilterValue.Contains("char"))
                            {
                                item.FilterValue = "varchar";
                            }
                            // The filter's FieldName plays no part in this predicate: every filter
                            // matches on the SQL data type name. The query is run on the next
                            // line, inside the same iteration, while item still holds this filter.
                            IQueryable<tqqconditiontype> FilterQuery = query.Where(s => s.tqqsqldatatype.DataType == item.FilterValue).Select(s => s.tqqconditiontype);
                            // AsEnumerable brings the rows into memory before mapping, because
                            // AutoMapper calls cannot be translated into SQL.
                            List<GetConditionTypeViewModel> filterResult = FilterQuery.AsEnumerable().Select(f => AutoMapper.Mapper.Map<GetConditionTypeViewModel>(f)).ToList();
                            // The comparison is case-sensitive and ordinal, and a null FieldName
                            // would throw here.
                            if (item.FieldName.Equals("Output"))
                            {
                                // FirstOrDefault gives null when no row has the label "Output",
                                // and that null is still added to the list.
                                GetConditionTypeViewModel output = context.tqqconditiontypes.Where(a => a.Label.Equals("Output"))
                                                                .AsEnumerable()
                                                                .Select(f => AutoMapper.Mapper.Map<GetConditionTypeViewModel>(f))
                                                                .FirstOrDefault();
                                filterResult.Add(output);
                            }
                            // Each filter with a value overwrites TotalItems and Data. For
                            // example, filters "int" then "char" leave only the varchar matches.
                            int filterResultCount = filterResult.Count;
                            result.TotalItems = filterResultCount;
                            result.Data = filterResult;                            
                        }
                    }
                }

                #endregion

                return result;
            }
        }
        /// <summary>
        /// Generic paged listing of all condition types, driven by the model's order, filters, page
        /// and count.
        /// </summary>
        private GetConditionTypesViewModel GetConditionTypesMySQL(QueryModel model)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {                
                IQueryable<tqqconditiontype> query = context.tqqconditiontypes.AsQueryable<tqqconditiontype>();

                if (model.Order != null)
                {
                    // The checked "field direction" string is passed to Dynamic LINQ's string
                    // OrderBy.
                    query = query.OrderBy(BuildOrdering(typeof(tqqconditiontype), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    query = query.OrderBy(s => s.ConditionTypeId);
                }

                #region Filters

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var whereStatements = new List<string>();
                    foreach (FilterModel item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            // Each non-empty filter becomes one Dynamic LINQ predicate string
                            // built against the entity type; filters with an empty value are
                            // skipped entirely.
                            string whereStatement = Utility.GetWhereConditionString(typeof(tqqconditiontype), item.FieldName, item.FilterValue, null);
                            whereStatements.Add(whereStatement);
                        }
                    }

                    if (whereStatements.Count > 0)
                    {
                        // Both branches give the same predicate for a single statement. Predicates
                        // "A" and "B" are joined into "A AND B", so a row must satisfy every
                        // filter.
                        if (whereStatements.Count > 1)
                        {
                            var completedWhereStatemanet = string.Join(" AND ", whereStatements);
                            query = query.Where(completedWhereStatemanet);
                        }
                        else
                        {
                            query = query.Where(whereStatements[0]);
                        }
                    }
                }

                #endregion

                // The count is taken after filtering but before paging, so TotalItems is the
                // number of all matches, not the number of rows on this page.
                int count = query.Count();

                if (model.GetAll)
                {
                    // With GetAll, every row is returned and the page is reported as 1.
                    // ItemPerPage still echoes model.Count, and the caller's model is modified.
                    model.Page = 1;
                }
                else
                {
                    // Page is 1-based. For example, Page 3 with Count 10 skips 20 rows and takes
                    // the next 10.
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }

                List<GetConditionTypeViewModel> queryItems = query.AsEnumerable().Select(f => AutoMapper.Mapper.Map<GetConditionTypeViewModel>(f)).ToList();


                GetConditionTypesViewModel result = new GetConditionTypesViewModel
                {
                    Data = queryItems,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };

                return result;
            }
        }

        /// <summary>
        /// Same pipeline as GetConditionTypesMySQL, but the starting set is limited to two fixed
        /// ids.
        /// </summary>
        private GetConditionTypesViewModel GetForListTypesMySQL(QueryModel model)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // Only ConditionTypeId 8 or 9 qualify. Ordering, filters, count and paging all
                // work within that subset.
                IQueryable<tqqconditiontype> query = context.tqqconditiontypes.Where(a => a.ConditionTypeId == 8 || a.ConditionTypeId == 9) .AsQueryable<tqqconditiontype>();

                if (model.Order != null)
                {
                    query = query.OrderBy(BuildOrdering(typeof(tqqconditiontype), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    query = query.OrderBy(s => s.ConditionTypeId);
                }

                #region Filters

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var whereStatements = new List<string>();
                    foreach (FilterModel item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            string whereStatement = Utility.GetWhereConditionString(typeof(tqqconditiontype), item.FieldName, item.FilterValue, null);
                            whereStatements.Add(whereStatement);
                        }
                    }

                    if (whereStatements.Count > 0)
                    {
                        if (whereStatements.Count > 1)
                        {
                            var completedWhereStatemanet = string.Join(" AND ", whereStatements);
                            query = query.Where(completedWhereStatemanet);
                        }
                        else
                        {
                            query = query.Where(whereStatements[0]);
                        }
                    }
                }

                #endregion

                // The total covers the filtered subset before paging.
                int count = query.Count();

                if (model.GetAll)
                {
                    model.Page = 1;
                }
                else
                {
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }

                List<GetConditionTypeViewModel> queryItems = query.AsEnumerable().Select(f => AutoMapper.Mapper.Map<GetConditionTypeViewModel>(f)).ToList();


                GetConditionTypesViewModel result = new GetConditionTypesViewModel
                {
                    Data = queryItems,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };

                return result;
            }
        }

        /// <summary>
        /// Checks a possibly dotted property path against the entity type by reflection, then
        /// returns it with an optional direction as a Dynamic LINQ ordering string. Each segment is
        /// looked up on the type of the previous property. For example, "tqqsqldatatype.DataType"
        /// on tqqconditiondatatype first resolves tqqsqldatatype, then DataType on its type. An
        /// unknown segment throws ArgumentException before any query runs.
        /// </summary>
        private static string BuildOrdering(Type type, string fieldName, string direction)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                throw new ArgumentException("Invalid order field.");
            }

            // The trimmed text from the caller is returned as given, not the reflected property
            // names. The match itself ignores case, and Dynamic LINQ is left to resolve the name.
            string field = fieldName.Trim();
            Type current = type;
            foreach (string part in field.Split('.'))
            {
                PropertyInfo property = current.GetProperty(part.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    throw new ArgumentException("Invalid order field.");
                }
                current = property.PropertyType;
            }

            // A null direction is treated as empty. The result is then the field followed by a
            // space, which leaves the direction to Dynamic LINQ's default.
            string dir = (direction ?? string.Empty).Trim();
            // Only asc, desc, ascending or descending (in any case) or an empty value pass.
            // Anything else is rejected here rather than inserted into the ordering string.
            if (dir.Length > 0
                && !dir.Equals("asc", StringComparison.OrdinalIgnoreCase)
                && !dir.Equals("desc", StringComparison.OrdinalIgnoreCase)
                && !dir.Equals("ascending", StringComparison.OrdinalIgnoreCase)
                && !dir.Equals("descending", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid order direction.");
            }

            return field + " " + dir;
        }

        #endregion
    }
}
