/*
 * Carries out, against the MySQL context, the status changes on a stored query record (tqqsqlexec)
 * and the lookup of a view's columns. Each method opens its own context from _mySQLEQQDbContext
 * and first requires an unlocked user and an active database. When a check fails, the method
 * throws a plain Exception with a message for the caller. Status rows are found by matching the
 * description text of a Constants.Status value, so a missing status row skips that status change
 * rather than failing. Writes attach the entity, mark it Modified and call SaveChanges, and the
 * affected-row count becomes IsSuccess.
 */
using AutoMapper;
using WelveRio.App_Start;
using System;
using System.Linq;
using System.Web;
using WelveRio.Models.DataControllerModels;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.Entity;
using WelveRio.Models.ModelContexts.MySQLContext;
using System.Data.SqlClient;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using System.Transactions;
using System.Data.Common;
using WelveRio.Helpers;

namespace WelveRio.Models.Repository
{
	public partial class ManageQueryRepositoryMySQL : ManageQueryRepositoryBase
	{
        /// <summary>
        /// Moves a query to Active only from Generated or Inactive, after checking its view, its
        /// Collection Id column and the license limit; from any other status it returns IsSuccess
        /// false without saving.
        /// </summary>
        private BooleanViewModel ActivateQueryMySQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var cont = _mySQLEQQDbContext.Create())
            {
                // An account counts as usable only while LockoutEnabled is false; the same filter
                // is repeated in every method here.
                var currentUser = cont.tqqaspnetusers.Where(s => s.Id == userId && (s.LockoutEnabled == false)).FirstOrDefault();
                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var currentDB = cont.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (currentDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                //Check if object exists
                var objToFind = cont.tqqsqlexecs.Where(s => s.SQLExecId == model.SQLExecId);
                // objToFind is still a query, so Any and the FirstOrDefault below are two separate
                // database round trips for the same row.
                if (!objToFind.Any())
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var updatedObj = objToFind.FirstOrDefault();

                // The view check only blocks when the name is found in tqqsqlviews, an Active
                // status row exists and the view's status differs; an object not listed as a view
                // passes unchecked.
                var viewFound = cont.tqqsqlviews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if (viewFound != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var sttActive = cont.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (sttActive != null)
                    {
                        if (viewFound.StatusId != sttActive.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // A non-empty CollectionId must equal the ColumnName of one of the query's own
                // creator columns, for example 'OrderId' must be among its saved columns.
                if (!String.IsNullOrEmpty(updatedObj.CollectionId))
                {
                    var colFound = updatedObj.tqqsqlcreatorcolumns.Where(s => s.ColumnName == updatedObj.CollectionId).FirstOrDefault();
                    if (colFound == null)
                    {
                        throw new Exception(string.Format("Collection Id field name '{0}' does not exist in list of columns!", updatedObj.CollectionId));
                    }
                }

                var result = new BooleanViewModel(false);

                string sttStrGen = Utility.GetEnumDescription(Constants.Status.Generated);
                var statGenerated = cont.tqqstatus.Where(a => a.StatusDescription == sttStrGen).FirstOrDefault();

                string sttStrInact = Utility.GetEnumDescription(Constants.Status.Inactive);
                var statInactive = cont.tqqstatus.Where(a => a.StatusDescription == sttStrInact).FirstOrDefault();
                string sttStrAllSaved = Utility.GetEnumDescription(Constants.Status.AllSaved);
                var statAllSaved = cont.tqqstatus.Where(a => a.StatusDescription == sttStrAllSaved).FirstOrDefault();
                // Example: Generated or Inactive becomes Active; AllSaved or InProcess returns
                // false unsaved. If the Generated or Inactive status row is missing, the whole
                // block is skipped and the record is saved with its status unchanged.
                if (statGenerated != null && statInactive != null)
                {
                    if (updatedObj.StatusId == statGenerated.StatusId || updatedObj.StatusId == statInactive.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Active);
                        var statActive = cont.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (statActive != null)
                        {
                            // The license check runs before StatusId is changed, so exceeding the
                            // limit throws and nothing is saved.
                            var isExceedQuery = _licenseHelperWrapper.IsExceedActiveQuery(currentDB.Database);
                            if (isExceedQuery)
                            {
                                throw new Exception("Number of active queries is exceeded license limitation.");
                            }

                            updatedObj.StatusId = statActive.StatusId;

                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }


                
                // ChangedBy and DateLastChanged are stamped on every path that reaches here,
                // including when the Active status row is missing and the status stays as it was.
                updatedObj.ChangedBy = currentUser.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                cont.tqqsqlexecs.Attach(updatedObj);
                // Marking the entity Modified makes SaveChanges write all of its columns, so the
                // result is true whenever the row still exists.
                cont.Entry(updatedObj).State = EntityState.Modified;

                //Save
                result.IsSuccess = cont.SaveChanges() > 0;

                return result;
            }
        }
        /// <summary>
        /// Sets a query to AllSaved when it already has creator columns and to InProcess when it
        /// has none; unlike the other writers it leaves ChangedBy as it was.
        /// </summary>
        private BooleanViewModel SaveAllQueryMySQL(UpdateQueryStatusBindingModel model, string userId)
        {
            using (var cont = _mySQLEQQDbContext.Create())
            {
                var currentUser = cont.tqqaspnetusers.Where(s => s.Id == userId && (s.LockoutEnabled == false)).FirstOrDefault();
                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var currentDB = cont.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (currentDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                //Check if object exists
                var objToFind = cont.tqqsqlexecs.Where(s => s.SQLExecId == model.SQLExecId);
                if (!objToFind.Any())
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var updatedObj = objToFind.FirstOrDefault();

                //Update status
                updatedObj.DateLastChanged = DateTime.Now;


                // Example: a query with 3 saved columns becomes AllSaved; one with 0 goes back to
                // InProcess. If the matching status row is missing, only DateLastChanged changes.
                if (updatedObj.tqqsqlcreatorcolumns.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stat = cont.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stat != null)
                    {
                        updatedObj.StatusId = stat.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stat = cont.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stat != null)
                    {
                        updatedObj.StatusId = stat.StatusId;
                    }
                }


                //Update the record
                cont.tqqsqlexecs.Attach(updatedObj);
                cont.Entry(updatedObj).State = EntityState.Modified;

                var result = new BooleanViewModel(false);

                //Save
                result.IsSuccess = (cont.SaveChanges() > 0);
                return result;
            }
        }
        /// <summary>
        /// Reads column name, data type and maximum length for one table or view through _executor;
        /// the context is used here only for the user and database checks.
        /// </summary>
        private QueryViewToUseViewModel GetColumnsOfViewMySQL(QueryViewToUseBindingModel model, string userId)
        {
            using (var cont = _mySQLEQQDbContext.Create())
            {

                var currentUser = cont.tqqaspnetusers.Where(s => s.Id == userId && (s.LockoutEnabled == false)).FirstOrDefault();
                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var currentDB = cont.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (currentDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The filter is on TABLE_NAME alone with no schema condition, so columns from
                // every same-named object the connection can see are returned together.
                string args = "select COLUMN_NAME as ColumnName,DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";
                // Passing the object name as @Table keeps model text out of the SQL string.
                MySqlParameter[] mySqlParamObjs =
                {
                    new MySqlParameter{ParameterName="@Table",Value= model.FromObjectName,Direction=ParameterDirection.Input,},
                };
                var viewsList = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(args, mySqlParamObjs);

                return new QueryViewToUseViewModel { ViewColumnsList = viewsList };
            }
        }
        
		/// <summary>
		/// Replaces a stored query with values mapped from the binding model, after checking it
		/// exists, its name is not taken and its view is active, then sets its status from the
		/// model's selected columns.
		/// </summary>
		private UpdateQueryEpilogueViewModel UpdateEpilogueMySQL(UpdateCreatedQueryBindingModel model, string userId)
		{
			using (var cont = _mySQLEQQDbContext.Create())
			{
                var currentUser = cont.tqqaspnetusers.Where(s => s.Id == userId && (s.LockoutEnabled == false)).FirstOrDefault();
                if (currentUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var currentDB = cont.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (currentDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // updatedObj is a new detached instance built from the model, not the loaded row,
                // so the stored record is overwritten with what the mapping produces.
                var updatedObj = AutoMapper.Mapper.Map<tqqsqlexec>(model);
                //Check if object exists
                var objToFind = cont.tqqsqlexecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (!objToFind.Any())
                {
					throw new Exception(string.Format("{0} is not found.", "Query"));
				}

				//'Check if Proc Name exists
				var objFound = cont.tqqsqlexecs.Where(a => a.ProcName == updatedObj.ProcName && a.SQLExecId != updatedObj.SQLExecId).FirstOrDefault();
                if ( objFound != null )
                {
					throw new Exception("Query name is in used.");
                }

                var viewFound = cont.tqqsqlviews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if (viewFound != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var sttActive = cont.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (sttActive != null)
                    {
                        if (viewFound.StatusId != sttActive.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // This repeats the user lookup without the lockout filter; currentUser has already
                // passed, so the name comes from the same account.
                var usrObj = cont.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                if (usrObj != null)
                {
					updatedObj.ChangedBy = usrObj.UserName;
				}


                updatedObj.DateLastChanged = DateTime.Now;
                // A null epilogue is stored as an empty string.
                if (string.IsNullOrEmpty(updatedObj.Epilogue))
                {
                    updatedObj.Epilogue = string.Empty;
                }

                // Unlike SaveAllQueryMySQL, the status here depends on the columns sent in the
                // model rather than the columns already stored.
                if (model.QuerySelectedColumnsList.Count() > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stat = cont.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stat != null)
                    {
                        updatedObj.StatusId = stat.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stat = cont.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stat != null)
                    {
                        updatedObj.StatusId = stat.StatusId;
                    }
                }

                // The detached entity is attached by its key and marked Modified, so every mapped
                // property is written in one UPDATE.
                cont.tqqsqlexecs.Attach(updatedObj);
                cont.Entry(updatedObj).State = EntityState.Modified;

                var result = new UpdateQueryEpilogueViewModel();
                result.IsSuccess = (cont.SaveChanges() > 0);
                // QueryStatus is read from the tqqstatu navigation of the entity just saved, so it
                // reports the description for the StatusId that was written.
                result.QueryStatus = updatedObj.tqqstatu.StatusDescription;

                return result;
            }
        }
    }
}
