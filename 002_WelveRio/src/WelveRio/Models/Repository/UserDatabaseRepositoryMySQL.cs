/*
 * Creates and reads the record linking a user to a database in MySQL, using the lower-case
 * tqquserdatabase entity. CreateUserDatabase validates both referenced ids, then the caller's
 * role, before the private insert rejects a duplicate DatabaseId and UserId pair and saves the
 * row. GetUserDatabase returns the id of the matching row or throws. Each operation opens and
 * disposes its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.IRepository;
using WelveRio.Helpers;

namespace WelveRio.Models.Repository
{
    public class UserDatabaseRepositoryMySQL : UserDatabaseRepositoryBase
    {
        /// <summary>
        /// Factory for MySQL contexts; both private methods call Create inside a using block.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;
        private readonly IUtilityWrapper _utilityWrapper;

        public UserDatabaseRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext, IUtilityWrapper utilityWrapper)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
        }

        public override GetUserDatabaseViewModel GetUserDatabase(GetUserDatabaseBindingModel model)
        {
            try
            {
                return GetUserDatabaseMySQL(model);
            }
            catch (Exception exception)
            {
                // Rethrows the caught exception as is, keeping its stack trace.
                throw;
            }
        }

        public override CreateUserDatabaseViewModel CreateUserDatabase(CreateUserDatabaseBindingModel model, string userId)
        {
            try
            {
                // Both ids are passed as strings; only the user id entry sets ValueQuoteWrap.
                var verifyForeignKeys = new List<KeyWithTwoValuesPair>
                {
                    new KeyWithTwoValuesPair() { Key = "tQQAspNetUsers", Value1 = "Id", Value2 = model.UserId.ToString(), ValueQuoteWrap = true }
                    ,
                    new KeyWithTwoValuesPair() { Key = "tQQDatabase", Value1 = "DatabaseId", Value2 = model.DatabaseId.ToString(), ValueQuoteWrap = false }
                };

                var foreignKeyDoesNotExist = _utilityWrapper.VerifyForeignKeys(verifyForeignKeys);
                // A non-empty result puts every returned item into one message, joined by ", ".
                if (foreignKeyDoesNotExist.Count > 0)
                {
                    string message = string.Format("Foreign Key(s) does not exist: {0}", string.Join(", ", foreignKeyDoesNotExist));
                    throw new Exception(message);
                }

                Constants.EQQRole role = Constants.EQQRole.SettingsAdmin;
                Constants.EQQPermissionLevel permissionLevel = Constants.EQQPermissionLevel.Use;
                // Authorization uses userId, the acting user, while the duplicate check and lookup
                // use model.UserId; this is reached only when no key is missing.
                bool verified = _utilityWrapper.VerifyUserRole(userId, role, permissionLevel);
                if (!verified)
                {
                    string message = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(role), permissionLevel);
                    throw new Exception(message);
                }

                // Reached only when both checks pass.
                return CreateUserDatabaseMySQL(model, userId);
            }

            catch (Exception exception)
            {
                throw;
            }
        }

        private CreateUserDatabaseViewModel CreateUserDatabaseMySQL(CreateUserDatabaseBindingModel model, string userId)
        {
            using (MySQLEQQueryEntities dbContext = _mySQLEQQDbContext.Create())
            {
                // The duplicate check runs in the same context as the insert, before Add, so an
                // existing pair throws without writing anything.
                tqquserdatabase existingRecord = dbContext.tqquserdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.UserId == model.UserId).FirstOrDefault();
                if (existingRecord != null)
                {
                    string message = "Target User has been set permission already for target Database.";
                    throw new Exception(message);
                }

                // AutoMapper's static Mapper builds the new entity from the binding model.
                tqquserdatabase record = Mapper.Map<tqquserdatabase>(model);
                dbContext.tqquserdatabases.Add(record);
                dbContext.SaveChanges();
                // The returned id is taken from the entity after SaveChanges.
                return new CreateUserDatabaseViewModel()
                {
                    UserDatabaseId = record.UserDatabaseId
                };
            }

        }

        private GetUserDatabaseViewModel GetUserDatabaseMySQL(GetUserDatabaseBindingModel model)
        {
            using (MySQLEQQueryEntities dbContext = _mySQLEQQDbContext.Create())
            {
                tqquserdatabase databaseSetting = dbContext.tqquserdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.UserId == model.UserId).FirstOrDefault();
                if (databaseSetting == null)
                {
                    // The message names "tQQUserDatabases" here too, so it reads "tQQUserDatabases
                    // is not found."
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
