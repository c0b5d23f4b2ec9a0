// Sign-in jobs of AccountController (log in, refresh the token, register, change the own password, update the own
// profile) and the rules they rest on, on PostgreSQL and MySQL.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json.Linq;
using Unity;
using Unity.WebApi;
using WelveRio.Models.DataControllerModels;
using Xunit;

namespace WelveRio.Tests
{
    public class AccountSignInTests
    {
        /// <summary>
        /// Login always uses database id 1 and a loopback address and returns the whole response,
        /// so callers can check both status and body.
        /// </summary>
        private static HttpResponseMessage Login(AccountHarness h, string userName, string password) =>
            h.Call(() => h.Controller(null).Login(new LoginBindingModel { UserName = userName, Password = password, DatabaseId = 1, IPAddress = "127.0.0.1" }));

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void Login_Admin_GetsTokenOfTheControlExpiryAndIsRecorded(string db)
        {
            using (var h = new AccountHarness(db))
            {
                var response = Login(h, "admin", AccountHarness.SeedPassword);

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var result = JObject.Parse(AccountHarness.Body(response));
                // ExpireTime in the Control table is in minutes while ExpiresIn is in seconds: an
                // ExpireTime of 30 must give an ExpiresIn of 1800.
                long expireMinutes = h.Scalar("SELECT " + h.Q("ExpireTime") + " FROM " + h.T("Control"));
                Assert.Equal(expireMinutes * 60, (long)result["ExpiresIn"]);
                // Unprotect decodes the returned token with the app's own bearer token format, so
                // the check proves the token carries the admin's user id.
                var ticket = Startup.OAuthBearerOptions.AccessTokenFormat.Unprotect((string)result["Token"]);
                Assert.Equal(AccountHarness.AdminId, ticket.Identity.GetUserId());
                Assert.Equal(2, (int)result["Roles"]["SecurityAdmin"]);
                // Exactly one login row and one LoginSuccess audit row must appear since the
                // harness started, so the single successful login is recorded once in each place.
                Assert.Equal(1, h.LoginRowsSinceStart());
                Assert.Equal(1, h.AuditRowsSinceStart("LoginSuccess"));
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void Login_IsRefused_ForWrongPasswordInactiveUserAndUserWithoutTheDatabase(string db)
        {
            using (var h = new AccountHarness(db))
            {
                // The flags locked and withDatabase make the users that the inactive and
                // no-database refusals need; both get their correct passwords, so only those flags
                // can cause the refusals.
                h.CreateFixtureUser("locked", "Locked@2026", locked: true);
                h.CreateFixtureUser("nodb", "Nodb@2026x", withDatabase: false);

                var wrong = Login(h, "admin", "Wrong@2026");
                var inactive = Login(h, "locked@eqq.test", "Locked@2026");
                var noDatabase = Login(h, "nodb@eqq.test", "Nodb@2026x");

                Assert.Contains("Username or password is not correct", AccountHarness.Body(wrong));
                Assert.Contains("User is not active and not allow to login", AccountHarness.Body(inactive));
                Assert.Contains("You don't have permission to log in on the database you selected.", AccountHarness.Body(noDatabase));
                // Only the wrong-password case is checked for a non-OK status; the other two are
                // checked by their messages alone.
                Assert.NotEqual(HttpStatusCode.OK, wrong.StatusCode);
                // No refused login may add a login row, but at least one LoginFailed audit row is
                // required, since the number of failure rows per refusal is not fixed here.
                Assert.Equal(0, h.LoginRowsSinceStart());
                Assert.True(h.AuditRowsSinceStart("LoginFailed") >= 1);
            }
        }

        // RefreshUserToken through the site's pipeline (WebApiConfig.Register, [Authorize], bearer tokens).
        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void RefreshUserToken_AnswersOnlyAGoodToken(string db)
        {
            using (var h = new AccountHarness(db))
            {
                // A fresh HttpConfiguration set up by WebApiConfig.Register sends the request
                // through the site's routes, filters and [Authorize], unlike the other tests,
                // which call controller methods directly.
                var config = new HttpConfiguration();
                WebApiConfig.Register(config);
                // the app's registrations in a container of this test's own (disposing the server disposes it)
                config.DependencyResolver = new UnityDependencyResolver(UnityWebActivator.RegisterTypes(new UnityContainer()));
                using (var server = new HttpServer(config))
                using (var client = new HttpClient(server))
                {
                    // refresh posts to the RefreshUserToken route, adds a bearer header only when
                    // a token is given, and blocks on Result for the answer.
                    Func<string, HttpResponseMessage> refresh = token =>
                    {
                        var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/v1/Account/RefreshUserToken");
                        if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                        return client.SendAsync(request).Result;
                    };
                    // Both tokens come from Token below rather than from a login, so one of them
                    // can be given an expiry already in the past.
                    string good = Token(DateTimeOffset.UtcNow.AddMinutes(5));
                    string expired = Token(DateTimeOffset.UtcNow.AddMinutes(-1));

                    // Four requests are tried: no header, the good token with its last two
                    // characters replaced, the expired token, and the good token; only the last
                    // may be answered with OK.
                    Assert.Equal(HttpStatusCode.Unauthorized, refresh(null).StatusCode);
                    Assert.Equal(HttpStatusCode.Unauthorized, refresh(good.Substring(0, good.Length - 2) + "xx").StatusCode);
                    Assert.Equal(HttpStatusCode.Unauthorized, refresh(expired).StatusCode);
                    var answer = refresh(good);
                    Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                    // The renewed token is read from the lower-case "token" property, unlike the
                    // "Token" of Login's answer; JObject lookups by name are case-sensitive.
                    var renewed = Startup.OAuthBearerOptions.AccessTokenFormat.Unprotect((string)JObject.Parse(answer.Content.ReadAsStringAsync().Result)["token"]);
                    Assert.Equal(AccountHarness.AdminId, renewed.Identity.GetUserId());
                }
            }
        }

        /// <summary>
        /// Token makes a bearer token for the admin without the sign-in endpoint: it loads the
        /// admin user, builds an identity of the OAuth bearer type and protects a ticket with the
        /// app's own format.
        /// </summary>
        private static string Token(DateTimeOffset expires)
        {
            using (var manager = ApplicationUserManager.Create())
            {
                var identity = manager.CreateIdentityAsync(manager.FindById(AccountHarness.AdminId), OAuthDefaults.AuthenticationType).Result;
                var ticket = new AuthenticationTicket(identity, new AuthenticationProperties());
                // IssuedUtc is always ten minutes before ExpiresUtc; for the expired token, whose
                // expiry is one minute ago, it lies eleven minutes back.
                ticket.Properties.IssuedUtc = expires.AddMinutes(-10);
                ticket.Properties.ExpiresUtc = expires;
                return Startup.OAuthBearerOptions.AccessTokenFormat.Protect(ticket);
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void ChangePassword_ThenTheNewPasswordLogsIn(string db)
        {
            using (var h = new AccountHarness(db))
            {
                // The admin's AspNetUser row and SecurityOption row are handed to KeepRow before
                // the change; AdminSecurityOptionKey returns text that is parsed to the int id.
                h.KeepRow("AspNetUser", "Id", AccountHarness.AdminId);
                h.KeepRow("SecurityOption", "Id", int.Parse(h.AdminSecurityOptionKey()));

                var changed = h.Call(() => h.Controller(AccountHarness.AdminId).ChangePassword(
                    new ChangePasswordBindingModel { OldPassword = AccountHarness.SeedPassword, NewPassword = "Changed@2026x", ConfirmPassword = "Changed@2026x" }));

                Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
                // Both logins follow the change: the new password must be accepted and the seed
                // password refused.
                Assert.Equal(HttpStatusCode.OK, Login(h, "admin", "Changed@2026x").StatusCode);
                Assert.NotEqual(HttpStatusCode.OK, Login(h, "admin", AccountHarness.SeedPassword).StatusCode);
            }
        }

        // The seed's security option asks for a non-letter character: a password without one is refused with the validator's message.
        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void ChangePassword_FollowsThePasswordPolicyOfTheDatabase(string db)
        {
            using (var h = new AccountHarness(db))
            {
                h.KeepRow("AspNetUser", "Id", AccountHarness.AdminId);

                // The new password has no non-letter character, which the seed's policy requires,
                // so BadRequest is expected.
                var refused = h.Call(() => h.Controller(AccountHarness.AdminId).ChangePassword(
                    new ChangePasswordBindingModel { OldPassword = AccountHarness.SeedPassword, NewPassword = "Changed2026x", ConfirmPassword = "Changed2026x" }));

                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                Assert.Contains("non letter or digit", AccountHarness.Body(refused));
                // Logging in with the seed password afterwards shows the refused change left the
                // old password in place.
                Assert.Equal(HttpStatusCode.OK, Login(h, "admin", AccountHarness.SeedPassword).StatusCode);
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void UpdateMyUser_ChangesTheSignedInUsersProfile(string db)
        {
            using (var h = new AccountHarness(db))
            {
                h.KeepRow("AspNetUser", "Id", AccountHarness.AdminId);

                var response = h.Call(() => h.Controller(AccountHarness.AdminId).UpdateMyUser(
                    new UpdateMyUserBindingModel { OwnName = "Admin Test", Email = "admin@eqq.local", PhoneNumber = "555-0199" }));

                // The admin's row is read back to confirm both changed columns, and exactly one
                // UpdateMyUser audit row must be written for the single update.
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                var row = h.Row("AspNetUser", "Id", AccountHarness.AdminId);
                Assert.Equal("Admin Test", row["OwnName"]);
                Assert.Equal("555-0199", row["PhoneNumber"]);
                Assert.Equal(1, h.AuditRowsSinceStart("UpdateMyUser"));
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void Register_CreatesAUserThatCanBeFound(string db)
        {
            using (var h = new AccountHarness(db))
            {
                // The finally block removes the registered user by its e-mail address even when an
                // assertion fails, so the same address can be registered by a later run.
                try
                {
                    var response = h.Call(() => h.Controller(null).Register(
                        new RegisterBindingModel { Email = "registered@eqq.test", Password = "Register@2026", ConfirmPassword = "Register@2026", OwnName = "Reg" }));

                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    // The Id from the response body is used to read the AspNetUser row, whose
                    // UserName must equal the e-mail that was registered.
                    string id = (string)JObject.Parse(AccountHarness.Body(response))["Id"];
                    Assert.Equal("registered@eqq.test", h.Row("AspNetUser", "Id", id)["UserName"]);
                }
                finally
                {
                    h.ForgetUserByEmail("registered@eqq.test");
                }
            }
        }
    }
}
