/*
 * Updates the signed-in user's own display name, email and phone number through a POST endpoint,
 * choosing a storage path from the configured database system. For SQL Server and MySQL it loads
 * the user row by the caller's identity id, rejects an email held by another user, saves the three
 * fields and writes an audit entry when a row changed. PostgreSQL is handed to a separate helper,
 * whose result is returned as is. Any other configured system gets a 404 response, and failures
 * surface as exceptions rather than as error responses.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using WelveRio.Helpers;
using WelveRio.Models;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json;
using WelveRio.Models.DataControllerModels;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Threading.Tasks;
using static WelveRio.Helpers.Constants;
using System.Data.SqlClient;
using Npgsql;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using System.Security.Claims;
using Microsoft.Owin.Host.SystemWeb;

namespace WelveRio.Controllers
{
    public partial class AccountController : ApiController
    {
        [HttpPost]
        [Route("UpdateMyUser")]
        [ActionName("UpdateMyUser")]
        public async Task<IHttpActionResult> UpdateMyUser(UpdateMyUserBindingModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    // An invalid binding model returns 400 with the validation errors before any
                    // database work starts.
                    return BadRequest(ModelState);
                }

                // The id comes from the authenticated identity of the current request, so a caller
                // can only ever update their own row.
                var userId = HttpContext.Current.User.Identity.GetUserId();
                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    using (var context = new SQLServerEQQueryEntities())
                    {
                        // Validate user existence
                        var user = context.tQQAspNetUsers.Where(s => s.Id == userId).FirstOrDefault();
                        if (user == null)
                        {
                            // A missing user is reported by throwing a plain exception, not by an
                            // HTTP status code.
                            throw new Exception(String.Format("{0} is not found.", "User"));
                        }

                        // Validate email existence
                        if (user.Email != model.Email)
                        {
                            // The uniqueness check runs only when the email actually changes, and
                            // it excludes the caller's own row. For example, a user moving from
                            // a@x to b@x fails with "Email 'b@x' is already taken." if any other
                            // row holds b@x.
                            var isEmailExisted = context.tQQAspNetUsers.Where(s => s.Email == model.Email && s.Id != userId).FirstOrDefault();
                            if (isEmailExisted != null)
                            {
                                throw new Exception(String.Format("Email '{0}' is already taken.", model.Email));
                            }
                        }

                        // Update data
                        user.OwnName = model.OwnName;
                        user.Email = model.Email;
                        user.PhoneNumber = model.PhoneNumber;
                        context.tQQAspNetUsers.Attach(user);
                        // Marking the whole entry Modified makes SaveChanges write every mapped
                        // column of the row, not only the three fields set above.
                        context.Entry(user).State = EntityState.Modified;
                        // The result is true when at least one row was written.
                        var result = context.SaveChanges() > 0;

                        if (result)
                        {
                            // The audit entry is written only after the save has committed and is
                            // awaited. If logging throws, the exception propagates even though the
                            // update has already been stored.
                            await AuditLoggerService.LogAdminActionAsync(
                                user.Id,
                                "UpdateMyUser",
                                JsonConvert.SerializeObject(new { user.UserName }),
                                LicenseHelperWrapper.GetClientIPAddress());
                        }

                        // The response body is always a boolean wrapper, so false means nothing
                        // was written, not an error.
                        return Ok(new BooleanViewModel(result));
                    }
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    // The MySQL branch repeats the SQL Server steps against the lowercase entity
                    // set.
                    using (var context = new MySQLEQQueryEntities())
                    {
                        // Validate user existence
                        var user = context.tqqaspnetusers.Where(s => s.Id == userId).FirstOrDefault();
                        if (user == null)
                        {
                            throw new Exception(String.Format("{0} is not found.", "User"));
                        }

                        // Validate email existence
                        if (user.Email != model.Email)
                        {
                            var isEmailExisted = context.tqqaspnetusers.Where(s => s.Email == model.Email && s.Id != userId).FirstOrDefault();
                            if (isEmailExisted != null)
                            {
                                throw new Exception(String.Format("Email '{0}' is already taken.", model.Email));
                            }
                        }

                        // Update data
                        user.OwnName = model.OwnName;
                        user.Email = model.Email;
                        user.PhoneNumber = model.PhoneNumber;
                        context.tqqaspnetusers.Attach(user);
                        context.Entry(user).State = EntityState.Modified;
                        var result = context.SaveChanges() > 0;

                        if (result)
                        {
                            await AuditLoggerService.LogAdminActionAsync(
                                user.Id,
                                "UpdateMyUser",
                                JsonConvert.SerializeObject(new { user.UserName }),
                                LicenseHelperWrapper.GetClientIPAddress());
                        }

                        return Ok(new BooleanViewModel(result));
                    }
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.PostgreSQL)
                {
                    // The helper's result is passed to Ok without being wrapped here.
                    var result = await AccountPostgreSQL.UpdateMyUserPostgreSQL(model, userId);
                    return Ok(result);
                }
                else
                {
                    // An unrecognised database system is answered with 404 and a message rather
                    // than an exception.
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace intact.
                throw;
            }
        }
    }
}
