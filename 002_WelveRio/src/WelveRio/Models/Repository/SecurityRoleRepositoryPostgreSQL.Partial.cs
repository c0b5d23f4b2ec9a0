/*
 * Manages security roles stored in PostgreSQL through Entity Framework. Each public override first
 * asks _utilityWrapper.VerifyUserRole whether the caller holds SecurityAdmin, at Use level for
 * create, update and delete or View level for reads, and then hands off to a private method. Each
 * private method opens its own context from the factory and disposes it at the end. A role row in
 * tQQAspNetRoles pairs with one tQQAspNetUserRoleTemplate row holding seven permission levels.
 * Create writes both rows, update rewrites both and copies the levels onto every
 * tQQAspNetUserRoles row of that role, and delete removes both only when no user role still points
 * at the role.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Errors, including failed permission checks, missing rows and duplicate names, surface as
    /// plain Exception objects carrying a user-readable message.
    /// </summary>
    public class SecurityRoleRepositoryPostgreSQL : SecurityRoleRepositoryBase
    {
        /// <summary>
        /// Used only as a factory: every data method calls Create inside a using block, so no
        /// context or tracked entity outlives a single call.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        /// <summary>
        /// Used only for the permission check at the start of each public method.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;
        public SecurityRoleRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext, IUtilityWrapper utilityWrapper)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }

        #region "Override"

        /// <summary>
        /// Needs SecurityAdmin at Use level and returns only the new role's Id; the bare throw in
        /// the catch rethrows without resetting the stack trace.
        /// </summary>
        public override CreateSecurityRoleViewModel CreateSecurityRole(CreateSecurityRoleBindingModel model, string userId)
        {
            try
            {
                var role = Constants.EQQRole.SecurityAdmin;
                var permission = Constants.EQQPermissionLevel.Use;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, role, permission);
                if (!hasValidPermission)
                {
                    // The message combines the enum's description text with the permission name,
                    // so the caller sees which level was missing.
                    string exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permission.ToString());
                    throw new Exception(exceptionMessage);
                }

                return CreateSecurityRolePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs SecurityAdmin at Use level; the catch turns one specific database error into the
        /// same friendly message the delete method uses for roles still assigned to users.
        /// </summary>
        public override BooleanViewModel DeleteSecurityRole(string Id, string userId)
        {
            try
            {
                var role = Constants.EQQRole.SecurityAdmin;
                var permission = Constants.EQQPermissionLevel.Use;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, role, permission);
                if (!hasValidPermission)
                {
                    string exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permission.ToString());
                    throw new Exception(exceptionMessage);
                }

                return DeleteSecurityRolePostgreSQL(Id, userId);
            }
            catch (Exception ex)
            {
                // Entity Framework nests the provider error two levels deep, so only an
                // inner-inner SqlException is inspected; any other failure, including the
                // permission exception, is rethrown unchanged.
                if (ex.InnerException != null && ex.InnerException.InnerException != null && ex.InnerException.InnerException is System.Data.SqlClient.SqlException)
                {
                    // Only Number 547 is translated; every other SqlException number falls through
                    // to the plain rethrow.
                    int ErrorCode = ((System.Data.SqlClient.SqlException)ex.InnerException.InnerException).Number;

                    if (ErrorCode == 547)
                    {
                        throw new Exception("You cannot delete this record because it is used in other places.");
                    }
                    else
                    {
                        throw;
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Reading needs only View level, the lowest level checked anywhere in this class.
        /// </summary>
        public override GetSecurityRoleViewModel GetSecurityRole(string Id, string userId)
        {
            try
            {
                var role = Constants.EQQRole.SecurityAdmin;
                var permission = Constants.EQQPermissionLevel.View;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, role, permission);
                if (!hasValidPermission)
                {
                    string exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permission.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetSecurityRolePostgreSQL(Id, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// View level is enough; when model.GetAll is set, ordering, filters and paging in the
        /// model are all ignored.
        /// </summary>
        public override GetSecurityRolesViewModel GetSecurityRoles(QueryModel model, string userId)
        {
            try
            {
                var role = Constants.EQQRole.SecurityAdmin;
                var permission = Constants.EQQPermissionLevel.View;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, role, permission);
                if (!hasValidPermission)
                {
                    string exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permission.ToString());
                    throw new Exception(exceptionMessage);
                }

                // GetAll returns every role as a single page, whatever Page and Count say.
                if (model.GetAll)
                {
                    return GetAllSecurityRolesPostgreSQL();
                }
                else
                {
                    return GetSecurityRolesPostgreSQL(model, userId);
                }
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
                var permission = Constants.EQQPermissionLevel.Use;
                var hasValidPermission = _utilityWrapper.VerifyUserRole(userId, role, permission);
                if (!hasValidPermission)
                {
                    string exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permission.ToString());
                    throw new Exception(exceptionMessage);
                }

                return UpdateSecurityRolePostgreSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region "Get"

        /// <summary>
        /// Loads all roles with their templates in one query and reports one page holding all of
        /// them. For example, 12 roles give ItemPerPage 12, TotalItems 12 and CurrentPage 1, while
        /// no roles give 0, 0 and 1. Template fields are read without a null check, so each role
        /// needs a template row.
        /// </summary>
        GetSecurityRolesViewModel GetAllSecurityRolesPostgreSQL()
        {
            using (PostgreSQLEQQueryEntities PostgreSQLEQQ = _postgreSQLEQQDbContext.Create())
            {
                // AsEnumerable runs the query at this point, so the projection with its byte casts
                // happens in memory instead of being translated to SQL.
                var roles = PostgreSQLEQQ.tQQAspNetRoles.Include(e => e.tQQAspNetUserRoleTemplate)
                    .AsEnumerable()
                    .Select(e => new GetSecurityRoleViewModel
                    {
                        Id = e.Id,
                        Name = e.Name,
                        SettingsAdmin = (byte)e.tQQAspNetUserRoleTemplate.SettingsAdmin,
                        SecurityAdmin = (byte)e.tQQAspNetUserRoleTemplate.SecurityAdmin,
                        UseQQ = (byte)e.tQQAspNetUserRoleTemplate.UseQQ,
                        ManageQQ = (byte)e.tQQAspNetUserRoleTemplate.ManageQQ,
                        ManageView = (byte)e.tQQAspNetUserRoleTemplate.ManageView,
                        UpdateAppData = (byte)e.tQQAspNetUserRoleTemplate.UpdateAppData,
                        ManageFunction = (byte)e.tQQAspNetUserRoleTemplate.ManageFunction
                    }).ToList();

                GetSecurityRolesViewModel records = new GetSecurityRolesViewModel
                {
                    Data = roles,
                    ItemPerPage = roles.Count,
                    TotalItems = roles.Count,
                    CurrentPage = 1
                };

                return records;
            }
        }

        /// <summary>
        /// Reads every role into memory and then wraps the projected list with AsQueryable, so the
        /// ordering and the Dynamic LINQ string filters run over objects, not in the database. The
        /// steps go in this order: sort, filter, count, then page.
        /// </summary>
        GetSecurityRolesViewModel GetSecurityRolesPostgreSQL(QueryModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities PostgreSQLEQQ = _postgreSQLEQQDbContext.Create())
            {
                var roles = PostgreSQLEQQ.tQQAspNetRoles.Include(e => e.tQQAspNetUserRoleTemplate)
                    .AsEnumerable()
                    .Select(e => new GetSecurityRoleViewModel
                    {
                        Id = e.Id,
                        Name = e.Name,
                        SettingsAdmin = (byte)e.tQQAspNetUserRoleTemplate.SettingsAdmin,
                        SecurityAdmin = (byte)e.tQQAspNetUserRoleTemplate.SecurityAdmin,
                        UseQQ = (byte)e.tQQAspNetUserRoleTemplate.UseQQ,
                        ManageQQ = (byte)e.tQQAspNetUserRoleTemplate.ManageQQ,
                        ManageView = (byte)e.tQQAspNetUserRoleTemplate.ManageView,
                        UpdateAppData = (byte)e.tQQAspNetUserRoleTemplate.UpdateAppData,
                        ManageFunction = (byte)e.tQQAspNetUserRoleTemplate.ManageFunction
                    }).AsQueryable();

                // Sorting before filtering gives the same result as sorting after, because Where
                // keeps the relative order of the rows it passes.
                roles = OrderRoles(roles, model.Order);

                // Filters with a null or empty FilterValue are skipped, so an all-empty filter
                // list leaves the rows unfiltered.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var conditions = new List<string>();
                    foreach (var filter in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            // Utility builds the Dynamic LINQ condition text from the view-model
                            // type, so FieldName must match a GetSecurityRoleViewModel property.
                            string condition = Utility.GetWhereConditionString(typeof(GetSecurityRoleViewModel), filter.FieldName, filter.FilterValue, null);
                            conditions.Add(condition);
                        }
                    }

                    // Conditions are combined with AND, so a row must match every filter. Two
                    // filters on Name and UseQQ become "condName AND condUseQQ". The
                    // single-condition branch gives the same result as the join would.
                    if (conditions.Count > 0)
                    {
                        if (conditions.Count > 1)
                        {
                            string whereCondition = string.Join(" AND ", conditions);
                            roles = roles.Where(whereCondition);
                        }
                        else
                        {
                            roles = roles.Where(conditions[0]);
                        }
                    }
                }

                // Counted after filtering but before paging, so TotalItems reports every match
                // rather than just the rows on this page.
                int totalItems = roles.Count();
                // Page is 1-based. With Page 3 and Count 10, the first 20 rows are skipped and up
                // to 10 are taken. Page 1 skips nothing, and a Page below 1 gives a skip of zero
                // or less, which LINQ to Objects treats as skipping nothing.
                roles = roles.Skip((model.Page - 1) * model.Count).Take(model.Count);
                var data = roles.ToList();

                // ItemPerPage echoes the requested Count, not the number of rows returned, so the
                // last page can hold fewer items than ItemPerPage.
                GetSecurityRolesViewModel records = new GetSecurityRolesViewModel
                {
                    Data = data,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };

                return records;
            }
        }

        /// <summary>
        /// Include loads the template in the same query as the role; an unknown Id throws "Role is
        /// not found." instead of returning null.
        /// </summary>
        GetSecurityRoleViewModel GetSecurityRolePostgreSQL(string Id, string userId)
        {
            using (PostgreSQLEQQueryEntities PostgreSQLEQQ = _postgreSQLEQQDbContext.Create())
            {
                var role = PostgreSQLEQQ.tQQAspNetRoles.Include(e => e.tQQAspNetUserRoleTemplate)
                        .FirstOrDefault(s => s.Id == Id);

                if (role == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Role"));
                }

                GetSecurityRoleViewModel RoleViewModel = new GetSecurityRoleViewModel
                {
                    Id = role.Id,
                    Name = role.Name,
                    SettingsAdmin = (byte)role.tQQAspNetUserRoleTemplate.SettingsAdmin,
                    SecurityAdmin = (byte)role.tQQAspNetUserRoleTemplate.SecurityAdmin,
                    UseQQ = (byte)role.tQQAspNetUserRoleTemplate.UseQQ,
                    ManageQQ = (byte)role.tQQAspNetUserRoleTemplate.ManageQQ,
                    ManageView = (byte)role.tQQAspNetUserRoleTemplate.ManageView,
                    UpdateAppData = (byte)role.tQQAspNetUserRoleTemplate.UpdateAppData,
                    ManageFunction = (byte)role.tQQAspNetUserRoleTemplate.ManageFunction
                };

                return RoleViewModel;
            }
        }

        #endregion

        #region "Update"

        /// <summary>
        /// Renames the role, rewrites its template and pushes the new levels onto each user's
        /// assignment of the role. Every change is staged on one context and written by a single
        /// SaveChanges, so any check that throws before that point leaves the database untouched.
        /// </summary>
        BooleanViewModel UpdateSecurityRolePostgreSQL(UpdateSecurityRoleBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities PostgreSQLEQQ = _postgreSQLEQQDbContext.Create())
            {
                var existingEQRole = PostgreSQLEQQ.tQQAspNetRoles.FirstOrDefault(s => s.Id == model.Id);
                if (existingEQRole == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetRoles"));
                }

                // The current role is excluded from the duplicate search, so saving a role under
                // its own unchanged name passes this check.
                var rolesFound = PostgreSQLEQQ.tQQAspNetRoles
                        .Where(e => e.Name.Equals(model.Name) && e.Id != model.Id)
                        .ToList();

                if (rolesFound.Count > 0)
                {
                    throw new Exception(string.Format("Role {0} is already taken.", model.Name));
                }

                existingEQRole.Name = model.Name;
                // The entity is already tracked by this context; Attach leaves it tracked, and
                // setting the state to Modified marks every column for update.
                PostgreSQLEQQ.tQQAspNetRoles.Attach(existingEQRole);
                PostgreSQLEQQ.Entry(existingEQRole).State = System.Data.Entity.EntityState.Modified;

                // A missing template throws here, after the rename has been staged but before
                // anything is saved, so the rename is dropped along with it.
                var existingTemplate = PostgreSQLEQQ.tQQAspNetUserRoleTemplates.FirstOrDefault(s => s.RoleID == model.Id);
                if (existingTemplate == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetUserRoleTemplates"));
                }

                existingTemplate.UseQQ = model.UseQQ;
                existingTemplate.ManageQQ = model.ManageQQ;
                existingTemplate.ManageView = model.ManageView;
                existingTemplate.SettingsAdmin = model.SettingsAdmin;
                existingTemplate.SecurityAdmin = model.SecurityAdmin;
                existingTemplate.UpdateAppData = model.UpdateAppData;
                existingTemplate.ManageFunction = model.ManageFunction;
                PostgreSQLEQQ.tQQAspNetUserRoleTemplates.Attach(existingTemplate);
                PostgreSQLEQQ.Entry(existingTemplate).State = System.Data.Entity.EntityState.Modified;

                // Each user holding this role carries its own copy of the seven levels, so the
                // copies are overwritten to keep them equal to the template.
                var userRoles = PostgreSQLEQQ.tQQAspNetUserRoles
                        .Where(s => s.RoleId == model.Id)
                        .ToList();

                foreach (var role in userRoles)
                {
                    role.UseQQ = model.UseQQ;
                    role.ManageQQ = model.ManageQQ;
                    role.ManageView = model.ManageView;
                    role.SettingsAdmin = model.SettingsAdmin;
                    role.SecurityAdmin = model.SecurityAdmin;
                    role.UpdateAppData = model.UpdateAppData;
                    role.ManageFunction = model.ManageFunction;
                    PostgreSQLEQQ.tQQAspNetUserRoles.Attach(role);
                    PostgreSQLEQQ.Entry(role).State = System.Data.Entity.EntityState.Modified;
                }

                // SaveChanges returns the number of entries written. The result is true when at
                // least one was written, which always happens when the role row was marked
                // Modified.
                bool result = PostgreSQLEQQ.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }

        #endregion

        #region "Create"
        /// <summary>
        /// The insert needs two separate saves: the role is saved first, then its template, which
        /// uses the role's Id as RoleID. If the template save fails, the role is deleted again, so
        /// a failed create does not leave behind a role without a template.
        /// </summary>
        CreateSecurityRoleViewModel CreateSecurityRolePostgreSQL(CreateSecurityRoleBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities PostgreSQLEQQ = _postgreSQLEQQDbContext.Create())
            {
                // The name must be unused by any existing role; an exact match throws before
                // anything is added.
                var rolesFound = PostgreSQLEQQ.tQQAspNetRoles
                        .Where(s => s.Name == model.Name)
                        .ToList();

                if (rolesFound.Count > 0)
                {
                    throw new Exception(string.Format("Role {0} is already taken.", model.Name));
                }

                var role = new tQQAspNetRole();
                // A new IdentityRole assigns itself a fresh GUID string as its Id, so the key is
                // created in code instead of by the database.
                role.Id = new IdentityRole().Id;
                role.Name = model.Name;
                PostgreSQLEQQ.tQQAspNetRoles.Add(role);
                // This save commits the role on its own, which is why the template save below
                // needs its own cleanup path.
                PostgreSQLEQQ.SaveChanges();

                var userRoleTemplate = new tQQAspNetUserRoleTemplate();
                userRoleTemplate.RoleID = role.Id;
                userRoleTemplate.UseQQ = model.UseQQ;
                userRoleTemplate.ManageQQ = model.ManageQQ;
                userRoleTemplate.ManageView = model.ManageView;
                userRoleTemplate.SettingsAdmin = model.SettingsAdmin;
                userRoleTemplate.SecurityAdmin = model.SecurityAdmin;
                userRoleTemplate.UpdateAppData = model.UpdateAppData;
                userRoleTemplate.ManageFunction = model.ManageFunction;
                PostgreSQLEQQ.tQQAspNetUserRoleTemplates.Add(userRoleTemplate);
                try
                {
                    PostgreSQLEQQ.SaveChanges();
                }
                catch (Exception)
                {
                    // The failed template is detached first so that the cleanup SaveChanges does
                    // not try to insert it again, and only the role delete is sent. If the cleanup
                    // save also throws, that exception is the one the caller sees.
                    PostgreSQLEQQ.Entry(userRoleTemplate).State = EntityState.Detached;
                    PostgreSQLEQQ.tQQAspNetRoles.Remove(role);
                    PostgreSQLEQQ.SaveChanges();
                    // The original exception from the template save is rethrown after the cleanup,
                    // so the caller still learns why creation failed.
                    throw;
                }

                var newRole = new CreateSecurityRoleViewModel
                {
                    Id = role.Id,
                };

                return newRole;
            }
        }

        #endregion

        #region "Delete"

        /// <summary>
        /// Deletes the role only when no tQQAspNetUserRoles row references it. Both the role and
        /// its template must exist, and they are removed together in one SaveChanges.
        /// </summary>
        BooleanViewModel DeleteSecurityRolePostgreSQL(string Id, string userId)
        {
            using (PostgreSQLEQQueryEntities PostgreSQLEQQ = _postgreSQLEQQDbContext.Create())
            {
                // The reference check runs before the existence checks. An Id that is still
                // referenced gets the in-use message even when its role or template row is
                // missing.
                var exist = PostgreSQLEQQ.tQQAspNetUserRoles.Any(e => e.RoleId == Id);
                if (exist)
                {
                    throw new Exception("You cannot delete this record because it is used in other places.");
                }

                var existingRole = PostgreSQLEQQ.tQQAspNetRoles.FirstOrDefault(s => s.Id == Id);
                if (existingRole == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetRoles"));
                }

                var existingTemplate = PostgreSQLEQQ.tQQAspNetUserRoleTemplates.FirstOrDefault(e => e.RoleID == Id);
                if (existingTemplate == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetUserRoleTemplates"));
                }

                PostgreSQLEQQ.tQQAspNetUserRoleTemplates.Remove(existingTemplate);
                PostgreSQLEQQ.tQQAspNetRoles.Remove(existingRole);
                bool result = PostgreSQLEQQ.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }

        #endregion
    }
}
