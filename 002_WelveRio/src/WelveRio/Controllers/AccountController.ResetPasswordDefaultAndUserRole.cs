/*
 * Two admin account endpoints: one sets a user's password to a stored default, the other
 * overwrites one user-role link's permission flags. Each checks the caller through
 * Utility.VerifyUserRole before doing any work. Each then branches on ConnectionSQLModel.DBSystem:
 * SQL Server and MySQL use their own Entity Framework contexts with matching logic, PostgreSQL
 * goes to AccountPostgreSQL, and any other value returns a 404. Any exception thrown inside either
 * method becomes a 404 response carrying the full message chain.
 */
using WelveRio.Helpers;
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.Identity;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using static WelveRio.Helpers.Constants;
using Newtonsoft.Json;
using System.Data.Entity;
using WelveRio.Models.ModelContexts.MySQLContext;
using System.Security.Claims;
using System.Threading.Tasks;
using static WelveRio.Helpers.ConnectionSQLModel;
using Npgsql;

namespace WelveRio.Controllers
{
    public partial class AccountController : ApiController
    {
        /// <summary>
        /// Callers may reset their own password freely, but resetting anyone else's needs
        /// SecurityAdmin at Use level. The result wraps IdentityResult.Succeeded, so a password
        /// that Identity rejects returns 200 with false rather than an error.
        /// </summary>
        [Route("ResetPasswordDefault", Name = "ResetPasswordDefaultRoute")]
        public async Task<IHttpActionResult> ResetPasswordDefaultAsync(ResetPasswordDefaultBindingModel model)
        {
            try
            {
                // This returns 400 directly, before the try's catch could turn it into a 404.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                string currentUserId = HttpContext.Current.User.Identity.GetUserId();
                // The admin check is skipped only when the target id exactly equals the caller's
                // own id.
                if (model.UserId != currentUserId)
                {
                    EQQRole eqqRole = EQQRole.SecurityAdmin;
                    EQQPermissionLevel eqqPermissionLevel = EQQPermissionLevel.Use;
                    if (!Utility.VerifyUserRole(currentUserId, eqqRole, eqqPermissionLevel))
                    {
                        string message = string.Format("Requires role level '{0} - {1}' for this action.",
                            Utility.GetEnumDescription(eqqRole), eqqPermissionLevel.ToString());
                        // The catch block below turns this role failure into a 404 response, not a
                        // 403.
                        throw new Exception(message);
                    }
                }

                var user = UserManager.FindById(model.UserId);
                // The user's existence is checked here so that a bad id fails before a reset token
                // is requested.
                if (user == null) { throw new Exception(string.Format("{0} is not found.", "User")); }

                // The token is generated and used in the same request, so it is never sent to the
                // user. It must exist before ResetPasswordAsync, which needs a valid token.
                string resetToken = await UserManager.GeneratePasswordResetTokenAsync(model.UserId);

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    using (var context = new Models.ModelContexts.SQLServerContext.SQLServerEQQueryEntities())
                    {
                        // Only the first settings row is read, and with no ordering the database
                        // decides which row that is. An empty table falls back to the literal on
                        // the next line.
                        tQQDefaultPasswordSetting defaultPasswordSetting = context.tQQDefaultPasswordSettings.FirstOrDefault();
                        var defaultPassword = defaultPasswordSetting != null ? defaultPasswordSetting.PasswordDefault : "QuickQuery@123";
                        // Identity's password rules still apply to the default password, so a weak
                        // default makes this return false.
                        var result = await UserManager.ResetPasswordAsync(model.UserId, resetToken, defaultPassword);

                        return Ok(new BooleanViewModel(result.Succeeded));
                    }
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    // This mirrors the SQL Server branch over the MySQL entity set, so changes to
                    // one branch need copying to the other.
                    using (var context = new MySQLEQQueryEntities())
                    {
                        tqqdefaultpasswordsetting defaultPasswordSetting = context.tqqdefaultpasswordsettings.FirstOrDefault();
                        var defaultPassword = defaultPasswordSetting != null ? defaultPasswordSetting.PasswordDefault : "QuickQuery@123";
                        var result = await UserManager.ResetPasswordAsync(model.UserId, resetToken, defaultPassword);

                        return Ok(new BooleanViewModel(result.Succeeded));
                    }
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.PostgreSQL)
                {
                    // The token generated above is not passed to the helper; only the UserManager
                    // and the request model are.
                    return Ok(await AccountPostgreSQL.ResetPasswordDefaultPostgreSQL(UserManager, model));
                }
                else
                {
                    // An unknown database type returns a 404 without throwing, so it bypasses the
                    // catch below.
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
                }
            }
            catch (Exception ex)
            {
                // Inner exception messages are joined onto the outer one using this separator, and
                // the exception itself is also attached to the response.
                string errorMessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMessage, ex));
            }
        }

        /// <summary>
        /// Replaces all seven permission flags on the link for one UserId and RoleId. Unlike the
        /// password reset, the caller always needs SecurityAdmin at Use level, even when changing
        /// their own link.
        /// </summary>
        [Route("UpdateUserRole", Name = "UpdateUserRoleRoute")]
        public async Task<IHttpActionResult> UpdateUserRoleAsync(UpdateUserRoleBindingModel model)
        {
            try
            {
                string userId = HttpContext.Current.User.Identity.GetUserId();

                EQQRole eqqRole = EQQRole.SecurityAdmin;
                EQQPermissionLevel eqqPermissionLevel = EQQPermissionLevel.Use;
                bool isValid = Utility.VerifyUserRole(userId, eqqRole, eqqPermissionLevel);
                if (!isValid)
                {
                    string message = string.Format("Requires role level '{0} - {1}' for this action.",
                        Utility.GetEnumDescription(eqqRole), eqqPermissionLevel.ToString());
                    throw new Exception(message);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    using (var context = new Models.ModelContexts.SQLServerContext.SQLServerEQQueryEntities())
                    {
                        // The related user row is loaded eagerly because the default-user guard
                        // below reads its UserName.
                        tQQAspNetUserRole userRole = context.tQQAspNetUserRoles.Include(e => e.tQQAspNetUser).Where(e =>
                            e.UserId == model.UserId && e.RoleId == model.RoleId).FirstOrDefault();
                        if (userRole == null) { throw new Exception(string.Format("{0} is not found.", "UserRole")); }
                        // Users whose names appear in Constants.DefaultUser have permissions that
                        // cannot be changed through this endpoint.
                        if (Constants.DefaultUser.Contains(userRole.tQQAspNetUser.UserName))
                        {
                            throw new Exception("Default User Permission is not allowed to modify.");
                        }

                        // Every flag is overwritten with whatever the request carries, so a flag
                        // left out of the request is not kept at its old value.
                        userRole.UseQQ = model.UseQQ;
                        userRole.ManageQQ = model.ManageQQ;
                        userRole.ManageView = model.ManageView;
                        userRole.SettingsAdmin = model.SettingsAdmin;
                        userRole.SecurityAdmin = model.SecurityAdmin;
                        userRole.UpdateAppData = model.UpdateAppData;
                        userRole.ManageFunction = model.ManageFunction;

                        // Entity Framework writes only properties that changed, so submitting the
                        // same flags again saves 0 rows. That returns false and writes no audit
                        // entry.
                        bool result = context.SaveChanges() > 0;

                        // The audit entry records the acting admin's id, the action name, the role
                        // id as JSON, and the client IP.
                        if (result) { await AuditLoggerService.LogAdminActionAsync(userId, "UpdateUserRole", JsonConvert.SerializeObject(new { id = userRole.RoleId }), LicenseHelperWrapper.GetClientIPAddress()); }

                        return Ok(new BooleanViewModel(result));
                    }
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    using (var context = new MySQLEQQueryEntities())
                    {
                        // This mirrors the SQL Server branch over the MySQL entity set, including
                        // the default-user guard and the audit step.
                        tqqaspnetuserrole userRole = context.tqqaspnetuserroles.Include(e => e.tqqaspnetuser).Where(e =>
                            e.UserId == model.UserId && e.RoleId == model.RoleId).FirstOrDefault();
                        if (userRole == null) { throw new Exception(string.Format("{0} is not found.", "UserRole")); }
                        if (Constants.DefaultUser.Contains(userRole.tqqaspnetuser.UserName))
                        {
                            throw new Exception("Default User Permission is not allowed to modify.");
                        }

                        userRole.UseQQ = model.UseQQ;
                        userRole.ManageQQ = model.ManageQQ;
                        userRole.ManageView = model.ManageView;
                        userRole.SettingsAdmin = model.SettingsAdmin;
                        userRole.SecurityAdmin = model.SecurityAdmin;
                        userRole.UpdateAppData = model.UpdateAppData;
                        userRole.ManageFunction = model.ManageFunction;

                        bool result = context.SaveChanges() > 0;

                        if (result) { await AuditLoggerService.LogAdminActionAsync(userId, "UpdateUserRole", JsonConvert.SerializeObject(new { id = userRole.RoleId }), LicenseHelperWrapper.GetClientIPAddress()); }

                        return Ok(new BooleanViewModel(result));
                    }
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.PostgreSQL)
                {
                    // The helper gets only the request model; the acting user id from above is not
                    // passed to it.
                    BooleanViewModel result = await AccountPostgreSQL.UpdateUserRolePostgreSQL(model);
                    return Ok(result);
                }
                else
                {
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
                }
            }
            catch (Exception ex)
            {
                // The same error mapping as the password reset applies: every failure here returns
                // a 404 carrying the joined message chain.
                string errorMessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMessage, ex));
            }
        }

    }
}
