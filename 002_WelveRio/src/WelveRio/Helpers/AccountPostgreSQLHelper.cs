/*
 * Implements the account and security-administration operations against the PostgreSQL data
 * context: login and token issuing, role-level lookup, user and user-role listing and editing,
 * user creation and deletion, password resets, and email one-time-code checks. Nearly every public
 * method opens its own PostgreSQLEQQueryEntities context, reads or changes entities, and disposes
 * the context before returning, so no database state is shared between calls. ASP.NET Identity's
 * ApplicationUserManager is passed in where password hashing, validation or security stamps are
 * needed. The helper region at the end is shared by the public methods:
 * CalculatorExpirePasswordDay turns stored expiration settings into remaining days,
 * GenerateRandomPassword builds temporary passwords, and SetNewPasswordValidator builds a per-user
 * validator.
 */
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.Owin.Infrastructure;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using WelveRio.Models.Repository;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using WelveRio.Models.ModelContexts.Identity;
using Newtonsoft.Json;

namespace WelveRio.Helpers
{
    /// <summary>
    /// Holds no database state between calls; the only fields are the two lazily read service
    /// wrappers used for audit logging and for reading the caller's IP address.
    /// </summary>
    public class AccountPostgreSQLHelper
    {
        /// <summary>
        /// Backing field for AuditLoggerService; nothing in this class assigns it except the
        /// private setter.
        /// </summary>
        private AuditLoggerService _auditLoggerService;
        private LicenseHelperWrapper _licenseHelperWrapper;

        /// <summary>
        /// Used after successful administrative writes to record who did what; the logging call is
        /// awaited, so a failing logger surfaces as an exception after the data change has already
        /// been saved.
        /// </summary>
        public AuditLoggerService AuditLoggerService
        {
            // When the backing field is null, each read builds a new service with three fresh
            // database contexts and does not store it, so repeated reads in one method create
            // separate instances.
            get => _auditLoggerService ?? new AuditLoggerService(new AuditLoggerStrategyFactory(new SQLServerEQQDbContext(), new MySQLEQQDbContext(), new PostgreSQLEQQDbContext()));
            private set => _auditLoggerService = value;
        }

        /// <summary>
        /// Supplies GetClientIPAddress for the audit log entries written by the update, create and
        /// delete methods.
        /// </summary>
        public LicenseHelperWrapper LicenseHelperWrapper
        {
            // Like AuditLoggerService, a null backing field means every read returns a newly
            // constructed wrapper that is not cached.
            get => _licenseHelperWrapper ?? new LicenseHelperWrapper();
            private set => _licenseHelperWrapper = value;
        }

        /// <summary>
        /// Checks the user in a fixed order (known user name, not locked out, has access to an
        /// active requested database, password matches), then issues a bearer token and cookies,
        /// fills the result with profile, role levels and password state, and records a
        /// login-history row. Lockout and database-access failures throw their own messages, while
        /// an unknown user name and a wrong password both reach the same final "Username or
        /// password is not correct" exception.
        /// </summary>
        public async Task<LoginResultViewModel> LoginPostgreSQL(LoginBindingModel model, ApplicationUserManager UserManager, IAuthenticationManager authentication)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                // The user is found through the Identity user manager, while every later query
                // goes through the separate Entity Framework context opened above.
                var user = await UserManager.FindByNameAsync(model.UserName);
                if (user != null)
                {
                    // LockoutEnabled is treated here as the account being deactivated, not as a
                    // timed lockout; UpdateUserPostgreSQL sets it when an administrator disables a
                    // user.
                    if (user.LockoutEnabled)
                    {
                        throw new InvalidOperationException(@"User is not active and not allow to login. Please ask your administrator.");
                    }

                    // Include loads the database entity with the link row so IsActive and
                    // ServerInstance can be read later without another query; a missing link and a
                    // link to an inactive database are rejected with the same message.
                    var userDatabase = context.tQQUserDatabases.Include("tQQDatabase").Where(s => s.UserId == user.Id && s.DatabaseId == model.DatabaseId).FirstOrDefault<tQQUserDatabase>();
                    if (userDatabase == null || !userDatabase.tQQDatabase.IsActive)
                        throw new InvalidOperationException(@"You don't have permission to log in on the database you selected.");

                    // Both Success and SuccessRehashNeeded count as a valid password; the hash is
                    // not upgraded here.
                    PasswordVerificationResult verify = UserManager.PasswordHasher.VerifyHashedPassword(user.PasswordHash, model.Password);
                    if (verify == PasswordVerificationResult.Success || verify == PasswordVerificationResult.SuccessRehashNeeded)
                    {
                        DateTimeOffset currentUtc = new SystemClock().UtcNow;
                        // Token lifetime in minutes starts from the application setting and is
                        // replaced by the first control row's ExpireTime when that row exists and
                        // has a value; the same rule is repeated in RefreshUserTokenPostgreSQL, so
                        // a change here likely belongs there too.
                        double expiredTokenAtSetting = Properties.Settings.Default.DefaultExpireTime;
                        var setting = context.tQQControls.FirstOrDefault();
                        if (setting != null)
                        {
                            var entitySetting = Mapper.Map<GetSettingControlViewModel>(setting);
                            if (entitySetting.ExpireTime.HasValue)
                            {
                                expiredTokenAtSetting = entitySetting.ExpireTime.Value;
                            }
                        }
                        // With ExpireTime 30 and currentUtc at 10:00, expiredTokenAt is 10:30 and
                        // ExpiresIn below becomes 1800 seconds.
                        DateTimeOffset expiredTokenAt = currentUtc.AddMinutes(expiredTokenAtSetting);

                        // Clears any external-login cookie before the application identities are
                        // issued.
                        authentication.SignOut(DefaultAuthenticationTypes.ExternalCookie);

                        // Two identities are built from the same user: the OAuth one goes into the
                        // bearer ticket, the cookie one is signed in alongside it.
                        ClaimsIdentity userIdentName = await user.GenerateUserIdentityAsync(UserManager, OAuthDefaults.AuthenticationType);
                        ClaimsIdentity appCookieIdentity = await user.GenerateUserIdentityAsync(UserManager, DefaultAuthenticationTypes.ApplicationCookie);
                        AuthenticationProperties properties = Providers.ApplicationOAuthProvider.CreateProperties(user.UserName);
                        AuthenticationTicket ticket = new AuthenticationTicket(userIdentName, properties);
                        ticket.Properties.IssuedUtc = currentUtc;
                        ticket.Properties.ExpiresUtc = expiredTokenAt;
                        // The token is protected with the same format the bearer middleware is
                        // configured with at startup, so that middleware can later unprotect it;
                        // IssuedUtc and ExpiresUtc must be set on the ticket before this call to
                        // be carried in the token.
                        var accessToken = Startup.OAuthBearerOptions.AccessTokenFormat.Protect(ticket);
                        authentication.SignIn(properties, userIdentName, appCookieIdentity);

                        var result = new LoginResultViewModel
                        {
                            UserId = user.Id,
                            Email = user.Email,
                            OwnName = user.OwnName,
                            PhoneNumber = user.PhoneNumber,
                            Token = accessToken,
                            TokenType = "Bearer",
                            Issued = ticket.Properties.IssuedUtc.Value.DateTime,
                            Username = user.UserName,
                            Expires = ticket.Properties.ExpiresUtc.Value.DateTime,
                            ExpiresIn = (int)(ticket.Properties.ExpiresUtc.Value - ticket.Properties.IssuedUtc.Value).TotalSeconds
                        };
                        // ExpiresTick is the expiry time as milliseconds since the Unix epoch; for
                        // example an expiry one day after the epoch gives 86,400,000. SystemClock
                        // returns a zero offset, so the offset's ticks are UTC ticks.
                        var timeSpan = new DateTime(1970, 1, 1);
                        var duration = new TimeSpan(ticket.Properties.ExpiresUtc.Value.Ticks - timeSpan.Ticks);
                        result.ExpiresTick = duration.TotalMilliseconds;

                        // Each permission level is the highest value across all of the user's role
                        // rows, and 0 when the user has no roles; for example role rows with
                        // ManageQQ 1 and 2 give ManageQQ 2. GetMyRoleLevelSetPostgreSQL applies
                        // the same rule.
                        var roles = context.tQQAspNetUserRoles.Where(s => s.UserId == user.Id).ToList();
                        result.Roles = new EQQUserRoleLevel();
                        result.Roles.ManageQQ = roles.Count > 0 ? roles.Max(s => s.ManageQQ) : (short)0;
                        result.Roles.ManageView = roles.Count > 0 ? roles.Max(s => s.ManageView) : (short)0;
                        result.Roles.SecurityAdmin = roles.Count > 0 ? roles.Max(s => s.SecurityAdmin) : (short)0;
                        result.Roles.SettingsAdmin = roles.Count > 0 ? roles.Max(s => s.SettingsAdmin) : (short)0;
                        result.Roles.UseQQ = roles.Count > 0 ? roles.Max(s => s.UseQQ) : (short)0;
                        result.Roles.UpdateAppData = roles.Count > 0 ? roles.Max(s => s.UpdateAppData) : (short)0;
                        result.Roles.ManageFunction = roles.Count > 0 ? roles.Max(s => s.ManageFunction) : (short)0;

                        // Return display name of current logged in user
                        string OwnName = user.OwnName ?? "";
                        if (OwnName.Trim() == "")
                        {
                            // With no own name set, the display name becomes the text before the
                            // first "@" in the user name, or the whole user name if it has no "@";
                            // empty segments are dropped, so a leading "@" makes the segment after
                            // it the result.
                            OwnName = user.UserName.Split(new[] { "@" }, StringSplitOptions.RemoveEmptyEntries)[0];
                        }
                        result.DisplayName = OwnName;
                        result.UsingDatabaseId = userDatabase.DatabaseId;
                        result.UsingServerInstance = userDatabase.tQQDatabase.ServerInstance;
                        result.IsDefaultPassword = user.DefaultPassword;
                        // The password is reported as expired when remaining days come out as 0;
                        // that includes the case where the user has no security option row,
                        // because calExpireDay then stays 0. A value of -1 from the helper means
                        // expiration does not apply and is not treated as expired.
                        var securityOption = context.tQQSecurityOptions.FirstOrDefault(a => a.AspNetUserId.Equals(user.Id));
                        int calExpireDay = 0;
                        if (securityOption != null)
                        {
                            calExpireDay = this.CalculatorExpirePasswordDay(securityOption.PasswordEffectiveDays, securityOption.PasswordCreatedDate, securityOption.LastModifiedDate);
                        }
                        result.IsExpiredPassword = calExpireDay == 0;

                        //Log Login History
                        var faillogin = new tQQLoginHistory()
                        {
                            UserId = user.Id,
                            IPAddress = model.IPAddress,
                            DatabaseId = model.DatabaseId,
                            LoginDate = DateTime.Now
                        };
                        context.tQQLoginHistories.Add(faillogin);
                        // The history row is saved before returning; a failure here throws after
                        // cookies have already been signed in.
                        context.SaveChanges();

                        return await Task.FromResult(result);
                    }

                    // A wrong password drops out of the user block and reaches the same exception
                    // as an unknown user name.
                    userDatabase = null;
                }

                throw new InvalidOperationException(@"Username or password is not correct");
            }
        }

        /// <summary>
        /// Computes the same token lifetime as LoginPostgreSQL for a caller-supplied issue time:
        /// expiredTokenAtSetting receives the lifetime in minutes (setting default, overridden by
        /// the first control row's ExpireTime), and expiredTokenAt is currentUtc plus that many
        /// minutes.
        /// </summary>
        public void RefreshUserTokenPostgreSQL(DateTimeOffset currentUtc, out double expiredTokenAtSetting, out DateTimeOffset expiredTokenAt)
        {
            // Both out parameters are assigned before the context is opened, as C# requires every
            // out value to be set on all paths.
            expiredTokenAt = default(DateTimeOffset);
            expiredTokenAtSetting = Properties.Settings.Default.DefaultExpireTime;
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var setting = context.tQQControls.FirstOrDefault();
                if (setting != null)
                {
                    var entitySetting = Mapper.Map<GetSettingControlViewModel>(setting);
                    if (entitySetting.ExpireTime.HasValue)
                    {
                        expiredTokenAtSetting = entitySetting.ExpireTime.Value;
                    }
                }
                expiredTokenAt = currentUtc.AddMinutes(expiredTokenAtSetting);
            }
        }

        /// <summary>
        /// Returns, per permission, the maximum level found across all of the user's role rows,
        /// with 0 for every permission when the user has no roles; an unknown user id therefore
        /// yields all zeros instead of an error.
        /// </summary>
        public EQQUserRoleLevel GetMyRoleLevelSetPostgreSQL(string userId)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var roles = context.tQQAspNetUserRoles.Where(s => s.UserId == userId).ToList();
                var roleLevel = new EQQUserRoleLevel();
                roleLevel.ManageQQ = roles.Count > 0 ? roles.Max(s => s.ManageQQ) : (short)0;
                roleLevel.ManageView = roles.Count > 0 ? roles.Max(s => s.ManageView) : (short)0;
                roleLevel.SecurityAdmin = roles.Count > 0 ? roles.Max(s => s.SecurityAdmin) : (short)0;
                roleLevel.SettingsAdmin = roles.Count > 0 ? roles.Max(s => s.SettingsAdmin) : (short)0;
                roleLevel.UseQQ = roles.Count > 0 ? roles.Max(s => s.UseQQ) : (short)0;
                roleLevel.UpdateAppData = roles.Count > 0 ? roles.Max(s => s.UpdateAppData) : (short)0;
                roleLevel.ManageFunction = roles.Count > 0 ? roles.Max(s => s.ManageFunction) : (short)0;
                return roleLevel;
            }
        }

        /// <summary>
        /// Does not touch the password hash itself; it marks the password as no longer the default
        /// and restarts the expiration clock, and is meant to run after the password has been
        /// changed elsewhere. It throws if the user or its security option row is missing, and
        /// returns whether any row was saved.
        /// </summary>
        public bool ChangePasswordPostgreSQL(string userId)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var user = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User"));
                }
                user.DefaultPassword = false;
                // The entity is already tracked by this context, so Attach leaves it as is and
                // setting the state to Modified makes every column of the row be written.
                context.tQQAspNetUsers.Attach(user);
                context.Entry(user).State = EntityState.Modified;

                var securityOption = context.tQQSecurityOptions.Where(e => e.AspNetUserId == user.Id).FirstOrDefault();
                if (securityOption == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                }
                // Resetting PasswordCreatedDate to today restarts the count in
                // CalculatorExpirePasswordDay, which subtracts elapsed days from
                // PasswordEffectiveDays.
                securityOption.PasswordCreatedDate = DateTime.UtcNow.Date;
                securityOption.LastModifiedDate = DateTime.UtcNow.Date;
                securityOption.RequestChangePassword = false;
                // A stored value of 0 would make CalculatorExpirePasswordDay report 0 remaining
                // days, which login treats as expired, so 0 is replaced with 90 days; -1 (no
                // expiration) is left alone.
                if (securityOption.PasswordEffectiveDays == 0)
                {
                    securityOption.PasswordEffectiveDays = 90;
                }
                context.tQQSecurityOptions.Attach(securityOption);
                context.Entry(securityOption).State = EntityState.Modified;
                return context.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Filters in the database, then loads every matching user, maps and enriches each with
        /// extra queries, and only then sorts and pages in memory. TotalItems is the filtered count
        /// before paging, and the per-user lookups cost three queries per matching row, not per
        /// page row.
        /// </summary>
        public GetSecurityUsersViewModel GetUsersPostgreSQL(QueryModel model)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                IQueryable<tQQAspNetUser> query = context.tQQAspNetUsers.OrderBy(s => s.UserName).AsQueryable();

                // Each non-empty filter is turned into a dynamic LINQ condition string for the
                // user entity, and the conditions are combined with AND; filters with an empty
                // value are ignored, and no filter at all returns every user.
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> whereStr = new List<string>();
                    foreach (var item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            var str = Utility.GetWhereConditionString(typeof(tQQAspNetUser), item.FieldName, item.FilterValue);
                            whereStr.Add(str);
                        }
                    }
                    if (whereStr.Count > 0)
                    {
                        if (whereStr.Count > 1)
                        {
                            var query2 = string.Join(" AND ", whereStr);
                            query = query.Where(query2);
                        }
                        else
                        {
                            query = query.Where(whereStr[0]);
                        }
                    }
                }
                // Counted after filtering but before paging, so it reflects all matching users.
                var totalItems = query.Count();
                var lstData = new List<GetSecurityUserViewModel>();
                var listEntry = query.ToList();
                foreach (var entry in listEntry)
                {
                    lstData.Add(Mapper.Map<GetSecurityUserViewModel>(entry));
                }

                foreach (var obj in lstData)
                {
                    var dbContext = context.tQQSecurityOptions.FirstOrDefault(s => s.AspNetUserId == obj.Id);
                    if (dbContext != null)
                    {
                        // Replaces the stored effective-days value on the mapped security option
                        // with the remaining days from CalculatorExpirePasswordDay, so callers see
                        // days left (0 when expired, -1 when expiration does not apply), not the
                        // configured length.
                        obj.SecurityOptions.FirstOrDefault().PasswordEffectiveDays = CalculatorExpirePasswordDay(dbContext.PasswordEffectiveDays, dbContext.PasswordCreatedDate, dbContext.LastModifiedDate);
                    }

                    var userdDatabases = context.tQQUserDatabases.Where(s => s.UserId == obj.Id).ToList();
                    foreach (var db in userdDatabases)
                    {
                        // db.tQQDatabase is read through the navigation property after the link
                        // rows are loaded without Include.
                        obj.Databases.Add(Mapper.Map<GetDatabaseViewModel>(db.tQQDatabase));
                    }

                    var userRoleEntry = context.tQQAspNetUserRoles.Where(s => s.UserId == obj.Id).ToList();
                    foreach (var userRole in userRoleEntry)
                    {
                        var securityRole = Mapper.Map<GetSecurityRoleViewModel>(userRole.tQQAspNetRole);
                        // Role permission levels are stored as shorts and narrowed to bytes for
                        // the view model; values above 255 would wrap.
                        securityRole.UseQQ = (byte)userRole.UseQQ;
                        securityRole.ManageQQ = (byte)userRole.ManageQQ;
                        securityRole.ManageView = (byte)userRole.ManageView;
                        securityRole.SettingsAdmin = (byte)userRole.SettingsAdmin;
                        securityRole.SecurityAdmin = (byte)userRole.SecurityAdmin;
                        securityRole.UpdateAppData = (byte)userRole.UpdateAppData;
                        securityRole.ManageFunction = (byte)userRole.ManageFunction;
                        obj.SecurityRoles.Add(securityRole);
                    }

                    // Marks accounts listed in Constants.DefaultUser, which other methods refuse
                    // to delete or whose permissions they refuse to change.
                    obj.IsDefault = Constants.DefaultUser.Contains(obj.UserName);
                }

                if (model.Order != null)
                {
                    // The order string is "FieldName Type" fed to dynamic LINQ over the view
                    // model, so the field must be a property of GetSecurityUserViewModel and Type
                    // a direction such as asc or desc; without an order, users are sorted by user
                    // name.
                    lstData = lstData.AsQueryable().OrderBy(model.Order.FieldName + " " + model.Order.Type).ToList();
                }
                else
                {
                    lstData = lstData.OrderBy(s => s.UserName).ToList();
                }

                // Page is 1-based: Page 3 with Count 10 skips 20 items and takes 10; a page past
                // the end returns an empty list while TotalItems stays the full count.
                lstData = lstData.Skip((model.Page - 1) * model.Count).Take(model.Count).ToList();

                return new GetSecurityUsersViewModel()
                {
                    Data = lstData,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Loads every user with security options, linked databases and roles in one eager query,
        /// then maps them in memory; paging fields report one page holding all users.
        /// </summary>
        public GetSecurityUsersViewModel GetAllUsersPostgreSQL()
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                // AsEnumerable switches to in-memory evaluation so the mapper and
                // CalculatorExpirePasswordDay, which cannot be translated to SQL, run on already
                // loaded entities.
                var lstData = context.tQQAspNetUsers.Include(s => s.tQQSecurityOptions).Include(e => e.tQQUserDatabases.Select(udb => udb.tQQDatabase)).Include(e => e.tQQAspNetUserRoles.Select(ur => ur.tQQAspNetRole)).OrderBy(s => s.UserName).AsEnumerable()
                    .Select(f =>
                    {
                        var obj = Mapper.Map<GetSecurityUserViewModel>(f);

                        if (f.tQQSecurityOptions.FirstOrDefault() != null)
                        {
                            var dbContext = f.tQQSecurityOptions.FirstOrDefault();
                            // Same remaining-days replacement as in GetUsersPostgreSQL, using the
                            // first loaded security option of the user.
                            obj.SecurityOptions.FirstOrDefault().PasswordEffectiveDays = CalculatorExpirePasswordDay(dbContext.PasswordEffectiveDays, dbContext.PasswordCreatedDate, dbContext.LastModifiedDate);
                        }

                        // Unlike the paged listing, these assignments replace the mapped
                        // collections instead of adding to them.
                        obj.Databases = f.tQQUserDatabases.AsEnumerable().Select(udb => Mapper.Map<GetDatabaseViewModel>(udb.tQQDatabase)).ToList();

                        obj.SecurityRoles = f.tQQAspNetUserRoles.AsEnumerable().Select(ur =>
                        {
                            var securityRole = Mapper.Map<GetSecurityRoleViewModel>(ur.tQQAspNetRole);
                            securityRole.UseQQ = (byte)ur.UseQQ;
                            securityRole.ManageQQ = (byte)ur.ManageQQ;
                            securityRole.ManageView = (byte)ur.ManageView;
                            securityRole.SettingsAdmin = (byte)ur.SettingsAdmin;
                            securityRole.SecurityAdmin = (byte)ur.SecurityAdmin;
                            securityRole.UpdateAppData = (byte)ur.UpdateAppData;
                            securityRole.ManageFunction = (byte)ur.ManageFunction;
                            return securityRole;
                        }).ToList();

                        obj.IsDefault = Constants.DefaultUser.Contains(f.UserName);
                        return obj;
                    }
                ).ToList();

                return new GetSecurityUsersViewModel()
                {
                    Data = lstData,
                    ItemPerPage = lstData.Count(),
                    TotalItems = lstData.Count(),
                    CurrentPage = 1
                };
            }
        }

        /// <summary>
        /// Generates an Identity reset token for the given user and uses it straight away to set
        /// the password to the configured default, or to a built-in literal when no
        /// default-password setting row exists. Only the reset result's success flag is returned;
        /// errors from Identity are not passed on.
        /// </summary>
        public async Task<BooleanViewModel> ResetPasswordDefaultPostgreSQL(ApplicationUserManager applicationUser, ResetPasswordDefaultBindingModel model)
        {
            using (var context = new PostgreSQLEQQueryEntities())
            {
                var resetToken = await applicationUser.GeneratePasswordResetTokenAsync(model.UserId);
                var defaultPasswordSetting = context.tQQDefaultPasswordSettings.FirstOrDefault();
                var defaultPwd = defaultPasswordSetting != null ? defaultPasswordSetting.PasswordDefault : "QuickQuery@123";
                var passwordChangeResult = await applicationUser.ResetPasswordAsync(model.UserId, resetToken, defaultPwd);
                return new BooleanViewModel(passwordChangeResult.Succeeded);
            }
        }

        /// <summary>
        /// Builds a single user's detail the same way as one row of GetUsersPostgreSQL, adding the
        /// ApplyPasswordExpiration flag; throws when the id matches no user.
        /// </summary>
        public GetSecurityUserViewModel GetUserPostgreSQL(string key)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var obj = context.tQQAspNetUsers.Where(e => e.Id == key).FirstOrDefault();
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User"));
                }
                var result = Mapper.Map<GetSecurityUserViewModel>(obj);

                var dbContext = context.tQQSecurityOptions.FirstOrDefault(s => s.AspNetUserId == obj.Id);
                if (dbContext != null)
                {
                    // After this line the mapped effective-days value holds remaining days, which
                    // is what the -1 test further down reads.
                    result.SecurityOptions.FirstOrDefault().PasswordEffectiveDays = CalculatorExpirePasswordDay(dbContext.PasswordEffectiveDays, dbContext.PasswordCreatedDate, dbContext.LastModifiedDate);
                }

                var userDatabases = context.tQQUserDatabases.Where(s => s.UserId == obj.Id).ToList();
                foreach (var db in userDatabases)
                {
                    result.Databases.Add(Mapper.Map<GetDatabaseViewModel>(db.tQQDatabase));
                }

                var userRoles = context.tQQAspNetUserRoles.Where(s => s.UserId == obj.Id).ToList();
                foreach (var userRole in userRoles)
                {
                    var securityRole = Mapper.Map<GetSecurityRoleViewModel>(userRole.tQQAspNetRole);
                    securityRole.UseQQ = (byte)userRole.UseQQ;
                    securityRole.ManageQQ = (byte)userRole.ManageQQ;
                    securityRole.ManageView = (byte)userRole.ManageView;
                    securityRole.SettingsAdmin = (byte)userRole.SettingsAdmin;
                    securityRole.SecurityAdmin = (byte)userRole.SecurityAdmin;
                    securityRole.UpdateAppData = (byte)userRole.UpdateAppData;
                    securityRole.ManageFunction = (byte)userRole.ManageFunction;
                    result.SecurityRoles.Add(securityRole);
                }

                // -1 is the marker stored by CreateUserPostgreSQL when expiration is off, and
                // CalculatorExpirePasswordDay passes it through unchanged, so it maps to
                // ApplyPasswordExpiration false; any other value, including 0 for an expired
                // password, maps to true. Without a security option the flag keeps its default.
                if (result.SecurityOptions.FirstOrDefault() != null)
                {
                    var passwordEffectiveDays = result.SecurityOptions.FirstOrDefault().PasswordEffectiveDays;

                    if (passwordEffectiveDays == -1)
                    {
                        result.ApplyPasswordExpiration = false;
                    }
                    else
                    {
                        result.ApplyPasswordExpiration = true;
                    }
                }

                result.IsDefault = Constants.DefaultUser.Contains(obj.UserName);
                return result;
            }
        }

        /// <summary>
        /// Looks a role up by name and then by the id found; when no role has that name, roleId is
        /// null, the second query matches nothing and the "Role is not found" exception is thrown.
        /// </summary>
        public GetRoleViewModel GetRolePostgreSQL(string role)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var roleId = context.tQQAspNetRoles.Where(x => x.Name.Equals(role.ToString())).FirstOrDefault()?.Id;
                var obj = context.tQQAspNetRoles.Where(s => s.Id == roleId).FirstOrDefault();
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Role"));
                }
                var result = Mapper.Map<GetRoleViewModel>(obj);
                return result;
            }
        }

        /// <summary>
        /// Returns the permission levels of one user-role link together with the user and role
        /// names, throwing when the pair does not exist.
        /// </summary>
        public GetUserRoleViewModel GetUserRolePostgreSQL(string userId, string roleId)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var obj = context.tQQAspNetUserRoles.Include(e => e.tQQAspNetUser).Include(e => e.tQQAspNetRole).Where(e => e.UserId == userId && e.RoleId == roleId).FirstOrDefault();
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "UserRole"));
                }
                var result = new GetUserRoleViewModel()
                {
                    UseQQ = (byte)obj.UseQQ,
                    ManageQQ = (byte)obj.ManageQQ,
                    ManageView = (byte)obj.ManageView,
                    SettingsAdmin = (byte)obj.SettingsAdmin,
                    SecurityAdmin = (byte)obj.SecurityAdmin,
                    UpdateAppData = (byte)obj.UpdateAppData,
                    ManageFunction = (byte)obj.ManageFunction,
                    tQQAspNetUser = new UserInfoCore()
                    {
                        Id = obj.tQQAspNetUser.Id,
                        UserName = obj.tQQAspNetUser.UserName
                    },
                    tQQAspNetRole = new GetSecurityRoleViewModel()
                    {
                        Id = obj.tQQAspNetRole.Id,
                        Name = obj.tQQAspNetRole.Name
                    },
                    IsDefault = Constants.DefaultUser.Contains(obj.tQQAspNetUser.UserName)
                };
                return result;
            }
        }

        /// <summary>
        /// Unlike GetUsersPostgreSQL, ordering, filtering, counting and paging all run in the
        /// database, and the projection is done in the query. The ordering is applied before the
        /// filters are added, which dynamic LINQ allows because Where keeps the existing order.
        /// </summary>
        public GetUserRolesViewModel GetUserRolesPostgreSQL(QueryModel model)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                IQueryable<tQQAspNetUserRole> query = context.tQQAspNetUserRoles.Include(e => e.tQQAspNetUser).Include(e => e.tQQAspNetRole).AsQueryable();

                if (model.Order != null)
                {
                    // The dynamic order string is resolved against the user-role entity, so
                    // FieldName must be one of its properties or a navigation path.
                    query = query.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    query = query.OrderBy(s => s.tQQAspNetUser.UserName);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> whereStr = new List<string>();
                    string userNameWhereStr = string.Empty, roleWhereStr = string.Empty;
                    foreach (var item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            // UserName and RoleName are not columns of the user-role entity, so
                            // they are kept apart and applied below as substring matches through
                            // the user and role navigations; every other field becomes a dynamic
                            // condition string.
                            if (item.FieldName.Equals(@"UserName"))
                            {
                                userNameWhereStr = item.FilterValue;
                            }
                            else if (item.FieldName.Equals(@"RoleName"))
                            {
                                roleWhereStr = item.FilterValue;
                            }
                            else
                            {
                                var str = Utility.GetWhereConditionString(typeof(tQQAspNetUserRole), item.FieldName, item.FilterValue);
                                whereStr.Add(str);
                            }
                        }
                    }
                    if (whereStr.Count > 0)
                    {
                        if (whereStr.Count > 1)
                        {
                            var query2 = string.Join(" AND ", whereStr);
                            query = query.Where(query2);
                        }
                        else
                        {
                            query = query.Where(whereStr[0]);
                        }
                    }

                    // Contains becomes a substring match in SQL, so "adm" also matches longer
                    // names containing it.
                    if (!string.IsNullOrEmpty(userNameWhereStr))
                    {
                        query = query.Where(a => a.tQQAspNetUser.UserName.Contains(userNameWhereStr));
                    }
                    if (!string.IsNullOrEmpty(roleWhereStr))
                    {
                        query = query.Where(a => a.tQQAspNetRole.Name.Contains(roleWhereStr));
                    }
                }
                // Counted after all filters and before Skip and Take, so it is the total number of
                // matching links.
                int totalItems = query.Count();

                // Same 1-based paging as elsewhere: Page 2 with Count 25 skips 25 and takes 25.
                query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);

                var lstData = query.Select(obj => new GetUserRoleViewModel()
                {
                    UseQQ = (byte)obj.UseQQ,
                    ManageQQ = (byte)obj.ManageQQ,
                    ManageView = (byte)obj.ManageView,
                    SettingsAdmin = (byte)obj.SettingsAdmin,
                    SecurityAdmin = (byte)obj.SecurityAdmin,
                    UpdateAppData = (byte)obj.UpdateAppData,
                    ManageFunction = (byte)obj.ManageFunction,
                    tQQAspNetUser = new UserInfoCore()
                    {
                        Id = obj.tQQAspNetUser.Id,
                        UserName = obj.tQQAspNetUser.UserName
                    },
                    tQQAspNetRole = new GetSecurityRoleViewModel()
                    {
                        Id = obj.tQQAspNetRole.Id,
                        Name = obj.tQQAspNetRole.Name
                    },
                    IsDefault = Constants.DefaultUser.Contains(obj.tQQAspNetUser.UserName)
                }
                ).ToList();

                return new GetUserRolesViewModel()
                {
                    Data = lstData,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Returns every user-role link with permissions and names, reported as a single page whose
        /// size equals the total.
        /// </summary>
        public GetUserRolesViewModel GetAllUserRolesPostgreSQL()
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var lstData = context.tQQAspNetUserRoles.Include(e => e.tQQAspNetUser).Include(e => e.tQQAspNetRole).Select(obj => new GetUserRoleViewModel()
                {
                    UseQQ = (byte)obj.UseQQ,
                    ManageQQ = (byte)obj.ManageQQ,
                    ManageView = (byte)obj.ManageView,
                    SettingsAdmin = (byte)obj.SettingsAdmin,
                    SecurityAdmin = (byte)obj.SecurityAdmin,
                    UpdateAppData = (byte)obj.UpdateAppData,
                    ManageFunction = (byte)obj.ManageFunction,
                    tQQAspNetUser = new UserInfoCore()
                    {
                        Id = obj.tQQAspNetUser.Id,
                        UserName = obj.tQQAspNetUser.UserName
                    },
                    tQQAspNetRole = new GetSecurityRoleViewModel()
                    {
                        Id = obj.tQQAspNetRole.Id,
                        Name = obj.tQQAspNetRole.Name
                    },
                    IsDefault = Constants.DefaultUser.Contains(obj.tQQAspNetUser.UserName)
                }
                ).ToList();

                return new GetUserRolesViewModel()
                {
                    Data = lstData,
                    ItemPerPage = lstData.Count(),
                    TotalItems = lstData.Count(),
                    CurrentPage = 1
                };
            }
        }

        /// <summary>
        /// Overwrites all seven permission levels of one user-role link with the submitted values
        /// and writes an audit entry when the save changed a row. It throws when the link does not
        /// exist or belongs to an account in Constants.DefaultUser.
        /// </summary>
        public async Task<BooleanViewModel> UpdateUserRolePostgreSQL(UpdateUserRoleBindingModel model)
        {
            // The acting user's id is read from the current HTTP request, so this method needs a
            // live HttpContext and fails outside a request.
            var userId = HttpContext.Current.User.Identity.GetUserId();

            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var updateObj = context.tQQAspNetUserRoles.Include(e => e.tQQAspNetUser).Where(e => e.UserId == model.UserId && e.RoleId == model.RoleId).FirstOrDefault();
                if (updateObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "UserRole"));
                }
                if (Constants.DefaultUser.Contains(updateObj.tQQAspNetUser.UserName))
                {
                    throw new Exception("Default User Permission is not allowed to modify.");
                }

                updateObj.UseQQ = model.UseQQ;
                updateObj.ManageQQ = model.ManageQQ;
                updateObj.ManageView = model.ManageView;
                updateObj.SettingsAdmin = model.SettingsAdmin;
                updateObj.SecurityAdmin = model.SecurityAdmin;
                updateObj.UpdateAppData = model.UpdateAppData;
                updateObj.ManageFunction = model.ManageFunction;

                // SaveChanges returns 0 when none of the values differ from the stored ones, in
                // which case no audit entry is written and false is returned.
                var result = context.SaveChanges() > 0;

                if (result)
                {
                    // The audit details carry the role id under the key RoleName.
                    await AuditLoggerService.LogAdminActionAsync(userId, "UpdateUserRole", JsonConvert.SerializeObject(new { RoleName = updateObj.RoleId }), this.LicenseHelperWrapper.GetClientIPAddress());
                }
                return new BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Returns roles with optional dynamic ordering (default by id) and filters built against
        /// IdentityRole's properties; GetAll skips paging and reports page 1 while ItemPerPage
        /// still echoes the requested Count.
        /// </summary>
        public GetRolesViewModel GetRolesPostgreSQL(QueryModel model)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                IQueryable<tQQAspNetRole> query = context.tQQAspNetRoles.AsQueryable();

                if (model.Order != null)
                {
                    query = query.OrderBy(model.Order.FieldName + " " + model.Order.Type);
                }
                else
                {
                    query = query.OrderBy(s => s.Id);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> whereStr = new List<string>();
                    foreach (var item in model.Filters)
                    {
                        if (!string.IsNullOrEmpty(item.FilterValue))
                        {
                            var str = Utility.GetWhereConditionString(typeof(IdentityRole), item.FieldName, item.FilterValue);
                            whereStr.Add(str);
                        }
                    }
                    if (whereStr.Count > 0)
                    {
                        if (whereStr.Count > 1)
                        {
                            var query2 = string.Join(" AND ", whereStr);
                            query = query.Where(query2);
                        }
                        else
                        {
                            query = query.Where(whereStr[0]);
                        }
                    }
                }
                int totalItems = query.Count();

                if (model.GetAll)
                {
                    // The caller's model is changed here, so Page reads 1 afterwards.
                    model.Page = 1;
                }
                else
                {
                    // Paging happens in the database before the rows are loaded and mapped.
                    query = query.Skip((model.Page - 1) * model.Count).Take(model.Count);
                }

                var lstData = query.AsEnumerable().Select(f => Mapper.Map<GetRoleViewModel>(f)).ToList();

                return new GetRolesViewModel()
                {
                    Data = lstData,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };
            }
        }

        /// <summary>
        /// Creates the user row, then in a second save adds role links from role templates, a
        /// security option row, a generated temporary password and database links. When that second
        /// save succeeds it writes an audit entry and emails the temporary password to the user's
        /// address. The mapped new user is returned whether or not the saves wrote anything.
        /// </summary>
        public async Task<UserInfoCore> CreateUserPostgreSQL(CreateSecurityUserBindingModel model, ApplicationUserManager UserManager)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                string temporaryPassword = string.Empty;

                var newUser = new tQQAspNetUser()
                {
                    Id = new IdentityUser().Id,
                    UserName = model.UserName,
                    Email = model.Email,
                    OwnName = model.OwnName,
                    PhoneNumber = model.PhoneNumber
                };

                context.tQQAspNetUsers.Add(newUser);

                // The user must be saved before the user manager can update its security stamp,
                // because the manager looks the user up through its own store.
                var saveUserResult = context.SaveChanges() > 0;

                if (saveUserResult)
                {
                    var updateSecurityStamp = UserManager.UpdateSecurityStamp(newUser.Id);
                    // Role ids with no matching role template are skipped, so the user gets only
                    // the roles that have templates; permission levels are copied from the
                    // template.
                    foreach (var item in model.RoleIds)
                    {
                        var roleTemplate = context.tQQAspNetUserRoleTemplates.Where(e => e.RoleID == item).FirstOrDefault();
                        if (roleTemplate != null)
                        {
                            var userRole = new tQQAspNetUserRole
                            {
                                RoleId = item,
                                UserId = newUser.Id,
                                UseQQ = roleTemplate.UseQQ,
                                ManageQQ = roleTemplate.ManageQQ,
                                ManageView = roleTemplate.ManageView,
                                SettingsAdmin = roleTemplate.SettingsAdmin,
                                SecurityAdmin = roleTemplate.SecurityAdmin,
                                UpdateAppData = roleTemplate.UpdateAppData,
                                ManageFunction = roleTemplate.ManageFunction
                            };

                            context.tQQAspNetUserRoles.Add(userRole);
                        }
                    }

                    var securityOption = new tQQSecurityOption()
                    {
                        AspNetUserId = newUser.Id,
                        IsPasswordExpired = false,
                        RequiredLength = model.RequireLength,
                        RequireDigit = model.RequireDigit,
                        RequireLowerCase = model.RequireLowercase,
                        RequireUpperCase = model.RequireUppercase,
                        RequireNonLetterOrDigit = model.RequireNonLetterOrDigit,
                        RequestChangePassword = true,
                        CreatedDate = DateTime.UtcNow.Date,
                        LastModifiedDate = DateTime.UtcNow.Date,
                        PasswordCreatedDate = DateTime.UtcNow.Date,
                        PasswordEffectiveDays = model.ApplyPasswordExpiration ? model.PasswordEffectiveDays : -1
                    };
                    context.tQQSecurityOptions.Add(securityOption);

                    // The temporary password is generated to satisfy the security options just
                    // built for this user, so it already meets the user's own length and character
                    // rules.
                    var _securePwd = Mapper.Map<GetSecurityOptionViewModel>(securityOption);
                    temporaryPassword = GenerateRandomPassword(_securePwd);
                    newUser.PasswordHash = UserManager.PasswordHasher.HashPassword(temporaryPassword);
                    // DefaultPassword true is what login reports as IsDefaultPassword until
                    // ChangePasswordPostgreSQL or a reset by email clears it.
                    newUser.DefaultPassword = true;
                    foreach (var item in model.DatabaseIds)
                    {
                        var entryDb = new tQQUserDatabase();
                        entryDb.UserId = newUser.Id;
                        entryDb.DatabaseId = item;
                        context.tQQUserDatabases.Add(entryDb);
                    }
                }
                // If the first save wrote nothing, nothing else was staged, so this save also
                // returns 0 and neither the audit entry nor the email is produced.
                var result = context.SaveChanges() > 0;

                if (result)
                {
                    // The audit entry is recorded with the new user's own id as the acting user.
                    await AuditLoggerService.LogAdminActionAsync(newUser.Id, "CreateUser", JsonConvert.SerializeObject(new { UserName = newUser.UserName }), this.LicenseHelperWrapper.GetClientIPAddress());

                    // Send email with assigned password to the user
                    EmailService emailService = new EmailService();
                    IdentityMessage message = new IdentityMessage();
                    message.Destination = model.Email;
                    message.Subject = "Welcome to Seldaren Quick Query";
                    // The message body is HTML and carries the plain temporary password; the hash
                    // is all that is stored.
                    message.Body = string.Format("Dear {0},<br /><br />" +
                                                 "Below is your log in information:<br />" +
                                                 "Username: <b>{1}</b><br />" +
                                                 "Password: <b>{2}</b><br /><br />" +
                                                 "This email is automatically generated by EQQ. Please do not reply to this email.<br /><br />" +
                                                 "EQQ Support",
                                                 model.OwnName,
                                                 model.UserName,
                                                 temporaryPassword);

                    await emailService.SendEmailAsync(message);
                }

                return Mapper.Map<UserInfoCore>(newUser);
            }
        }

        /// <summary>
        /// Lets a user change their own name, email and phone number; the email is checked for use
        /// by another account only when it actually changes, and an audit entry is written only
        /// when a row was saved.
        /// </summary>
        public async Task<BooleanViewModel> UpdateMyUserPostgreSQL(UpdateMyUserBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var updatedObj = context.tQQAspNetUsers.Where(s => s.Id == userId).FirstOrDefault();

                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User"));
                }

                if (updatedObj.Email != model.Email)
                {
                    //Check existed UserEmail
                    var checkExistedUserEmail = context.tQQAspNetUsers.Where(s => s.Email == model.Email && s.Id != userId).FirstOrDefault();
                    if (checkExistedUserEmail != null)
                    {
                        throw new Exception(string.Format("Email '{0}' is already taken.", model.Email));
                    }
                }

                // Update user
                updatedObj.OwnName = model.OwnName;
                updatedObj.Email = model.Email;
                updatedObj.PhoneNumber = model.PhoneNumber;
                context.tQQAspNetUsers.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;

                var result = context.SaveChanges() > 0;

                if (result)
                {
                    await AuditLoggerService.LogAdminActionAsync(updatedObj.Id, "UpdateMyUser", JsonConvert.SerializeObject(new { UserName = updatedObj.UserName }), this.LicenseHelperWrapper.GetClientIPAddress());
                }

                return new BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Applies an administrator's edit to another user in one save: email uniqueness, optional
        /// new password for default accounts, activation state, role and database links, password
        /// rules, optional password reset, expiration length and profile fields. A failed password
        /// validation returns early with only PasswordResult set; every other failure is thrown,
        /// and Result carries whether anything was saved.
        /// </summary>
        public async Task<UpdateUserPostgreSQLResult> UpdateUserPostgreSQL(UpdateSecurityUserBindingModel model, string userId, string targetUserId, ApplicationUserManager UserManager)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var finalResult = new UpdateUserPostgreSQLResult();

                var updatedObj = context.tQQAspNetUsers.Where(s => s.Id == targetUserId).FirstOrDefault();

                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User"));
                }

                if (updatedObj.Email != model.Email)
                {
                    //Check existed UserEmail
                    var checkExistedUserEmail = context.tQQAspNetUsers.Where(s => s.Email == model.Email && s.Id != model.Id).FirstOrDefault();
                    if (checkExistedUserEmail != null)
                    {
                        throw new Exception(string.Format("Email '{0}' is already taken.", model.Email));
                    }
                }

                // Only accounts in Constants.DefaultUser can receive a directly chosen password
                // here, validated against that account's own security options before hashing.
                if (Constants.DefaultUser.Contains(updatedObj.UserName))
                {

                    //Update new  password
                    if (!string.IsNullOrEmpty(model.AdminPassword))
                    {
                        var psw = model.AdminPassword;
                        // Replaces the validator on the shared user manager instance passed in, so
                        // the caller's manager keeps these rules after this call.
                        UserManager.PasswordValidator = SetNewPasswordValidator(updatedObj.Id);
                        var passwordResult = await UserManager.PasswordValidator.ValidateAsync(psw);
                        finalResult.PasswordResult = passwordResult;
                        if (passwordResult.Succeeded == false)
                        {
                            // Returning here leaves Result unset and discards all other edits,
                            // since nothing has been saved yet.
                            return finalResult;
                        }
                        updatedObj.PasswordHash = UserManager.PasswordHasher.HashPassword(model.AdminPassword);
                    }
                }

                /*
                 * Update (disable, reactivate) existed user
                 */

                if (updatedObj.LockoutEnabled && !model.LockoutEnabled)
                {
                    // Is Reactivate a user        
                    bool isExceed = LicenseHelper.IsExceedActiveUser();
                    if (isExceed)
                    {
                        throw new Exception("Number of users is exceeded license limitation.");
                    }
                    updatedObj.LockoutEnabled = model.LockoutEnabled;
                }
                else
                {
                    // Is Disable a user
                    if (updatedObj.Id.Equals(userId) && model.LockoutEnabled)
                    {
                        throw new Exception("You cannot disable your current logged in user.");
                    }
                    updatedObj.LockoutEnabled = model.LockoutEnabled;
                }

                // A null RoleIds leaves roles untouched, while an empty list removes every role of
                // the user. Missing roles are added from templates (ids without a template are
                // skipped) and roles not in the list are removed.
                if (model.RoleIds != null)
                {
                    var currentRoles = context.tQQAspNetUserRoles.Where(e => e.UserId == updatedObj.Id).AsEnumerable().Select(e => e.RoleId).ToList();
                    foreach (var roleId in model.RoleIds)
                    {
                        if (!currentRoles.Contains(roleId))
                        {
                            var roleTemplate = context.tQQAspNetUserRoleTemplates.Where(e => e.RoleID == roleId).FirstOrDefault();
                            if (roleTemplate != null)
                            {
                                var userRole = new tQQAspNetUserRole
                                {
                                    RoleId = roleId,
                                    UserId = model.Id,
                                    UseQQ = roleTemplate.UseQQ,
                                    ManageQQ = roleTemplate.ManageQQ,
                                    ManageView = roleTemplate.ManageView,
                                    SettingsAdmin = roleTemplate.SettingsAdmin,
                                    SecurityAdmin = roleTemplate.SecurityAdmin,
                                    UpdateAppData = roleTemplate.UpdateAppData,
                                    ManageFunction = roleTemplate.ManageFunction
                                };

                                context.tQQAspNetUserRoles.Add(userRole);
                            }
                        }
                    }

                    // This query reads the database, so links added just above and not yet saved
                    // are never in the removal set.
                    var listDeletedRole = context.tQQAspNetUserRoles.Where(e => !model.RoleIds.Contains(e.RoleId) && e.UserId == model.Id).AsEnumerable().ToList();
                    context.tQQAspNetUserRoles.RemoveRange(listDeletedRole);
                }

                // Database links follow the same rule as roles: null means unchanged, otherwise
                // the stored set is made to match the submitted ids.
                if (model.DatabaseIds != null)
                {
                    var currentDatabaseId = context.tQQUserDatabases.Where(e => e.UserId == updatedObj.Id).AsEnumerable().Select(e => e.DatabaseId).ToList();
                    foreach (var item in model.DatabaseIds)
                    {
                        if (!currentDatabaseId.Contains(item))
                        {
                            var userDatabase = new tQQUserDatabase();
                            userDatabase.UserId = updatedObj.Id;
                            userDatabase.DatabaseId = item;
                            context.tQQUserDatabases.Add(userDatabase);
                        }
                    }

                    var listDeletedUserDatabase = context.tQQUserDatabases.Where(e => !model.DatabaseIds.Contains(e.DatabaseId) && e.UserId == updatedObj.Id).AsEnumerable().ToList();
                    context.tQQUserDatabases.RemoveRange(listDeletedUserDatabase);
                }

                var securityOption = context.tQQSecurityOptions.Where(e => e.AspNetUserId == updatedObj.Id).FirstOrDefault();
                if (securityOption == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                }

                // The new password rules are set before any reset below, so a regenerated
                // temporary password is built from the updated rules.
                securityOption.RequiredLength = model.RequireLength;
                securityOption.RequireDigit = model.RequireDigit;
                securityOption.RequireLowerCase = model.RequireLowercase;
                securityOption.RequireUpperCase = model.RequireUppercase;
                securityOption.RequireNonLetterOrDigit = model.RequireNonLetterOrDigit;
                securityOption.RequestChangePassword = model.ResetDefaultPassword;

                // Resetting generates a new temporary password, marks it as default and emails it;
                // the email is sent before the final save, so it goes out even if that save later
                // fails.
                if (model.ResetDefaultPassword == true)
                {
                    //Update new random password from securityUser
                    var _securePwd = Mapper.Map<GetSecurityOptionViewModel>(securityOption);
                    var temporaryPassword = GenerateRandomPassword(_securePwd);
                    updatedObj.PasswordHash = UserManager.PasswordHasher.HashPassword(temporaryPassword);
                    updatedObj.DefaultPassword = true;

                    // Send email with assigned password to the user
                    EmailService emailService = new EmailService();
                    IdentityMessage message = new IdentityMessage();
                    message.Destination = model.Email;
                    message.Subject = "Reset Password Confirmation";
                    message.Body = string.Format("Dear {0},<br /><br />" +
                                                  "Below is your log in information:<br />" +
                                                  "Username: <b>{1}</b><br />" +
                                                  "Password: <b>{2}</b><br /><br />" +
                                                  "This email is automatically generated by EQQ. Please do not reply to this email.<br /><br />" +
                                                  "EQQ Support",
                                                  model.OwnName,
                                                  model.UserName,
                                                  temporaryPassword);

                    await emailService.SendEmailAsync(message);
                }

                // With ApplyPasswordExpiration false the stored effective days are kept as they
                // are, so switching expiration off here does not set -1.
                if (model.ApplyPasswordExpiration)
                {
                    securityOption.PasswordEffectiveDays = model.PasswordEffectiveDays;
                }

                securityOption.LastModifiedDate = DateTime.UtcNow.Date;

                updatedObj.OwnName = model.OwnName;
                updatedObj.Email = model.Email;
                updatedObj.PhoneNumber = model.PhoneNumber;
                context.tQQAspNetUsers.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;
                // Roles, databases, security option, password and profile changes are all written
                // by this one save.
                var result = context.SaveChanges() > 0;

                finalResult.Result = new BooleanViewModel(result);
                return finalResult;
            }
        }

        /// <summary>
        /// Removes the user's role links, database links, security options and login history along
        /// with the user row in one save, refusing accounts in Constants.DefaultUser and throwing
        /// when the id is unknown.
        /// </summary>
        public async Task<BooleanViewModel> DeleteUserPostgreSQL(string id)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var obj = context.tQQAspNetUsers.Where(v => v.Id == id).FirstOrDefault();
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User"));
                }
                if (Constants.DefaultUser.Contains(obj.UserName))
                {
                    throw new Exception("Default User is not allowed to modify.");
                }

                // Dependent rows are loaded and marked for removal before the user, so the single
                // save below can delete them together with the user row.
                var listUserRoleToDelete = context.tQQAspNetUserRoles.Where(e => e.UserId == obj.Id).AsEnumerable().ToList();
                context.tQQAspNetUserRoles.RemoveRange(listUserRoleToDelete);

                var listUserDatabaseToDelete = context.tQQUserDatabases.Where(e => e.UserId == obj.Id).AsEnumerable().ToList();
                context.tQQUserDatabases.RemoveRange(listUserDatabaseToDelete);

                var userSecurityOptions = context.tQQSecurityOptions.Where(e => e.AspNetUserId == obj.Id).AsEnumerable().ToList();
                context.tQQSecurityOptions.RemoveRange(userSecurityOptions);

                var userLoginHistories = context.tQQLoginHistories.Where(e => e.UserId == obj.Id).AsEnumerable().ToList();
                context.tQQLoginHistories.RemoveRange(userLoginHistories);

                context.tQQAspNetUsers.Remove(obj);

                var result = context.SaveChanges() > 0;

                if (result)
                {
                    // The audit entry is recorded under the deleted user's id, read from the
                    // entity still held in memory.
                    await AuditLoggerService.LogAdminActionAsync(obj.Id, "DeleteUser", JsonConvert.SerializeObject(new { UserName = obj.UserName }), this.LicenseHelperWrapper.GetClientIPAddress());
                }

                return new BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Stores a fresh one-time code and the local creation time on the user matching the email,
        /// replacing any earlier code, then emails the code and returns the email service's result.
        /// The code is saved before sending, so it stays valid even if sending fails.
        /// </summary>
        public async Task<bool> SendOTPPostgreSQL(SendOTPBindingModel model)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var user = context.tQQAspNetUsers.Where(a => a.Email == model.Email).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("No user has this email");
                }

                var totp = OTPGenerator.CreateOTP();

                user.OTPCode = totp;
                // Local time is stored because both verification methods compare against
                // DateTime.Now.
                user.OTPCreatedDate = DateTime.Now;

                context.tQQAspNetUsers.Attach(user);
                context.Entry(user).State = EntityState.Modified;
                context.SaveChanges();


                EmailService emailService = new EmailService();
                IdentityMessage message = new IdentityMessage();
                message.Destination = model.Email;
                message.Subject = "EQQ Email OTP Verification";
                message.Body = "Dear " + user.OwnName + ",<br /><br />Your verification code is: <b>" + totp + "</b><br /><br />This email is automatically generated by EQQ. Please do not reply to this email.<br /><br />EQQ Support";

                return await emailService.SendEmailAsync(message);
            }
        }

        /// <summary>
        /// Accepts the code only if it is set, equals the submitted value and was created less than
        /// 240 seconds ago; on success both the code and its time are cleared so the same code
        /// cannot be accepted again. A wrong or expired code leaves the stored code in place.
        /// </summary>
        public bool VerifyOTPPostgreSQL(VerifyOTPBindingModel model)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var user = context.tQQAspNetUsers.Where(a => a.Email == model.Email).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("No user has this email");
                }

                var currentDate = DateTime.Now;

                TimeSpan? timeDifference = currentDate - user.OTPCreatedDate;

                // A null creation time makes the difference null and GetValueOrDefault turns it
                // into zero seconds, so the age test would pass; the check that OTPCode is not
                // null is what rejects that case, since both are cleared together.
                var diffInSeconds = timeDifference.GetValueOrDefault().TotalSeconds;

                // Example: a code created 200 seconds ago passes, one created exactly 240 seconds
                // ago fails.
                if (user.OTPCode != null && model.Otp == user.OTPCode && diffInSeconds < 240)
                {
                    user.OTPCode = null;
                    user.OTPCreatedDate = null;

                    context.tQQAspNetUsers.Attach(user);
                    context.Entry(user).State = EntityState.Modified;
                    context.SaveChanges();

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the same one-time code check as VerifyOTPPostgreSQL and, when it succeeds, emails
        /// the account's user name to the address; the email is awaited, so a send failure throws
        /// after the code has already been cleared.
        /// </summary>
        public async Task<bool> VerifyOTPForgotUsernamePostgreSQL(VerifyOTPBindingModel model)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                bool result = false;

                var user = context.tQQAspNetUsers.Where(a => a.Email == model.Email).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("No user has this email");
                }

                var currentDate = DateTime.Now;

                TimeSpan? timeDifference = currentDate - user.OTPCreatedDate;

                var diffInSeconds = timeDifference.GetValueOrDefault().TotalSeconds;

                if (user.OTPCode != null && model.Otp == user.OTPCode && diffInSeconds < 240)
                {
                    result = true;

                    user.OTPCode = null;
                    user.OTPCreatedDate = null;

                    context.tQQAspNetUsers.Attach(user);
                    context.Entry(user).State = EntityState.Modified;
                    context.SaveChanges();
                }

                // Send email with username to the user
                if (result)
                {
                    EmailService emailService = new EmailService();
                    IdentityMessage message = new IdentityMessage();
                    message.Destination = model.Email;
                    message.Subject = "EQQ Forgot Username";
                    message.Body = "Dear " + user.OwnName + ",<br /><br />Your username is: <b>" + user.UserName + "</b><br /><br />This email is automatically generated by EQQ. Please do not reply to this email.<br /><br />EQQ Support";

                    await emailService.SendEmailAsync(message);
                }

                return result;
            }
        }

        /// <summary>
        /// Sets a new password chosen by the user, identified by email, after checking it against
        /// that user's own password rules. Validation failure returns with PasswordResult set and
        /// Result left at its default; otherwise the password is hashed, marked as not default, and
        /// the expiration clock is restarted as in ChangePasswordPostgreSQL.
        /// </summary>
        public async Task<ResetPasswordByEmailPostgreSQLResult> ResetPasswordByEmailPostgreSQL(ResetPasswordByEmailBindingModel model, ApplicationUserManager UserManager)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var resetPasswordByEmailPostgreSQL = new ResetPasswordByEmailPostgreSQLResult();

                var user = context.tQQAspNetUsers.Where(a => a.Email == model.Email).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("No user has this email");
                }

                // Replaces the validator on the user manager passed in, so the caller's manager
                // keeps this user's rules afterwards.
                UserManager.PasswordValidator = SetNewPasswordValidator(user.Id);

                var passwordResult = await UserManager.PasswordValidator.ValidateAsync(model.UserPassword);
                resetPasswordByEmailPostgreSQL.PasswordResult = passwordResult;
                if (passwordResult.Succeeded == false)
                {
                    return resetPasswordByEmailPostgreSQL;
                }

                user.PasswordHash = UserManager.PasswordHasher.HashPassword(model.UserPassword);
                user.DefaultPassword = false;

                context.tQQAspNetUsers.Attach(user);
                context.Entry(user).State = EntityState.Modified;

                var securityOption = context.tQQSecurityOptions.Where(e => e.AspNetUserId == user.Id).FirstOrDefault();
                if (securityOption == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                }

                securityOption.PasswordCreatedDate = DateTime.UtcNow.Date;
                securityOption.LastModifiedDate = DateTime.UtcNow.Date;
                securityOption.RequestChangePassword = false;
                // Same rule as in ChangePasswordPostgreSQL: 0 effective days would mean
                // immediately expired, so it becomes 90, and -1 stays -1.
                if (securityOption.PasswordEffectiveDays == 0)
                {
                    securityOption.PasswordEffectiveDays = 90;
                }
                context.tQQSecurityOptions.Attach(securityOption);
                context.Entry(securityOption).State = EntityState.Modified;

                resetPasswordByEmailPostgreSQL.Result = context.SaveChanges() > 0;
                return resetPasswordByEmailPostgreSQL;
            }
        }

        /// <summary>
        /// Returns the password rules stored for the account with the given email, for example so a
        /// client can show them before a reset; throws when the email or the security option row is
        /// not found.
        /// </summary>
        public GetSecurityOptionViewModel GetSecurityPasswordByEmailPostgreSQL(GetSecurityOptionsByEmailBindingModel model)
        {
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var user = context.tQQAspNetUsers.Where(a => a.Email == model.Email).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("No user has this email");
                }

                var securityOption = context.tQQSecurityOptions.Where(e => e.AspNetUserId == user.Id).FirstOrDefault();
                if (securityOption == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                }

                var result = Mapper.Map<GetSecurityOptionViewModel>(securityOption);

                return result;
            }
        }

        #region helper
        /// <summary>
        /// Returns remaining password days: -1 when no value is stored or the value is -1 (no
        /// expiration), otherwise effective days minus whole days since the password was created,
        /// falling back to the last-modified date, with negatives raised to 0. Example: 90 days
        /// with a password created 30 days ago gives 60; created 100 days ago gives 90 - 100 = -10,
        /// clamped to 0.
        /// </summary>
        internal int CalculatorExpirePasswordDay(int? PasswordEffectiveDays, DateTime? PasswordCreatedDate, DateTime LastModifiedDate)
        {
            int result = -1;
            if (PasswordEffectiveDays.HasValue)
            {
                result = PasswordEffectiveDays.Value;
                if (result != -1)
                {
                    TimeSpan dateDiff = new TimeSpan();
                    if (PasswordCreatedDate.HasValue)
                    {
                        dateDiff = DateTime.Now.Subtract(PasswordCreatedDate.Value);
                    }
                    else
                    {
                        dateDiff = DateTime.Now.Subtract(LastModifiedDate);
                    }
                    // TimeSpan.Days counts whole days only, so 29 days and 23 hours subtracts 29.
                    result -= dateDiff.Days;
                    result = result < 0 ? 0 : result;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a password with one character from each required class inserted at random
        /// positions, then fills up to RequiredLength with characters from randomly chosen classes.
        /// Without options it requires all four classes and length 8. A RequiredLength shorter than
        /// the number of required classes still yields one character per required class.
        /// </summary>
        internal static string GenerateRandomPassword(GetSecurityOptionViewModel opts = null)
        {
            if (opts == null) opts = new GetSecurityOptionViewModel
            {
                RequiredLength = 8,
                RequireDigit = true,
                RequireLowerCase = true,
                RequireNonLetterOrDigit = true,
                RequireUpperCase = true,
            };

            // The four character classes; the index in this array is what the class choice in the
            // fill loop picks from, so every class, including non-alphanumeric, can appear in the
            // fill characters.
            string[] randomChars = new[] {
                "ABCDEFGHJKLMNOPQRSTUVWXYZ",    // uppercase 
                "abcdefghijkmnopqrstuvwxyz",    // lowercase
                "0123456789",                   // digits
                "!@$?_-"                        // non-alphanumeric
            };

            // A cryptographic generator is used for both the character choice and the insert
            // position; it is disposed when the password is built.
            using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
            {
                List<char> chars = new List<char>();

                if (opts.RequireUpperCase)
                    chars.Insert(NextRandom(rand, 0, chars.Count),
                        randomChars[0][NextRandom(rand, 0, randomChars[0].Length)]);

                if (opts.RequireLowerCase)
                    chars.Insert(NextRandom(rand, 0, chars.Count),
                        randomChars[1][NextRandom(rand, 0, randomChars[1].Length)]);

                if (opts.RequireDigit)
                    chars.Insert(NextRandom(rand, 0, chars.Count),
                        randomChars[2][NextRandom(rand, 0, randomChars[2].Length)]);

                if (opts.RequireNonLetterOrDigit)
                    chars.Insert(NextRandom(rand, 0, chars.Count),
                        randomChars[3][NextRandom(rand, 0, randomChars[3].Length)]);

                // The loop starts from the number of characters already placed, so with four
                // required classes and length 8 it adds four more.
                for (int i = chars.Count; i < opts.RequiredLength; i++)
                {
                    string rcs = randomChars[NextRandom(rand, 0, randomChars.Length)];
                    chars.Insert(NextRandom(rand, 0, chars.Count),
                        rcs[NextRandom(rand, 0, rcs.Length)]);
                }

                return new string(chars.ToArray());
            }
        }

        /// <summary>
        /// Maps four random bytes to an int in [minValue, maxValue) by taking the unsigned value
        /// modulo the range size and adding minValue. Example: range 0 to 10 with value 1234567
        /// gives 1234567 % 10 = 7. An empty or inverted range returns minValue without using the
        /// generator.
        /// </summary>
        private static int NextRandom(RandomNumberGenerator rand, int minValue, int maxValue)
        {
            if (maxValue <= minValue) return minValue;
            byte[] bytes = new byte[4];
            rand.GetBytes(bytes);
            uint value = BitConverter.ToUInt32(bytes, 0);
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// Create a password validator from the user's security options
        /// </summary>
        internal PasswordValidator SetNewPasswordValidator(string userId)
        {
            // Opens its own context, separate from the caller's, and throws when the user has no
            // security option row.
            GetSecurityOptionViewModel result = null;
            using (PostgreSQLEQQueryEntities context = new PostgreSQLEQQueryEntities())
            {
                var securityOption = context.tQQSecurityOptions.Where(e => e.AspNetUserId == userId).FirstOrDefault();
                if (securityOption == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "User Security Option"));
                }
                result = Mapper.Map<GetSecurityOptionViewModel>(securityOption);
            }

            return new PasswordValidator
            {

                RequiredLength = result == null ? 6 : result.RequiredLength.GetValueOrDefault(),
                RequireNonLetterOrDigit = result == null ? true : result.RequireNonLetterOrDigit,
                RequireDigit = result == null ? true : result.RequireDigit,
                RequireLowercase = result == null ? true : result.RequireLowerCase,
                RequireUppercase = result == null ? true : result.RequireUpperCase
            };
        }

        #endregion
    }
}
