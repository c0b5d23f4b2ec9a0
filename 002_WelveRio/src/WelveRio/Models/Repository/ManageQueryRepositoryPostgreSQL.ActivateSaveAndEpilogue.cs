/*
 * Implements four PostgreSQL-backed operations on a stored query row (tQQSQLExec): activating it,
 * recording that its columns are saved, listing a view's columns, and updating its epilogue and
 * metadata. Each method opens its own context from the factory and first requires an unlocked user
 * and an active database, throwing otherwise. It then loads or maps the query row and picks a new
 * StatusId by finding the status row whose description equals an enum description. Finally it
 * attaches the entity as Modified and reports success when SaveChanges writes at least one row. If
 * a status row cannot be found by its text, the status change is skipped rather than failing.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Npgsql;
using System;
using System.Data;
using System.Linq;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Moves a query to Active only when its current status is Generated or Inactive, after
        /// checking the license limit. For any other current status it returns false without
        /// writing anything. On success it also stamps ChangedBy and DateLastChanged.
        /// </summary>
        private BooleanViewModel ActivateQueryPostgreSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                #region validation
                // A user whose LockoutEnabled flag is set is treated the same as a missing user
                // and rejected.
                var usr = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (usr == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");
                #endregion

                tQQSQLExec updatedObj = context.tQQSQLExecs.FirstOrDefault(s => s.SQLExecId == model.SQLExecId);
                if (updatedObj == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                #region View Status validation
                // The check applies only when a view named like the query's FromObjectName exists
                // and an Active status row exists; otherwise activation proceeds.
                var viewToUse = context.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(updatedObj.FromObjectName));
                if (viewToUse != null)
                {
                    string sttActiveStr = Helpers.Utility.GetEnumDescription(Constants.Status.Active);
                    var sttActive = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));
                    if (sttActive != null && viewToUse.StatusId != sttActive.StatusId)
                        throw new Exception("View To Use is not active.");
                }
                #endregion

                #region Collection Id validation
                // When CollectionId is set, it must equal the name of one of the query's creator
                // columns exactly. For example, "OrderId" against columns Id and Name throws.
                if (!string.IsNullOrEmpty(updatedObj.CollectionId))
                {
                    var isCollectionIdFound = updatedObj.tQQSQLCreatorColumns.FirstOrDefault(s => s.ColumnName == updatedObj.CollectionId);
                    if (isCollectionIdFound == null)
                        throw new Exception(String.Format("Collection Id field name '{0}' does not exist in list of columns!", updatedObj.CollectionId));
                }
                #endregion

                var isOperationSuccess = new BooleanViewModel(false);

                //status part - start
                string sttStrGen = Helpers.Utility.GetEnumDescription(Constants.Status.Generated);
                var sttActivate = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrGen);

                string sttStrInact = Helpers.Utility.GetEnumDescription(Constants.Status.Inactive);
                var sttDeActivate = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrInact);

                string sttStrAllSaved = Helpers.Utility.GetEnumDescription(Constants.Status.AllSaved);
                var statusAllSaved = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStrAllSaved);

                // If either the Generated or the Inactive status row is missing, the whole
                // transition is skipped, but the row is still saved below with new ChangedBy and
                // DateLastChanged values.
                if (sttActivate != null && sttDeActivate != null)
                {
                    if (updatedObj.StatusId == sttActivate.StatusId || updatedObj.StatusId == sttDeActivate.StatusId)
                    {
                        string sttStr = Helpers.Utility.GetEnumDescription(Constants.Status.Active);
                        var sttAct = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                        if (sttAct != null)
                        {
                            // The license limit is checked before StatusId changes, so exceeding
                            // it throws with nothing saved.
                            var isExceedActiveQry = _licenseHelperWrapper.IsExceedActiveQuery(db.Database);
                            if (isExceedActiveQry)
                                throw new Exception("Number of active queries is exceeded license limitation.");

                            updatedObj.StatusId = sttAct.StatusId;
                        }
                    }
                    else
                    {
                        // Reached for any other current status, such as one already Active or
                        // AllSaved; the row is left untouched.
                        isOperationSuccess.IsSuccess = false;
                        return isOperationSuccess;
                    }
                }
               
                //status part - end

                updatedObj.ChangedBy = usr.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // Setting the state to Modified makes SaveChanges issue an update of all the
                // entity's properties, not just the changed ones.
                context.tQQSQLExecs.Attach(updatedObj);
                context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                // SaveChanges returns the number of affected rows; zero rows maps to false.
                isOperationSuccess.IsSuccess = context.SaveChanges() > 0 ? true : false;
                return isOperationSuccess;
            }
        }

        /// <summary>
        /// Stamps DateLastChanged and sets the status from the stored creator columns: AllSaved
        /// when there is at least one column, InProcess when there are none. Unlike the other
        /// methods here, it does not update ChangedBy.
        /// </summary>
        private BooleanViewModel SaveAllQueryPostgreSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                #region validation
                var usr = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (usr == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");
                #endregion

                tQQSQLExec updatedObj = context.tQQSQLExecs.FirstOrDefault(s => s.SQLExecId == model.SQLExecId);
                if (updatedObj == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                updatedObj.DateLastChanged = DateTime.Now;

                // For example, 3 stored creator columns selects AllSaved and 0 selects InProcess.
                // If the chosen status row is missing, StatusId keeps its old value.
                if (updatedObj.tQQSQLCreatorColumns.Count > 0)
                {
                    string sttStr = Helpers.Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var sttAct = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sttAct != null)
                    {
                        updatedObj.StatusId = sttAct.StatusId;
                    }
                }
                else
                {
                    string sttStr = Helpers.Utility.GetEnumDescription(Constants.Status.InProcess);
                    var sttAct = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sttAct != null)
                    {
                        updatedObj.StatusId = sttAct.StatusId;
                    }
                }

                context.tQQSQLExecs.Attach(updatedObj);
                context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;
                var isOperationSuccess = new BooleanViewModel(false);
                isOperationSuccess.IsSuccess = context.SaveChanges() > 0 ? true : false;
                return isOperationSuccess;
            }
        }

        /// <summary>
        /// Returns the name, data type and maximum character length of each column of the table or
        /// view named by FromObjectName. The lookup reads information_schema through _executor. The
        /// user and database are validated first, but the SQL itself filters only on the name.
        /// </summary>
        private QueryViewToUseViewModel GetColumnsOfViewPostgreSQL(QueryViewToUseBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                #region validation
                var usr = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (usr == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");
                #endregion

                // The aliases are double-quoted so PostgreSQL keeps their mixed case instead of
                // folding them to lower case. CHARACTER_MAXIMUM_LENGTH is null for non-character
                // types.
                var query = @"
                            SELECT 
                                COLUMN_NAME as ""ColumnName"",
                                DATA_TYPE AS ""IsDataType"", 
                                CHARACTER_MAXIMUM_LENGTH AS ""ISMaxChar""
                            FROM information_schema.COLUMNS
                            WHERE TABLE_NAME = @Table";
                var viewColumnsList = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(query,
                                                        new NpgsqlParameter[]
                                                        {
                                                    new NpgsqlParameter
                                                    {
                                                        // The name is passed as a parameter rather than
                                                        // concatenated into the SQL. TABLE_NAME is compared
                                                        // exactly, so the case must match the stored name.
                                                        ParameterName = "@Table",
                                                        Value = model.FromObjectName,
                                                        Direction = ParameterDirection.Input
                                                    }
                                                        }
                                                        ).ToList();
                return new QueryViewToUseViewModel
                {
                    ViewColumnsList = viewColumnsList
                };
            }
        }

        /// <summary>
        /// Builds a detached entity from the binding model through AutoMapper and saves it over the
        /// stored row after validating existence, name uniqueness and view status. Because the
        /// whole entity is marked Modified, every property is written, including any the mapping
        /// leaves unset. It returns the save result together with the resulting status description.
        /// </summary>
        private UpdateQueryEpilogueViewModel UpdateEpiloguePostgreSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                #region validation - user and database
                var user = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                var db = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);
                if (db == null)
                    throw new Exception("Database Id is not found or inactive.");
                #endregion

                tQQSQLExec updatedObj = Mapper.Map<tQQSQLExec>(model);
                // Any() checks that the row exists without loading it. The context therefore
                // tracks no other instance with this key when the mapped object is attached later.
                var objQuery = context.tQQSQLExecs
                        .Where(s => s.SQLExecId == updatedObj.SQLExecId);               
                if (!objQuery.Any())
                    throw new Exception(String.Format("{0} is not found.", "Query"));

                #region select query name must be unique
                // ProcName must be unique among all other queries. Renaming a query to a name
                // another query already uses throws, while keeping its own name passes.
                var duplicateQuery = context.tQQSQLExecs.FirstOrDefault(a => a.ProcName == updatedObj.ProcName && a.SQLExecId != updatedObj.SQLExecId);
                if (duplicateQuery != null)
                    throw new Exception("Query name is in used.");
                #endregion

                #region View Status validation
                var viewToUse = context.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(updatedObj.FromObjectName));
                if (viewToUse != null)
                {
                    string sttActiveStr = Helpers.Utility.GetEnumDescription(Constants.Status.Active);
                    var sttActive = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));
                    if (sttActive != null && viewToUse.StatusId != sttActive.StatusId)
                        throw new Exception("View To Use is not active.");
                }
                #endregion

                #region update Changed by
                // The user is looked up again without the lockout filter; it was already validated
                // above, so this resolves the same row.
                var usrChg = context.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                if (usrChg != null)
                {
                    updatedObj.ChangedBy = usrChg.UserName;
                }
                #endregion

                updatedObj.DateLastChanged = DateTime.Now;

                // A null epilogue is stored as an empty string.
                if (string.IsNullOrEmpty(updatedObj.Epilogue))
                {
                    updatedObj.Epilogue = string.Empty;
                }

                // Unlike SaveAllQueryPostgreSQL, the status here depends on the submitted
                // selected-column list, not on stored columns. A non-empty list selects AllSaved
                // and an empty one selects InProcess.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    string sttStr = Helpers.Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var sttAct = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sttAct != null)
                    {
                        updatedObj.StatusId = sttAct.StatusId;
                    }
                }
                else
                {
                    string sttStr = Helpers.Utility.GetEnumDescription(Constants.Status.InProcess);
                    var sttAct = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (sttAct != null)
                    {
                        updatedObj.StatusId = sttAct.StatusId;
                    }
                }

                context.tQQSQLExecs.Attach(updatedObj);
                context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                var retVal = new UpdateQueryEpilogueViewModel();
                retVal.IsSuccess = context.SaveChanges() > 0 ? true : false;
                // The reported status is read through the entity's tQQStatus navigation after the
                // save, so it reflects the StatusId chosen above.
                retVal.QueryStatus = updatedObj.tQQStatus.StatusDescription;

                return retVal;
            }
        }
    }
}
