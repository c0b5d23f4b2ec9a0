/*
 * Holds the services and helpers that the AccountController actions share, and dispatches each
 * lookup on ConnectionSQLModel.DBSystem. PostgreSQL work goes to the AccountPostgreSQLHelper built
 * per controller. MySQL and SQL Server rows are read here through short-lived entity contexts,
 * which are disposed before the result is built. The user manager and the authentication manager
 * come from the current request's OWIN context, so they work only while a request is being
 * handled.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Controllers
{
    // The shared part of AccountController (its actions are in the other AccountController pieces):
    // the services they use and the helpers they call.
    public partial class AccountController : ApiController
    {
        /// <summary>
        /// The audit logger and the licence wrapper come from the caller, so a replacement can be
        /// passed in. The PostgreSQL helper is always constructed here.
        /// </summary>
        public AccountController(IAuditLoggerService auditLoggerService, ILicenseHelperWrapper licenseHelperWrapper)
        {
            AuditLoggerService = auditLoggerService;
            LicenseHelperWrapper = licenseHelperWrapper;
            AccountPostgreSQL = new AccountPostgreSQLHelper();
        }

        public IAuditLoggerService AuditLoggerService { get; private set; }

        public ILicenseHelperWrapper LicenseHelperWrapper { get; private set; }

        public AccountPostgreSQLHelper AccountPostgreSQL { get; private set; }

        public ApplicationUserManager UserManager
        {
            // Fetched anew on every access. It returns the instance stored in the request's OWIN
            // context, so calls within one request share it.
            get { return Request.GetOwinContext().GetUserManager<ApplicationUserManager>(); }
        }

        private IAuthenticationManager Authentication
        {
            get { return Request.GetOwinContext().Authentication; }
        }

        // Days left before the password expires (-1: never; 0: expired).
        private int CalculatorExpirePasswordDay(int? passwordEffectiveDays, DateTime? passwordCreatedDate, DateTime lastModifiedDate)
        {
            // Forwarded to the PostgreSQL helper for every DB system, not only PostgreSQL.
            return AccountPostgreSQL.CalculatorExpirePasswordDay(passwordEffectiveDays, passwordCreatedDate, lastModifiedDate);
        }

        public static string GenerateRandomPassword(GetSecurityOptionViewModel opts = null)
        {
            return AccountPostgreSQLHelper.GenerateRandomPassword(opts);
        }

        // The password rules of the user's security option (tQQSecurityOption) on the system database.
        private PasswordValidator SetNewPasswordValidator(string userId)
        {
            if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
            {
                return AccountPostgreSQL.SetNewPasswordValidator(userId);
            }
            // Typed object because the MySQL and SQL Server entity types differ. AutoMapper maps
            // it by its runtime type, so a map from each entity type must exist.
            object securityOption;
            if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
            {
                using (var context = new MySQLEQQueryEntities())
                    securityOption = context.tqqsecurityoptions.FirstOrDefault(e => e.AspNetUserId == userId);
            }
            else
            {
                // Any DB system other than PostgreSQL and MySQL reads SQL Server. The first row
                // with the user's id is taken.
                using (var context = new SQLServerEQQueryEntities())
                    securityOption = context.tQQSecurityOptions.FirstOrDefault(e => e.AspNetUserId == userId);
            }
            if (securityOption == null)
            {
                // With no security option row, the message reads "User Security Option is not
                // found."
                throw new Exception(string.Format("{0} is not found.", "User Security Option"));
            }
            var option = Mapper.Map<GetSecurityOptionViewModel>(securityOption);
            // A missing RequiredLength becomes 0, which sets no minimum length.
            return new PasswordValidator
            {
                RequiredLength = option.RequiredLength.GetValueOrDefault(),
                RequireNonLetterOrDigit = option.RequireNonLetterOrDigit,
                RequireDigit = option.RequireDigit,
                RequireLowercase = option.RequireLowerCase,
                RequireUppercase = option.RequireUpperCase
            };
        }

        // Every user's role levels, one page (GetUserRoles with GetAll).
        private GetUserRolesViewModel GetAllUserRoles()
        {
            // Stays unassigned on the PostgreSQL path, which returns the helper's result directly.
            List<GetUserRoleViewModel> lstData;
            if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
            {
                return AccountPostgreSQL.GetAllUserRolesPostgreSQL();
            }
            else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
            {
                // Include loads each row's user and role in the same query. AsEnumerable moves the
                // projection into memory, because NewUserRoleViewModel is a C# method that LINQ to
                // Entities cannot translate.
                using (var db = new MySQLEQQueryEntities())
                    lstData = db.tqqaspnetuserroles.Include(e => e.tqqaspnetuser).Include(e => e.tqqaspnetrole).AsEnumerable()
                        .Select(obj => NewUserRoleViewModel(obj.UseQQ, obj.ManageQQ, obj.ManageView, obj.SettingsAdmin, obj.SecurityAdmin, obj.UpdateAppData, obj.ManageFunction,
                            obj.tqqaspnetuser.Id, obj.tqqaspnetuser.UserName, obj.tqqaspnetrole.Id, obj.tqqaspnetrole.Name)).ToList();
            }
            else
            {
                using (var db = new SQLServerEQQueryEntities())
                    lstData = db.tQQAspNetUserRoles.Include(e => e.tQQAspNetUser).Include(e => e.tQQAspNetRole).AsEnumerable()
                        .Select(obj => NewUserRoleViewModel(obj.UseQQ, obj.ManageQQ, obj.ManageView, obj.SettingsAdmin, obj.SecurityAdmin, obj.UpdateAppData, obj.ManageFunction,
                            obj.tQQAspNetUser.Id, obj.tQQAspNetUser.UserName, obj.tQQAspNetRole.Id, obj.tQQAspNetRole.Name)).ToList();
            }
            // All rows form one page. With 7 rows, ItemPerPage and TotalItems are both 7 and
            // CurrentPage is 1; with none, both are 0.
            return new GetUserRolesViewModel { Data = lstData, ItemPerPage = lstData.Count, TotalItems = lstData.Count, CurrentPage = 1 };
        }

        /// <summary>
        /// IsDefault uses List.Contains, an exact case-sensitive match, so "admin" is default and
        /// "Admin" is not.
        /// </summary>
        private static GetUserRoleViewModel NewUserRoleViewModel(byte useQQ, byte manageQQ, byte manageView, byte settingsAdmin, byte securityAdmin, byte updateAppData, byte manageFunction,
            string userId, string userName, string roleId, string roleName)
        {
            return new GetUserRoleViewModel
            {
                UseQQ = useQQ, ManageQQ = manageQQ, ManageView = manageView, SettingsAdmin = settingsAdmin, SecurityAdmin = securityAdmin, UpdateAppData = updateAppData, ManageFunction = manageFunction,
                tQQAspNetUser = new UserInfoCore { Id = userId, UserName = userName },
                tQQAspNetRole = new GetSecurityRoleViewModel { Id = roleId, Name = roleName },
                IsDefault = Constants.DefaultUser.Contains(userName)
            };
        }

        // A password that breaks the rules: 400 with the validator's messages.
        private IHttpActionResult GetErrorValidatePasswordResult(IdentityResult result)
        {
            // Errors are joined with single spaces: "Too short." and "Needs a digit." give "Too
            // short. Needs a digit."
            return BadRequest(string.Join(" ", result.Errors));
        }

        // A failed Identity operation: 400 with its errors in the model state.
        private IHttpActionResult ShowErrorResult(IdentityResult result)
        {
            // A null result gives a bare 500. Otherwise each error goes under the empty key, which
            // marks it as a model-level error, and the model state is returned with 400.
            if (result == null)
            {
                return InternalServerError();
            }
            foreach (string error in result.Errors)
            {
                ModelState.AddModelError("", error);
            }
            return BadRequest(ModelState);
        }
    }
}
