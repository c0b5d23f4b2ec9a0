/*
 * Creates and reads rows that link a user to a database, sending each request to an Entity
 * Framework context for SQL Server or for MySQL according to ConnectionSQLModel.DBSystem. Create
 * first checks that the referenced user and database rows exist and that the calling user holds
 * the required role level. It then hands off to a backend method that rejects a duplicate pair,
 * maps the binding model to an entity, saves it and returns its id. Get looks up the same user and
 * database pair and throws when no row matches. Each backend method opens and disposes its own
 * context, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using static WelveRio.Helpers.Utility;
using ModelMSSQL = WelveRio.Models.ModelContexts.SQLServerContext;
using ModelMySQL = WelveRio.Models.ModelContexts.MySQLContext;

namespace WelveRio.Models.Repository
{
    public class UserDatabaseRepository : IUserDatabaseRepository
    {
        /// <summary>
        /// Returns null when DBSystem matches neither backend; the catch only rethrows, keeping the
        /// original stack trace.
        /// </summary>
        public GetUserDatabaseViewModel GetUserDatabase(GetUserDatabaseBindingModel model)
        {
            try
            {
                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    return GetUserDatabaseMSSQL(model);
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    return GetUserDatabaseMySQL(model);
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /*Create */
        public CreateUserDatabaseViewModel CreateUserDatabase(CreateUserDatabaseBindingModel model, string userId)
        {
            try
            {
                /*Verify Foreign Key*/
                List<KeyWithTwoValuesPair> ListForeignKeys = new List<KeyWithTwoValuesPair>();
                // Each entry names a table, a column and the value to look for; the user id is
                // marked for quote wrapping and the database id is not.
                ListForeignKeys.Add(
                    new KeyWithTwoValuesPair()
                    {
                        Key = "tQQAspNetUsers",
                        Value1 = "Id",
                        Value2 = (model.UserId).ToString(),
                        ValueQuoteWrap = true
                    } 
                );
                ListForeignKeys.Add(
                    new KeyWithTwoValuesPair()
                    {
                        Key = "tQQDatabase",
                        Value1 = "DatabaseId",
                        Value2 = (model.DatabaseId).ToString(),
                        ValueQuoteWrap = false
                    } 
                );

                var CheckForeignKeys = Utility.VerifyForeignKeys(ListForeignKeys);
                // A non-empty result means at least one referenced row is missing, and every
                // returned entry is joined with commas into the message.
                if (CheckForeignKeys.Count > 0) {
                    string ErrMsg = string.Format("Foreign Key(s) does not exist: {0}", string.Join(", ", CheckForeignKeys));
                    throw new Exception(ErrMsg);
                }

                /*Verify Permission*/
                var RoleForTargetAction = Constants.EQQRole.SettingsAdmin;
                var LevelForTargetAction = Constants.EQQPermissionLevel.Use;

                // The role check uses the caller's userId, not model.UserId, so the caller may be
                // a different user from the one being granted access. It runs after the foreign
                // key check, so a missing reference is reported before a permission failure.
                var VerifyPermission = Utility.VerifyUserRole(userId, RoleForTargetAction, LevelForTargetAction);
                if (!VerifyPermission)
                {
                    string ErrMsg = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(RoleForTargetAction), LevelForTargetAction.ToString());
                    throw new Exception(ErrMsg);
                }

                if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MSSQL)
                {
                    return CreateUserDatabaseMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == Constants.DBSystemName.MySQL)
                {
                    return CreateUserDatabaseMySQL(model, userId);
                }
                // Reached only after both checks pass, when DBSystem is neither backend.
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The duplicate lookup, insert and save all run on the same context instance, which is
        /// disposed when the using block ends.
        /// </summary>
        private CreateUserDatabaseViewModel CreateUserDatabaseMSSQL(CreateUserDatabaseBindingModel model, string userId)
        {
            using (var DB = new ModelMSSQL.SQLServerEQQueryEntities())
            {
                //Check if Duplicate
                var Database = DB.tQQUserDatabases
                                .Where(s => s.DatabaseId == model.DatabaseId && s.UserId == model.UserId)
                                .FirstOrDefault();

                // An existing row for the same DatabaseId and UserId aborts the insert, so this
                // path never adds a second row for one pair.
                if (Database != null)
                {
                    string ErrorMsg = "Target User has been set permission already for target Database.";
                    throw new Exception(ErrorMsg);
                }

                //Insert
                var NewData = Mapper.Map<ModelMSSQL.tQQUserDatabase>(model);

                // The entity comes from the AutoMapper static Mapper, which needs a map from the
                // binding model to tQQUserDatabase configured before this runs.
                DB.tQQUserDatabases.Add(NewData);

                // UserDatabaseId is read only after SaveChanges, because the row is written to the
                // database here.
                DB.SaveChanges();

                //Outputs
                var ResultData = new CreateUserDatabaseViewModel
                {
                    UserDatabaseId = NewData.UserDatabaseId
                };

                return ResultData;
            }
        }

        private GetUserDatabaseViewModel GetUserDatabaseMSSQL(GetUserDatabaseBindingModel model)
        {
            using (var DB = new ModelMSSQL.SQLServerEQQueryEntities())
            {
                var Data = DB.tQQUserDatabases
                                .Where(s => s.DatabaseId == model.DatabaseId && s.UserId == model.UserId)
                                .FirstOrDefault();
                // A missing pair is an error rather than a null result, and both backends use the
                // same message naming tQQUserDatabases.
                if (Data == null)
                {
                    string ErrorMsg = string.Format("{0} is not found.", "tQQUserDatabases");
                    throw new Exception(ErrorMsg);
                }

                var ResultData = new GetUserDatabaseViewModel
                {
                    UserDatabaseId = Data.UserDatabaseId,
                };

                return ResultData;
            }
        }

        /*MySQL*/
        private CreateUserDatabaseViewModel CreateUserDatabaseMySQL(CreateUserDatabaseBindingModel model, string userId)
        {
            // Follows the same duplicate check, mapping, save and id read as the SQL Server
            // version, against the MySQL context and its lowercase entity set.
            using (var DB = new ModelMySQL.MySQLEQQueryEntities())
            {
                //Check if Duplicate
                var Database = DB.tqquserdatabases
                                .Where(s => s.DatabaseId == model.DatabaseId && s.UserId == model.UserId)
                                .FirstOrDefault();

                if (Database != null)
                {
                    string ErrorMsg = "Target User has been set permission already for target Database.";
                    throw new Exception(ErrorMsg);
                }

                //Insert
                var NewData = Mapper.Map<ModelMySQL.tqquserdatabase>(model);

                DB.tqquserdatabases.Add(NewData);

                DB.SaveChanges();

                //Outputs
                var ResultData = new CreateUserDatabaseViewModel
                {
                    UserDatabaseId = NewData.UserDatabaseId
                };

                return ResultData;
            }
        }

        private GetUserDatabaseViewModel GetUserDatabaseMySQL(GetUserDatabaseBindingModel model)
        {
            using (var DB = new ModelMySQL.MySQLEQQueryEntities())
            {
                var Data = DB.tqquserdatabases
                                .Where(s => s.DatabaseId == model.DatabaseId && s.UserId == model.UserId)
                                .FirstOrDefault();
                // Throws the same message as the SQL Server lookup, so callers see the same error
                // whichever backend is active.
                if (Data == null)
                {
                    string ErrorMsg = string.Format("{0} is not found.", "tQQUserDatabases");
                    throw new Exception(ErrorMsg);
                }

                var ResultData = new GetUserDatabaseViewModel
                {
                    UserDatabaseId = Data.UserDatabaseId,
                };

                return ResultData;
            }
        }
    }
}
