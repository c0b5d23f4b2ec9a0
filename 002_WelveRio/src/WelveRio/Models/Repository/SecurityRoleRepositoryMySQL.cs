/*
 * Manages security roles stored in a MySQL database through Entity Framework, with a permission
 * check in front of every public operation. Each public override asks
 * _utilityWrapper.VerifyUserRole whether the caller holds the SecurityAdmin role, at View level
 * for reads or Use level for writes. It throws a readable message if not and otherwise hands off
 * to a private worker. Each worker opens its own context from _mySQLEQQDbContext.Create() and
 * disposes it before returning, so no tracked entities are shared between calls. A role is a row
 * in tqqaspnetroles paired with one permission row in tqqaspnetuserroletemplates, while
 * tqqaspnetuserroles holds per-user copies of those flags that updates keep in step.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelveRio.Models.ModelContexts.MySQLContext;
using System.Linq.Dynamic.Core;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// MySQL-backed role repository; public methods return view models or throw an Exception
    /// carrying a user-facing message on any failure.
    /// </summary>
    public class SecurityRoleRepositoryMySQL : SecurityRoleRepositoryBase
    {
        /// <summary>
        /// Context factory; each worker calls Create() inside a using block, so a context lives for
        /// exactly one operation.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;
        /// <summary>
        /// Supplies the permission check that each public method runs before touching data.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;

        /// <summary>
        /// Both dependencies are stored as given; no context is opened until an operation runs.
        /// </summary>
        public SecurityRoleRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext,
                                    IUtilityWrapper utilityWrapper)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }

        public override GetSecurityRoleViewModel GetSecurityRole(string Id, string userId)
        {
            try
            {
                // Reading a single role needs SecurityAdmin at View level; the check is made
                // against userId, not against the role Id being read.
                var role = Constants.EQQRole.SecurityAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.View;
                var parentResult = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!parentResult)
                {
                    // The message combines the enum description of the required role with the name
                    // of the permission level.
                    var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permissionLevel);
                    throw new Exception(message);
                }

                // The worker throws "Role is not found." when Id matches no row.
                return GetSecurityRoleMySQL(Id, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override GetSecurityRolesViewModel GetSecurityRoles(QueryModel model, string userId)
        {
            try
            {
                // Listing roles needs the same View level as reading one.
                var role = Constants.EQQRole.SecurityAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.View;
                var parentResult = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!parentResult)
                {
                    var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permissionLevel);
                    throw new Exception(message);
                }

                // GetAll skips ordering, filtering and paging entirely and returns every role as
                // one page.
                if (model.GetAll)
                {
                    return GetAllSecurityRoles();
                }
                else
                {
                    return GetSecurityRolesMySQL(model, userId);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        public override CreateSecurityRoleViewModel CreateSecurityRole(CreateSecurityRoleBindingModel model, string userId)
        {
            try
            {
                // Creating, updating and deleting need Use level rather than View.
                var role = Constants.EQQRole.SecurityAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                var parentResult = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!parentResult)
                {
                    var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permissionLevel);
                    throw new Exception(message);
                }

                // The worker rejects a duplicate name before inserting anything.
                return CreateSecurityRoleMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
        public override BooleanViewModel UpdateSecurityRole(UpdateSecurityRoleBindingModel model, string userId)
        {
            try
            {
                var role = Constants.EQQRole.SecurityAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                var parentResult = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!parentResult)
                {
                    var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permissionLevel);
                    throw new Exception(message);
                }

                // Besides the role and its template, the worker rewrites the permission flags on
                // every user assignment of this role.
                return UpdateSecurityRoleMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override BooleanViewModel DeleteSecurityRole(string Id, string userId)
        {
            try
            {
                var role = Constants.EQQRole.SecurityAdmin;
                var permissionLevel = Constants.EQQPermissionLevel.Use;
                var parentResult = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!parentResult)
                {
                    var message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permissionLevel);
                    throw new Exception(message);
                }
                // The worker refuses deletion up front when any user still holds the role.
                return DeleteSecurityRoleMySQL(Id, userId);
            }
            catch (Exception ex)
            {
                // Only an exception nested two levels deep is examined; anything shallower, or of
                // another type, is rethrown unchanged with its stack trace.
                if (ex.InnerException != null && ex.InnerException.InnerException != null)
                {
                    if ((ex.InnerException.InnerException as SqlException) != null)
                    {
                        int errorCode = (ex.InnerException.InnerException as SqlException).Number;
                        // A SqlException numbered 547 becomes the same "used in other places"
                        // message the worker raises for assigned roles; any other number is
                        // rethrown as-is.
                        if (errorCode == 547)
                        {
                            throw new Exception("You cannot delete this record because it is used in other places.");
                        }
                        else
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Thin wrapper over the MySQL worker; any exception passes through unchanged.
        /// </summary>
        private GetSecurityRolesViewModel GetAllSecurityRoles()
        {
            try
            {
                return GetAllSecurityRolesMySQL();
            }
            catch (Exception)
            {
                throw;
            }
        }
        private GetSecurityRolesViewModel GetAllSecurityRolesMySQL()
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // Include loads each role's template in the same query, and AsEnumerable then runs
                // the projection in memory; the projection assumes every role has a template row,
                // since a missing one would make the property access throw.
                List<GetSecurityRoleViewModel> roleList = context.tqqaspnetroles.Include(e => e.tqqaspnetuserroletemplate)
                                                                                 .AsEnumerable().Select(e => new GetSecurityRoleViewModel()
                                                                                 {
                                                                                     Id = e.Id,
                                                                                     Name = e.Name,
                                                                                     SettingsAdmin = e.tqqaspnetuserroletemplate.SettingsAdmin,
                                                                                     SecurityAdmin = e.tqqaspnetuserroletemplate.SecurityAdmin,
                                                                                     UseQQ = e.tqqaspnetuserroletemplate.UseQQ,
                                                                                     ManageQQ = e.tqqaspnetuserroletemplate.ManageQQ,
                                                                                     ManageView = e.tqqaspnetuserroletemplate.ManageView,
                                                                                     UpdateAppData = e.tqqaspnetuserroletemplate.UpdateAppData,
                                                                                     ManageFunction = e.tqqaspnetuserroletemplate.ManageFunction
                                                                                 }).ToList();

                // Everything is reported as one page: for 7 roles, ItemPerPage and TotalItems are
                // both 7 and CurrentPage is 1.
                return new GetSecurityRolesViewModel()
                {
                    Data = roleList,
                    ItemPerPage = roleList.Count,
                    TotalItems = roleList.Count,
                    CurrentPage = 1
                };
            }

        }
        private BooleanViewModel DeleteSecurityRoleMySQL(string Id, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // Any assignment in tqqaspnetuserroles blocks deletion, so a role still in use is
                // refused before any entity is loaded.
                bool hasAssociatedRecords = context.tqqaspnetuserroles.Any(e => e.RoleId == Id);
                if (hasAssociatedRecords)
                {
                    throw new Exception("You cannot delete this record because it is used in other places.");
                }


                // Role and template are both looked up before anything is removed; if either is
                // missing the method throws and nothing is deleted.
                var role = context.tqqaspnetroles.Where(s => s.Id == Id).FirstOrDefault();
                if (role == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetRoles"));
                }


                var rolePermission = context.tqqaspnetuserroletemplates.Where(e => e.RoleID == Id).FirstOrDefault();
                if (rolePermission == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetUserRoleTemplates"));
                }

                // The template is marked for removal before its role, and the single SaveChanges
                // below applies both deletes together.
                context.tqqaspnetuserroletemplates.Remove(rolePermission);
                context.tqqaspnetroles.Remove(role);

                // Reports true when SaveChanges affected at least one row.
                bool result = context.SaveChanges() > 0;
                return new BooleanViewModel(result);
            }
        }
        private BooleanViewModel UpdateSecurityRoleMySQL(UpdateSecurityRoleBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // The role must exist before any other check runs.
                var role = context.tqqaspnetroles.Where(s => s.Id == model.Id).FirstOrDefault();
                if (role == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetRoles"));
                }

                // The uniqueness check excludes the role itself, so saving a role under its
                // current name passes while taking another role's name throws.
                var rolesFound = context.tqqaspnetroles.Where(e => e.Name.Equals(model.Name) && e.Id != model.Id).ToList();
                if (rolesFound.Count > 0)
                {
                    throw new Exception(string.Format("Role {0} is already taken.", model.Name));
                }

                role.Name = model.Name;
                // The role is already tracked from the query; setting its state to Modified makes
                // EF write all of its columns on save, not just Name.
                context.tqqaspnetroles.Attach(role);
                context.Entry(role).State = EntityState.Modified;

                // A missing template throws before SaveChanges, so the pending name change is
                // never written.
                var rolePermission = context.tqqaspnetuserroletemplates.Where(s => s.RoleID == model.Id).FirstOrDefault();
                if (rolePermission == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetUserRoleTemplates"));
                }
                rolePermission.UseQQ = model.UseQQ;
                rolePermission.ManageQQ = model.ManageQQ;
                rolePermission.ManageView = model.ManageView;
                rolePermission.SettingsAdmin = model.SettingsAdmin;
                rolePermission.SecurityAdmin = model.SecurityAdmin;
                rolePermission.UpdateAppData = model.UpdateAppData;
                rolePermission.ManageFunction = model.ManageFunction;
                context.tqqaspnetuserroletemplates.Attach(rolePermission);
                context.Entry(rolePermission).State = EntityState.Modified;


                //Update all the data related to the user roles
                var userRoles = context.tqqaspnetuserroles.Where(s => s.RoleId == model.Id).ToList();
                // Each assignment receives the same seven flags as the template, so users holding
                // this role get the new permissions without being reassigned; a role with no
                // assignments skips this loop.
                foreach (var ur in userRoles)
                {
                    ur.UseQQ = model.UseQQ;
                    ur.ManageQQ = model.ManageQQ;
                    ur.ManageView = model.ManageView;
                    ur.SettingsAdmin = model.SettingsAdmin;
                    ur.SecurityAdmin = model.SecurityAdmin;
                    ur.UpdateAppData = model.UpdateAppData;
                    ur.ManageFunction = model.ManageFunction;
                    context.tqqaspnetuserroles.Attach(ur);
                    context.Entry(ur).State = EntityState.Modified;
                }

                // Role, template and all assignments are saved in one SaveChanges call.
                bool result = context.SaveChanges() > 0;
                return new BooleanViewModel(result);
            }
        }

        private CreateSecurityRoleViewModel CreateSecurityRoleMySQL(CreateSecurityRoleBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // Any existing role with exactly this name aborts creation before any insert.
                var role = context.tqqaspnetroles.Where(s => s.Name == model.Name).ToList();
                if (role.Count > 0)
                {
                    throw new Exception(string.Format("Role {0} is already taken.", model.Name));
                }


                var newRole = new tqqaspnetrole();
                // The parameterless IdentityRole constructor generates a new GUID string, used
                // here only as the role Id.
                newRole.Id = new Microsoft.AspNet.Identity.EntityFramework.IdentityRole().Id;
                newRole.Name = model.Name;
                context.tqqaspnetroles.Add(newRole);
                // The role is saved on its own first, so its row exists when the template
                // referencing newRole.Id is inserted.
                context.SaveChanges();

                var newUserRoleTemplate = new tqqaspnetuserroletemplate();
                newUserRoleTemplate.RoleID = newRole.Id;
                newUserRoleTemplate.UseQQ = model.UseQQ;
                newUserRoleTemplate.ManageQQ = model.ManageQQ;
                newUserRoleTemplate.ManageView = model.ManageView;
                newUserRoleTemplate.SettingsAdmin = model.SettingsAdmin;
                newUserRoleTemplate.SecurityAdmin = model.SecurityAdmin;
                newUserRoleTemplate.UpdateAppData = model.UpdateAppData;
                newUserRoleTemplate.ManageFunction = model.ManageFunction;

                context.tqqaspnetuserroletemplates.Add(newUserRoleTemplate);
                // The two inserts are separate saves, so a failed template insert would leave a
                // role without a template; the catch undoes the role.
                try
                {
                    context.SaveChanges();
                }
                catch (Exception)
                {
                    // Detaching the template stops the next SaveChanges from retrying its insert,
                    // so only the role removal is saved before the original exception is rethrown;
                    // if that cleanup save fails, its exception replaces the original.
                    context.Entry(newUserRoleTemplate).State = EntityState.Detached;
                    context.tqqaspnetroles.Remove(newRole);
                    context.SaveChanges();
                    throw;
                }

                // Only the generated Id is returned.
                return new CreateSecurityRoleViewModel()
                {
                    Id = newRole.Id
                };
            }
        }
        private GetSecurityRolesViewModel GetSecurityRolesMySQL(QueryModel model, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {

                // All roles are loaded and projected in memory, then wrapped with AsQueryable, so
                // the dynamic LINQ calls below run over objects rather than being translated to
                // SQL.
                IQueryable<GetSecurityRoleViewModel> roles = context.tqqaspnetroles.Include(e => e.tqqaspnetuserroletemplate)
                                             .AsEnumerable().Select(e => new GetSecurityRoleViewModel()
                                             {
                                                 Id = e.Id,
                                                 Name = e.Name,
                                                 SettingsAdmin = e.tqqaspnetuserroletemplate.SettingsAdmin,
                                                 SecurityAdmin = e.tqqaspnetuserroletemplate.SecurityAdmin,
                                                 UseQQ = e.tqqaspnetuserroletemplate.UseQQ,
                                                 ManageQQ = e.tqqaspnetuserroletemplate.ManageQQ,
                                                 ManageView = e.tqqaspnetuserroletemplate.ManageView,
                                                 UpdateAppData = e.tqqaspnetuserroletemplate.UpdateAppData,
                                                 ManageFunction = e.tqqaspnetuserroletemplate.ManageFunction
                                             }).AsQueryable();

                // Ordering by model.Order is applied before filtering, and the later Where keeps
                // the sorted order.
                roles = OrderRoles(roles, model.Order);

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var expressionList = new List<string>();
                    foreach (var filter in model.Filters)
                    {
                        // Filters with a null or empty FilterValue are ignored, so a request whose
                        // filters are all empty returns the unfiltered list.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Each filter becomes a predicate string built by
                            // Utility.GetWhereConditionString against the view model's properties,
                            // for System.Linq.Dynamic.Core's string-based Where.
                            var expr = Utility.GetWhereConditionString(typeof(GetSecurityRoleViewModel), filter.FieldName, filter.FilterValue, null);
                            expressionList.Add(expr);
                        }
                    }
                    if (expressionList.Count > 0)
                    {
                        if (expressionList.Count > 1)
                        {
                            // All predicates must hold: two filters yield "exprA AND exprB" as a
                            // single Where clause.
                            string exprString = string.Join(" AND ", expressionList);
                            roles = roles.Where(exprString);
                        }
                        else
                        {
                            roles = roles.Where(expressionList[0]);
                        }

                    }

                }
                // TotalItems is counted after filtering but before paging, so it reports all
                // matches rather than the page size.
                int itemCount = roles.Count();
                // Page is 1-based: Page 3 with Count 10 skips 20 items and takes the next 10; a
                // page past the end yields an empty list.
                roles = roles.Skip((model.Page - 1) * model.Count).Take(model.Count);
                List<GetSecurityRoleViewModel> rolesList = roles.ToList();
                // ItemPerPage echoes the requested Count, not how many items this page actually
                // holds.
                return new GetSecurityRolesViewModel()
                {
                    Data = rolesList,
                    ItemPerPage = model.Count,
                    TotalItems = itemCount,
                    CurrentPage = model.Page
                };
            }
        }
        private GetSecurityRoleViewModel GetSecurityRoleMySQL(string Id, string userId)
        {
            using (MySQLEQQueryEntities context = _mySQLEQQDbContext.Create())
            {
                // Include brings the template in with the role, and here the filter on Id runs in
                // the database, unlike in the list methods.
                var role = context.tqqaspnetroles.Include(e => e.tqqaspnetuserroletemplate)
                                                 .Where(s => s.Id == Id).FirstOrDefault();
                if (role == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Role"));
                }
                // The projection assumes the template row exists and copies its seven permission
                // flags alongside Id and Name.
                return new GetSecurityRoleViewModel()
                {
                    Id = role.Id,
                    Name = role.Name,
                    SettingsAdmin = role.tqqaspnetuserroletemplate.SettingsAdmin,
                    SecurityAdmin = role.tqqaspnetuserroletemplate.SecurityAdmin,
                    UseQQ = role.tqqaspnetuserroletemplate.UseQQ,
                    ManageQQ = role.tqqaspnetuserroletemplate.ManageQQ,
                    ManageView = role.tqqaspnetuserroletemplate.ManageView,
                    UpdateAppData = role.tqqaspnetuserroletemplate.UpdateAppData,
                    ManageFunction = role.tqqaspnetuserroletemplate.ManageFunction
                };
            }

        }
    }
}
