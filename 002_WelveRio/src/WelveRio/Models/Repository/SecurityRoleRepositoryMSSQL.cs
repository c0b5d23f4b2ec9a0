/*
 * Implements the security-role repository on SQL Server through Entity Framework. Every public
 * operation first asks the utility wrapper whether the caller holds the SecurityAdmin role, at
 * View level for reads and Use level for writes, and throws if not. It then hands off to a private
 * worker that opens its own context from the injected factory and disposes it on return. Each role
 * row in tQQAspNetRoles pairs with a template row of permission flags, and updates copy those
 * flags onto every user-role row that uses the role. Listing can return every role or a filtered,
 * sorted, paged slice.
 */
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;


namespace WelveRio.Models.Repository
{
    public class SecurityRoleRepositoryMSSQL : SecurityRoleRepositoryBase
    {
        /// <summary>
        /// Used only as a factory: each worker calls Create for a fresh context inside a using
        /// block, so no tracked entities are shared between calls.
        /// </summary>
        readonly ISQLServerEQQDbContext _sQLServerEQQDbContext;
        /// <summary>
        /// Supplies the role check that guards each public method before any data is read or
        /// written.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;

        public SecurityRoleRepositoryMSSQL(ISQLServerEQQDbContext sQLServerEQQDbContext, IUtilityWrapper utilityWrapper)
        {
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }

        /// <summary>
        /// Read access needs SecurityAdmin at View level; on failure nothing is queried and the
        /// caller gets the message built below.
        /// </summary>
        public override GetSecurityRoleViewModel GetSecurityRole(string Id, string userId)
        {
            try
            {
                EQQRole role = EQQRole.SecurityAdmin;
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.View;
                var result = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!result)
                {
                    // The message names the role by its enum description and the level by its enum
                    // name.
                    string message = $"Requires role level '{role.GetEnumDescription()} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(message);
                }
                return GetSecurityRoleMSSQL(Id, userId);
            }
            catch (Exception)
            {
                // The bare throw passes the exception on unchanged, stack trace included.
                throw;
            }
        }

        public override GetSecurityRolesViewModel GetSecurityRoles(QueryModel model, string userId)
        {
            try
            {
                EQQRole role = EQQRole.SecurityAdmin;
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.View;
                var result = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!result)
                {
                    string message = $"Requires role level '{role.GetEnumDescription()} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(message);
                }

                // GetAll skips ordering, filtering and paging entirely; a null model throws here
                // before any query runs.
                return model.GetAll ? GetAllSecurityRoles() : GetSecurityRolesMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes (create, update, delete) all need SecurityAdmin at Use level rather than View.
        /// </summary>
        public override CreateSecurityRoleViewModel CreateSecurityRole(CreateSecurityRoleBindingModel model, string userId)
        {
            try
            {
                EQQRole role = EQQRole.SecurityAdmin;
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.Use;
                var result = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!result)
                {
                    string message = $"Requires role level '{role.GetEnumDescription()} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(message);
                }

                return CreateSecurityRoleMSSQL(model, userId);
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
                EQQRole role = EQQRole.SecurityAdmin;
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.Use;
                var result = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!result)
                {
                    string message = $"Requires role level '{role.GetEnumDescription()} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(message);
                }

                return UpdateSecurityRoleMSSQL(model, userId);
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
                EQQRole role = EQQRole.SecurityAdmin;
                EQQPermissionLevel permissionLevel = EQQPermissionLevel.Use;
                var result = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!result)
                {
                    string message = $"Requires role level '{role.GetEnumDescription()} - {permissionLevel.ToString()}' for this action.";
                    throw new Exception(message);
                }

                return DeleteSecurityRoleMSSQL(Id, userId);
            }
            catch (Exception e)
            {
                // EF wraps a database failure two levels deep, so the SqlException sits at
                // InnerException.InnerException. Error 547, SQL Server's constraint-conflict
                // error, becomes a readable message. Every other exception, including the
                // permission and in-use errors, which have no such chain, is rethrown unchanged.
                if (e.InnerException != null && e.InnerException.InnerException != null && e.InnerException.InnerException is System.Data.SqlClient.SqlException)
                {
                    if (((System.Data.SqlClient.SqlException)e.InnerException.InnerException).Number == 547)
                    {
                        throw new Exception($"You cannot delete this record because it is used in other places.");
                    }
                    else
                    {
                        throw;
                    }
                }
                else throw;
            }
        }


        private GetSecurityRolesViewModel GetAllSecurityRoles()
        {
            try
            {
                return GetAllSecurityRolesMSSQL();
            }
            catch (Exception)
            {
                throw;
            }
        }




        private GetSecurityRolesViewModel GetAllSecurityRolesMSSQL()

        {

            // ToList below materializes the rows before the context is disposed at the end of this
            // block.
            using (var securityRoleContext = _sQLServerEQQDbContext.Create())

            {
                // Include loads each role's template. AsEnumerable then runs the projection in
                // memory, so a role without a template row would raise a NullReferenceException on
                // the flag reads.
                var result = securityRoleContext.tQQAspNetRoles
                    .Include(e => e.tQQAspNetUserRoleTemplate)
                    .AsEnumerable()
                    .Select(e => new GetSecurityRoleViewModel
                    {
                        Id = e.Id,
                        Name = e.Name,
                        SettingsAdmin = e.tQQAspNetUserRoleTemplate.SettingsAdmin,
                        SecurityAdmin = e.tQQAspNetUserRoleTemplate.SecurityAdmin,
                        UseQQ = e.tQQAspNetUserRoleTemplate.UseQQ,
                        ManageQQ = e.tQQAspNetUserRoleTemplate.ManageQQ,
                        ManageView = e.tQQAspNetUserRoleTemplate.ManageView,
                        UpdateAppData = e.tQQAspNetUserRoleTemplate.UpdateAppData,
                        ManageFunction = e.tQQAspNetUserRoleTemplate.ManageFunction,
                    }).ToList();



                // Everything is reported as one page: with 7 roles, ItemPerPage and TotalItems are
                // both 7 and CurrentPage is 1; with none, both counts are 0.
                var res = new GetSecurityRolesViewModel

                {

                    Data = result,

                    ItemPerPage = result.Count,

                    TotalItems = result.Count,

                    CurrentPage = 1


                };

                return res;
            }
        }

        private BooleanViewModel DeleteSecurityRoleMSSQL(string Id, string userId)

        {

            using (var securityRoleContext = _sQLServerEQQDbContext.Create())

            {
                // Assignments are checked first, so a role held by any user is refused before
                // anything is loaded or removed.
                var securityRolesInUse = securityRoleContext.tQQAspNetUserRoles.Any(e => e.RoleId == Id);
                if (securityRolesInUse)
                {
                    throw new Exception($"You cannot delete this record because it is used in other places.");
                }
                var deleteRole = securityRoleContext.tQQAspNetRoles.Where(s => s.Id == Id).FirstOrDefault();

                if (deleteRole == null)

                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetRoles"));
                }

                // Both the role and its template must exist; if either is missing, the method
                // throws and nothing is deleted.
                var deleteRoleTemplate = securityRoleContext.tQQAspNetUserRoleTemplates.Where(e => e.RoleID == Id).FirstOrDefault();
                if (deleteRoleTemplate == null)

                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetUserRoleTemplates"));
                }
                // Both removals go through one SaveChanges call, which EF runs in a single
                // transaction, so the role and its template are deleted together or not at all.
                securityRoleContext.tQQAspNetUserRoleTemplates.Remove(deleteRoleTemplate);
                securityRoleContext.tQQAspNetRoles.Remove(deleteRole);


                // True when at least one row was affected; a normal delete affects two.
                var res = securityRoleContext.SaveChanges() > 0 ? true : false;

                return new BooleanViewModel(res);
            }
        }

        private BooleanViewModel UpdateSecurityRoleMSSQL(UpdateSecurityRoleBindingModel model, string userId)
        {

            using (var securityRoleContext = _sQLServerEQQDbContext.Create())

            {
                var updateRole = securityRoleContext.tQQAspNetRoles.Where(s => s.Id == model.Id).FirstOrDefault();

                if (updateRole == null)

                {
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetRoles"));
                }

                // Only other roles are compared, so saving a role under its current name does not
                // count as a clash.
                var checkRoleEdit = securityRoleContext.tQQAspNetRoles.Where(e => e.Name.Equals(model.Name) && e.Id != model.Id).ToList();
                if (checkRoleEdit.Count > 0)

                {
                    throw new Exception(string.Format("Role {0} is already taken.", model.Name));
                }

                updateRole.Name = model.Name;
                securityRoleContext.tQQAspNetRoles.Attach(updateRole);
                // Setting the state to Modified makes EF write every column of the entity, not
                // just the changed name.
                securityRoleContext.Entry(updateRole).State = EntityState.Modified;
                var updateRoleTemplate = securityRoleContext.tQQAspNetUserRoleTemplates.Where(s => s.RoleID == model.Id).FirstOrDefault();
                if (updateRoleTemplate == null)

                {
                    // Any throw before SaveChanges leaves the database untouched, because the
                    // pending edits are discarded with the context.
                    throw new Exception(string.Format("{0} is not found.", "tQQAspNetUserRoleTemplates"));
                }

                updateRoleTemplate.UseQQ = model.UseQQ;
                updateRoleTemplate.ManageQQ = model.ManageQQ;
                updateRoleTemplate.ManageView = model.ManageView;
                updateRoleTemplate.SettingsAdmin = model.SettingsAdmin;
                updateRoleTemplate.SecurityAdmin = model.SecurityAdmin;
                updateRoleTemplate.UpdateAppData = model.UpdateAppData;
                updateRoleTemplate.ManageFunction = model.ManageFunction;
                securityRoleContext.tQQAspNetUserRoleTemplates.Attach(updateRoleTemplate);
                securityRoleContext.Entry(updateRoleTemplate).State = EntityState.Modified;
                // Every user-role row for this role gets the new flags, so users already holding
                // the role keep permissions matching the template.
                var roleTemplates = securityRoleContext.tQQAspNetUserRoles.Where(s => s.RoleId == model.Id).ToList();
                foreach (var roleTemplate in roleTemplates)
                {
                    roleTemplate.UseQQ = model.UseQQ;
                    roleTemplate.ManageQQ = model.ManageQQ;
                    roleTemplate.ManageView = model.ManageView;
                    roleTemplate.SettingsAdmin = model.SettingsAdmin;
                    roleTemplate.SecurityAdmin = model.SecurityAdmin;
                    roleTemplate.UpdateAppData = model.UpdateAppData;
                    roleTemplate.ManageFunction = model.ManageFunction;
                    securityRoleContext.tQQAspNetUserRoles.Attach(roleTemplate);
                    securityRoleContext.Entry(roleTemplate).State = EntityState.Modified;
                }

                // The role, the template and all user-role rows are saved in one call; the result
                // is true if any row changed.
                var res = securityRoleContext.SaveChanges() > 0 ? true : false;

                return new BooleanViewModel(res);
            }

        }

        private CreateSecurityRoleViewModel CreateSecurityRoleMSSQL(CreateSecurityRoleBindingModel model, string userId)

        {

            using (var securityRoleContext = _sQLServerEQQDbContext.Create())

            {
                // Names must be unique across all roles before an insert is attempted.
                var roles = securityRoleContext.tQQAspNetRoles.Where(s =>s.Name == model.Name).ToList();
                if (roles.Count > 0)

                {
                    throw new Exception(string.Format("Role {0} is already taken.", model.Name));
                }

                var newRole = new tQQAspNetRole();
                // A fresh IdentityRole generates a GUID string, which is borrowed here as the new
                // role's key.
                newRole.Id = (new IdentityRole()).Id;
                newRole.Name = model.Name;

                
                securityRoleContext.tQQAspNetRoles.Add(newRole);
                // The role is saved first so that the template's RoleID points at a row that
                // already exists.
                securityRoleContext.SaveChanges();
                
                var newRoleTemplate = new tQQAspNetUserRoleTemplate();
                newRoleTemplate.RoleID = newRole.Id;
                newRoleTemplate.UseQQ = model.UseQQ;
                newRoleTemplate.ManageQQ = model.ManageQQ;
                newRoleTemplate.ManageView = model.ManageView;
                newRoleTemplate.SettingsAdmin = model.SettingsAdmin;
                newRoleTemplate.SecurityAdmin = model.SecurityAdmin;
                newRoleTemplate.UpdateAppData = model.UpdateAppData;
                newRoleTemplate.ManageFunction = model.ManageFunction;
                securityRoleContext.tQQAspNetUserRoleTemplates.Add(newRoleTemplate);
                // If the template insert fails, the role saved above is removed again so that no
                // role is left without a template, and then the original error is rethrown.
                try
                {
                    securityRoleContext.SaveChanges();
                }
                catch (Exception)
                {
                    // Detaching the failed template stops the cleanup SaveChanges from retrying
                    // its insert.
                    securityRoleContext.Entry(newRoleTemplate).State = EntityState.Detached;
                    securityRoleContext.tQQAspNetRoles.Remove(newRole);
                    securityRoleContext.SaveChanges();
                    throw;
                }
                var res = new CreateSecurityRoleViewModel
                {
                    Id = newRole.Id
                };

                return res;

            }
        }

        private GetSecurityRolesViewModel GetSecurityRolesMSSQL(QueryModel model, string userId)
        {

            using (var securityRoleContext = _sQLServerEQQDbContext.Create())

            {
                // All roles are loaded and projected in memory, then wrapped with AsQueryable, so
                // the ordering, filters and paging below run as LINQ to Objects, not SQL. A role
                // without a template throws here.
                var result = securityRoleContext.tQQAspNetRoles
                    .Include(e => e.tQQAspNetUserRoleTemplate)
                    .AsEnumerable()
                    .Select(e => new GetSecurityRoleViewModel
                    {
                        Id = e.Id,
                        Name = e.Name,
                        SettingsAdmin = e.tQQAspNetUserRoleTemplate.SettingsAdmin,
                        SecurityAdmin = e.tQQAspNetUserRoleTemplate.SecurityAdmin,
                        UseQQ = e.tQQAspNetUserRoleTemplate.UseQQ,
                        ManageQQ = e.tQQAspNetUserRoleTemplate.ManageQQ,
                        ManageView = e.tQQAspNetUserRoleTemplate.ManageView,
                        UpdateAppData = e.tQQAspNetUserRoleTemplate.UpdateAppData,
                        ManageFunction = e.tQQAspNetUserRoleTemplate.ManageFunction,
                    })
                    .AsQueryable();
                //order by
                if (model.Order != null)
                {
                    // Unlike the base class's OrderRoles, an unknown field or direction throws
                    // instead of falling back to Id.
                    result = result.OrderBy(GetOrderingString(model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    result = result.OrderBy(s => s.Id);
                }
                //filter
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> whereConditionString = new List<string>();
                    foreach (FilterModel filter in model.Filters)

                    {
                        var filterValue = filter.FilterValue;
                        // Filters with a null or empty value are ignored; the others each become a
                        // Dynamic LINQ condition built against the view model's type.
                        if (!(string.IsNullOrEmpty(filterValue)))

                        {
                            string result1 = Utility.GetWhereConditionString(typeof(GetSecurityRoleViewModel), filter.FieldName, filterValue);
                            whereConditionString.Add(result1);
                        }
                    }

                    if (whereConditionString.Count > 0)

                    {
                        if (whereConditionString.Count > 1)

                        {
                            // Several conditions are combined so that a row must meet all of them,
                            // e.g. "A AND B"; a single condition is used as it stands.
                            var wcs = string.Join(" AND ", whereConditionString);
                            result = result.Where(wcs);
                        }
                        else

                        {
                            result = result.Where(whereConditionString[0]);
                        }
                    }
                }

                // The total is counted after filtering but before paging, so it reflects every
                // matching row.
                var totalRow = result.Count();
                // Page is 1-based: Page 3 with Count 10 skips 20 rows and takes rows 21 to 30.
                // Count 0 returns an empty page.
                result = result.Skip((model.Page - 1) * model.Count).Take(model.Count);
                var res = result.ToList();
                var final = new GetSecurityRolesViewModel

                {
                    Data = res,
                    ItemPerPage = model.Count,
                    TotalItems = totalRow,
                    CurrentPage = model.Page
                };

                return final;
            }
        }

        /// <summary>
        /// Builds a Dynamic LINQ ordering clause. For example, ("name", "DESC") gives "Name
        /// descending", and ("Name", "") gives "Name", which sorts ascending. A null field formats
        /// to an empty string, matches no property and throws.
        /// </summary>
        private static string GetOrderingString(object fieldName, object orderType)
        {
            var name = $"{fieldName}".Trim();
            // The match ignores case, but the reflected name is returned so the clause uses the
            // property's exact spelling.
            var property = typeof(GetSecurityRoleViewModel).GetProperties()
                .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                throw new Exception(string.Format("Cannot sort by field {0}.", name));
            }

            var direction = $"{orderType}".Trim();
            if (direction.Length == 0)
            {
                return property.Name;
            }
            if (direction.Equals("asc", StringComparison.OrdinalIgnoreCase) || direction.Equals("ascending", StringComparison.OrdinalIgnoreCase))
            {
                return property.Name + " ascending";
            }
            if (direction.Equals("desc", StringComparison.OrdinalIgnoreCase) || direction.Equals("descending", StringComparison.OrdinalIgnoreCase))
            {
                return property.Name + " descending";
            }
            // Any direction other than an empty string, asc/ascending or desc/descending (ignoring
            // case) is rejected.
            throw new Exception(string.Format("Sort order {0} is not supported.", direction));
        }

        private GetSecurityRoleViewModel GetSecurityRoleMSSQL(string Id, string userId)
        {

            using (var securityRoleContext = _sQLServerEQQDbContext.Create())

            {
                // The Id filter and FirstOrDefault run in SQL, and Include brings the template in
                // the same query.
                var role = securityRoleContext.tQQAspNetRoles
                    .Include(e => e.tQQAspNetUserRoleTemplate)
                    .Where(s => s.Id == Id)
                    .FirstOrDefault();

                if (role == null)

                {
                    throw new Exception(string.Format("{0} is not found.", "Role"));
                }

                // A role whose template row is missing would throw a NullReferenceException when
                // the flags are read here.
                var result = new GetSecurityRoleViewModel
                {
                    Id = role.Id,
                    Name = role.Name,
                    SettingsAdmin = role.tQQAspNetUserRoleTemplate.SettingsAdmin,
                    SecurityAdmin = role.tQQAspNetUserRoleTemplate.SecurityAdmin,
                    UseQQ = role.tQQAspNetUserRoleTemplate.UseQQ,
                    ManageQQ = role.tQQAspNetUserRoleTemplate.ManageQQ,
                    ManageView = role.tQQAspNetUserRoleTemplate.ManageView,
                    UpdateAppData = role.tQQAspNetUserRoleTemplate.UpdateAppData,
                    ManageFunction = role.tQQAspNetUserRoleTemplate.ManageFunction,  
                };

                return result;
            }
        }
    }
}
