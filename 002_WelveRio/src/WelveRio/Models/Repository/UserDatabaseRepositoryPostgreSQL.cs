/*
 * Creates and reads the record linking a user to a database in PostgreSQL. CreateUserDatabase runs
 * two guarded regions in order, foreign-key existence and then the caller's role, and any failure
 * throws before the insert is attempted. The private insert rejects an existing DatabaseId and
 * UserId pair, saves the mapped entity and returns its id; GetUserDatabase returns the id of the
 * matching row. Each operation uses a fresh context that is disposed on return.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public class UserDatabaseRepositoryPostgreSQL : UserDatabaseRepositoryBase
    {
        /// <summary>
        /// Context factory shared by both private methods; each call makes and disposes its own
        /// context.
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;
        private readonly IUtilityWrapper _utilityWrapper;

        public UserDatabaseRepositoryPostgreSQL(IPostgreSQLEQQDbContext postgreSQLEQQDbContext, IUtilityWrapper utilityWrapper)
        {
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }

        public override CreateUserDatabaseViewModel CreateUserDatabase(CreateUserDatabaseBindingModel model, string userId)
        {
            try
            {
                #region Verify Foreign Keys

                // The user entry uses key "tQQAspNetUser" and ValueQuoteWrap true, the database
                // entry ValueQuoteWrap false; both ids are sent as strings.
                var verifyForeignKeys = new List<KeyWithTwoValuesPair>
                {
                    new KeyWithTwoValuesPair() { Key = "tQQAspNetUser", Value1 = "Id", Value2 = model.UserId.ToString(), ValueQuoteWrap = true }
                    ,
                    new KeyWithTwoValuesPair() { Key = "tQQDatabase", Value1 = "DatabaseId", Value2 = model.DatabaseId.ToString(), ValueQuoteWrap = false }
                };

                var foreignKeyDoesNotExist = _utilityWrapper.VerifyForeignKeys(verifyForeignKeys);
                // Any missing key stops here, so the role check below is not reached for bad ids.
                if (foreignKeyDoesNotExist.Count > 0)
                {
                    string message = string.Format("Foreign Key(s) does not exist: {0}", string.Join(", ", foreignKeyDoesNotExist));
                    throw new Exception(message);
                }
                #endregion

                #region Verify role

                Constants.EQQRole role = Constants.EQQRole.SettingsAdmin;
                Constants.EQQPermissionLevel permissionLevel = Constants.EQQPermissionLevel.Use;

                // The check is made for userId, the acting user, not for model.UserId, the user
                // the record is created for.
                bool verified = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);

                if (!verified)
                {
                    // permissionLevel.ToString() gives the enum name, so Use yields "...
                    // '<SettingsAdmin description> - Use' for this action."
                    string message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permissionLevel.ToString());
                    throw new Exception(message);
                }
                #endregion

                return CreateUserDatabasePostgreSQL(model, userId);
            }
            catch (Exception exception)
            {
                throw;
            }
        }

        public override GetUserDatabaseViewModel GetUserDatabase(GetUserDatabaseBindingModel model)
        {
            try
            {
                return GetUserDatabasePostgreSQL(model);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private CreateUserDatabaseViewModel CreateUserDatabasePostgreSQL(CreateUserDatabaseBindingModel model, string userId)
        {
            using (PostgreSQLEQQueryEntities dbContext = _postgreSQLEQQDbContext.Create())
            {
                // An existing row for the same DatabaseId and UserId throws before Add, so nothing
                // is written for a duplicate pair.
                tQQUserDatabase existingRecord = dbContext.tQQUserDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.UserId == model.UserId).FirstOrDefault();
                if (existingRecord != null)
                {
                    string message = "Target User has been set permission already for target Database.";
                    throw new Exception(message);
                }

                tQQUserDatabase record = Mapper.Map<tQQUserDatabase>(model);
                dbContext.tQQUserDatabases.Add(record);
                // SaveChanges writes the row before UserDatabaseId is read into the result.
                dbContext.SaveChanges();
                return new CreateUserDatabaseViewModel()
                {
                    UserDatabaseId = record.UserDatabaseId
                };
            }

        }

        private GetUserDatabaseViewModel GetUserDatabasePostgreSQL(GetUserDatabaseBindingModel model)
        {
            using (PostgreSQLEQQueryEntities dbContext = _postgreSQLEQQDbContext.Create())
            {
                // FirstOrDefault yields null when no row matches both ids, which becomes
                // "tQQUserDatabases is not found."
                tQQUserDatabase databaseSetting = dbContext.tQQUserDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.UserId == model.UserId).FirstOrDefault();
                if (databaseSetting == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "tQQUserDatabases"));
                }

                return new GetUserDatabaseViewModel()
                {
                    UserDatabaseId = databaseSetting.UserDatabaseId
                };
            }

        }




    }
}
