using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using WelveRio.Models.DataControllerModels;
using WelveRio.Helpers;
using WelveRio.Models.ModelContexts.Identity;
using static WelveRio.Helpers.Constants;
using AutoMapper;
using WelveRio.Models.ModelContexts.SQLServerContext;
using WelveRio.Models.ModelContexts.MySQLContext;
using Newtonsoft.Json;
using System.Data.Entity;

namespace WelveRio.Controllers
{
    public partial class AccountController : ApiController
    {
        // POST api/v1/Account/CreateUser
        [HttpPost]
        [Route("CreateUser")]
        [ApiExplorerSettings(IgnoreApi = false)]
        public async Task<IHttpActionResult> CreateUser(CreateSecurityUserBindingModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                var userId = HttpContext.Current.User.Identity.GetUserId();

                var role = Constants.EQQRole.SecurityAdmin;
                var rLevel = Constants.EQQPermissionLevel.Use;
                var isManager = Utility.VerifyUserRole(userId, role, rLevel);
                if (!isManager)
                {
                    var message = $"Requires role level '{Utility.GetEnumDescription(role)} - {rLevel.ToString()}' for this action.";
                    throw new Exception(message);
                }

                var isExceed = LicenseHelper.IsExceedActiveUser();
                if (isExceed)
                {
                    throw new Exception("Number of users is exceeded license limitation.");
                }

                var foundEmailCompare = UserManager.FindByEmail(model.Email);
                if (foundEmailCompare != null)
                {
                    throw new Exception($"Email {model.Email} is already taken.");
                }

                var foundUserCompare = UserManager.FindByName(model.UserName);
                if (foundUserCompare != null)
                {
                    throw new Exception($"Username {model.UserName} is already taken.");
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    #region MSSQLServer

                    using (var db = new SQLServerEQQueryEntities())
                    {
                        string password = string.Empty;

                        var appUser = new tQQAspNetUser()
                        {
                            Id = new IdentityUser().Id,
                            UserName = model.UserName,
                            Email = model.Email,
                            OwnName = model.OwnName,
                            PhoneNumber = model.PhoneNumber
                        };

                        db.tQQAspNetUsers.Add(appUser);
                        var resultSaveAdd = db.SaveChanges() > 0;
                        if (resultSaveAdd is true)
                        {
                            IdentityResult updateSecurityStampResult = UserManager.UpdateSecurityStamp(appUser.Id);

                            foreach (var roleId in model.RoleIds)
                            {
                                var templateUserRole = db.tQQAspNetUserRoleTemplates.Where(e => e.RoleID == roleId).FirstOrDefault();
                                if (templateUserRole != null)
                                {
                                    var appUserRole = new tQQAspNetUserRole()
                                    {
                                        RoleId = roleId,
                                        UserId = appUser.Id,
                                        UseQQ = templateUserRole.UseQQ,
                                        ManageQQ = templateUserRole.ManageQQ,
                                        ManageView = templateUserRole.ManageView,
                                        SettingsAdmin = templateUserRole.SettingsAdmin,
                                        SecurityAdmin = templateUserRole.SecurityAdmin,
                                        UpdateAppData = templateUserRole.UpdateAppData,
                                        ManageFunction = templateUserRole.ManageFunction
                                    };
                                    db.tQQAspNetUserRoles.Add(appUserRole);
                                    appUserRole = null;
                                }
                                templateUserRole = null;
                            }

                            var securityOption = new tQQSecurityOption();
                            securityOption.AspNetUserId = appUser.Id;
                            securityOption.IsPasswordExpired = false;
                            securityOption.RequiredLength = model.RequireLength;
                            securityOption.RequireDigit = model.RequireDigit;
                            securityOption.RequireLowerCase = model.RequireLowercase;
                            securityOption.RequireUpperCase = model.RequireUppercase;
                            securityOption.RequireNonLetterOrDigit = model.RequireNonLetterOrDigit;
                            securityOption.RequestChangePassword = true;
                            securityOption.CreatedDate = DateTime.UtcNow.Date;
                            securityOption.LastModifiedDate = DateTime.UtcNow.Date;
                            securityOption.PasswordCreatedDate = DateTime.UtcNow.Date;
                            if (model.ApplyPasswordExpiration)
                            {
                                securityOption.PasswordEffectiveDays = model.PasswordEffectiveDays;
                            }
                            else
                            {
                                securityOption.PasswordEffectiveDays = -1;
                            }
                            db.tQQSecurityOptions.Add(securityOption);

                            var viewModel = Mapper.Map<GetSecurityOptionViewModel>(securityOption);

                            password = GenerateRandomPassword(viewModel);
                            appUser.PasswordHash = UserManager.PasswordHasher.HashPassword(password);
                            appUser.DefaultPassword = true;

                            foreach (var databaseId in model.DatabaseIds)
                            {
                                var tQQUserDatabase = new tQQUserDatabase();
                                tQQUserDatabase.UserId = appUser.Id;
                                tQQUserDatabase.DatabaseId = databaseId;
                                db.tQQUserDatabases.Add(tQQUserDatabase);
                                tQQUserDatabase = null;
                            }

                            updateSecurityStampResult = null;
                            securityOption = null;
                            viewModel = null;
                        }

                        var resultSaveChanges = db.SaveChanges() > 0; //result save Asp role and option
                        if (resultSaveChanges)
                        {
                            await AuditLoggerService.LogAdminActionAsync(appUser.Id, "CreateUser", JsonConvert.SerializeObject(new { username = appUser.UserName }), LicenseHelperWrapper.GetClientIPAddress()).ConfigureAwait(false);

                            var email = new EmailService();
                            var message = new IdentityMessage
                            {
                                Destination = model.Email,
                                Subject = "Welcome to Seldaren Quick Query",
                                Body = string.Format("Dear {0},<br /><br />Below is your log in information:<br />Username: <b>{1}</b><br />Password: <b>{2}</b><br /><br />" +
                                                    "This email is automatically generated by EQQ. Please do not reply to this email.<br /><br />" +
                                                    "EQQ Support", HttpUtility.HtmlEncode(model.OwnName), HttpUtility.HtmlEncode(model.UserName), HttpUtility.HtmlEncode(password))
                            };
                            await email.SendEmailAsync(message).ConfigureAwait(false);

                            email = null;
                            message = null;
                        }

                        return Ok(Mapper.Map<UserInfoCore>(appUser));
                    }
                    #endregion
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    #region MySQLServer

                    using (var db = new MySQLEQQueryEntities())
                    {
                        string password = string.Empty;

                        var appUser = new tqqaspnetuser()
                        {
                            Id = new IdentityUser().Id,
                            UserName = model.UserName,
                            Email = model.Email,
                            OwnName = model.OwnName,
                            PhoneNumber = model.PhoneNumber
                        };

                        db.tqqaspnetusers.Add(appUser);
                        var resultSaveAdd = db.SaveChanges() > 0;
                        if (resultSaveAdd is true)
                        {
                            IdentityResult updateSecurityStampResult = UserManager.UpdateSecurityStamp(appUser.Id);

                            foreach (var roleId in model.RoleIds)
                            {
                                var templateUserRole = db.tqqaspnetuserroletemplates.Where(e => e.RoleID == roleId).FirstOrDefault();
                                if (templateUserRole != null)
                                {
                                    var appUserRole = new tqqaspnetuserrole()
                                    {
                                        RoleId = roleId,
                                        UserId = appUser.Id,
                                        UseQQ = templateUserRole.UseQQ,
                                        ManageQQ = templateUserRole.ManageQQ,
                                        ManageView = templateUserRole.ManageView,
                                        SettingsAdmin = templateUserRole.SettingsAdmin,
                                        SecurityAdmin = templateUserRole.SecurityAdmin,
                                        UpdateAppData = templateUserRole.UpdateAppData,
                                        ManageFunction = templateUserRole.ManageFunction
                                    };
                                    db.tqqaspnetuserroles.Add(appUserRole);
                                    appUserRole = null;
                                }
                                templateUserRole = null;
                            }

                            var securityOption = new tqqsecurityoption();
                            securityOption.AspNetUserId = appUser.Id;
                            securityOption.IsPasswordExpired = false;
                            securityOption.RequiredLength = model.RequireLength;
                            securityOption.RequireDigit = model.RequireDigit;
                            securityOption.RequireLowerCase = model.RequireLowercase;
                            securityOption.RequireUpperCase = model.RequireUppercase;
                            securityOption.RequireNonLetterOrDigit = model.RequireNonLetterOrDigit;
                            securityOption.RequestChangePassword = true;
                            securityOption.CreatedDate = DateTime.UtcNow.Date;
                            securityOption.LastModifiedDate = DateTime.UtcNow.Date;
                            securityOption.PasswordCreatedDate = DateTime.UtcNow.Date;
                            if (model.ApplyPasswordExpiration)
                            {
                                securityOption.PasswordEffectiveDays = model.PasswordEffectiveDays;
                            }
                            else
                            {
                                securityOption.PasswordEffectiveDays = -1;
                            }

                            db.tqqsecurityoptions.Add(securityOption);

                            var viewModel = Mapper.Map<GetSecurityOptionViewModel>(securityOption);

                            password = GenerateRandomPassword(viewModel);
                            appUser.PasswordHash = UserManager.PasswordHasher.HashPassword(password);
                            appUser.DefaultPassword = true;

                            foreach (var databaseId in model.DatabaseIds)
                            {
                                var tQQUserDatabase = new tqquserdatabase();
                                tQQUserDatabase.UserId = appUser.Id;
                                tQQUserDatabase.DatabaseId = databaseId;
                                db.tqquserdatabases.Add(tQQUserDatabase);
                                tQQUserDatabase = null;
                            }

                            updateSecurityStampResult = null;
                            securityOption = null;
                            viewModel = null;
                        }

                        var resultSaveChanges = db.SaveChanges() > 0; //result save Asp role and option
                        if (resultSaveChanges)
                        {
                            await AuditLoggerService.LogAdminActionAsync(appUser.Id, "CreateUser", JsonConvert.SerializeObject(new { username = appUser.UserName }), LicenseHelperWrapper.GetClientIPAddress()).ConfigureAwait(false);

                            var email = new EmailService();
                            var message = new IdentityMessage
                            {
                                Destination = model.Email,
                                Subject = "Welcome to Seldaren Quick Query",
                                Body = string.Format("Dear {0},<br /><br />Below is your log in information:<br />Username: <b>{1}</b><br />Password: <b>{2}</b><br /><br />" +
                                                    "This email is automatically generated by EQQ. Please do not reply to this email.<br /><br />" +
                                                    "EQQ Support", HttpUtility.HtmlEncode(model.OwnName), HttpUtility.HtmlEncode(model.UserName), HttpUtility.HtmlEncode(password))
                            };
                            await email.SendEmailAsync(message).ConfigureAwait(false);

                            email = null;
                            message = null;
                        }

                        return Ok(Mapper.Map<UserInfoCore>(appUser));
                    }

                    #endregion
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.PostgreSQL)
                {
                    var userInfoCore = await AccountPostgreSQL.CreateUserPostgreSQL(model, UserManager);
                    return Ok(userInfoCore);
                }
                else
                {
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
                }

            }
            catch (Exception ex)
            {
                var allMessages = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, allMessages, ex));
            }
        }        

#if ACCOUNT_UPDATEMYUSER_COPY_A // left out: the copy in WelveRio/Controllers/AccountController.UpdateMyUser.cs is built (README)
        // POST api/v1/Account/UpdateMyUser
        [HttpPost]
        [Route("UpdateMyUser")]
        [ApiExplorerSettings(IgnoreApi = false)]
        public async Task<IHttpActionResult> UpdateMyUser(UpdateMyUserBindingModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest(ModelState);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    #region MSSQLServer
                    using (var db = new SQLServerEQQueryEntities())
                    {
                        string userId = User.Identity.GetUserId();

                        var findUser = db.tQQAspNetUsers.Where(u => u.Id == userId && (bool)u.IsActive).FirstOrDefault();
                        if (findUser != null)
                        {
                            var ownNameChange = findUser.OwnName != model.OwnName;
                            var phoneNumberChange = findUser.PhoneNumber != model.PhoneNumber;
                            if (ownNameChange is true || phoneNumberChange is true)
                            {
                                findUser.OwnName = model.OwnName;
                                findUser.PhoneNumber = model.PhoneNumber;
                                findUser.ModifiedDate = DateTime.UtcNow.Date;

                                var resultSaveChanges = db.SaveChanges() > 0; //result save update user
                                if (resultSaveChanges)
                                {
                                    #region Update to report database
                                    var reportDatabases = db.tQQReportDatabases.Where(r => r.Active == true).ToList();
                                    if (reportDatabases != null && reportDatabases.Count() > 0)
                                    {
                                        foreach (var reportDatabase in reportDatabases)
                                        {
                                            if (reportDatabase.DBSystem == DBSystemName.MSSQL)
                                            {
                                                #region report database MSSQLServer

                                                var sqlServerOption = Utility.ConvertToSQLServerOption(reportDatabase);
                                                var providerName = "System.Data.SqlClient";
                                                var connectionString = ConnectionSQLModel.GetConnectionStringSQLServer(sqlServerOption);
                                                var queryEntity = ConnectionSQLModel.GetConnectionDBEFSQLServer(sqlServerOption);
                                                using (var dbDatabase = new SQLServerEQQueryEntities(queryEntity, providerName, connectionString))
                                                {
                                                    var tq = dbDatabase.tQQAspNetUsers.Where(t => t.Id == findUser.Id).FirstOrDefault();
                                                    tq.OwnName = findUser.OwnName;
                                                    tq.PhoneNumber = findUser.PhoneNumber;
                                                    tq.ModifiedDate = DateTime.UtcNow.Date;
                                                    dbDatabase.SaveChanges();
                                                }
                                                #endregion
                                            }
                                            else if (reportDatabase.DBSystem == DBSystemName.MySQL)
                                            {
                                                #region report database MySQLServer

                                                var mySqlOption = Utility.ConvertToMySQLOption(reportDatabase);
                                                var providerName = "MySql.Data.MySqlClient";
                                                var connectionString = ConnectionSQLModel.GetConnectionStringMySQL(mySqlOption);
                                                var queryEntity = ConnectionSQLModel.GetConnectionDBEFMySQL(mySqlOption);
                                                using (var dbDatabase = new MySQLEQQueryEntities(queryEntity, providerName, connectionString))
                                                {
                                                    var tq = dbDatabase.tqqaspnetusers.Where(t => t.Id == findUser.Id).FirstOrDefault();
                                                    tq.OwnName = findUser.OwnName;
                                                    tq.PhoneNumber = findUser.PhoneNumber;
                                                    tq.ModifiedDate = DateTime.UtcNow.Date;
                                                    dbDatabase.SaveChanges();
                                                }

                                                #endregion
                                            }
                                        }
                                    }
                                    #endregion

                                    var result = new BooleanViewModel() { HasResult = true };
                                    return Ok(result);
                                }
                                else
                                {
                                    throw new Exception("Updating user failed.");
                                }
                            }
                            else
                            {
                                await AuditLoggerService.LogAdminActionAsync(userId, "UpdateMyUser", JsonConvert.SerializeObject(new UpdateMyUserBindingModel
                                {
                                    OwnName = model.OwnName,
                                    PhoneNumber = model.PhoneNumber
                                }), LicenseHelperWrapper.GetClientIPAddress()).ConfigureAwait(false);

                                var result = new BooleanViewModel() { HasResult = false };
                                return Ok(result);
                            }
                        }
                        else
                        {
                            var message = $"User not found.";
                            throw new Exception(message);
                        }
                    }
                    #endregion
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    #region MySQLServer
                    using (var db = new MySQLEQQueryEntities())
                    {
                        string userId = User.Identity.GetUserId();

                        var findUser = db.tqqaspnetusers.Where(u => u.Id == userId && (bool)u.IsActive).FirstOrDefault();
                        if (findUser != null)
                        {
                            var ownNameChange = findUser.OwnName != model.OwnName;
                            var phoneNumberChange = findUser.PhoneNumber != model.PhoneNumber;
                            if (ownNameChange is true || phoneNumberChange is true)
                            {
                                findUser.OwnName = model.OwnName;
                                findUser.PhoneNumber = model.PhoneNumber;
                                findUser.ModifiedDate = DateTime.UtcNow;

                                var resultSaveChanges = db.SaveChanges() > 0; //result save update user
                                if (resultSaveChanges)
                                {
                                    #region Update to report database
                                    var reportDatabases = db.tqqreportdatabases.Where(r => r.Active == true).ToList();
                                    if (reportDatabases != null && reportDatabases.Count() > 0)
                                    {
                                        foreach (var reportDatabase in reportDatabases)
                                        {
                                            if (reportDatabase.DBSystem == DBSystemName.MSSQL)
                                            {
                                                #region report database MSSQLServer

                                                var sqlServerOption = Utility.ConvertToSQLServerOption(reportDatabase);
                                                var providerName = "System.Data.SqlClient";
                                                var connectionString = ConnectionSQLModel.GetConnectionStringSQLServer(sqlServerOption);
                                                var queryEntity = ConnectionSQLModel.GetConnectionDBEFSQLServer(sqlServerOption);
                                                using (var dbDatabase = new SQLServerEQQueryEntities(queryEntity, providerName, connectionString))
                                                {
                                                    var tq = dbDatabase.tQQAspNetUsers.Where(t => t.Id == findUser.Id).FirstOrDefault();
                                                    tq.OwnName = findUser.OwnName;
                                                    tq.PhoneNumber = findUser.PhoneNumber;
                                                    tq.ModifiedDate = DateTime.UtcNow.Date;
                                                    dbDatabase.SaveChanges();
                                                }
                                                #endregion
                                            }
                                            else if (reportDatabase.DBSystem == DBSystemName.MySQL)
                                            {
                                                #region report database MySQLServer

                                                var mySqlOption = Utility.ConvertToMySQLOption(reportDatabase);
                                                var providerName = "MySql.Data.MySqlClient";
                                                var connectionString = ConnectionSQLModel.GetConnectionStringMySQL(mySqlOption);
                                                var queryEntity = ConnectionSQLModel.GetConnectionDBEFMySQL(mySqlOption);
                                                using (var dbDatabase = new MySQLEQQueryEntities(queryEntity, providerName, connectionString))
                                                {
                                                    var tq = dbDatabase.tqqaspnetusers.Where(t => t.Id == findUser.Id).FirstOrDefault();
                                                    tq.OwnName = findUser.OwnName;
                                                    tq.PhoneNumber = findUser.PhoneNumber;
                                                    tq.ModifiedDate = DateTime.UtcNow;
                                                    dbDatabase.SaveChanges();
                                                }
                                                #endregion
                                            }
                                        }
                                    }
                                    #endregion

                                    var result = new BooleanViewModel() { HasResult = true };
                                    return Ok(result);
                                }
                                else
                                {
                                    throw new Exception("Updating user failed.");
                                }
                            }
                            else
                            {
                                await AuditLoggerService.LogAdminActionAsync(userId, "UpdateMyUser", JsonConvert.SerializeObject(new UpdateMyUserBindingModel
                                {
                                    OwnName = model.OwnName,
                                    PhoneNumber = model.PhoneNumber
                                }), LicenseHelperWrapper.GetClientIPAddress()).ConfigureAwait(false);

                                var result = new BooleanViewModel() { HasResult = false };
                                return Ok(result);
                            }
                        }
                        else
                        {
                            var message = $"User not found.";
                            throw new Exception(message);
                        }
                    }
                    #endregion
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.PostgreSQL)
                {
                    var result = await AccountPostgreSQL.UpdateMyUserPostgreSQL(model, UserManager);
                    return Ok(result);
                }
                else
                {
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
                }

            }
            catch (Exception ex)
            {
                var allMessages = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, allMessages, ex));
            }
        }
#endif
    }
}
