/*
 * Resets a user's password from an email address, a new password and its confirmation, keeping the
 * per-user security options row in step with the new hash. The database system picked in
 * ConnectionSQLModel.DBSystem chooses the path: SQL Server and MySQL run the same steps inline on
 * their own Entity Framework contexts, while PostgreSQL hands the whole job to AccountPostgreSQL
 * and only maps its result. On every path, UserManager supplies the password validator and hasher.
 * Any exception thrown along the way, including the method's own checks, is turned into a 404
 * error response.
 */
using WelveRio.Helpers;
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelveRio.Controllers
{
    public partial class AccountController : ApiController
    {
        #region Resetting Password By Email

        public async Task<IHttpActionResult> ResetPasswordByEmail(ResetPasswordByEmailBindingModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                // A mismatch is thrown rather than returned, so it leaves through the catch below
                // as a 404 response carrying this text, not as a 400.
                if (!model.UserPassword.Equals(model.ConfirmUserPassword))
                {
                    throw new Exception("Your New Password and Confirmed Password don't match. Please try again.");
                }

                var isResult = false;

                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    using (var context = new Models.ModelContexts.SQLServerContext.SQLServerEQQueryEntities())
                    {
                        var user = context.tQQAspNetUsers.Where(a => a.Email == model.Email).FirstOrDefault();
                        if (user == null)
                        {
                            throw new Exception("No user has this email");
                        }

                        // The validator is replaced on the shared UserManager for this user before
                        // validating, so the check below runs against whatever
                        // SetNewPasswordValidator builds for user.Id.
                        this.UserManager.PasswordValidator = SetNewPasswordValidator(user.Id);

                        var resultValidate = await UserManager.PasswordValidator.ValidateAsync(model.UserPassword);

                        if (!resultValidate.Succeeded)
                        {
                            // Returning here leaves both the user row and the security options
                            // untouched, since SaveChanges has not run yet.
                            return GetErrorValidatePasswordResult(resultValidate);
                        }

                        // The new hash is written and the default-password flag is cleared
                        // together, so the account is no longer marked as using a default password
                        // after a reset.
                        user.PasswordHash = UserManager.PasswordHasher.HashPassword(model.UserPassword);
                        user.DefaultPassword = false;

                        context.tQQAspNetUsers.Attach(user);
                        // Marking the entity Modified makes Entity Framework write all of its
                        // columns on SaveChanges, not only those changed above.
                        context.Entry(user).State = EntityState.Modified;

                        var security = context.tQQSecurityOptions.Where(e => e.AspNetUserId == user.Id).FirstOrDefault();
                        // A user without a security options row fails the whole reset: the hash
                        // set above is never saved because the exception comes before SaveChanges.
                        if (security == null)
                        {
                            throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                        }

                        // Both dates are truncated to midnight UTC of the current day, so time of
                        // day is not stored.
                        security.PasswordCreatedDate = DateTime.UtcNow.Date;
                        security.LastModifiedDate = DateTime.UtcNow.Date;
                        security.RequestChangePassword = false;
                        // A stored value of 0 is replaced with a default of 90 days; any other
                        // value, including negative ones, is kept as it is.
                        if (security.PasswordEffectiveDays == 0)
                        {
                            security.PasswordEffectiveDays = 90;
                        }

                        context.tQQSecurityOptions.Attach(security);
                        context.Entry(security).State = EntityState.Modified;

                        // The user and security changes go to the database in one SaveChanges
                        // call; isResult is true when at least one row was written.
                        isResult = context.SaveChanges() > 0;

                        return Ok(isResult);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    using (var context = new Models.ModelContexts.MySQLContext.MySQLEQQueryEntities())
                    {
                        var user = context.tqqaspnetusers.Where(a => a.Email == model.Email).FirstOrDefault();
                        if (user == null)
                        {
                            throw new Exception("No user has this email");
                        }

                        this.UserManager.PasswordValidator = SetNewPasswordValidator(user.Id);

                        var resultValidate = await UserManager.PasswordValidator.ValidateAsync(model.UserPassword);

                        if (!resultValidate.Succeeded)
                        {
                            return GetErrorValidatePasswordResult(resultValidate);
                        }

                        user.PasswordHash = UserManager.PasswordHasher.HashPassword(model.UserPassword);
                        user.DefaultPassword = false;

                        context.tqqaspnetusers.Attach(user);
                        context.Entry(user).State = EntityState.Modified;

                        var security = context.tqqsecurityoptions.Where(e => e.AspNetUserId == user.Id).FirstOrDefault();
                        if (security == null)
                        {
                            throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                        }

                        security.PasswordCreatedDate = DateTime.UtcNow.Date;
                        security.LastModifiedDate = DateTime.UtcNow.Date;
                        security.RequestChangePassword = false;
                        if (security.PasswordEffectiveDays == 0)
                        {
                            security.PasswordEffectiveDays = 90;
                        }

                        context.tqqsecurityoptions.Attach(security);
                        context.Entry(security).State = EntityState.Modified;

                        isResult = context.SaveChanges() > 0;

                        return Ok(isResult);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    // The PostgreSQL path runs outside this method, so its checks and defaults are
                    // not visible here; only its PasswordResult and Result are read.
                    var result = await AccountPostgreSQL.ResetPasswordByEmailPostgreSQL(model, UserManager);

                    // A null PasswordResult counts as success, so only a present, failed
                    // validation result is reported as a password error.
                    if (result.PasswordResult != null && !result.PasswordResult.Succeeded)
                    {
                        return GetErrorValidatePasswordResult(result.PasswordResult);
                    }
                    else
                    {
                        return Ok(result.Result);
                    }
                }
                else
                {
                    // This is a return, not a throw, so an unrecognised database system gives a
                    // 404 without passing through the catch block.
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
                }
            }
            catch (Exception ex)
            {
                var message = Utility.GetAllMessages(ex);
                // The exception is wrapped in an HttpResponseException with status 404 and the
                // text from Utility.GetAllMessages, so the client receives that text for every
                // failure caught here.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, message, ex));
            }
        }

        #endregion
    }
}
