/*
 * Reads permission records through a PostgreSQL context, and only after
 * _utilityWrapper.VerifyUserRole accepts the caller for the SecurityAdmin role at View level;
 * otherwise it throws an exception that names the required role. GetPermission loads a single row
 * by id and maps it with AutoMapper. GetPermissions either returns the whole table as one page or
 * builds a query that is sorted, filtered with dynamic LINQ strings, counted and then paged. Each
 * data method creates its own context from the injected factory and disposes it before returning,
 * so no state is kept between calls.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace WelveRio.Models.Repository
{
    public class PermissionRepositoryPostgreSQL: PermissionRepositoryBase
    {
        /// <summary>
        /// Context factory. Every data method calls Create and disposes the context at the end of
        /// its using block.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        private readonly IUtilityWrapper _utilityWrapper;
        public PermissionRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext,
            IUtilityWrapper utilityWrapper)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }
        public override GetPermissionViewModel GetPermission(int Id, string userId)
        {
            try
            {
                // Authorization happens first. If VerifyUserRole returns false, no query runs, and
                // the exception names the role description and the View level.
                var minUserRole = Constants.EQQRole.SecurityAdmin;
                var minPermissionLevel = Constants.EQQPermissionLevel.View;

                var isValidToken = _utilityWrapper.VerifyUserRole(userId, minUserRole, minPermissionLevel);

                if (!isValidToken)
                {
                    var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(minUserRole), minPermissionLevel.ToString());
                    throw new Exception(message);
                }

                return GetPermissionPostgreSQL(Id, userId);
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so callers see the role and not-found
                // exceptions as thrown.
                throw;
            }
        }

        public override GetPermissionsViewModel GetPermissions(QueryModel model, string userId)
        {
            try
            {
                var minUserRole = Constants.EQQRole.SecurityAdmin;
                var minPermissionLevel = Constants.EQQPermissionLevel.View;

                var isValidToken = _utilityWrapper.VerifyUserRole(userId, minUserRole, minPermissionLevel);

                if (!isValidToken)
                {
                    var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(minUserRole), minPermissionLevel.ToString());
                    throw new Exception(message);
                }

                // GetAll bypasses Order, Filters, Page and Count and goes straight to the unpaged
                // read.
                if (model.GetAll)
                {
                    return GetAllPermissionsPostgreSQL();
                }

                return GetPermissionsPostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private GetPermissionsViewModel GetAllPermissionsPostgreSQL()
        {
            using (PostgreSQLEQQueryEntities ctx = _postgreSQLEQQDbContext.Create())
            {
                // Every row is loaded through AsEnumerable and projected in memory; ToList
                // materializes the result while ctx is still open. An empty table yields empty
                // Data, with ItemPerPage and TotalItems both 0 and CurrentPage 1.
                var permissions = ctx.tQQPermissions.AsEnumerable().Select(f =>
                {
                    GetPermissionViewModel obj = new GetPermissionViewModel();
                    obj.PermissionId = f.PermissionId;
                    obj.Permission = f.Permission;
                    return obj;
                }).ToList();
                GetPermissionsViewModel result = new GetPermissionsViewModel()
                {
                    Data = permissions,
                    ItemPerPage = permissions.Count,
                    TotalItems = permissions.Count,
                    CurrentPage = 1
                };
                return result;
            }
        }

        private GetPermissionsViewModel GetPermissionsPostgreSQL(QueryModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities ctx = _postgreSQLEQQDbContext.Create())
            {
                var qry = ctx.tQQPermissions.AsQueryable();

                // Sorting is applied before Skip/Take so that pages come out in a consistent
                // order. Without Order, rows sort by PermissionId ascending.
                if (model.Order != null)
                {
                    // GetOrderingString validates the field and direction before the string is
                    // handed to dynamic LINQ OrderBy.
                    qry = qry.OrderBy(GetOrderingString(typeof(tQQPermission), model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    qry = qry.OrderBy(s => s.PermissionId);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> conditions = new List<string>();

                    foreach (var filter in model.Filters)
                    {
                        // A null or empty FilterValue contributes no condition, so filters that
                        // all lack values leave the query unfiltered.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            string condition = "";
                            condition = Utility.GetWhereConditionString(typeof(tQQPermission), filter.FieldName, filter.FilterValue, null);
                            conditions.Add(condition);
                        }
                    }

                    if (conditions.Count > 0)
                    {
                        if (conditions.Count > 1)
                        {
                            // The AND join makes a row match only if it meets every non-empty
                            // filter. For example, two filters give "a AND b".
                            string finalCondition = string.Join(" AND ", conditions);
                            qry = qry.Where(finalCondition);
                        }
                        else
                        {
                            qry = qry.Where(conditions[0]);
                        }
                    }

                }

                // Counting after the filters but before paging makes TotalItems the number of all
                // matching rows.
                int totalPermissions = qry.Count();

                // Page is 1-based. Page 4 with Count 5 skips 15 rows and takes rows 16 to 20; a
                // page past the end gives empty Data with an unchanged total.
                qry = qry.Skip((model.Page - 1) * model.Count).Take(model.Count);

                List<GetPermissionViewModel> permissions = qry.AsEnumerable().Select(f =>
                {
                    GetPermissionViewModel obj = new GetPermissionViewModel();
                    obj.PermissionId = f.PermissionId;
                    obj.Permission = f.Permission;
                    return obj;
                }).ToList();

                // ItemPerPage holds the requested Count, which can be more than the rows on a
                // final partial page.
                GetPermissionsViewModel result = new GetPermissionsViewModel()
                {
                    Data = permissions,
                    ItemPerPage = model.Count,
                    TotalItems = totalPermissions,
                    CurrentPage = model.Page
                };
                return result;
            }
        }

        /// <summary>
        /// Builds a dynamic LINQ ordering clause. The trimmed field name is matched
        /// case-insensitively against entityType's public instance properties, and the direction is
        /// lowercased and checked against asc/ascending/desc/descending or empty. Example:
        /// "Permission" with "Descending" gives "Permission descending".
        /// </summary>
        private static string GetOrderingString(Type entityType, string fieldName, string sortType)
        {
            var property = string.IsNullOrWhiteSpace(fieldName) ? null : entityType.GetProperty(fieldName.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // Null, whitespace-only and unknown field names all raise the same "not sortable"
            // error.
            if (property == null)
            {
                throw new Exception(string.Format("'{0}' is not a sortable field.", fieldName));
            }
            var direction = (sortType ?? string.Empty).Trim().ToLowerInvariant();
            switch (direction)
            {
                case "":
                case "asc":
                case "ascending":
                case "desc":
                case "descending":
                    break;
                default:
                    throw new Exception(string.Format("'{0}' is not a valid sort type.", sortType));
            }
            // An empty direction leaves a trailing space that Trim removes, giving an ascending
            // sort on the bare property name.
            return (property.Name + " " + direction).Trim();
        }

        private GetPermissionViewModel GetPermissionPostgreSQL(int Id, string userId)
        {
            using (PostgreSQLEQQueryEntities ctx = _postgreSQLEQQDbContext.Create())
            {
                // Returns null when no row has this id, and that null is turned into "Permission
                // is not found." just below.
                var permission = ctx.tQQPermissions.FirstOrDefault(s => s.PermissionId == Id);

                if (permission == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Permission"));
                }

                // The static AutoMapper Mapper requires a configured map from the entity to
                // GetPermissionViewModel. The list methods instead copy PermissionId and
                // Permission themselves.
                GetPermissionViewModel permitted = Mapper.Map<GetPermissionViewModel>(permission);
                return permitted;
            }
        }
    }
}
