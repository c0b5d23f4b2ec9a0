/*
 * Handles the MySQL side of the query repository. It changes the status of saved query records
 * (void, inactivate, activate, mark all saved) and lists the columns of a table or view. Every
 * method opens its own context and rejects a missing or locked-out user and a missing or inactive
 * database config before it does anything else. The status methods then load the query record by
 * SQLExecId and find target status rows by matching their description text to an enum description.
 * They set StatusId, stamp the change date and save. IsSuccess is true only when SaveChanges
 * reports at least one written entry. The column lookup runs a parameterised raw query against
 * INFORMATION_SCHEMA instead of the tracked tables.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.PartialClasses;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web.Configuration;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepository : IManageQueryRepository
    {
        #region MySQL
        /// <summary>
        /// Voids a query only when its current StatusId is numerically at or above the InProcess
        /// row's id, so status ids are treated as an ordering. For example, if InProcess is id 2, a
        /// query at 3 becomes Void, while a query at 1 returns IsSuccess false and nothing is
        /// written.
        /// </summary>
        private BooleanViewModel VoidQueryMySQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                // A user with LockoutEnabled set counts as inactive here, which is the same
                // outcome as an unknown id.
                var user = context.tqqaspnetusers.Where(s => s.Id == userId 
                && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // Here the database config only gates the call; none of its values are used later
                // in this method.
                var databaseConfig = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId 
                && s.IsActive == true).FirstOrDefault();
                if (databaseConfig == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var updateObj = context.tqqsqlexecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (updateObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // FirstOrDefault is what actually runs the query, so a null here means no record
                // has this SQLExecId.
                var n = updateObj.FirstOrDefault();
                if (n == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                BooleanViewModel result = new BooleanViewModel(false);                

                // If no status row carries the InProcess description, the whole status check is
                // skipped. The record is still saved, and only ChangedBy and the date change.
                string sttStrProcess = Utility.GetEnumDescription(Status.InProcess);
                var sql_stt = context.tqqstatus.Where(a => a.StatusDescription == sttStrProcess).FirstOrDefault();
                if (sql_stt != null)
                {
                    if (n.StatusId >= sql_stt.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Status.Void);
                        var stt = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        // A missing Void row leaves StatusId as it was, but the save below still
                        // goes ahead.
                        if (stt != null)
                        {
                            n.StatusId = stt.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                // The audit field stores the user name rather than the user id.
                n.ChangedBy = user.UserName;
                n.DateLastChanged = DateTime.Now;

                // Marking the entity Modified makes SaveChanges update all of its scalar columns.
                // Because DateLastChanged was just set, one row is normally written even when
                // StatusId did not change.
                context.tqqsqlexecs.Attach(n);
                context.Entry<tqqsqlexec>(n).State = EntityState.Modified;                
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }

        /// <summary>
        /// Inactivates a query only when it is exactly in Active status. Any other status, for
        /// example Generated or Void, returns IsSuccess false without a write.
        /// </summary>
        private BooleanViewModel InactivateQueryMySQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var user = context.tqqaspnetusers.Where(s => s.Id == userId
                && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var databaseConfig = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId
                && s.IsActive == true).FirstOrDefault();
                if (databaseConfig == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var updateObj = context.tqqsqlexecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (updateObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var n = updateObj.FirstOrDefault();
                if (n == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                BooleanViewModel result = new BooleanViewModel(false);                               

                string sttStrAct = Utility.GetEnumDescription(Status.Active);
                var sql_stt = context.tqqstatus.Where(a => a.StatusDescription == sttStrAct).FirstOrDefault();
                // As in the void path, a missing Active row bypasses the check, and the record is
                // saved with only the audit fields updated.
                if (sql_stt != null)
                {
                    if (n.StatusId == sql_stt.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Status.Inactive);
                        var stt = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        // If the Inactive row is missing, the status stays Active, yet the save
                        // below still reports success.
                        if (stt != null)
                        {
                            n.StatusId = stt.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                n.ChangedBy = user.UserName;
                n.DateLastChanged = DateTime.Now;

                context.tqqsqlexecs.Attach(n);
                context.Entry<tqqsqlexec>(n).State = EntityState.Modified;
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }

        /// <summary>
        /// Activation checks several things in order, and any failure throws before a write. First,
        /// the view named by FromObjectName, if it is registered, must be Active. Next, a set
        /// CollectionId must name one of the query's creator columns. Then the current status must
        /// be Generated or Inactive. Finally, the license must allow another active query.
        /// </summary>
        private BooleanViewModel ActivateQueryMySQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var user = context.tqqaspnetusers.Where(s => s.Id == userId 
                && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var databaseConfig = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId
                && s.IsActive == true).FirstOrDefault();
                if (databaseConfig == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var updateObj = context.tqqsqlexecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (updateObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var updatedObj = updateObj.FirstOrDefault();
                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // A FromObjectName with no tqqsqlviews row passes this check. So does any view
                // when no Active status row exists.
                var viewTable = context.tqqsqlviews.Where(a 
                    => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if(viewTable != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Status.Active);
                    var stt_act = context.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)
                                             ).FirstOrDefault();
                    if(stt_act != null)
                    {
                        if(viewTable.StatusId != stt_act.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                if(!string.IsNullOrEmpty(updatedObj.CollectionId))
                {
                    // This Where runs in memory over the loaded navigation collection. The column
                    // name must therefore match CollectionId exactly, including case.
                    var sql_column = updatedObj.tqqsqlcreatorcolumns.Where(s => s.ColumnName == updatedObj.CollectionId).FirstOrDefault();
                    if (sql_column == null)
                    {
                        throw new Exception(string.Format("Collection Id field name '{0}' does not exist in list of columns!", updatedObj.CollectionId));
                    }
                }

                BooleanViewModel result = new BooleanViewModel(false);                                

                string sttStrGen = Utility.GetEnumDescription(Status.Generated);
                var sql_stt_gen = context.tqqstatus.Where(a => a.StatusDescription == sttStrGen
                                             ).FirstOrDefault();
                string sttStrInact = Utility.GetEnumDescription(Status.Inactive);
                var sql_stt_inact = context.tqqstatus.Where(a => a.StatusDescription == sttStrInact
                                             ).FirstOrDefault();
                string sttStrAllSaved = Utility.GetEnumDescription(Status.AllSaved);
                var sql_stt_allSaved = context.tqqstatus.Where(a => a.StatusDescription == sttStrAllSaved
                                             ).FirstOrDefault();
                // If either the Generated row or the Inactive row is missing, the transition check
                // is skipped. The record is then saved with unchanged status.
                if (sql_stt_gen != null && sql_stt_inact != null)
                {
                    if (updatedObj.StatusId == sql_stt_gen.StatusId
                        || updatedObj.StatusId == sql_stt_inact.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Status.Active);
                        var stt = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (stt != null)
                        {
                            // The license limit is checked only when the status is really about to
                            // become Active and before StatusId changes, so an exceeded limit
                            // throws with nothing saved. For example, a record already Active
                            // fails the Generated/Inactive test first and returns false without
                            // reaching this check.
                            bool isExceedActiveQuery = LicenseHelper.IsExceedActiveQuery(databaseConfig.Database);
                            if (isExceedActiveQuery)
                            {
                                throw new Exception("Number of active queries is exceeded license limitation.");
                            }
                            updatedObj.StatusId = stt.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }
                
                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                context.tqqsqlexecs.Attach(updatedObj);
                context.Entry<tqqsqlexec>(updatedObj).State = EntityState.Modified;
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }

        /// <summary>
        /// Sets the saved-state status with no check of the current status. The user serves only as
        /// a gate, since ChangedBy is not updated here.
        /// </summary>
        private BooleanViewModel SaveAllQueryMySQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var user = context.tqqaspnetusers.Where(s => s.Id == userId
                && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var databaseConfig = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId
                && s.IsActive == true).FirstOrDefault();
                if (databaseConfig == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var updateObj = context.tqqsqlexecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (updateObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var updatedObj = updateObj.FirstOrDefault();
                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                // The date is set before the status choice, so the entity is always dirty and
                // SaveChanges normally writes it.
                updatedObj.DateLastChanged = DateTime.Now;
                // Count reads the navigation collection of creator columns. One or more columns
                // gives AllSaved, and zero gives InProcess.
                if (updatedObj.tqqsqlcreatorcolumns.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Status.AllSaved);
                    var stt = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    // If the AllSaved or InProcess row is missing, the status is left as it was,
                    // but the date change is still saved.
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                else  //if the query doesn't have any saved column then we dont claim it as AllSaved
                {
                    string sttStr = Utility.GetEnumDescription(Status.InProcess);
                    var stt = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId =stt.StatusId;
                    }
                }
                context.tqqsqlexecs.Attach(updatedObj);
                context.Entry<tqqsqlexec>(updatedObj).State = EntityState.Modified;
                BooleanViewModel result = new BooleanViewModel(false);
                // IsSuccess reflects only whether SaveChanges wrote something, not which status
                // was applied.
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }

        /// <summary>
        /// Returns the name, data type and maximum character length of every column of
        /// FromObjectName. The rows are read through raw SQL on the same context's connection and
        /// mapped onto GetQueryViewColumnViewModel.
        /// </summary>
        private QueryViewToUseViewModel GetColumnsOfViewMySQL(QueryViewToUseBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var user = context.tqqaspnetusers.Where(s => s.Id == userId 
                && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var databaseConfig = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId
                && s.IsActive == true).FirstOrDefault();
                if (databaseConfig == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }                

                #region current
                // The aliases ColumnName, ISDataType and ISMaxChar must match the property names
                // of GetQueryViewColumnViewModel, because SqlQuery maps result columns to
                // properties by name. CHARACTER_MAXIMUM_LENGTH is NULL for non-character types.
                string strColumn = "select COLUMN_NAME as ColumnName," +
                "DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar" +
                " from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";
                // The object name is bound as a parameter instead of being spliced into the SQL
                // text. Any value, including an unknown name, therefore just yields no rows.
                MySqlParameter[] param = new MySqlParameter[]
                    {
                        new MySqlParameter
                        {
                            ParameterName = "@Table",
                            Value = model.FromObjectName,
                            Direction = ParameterDirection.Input
                        }
                    };

                // ToList runs the query immediately, inside the using block, before the context is
                // disposed. An unknown or empty object name produces an empty ViewColumnsList
                // rather than an error.
                var cols = context.Database.SqlQuery<GetQueryViewColumnViewModel>(strColumn, param).ToList();
                QueryViewToUseViewModel qView = new QueryViewToUseViewModel()
                {
                    ViewColumnsList = cols
                };
                return qView;
                #endregion
            }
        }
        #endregion
    }
}
