/*
 * Handles an anonymous login POST by checking the submitted user against the configured system
 * database and, on success, returning a bearer token with profile and permission data. The
 * configured database system picks one of three branches. The SQL Server and MySQL branches run
 * the same steps inline against differently named entity sets: validate the user, check the
 * database assignment, verify the password, compute the token lifetime, sign in, aggregate role
 * levels, work out password expiry, save a login history row and write an audit entry. The
 * PostgreSQL branch only checks that the user exists and hands the rest to
 * AccountPostgreSQL.LoginPostgreSQL. Any exception is audited as a failed login with no user id
 * and rethrown as a 404 response carrying the flattened error text.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.Identity;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Properties;
using WelveRio.Providers;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Infrastructure;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using log4net;
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WelveRio.Models.ModelContexts.MySQLContext;

namespace WelveRio.Controllers
{
    public partial class AccountController : ApiController
    {

        /// <summary>
        /// Provide HttpPOST API for logging into EQ-Query Server
        /// </summary>
        /// <param name="model">Login information</param>
        /// <returns></returns>
        [AllowAnonymous]
        [Route("Login")]
        [HttpPost]
        public async Task<IHttpActionResult> Login(LoginBindingModel model)
        {
            // Every exception raised below, from a database query, token creation or SaveChanges,
            // lands in the catch block. The catch returns 404 rather than 500.
            try
            {
                // Validation uses the binding attributes on LoginBindingModel. An invalid model
                // returns 400 with the model state errors before any database or identity work,
                // and no audit entry is written for it.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }
                // The SQL Server and MySQL branches repeat the same logic and neither calls the
                // other, so a change to one has to be copied into the other to keep their
                // responses alike.
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    // The context is used for the assignment, control, role, security option and
                    // history queries, and is disposed when the branch returns. The user lookup
                    // goes through UserManager instead.
                    using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
                    {
                        // A null user skips the whole block and reaches the failed-login audit and
                        // generic message below. An unknown name and a wrong password therefore
                        // get the same response.
                        var user = await UserManager.FindByNameAsync(model.UserName);
                        if (user != null)
                        {
                            // A LockoutEnabled flag is treated here as an inactive account. The
                            // user is rejected before the password is checked, and no audit entry
                            // is written for this outcome.
                            if (user.LockoutEnabled == true)
                            {
                                return BadRequest("User is not active and not allow to login. Please ask your administrator.");
                            }

                            // The link row ties this user to the DatabaseId the client chose.
                            // Include loads the related database row in the same query, so its
                            // IsActive and ServerInstance can be read later without another round
                            // trip.
                            tQQUserDatabase checkUserDatabase = db.tQQUserDatabases.Include("tQQDatabase")
                                .Where(s => s.UserId == user.Id && s.DatabaseId == model.DatabaseId).FirstOrDefault();

                            // The user is rejected when not assigned to the requested database, or
                            // when that database is marked inactive. Both cases are decided before
                            // the password is verified.
                            if(checkUserDatabase == null || checkUserDatabase.tQQDatabase.IsActive == false)
                            {
                                return BadRequest("You don't have permission to log in on the database you selected.");
                            }

                            // The posted plain-text password is checked against the stored hash
                            // with the hasher configured on UserManager.
                            PasswordVerificationResult resultPass = UserManager.PasswordHasher.
                                VerifyHashedPassword(user.PasswordHash, model.Password);
                            // SuccessRehashNeeded counts as a valid login, but the stored hash is
                            // not rewritten here. Any other result falls through to the
                            // failed-login path below.
                            if (resultPass == PasswordVerificationResult.Success || resultPass == PasswordVerificationResult.SuccessRehashNeeded)
                            {
                                // One timestamp serves as both the issue time and the base for
                                // expiry. ExpiresIn therefore equals the configured minutes times
                                // 60 exactly.
                                DateTimeOffset currentUtc = new SystemClock().UtcNow;
                                // The lifetime in minutes starts from the application setting. It
                                // is replaced by ExpireTime from the first control row when that
                                // row exists and the value is non-null. Example: setting 60 and
                                // control ExpireTime 30 gives an expiry 30 minutes after
                                // currentUtc and ExpiresIn 1800.
                                int DefaultExpireTime = Settings.Default.DefaultExpireTime;
                                var controlSetting = db.tQQControls.FirstOrDefault();
                                if (controlSetting != null)
                                {
                                    var getControlSetting = Mapper.Map<GetSettingControlViewModel>(controlSetting);
                                    if (getControlSetting.ExpireTime.HasValue)
                                    {
                                        DefaultExpireTime = getControlSetting.ExpireTime.Value;
                                    }
                                }
                                DateTimeOffset CurrectExpiresUtc = currentUtc.AddMinutes(DefaultExpireTime);
                                // Clears any external-login cookie before the new sign-in, so a
                                // leftover external identity does not sit alongside the local one.
                                Authentication.SignOut(DefaultAuthenticationTypes.ExternalCookie);
                                // Two identities are built from the same user, one typed for
                                // bearer tokens and one for cookies. Both are passed to SignIn,
                                // and only the bearer identity goes into the returned token.
                                ClaimsIdentity oAuthIdentity = await user.GenerateUserIdentityAsync(UserManager, OAuthDefaults.AuthenticationType);
                                ClaimsIdentity oAuthIdentityCookies = await user.GenerateUserIdentityAsync(UserManager, CookieAuthenticationDefaults.AuthenticationType);
                                // The ticket keeps a reference to this properties object, so the
                                // issue and expiry times set just below also reach the SignIn
                                // call.
                                AuthenticationProperties propertiesOAuth = ApplicationOAuthProvider.CreateProperties(user.UserName);
                                AuthenticationTicket ticketOAuth = new AuthenticationTicket(oAuthIdentity, propertiesOAuth);

                                ticketOAuth.Properties.IssuedUtc = currentUtc;
                                ticketOAuth.Properties.ExpiresUtc = CurrectExpiresUtc;

                                // Protect serializes and encrypts the ticket with the bearer
                                // middleware's own format. The resulting string is the token the
                                // client sends back, and its expiry is the ExpiresUtc set above
                                // rather than the middleware default.
                                var AccessToken = Startup.OAuthBearerOptions.AccessTokenFormat.Protect(ticketOAuth);

                                Authentication.SignIn(propertiesOAuth, oAuthIdentity, oAuthIdentityCookies);

                                #region "Save history login"

                                // ExpiresTick is the expiry in milliseconds since 1970-01-01,
                                // measured from the UTC expiry ticks. Example: an expiry of
                                // 1970-01-01 00:01 gives 60000.
                                DateTime epoch = new DateTime(1970, 1, 1);
                                // Each permission in Roles is the highest value found across all
                                // of the user's role rows. A user with no role rows gets 0 for
                                // every permission, because Max on an empty list would throw.
                                var userRoles = db.tQQAspNetUserRoles.Where(s => s.UserId == user.Id).ToList();
                                // DisplayName falls back to the text before the first '@' of the
                                // user name when OwnName is null or blank. For example, "a.b@c"
                                // gives "a.b", and "@x" gives "x" because the empty piece is
                                // removed. The OwnName field keeps the raw value, possibly null.
                                string ownName = user.OwnName == null ? "" : user.OwnName;
                                if (ownName.Trim() == "")
                                {
                                    ownName = user.UserName.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries)[0];
                                }

                                LoginResultViewModel result = new LoginResultViewModel
                                {
                                    UserId = user.Id,
                                    Email = user.Email,
                                    OwnName = user.OwnName,
                                    PhoneNumber = user.PhoneNumber,
                                    Token = AccessToken,
                                    TokenType = OAuthDefaults.AuthenticationType,
                                    Issued = ticketOAuth.Properties.IssuedUtc.Value.DateTime,
                                    Username = user.UserName,
                                    Expires = ticketOAuth.Properties.ExpiresUtc.Value.DateTime,
                                    ExpiresIn = (int)(ticketOAuth.Properties.ExpiresUtc.Value - ticketOAuth.Properties.IssuedUtc.Value).TotalSeconds,
                                    ExpiresTick = new TimeSpan(ticketOAuth.Properties.ExpiresUtc.Value.Ticks - epoch.Ticks).TotalMilliseconds,
                                    Roles = new EQQUserRoleLevel()
                                    {
                                        ManageQQ = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.ManageQQ),
                                        ManageView = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.ManageView),
                                        SecurityAdmin = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.SecurityAdmin),
                                        SettingsAdmin = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.SettingsAdmin),
                                        UseQQ = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.UseQQ),
                                        UpdateAppData = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.UpdateAppData),
                                        ManageFunction = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.ManageFunction)
                                    },
                                    DisplayName = ownName,
                                    UsingDatabaseId = checkUserDatabase.DatabaseId,
                                    UsingServerInstance = checkUserDatabase.tQQDatabase.ServerInstance,
                                    IsDefaultPassword = user.DefaultPassword
                                };

                                // Without a security option row for the user, expDays stays 0 and
                                // IsExpiredPassword becomes true. When the row exists, only a
                                // result of 0 from CalculatorExpirePasswordDay marks the password
                                // expired; any other value leaves it false.
                                tQQSecurityOption sercurityOption = db.tQQSecurityOptions.Where(a => a.AspNetUserId
                                    .Equals(user.Id)).FirstOrDefault();
                                int expDays = 0;
                                if(sercurityOption != null)
                                {
                                    expDays = CalculatorExpirePasswordDay(sercurityOption.PasswordEffectiveDays,
                                    sercurityOption.PasswordCreatedDate, sercurityOption.LastModifiedDate);
                                }

                                result.IsExpiredPassword = expDays == 0 ? true : false;

                                // The history row stores the IP address the client put in the
                                // request body and the server's local time. The audit call below
                                // uses the address from GetClientIPAddress instead.
                                tQQLoginHistory history = new tQQLoginHistory();
                                history.UserId = user.Id;
                                history.IPAddress = model.IPAddress;
                                history.DatabaseId = model.DatabaseId;
                                history.LoginDate = DateTime.Now;    
                                
                                db.tQQLoginHistories.Add(history);
                                // The history is written before the response. If SaveChanges
                                // throws, the request ends in the catch block even though SignIn
                                // has already been called.
                                db.SaveChanges();
                                #endregion
                                // The success audit is written only after the history row is
                                // saved.
                                await AuditLoggerService.LogLoginAsync(result.UserId, true,
                                LicenseHelperWrapper.GetClientIPAddress(), HttpContext.Current.Request.UserAgent);
                                return Ok(result);
                            }
                        }

                        // Reached for an unknown user name, where user?.Id is null, and for a
                        // wrong password, where the id is known.
                        await AuditLoggerService.LogLoginAsync(user?.Id, false,
                        LicenseHelperWrapper.GetClientIPAddress(), HttpContext.Current.Request.UserAgent);
                        return BadRequest("Username or password is not correct");
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    // The MySQL branch repeats the SQL Server steps above with lowercase entity
                    // set names. The identity lookup, password hashing and token format are
                    // shared.
                    using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
                    {
                        var user = await UserManager.FindByNameAsync(model.UserName);
                        if (user != null)
                        {
                            if (user.LockoutEnabled == true)
                            {
                                return BadRequest("User is not active and not allow to login. Please ask your administrator.");
                            }

                            // Same assignment check as the SQL Server branch. Include uses the
                            // lowercase navigation name, which must match the MySQL model.
                            tqquserdatabase checkUserDatabase = db.tqquserdatabases.Include("tqqdatabase")
                                .Where(s => s.UserId == user.Id && s.DatabaseId == model.DatabaseId).FirstOrDefault();
                            if (checkUserDatabase == null || checkUserDatabase.tqqdatabase.IsActive == false)
                            {
                                return BadRequest("You don't have permission to log in on the database you selected.");
                            }

                            PasswordVerificationResult resultPass = UserManager.PasswordHasher.
                                VerifyHashedPassword(user.PasswordHash, model.Password);
                            if (resultPass == PasswordVerificationResult.Success || resultPass == PasswordVerificationResult.SuccessRehashNeeded)
                            {
                                DateTimeOffset currentUtc = new SystemClock().UtcNow;
                                int DefaultExpireTime = Settings.Default.DefaultExpireTime;
                                // The control row overrides the lifetime setting exactly as in the
                                // SQL Server branch.
                                var controlSetting = db.tqqcontrols.FirstOrDefault();
                                if (controlSetting != null)
                                {
                                    var getControlSetting = Mapper.Map<GetSettingControlViewModel>(controlSetting);
                                    if (getControlSetting.ExpireTime.HasValue)
                                    {
                                        DefaultExpireTime = getControlSetting.ExpireTime.Value;
                                    }
                                }
                                DateTimeOffset CurrectExpiresUtc = currentUtc.AddMinutes(DefaultExpireTime);
                                Authentication.SignOut(DefaultAuthenticationTypes.ExternalCookie);
                                ClaimsIdentity oAuthIdentity = await user.GenerateUserIdentityAsync(UserManager, OAuthDefaults.AuthenticationType);
                                ClaimsIdentity oAuthIdentityCookies = await user.GenerateUserIdentityAsync(UserManager, CookieAuthenticationDefaults.AuthenticationType);
                                AuthenticationProperties propertiesOAuth = ApplicationOAuthProvider.CreateProperties(user.UserName);
                                AuthenticationTicket ticketOAuth = new AuthenticationTicket(oAuthIdentity, propertiesOAuth);

                                ticketOAuth.Properties.IssuedUtc = currentUtc;
                                ticketOAuth.Properties.ExpiresUtc = CurrectExpiresUtc;

                                var AccessToken = Startup.OAuthBearerOptions.AccessTokenFormat.Protect(ticketOAuth);

                                Authentication.SignIn(propertiesOAuth, oAuthIdentity, oAuthIdentityCookies);

                                #region "Save history login"

                                DateTime epoch = new DateTime(1970, 1, 1);
                                var userRoles = db.tqqaspnetuserroles.Where(s => s.UserId == user.Id).ToList();
                                string ownName = user.OwnName == null ? "" : user.OwnName;
                                if (ownName.Trim() == "")
                                {
                                    ownName = user.UserName.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries)[0];
                                }

                                LoginResultViewModel result = new LoginResultViewModel
                                {
                                    UserId = user.Id,
                                    Email = user.Email,
                                    OwnName = user.OwnName,
                                    PhoneNumber = user.PhoneNumber,
                                    Token = AccessToken,
                                    TokenType = OAuthDefaults.AuthenticationType,
                                    Issued = ticketOAuth.Properties.IssuedUtc.Value.DateTime,
                                    Username = user.UserName,
                                    Expires = ticketOAuth.Properties.ExpiresUtc.Value.DateTime,
                                    ExpiresIn = (int)(ticketOAuth.Properties.ExpiresUtc.Value - ticketOAuth.Properties.IssuedUtc.Value).TotalSeconds,
                                    ExpiresTick = new TimeSpan(ticketOAuth.Properties.ExpiresUtc.Value.Ticks - epoch.Ticks).TotalMilliseconds,
                                    Roles = new EQQUserRoleLevel()
                                    {
                                        ManageQQ = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.ManageQQ),
                                        ManageView = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.ManageView),
                                        SecurityAdmin = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.SecurityAdmin),
                                        SettingsAdmin = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.SettingsAdmin),
                                        UseQQ = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.UseQQ),
                                        UpdateAppData = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.UpdateAppData),
                                        ManageFunction = userRoles.Count <= 0 ? 0 : userRoles.Max(s => s.ManageFunction)
                                    },
                                    DisplayName = ownName,
                                    UsingDatabaseId = checkUserDatabase.DatabaseId,
                                    UsingServerInstance = checkUserDatabase.tqqdatabase.ServerInstance,
                                    IsDefaultPassword = user.DefaultPassword
                                };

                                tqqsecurityoption sercurityOption = db.tqqsecurityoptions.Where(a => a.AspNetUserId
                                    .Equals(user.Id)).FirstOrDefault();
                                int expDays = 0;
                                if (sercurityOption != null)
                                {
                                    expDays = CalculatorExpirePasswordDay(sercurityOption.PasswordEffectiveDays,
                                    sercurityOption.PasswordCreatedDate, sercurityOption.LastModifiedDate);
                                }

                                // As above, a missing security option row leaves expDays at 0 and
                                // flags the password as expired.
                                result.IsExpiredPassword = expDays == 0 ? true : false;
                                tqqloginhistory history = new tqqloginhistory();
                                history.UserId = user.Id;
                                history.IPAddress = model.IPAddress;
                                history.DatabaseId = model.DatabaseId;
                                history.LoginDate = DateTime.Now;

                                db.tqqloginhistories.Add(history);
                                db.SaveChanges();
                                #endregion
                                await AuditLoggerService.LogLoginAsync(result.UserId, true,
                                LicenseHelperWrapper.GetClientIPAddress(), HttpContext.Current.Request.UserAgent);
                                return Ok(result);
                            }
                        }

                        await AuditLoggerService.LogLoginAsync(user?.Id, false,
                        LicenseHelperWrapper.GetClientIPAddress(), HttpContext.Current.Request.UserAgent);
                        return BadRequest("Username or password is not correct");
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    // Only the existence of the user is checked here. Lockout, database
                    // permission, password verification and token creation all happen inside
                    // LoginPostgreSQL.
                    var user = await UserManager.FindByNameAsync(model.UserName);
                    if (user == null)
                    {
                        // user is null on this line, so the audit entry is recorded with a null
                        // id.
                        await AuditLoggerService.LogLoginAsync(user?.Id, false,
                        LicenseHelperWrapper.GetClientIPAddress(), HttpContext.Current.Request.UserAgent);
                        return BadRequest("Username or password is not correct");
                    }
                    // The audit records success whenever LoginPostgreSQL returns. A null result
                    // would throw at result.UserId and end in the catch block.
                    var result = await AccountPostgreSQL.LoginPostgreSQL(model, UserManager, Authentication);
                    await AuditLoggerService.LogLoginAsync(result.UserId, true,
                        LicenseHelperWrapper.GetClientIPAddress(), HttpContext.Current.Request.UserAgent);
                    return Ok(result);
                }
                // A DBSystem value that matches none of the three branches yields a 404 with a
                // fixed message.
                return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, 
                    "Cannot identify system database type."));
            }
            catch (Exception ex)
            {
                // Messages from the exception and its inner exceptions are joined with the given
                // separator. The 404 response carries this text along with the exception.
                string errorMessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                await AuditLoggerService.LogLoginAsync(null, false,
                    LicenseHelperWrapper.GetClientIPAddress(), HttpContext.Current.Request.UserAgent);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMessage, ex));
            }
        }
    }
}
