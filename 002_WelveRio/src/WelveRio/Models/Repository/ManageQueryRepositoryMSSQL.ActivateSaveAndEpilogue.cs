/*
 * Four private SQL Server operations on stored query records: activating a query, marking it
 * saved, listing a view's columns, and rewriting a query's definition with its epilogue. Each
 * method opens its own context from the factory and first requires a user whose LockoutEnabled
 * flag is false and an active database row, throwing a plain Exception otherwise. Status changes
 * look up tQQStatus rows by the description text of a Constants.Status value, so a missing status
 * row skips that change instead of failing. The three writing methods attach the entity, mark it
 * Modified, and report success when SaveChanges affects at least one row.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using WelveRio.Models.ModelContexts.SQLServerContext;
using AutoMapper;
using System.Data.SqlClient;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Moves a query to Active, but only from Generated or Inactive. Before that it checks that
        /// the view it reads from is active, that its collection id names one of its columns, and
        /// that the license still allows another active query.
        /// </summary>
        private BooleanViewModel ActivateQueryMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var DB = _sQLServerEQQDbContext.Create())
            {
                var user = DB.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = DB.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // Include loads the creator columns together with the query, so the collection id
                // check below can search them.
                var result = DB.tQQSQLExecs.Include("tQQSQLCreatorColumns").Where(s => s.SQLExecId == model.SQLExecId);

                if (result == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var updatedObj = result.FirstOrDefault();

                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // The view is matched by name against FromObjectName. If no view row matches, or
                // no Active status row exists, the view check is skipped.
                var viewDetails = DB.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();

                if (viewDetails != null)
                {
                    var sttActiveStr = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.Active);

                    var sttActive = DB.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();

                    if (sttActive != null)
                    {
                        if(viewDetails.StatusId != sttActive.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }

                }

                // The comparison runs over the loaded column list, so it is exact. With columns
                // "OrderId" and "Total", a CollectionId of "OrderId" passes and "orderid" throws.
                if (!string.IsNullOrEmpty(updatedObj.CollectionId))
                {
                    var collectionIdField = updatedObj.tQQSQLCreatorColumns.Where(s => s.ColumnName == updatedObj.CollectionId).FirstOrDefault();
                    if (collectionIdField == null)
                    {
                        throw new Exception(string.Format("Collection Id field name '{0}' does not exist in list of columns!",
                            updatedObj.CollectionId));
                    }
                }

                // Starts as false, so the early return below reports failure without saving.
                var statusResult = new BooleanViewModel(false);
                var sttStrGen = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.Generated);
                var generatedStt = DB.tQQStatus.Where(a => a.StatusDescription == sttStrGen).FirstOrDefault();

                var sttStrInact = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.Inactive);
                var inactiveStt = DB.tQQStatus.Where(a => a.StatusDescription == sttStrInact).FirstOrDefault();

                var sttStrAllSaved = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.AllSaved);
                var allSavedStatus = DB.tQQStatus.Where(a => a.StatusDescription == sttStrAllSaved).FirstOrDefault();

                // If either the Generated or the Inactive status row is missing, the transition
                // check is skipped entirely and only the audit fields below are saved.
                if (generatedStt != null && inactiveStt != null)
                {
                    if (updatedObj.StatusId == generatedStt.StatusId || updatedObj.StatusId == inactiveStt.StatusId)
                    {
                        var sttStr = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.Active);
                        var sttAct = DB.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (sttAct != null)
                        {
                            // The license limit is checked against the database before the status
                            // changes, so an exceeded limit aborts with nothing written.
                            var exceedQueryLimit = _licenseHelperWrapper.IsExceedActiveQuery(database.Database);

                            if (exceedQueryLimit)
                            {
                                throw new Exception("Number of active queries is exceeded license limitation.");
                            }

                            updatedObj.StatusId = sttAct.StatusId;
                        }
                    }
                    else
                    {
                        // A query in any other status, for example already Active, returns false
                        // and is not saved.
                        statusResult.IsSuccess = false;
                        return statusResult;
                    }
                }

                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                
                // The entity is already tracked by this context; setting Modified makes
                // SaveChanges write all of its scalar properties.
                DB.tQQSQLExecs.Attach(updatedObj);
                DB.Entry(updatedObj).State = EntityState.Modified;

                statusResult.IsSuccess = DB.SaveChanges() > 0;

                return statusResult;
            }
        }

        /// <summary>
        /// Marks a query AllSaved when it has creator columns and InProcess when it has none. Only
        /// DateLastChanged and StatusId are changed here; ChangedBy is left as it was.
        /// </summary>
        private BooleanViewModel SaveAllQueryMSSQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var DB = _sQLServerEQQDbContext.Create())
            {
                var user = DB.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = DB.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var result = DB.tQQSQLExecs.Where(s => s.SQLExecId == model.SQLExecId);

                if (result == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var updatedObj = result.FirstOrDefault();

                if (updatedObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                updatedObj.DateLastChanged = DateTime.Now;

                // Three stored columns give AllSaved and zero give InProcess. In either case, a
                // missing status row leaves StatusId unchanged.
                if (updatedObj.tQQSQLCreatorColumns.Count > 0)
                {
                    var sttStr = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.AllSaved);
                    var statusRslt = DB.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();

                    if (statusRslt != null)
                        updatedObj.StatusId = statusRslt.StatusId;
                }
                else
                {
                    var sttStr = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.InProcess);
                    var statusRslt = DB.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();

                    if (statusRslt != null)
                        updatedObj.StatusId = statusRslt.StatusId;
                }

                DB.tQQSQLExecs.Attach(updatedObj);
                DB.Entry(updatedObj).State = EntityState.Modified;

                var statusResult = new BooleanViewModel(false);
                statusResult.IsSuccess = DB.SaveChanges() > 0;

                return statusResult;
            }
        }

        /// <summary>
        /// Returns the column names, data types and maximum character lengths of the table or view
        /// named in FromObjectName. The context is used here only to validate the user and the
        /// database; the column query runs through _executor.
        /// </summary>
        private QueryViewToUseViewModel GetColumnsOfViewMSSQL(QueryViewToUseBindingModel model, string userId)
        {
            using (var DB = _sQLServerEQQDbContext.Create())
            {
                var user = DB.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = DB.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The aliases line up with the GetQueryViewColumnViewModel properties. In SQL
                // Server, CHARACTER_MAXIMUM_LENGTH is null for non-character types and -1 for max
                // types. Only TABLE_NAME is filtered, so objects with the same name in different
                // schemas all contribute rows.
                var query = "select COLUMN_NAME as ColumnName,DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";
                // The object name is passed as a parameter value rather than being joined into the
                // SQL text.
                var param = new SqlParameter[]
                {
                    new SqlParameter{ParameterName = "@Table", Value = model.FromObjectName, Direction = ParameterDirection.Input}
                };

                var viewColumnsList = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(query, param);

                var result = new QueryViewToUseViewModel()
                {
                    ViewColumnsList = viewColumnsList
                };

                return result;
            }
        }   
        
        /// <summary>
        /// Replaces a stored query with the values mapped from the binding model. Name uniqueness
        /// and view status are enforced first, and the status is set from the number of columns the
        /// caller selected. It returns the save result together with the new status description.
        /// </summary>
        private UpdateQueryEpilogueViewModel UpdateEpilogueMSSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (var DB = _sQLServerEQQDbContext.Create())
            {
                var user = DB.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var database = DB.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();

                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // A new, detached entity is built from the model. Because it is later marked
                // Modified, every scalar property is written, including any the mapping leaves at
                // its default value.
                var updatedObj = AutoMapper.Mapper.Map<tQQSQLExec>(model);

                // Any checks existence without loading the row, so no tracked instance with the
                // same key exists when the mapped entity is attached below.
                var result = DB.tQQSQLExecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);

                if (!result.Any())
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // ProcName must be unique among queries, not counting the query itself. Renaming
                // query 5 to a name held by query 9 throws, while keeping query 5's own name
                // passes.
                var isDuplicateName = DB.tQQSQLExecs.Where(a => a.ProcName == updatedObj.ProcName && a.SQLExecId != updatedObj.SQLExecId).FirstOrDefault();

                if (isDuplicateName != null)
                {
                    throw new Exception("Query name is in used.");
                }

                // This is the same view check as in activation, here applied to the incoming
                // FromObjectName.
                var viewDetails = DB.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();

                if (viewDetails != null)
                {
                    var sttActiveStr = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.Active);

                    var sttActive = DB.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();

                    if (sttActive != null)
                    {
                        if (viewDetails.StatusId != sttActive.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // ChangedBy comes from the user's row. This lookup has no lockout filter, but the
                // same user already passed the filtered check above.
                var user2Upd = DB.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();

                if (user2Upd != null)
                {
                    updatedObj.ChangedBy = user2Upd.UserName;
                }

                updatedObj.DateLastChanged = DateTime.Now;

                // A null epilogue is stored as an empty string rather than null.
                if (string.IsNullOrEmpty(updatedObj.Epilogue))
                {
                    updatedObj.Epilogue = string.Empty;
                }

                // The decision uses the columns in the request, not the columns already stored. A
                // non-empty list gives AllSaved and an empty one gives InProcess.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    var sttStr = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.AllSaved);
                    var statusRslt = DB.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();

                    if (statusRslt != null)
                        updatedObj.StatusId = statusRslt.StatusId;
                }
                else
                {
                    var sttStr = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.InProcess);
                    var statusRslt = DB.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();

                    if (statusRslt != null)
                        updatedObj.StatusId = statusRslt.StatusId;
                }

                DB.tQQSQLExecs.Attach(updatedObj);
                DB.Entry(updatedObj).State = EntityState.Modified;

                // The initializer assigns its members in order, so SaveChanges runs before the
                // status description is read through the tQQStatu navigation.
                var queryUpdated = new UpdateQueryEpilogueViewModel()
                {
                    IsSuccess = DB.SaveChanges() > 0,
                    QueryStatus = updatedObj.tQQStatu.StatusDescription
                };

                return queryUpdated;
            }
        }              
    }
}
