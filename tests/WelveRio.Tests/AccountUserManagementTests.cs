// Managing users and user roles through AccountController (SecurityAdmin role checks, the licence check, audit rows),
// on PostgreSQL and MySQL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using Xunit;

namespace WelveRio.Tests
{
    public class AccountUserManagementTests
    {
        /// <summary>
        /// Controllers built with Admin act as the seeded admin user.
        /// </summary>
        private const string Admin = AccountHarness.AdminId;

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void GetUserRoles_FiltersAndSortsByTheQueryStrings(string db)
        {
            using (var h = new AccountHarness(db))
            {
                string id = h.CreateFixtureUser("roles", "Roles@2026a");
                // Controller's second argument is the request's query string: Order and Filters
                // hold JSON with a FieldName and either a sort Type or a FilterValue, and Count is
                // set to 50.
                var all = JObject.Parse(AccountHarness.Body(h.Call(() => h.Controller(Admin,
                    "Count=50&Order={\"FieldName\":\"UseQQ\",\"Type\":\"desc\"}").GetUserRoles())));
                var useQQ1 = JObject.Parse(AccountHarness.Body(h.Call(() => h.Controller(Admin,
                    "Count=50&Filters={\"FieldName\":\"UseQQ\",\"FilterValue\":\"1\"}").GetUserRoles())));

                // Sorted by UseQQ descending, admin must come first; under the UseQQ filter of 1,
                // Assert.Single fails unless exactly one row is returned, and that row must be the
                // fixture user.
                Assert.Equal("admin", (string)all["Data"][0]["tQQAspNetUser"]["UserName"]);
                Assert.Equal(id, (string)Assert.Single(useQQ1["Data"])["tQQAspNetUser"]["Id"]);
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void GetUserRole_AnswersOneUsersRoleLevels(string db)
        {
            using (var h = new AccountHarness(db))
            {
                // GetUserRole takes a user id and a role id; the admin with the admin role must
                // show SecurityAdmin level 2 and IsDefault true.
                var role = JObject.Parse(AccountHarness.Body(h.Call(() => h.Controller(Admin).GetUserRole(Admin, AccountHarness.AdminRoleId))));

                Assert.Equal(2, (int)role["SecurityAdmin"]);
                Assert.True((bool)role["IsDefault"]);
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void UpdateUserRole_ChangesTheLevelsAndIsAudited(string db)
        {
            using (var h = new AccountHarness(db))
            {
                string id = h.CreateFixtureUser("levels", "Levels@2026a");

                var response = h.Call(() => h.Controller(Admin).UpdateUserRoleAsync(new UpdateUserRoleBindingModel
                    { UserId = id, RoleId = AccountHarness.UserRoleId, UseQQ = 2, ManageQQ = 0, ManageView = 1, SettingsAdmin = 0, SecurityAdmin = 1, UpdateAppData = 0, ManageFunction = 2 }));

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // The count checks three of the sent levels in one query, with @p0 bound to the
                // user's id; a count of 1 means exactly one role row of this user holds all three.
                Assert.Equal(1L, h.Scalar("SELECT COUNT(*) FROM " + h.T("AspNetUserRole") + " WHERE " + h.Q("UserId") + " = @p0 AND "
                    + h.Q("UseQQ") + " = 2 AND " + h.Q("SecurityAdmin") + " = 1 AND " + h.Q("ManageFunction") + " = 2", id));
                // Exactly one UpdateUserRole audit row must be written for the single update.
                Assert.Equal(1, h.AuditRowsSinceStart("UpdateUserRole"));
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void ResetPasswordDefault_LetsTheUserLogInWithTheDefaultPassword(string db)
        {
            using (var h = new AccountHarness(db))
            {
                string id = h.CreateFixtureUser("resetdefault", "Before@2026a");
                string other = h.CreateFixtureUser("resetother", "Other@2026a");

                // a user without SecurityAdmin can't reset another user's password
                var refused = h.Call(() => h.Controller(other).ResetPasswordDefaultAsync(new ResetPasswordDefaultBindingModel { UserId = id }));
                // The refusal comes from the other fixture user, who has no SecurityAdmin level;
                // the same reset by the admin must then succeed.
                Assert.Contains("Requires role level 'SecurityAdmin - Use' for this action.", AccountHarness.Body(refused));

                var response = h.Call(() => h.Controller(Admin).ResetPasswordDefaultAsync(new ResetPasswordDefaultBindingModel { UserId = id }));

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // After the admin's reset the user must be able to log in with SeedPassword, not
                // with the password set at creation.
                Assert.Equal(HttpStatusCode.OK, h.Call(() => h.Controller(null).Login(
                    new LoginBindingModel { UserName = "resetdefault@eqq.test", Password = AccountHarness.SeedPassword, DatabaseId = 1 })).StatusCode);
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void PostUpdateUser_UpdatesTheUserAndIsAudited(string db)
        {
            using (var h = new AccountHarness(db))
            {
                string id = h.CreateFixtureUser("update", "Update@2026a");

                // Besides the profile fields, the model carries password rules; RequireLength 10
                // is read back below as RequiredLength from the user's SecurityOption row.
                var response = h.Call(() => h.Controller(Admin).PostUpdateUser(new UpdateSecurityUserBindingModel
                {
                    Id = id, UserName = "update@eqq.test", Email = "update@eqq.test", OwnName = "Updated", PhoneNumber = "555-0111",
                    RoleIds = new List<string> { AccountHarness.UserRoleId }, DatabaseIds = new List<int> { 1 },
                    RequireLength = 10, RequireDigit = true, RequireLowercase = true, RequireUppercase = true, RequireNonLetterOrDigit = true
                }));

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("Updated", h.Row("AspNetUser", "Id", id)["OwnName"]);
                // Convert.ToInt64 makes the comparison the same whatever integer type each
                // database driver returns for the column.
                Assert.Equal(10L, System.Convert.ToInt64(h.Row("SecurityOption", "AspNetUserId", id)["RequiredLength"]));
                Assert.Equal(1, h.AuditRowsSinceStart("UpdateUser"));
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void DeleteUser_RemovesTheUserButNotTheDefaultUser(string db)
        {
            using (var h = new AccountHarness(db))
            {
                string id = h.CreateFixtureUser("deleteme", "Delete@2026a");

                // Deleting the admin is tried first and must be refused with the default-user
                // message, while the fixture user is removed; the admin row must remain and
                // exactly one DeleteUser audit row be written.
                var defaultUser = h.Call(() => h.Controller(Admin).DeleteUser(Admin));
                var deleted = h.Call(() => h.Controller(Admin).DeleteUser(id));

                Assert.Contains("Default User is not allowed to modify.", AccountHarness.Body(defaultUser));
                Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
                Assert.Null(h.Row("AspNetUser", "Id", id));
                Assert.NotNull(h.Row("AspNetUser", "Id", Admin));
                Assert.Equal(1, h.AuditRowsSinceStart("DeleteUser"));
            }
        }

        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void UserWithoutSecurityAdmin_IsRefused(string db)
        {
            using (var h = new AccountHarness(db))
            {
                string id = h.CreateFixtureUser("norole", "Norole@2026a");

                // The user without SecurityAdmin is refused at View level for listing and at Use
                // level for deleting, even when deleting itself, and its row must remain.
                var list = h.Call(() => h.Controller(id).GetUserRoles());
                var delete = h.Call(() => h.Controller(id).DeleteUser(id));

                Assert.Contains("Requires role level 'SecurityAdmin - View' for this action.", AccountHarness.Body(list));
                Assert.Contains("Requires role level 'SecurityAdmin - Use' for this action.", AccountHarness.Body(delete));
                Assert.NotNull(h.Row("AspNetUser", "Id", id));
            }
        }

        // No licence on this machine verifies (the product's public key is not in the repository): the check refuses.
        [Theory, InlineData("PostgreSQL"), InlineData("MySQL")]
        public void CreateUser_IsRefusedByTheLicenceCheck(string db)
        {
            using (var h = new AccountHarness(db))
            {
                var response = h.Call(() => h.Controller(Admin).CreateUser(new CreateSecurityUserBindingModel
                {
                    UserName = "created", Email = "created@eqq.test", RoleIds = new List<string> { AccountHarness.UserRoleId },
                    DatabaseIds = new List<int> { 1 }, RequireLength = 8
                }));

                // Both the message and the absence of any row with that e-mail are checked, so the
                // refusal must come before the user is written.
                Assert.Contains("Number of users is exceeded license limitation.", AccountHarness.Body(response));
                Assert.Equal(0L, h.Scalar("SELECT COUNT(*) FROM " + h.T("AspNetUser") + " WHERE " + h.Q("Email") + " = @p0", "created@eqq.test"));
            }
        }

        // A licence file on the machine that allows plenty but carries no signature of the product's key is refused too.
        [Fact]
        public void IsExceedActiveUser_RefusesALicenceWithoutTheProductsSignature()
        {
            // The licence file goes into a License folder under the test's base directory, where
            // GetLicenseStatusFromMachine must find it; the finally block deletes the whole folder
            // even when an assertion fails.
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "License.lic");
            // The Signature element holds base64 text of a fixed 64-byte buffer, so the file is
            // well formed and lists a large quantity, but its signature check must fail.
            File.WriteAllText(file, "<License><Id>" + Guid.NewGuid() + "</Id><Type>Standard</Type><Quantity>100</Quantity>"
                + "<Expiration>2099-12-31T00:00:00Z</Expiration><ProductFeatures><Feature name=\"eqq-active-user\">100</Feature></ProductFeatures>"
                + "<Signature>" + Convert.ToBase64String(new byte[64]) + "</Signature></License>");
            try
            {
                var status = LicenseHelper.GetLicenseStatusFromMachine();
                // IsExisted true together with the signature error shows the file was found and
                // read; IsExceedActiveUser must still answer true, so an invalid licence counts as
                // exceeded whatever quantity it lists.
                Assert.True(status.IsExisted);
                Assert.Equal("License signature is not valid.", status.LicenseError);
                Assert.True(LicenseHelper.IsExceedActiveUser());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
