/*
 * Returns a paged, filtered list of join types from SQL Server or MySQL, depending on
 * ConnectionSQLModel.DBSystem. Each branch builds a query over its own entity set and orders it,
 * either through BuildOrderExpression or by JoinTypeId. It then adds dynamic LINQ where strings
 * from Utility.GetWhereConditionString, counts and pages the rows, maps them with AutoMapper, and
 * flags defaults against Constants.DefaultJoinType. The two private branches differ only in
 * context and entity type, so keep them in step when editing either.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Linq.Dynamic;
using System.Reflection;
using System.Web;

namespace WelveRio.Models.Repository
{
    public class JoinTypeRepository : IJoinTypeRepository
    {
        /// <summary>
        /// Any DBSystem value other than MSSQL or MySQL yields null rather than an exception, so
        /// callers must handle a null result; the catch rethrows with the original stack trace.
        /// </summary>
        public GetJoinTypesViewModel GetJoinTypes(QueryModel model)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    return GetJoinTypesMSSQL(model);
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    return GetJoinTypesMySQL(model);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetJoinTypesViewModel GetJoinTypesMSSQL(QueryModel model)
        {
            using (var db = new SQLServerEQQueryEntities())
            {
                var list = db.tQQJoinTypes.AsQueryable();
                //Order
                if (model.Order != null)
                {
                    // An ordering is always applied, and JoinTypeId is the fallback, because
                    // Entity Framework requires an ordered query before the Skip used for paging
                    // below.
                    list = list.OrderBy(BuildOrderExpression(typeof(tQQJoinType), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    list = list.OrderBy(s => s.JoinTypeId);
                }
                //Filter
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var filters = new List<string>();
                    foreach (FilterModel f in model.Filters)
                    {
                        // Filters with a null or empty value are dropped, so a filter list holding
                        // only empty values applies no condition at all.
                        if (string.IsNullOrEmpty(f.FilterValue))
                        {
                            continue;
                        }
                        string FitlerString = Utility.GetWhereConditionString(typeof(tQQJoinType), f.FieldName, f.FilterValue, null);
                        filters.Add(FitlerString);
                    }
                    if (filters.Count > 0)
                    {
                        if (filters.Count > 1)
                        {
                            // Conditions are combined with AND, so two filters give "condition1
                            // AND condition2"; a single condition is passed through unchanged.
                            string whereCondition = String.Join(" AND ", filters);
                            list = list.Where(whereCondition);
                        }
                        else
                        {
                            list = list.Where(filters[0]);
                        }
                    }
                }
                // The count is taken after filtering but before paging, so TotalItems is the
                // number of matching rows, not the page size. For example, Page 3 with Count 10
                // skips 20 rows and takes 10. GetAll instead returns every row and resets Page to
                // 1 on the caller's model object, while ItemPerPage still reports model.Count.
                var total_record = list.Count();
                //Size Per Page
                if (model.GetAll == true) model.Page = 1;
                else list = list.Skip((model.Page - 1) * model.Count).Take(model.Count);
                //Get Result
                var result = list.AsEnumerable().Select(f => Mapper.Map<GetJoinTypeViewModel>(f)).ToList();
                // IsDefault is set after the rows are materialised and mapped in memory; it is
                // true when the description appears in Constants.DefaultJoinType.
                foreach (var i in result)
                {
                    i.IsDefault = Constants.DefaultJoinType.Contains(i.JoinTypeDescription);
                }
                //Result
                return new GetJoinTypesViewModel
                {
                    Data = result,
                    ItemPerPage = model.Count,
                    TotalItems = total_record,
                    CurrentPage = model.Page
                };
            }
        }
        /// <summary>
        /// Mirrors GetJoinTypesMSSQL step for step against the MySQL context and its tqqjointype
        /// entity.
        /// </summary>
        private GetJoinTypesViewModel GetJoinTypesMySQL(QueryModel model)
        {
            using (var db = new MySQLEQQueryEntities())
            {
                var list = db.tqqjointypes.AsQueryable();
                //Order
                if (model.Order != null)
                {
                    list = list.OrderBy(BuildOrderExpression(typeof(tqqjointype), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    list = list.OrderBy(s => s.JoinTypeId);
                }
                //Filter
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var filters = new List<string>();
                    foreach (FilterModel f in model.Filters)
                    {
                        if (string.IsNullOrEmpty(f.FilterValue))
                        {
                            continue;
                        }
                        string FitlerString = Utility.GetWhereConditionString(typeof(tqqjointype), f.FieldName, f.FilterValue, null);
                        filters.Add(FitlerString);
                    }
                    if (filters.Count > 0)
                    {
                        if (filters.Count > 1)
                        {
                            string whereCondition = String.Join(" AND ", filters);
                            list = list.Where(whereCondition);
                        }
                        else
                        {
                            list = list.Where(filters[0]);
                        }
                    }
                }
                var total_record = list.Count();
                //Size Per Page
                if (model.GetAll == true) model.Page = 1;
                else list = list.Skip((model.Page - 1) * model.Count).Take(model.Count);
                //Get Result
                var result = list.AsEnumerable().Select(f => Mapper.Map<GetJoinTypeViewModel>(f)).ToList();
                foreach (var i in result)
                {
                    i.IsDefault = Constants.DefaultJoinType.Contains(i.JoinTypeDescription);
                }
                //Result
                return new GetJoinTypesViewModel
                {
                    Data = result,
                    ItemPerPage = model.Count,
                    TotalItems = total_record,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Resolves the field case-insensitively against the entity's public instance properties
        /// and returns the property's declared name plus the direction, so "jointypeid" with "Desc"
        /// becomes "JoinTypeId Desc". An unknown field or a direction outside asc, ascending, desc
        /// or descending throws ArgumentException. The direction keeps its original casing, and a
        /// null or blank direction yields the name followed by a single space. The returned text is
        /// built only from the resolved property name and a direction from the fixed list.
        /// </summary>
        private static string BuildOrderExpression(Type entityType, string fieldName, string direction)
        {
            var property = entityType.GetProperty((fieldName ?? string.Empty).Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new ArgumentException("Unknown order field.", "fieldName");
            }
            var dir = (direction ?? string.Empty).Trim();
            if (dir.Length != 0 && !new[] { "asc", "ascending", "desc", "descending" }.Contains(dir, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Unknown order direction.", "direction");
            }
            return property.Name + " " + dir;
        }
    }
}
