/*
 * Changes the lifecycle status of a stored query row in tQQSQLExecs through an Entity Framework
 * context, and reads column metadata for a named table or view. Each method opens its own context,
 * confirms the calling user exists with LockoutEnabled false and the chosen database is active,
 * then loads the query row by SQLExecId. Status rows are found by matching StatusDescription
 * against the text that Utility.GetEnumDescription gives for a Constants.Status value, so
 * transitions compare StatusId values. A refused transition returns false without saving, missing
 * records throw, and otherwise IsSuccess is true when SaveChanges reports at least one affected
 * row.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using WelveRio.Helpers;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepository: IManageQueryRepository
    {
        /// <summary>
        /// Moves a query to Void only if its StatusId is numerically at or above the InProcess
        /// StatusId, so this relies on the id order of the status rows. For example, with InProcess
        /// as id 3, a query at 5 becomes Void and one at 2 returns false. If the InProcess row is
        /// missing, the check is skipped and only ChangedBy and DateLastChanged are written.
        /// </summary>
        private BooleanViewModel VoidQueryMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            // The context is disposed when the using block ends, and each method creates its own,
            // so no tracked state carries over between calls.
            using (var _context = new SQLServerEQQueryEntities())
            {
                //query
                var _currentUserSql = _context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                // A user whose LockoutEnabled is true is treated the same as an unknown id, and
                // the call stops before any change.
                if (_currentUserSql == null) { throw new Exception("User Id is not found or inactive."); }

                // active db
                var _currentDatabaseSql = _context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                // An inactive or unknown database aborts the call with an exception before the
                // query row is touched.
                if (_currentDatabaseSql == null) { throw new Exception("Database Id is not found or inactive."); }

                var objSql = _context.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (objSql == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }
                // FirstOrDefault runs the query here and yields null when no row has this
                // SQLExecId.
                var updatedObj = objSql.FirstOrDefault();
                if (updatedObj == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }
                // Starts as false; it stays false on a refused transition, otherwise SaveChanges
                // sets it.
                var voidObj = new BooleanViewModel(false);

                // check active
                string sttStrProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var sttProcessSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStrProcess).FirstOrDefault();
                if (sttProcessSql != null)
                {
                    if (updatedObj.StatusId >= sttProcessSql.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Void);
                        var sttSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        // If no Void status row exists, StatusId is left unchanged, but the audit
                        // fields below are still saved.
                        if (sttSql != null)
                        {
                            updatedObj.StatusId = sttSql.StatusId;
                        }
                    }
                    else
                    {
                        voidObj.IsSuccess = false;
                        return voidObj;
                    }
                }

                updatedObj.ChangedBy = _currentUserSql.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // The entity is already tracked by this context; setting the state to Modified
                // makes SaveChanges write every column of the row, not only the changed ones.
                _context.tQQSQLExecs.Attach(updatedObj);
                _context.Entry(updatedObj).State = EntityState.Modified;
                voidObj.IsSuccess = _context.SaveChanges() > 0;
                return voidObj;
            }
        }

        /// <summary>
        /// Moves a query to Inactive only when its StatusId equals the Active StatusId exactly; any
        /// other current status returns false without saving. If the Active row is missing, the
        /// status is untouched and only the audit fields are saved.
        /// </summary>
        private BooleanViewModel InactivateQueryMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var _context = new SQLServerEQQueryEntities())
            {
                //query
                var _currentUserSql = _context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (_currentUserSql == null) { throw new Exception("User Id is not found or inactive."); }

                // active db
                var _currentDatabaseSql = _context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (_currentDatabaseSql == null) { throw new Exception("Database Id is not found or inactive."); }

                var objSql = _context.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (objSql == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }
                var updatedObj = objSql.FirstOrDefault();
                if (updatedObj == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }
                var voidObj = new BooleanViewModel(false);

                // check active
                string sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
                var sttActSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStrAct).FirstOrDefault();
                if (sttActSql != null)
                {
                    if (updatedObj.StatusId == sttActSql.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
                        var sttSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        // A missing Inactive status row leaves StatusId as it was while the audit
                        // fields are still updated.
                        if (sttSql != null)
                        {
                            updatedObj.StatusId = sttSql.StatusId;
                        }
                    }
                    else
                    {
                        voidObj.IsSuccess = false;
                        return voidObj;
                    }
                }

                updatedObj.ChangedBy = _currentUserSql.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                _context.tQQSQLExecs.Attach(updatedObj);
                _context.Entry(updatedObj).State = EntityState.Modified;
                voidObj.IsSuccess = _context.SaveChanges() > 0;
                return voidObj;
            }
        }

        /// <summary>
        /// Moves a query to Active from Generated or Inactive only, after checking that its source
        /// view is active, that CollectionId names one of its columns and that the license limit is
        /// not reached. Any other current status returns false without saving.
        /// </summary>
        private BooleanViewModel ActivateQueryMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var _context = new SQLServerEQQueryEntities())
            {
                //query
                var _currentUserSql = _context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (_currentUserSql == null) { throw new Exception("User Id is not found or inactive."); }

                // active db
                var _currentDatabaseSql = _context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (_currentDatabaseSql == null) { throw new Exception("Database Id is not found or inactive."); }

                // Include loads the creator columns with the query, so the CollectionId check
                // below runs in memory on the loaded collection.
                var objSql = _context.tQQSQLExecs.Include("tQQSQLCreatorColumns").Where(s => s.SQLExecId == model.SQLExecId);
                if (objSql == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }
                var updatedObj = objSql.FirstOrDefault();
                if (updatedObj == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }

                // check view
                var viewObj = _context.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if (viewObj != null)
                {
                    // check view To Use is active 
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var sttActiveSql = _context.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (sttActiveSql != null)
                    {
                        // A view whose status is anything but Active blocks activation with an
                        // exception.
                        if (viewObj.StatusId != sttActiveSql.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // An empty or null CollectionId skips this check; otherwise it must equal a
                // ColumnName exactly, compared in memory as an ordinal, case-sensitive string
                // match.
                if (!string.IsNullOrEmpty(updatedObj.CollectionId))
                {
                    var checkCol = updatedObj.tQQSQLCreatorColumns.Where(s => s.ColumnName == updatedObj.CollectionId)
                    .FirstOrDefault();
                    if (checkCol == null)
                    {
                        throw new Exception(string.Format("Collection Id field name '{0}' does not exist in list of columns!", updatedObj.CollectionId));
                    }
                }
                var voidObj = new BooleanViewModel(false);

                // change status
                string sttStrGen = Utility.GetEnumDescription(Constants.Status.Generated);
                var sttGenSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStrGen).FirstOrDefault();
                string sttStrInact = Utility.GetEnumDescription(Constants.Status.Inactive);
                var sttInactSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStrInact).FirstOrDefault();
                string sttStrAllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                var sttAllSavedSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStrAllSaved).FirstOrDefault();
                // If either the Generated or Inactive status row is missing, the transition check
                // is skipped and only ChangedBy and DateLastChanged are saved.
                if (sttGenSql != null && sttInactSql != null)
                {
                    if(updatedObj.StatusId == sttGenSql.StatusId || updatedObj.StatusId == sttInactSql.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Active);
                        var sttSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (sttSql != null)
                        {
                            // check license limit
                            bool addNew = LicenseHelper.IsExceedActiveQuery(_currentDatabaseSql.Database);
                            if (addNew)
                            {
                                throw new Exception("Number of active queries is exceeded license limitation.");
                            }

                            updatedObj.StatusId = sttSql.StatusId;
                        }
                    }
                    else
                    {
                        voidObj.IsSuccess = false;
                        return voidObj;
                    }
                }

                updatedObj.ChangedBy = _currentUserSql.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                _context.tQQSQLExecs.Attach(updatedObj);
                _context.Entry(updatedObj).State = EntityState.Modified;
                voidObj.IsSuccess = _context.SaveChanges() > 0;
                return voidObj;
            }
        }

        /// <summary>
        /// Sets the query to AllSaved when it has at least one creator column and to InProcess when
        /// it has none. For example, three columns give AllSaved and zero give InProcess. Unlike
        /// the other transitions, no prior status is required and ChangedBy is not updated.
        /// </summary>
        private BooleanViewModel SaveAllQueryMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var _context = new SQLServerEQQueryEntities())
            {
                //query
                var _currentUserSql = _context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (_currentUserSql == null) { throw new Exception("User Id is not found or inactive."); }

                // active db
                var _currentDatabaseSql = _context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (_currentDatabaseSql == null) { throw new Exception("Database Id is not found or inactive."); }

                var objSql = _context.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (objSql == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }
                var updatedObj = objSql.FirstOrDefault();
                if (updatedObj == null) { throw new Exception(string.Format("{0} is not found.", "Query")); }

                // change status
                updatedObj.DateLastChanged = DateTime.Now;
                // The count is read through the tQQSQLCreatorColumns navigation property of the
                // loaded row.
                if (updatedObj.tQQSQLCreatorColumns.Count > 0)
                {
                    // change status
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var sttSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    // When the matching status row is missing, StatusId is kept and only
                    // DateLastChanged is saved.
                    if (sttSql != null)
                    {
                        updatedObj.StatusId = sttSql.StatusId;
                    }
                }
                else
                {
                    // change status
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var sttSql = _context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttSql != null)
                    {
                        updatedObj.StatusId = sttSql.StatusId;
                    }
                }

                _context.tQQSQLExecs.Attach(updatedObj);
                _context.Entry(updatedObj).State = EntityState.Modified;
                var voidObj = new BooleanViewModel(false);
                // The result is false only when SaveChanges affects no rows; a missing record
                // throws earlier instead.
                voidObj.IsSuccess = _context.SaveChanges() > 0;
                return voidObj;
            }
        }

        /// <summary>
        /// Lists the columns of the table or view named by FromObjectName by reading
        /// INFORMATION_SCHEMA.COLUMNS on this context's own connection, after the same user and
        /// database checks as the status methods.
        /// </summary>
        private QueryViewToUseViewModel GetColumnsOfViewMSSQL(QueryViewToUseBindingModel model, string userId)
        {
            using (var _context = new SQLServerEQQueryEntities())
            {
                //query
                var _currentUserSql = _context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (_currentUserSql == null) { throw new Exception("User Id is not found or inactive."); }

                // active db
                var _currentDatabaseSql = _context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (_currentDatabaseSql == null) { throw new Exception("Database Id is not found or inactive."); }

                // The aliases match the property names of GetQueryViewColumnViewModel, which
                // SqlQuery relies on to map each result column to a property by name.
                string query = "select COLUMN_NAME as ColumnName," +
                                    "DATA_TYPE as ISDataType," +
                                    "CHARACTER_MAXIMUM_LENGTH as ISMaxChar " +
                                    "from INFORMATION_SCHEMA.COLUMNS " +
                                    "where TABLE_NAME = @Table";
                // The name is passed as a parameter value rather than joined into the SQL text.
                // Only TABLE_NAME is filtered, so objects with the same name in different schemas
                // all contribute their columns.
                SqlParameter[] param = {
                    new SqlParameter()
                    {
                        ParameterName = "@Table",
                        Value = model.FromObjectName,
                        Direction = System.Data.ParameterDirection.Input
                    }
                };

                // An unknown name yields an empty list rather than an error.
                var dt = _context.Database.SqlQuery<GetQueryViewColumnViewModel>(query, param).ToList();
                var resultsObj = new QueryViewToUseViewModel() { ViewColumnsList = dt };
                return resultsObj;
            }
        }
    }
}
