/*
 * Lists every application user with their security options, assigned databases and role
 * permissions, and resets a named user's password, with each step written once per supported
 * database system. Both methods branch on ConnectionSQLModel.DBSystem and run the same steps
 * against either the SQL Server or the MySQL Entity Framework context, whose entity names differ
 * only in letter case. GetAllUsers loads the whole user graph, maps it with AutoMapper in memory
 * and returns it as a single page; for PostgreSQL it hands off to AccountPostgreSQL.
 * ResetPasswordDefault validates the request, passes the new password to
 * AuthenticationHelper.ShareDataToServices, writes the username into a stored option row, saves,
 * and only then calls TaskTimer.TriggerOutboundData.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Security.Claims;
using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Description;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity.Owin;
using WelveRio.Models.ModelContexts;
using WelveRio.Models.ModelContexts.SQLServerContext;
using MySQLContextModel = WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Helpers;
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using Microsoft.Owin;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.OAuth;
using AutoMapper;

namespace WelveRio.Controllers
{
    public partial class AccountController : ApiController
    {
        #region Model Framework
        // Get all users using framework model
        private IHttpActionResult GetAllUsers()
        {
            try
            {
                // The database system is read from the shared ConnectionSQLModel setting on every
                // call, so the branch taken follows that setting. It is not tied to anything in
                // the request.
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    // A new context is created per call and disposed at the end of the using
                    // block. The whole result is materialized with ToList inside the block, so
                    // nothing is read lazily after disposal.
                    using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
                    {
                        // The Include calls load security options, user-database links with their
                        // databases, and user-role links with their roles in the same query.
                        // AsEnumerable then switches to in-memory LINQ, so sorting by UserName,
                        // AutoMapper and CalculatorExpirePasswordDay run on loaded objects rather
                        // than being translated to SQL.
                        List<GetSecurityUserViewModel> userData = db.tQQAspNetUsers
                          .Include(e => e.tQQSecurityOptions)
                          .Include(e => e.tQQUserDatabases.Select(udb => udb.tQQDatabase))
                          .Include(e => e.tQQAspNetUserRoles.Select(ur => ur.tQQAspNetRole))
                          .AsEnumerable()
                          .OrderBy(s => s.UserName)
                          .Select(f => {
                              // Get user data
                              GetSecurityUserViewModel user = Mapper.Map<GetSecurityUserViewModel>(f);
                              // Only the first security option row is used. Users with none keep
                              // whatever PasswordEffectiveDays the mapper produced.
                              if (f.tQQSecurityOptions.FirstOrDefault() != null)
                              {
                                  var UserSecurityOption = f.tQQSecurityOptions.FirstOrDefault();
                                  // This relies on the AutoMapper profile having filled
                                  // user.SecurityOptions. The first mapped entry's
                                  // PasswordEffectiveDays is replaced by the value
                                  // CalculatorExpirePasswordDay derives from the stored effective
                                  // days, password creation date and last modified date.
                                  user.SecurityOptions.FirstOrDefault().PasswordEffectiveDays
                                      = CalculatorExpirePasswordDay(
                                              UserSecurityOption.PasswordEffectiveDays,
                                              UserSecurityOption.PasswordCreatedDate,
                                              UserSecurityOption.LastModifiedDate);
                              }
                              // Get user databases
                              user.Databases = f.tQQUserDatabases
                                  .AsEnumerable()
                                  .Select(udb => Mapper.Map<GetDatabaseViewModel>(udb.tQQDatabase)).ToList();
                              // Get user roles
                              user.SecurityRoles = f.tQQAspNetUserRoles
                                  .AsEnumerable()
                                  .Select(ur =>
                                  {
                                      // The role itself is mapped from the role entity, but the
                                      // permission flags are stored on the user-role link row.
                                      // They are copied by hand so each role carries this user's
                                      // permissions for it.
                                      GetSecurityRoleViewModel role = Mapper.Map<GetSecurityRoleViewModel>(ur.tQQAspNetRole);
                                      role.UseQQ = ur.UseQQ;
                                      role.ManageQQ = ur.ManageQQ;
                                      role.ManageView = ur.ManageView;
                                      role.SettingsAdmin = ur.SettingsAdmin;
                                      role.SecurityAdmin = ur.SecurityAdmin;
                                      role.UpdateAppData = ur.UpdateAppData;
                                      role.ManageFunction = ur.ManageFunction;
                                      return role;
                                  }).ToList();
                              // Check if system default user
                              user.IsDefault = Constants.DefaultUser.Contains(f.UserName);
                              // Return data
                              return user;
                          }).ToList();

                        // All users are returned in one page. With 12 users, for example, Data
                        // holds 12 items, ItemPerPage and TotalItems are both 12, and CurrentPage
                        // is 1.
                        GetSecurityUsersViewModel returnData = new GetSecurityUsersViewModel();
                        returnData.Data = userData;
                        returnData.ItemPerPage = userData.Count;
                        returnData.TotalItems = userData.Count;
                        returnData.CurrentPage = 1;

                        // Return data
                        return Ok(returnData);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    // Same steps as the SQL Server branch, using the MySQL context and its
                    // lower-case entity and navigation names.
                    using (MySQLContextModel.MySQLEQQueryEntities db = new MySQLContextModel.MySQLEQQueryEntities())
                    {
                        List<GetSecurityUserViewModel> userData = db.tqqaspnetusers
                          .Include(e => e.tqqsecurityoptions)
                          .Include(e => e.tqquserdatabases.Select(udb => udb.tqqdatabase))
                          .Include(e => e.tqqaspnetuserroles.Select(ur => ur.tqqaspnetrole))
                          .AsEnumerable()
                          .OrderBy(s => s.UserName)
                          .Select(f => {
                              // Get user data
                              GetSecurityUserViewModel user = Mapper.Map<GetSecurityUserViewModel>(f);
                              // As in the SQL Server branch, only the first security option row
                              // feeds the recalculated PasswordEffectiveDays.
                              if (f.tqqsecurityoptions.FirstOrDefault() != null)
                              {
                                  var UserSecurityOption = f.tqqsecurityoptions.FirstOrDefault();
                                  user.SecurityOptions.FirstOrDefault().PasswordEffectiveDays
                                      = CalculatorExpirePasswordDay(
                                              UserSecurityOption.PasswordEffectiveDays,
                                              UserSecurityOption.PasswordCreatedDate,
                                              UserSecurityOption.LastModifiedDate);
                              }
                              // Get user databases
                              user.Databases = f.tqquserdatabases
                                  .AsEnumerable()
                                  .Select(udb => Mapper.Map<GetDatabaseViewModel>(udb.tqqdatabase)).ToList();
                              // Get user roles
                              user.SecurityRoles = f.tqqaspnetuserroles
                                  .AsEnumerable()
                                  .Select(ur =>
                                  {
                                      // Permission flags again come from the tqqaspnetuserroles
                                      // link row, not from the role.
                                      GetSecurityRoleViewModel role = Mapper.Map<GetSecurityRoleViewModel>(ur.tqqaspnetrole);
                                      role.UseQQ = ur.UseQQ;
                                      role.ManageQQ = ur.ManageQQ;
                                      role.ManageView = ur.ManageView;
                                      role.SettingsAdmin = ur.SettingsAdmin;
                                      role.SecurityAdmin = ur.SecurityAdmin;
                                      role.UpdateAppData = ur.UpdateAppData;
                                      role.ManageFunction = ur.ManageFunction;
                                      return role;
                                  }).ToList();
                              // Check if system default user
                              user.IsDefault = Constants.DefaultUser.Contains(f.UserName);
                              // Return data
                              return user;
                          }).ToList();

                        // The single-page wrapper is built exactly as in the SQL Server branch.
                        GetSecurityUsersViewModel returnData = new GetSecurityUsersViewModel();
                        returnData.Data = userData;
                        returnData.ItemPerPage = userData.Count;
                        returnData.TotalItems = userData.Count;
                        returnData.CurrentPage = 1;
                        
                        // Return data
                        return Ok(returnData);
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.PostgreSQL)
                {
                    // PostgreSQL has no Entity Framework path here. The helper's result is
                    // returned directly, without the paging wrapper built in this method.
                    return Ok(AccountPostgreSQL.GetAllUsersPostgreSQL());
                }
                else
                {
                    // Any other configured system value produces a 404 with a fixed message
                    // instead of an exception.
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, "Cannot identify system database type."));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Reset password use default
        [Route("ResetPasswordDefault")]
        [HttpPost]
        [ResponseType(typeof(BooleanViewModel))]
        public async Task<IHttpActionResult> ResetPasswordDefault(ResetPasswordDefaultBindingModel model)
        {
            try
            {
                // PostgreSQL is not handled in this method and falls through to the final else,
                // like any unrecognised system.
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    // Check if there is username
                    if (model.Username == null || model.Username == string.Empty)
                    {
                        // All validation failures are returned as 417 Expectation Failed, each
                        // with a different message. The checks run in order: empty username,
                        // unknown user, then password format.
                        return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed,
                            "Cannot reset password because username is empty!"));
                    }
                    // Check if there is no record on selected username
                    if (!UsersContextHelper.CheckIfUserExist(model.Username))
                    {
                        // Existence is checked through UsersContextHelper, which opens its own
                        // data access instead of using the context created below.
                        return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed,
                            "Cannot reset password because cannot identify selected user!"));
                    }
                    // Check if new password matches password format
                    if (!PasswordHelper.ValidatePassword(model.NewPassword, ConnectionSQLModel.AppFilePath + Constants.UserUploadPath))
                    {
                        // The password rules are checked by PasswordHelper against a path made
                        // from the application file path plus Constants.UserUploadPath.
                        return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed,
                            "Cannot reset password because your password does not match password format!"));
                    }
                    // Declare instance for model
                    using (SQLServerEQQueryEntities db = new SQLServerEQQueryEntities())
                    {
                        // These out variables are filled by ShareDataToServices. This method does
                        // not read them afterwards.
                        tQQSecurityOption securityData;
                        HashSet<tQQSecurityPasswordHistory> passwordHistoryData;
                        tQQPasswordOption passwordOptionData;
                        // Passing the data to shared function
                        if (!AuthenticationHelper.ShareDataToServices(
                            model.Username, model.NewPassword, false,
                            out securityData, out passwordHistoryData, out passwordOptionData))
                        {
                            // A false result from ShareDataToServices is always reported as a
                            // reused password, whatever the helper's actual reason for refusing.
                            return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed, 
                                "Failed to reset password because password already used!"));
                        }
                        // Set current user property to database
                        int petScope = 2;
                        // Together with petScope, these values identify which option row
                        // LoginsContextHelper.GetOption returns. They are passed through
                        // unchanged.
                        int petType = 5;
                        int petTypeValue = 1;
                        // GetOption loads the row outside this context. AddOrUpdate then matches
                        // it by key in this context and either inserts it or marks it for update.
                        tQQOption optionData = LoginsContextHelper.GetOption(petScope, petType, petTypeValue);
                        // If no matching option exists, nothing is written to the option table,
                        // but the save and the outbound trigger still run.
                        if (optionData != null)
                        {
                            // The reset user's name is stored as the option's PropertyValue.
                            optionData.PropertyValue = model.Username;
                            db.Set<tQQOption>().AddOrUpdate(optionData);
                        }
                        // SaveChangesAsync returns the count of rows written. The method returns
                        // success whether that count is zero or more.
                        Int32 affectedRows;
                        // TaskTimer.TriggerOutboundData runs only after a successful save. A save
                        // failure skips it and turns the exception into a 417 carrying
                        // GetProperErrorMessage text.
                        try
                        {
                            // Save to database
                            affectedRows = await db.SaveChangesAsync();
                            // Update created record
                            TaskTimer.TriggerOutboundData();
                            // Return successfully http status code
                            return Ok(new BooleanViewModel { ReturnValue = true });
                        }
                        catch (Exception ex)
                        {
                            // Return http response message
                            return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed, ex.GetProperErrorMessage()));
                        }
                    }
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    // Check if there is username
                    if (model.Username == null || model.Username == string.Empty)
                    {
                        // MySQL validation mirrors the SQL Server branch step for step, with the
                        // same order and messages.
                        return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed,
                            "Cannot reset password because username is empty!"));
                    }
                    // Check if there is no record on selected username
                    if (!UsersContextHelper.CheckIfUserExist(model.Username))
                    {
                        return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed,
                            "Cannot reset password because cannot identify selected user!"));
                    }
                    // Check if new password matches password format
                    if (!PasswordHelper.ValidatePassword(model.NewPassword, ConnectionSQLModel.AppFilePath + Constants.UserUploadPath))
                    {
                        return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed,
                            "Cannot reset password because your password does not match password format!"));
                    }
                    // Declare instance for model
                    using (MySQLContextModel.MySQLEQQueryEntities db = new MySQLContextModel.MySQLEQQueryEntities())
                    {
                        // These are the MySQL entity types for the same out values
                        // ShareDataToServices fills in the SQL Server branch.
                        MySQLContextModel.tqqsecurityoption securityData;
                        HashSet<MySQLContextModel.tqqsecuritypasswordhistory> passwordHistoryData;
                        MySQLContextModel.tqqpasswordoption passwordOptionData;
                        // Passing the data to shared function
                        if (!AuthenticationHelper.ShareDataToServices(
                            model.Username, model.NewPassword, false,
                            out securityData, out passwordHistoryData, out passwordOptionData))
                        {
                            // As above, any false result from the helper is reported as a reused
                            // password.
                            return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed,
                                "Failed to reset password because password already used!"));
                        }
                        // Set current user property to database
                        int petScope = 2;
                        int petType = 5;
                        int petTypeValue = 1;
                        // The same scope, type and value select the option row, here as the MySQL
                        // tqqoption entity.
                        MySQLContextModel.tqqoption optionData = LoginsContextHelper.GetOption(petScope, petType, petTypeValue);
                        if (optionData != null)
                        {
                            optionData.PropertyValue = model.Username;
                            // The upsert matches the existing row by key in the MySQL context
                            // before saving.
                            db.Set<MySQLContextModel.tqqoption>().AddOrUpdate(optionData);
                        }
                        Int32 affectedRows;
                        // A successful save is followed by the outbound trigger and a true result.
                        // Save errors return 417 without triggering it.
                        try
                        {
                            // Save to database
                            affectedRows = await db.SaveChangesAsync();
                            // Update created record
                            TaskTimer.TriggerOutboundData();
                            // Return successfully http status code
                            return Ok(new BooleanViewModel { ReturnValue = true });
                        }
                        catch (Exception ex)
                        {
                            // Return http response message
                            return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.ExpectationFailed, ex.GetProperErrorMessage()));
                        }
                    }
                }
                else
                {
                    // Systems other than SQL Server and MySQL, PostgreSQL included, get a 404
                    // carrying ConnectionSQLModel.ErrorDBType.
                    return ResponseMessage(Request.CreateErrorResponse(HttpStatusCode.NotFound, ConnectionSQLModel.ErrorDBType));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
