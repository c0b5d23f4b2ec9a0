/*
 * Serves three account endpoints: reissuing a bearer token for the signed-in user, changing that
 * user's password, and registering a new user. The token and password paths branch on
 * ConnectionSQLModel.DBSystem, using Entity Framework contexts for SQL Server and MySQL and the
 * AccountPostgreSQL helper for PostgreSQL. Token expiry starts from the configured default minutes
 * and is replaced by the control table's ExpireTime when one is stored. Exceptions caught in any
 * action are rethrown as an HttpResponseException carrying status NotFound.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Infrastructure;
using WelveRio.Models;
using WelveRio.Providers;
using log4net;
using WelveRio.Helpers;
using WelveRio.Models.ModelContexts.Identity;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System.Web.Http.ModelBinding;
using System.Data.Entity;
using Microsoft.Owin.Security.OAuth;
using AutoMapper;
using WelveRio.Models.ModelContexts.MySQLContext;
using Microsoft.SqlServer.Server;
using MySql.Data.MySqlClient;

namespace WelveRio.Controllers
{
	public partial class AccountController : ApiController
	{
		/// <summary>
		/// Builds a fresh access token for the current user, signs the user in again with OAuth and
		/// cookie identities, and returns the token with its issue and expiry times.
		/// </summary>
		[Route("RefreshUserToken")]
		public async Task<IHttpActionResult> RefreshUserToken()
		{
			string userId;
			AspNetUser user;
			DateTimeOffset issuedOn;
			DateTimeOffset expiredOn;
			double minutes;
			ClaimsIdentity identityOAuth;
			ClaimsIdentity identityCookies;
			AuthenticationProperties authenticationProperties;
			AuthenticationTicket authenticationTicket;
			string accessToken;
			RefreshUserTokenViewModel resultToken;
			DateTime baseDate;
			TimeSpan currentDuration;
			string request_message;
			Exception exc;
			string errorText;

			if (!ModelState.IsValid)
			{
				return BadRequest(ModelState);
			}

			try
			{
				// get user id
				userId = User.Identity.GetUserId();
				// The lookup is synchronous, and its user ID comes from the caller's current
				// identity.
				user = UserManager.FindById(userId);
				if (user == null)
				{
					request_message = string.Format("{0} is not found.", "User");

					// This exception is thrown inside the try, so the catch below replaces it with
					// a NotFound response built from its message.
					throw new HttpResponseException(Request.CreateErrorResponse(
						HttpStatusCode.Unauthorized, request_message));
				}
				// The LockoutEnabled flag alone decides this; any lockout end date is not checked.
				if (user.LockoutEnabled)
				{
					return BadRequest("User is not active and not allow to login. Please ask your administrator.");
				}

				// issue and expire time
				issuedOn = new SystemClock().UtcNow;
				// If DBSystem matches none of the three branches below, expiredOn keeps this
				// default value and the ticket carries it as its expiry.
				expiredOn = new DateTimeOffset();
				// Default lifetime in minutes; if the control row has an ExpireTime it wins, so a
				// default of 60 and an ExpireTime of 30 gives issuedOn plus 30 minutes.
				minutes = Properties.Settings.Default.DefaultExpireTime;
				if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
				{
					#region MSSQL
					using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
					{
						// find token expire from setting control
						tQQControl dataControl = context.tQQControls.FirstOrDefault();
						if (dataControl != null)
						{
							var dataExpire = Mapper.Map<GetSettingControlViewModel>(dataControl);
							if (dataExpire.ExpireTime.HasValue)
							{
								minutes = dataExpire.ExpireTime.Value;
							}
							dataExpire = null;
						}

						expiredOn = issuedOn.AddMinutes(minutes);
						dataControl = null;
					}
					#endregion
				}
				else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
				{
					#region MySQL
					using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
					{
						// find token expire from setting control
						tqqcontrol dataControl = context.tqqcontrols.FirstOrDefault();
						if (dataControl != null)
						{
							var dataExpire = Mapper.Map<GetSettingControlViewModel>(dataControl);
							if (dataExpire.ExpireTime.HasValue)
							{
								minutes = dataExpire.ExpireTime.Value;
							}
							dataExpire = null;
						}

						expiredOn = issuedOn.AddMinutes(minutes);
						dataControl = null;
					}
					#endregion
				}
				else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
				{
					#region PostgreSQL
					// The PostgreSQL helper returns the minutes and the expiry through out
					// parameters instead of the inline lookup.
					this.AccountPostgreSQL.RefreshUserTokenPostgreSQL(issuedOn, out minutes, out expiredOn);
					#endregion
				}

				// sign out current user
				Authentication.SignOut(new string[] { DefaultAuthenticationTypes.ExternalCookie });

				// sign in
				identityOAuth = await user.GenerateUserIdentityAsync(UserManager, OAuthDefaults.AuthenticationType);
				// Two identities are built: the OAuth one goes into the bearer token and the
				// cookie one is used for cookie sign-in.
				identityCookies = await user.GenerateUserIdentityAsync(UserManager, Microsoft.Owin.Security.Cookies.CookieAuthenticationDefaults.AuthenticationType);

				// add claim to authentication properties
				authenticationProperties = WelveRio.Providers.ApplicationOAuthProvider.CreateProperties(user.UserName);
				authenticationTicket = new AuthenticationTicket(identityOAuth, authenticationProperties);
				// Setting IssuedUtc and ExpiresUtc on the ticket before Protect puts the computed
				// lifetime into the token itself.
				authenticationTicket.Properties.IssuedUtc = issuedOn;
				authenticationTicket.Properties.ExpiresUtc = expiredOn;
				// Uses the same AccessTokenFormat as the bearer middleware, so that middleware can
				// read the token this produces.
				accessToken = Startup.OAuthBearerOptions.AccessTokenFormat.Protect(authenticationTicket);
				// add claim to cookies
				Authentication.SignIn(authenticationProperties, identityOAuth, identityCookies);

				// response
				resultToken = new RefreshUserTokenViewModel();
				resultToken.Token = accessToken;
				resultToken.TokenType = "Bearer";
				resultToken.Issued = authenticationTicket.Properties.IssuedUtc.Value.DateTime;
				resultToken.Expires = authenticationTicket.Properties.ExpiresUtc.Value.DateTime;
				// Lifetime in whole seconds; a 30 minute token gives 1800.
				resultToken.ExpiresIn = (int)(authenticationTicket.Properties.ExpiresUtc.Value - authenticationTicket.Properties.IssuedUtc.Value).TotalSeconds;
				// convert expiredOn to UTC Tick
				baseDate = new DateTime(1970, 1, 1);
				// Ticks of ExpiresUtc minus the ticks of 1970-01-01; since the time comes from
				// UtcNow with a zero offset, this is Unix time of the expiry.
				currentDuration = new TimeSpan(authenticationTicket.Properties.ExpiresUtc.Value.Ticks - baseDate.Ticks);
				// Milliseconds since 1970; an expiry one second after midnight on 1970-01-01 gives
				// 1000.
				resultToken.ExpiresTick = currentDuration.TotalMilliseconds;

				return Ok(resultToken);
			}
			catch (Exception ex)
			{
				exc = ex;
				errorText = exc.Message;
				throw new HttpResponseException(Request.CreateErrorResponse(
					HttpStatusCode.NotFound, errorText, exc));
			}
		}

		/// <summary>
		/// Changes the current user's password through the UserManager, then clears the
		/// default-password and change-request flags in the active database.
		/// </summary>
		[Route("ChangePassword")]
		public async Task<IHttpActionResult> ChangePassword(ChangePasswordBindingModel model)
		{
			IdentityResult resultIdentity;
			string userId;
			bool isUpdates;
			Exception exc;
			string errorText;

			try
			{
				if (!ModelState.IsValid)
				{
					return BadRequest(ModelState);
				}

				// Replaces the manager's validator with one built for this user ID, so
				// ChangePasswordAsync checks the new password against it.
				UserManager.PasswordValidator = SetNewPasswordValidator(User.Identity.GetUserId());

				resultIdentity = await UserManager.ChangePasswordAsync(User.Identity.GetUserId(), model.OldPassword,
					model.NewPassword);
				if (!resultIdentity.Succeeded)
				{
					// A failed identity result is turned into the error response here, before any
					// database flags are touched.
					return GetErrorValidatePasswordResult(resultIdentity);
				}

				// update status not mandatory to changed at first time. (setting control)
				// update special flag at tQQAspNetUsers [DefaultPassword] to false.
				// check value from param.
				if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
				{
					#region MSSQL
					// This runs only after ChangePasswordAsync succeeded, so an exception here
					// still returns an error even though the password change has already happened.
					using (SQLServerEQQueryEntities context = new SQLServerEQQueryEntities())
					{
						userId = User.Identity.GetUserId();
						// update user
						tQQAspNetUser aspnetUser = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
						if (aspnetUser == null)
						{
							// error
							throw new Exception(string.Format("{0} is not found.", "User"));
						}
						else
						{
							aspnetUser.DefaultPassword = false;
							context.tQQAspNetUsers.Attach(aspnetUser);
							// Marking the entity Modified makes SaveChanges update all of its
							// mapped columns.
							context.Entry(aspnetUser).State = EntityState.Modified;
						}

						// update security option config.
						tQQSecurityOption securityOption = context.tQQSecurityOptions.Where(e => e.AspNetUserId == userId).FirstOrDefault();
						// If the option row is missing, the exception comes before SaveChanges, so
						// the DefaultPassword change above is not saved either.
						if (securityOption == null)
						{
							// error
							throw new Exception(string.Format("{0} is not found.", "User Security Option"));
						}
						else
						{
							// Only the date part of the current UTC time is stored.
							securityOption.PasswordCreatedDate = System.DateTime.UtcNow.Date;
							securityOption.LastModifiedDate = System.DateTime.UtcNow.Date;
							securityOption.RequestChangePassword = false;
							// A stored value of 0 is replaced by 90 days; any other value is kept.
							if (securityOption.PasswordEffectiveDays == 0)
							{
								securityOption.PasswordEffectiveDays = 90;
							}
							context.tQQSecurityOptions.Attach(securityOption);
							context.Entry(securityOption).State = EntityState.Modified;
						}

						// Both entities are written in one SaveChanges call.
						context.SaveChanges();
					}
					#endregion
				}
				else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
				{
					#region MySQL
					// Same steps as the SQL Server branch, using the MySQL entity sets.
					using (MySQLEQQueryEntities context = new MySQLEQQueryEntities())
					{
						userId = User.Identity.GetUserId();
						// update user
						tqqaspnetuser aspnetUser = context.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
						if (aspnetUser == null)
						{
							// error
							throw new Exception(string.Format("{0} is not found.", "User"));
						}
						else
						{
							aspnetUser.DefaultPassword = false;
							context.tqqaspnetusers.Attach(aspnetUser);
							context.Entry(aspnetUser).State = EntityState.Modified;
						}

						// update security option config.
						tqqsecurityoption securityOption = context.tqqsecurityoptions.Where(e => e.AspNetUserId == userId).FirstOrDefault();
						if (securityOption == null)
						{
							// error
							throw new Exception(string.Format("{0} is not found.", "User Security Option"));
						}
						else
						{
							securityOption.PasswordCreatedDate = System.DateTime.UtcNow.Date;
							securityOption.LastModifiedDate = System.DateTime.UtcNow.Date;
							securityOption.RequestChangePassword = false;
							if (securityOption.PasswordEffectiveDays == 0)
							{
								securityOption.PasswordEffectiveDays = 90;
							}
							context.tqqsecurityoptions.Attach(securityOption);
							context.Entry(securityOption).State = EntityState.Modified;
						}

						context.SaveChanges();
					}
					#endregion
				}
				else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
				{
					#region PostgreSQL
					userId = User.Identity.GetUserId();
					// For PostgreSQL the flag updates are delegated to the helper with the user
					// ID.
					isUpdates = this.AccountPostgreSQL.ChangePasswordPostgreSQL(userId);
					#endregion
				}
				else
				{
					// The password was already changed by this point, yet the caller gets a
					// NotFound response.
					return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
				}

				return Ok();
			}
			catch (Exception ex)
			{
				exc = ex;
				// Error text comes from Utility.GetAllMessages with an InnerException separator,
				// whereas the other two actions use only the exception's Message.
				errorText = Utility.GetAllMessages(exc, "\r\nInnerException:");
				throw new HttpResponseException(Request.CreateErrorResponse(
					HttpStatusCode.NotFound, errorText, exc));
			}
		}

		/// <summary>
		/// Open to anonymous callers; creates an account whose user name is the email and returns
		/// its Id.
		/// </summary>
		[AllowAnonymous]
		[Route("Register")]
		public async Task<IHttpActionResult> Register(RegisterBindingModel model)
		{
			string userId;
			AspNetUser user;
			IdentityResult resultIdentity;
			RegisterViewModel dataObj;
			Exception exc;
			string errorText;

			try
			{
				// Ordinal string comparison, so passwords that differ only in case are rejected.
				if (model.Password != model.ConfirmPassword)
				{
					return BadRequest("The new password and confirmation password do not match.");
				}
			
				userId = HttpContext.Current.User.Identity.GetUserId();
				user = new AspNetUser()
				{
					UserName = model.Email,
					Email = model.Email,
					OwnName = model.OwnName,
					PhoneNumber = model.PhoneNumber
				};

				// CreateAsync applies the manager's password and user validators; a failed result
				// is returned through ShowErrorResult.
				resultIdentity = await UserManager.CreateAsync(user, model.Password);
				if (!resultIdentity.Succeeded)
				{
					return ShowErrorResult(resultIdentity);
				}

				// return json object
				dataObj = new RegisterViewModel();
				// The Id is read from the user object after CreateAsync has stored it.
				dataObj.Id = user.Id;

				return Ok(dataObj);
			}
			catch (Exception ex)
			{
				// Any exception, including one from CreateAsync, becomes a NotFound response
				// carrying the exception's message.
				exc = ex;
				errorText = exc.Message;
				throw new HttpResponseException(Request.CreateErrorResponse(
					HttpStatusCode.NotFound, errorText, exc));
			}
		}
	}
}
