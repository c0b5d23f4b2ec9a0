/*
 * Serves two read endpoints for user-role links: one link looked up by user and role id, and a
 * paged, sorted and filtered list of links. Both first check that the calling user holds
 * SecurityAdmin at View level. They then branch on the static ConnectionSQLModel.DBSystem: SQL
 * Server and MySQL are queried here through Entity Framework contexts with differently cased
 * mappings, and PostgreSQL is handed to AccountPostgreSQL. The EF branches project rows into
 * GetUserRoleViewModel, cutting the user and role down to id and name. Any exception, including a
 * denied permission or a missing row, is rethrown as a 404 error response.
 */
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Microsoft.AspNet.Identity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;

namespace WelveRio.Controllers
{
    #region /api/v1/Account

    public partial class AccountController : ApiController
    {
        #region #### GetUserRole ####

        /// <summary>
        /// Returns the single link whose UserId and RoleId both equal the given values exactly.
        /// </summary>
        [Route("GetUserRole")]
        [HttpGet]
        [ResponseType(typeof(GetUserRoleViewModel))]
        public IHttpActionResult GetUserRole(string userId, string roleId)
        {
            // The whole body sits in the try, so a denied permission and a missing row both reach
            // the catch below and leave as the same 404 response.
            try
            {
                // The permission check runs against the id of the user on the current HTTP
                // context, not against the userId parameter being looked up.
                var checkUserId = HttpContext.Current.User.Identity.GetUserId();
                EQQRole role = EQQRole.SecurityAdmin;
                EQQPermissionLevel level = EQQPermissionLevel.View;
                bool hasPermission = Utility.VerifyUserRole(checkUserId, role, level);

                // A denial is thrown, not returned, so the client sees 404 rather than 403. The
                // text names the role by its enum description and the level by its enum name.
                if (!hasPermission)
                {
                    string message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), level.ToString());
                    throw new Exception(message);
                }

                // Each known database type gets its own branch with the same logic, because the
                // SQL Server and MySQL entity classes differ in name and casing.
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
                    {
                        // Both navigation properties are included because the mapping below
                        // dereferences them. FirstOrDefault yields null when no row matches both
                        // keys.
                        var UserRole = db.tQQAspNetUserRoles
                            .AsQueryable()
                            .Include(e => e.tQQAspNetUser)
                            .Include(e => e.tQQAspNetRole)
                            .Where(e => e.UserId == userId && e.RoleId == roleId)
                            .FirstOrDefault();

                        // No match becomes the exception "UserRole is not found.", which the catch
                        // turns into a 404.
                        if (UserRole == null) throw new Exception(string.Format("{0} is not found.", "UserRole"));

                        // Copies the seven permission flags one to one and keeps only the id and
                        // name of the user and role. IsDefault is true when the user name is one
                        // of Constants.DefaultUser.
                        GetUserRoleViewModel userRole = new GetUserRoleViewModel()
                        {
                            UseQQ = UserRole.UseQQ,
                            ManageQQ = UserRole.ManageQQ,
                            ManageView = UserRole.ManageView,
                            SettingsAdmin = UserRole.SettingsAdmin,
                            SecurityAdmin = UserRole.SecurityAdmin,
                            UpdateAppData = UserRole.UpdateAppData,
                            ManageFunction = UserRole.ManageFunction,
                            tQQAspNetUser = new UserInfoCore()
                            {
                                Id = UserRole.tQQAspNetUser.Id,
                                UserName = UserRole.tQQAspNetUser.UserName
                            },
                            tQQAspNetRole = new GetSecurityRoleViewModel()
                            {
                                Id = UserRole.tQQAspNetRole.Id,
                                Name = UserRole.tQQAspNetRole.Name
                            },
                            IsDefault = Constants.DefaultUser.Contains(UserRole.tQQAspNetUser.UserName)
                        };

                        // The view model is fully built from loaded data before the using block
                        // disposes the context.
                        return Ok(userRole);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    // Same lookup as the SQL Server branch, against the MySQL context's lowercase
                    // entity sets and navigation names.
                    using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
                    {
                        var UserRole = db.tqqaspnetuserroles
                            .AsQueryable()
                            .Include(e => e.tqqaspnetuser)
                            .Include(e => e.tqqaspnetrole)
                            .Where(e => e.UserId == userId && e.RoleId == roleId)
                            .FirstOrDefault();

                        if (UserRole == null) throw new Exception(string.Format("{0} is not found.", "UserRole"));

                        // The MySQL navigation properties are mapped into the same view model
                        // types, so callers see one response shape for every database.
                        GetUserRoleViewModel userRole = new GetUserRoleViewModel()
                        {
                            UseQQ = UserRole.UseQQ,
                            ManageQQ = UserRole.ManageQQ,
                            ManageView = UserRole.ManageView,
                            SettingsAdmin = UserRole.SettingsAdmin,
                            SecurityAdmin = UserRole.SecurityAdmin,
                            UpdateAppData = UserRole.UpdateAppData,
                            ManageFunction = UserRole.ManageFunction,
                            tQQAspNetUser = new UserInfoCore()
                            {
                                Id = UserRole.tqqaspnetuser.Id,
                                UserName = UserRole.tqqaspnetuser.UserName
                            },
                            tQQAspNetRole = new GetSecurityRoleViewModel()
                            {
                                Id = UserRole.tqqaspnetrole.Id,
                                Name = UserRole.tqqaspnetrole.Name
                            },
                            IsDefault = Constants.DefaultUser.Contains(UserRole.tqqaspnetuser.UserName)
                        };

                        return Ok(userRole);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    // PostgreSQL lookup is delegated with the same two ids, and its result is
                    // passed to Ok unchanged.
                    return Ok(AccountPostgreSQL.GetUserRolePostgreSQL(userId, roleId));
                }
                else
                {
                    // An unrecognised DBSystem returns a 404 response directly, without throwing,
                    // so it bypasses the catch.
                    return ResponseMessage(
                            Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type.")
                        );
                }

            }
            catch (Exception ex)
            {
                // Builds the response text from the exception, passing "\r\nInnerException:" as
                // the separator text for inner exception messages.
                string message = Utility.GetAllMessages(ex, "\r\nInnerException:");
                // Every failure is reported as 404 with the exception attached to the error
                // response.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, message, ex));
            }
        }

        #endregion

        #region #### GetUserRoles ####

        /// <summary>
        /// Returns one page of links, plus the total count of matches, shaped by the query model
        /// read from the request.
        /// </summary>
        [Route("GetUserRoles")]
        [HttpGet]
        [ResponseType(typeof(GetUserRolesViewModel))]
        public IHttpActionResult GetUserRoles()
        {
            try
            {
                // Same SecurityAdmin/View gate as GetUserRole, checked before any query work is
                // done.
                var checkUserId = HttpContext.Current.User.Identity.GetUserId();
                EQQRole role = EQQRole.SecurityAdmin;
                EQQPermissionLevel level = EQQPermissionLevel.View;
                bool hasPermission = Utility.VerifyUserRole(checkUserId, role, level);

                if (!hasPermission)
                {
                    string message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), level.ToString());
                    throw new Exception(message);
                }

                // Reads GetAll, Order, Filters, Page and Count from the current request;
                // everything below is driven by these values.
                var queryInfo = Utility.GetQueryModel(HttpContext.Current.Request);

                if (queryInfo.GetAll)
                {
                    // With GetAll set, ordering, filtering and paging are skipped and
                    // GetAllUserRoles supplies the result.
                    return Ok(GetAllUserRoles());
                }

                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
                    {
                        // The query stays an IQueryable, so ordering, filters and paging compose
                        // into one database query. Nothing runs until Count below.
                        var userRoles = db.tQQAspNetUserRoles
                            .AsQueryable()
                            .Include(e => e.tQQAspNetUser)
                            .Include(e => e.tQQAspNetRole);

                        // Set order by
                        if (queryInfo.Order != null)
                        {
                            // Builds a System.Linq.Dynamic.Core ordering string from the request;
                            // for example, FieldName "UseQQ" with Type "desc" gives "UseQQ desc",
                            // parsed against the entity's members.
                            string orderStr = $"{queryInfo.Order.FieldName} {queryInfo.Order.Type}";
                            userRoles = userRoles.OrderBy(orderStr);
                        }
                        else
                        {
                            // An ordering is always applied because Entity Framework needs an
                            // ordered query before Skip.
                            userRoles = userRoles.OrderBy(s => s.tQQAspNetUser.UserName); // Default order by user name.
                        }

                        // Add Where condition
                        if (queryInfo.Filters != null && queryInfo.Filters.Count > 0)
                        {
                            // UserName and RoleName live on the related user and role tables, so
                            // they are held apart and applied as typed lambdas. Every other field
                            // becomes a dynamic where string.
                            var conditionsWhere = new List<string>();
                            string userNameWhereStr = string.Empty;
                            string roleWhereStr = string.Empty;

                            foreach (var filter in queryInfo.Filters)
                            {
                                // Filters with a null or empty value are dropped. If UserName or
                                // RoleName appears more than once, the last value wins.
                                if (string.IsNullOrEmpty(filter.FilterValue)) continue;
                                if (filter.FieldName.Equals("UserName"))
                                {
                                    userNameWhereStr = filter.FilterValue;
                                    continue;
                                }
                                if(filter.FieldName.Equals("RoleName"))
                                {
                                    roleWhereStr = filter.FilterValue;
                                    continue;
                                }

                                // The condition text for any other field is produced by
                                // Utility.GetWhereConditionString against the tQQAspNetUserRole
                                // type.
                                string whereStr = Utility.GetWhereConditionString(typeof(tQQAspNetUserRole), filter.FieldName, filter.FilterValue, null);
                                conditionsWhere.Add(whereStr);
                            }

                            if (conditionsWhere.Count > 0)
                            {
                                // Several conditions are joined into one expression; for example,
                                // conditions A and B become "A AND B". A single condition is
                                // applied as is.
                                if (conditionsWhere.Count > 1)
                                {
                                    string whereAllStr = string.Join(" AND ", conditionsWhere);
                                    userRoles = userRoles.Where(whereAllStr);
                                }
                                else
                                {
                                    userRoles = userRoles.Where(conditionsWhere[0]);
                                }
                            }

                            // by linq for search join child tables
                            if(!string.IsNullOrEmpty(userNameWhereStr))
                            {
                                // Contains gives a substring match on the user name, combined with
                                // the earlier conditions by AND.
                                userRoles = userRoles.Where(a => a.tQQAspNetUser.UserName.Contains(userNameWhereStr));
                            }
                            if(!string.IsNullOrEmpty(roleWhereStr))
                            {
                                userRoles = userRoles.Where(a => a.tQQAspNetRole.Name.Contains(roleWhereStr));
                            }
                        }

                        // The total is counted after filtering but before paging, so TotalItems
                        // covers every match, not just this page.
                        int totalItems = userRoles.Count();
                        // Page is 1-based. With Page 3 and Count 20, the skip is (3 - 1) * 20 = 40
                        // and the take is 20, giving matches 41 to 60.
                        userRoles = userRoles
                            .Skip((queryInfo.Page - 1) * queryInfo.Count)
                            .Take(queryInfo.Count);

                        // The projection is part of the query, and ToList executes it. This
                        // fetches only the current page, shaped like GetUserRole's result.
                        List<GetUserRoleViewModel> dataList = userRoles
                            .Select(obj => new GetUserRoleViewModel()
                            {
                                UseQQ = obj.UseQQ,
                                ManageQQ = obj.ManageQQ,
                                ManageView = obj.ManageView,
                                SettingsAdmin = obj.SettingsAdmin,
                                SecurityAdmin = obj.SecurityAdmin,
                                UpdateAppData = obj.UpdateAppData,
                                ManageFunction = obj.ManageFunction,
                                tQQAspNetUser = new UserInfoCore()
                                {
                                    Id = obj.tQQAspNetUser.Id,
                                    UserName = obj.tQQAspNetUser.UserName
                                },
                                tQQAspNetRole = new GetSecurityRoleViewModel()
                                {
                                    Id = obj.tQQAspNetRole.Id,
                                    Name = obj.tQQAspNetRole.Name
                                },
                                IsDefault = Constants.DefaultUser.Contains(obj.tQQAspNetUser.UserName)
                            }).ToList();


                        // Echoes the requested page size and page number next to the data and
                        // total so the client can work out the page count.
                        GetUserRolesViewModel results = new GetUserRolesViewModel()
                        {
                            Data = dataList,
                            ItemPerPage = queryInfo.Count,
                            TotalItems = totalItems,
                            CurrentPage = queryInfo.Page
                        };

                        return Ok(results);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    // Mirrors the SQL Server branch step for step, against the MySQL context's
                    // lowercase entity sets and navigation names.
                    using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
                    {
                        var userRoles = db.tqqaspnetuserroles
                            .AsQueryable()
                            .Include(e => e.tqqaspnetuser)
                            .Include(e => e.tqqaspnetrole);

                        // Set order by
                        if (queryInfo.Order != null)
                        {
                            // Same dynamic ordering string as the SQL Server branch, resolved
                            // against the MySQL entity's members.
                            string orderStr = $"{queryInfo.Order.FieldName} {queryInfo.Order.Type}";
                            userRoles = userRoles.OrderBy(orderStr);
                        }
                        else
                        {
                            // Default ordering by user name, so Skip below always runs on an
                            // ordered query.
                            userRoles = userRoles.OrderBy(s => s.tqqaspnetuser.UserName); // Default order by user name.
                        }

                        // Add Where condition
                        if (queryInfo.Filters != null && queryInfo.Filters.Count > 0)
                        {
                            var conditionsWhere = new List<string>();
                            string userNameWhereStr = string.Empty;
                            string roleWhereStr = string.Empty;

                            // Same filter split: an empty value is skipped, UserName and RoleName
                            // are held for typed lambdas, and the rest become dynamic conditions.
                            foreach (var filter in queryInfo.Filters)
                            {
                                if (string.IsNullOrEmpty(filter.FilterValue)) continue;
                                if (filter.FieldName.Equals("UserName"))
                                {
                                    userNameWhereStr = filter.FilterValue;
                                    continue;
                                }
                                if (filter.FieldName.Equals("RoleName"))
                                {
                                    roleWhereStr = filter.FilterValue;
                                    continue;
                                }

                                // Other fields are checked against the MySQL tqqaspnetuserrole
                                // type when the condition string is built.
                                string whereStr = Utility.GetWhereConditionString(typeof(tqqaspnetuserrole), filter.FieldName, filter.FilterValue, null);
                                conditionsWhere.Add(whereStr);
                            }

                            if (conditionsWhere.Count > 0)
                            {
                                if (conditionsWhere.Count > 1)
                                {
                                    string whereAllStr = string.Join(" AND ", conditionsWhere);
                                    userRoles = userRoles.Where(whereAllStr);
                                }
                                else
                                {
                                    userRoles = userRoles.Where(conditionsWhere[0]);
                                }
                            }

                            // by linq for search join child tables
                            if (!string.IsNullOrEmpty(userNameWhereStr))
                            {
                                // Substring match on the related MySQL user's name; the role name
                                // filter below works the same way.
                                userRoles = userRoles.Where(a => a.tqqaspnetuser.UserName.Contains(userNameWhereStr));
                            }
                            if (!string.IsNullOrEmpty(roleWhereStr))
                            {
                                userRoles = userRoles.Where(a => a.tqqaspnetrole.Name.Contains(roleWhereStr));
                            }
                        }

                        // Counted before Skip and Take, as in the SQL Server branch.
                        int totalItems = userRoles.Count();
                        userRoles = userRoles
                            .Skip((queryInfo.Page - 1) * queryInfo.Count)
                            .Take(queryInfo.Count);

                        List<GetUserRoleViewModel> dataList = userRoles
                            .Select(obj => new GetUserRoleViewModel()
                            {
                                UseQQ = obj.UseQQ,
                                ManageQQ = obj.ManageQQ,
                                ManageView = obj.ManageView,
                                SettingsAdmin = obj.SettingsAdmin,
                                SecurityAdmin = obj.SecurityAdmin,
                                UpdateAppData = obj.UpdateAppData,
                                ManageFunction = obj.ManageFunction,
                                tQQAspNetUser = new UserInfoCore()
                                {
                                    Id = obj.tqqaspnetuser.Id,
                                    UserName = obj.tqqaspnetuser.UserName
                                },
                                tQQAspNetRole = new GetSecurityRoleViewModel()
                                {
                                    Id = obj.tqqaspnetrole.Id,
                                    Name = obj.tqqaspnetrole.Name
                                },
                                IsDefault = Constants.DefaultUser.Contains(obj.tqqaspnetuser.UserName)
                            }).ToList();


                        // Same result envelope as the SQL Server branch, so the response shape
                        // does not depend on the database.
                        GetUserRolesViewModel results = new GetUserRolesViewModel()
                        {
                            Data = dataList,
                            ItemPerPage = queryInfo.Count,
                            TotalItems = totalItems,
                            CurrentPage = queryInfo.Page
                        };

                        return Ok(results);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    // PostgreSQL receives the whole parsed query model and does its own ordering,
                    // filtering and paging.
                    return Ok(AccountPostgreSQL.GetUserRolesPostgreSQL(queryInfo));
                }
                else
                {
                    // An unknown database type returns a 404 response directly, without passing
                    // through the catch.
                    return ResponseMessage(
                            Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type.")
                        );
                }
            }
            catch (Exception ex)
            {
                string message = Utility.GetAllMessages(ex, "\r\nInnerException:");
                // As in GetUserRole, every failure becomes a 404 carrying the combined message and
                // the exception.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, message, ex));
            }
        }

        #endregion

    }

    #endregion

}
