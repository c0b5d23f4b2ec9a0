// Account recovery jobs of AccountController (send a one-time code, recover the user name, reset the password by
// e-mail), on PostgreSQL and MySQL, with the mail stand-in (stubs/MailApi) as the mail web API.
using System;
using System.Net;
using System.Text.RegularExpressions;
using WelveRio.Models.DataControllerModels;
using Xunit;

namespace WelveRio.Tests
{
    /// <summary>
    /// Each Theory runs once per database name in its InlineData, so every case is checked on
    /// PostgreSQL and on MySQL, and each case builds its own AccountHarness in a using block so it
    /// is disposed when the case ends.
    /// </summary>
    public class AccountRecoveryTests
    {
        private const string AdminEmail = "admin@eqq.local";

        // Asks for a code for the admin and reads it from the mail the stand-in kept.
        private static string SendOtp(AccountHarness h)
        {
            AccountHarness.EnsureMailApi();
            // The admin's AspNetUser row is handed to KeepRow before SendOTP runs; the first test
            // later reads that row's OTPCode column.
            h.KeepRow("AspNetUser", "Id", AccountHarness.AdminId);
            // since is taken just before the send and passed to LatestMailTo with the address,
            // marking the moment from which the code mail is looked for.
            var since = DateTime.UtcNow;
            var sent = h.Call(() => h.Controller(null).SendOTP(new SendOTPBindingModel { Email = AdminEmail }));
            Assert.Equal(HttpStatusCode.OK, sent.StatusCode);
            var mail = AccountHarness.LatestMailTo(AdminEmail, since);
            // The code is the first capture group, the digits inside the bold tag; if no mail text
            // matches, the result is empty and the caller's length check of 6 fails.
            return Regex.Match(mail, "verification code is: <b>([0-9]+)</b>").Groups[1].Value;
        }

        /// <summary>
        /// Verify builds a controller with no signed-in user and returns the response body as text,
        /// so callers compare it with "true", "false" or an error message.
        /// </summary>
        private static string Verify(AccountHarness h, string email, string otp) => AccountHarness.Body(
            h.Call(() => h.Controller(null).VerifyOTPForgotUsername(new VerifyOTPBindingModel { Email = email, Otp = otp })));

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void SendOTP_ThenTheMailedCodeRecoversTheUserName(string db)
        {
            using (var h = new AccountHarness(db))
            {
                string otp = SendOtp(h);
                Assert.Equal(6, otp.Length);
                // A fresh since marks the start of verification, so the user-name mail checked
                // below is looked for from this call on.
                var since = DateTime.UtcNow;

                Assert.Equal("true", Verify(h, AdminEmail, otp));
                Assert.Contains("Your username is: <b>admin</b>", AccountHarness.LatestMailTo(AdminEmail, since));
                // After a good verification the admin's OTPCode column is expected to be null,
                // that is, the stored code is cleared.
                Assert.Null(h.Row("AspNetUser", "Id", AccountHarness.AdminId)["OTPCode"]);
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void VerifyOTPForgotUsername_RefusesAWrongCodeAnExpiredCodeAndAnUnknownEmail(string db)
        {
            using (var h = new AccountHarness(db))
            {
                string otp = SendOtp(h);

                // The wrong code is picked to differ from the mailed one: 111111 when the mailed
                // code is 000000, otherwise 000000, so this refusal can't pass by chance.
                Assert.Equal("false", Verify(h, AdminEmail, otp == "000000" ? "111111" : "000000"));
                // The creation time is moved five minutes back using local DateTime.Now, not UTC,
                // so the right code is then expected to be refused as too old; table and column
                // names are built with T and Q for the database under test.
                h.Exec("UPDATE " + h.T("AspNetUser") + " SET " + h.Q("OTPCreatedDate") + " = @p0 WHERE " + h.Q("Id") + " = @p1",
                    DateTime.Now.AddMinutes(-5), AccountHarness.AdminId);
                Assert.Equal("false", Verify(h, AdminEmail, otp));
                // The unknown address reuses the real code, so the refusal can only come from the
                // missing user.
                Assert.Contains("No user has this email", Verify(h, "nobody@eqq.test", otp));
            }
        }

        // ResetPasswordByEmail has no route (the owner adds none): the action itself, as the controller holds it.
        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void ResetPasswordByEmail_SetsAPasswordThatFollowsThePolicy(string db)
        {
            using (var h = new AccountHarness(db))
            {
                // CreateFixtureUser returns the new user's id, and the controller in reset is
                // built for that user.
                string id = h.CreateFixtureUser("resetme", "Reset@2026a");
                Func<string, HttpStatusCode> reset = password => h.Call(() => h.Controller(id).ResetPasswordByEmail(
                    new ResetPasswordByEmailBindingModel { Email = "resetme@eqq.test", UserPassword = password, ConfirmUserPassword = password })).StatusCode;

                // The seven-character password is refused with BadRequest, the next one is
                // accepted, and logging in with it afterwards shows the reset stored it.
                Assert.Equal(HttpStatusCode.BadRequest, reset("short1A"));
                Assert.Equal(HttpStatusCode.OK, reset("Reset@2026b"));
                Assert.Equal(HttpStatusCode.OK, h.Call(() => h.Controller(null).Login(
                    new LoginBindingModel { UserName = "resetme@eqq.test", Password = "Reset@2026b", DatabaseId = 1 })).StatusCode);
            }
        }
    }
}
