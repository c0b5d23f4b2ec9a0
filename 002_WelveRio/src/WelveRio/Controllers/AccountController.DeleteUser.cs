using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OAuth;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using WelveRio.Models;
using WelveRio.Helpers;
using WelveRio.Providers;
using WelveRio.Results;
using WelveRio.Models.DataControllerModels;
using System.Data;
using System.Net.Http.Headers;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Models.ModelContexts.MySQLContext;
using ClosedXML.Excel;
using Newtonsoft.Json;

namespace WelveRio.Controllers
{
    [Authorize]
    public partial class AccountController : ApiController
    {
         #region DeleteUser

    /// <summary>
    /// Deletes the user.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>IHttpActionResult.</returns>
    /// <exception cref="System.Exception">
    /// Requires role level '{0} - {1}' for this action.
    /// </exception>
    /// <exception cref="HttpResponseException"></exception>
    /// <exception cref="Exception">User is not found.</exception>
    /// <exception cref="Exception">Default User is not allowed to modify.</exception>
    [HttpDelete]
    [Route("v1/DeleteUser/{id}", Name = "DeleteUser")]
    public async Task<IHttpActionResult> DeleteUser(string id = null)
    {
        try
        {

            string currentUserId = HttpContext.Current.User.Identity.GetUserId();
            Constants.EQQRole role = Constants.EQQRole.SecurityAdmin;
            Constants.EQQPermissionLevel permission = Constants.EQQPermissionLevel.Use;
            bool isPermitted = Utility.VerifyUserRole(currentUserId, role, permission);
            if (!isPermitted)
            {
                string msgException = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permission.ToString());
                throw new Exception(msgException);
            }

            if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
            {

                using (SQLServerEQQueryEntities welveRioEntities = new SQLServerEQQueryEntities())
                {
                    tQQAspNetUser obj = welveRioEntities.tQQAspNetUsers.Where(v => v.Id == id).FirstOrDefault();
                    if (obj == null)
                    {
                        throw new Exception(string.Format("{0} is not found.", "User"));
                    }

                    if (Constants.DefaultUser.Contains(obj.UserName))
                    {
                        throw new Exception("Default User is not allowed to modify.");
                    }

                    List<tQQAspNetUserRole> objUserRoleList = welveRioEntities.tQQAspNetUserRoles.Where(e => e.UserId == obj.Id).ToList();
                    welveRioEntities.tQQAspNetUserRoles.RemoveRange(objUserRoleList);

                    List<tQQUserDatabase> objUserDatabaseList = welveRioEntities.tQQUserDatabases.Where(e => e.UserId == obj.Id).ToList();
                    welveRioEntities.tQQUserDatabases.RemoveRange(objUserDatabaseList);

                    List<tQQSecurityOption> objSecurityOptionList = welveRioEntities.tQQSecurityOptions.Where(e => e.AspNetUserId == obj.Id).ToList();
                    welveRioEntities.tQQSecurityOptions.RemoveRange(objSecurityOptionList);

                    List<tQQLoginHistory> objLoginHistoryList = welveRioEntities.tQQLoginHistories.Where(e => e.UserId == obj.Id).ToList();
                    welveRioEntities.tQQLoginHistories.RemoveRange(objLoginHistoryList);

                    welveRioEntities.tQQAspNetUsers.Remove(obj);
                    bool result = welveRioEntities.SaveChanges() > 0;

                    if (result)
                        await AuditLoggerService.LogAdminActionAsync(currentUserId, "DeleteUser", Newtonsoft.Json.JsonConvert.SerializeObject(new { UserName = obj.UserName }), LicenseHelperWrapper.GetClientIPAddress());

                    return Ok(new BooleanViewModel(result));
                }
            }
            else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
            {

                using (MySQLEQQueryEntities welveRioEntities = new MySQLEQQueryEntities())
                {
                    tqqaspnetuser obj = welveRioEntities.tqqaspnetusers.Where(v => v.Id == id).FirstOrDefault();
                    if (obj == null)
                    {
                        throw new Exception(string.Format("{0} is not found.", "User"));
                    }

                    if (Constants.DefaultUser.Contains(obj.UserName))
                    {
                        throw new Exception("Default User is not allowed to modify.");
                    }

                    List<tqqaspnetuserrole> objUserRoleList = welveRioEntities.tqqaspnetuserroles.Where(e => e.UserId == obj.Id).ToList();
                    welveRioEntities.tqqaspnetuserroles.RemoveRange(objUserRoleList);

                    List<tqquserdatabase> objUserDatabaseList = welveRioEntities.tqquserdatabases.Where(e => e.UserId == obj.Id).ToList();
                    welveRioEntities.tqquserdatabases.RemoveRange(objUserDatabaseList);

                    List<tqqsecurityoption> objSecurityOptionList = welveRioEntities.tqqsecurityoptions.Where(e => e.AspNetUserId == obj.Id).ToList();
                    welveRioEntities.tqqsecurityoptions.RemoveRange(objSecurityOptionList);

                    List<tqqloginhistory> objLoginHistoryList = welveRioEntities.tqqloginhistories.Where(e => e.UserId == obj.Id).ToList();
                    welveRioEntities.tqqloginhistories.RemoveRange(objLoginHistoryList);

                    welveRioEntities.tqqaspnetusers.Remove(obj);
                    bool result = welveRioEntities.SaveChanges() > 0;

                    if (result)
                        await AuditLoggerService.LogAdminActionAsync(currentUserId, "DeleteUser", Newtonsoft.Json.JsonConvert.SerializeObject(new { UserName = obj.UserName }), LicenseHelperWrapper.GetClientIPAddress());

                    return Ok(new BooleanViewModel(result));
                }
            }
            else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
            {
                BooleanViewModel model = await AccountPostgreSQL.DeleteUserPostgreSQL(id);
                return Ok(model);
            }
            else
            {
                return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
            }
        }
        catch (Exception ex)
        {
            string exceptionMessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
            throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, exceptionMessage, ex));
        }
    }
        #endregion

#if ACCOUNT_SENDOTP_COPY_A // left out: the copy in WelveRio/Controllers/AccountController.Recovery.cs is built (README)
    #region SendOTP

    /// <summary>
    /// Sends the otp.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <returns>IHttpActionResult.</returns>
    /// <exception cref="HttpResponseException"></exception>
    /// <exception cref="System.Exception">User not found.</exception>
    [HttpPost]
    [AllowAnonymous]
    [Route("v1/SendOTP", Name = "SendOTP")]
    public async Task<IHttpActionResult> SendOTP(SendOTPBindingModel model)
    {
        try
        {
            if (WelveRio.Helpers.ConnectionSQLModel.DBSystem == WelveRio.Helpers.Constants.DBSystemName.MSSQL)
            {
                using (SQLServerEQQueryEntities welveRioEntities = new SQLServerEQQueryEntities())
                {
                    var tQQAspNetUser = welveRioEntities.tQQAspNetUsers.Where(v => v.UserName == model.UserName).FirstOrDefault();
                    if (tQQAspNetUser == null)
                    {
                        throw new Exception("User not found.");
                    }

                    var email = new EmailService();
                    IdentityMessage identityMessage = new IdentityMessage()
                    {
                        Subject = "One-Time Password ",
                        Destination = tQQAspNetUser.Email,
                        Body = string.Format("{0} is OTP.", tQQAspNetUser.OTP)
                    };

                    bool result = await email.SendAsync(identityMessage);

                    return Ok(new BooleanViewModel(result));
                }
            }
            else if (WelveRio.Helpers.ConnectionSQLModel.DBSystem == WelveRio.Helpers.Constants.DBSystemName.MySQL)
            {
                using (MySQLEQQueryEntities welveRioEntities  = new MySQLEQQueryEntities ())
                {
                    var tQQAspNetUser = welveRioEntities.tqqaspnetusers.Where(v => v.UserName == model.UserName).FirstOrDefault();
                    if (tQQAspNetUser == null)
                    {
                        throw new Exception("User not found.");
                    }

                    var email = new EmailService();
                    IdentityMessage identityMessage = new IdentityMessage()
                    {
                        Subject = "One-Time Password ",
                        Destination = tQQAspNetUser.Email,
                        Body = string.Format("{0} is OTP.", tQQAspNetUser.OTP)
                    };

                    bool result = await email.SendAsync(identityMessage);

                    return Ok(new BooleanViewModel(result));
                }
            }

            return NotFound ();
        }
        catch (Exception ex)
        {
            string exceptionMessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
            throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, exceptionMessage, ex));
        }

    }

    #endregion
#endif
    }
}
