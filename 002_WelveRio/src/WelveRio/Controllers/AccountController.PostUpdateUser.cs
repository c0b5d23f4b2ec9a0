/*
 * Updates another user's account for a security administrator, covering profile fields, lockout,
 * role and database assignments, password policy and, optionally, a new password. The caller's
 * role is checked first. The work then runs against whichever database engine the connection
 * settings name. SQL Server and MySQL follow one identical sequence of steps on their own entity
 * contexts, while PostgreSQL is handed to a separate helper. For the first two engines, every
 * change is staged on one context, written by a single SaveChanges and then audit-logged. Any
 * exception, including the validation failures raised along the way, is turned into an HTTP error
 * response by the outer catch.
 */
using AutoMapper;
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.Identity;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace WelveRio.Controllers
{
    public partial class AccountController : ApiController
    {
        /// <summary>
        /// Handles POST to the Users route. It returns 400 for an invalid model and a
        /// password-validation error result when a default user's new password is rejected. On
        /// completion it returns 200 with a boolean, or with the PostgreSQL helper's result. Other
        /// failures come back as 404 responses carrying the exception messages.
        /// </summary>
        [Route("Users")]
        public async Task<IHttpActionResult> PostUpdateUser(UpdateSecurityUserBindingModel model)
        {
            // The permission check and every engine branch sit inside this try so that each thrown
            // error is reported through the catch at the end of the method.
            try
            {
                // Model validation runs before the permission check, and this early return leaves
                // the method directly without passing through the catch.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                // Check Permission
                string currentUserId = HttpContext.Current.User.Identity.GetUserId();
                // The caller must hold the SecurityAdmin role at the Use level; the same two
                // values also build the error text below.
                Constants.EQQRole targetRole = Constants.EQQRole.SecurityAdmin;
                Constants.EQQPermissionLevel targetLevel = Constants.EQQPermissionLevel.Use;
                bool isAuthorized = Utility.VerifyUserRole(currentUserId, targetRole, targetLevel);
                // The role's description, not its enum name, goes into the message, while the
                // level uses its plain enum name.
                string role = WelveRio.Helpers.Utility.GetEnumDescription(targetRole);
                string levelStr = targetLevel.ToString();
                if (!isAuthorized)
                {
                    // A denied caller gets an exception rather than an authorization result; the
                    // catch converts it, so the client sees a 404 whose text reads like "Requires
                    // role level '<description> - Use' for this action."
                    string errorMessage = string.Format("Requires role level '{0} - {1}' for this action.", role, levelStr);
                    throw new Exception(errorMessage);
                }

                // Use targeted user id in database to support multiple tenants.
                string targetUserId = model.Id;

                // The engine is read from a static setting at request time, and each branch opens
                // its own context in a using block so it is disposed when the branch returns or
                // throws.
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    // Update in AspNetUsers table
                    using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
                    {
                        // Loads the user as a tracked entity, so property changes made on it later
                        // are picked up by SaveChanges; an unknown id stops the request before
                        // anything is staged.
                        var updatedObj = db.tQQAspNetUsers.Where(s => s.Id == targetUserId).FirstOrDefault();
                        if (updatedObj == null)
                        {
                            throw new Exception(string.Format("{0} is not found.", "User"));
                        }

                        // Check email existence
                        if (updatedObj.Email != model.Email)
                        {
                            // Only when the address changes does this query run: another account
                            // with a different Id already holding the new address blocks the
                            // update, while keeping the same email skips the check.
                            var userWithEmail = db.tQQAspNetUsers.Where(s => s.Email == model.Email && s.Id != model.Id).FirstOrDefault();
                            if (userWithEmail != null)
                            {
                                throw new Exception(string.Format("Email '{0}' is already taken.", model.Email));
                            }
                            userWithEmail = null;
                        }

                        // Set new password for default users
                        if (Constants.DefaultUser.Contains(updatedObj.UserName))
                        {
                            // Only accounts whose user name is in Constants.DefaultUser may have
                            // their password set directly here; for any other user AdminPassword
                            // is ignored, and a null or empty value leaves the hash as it is.
                            if (!string.IsNullOrEmpty(model.AdminPassword))
                            {
                                string passwordInput = model.AdminPassword;
                                // The validator built for this user is also stored on
                                // UserManager.PasswordValidator, so it stays in force for later
                                // UserManager calls made through this controller instance.
                                var validator = UserManager.PasswordValidator = SetNewPasswordValidator(updatedObj.Id);
                                var result = await validator.ValidateAsync(passwordInput);

                                // A rejected password returns the validation errors straight away;
                                // SaveChanges has not run yet, so the request leaves the user's
                                // stored data unchanged.
                                if (!result.Succeeded)
                                {
                                    return GetErrorValidatePasswordResult(result);
                                }
                                else
                                {
                                    // The hash is set on the entity itself rather than through a
                                    // UserManager password method, so it is written together with
                                    // every other field by the single SaveChanges below.
                                    updatedObj.PasswordHash = UserManager.PasswordHasher.HashPassword(model.AdminPassword);
                                }

                                passwordInput = null;
                                result = null;
                            }
                        }

                        // Check only update lockout flag from true to false
                        if (updatedObj.LockoutEnabled && !model.LockoutEnabled)
                        {
                            // Check max accessibility users
                            var isExceedLimited = LicenseHelper.IsExceedActiveUser();
                            // Only the locked-to-unlocked transition consults the license limit;
                            // when the helper reports the limit exceeded, the exception abandons
                            // the whole update.
                            if (isExceedLimited)
                                throw new Exception("Number of users is exceeded license limitation.");

                            updatedObj.LockoutEnabled = model.LockoutEnabled;
                        }
                        else
                        {
                            // Check target user is current logged in user.
                            if (updatedObj.Id.Equals(currentUserId) && model.LockoutEnabled)
                            {
                                // The else branch covers staying locked, staying unlocked, and
                                // going from unlocked to locked; any request carrying
                                // LockoutEnabled = true for the caller's own id is refused here,
                                // while sending false for oneself is accepted.
                                throw new Exception("You cannot disable your current logged in user.");
                            }

                            updatedObj.LockoutEnabled = model.LockoutEnabled;
                        }

                        // Sync data for returning previous roles
                        // Update new roles for user
                        if (model.RoleIds != null)
                        {
                            // A null RoleIds leaves the user's roles untouched, while an empty
                            // list removes every one of them; the current role ids are read once,
                            // before the loop.
                            List<string> prevRoleIds = db.tQQAspNetUserRoles.Where(e => e.UserId == updatedObj.Id)
                            .Select(e => e.RoleId).ToList();

                            // Add new roles
                            foreach (string roleId in model.RoleIds)
                            {
                                // Example: existing roles {A, B} and RoleIds {B, C} add C here and
                                // remove A below, while B's existing row keeps its current
                                // permission flags.
                                if (!prevRoleIds.Contains(roleId))
                                {
                                    // A new role row copies its permission flags from that role's
                                    // template; a role id with no template is skipped without
                                    // being added or reported.
                                    var templateObj = db.tQQAspNetUserRoleTemplates.Where(e => e.RoleID == roleId).FirstOrDefault();
                                    if (templateObj != null)
                                    {
                                        tQQAspNetUserRole tableObj = new tQQAspNetUserRole();
                                        tableObj.RoleId = roleId;
                                        tableObj.UserId = model.Id;
                                        tableObj.UseQQ = templateObj.UseQQ;
                                        tableObj.ManageQQ = templateObj.ManageQQ;
                                        tableObj.ManageView = templateObj.ManageView;
                                        tableObj.SettingsAdmin = templateObj.SettingsAdmin;
                                        tableObj.SecurityAdmin = templateObj.SecurityAdmin;
                                        tableObj.UpdateAppData = templateObj.UpdateAppData;
                                        tableObj.ManageFunction = templateObj.ManageFunction;
                                        // Added rows are only staged, and the removal query below
                                        // reads from the database, so it cannot pick them up;
                                        // their ids are in RoleIds anyway.
                                        db.tQQAspNetUserRoles.Add(tableObj);
                                        tableObj = null;
                                    }
                                    templateObj = null;
                                }
                            }

                            // Remove missing roles
                            var missingData = db.tQQAspNetUserRoles
                                .Where(e => !model.RoleIds.Contains(e.RoleId) && e.UserId == model.Id).ToList();
                            // Deletes the user's rows for every role absent from RoleIds,
                            // including roles that existed before this request.
                            db.tQQAspNetUserRoles.RemoveRange(missingData);
                            prevRoleIds = null;
                            missingData = null;
                        }

                        // Add new user - database
                        if (model.DatabaseIds != null)
                        {
                            // Uses the same add-then-remove sync as roles, keyed by integer
                            // database ids; a null DatabaseIds leaves assignments untouched and an
                            // empty list removes them all.
                            List<int> prevDBs = db.tQQUserDatabases
                            .Where(e => e.UserId == updatedObj.Id)
                            .Select(e => e.DatabaseId).ToList();

                            // Add new databases
                            foreach (int dbId in model.DatabaseIds)
                            {
                                // Only ids not already assigned are inserted, so an assignment
                                // that stays keeps its existing row.
                                if (!prevDBs.Contains(dbId))
                                {
                                    tQQUserDatabase tableObj = new tQQUserDatabase();
                                    tableObj.UserId = updatedObj.Id;
                                    tableObj.DatabaseId = dbId;
                                    db.tQQUserDatabases.Add(tableObj);
                                    tableObj = null;
                                }
                            }

                            // Remove missing dbs
                            var missingData = db.tQQUserDatabases
                                .Where(e => !model.DatabaseIds.Contains(e.DatabaseId) && e.UserId == updatedObj.Id).ToList();
                            // Example: assigned {1, 2} and DatabaseIds {2, 3} stage an insert for
                            // 3 above and delete the row for 1 here.
                            db.tQQUserDatabases.RemoveRange(missingData);
                            prevDBs = null;
                            missingData = null;
                        }

                        // Each user is expected to have a security option row; without one the
                        // update is refused, and because SaveChanges has not run, nothing staged
                        // so far is written.
                        tQQSecurityOption userSecurityOption = db.tQQSecurityOptions.Where(e => e.AspNetUserId == updatedObj.Id).FirstOrDefault();
                        if (userSecurityOption == null)
                        {
                            throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                        }

                        // The password policy is overwritten from the model on every call, not
                        // only on reset; RequestChangePassword follows ResetDefaultPassword, so a
                        // call without a reset clears that flag.
                        userSecurityOption.RequiredLength = model.RequireLength;
                        userSecurityOption.RequireDigit = model.RequireDigit;
                        userSecurityOption.RequireLowerCase = model.RequireLowercase;
                        userSecurityOption.RequireUpperCase = model.RequireUppercase;
                        userSecurityOption.RequireNonLetterOrDigit = model.RequireNonLetterOrDigit;
                        userSecurityOption.RequestChangePassword = model.ResetDefaultPassword;

                        // Reset new password
                        if (model.ResetDefaultPassword)
                        {
                            // The mapping comes after the policy fields above are set, so the
                            // generated password follows the new policy rather than the stored
                            // one; moving these lines above them would generate against the old
                            // rules.
                            GetSecurityOptionViewModel securityOption = Mapper.Map<GetSecurityOptionViewModel>(userSecurityOption);
                            string generatedPassword = AccountController.GenerateRandomPassword(securityOption);
                            updatedObj.PasswordHash = UserManager.PasswordHasher.HashPassword(generatedPassword);
                            // DefaultPassword marks the account as holding a generated password,
                            // alongside RequestChangePassword set above.
                            updatedObj.DefaultPassword = true;

                            // Send email confirmation
                            EmailService emailService = new EmailService();
                            // The message goes to the email given in the request, which is the
                            // address about to be saved, and carries the request's user name and
                            // the generated password in HTML markup.
                            IdentityMessage messages = new IdentityMessage
                            {
                                Destination = model.Email,
                                Subject = "Reset Password Confirmation",
                                Body = "Dear " + model.OwnName + "," + "<br /><br />Below is your log in information:" + "<br />Username: <b>" + model.UserName + "</b>" + "<br />Password: <b>" + generatedPassword + "</b>" +
                                "<br /><br />This email is automatically generated by EQQ. Please do not reply to this email." +
                                "<br /><br />EQQ Support"
                            };

                            // The mail is sent before SaveChanges runs, so it goes out even though
                            // the database write comes afterwards.
                            bool isSendEmail = await emailService.SendEmailAsync(messages);
                            securityOption = null;
                            generatedPassword = null;
                            emailService = null;
                            messages = null;
                        }

                        // Update date, update last modified
                        if (model.ApplyPasswordExpiration)
                        {
                            // PasswordEffectiveDays changes only when ApplyPasswordExpiration is
                            // set; otherwise the stored value stays as it was.
                            userSecurityOption.PasswordEffectiveDays = model.PasswordEffectiveDays;
                        }
                        // Date keeps only the UTC calendar day, so an update at 14:30 UTC is
                        // stored as midnight of that day.
                        userSecurityOption.LastModifiedDate = DateTime.UtcNow.Date;

                        // These profile fields are copied unconditionally, so a null value in the
                        // request clears the stored one.
                        updatedObj.OwnName = model.OwnName;
                        updatedObj.Email = model.Email;
                        updatedObj.PhoneNumber = model.PhoneNumber;
                        // The entity is already tracked from the query, so Attach adds no second
                        // copy; setting the state to Modified marks every property as changed, so
                        // the whole user row is written.
                        db.tQQAspNetUsers.Attach(updatedObj);
                        db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                        // SaveChanges commits the staged user, role, database and option changes
                        // together; it returns the number of written entries, and with the user
                        // forced to Modified that count is at least one when the call succeeds.
                        bool isSuccess = db.SaveChanges() > 0;

                        // Log action
                        if (isSuccess)
                        {
                            // Only a successful save is logged, recording the acting user, the
                            // action name, a JSON object holding the target user name, and the
                            // client IP.
                            await AuditLoggerService.LogAdminActionAsync(currentUserId, "UpdateUser", Newtonsoft.Json.JsonConvert.SerializeObject(new { UserName = model.UserName }), this.LicenseHelperWrapper.GetClientIPAddress());
                        }

                        // Returns 200 with the save outcome wrapped in a boolean view model.
                        return Ok(new BooleanViewModel(isSuccess));
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    // Update in AspNetUsers table
                    using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
                    {
                        // The MySQL branch repeats the SQL Server steps in the same order against
                        // the lowercase entity sets, so a change to one branch generally has to be
                        // mirrored in the other.
                        var updatedObj = db.tqqaspnetusers.Where(s => s.Id == targetUserId).FirstOrDefault();
                        if (updatedObj == null)
                        {
                            throw new Exception(string.Format("{0} is not found.", "User"));
                        }

                        // Check email existence
                        if (updatedObj.Email != model.Email)
                        {
                            // As above, this duplicate-email check runs only when the address
                            // actually changes and ignores the target user's own row.
                            var userWithEmail = db.tqqaspnetusers.Where(s => s.Email == model.Email && s.Id != model.Id).FirstOrDefault();
                            if (userWithEmail != null)
                            {
                                throw new Exception(string.Format("Email '{0}' is already taken.", model.Email));
                            }
                            userWithEmail = null;
                        }

                        // Set new password for default users
                        if (Constants.DefaultUser.Contains(updatedObj.UserName))
                        {
                            if (!string.IsNullOrEmpty(model.AdminPassword))
                            {
                                string passwordInput = model.AdminPassword;
                                var validator = UserManager.PasswordValidator = SetNewPasswordValidator(updatedObj.Id);
                                // The validator is stored on UserManager here as well; a failure
                                // returns before SaveChanges, leaving the user unchanged.
                                var result = await validator.ValidateAsync(passwordInput);

                                if (!result.Succeeded)
                                {
                                    return GetErrorValidatePasswordResult(result);
                                }
                                else
                                {
                                    updatedObj.PasswordHash = UserManager.PasswordHasher.HashPassword(model.AdminPassword);
                                }

                                passwordInput = null;
                                result = null;
                            }
                        }

                        // Check only update lockout flag from true to false
                        if (updatedObj.LockoutEnabled && !model.LockoutEnabled)
                        {
                            // Check max accessibility users
                            var isExceedLimited = LicenseHelper.IsExceedActiveUser();
                            // The license limit is checked only when a locked account is being
                            // unlocked; exceeding it abandons the update.
                            if (isExceedLimited)
                                throw new Exception("Number of users is exceeded license limitation.");

                            updatedObj.LockoutEnabled = model.LockoutEnabled;
                        }
                        else
                        {
                            // Check target user is current logged in user.
                            if (updatedObj.Id.Equals(currentUserId) && model.LockoutEnabled)
                            {
                                // Any request carrying LockoutEnabled = true for the caller's own
                                // id is refused, whatever the account's current state.
                                throw new Exception("You cannot disable your current logged in user.");
                            }

                            updatedObj.LockoutEnabled = model.LockoutEnabled;
                        }

                        // Sync data for returning previous roles
                        // Update new roles for user
                        if (model.RoleIds != null)
                        {
                            List<string> prevRoleIds = db.tqqaspnetuserroles.Where(e => e.UserId == updatedObj.Id)
                            .Select(e => e.RoleId).ToList();

                            // Add new roles
                            foreach (string roleId in model.RoleIds)
                            {
                                if (!prevRoleIds.Contains(roleId))
                                {
                                    // A role without a template is skipped without being added or
                                    // reported; otherwise its flags are copied into the new row.
                                    var templateObj = db.tqqaspnetuserroletemplates.Where(e => e.RoleID == roleId).FirstOrDefault();
                                    if (templateObj != null)
                                    {
                                        tqqaspnetuserrole tableObj = new tqqaspnetuserrole();
                                        tableObj.RoleId = roleId;
                                        tableObj.UserId = model.Id;
                                        tableObj.UseQQ = templateObj.UseQQ;
                                        tableObj.ManageQQ = templateObj.ManageQQ;
                                        tableObj.ManageView = templateObj.ManageView;
                                        tableObj.SettingsAdmin = templateObj.SettingsAdmin;
                                        tableObj.SecurityAdmin = templateObj.SecurityAdmin;
                                        tableObj.UpdateAppData = templateObj.UpdateAppData;
                                        tableObj.ManageFunction = templateObj.ManageFunction;
                                        db.tqqaspnetuserroles.Add(tableObj);
                                        tableObj = null;
                                    }
                                    templateObj = null;
                                }
                            }

                            // Remove missing roles
                            var missingData = db.tqqaspnetuserroles
                                .Where(e => !model.RoleIds.Contains(e.RoleId) && e.UserId == model.Id).ToList();
                            // The removal reads from the database, so the rows staged above are
                            // untouched, and every role missing from RoleIds is deleted.
                            db.tqqaspnetuserroles.RemoveRange(missingData);
                            prevRoleIds = null;
                            missingData = null;
                        }

                        // Add new user - database
                        if (model.DatabaseIds != null)
                        {
                            List<int> prevDBs = db.tqquserdatabases
                            .Where(e => e.UserId == updatedObj.Id)
                            .Select(e => e.DatabaseId).ToList();

                            // Add new databases
                            foreach (int dbId in model.DatabaseIds)
                            {
                                if (!prevDBs.Contains(dbId))
                                {
                                    tqquserdatabase tableObj = new tqquserdatabase();
                                    tableObj.UserId = updatedObj.Id;
                                    tableObj.DatabaseId = dbId;
                                    db.tqquserdatabases.Add(tableObj);
                                    tableObj = null;
                                }
                            }

                            // Remove missing dbs
                            var missingData = db.tqquserdatabases
                                .Where(e => !model.DatabaseIds.Contains(e.DatabaseId) && e.UserId == updatedObj.Id).ToList();
                            // Deletes database assignments absent from DatabaseIds; a null list
                            // skips this whole block.
                            db.tqquserdatabases.RemoveRange(missingData);
                            prevDBs = null;
                            missingData = null;
                        }

                        tqqsecurityoption userSecurityOption = db.tqqsecurityoptions.Where(e => e.AspNetUserId == updatedObj.Id)
                            .FirstOrDefault();
                        // A user without a security option row cannot be updated; nothing has been
                        // saved at this point.
                        if (userSecurityOption == null)
                        {
                            throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                        }

                        userSecurityOption.RequiredLength = model.RequireLength;
                        userSecurityOption.RequireDigit = model.RequireDigit;
                        userSecurityOption.RequireLowerCase = model.RequireLowercase;
                        userSecurityOption.RequireUpperCase = model.RequireUppercase;
                        userSecurityOption.RequireNonLetterOrDigit = model.RequireNonLetterOrDigit;
                        userSecurityOption.RequestChangePassword = model.ResetDefaultPassword;

                        // Reset new password
                        if (model.ResetDefaultPassword)
                        {
                            // Mapping after the policy fields are set makes the generated password
                            // follow the new rules.
                            GetSecurityOptionViewModel securityOption = Mapper.Map<GetSecurityOptionViewModel>(userSecurityOption);
                            string generatedPassword = AccountController.GenerateRandomPassword(securityOption);
                            updatedObj.PasswordHash = UserManager.PasswordHasher.HashPassword(generatedPassword);
                            updatedObj.DefaultPassword = true;

                            // Send email confirmation
                            EmailService emailService = new EmailService();
                            IdentityMessage messages = new IdentityMessage
                            {
                                Destination = model.Email,
                                Subject = "Reset Password Confirmation",
                                Body = "Dear " + model.OwnName + "," + "<br /><br />Below is your log in information:" + "<br />Username: <b>" + model.UserName + "</b>" + "<br />Password: <b>" + generatedPassword + "</b>" +
                                "<br /><br />This email is automatically generated by EQQ. Please do not reply to this email." +
                                "<br /><br />EQQ Support"
                            };

                            // As in the SQL Server branch, the email is sent before the database
                            // write.
                            bool isSendEmail = await emailService.SendEmailAsync(messages);
                            securityOption = null;
                            generatedPassword = null;
                            emailService = null;
                            messages = null;
                        }

                        // Update date, update last modified
                        if (model.ApplyPasswordExpiration)
                        {
                            userSecurityOption.PasswordEffectiveDays = model.PasswordEffectiveDays;
                        }
                        userSecurityOption.LastModifiedDate = DateTime.UtcNow.Date;

                        updatedObj.OwnName = model.OwnName;
                        updatedObj.Email = model.Email;
                        updatedObj.PhoneNumber = model.PhoneNumber;
                        db.tqqaspnetusers.Attach(updatedObj);
                        db.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                        // All staged changes are written in this one call; with the user forced to
                        // Modified, a successful call counts at least one entry.
                        bool isSuccess = db.SaveChanges() > 0;

                        // Log action
                        if (isSuccess)
                        {
                            // The admin action is logged only when the save reports written
                            // entries.
                            await AuditLoggerService.LogAdminActionAsync(currentUserId, "UpdateUser", Newtonsoft.Json.JsonConvert.SerializeObject(new { UserName = model.UserName }), this.LicenseHelperWrapper.GetClientIPAddress());
                        }

                        return Ok(new BooleanViewModel(isSuccess));
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    // PostgreSQL work is delegated entirely; the caller id, the target id and this
                    // controller's UserManager are passed in.
                    UpdateUserPostgreSQLResult updateUserPostgreSQLResult =
                    await AccountPostgreSQL.UpdateUserPostgreSQL(model, currentUserId, targetUserId, UserManager);

                    // A non-null, failed PasswordResult maps to the same validation error response
                    // the other branches return; a null PasswordResult skips this check.
                    if (updateUserPostgreSQLResult.PasswordResult != null && !updateUserPostgreSQLResult.PasswordResult.Succeeded)
                    {
                        return GetErrorValidatePasswordResult(updateUserPostgreSQLResult.PasswordResult);
                    }

                    // Unlike the other branches, this log entry is written without checking a save
                    // count, and the helper's Result is returned as is.
                    await AuditLoggerService.LogAdminActionAsync(currentUserId, "UpdateUser", JsonConvert.SerializeObject(new { UserName = model.UserName }), this.LicenseHelperWrapper.GetClientIPAddress());
                    return Ok(updateUserPostgreSQLResult.Result);
                }
                else
                {
                    // An unrecognised engine setting gets a 404 through a returned response rather
                    // than a thrown one, so it does not pass through the catch.
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
                }
            }
            catch (Exception ex)
            {
                // Joins the messages of the exception and its inner exceptions with the given
                // separator into one string.
                String responseMessage = Utility.GetAllMessages(ex, "\r\nInnerException:");

                // Every failure thrown in the try, from permission denial to a duplicate email,
                // reaches the client as a 404 with those messages, and the original exception is
                // attached to the response.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, responseMessage, ex));
            }
        }
    }
}
