/*
 * Replaces the parameter definitions of a saved query in the MySQL catalogue and returns the
 * refreshed parameter list together with the query's status. It checks the acting user and the
 * target database, rejects a matching view that is not Active, sets the query's status from
 * whether columns are selected, and marks the mapped query row as modified. When
 * ValidateParameterList accepts the input, it queues deletion of every existing creator and
 * execution parameter row for the query. It then adds one creator row per input parameter and one
 * or more execution rows per parameter, depending on the condition type, each typed from
 * INFORMATION_SCHEMA and named by a database function. One SaveChanges writes everything, after
 * which the query is reloaded with its child collections and mapped to the returned view model.
 */
using System;
using System.Linq;
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.DataControllerModels;
using System.Data;
using System.Data.Entity;
using MySql.Data.MySqlClient;
using log4net;
using AutoMapper;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepository : IManageQueryRepository
    {
        #region MySQL
        /// <summary>
        /// The guard checks before the save throw a plain Exception with a message and leave the
        /// database unchanged. The result holds the parameters ordered by CreatorSeq with a 1-based
        /// OrderIndex.
        /// </summary>
        private UpdateQueryParametersListViewModel UpdateParameterListMySQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            // One context spans the whole method, so the deletes, inserts and query-row update it
            // tracks are committed together by the single SaveChanges, and the reload at the end
            // reads through this same context.
            using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
            {
                // Only a user whose LockoutEnabled flag is false passes. This row's UserName
                // becomes ChangedBy on the query.
                tqqaspnetuser userInfo = db.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (userInfo == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // The database must exist and be active. The row is only a guard and is not used
                // further.
                tqqdatabase dbInfo = db.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (dbInfo == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // AutoMapper builds a detached entity from the binding model. Because it is later
                // attached as Modified, the values it carries overwrite the stored query row on
                // save.
                tqqsqlexec updatedObj = Mapper.Map<tqqsqlexec>(model);
                var queryObj = db.tqqsqlexecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (queryObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // Finds the view whose SQLName equals the query's FromObjectName. If no view
                // matches, the active check below is skipped.
                tqqsqlview viewObj = db.tqqsqlviews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();

                if (viewObj != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    tqqstatu sttActiveObj = db.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    // A view with no status, or with a status other than Active, is rejected. If
                    // the Active status row itself cannot be found, the check passes.
                    if (sttActiveObj != null && (viewObj.StatusId == null || viewObj.StatusId != sttActiveObj.StatusId))
                    {
                        throw new Exception("View To Use is not active.");
                    }
                }
                tqqstatu sttUpdatedObj;
                // The status comes from the selected columns: one or more gives AllSaved, zero
                // gives InProcess. If the status row for that description is missing, StatusId
                // keeps whatever the mapping produced.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    sttUpdatedObj = db.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttUpdatedObj != null)
                    {
                        updatedObj.StatusId = sttUpdatedObj.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    sttUpdatedObj = db.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttUpdatedObj != null)
                    {
                        updatedObj.StatusId =sttUpdatedObj.StatusId;
                    }
                }

                // The audit fields on the query use the user checked above and local time from
                // DateTime.Now.
                updatedObj.ChangedBy = userInfo.UserName;
                updatedObj.DateLastChanged = System.DateTime.Now;
                // Attaching and then forcing Modified makes EF issue an update for the query row
                // without loading it first. That update is sent only by the SaveChanges inside the
                // validation branch below.
                db.tqqsqlexecs.Attach(updatedObj);
                db.Entry(updatedObj).State = EntityState.Modified;
                // This looks up the user by Id alone. The earlier check already proved a row with
                // this Id exists, so it returns that same user, whose UserName fills every
                // parameter audit field.
                tqqaspnetuser modifierUser = db.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                // When validation fails, no parameter rows are touched and this method runs no
                // SaveChanges, so the status and audit changes on the attached query are not
                // persisted either. The stored state is still reloaded and returned.
                if (ValidateParameterList(model.QueryParametersList) == true)
                {
                    // Parameters are replaced, not merged: every existing creator and execution
                    // row of this query is queued for deletion before the new rows are added, so
                    // no old row survives an edit.
                    db.tqqsqlcreatorparams.RemoveRange(db.tqqsqlcreatorparams.Where(s => s.SQLExecId == model.SQLExecId).ToList());
                    db.tqqsqlexecparams.RemoveRange(db.tqqsqlexecparams.Where(s => s.SQLExecId == model.SQLExecId).ToList());
                    // ParamSeq numbers execution rows across all input parameters, while
                    // CreatorSeq is the 1-based position of the input parameter. Example: a
                    // ListInclude with MaxEntries 2, then a FromToRange, then one plain condition
                    // gives ParamSeq 1,2 / 3,4 / 5 and CreatorSeq 1,1 / 2,2 / 3.
                    int paramSeq = 1;
                    for (int i = 0; i < model.QueryParametersList.Count; i++)
                    {
                        // For Nvarchar parameters, a missing max length is set to -1 on the
                        // incoming model before mapping, so the creator row also receives -1.
                        if (model.QueryParametersList[i].IsDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                        {
                            if (model.QueryParametersList[i].ISMaxChar == null)
                            {
                                model.QueryParametersList[i].ISMaxChar = -1;
                            }
                        }
                        // The creator row mirrors the input parameter one to one. It gets
                        // CreatorSeq i + 1, and both its created and changed stamps are set to now
                        // because the previous rows were deleted.
                        var queryParameter = Mapper.Map<tqqsqlcreatorparam>(model.QueryParametersList[i]);
                        queryParameter.SQLExecId = model.SQLExecId;
                        queryParameter.CreatorSeq = i + 1;
                        queryParameter.DateLastChanged = System.DateTime.Now;
                        queryParameter.DateCreated = System.DateTime.Now;
                        queryParameter.CreatedBy = modifierUser.UserName;
                        queryParameter.ChangedBy = modifierUser.UserName;
                        // Null/not-null conditions compare no value, so the creator row gets a
                        // fixed varchar of length 20 whatever the column's real type is.
                        if (queryParameter.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                        {
                            queryParameter.ISDataType = "varchar";
                            queryParameter.ISMaxChar = 20;
                        }
                        db.tqqsqlcreatorparams.Add(queryParameter);
                        #region Save Parameter For SQL Execution
                        // This branches on the label sent by the client (the model's ParamType),
                        // not on the mapped row's ParamType, which may be replaced below by the
                        // condition type description.
                        if (model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) || model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                        {
                            // One execution row is made per list slot. MaxEntries is read through
                            // .Value, so a null MaxEntries throws InvalidOperationException here.
                            for (int j = 1; j <= model.QueryParametersList[i].MaxEntries.Value; j++)
                            {
                                var managesqlexecparam = Mapper.Map<tqqsqlexecparam>(model.QueryParametersList[i]);
                                managesqlexecparam.SQLExecId = model.SQLExecId;
                                // Labels carry the slot number. Example: column Price with
                                // MaxEntries 3 yields Price 1, Price 2 and Price 3.
                                managesqlexecparam.ParamLabel = managesqlexecparam.ColumnName + " " + j;
                                managesqlexecparam.CreatorSeq = i + 1;
                                managesqlexecparam.ParamSeq = paramSeq;
                                // Because j starts at 1, MinRequired 2 makes slots 1 and 2
                                // required and the rest optional. A null MinRequired compares
                                // false, so every slot is optional.
                                managesqlexecparam.IsRequired = (j <= managesqlexecparam.MinRequired) ? true : false;
                                // A null mapped type becomes an empty string, so the
                                // Contains("varchar") fallback below runs without a null
                                // reference.
                                managesqlexecparam.IsDataType = managesqlexecparam.IsDataType == null ? string.Empty : managesqlexecparam.IsDataType;
                                // The execution row's ParamType is swapped from the client label
                                // to the ConditionTypeDesc of the condition type with that label.
                                // If no condition type matches, the mapped value stays.
                                var paramTypeObj = db.tqqconditiontypes.Where(a => a.Label.Equals(model.QueryParametersList[i].ParamType)).FirstOrDefault();
                                if (paramTypeObj != null)
                                {
                                    managesqlexecparam.ParamType = paramTypeObj.ConditionTypeDesc;
                                }
                                string sqlQuery = null;

                                // Reads the column's actual type, length, precision and scale from
                                // INFORMATION_SCHEMA.COLUMNS, matching the table name (the query's
                                // FromObjectName) and the column name through bound parameters.
                                // FirstOrDefault takes the first matching row.
                                sqlQuery = "select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar,cast(NUMERIC_PRECISION as UNSIGNED) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";
                                MySqlParameter[] parameters = new MySqlParameter[]{
                                        new MySqlParameter{ParameterName="@Table",Value=model.FromObjectName,Direction= ParameterDirection.Input},
                                        new MySqlParameter{ParameterName= "@Column",Value=managesqlexecparam.ColumnName,Direction= ParameterDirection.Input}
                                    };
                                GetQueryParameterColumnInfoViewModel queryParameterInfo = db.Database.SqlQuery<GetQueryParameterColumnInfoViewModel>(sqlQuery, parameters).FirstOrDefault();
                                if (queryParameterInfo != null)
                                {
                                    managesqlexecparam.IsDataType = queryParameterInfo.IsDataType;
                                    managesqlexecparam.IsMaxChar = queryParameterInfo.IsMaxChar;
                                    managesqlexecparam.IsPrecision = queryParameterInfo.IsPrecision;
                                    managesqlexecparam.ParamScale = queryParameterInfo.IsScale;
                                    // Builds the declared type text. A varchar of length 50 gives
                                    // varchar(50), a length of -1 gives varchar(1000), and a null
                                    // length, as for int, gives just int.
                                    managesqlexecparam.ParamDataType = managesqlexecparam.IsDataType + (managesqlexecparam.IsMaxChar == null ? string.Empty : "(" + (managesqlexecparam.IsMaxChar == -1 ? "1000" : managesqlexecparam.IsMaxChar.ToString()) + ")");
                                }
                                else
                                {
                                    // When no schema row is found, any type containing varchar
                                    // falls back to Nvarchar(1000). Otherwise the mapped type is
                                    // used unchanged, which is empty when none was mapped.
                                    if (managesqlexecparam.IsDataType.Contains("varchar"))
                                    {
                                        managesqlexecparam.ParamDataType = "Nvarchar(1000)";
                                    }
                                    else
                                    {
                                        managesqlexecparam.ParamDataType = managesqlexecparam.IsDataType;
                                    }
                                }
                                // The label joined with CreatorSeq is passed to the database
                                // function EQQuery.fQQMakeValidParameterName. Example: label Price
                                // 2 with CreatorSeq 1 sends Price 21. The function's result
                                // becomes both ParamFieldName and RealParamName.
                                string sqlFieldName = "SELECT EQQuery.fQQMakeValidParameterName(@Name)";
                                string strFieldNameObj = db.Database.SqlQuery<string>(sqlFieldName, new MySqlParameter("@Name", managesqlexecparam.ParamLabel + managesqlexecparam.CreatorSeq)).FirstOrDefault();
                                managesqlexecparam.ParamFieldName = strFieldNameObj;
                                managesqlexecparam.RealParamName = strFieldNameObj;
                                managesqlexecparam.DateLastChanged = System.DateTime.Now;
                                managesqlexecparam.DateCreated = System.DateTime.Now;
                                managesqlexecparam.CreatedBy = modifierUser.UserName;
                                managesqlexecparam.ChangedBy = modifierUser.UserName;
                                db.tqqsqlexecparams.Add(managesqlexecparam);
                                paramSeq++;
                            }
                        }
                        else if (model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                        {
                            // A range condition produces two execution rows: a From row at
                            // paramSeq and a To row at paramSeq + 1.
                            var managesqlexecparamFrom = Mapper.Map<tqqsqlexecparam>(model.QueryParametersList[i]);
                            managesqlexecparamFrom.SQLExecId = model.SQLExecId;
                            managesqlexecparamFrom.ParamLabel = "From " + managesqlexecparamFrom.ColumnName;
                            managesqlexecparamFrom.ParamSeq = paramSeq;
                            managesqlexecparamFrom.CreatorSeq = i + 1;
                            // The row is required only when ParamRequired is exactly "Yes",
                            // compared case-sensitively. Equals is called on ParamRequired, so it
                            // must not be null here.
                            managesqlexecparamFrom.IsRequired = model.QueryParametersList[i].ParamRequired.Equals("Yes");
                            managesqlexecparamFrom.IsDataType = managesqlexecparamFrom.IsDataType == null ? string.Empty : managesqlexecparamFrom.IsDataType;
                            var paramTypeObj = db.tqqconditiontypes.Where(a => a.Label.Equals(model.QueryParametersList[i].ParamType)).FirstOrDefault();
                            if (paramTypeObj != null)
                            {
                                managesqlexecparamFrom.ParamType = paramTypeObj.ConditionTypeDesc;
                            }
                            string sqlQuery = null;

                            sqlQuery = "select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar,cast(NUMERIC_PRECISION as UNSIGNED) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";
                            MySqlParameter[] parameters = new MySqlParameter[]{
                                        new MySqlParameter{ParameterName="@Table",Value=model.FromObjectName,Direction= ParameterDirection.Input},
                                        new MySqlParameter{ParameterName= "@Column",Value=managesqlexecparamFrom.ColumnName,Direction= ParameterDirection.Input}
                                    };
                            GetQueryParameterColumnInfoViewModel queryParameterInfo = db.Database.SqlQuery<GetQueryParameterColumnInfoViewModel>(sqlQuery, parameters).FirstOrDefault();
                            if (queryParameterInfo != null)
                            {
                                managesqlexecparamFrom.IsDataType = queryParameterInfo.IsDataType;
                                managesqlexecparamFrom.IsMaxChar = queryParameterInfo.IsMaxChar;
                                managesqlexecparamFrom.IsPrecision = queryParameterInfo.IsPrecision;
                                managesqlexecparamFrom.ParamScale = queryParameterInfo.IsScale;
                                managesqlexecparamFrom.ParamDataType = managesqlexecparamFrom.IsDataType + (managesqlexecparamFrom.IsMaxChar == null ? string.Empty : "(" + (managesqlexecparamFrom.IsMaxChar == -1 ? "1000" : managesqlexecparamFrom.IsMaxChar.ToString()) + ")");
                            }
                            else
                            {
                                if (managesqlexecparamFrom.IsDataType.Contains("varchar"))
                                {
                                    managesqlexecparamFrom.ParamDataType = "Nvarchar(1000)";
                                }
                                else
                                {
                                    managesqlexecparamFrom.ParamDataType = managesqlexecparamFrom.IsDataType;
                                }
                            }
                            managesqlexecparamFrom.DateLastChanged = System.DateTime.Now;
                            managesqlexecparamFrom.DateCreated = System.DateTime.Now;
                            managesqlexecparamFrom.CreatedBy = modifierUser.UserName;
                            managesqlexecparamFrom.ChangedBy = modifierUser.UserName;
                            string sqlFieldName = "SELECT EQQuery.fQQMakeValidParameterName(@Name)";
                            string strFieldNameObj = db.Database.SqlQuery<string>(sqlFieldName, new MySqlParameter("@Name", managesqlexecparamFrom.ParamLabel + managesqlexecparamFrom.CreatorSeq)).FirstOrDefault();
                            managesqlexecparamFrom.ParamFieldName = strFieldNameObj;
                            managesqlexecparamFrom.RealParamName = strFieldNameObj;
                            //Initialize To Range
                            tqqsqlexecparam managesqlexecparamTo = new tqqsqlexecparam();
                            // The To row is copied field by field from the finished From row
                            // rather than mapped again. It inherits the resolved type, required
                            // flag and condition type description without a second schema lookup.
                            managesqlexecparamTo.SQLExecId = managesqlexecparamFrom.SQLExecId;
                            managesqlexecparamTo.ChangedBy = managesqlexecparamFrom.ChangedBy;
                            managesqlexecparamTo.ColumnName = managesqlexecparamFrom.ColumnName;
                            managesqlexecparamTo.CreatedBy = managesqlexecparamFrom.CreatedBy;
                            managesqlexecparamTo.CreatorSeq = managesqlexecparamFrom.CreatorSeq;
                            managesqlexecparamTo.DateCreated = managesqlexecparamFrom.DateCreated;
                            managesqlexecparamTo.DateLastChanged = managesqlexecparamFrom.DateLastChanged;
                            managesqlexecparamTo.IsDataType = managesqlexecparamFrom.IsDataType;
                            managesqlexecparamTo.IsMaxChar = managesqlexecparamFrom.IsMaxChar;
                            managesqlexecparamTo.IsPrecision = managesqlexecparamFrom.IsPrecision;
                            managesqlexecparamTo.IsRequired = managesqlexecparamFrom.IsRequired;
                            managesqlexecparamTo.ParamDataType = managesqlexecparamFrom.ParamDataType;
                            managesqlexecparamTo.ParamType = managesqlexecparamFrom.ParamType;
                            managesqlexecparamTo.ParamLabel = "To " + managesqlexecparamTo.ColumnName;
                            // The To row takes the slot after From. paramSeq itself advances by
                            // two once both rows are added.
                            managesqlexecparamTo.ParamSeq = paramSeq + 1;
                            // The same naming function runs on the To label, so the From and To
                            // rows get separate field names.
                            strFieldNameObj = db.Database.SqlQuery<string>(sqlFieldName, new MySqlParameter("@Name", managesqlexecparamTo.ParamLabel + managesqlexecparamTo.CreatorSeq)).FirstOrDefault();
                            managesqlexecparamTo.ParamFieldName = strFieldNameObj;
                            managesqlexecparamTo.RealParamName = strFieldNameObj;

                            db.tqqsqlexecparams.Add(managesqlexecparamFrom);
                            db.tqqsqlexecparams.Add(managesqlexecparamTo);
                            paramSeq = paramSeq + 2;
                        }
                        else
                        {
                            // Every other condition type maps to exactly one execution row.
                            var managesqlexecparam = Mapper.Map<tqqsqlexecparam>(model.QueryParametersList[i]);
                            managesqlexecparam.SQLExecId = model.SQLExecId;
                            managesqlexecparam.ParamSeq = paramSeq;
                            managesqlexecparam.CreatorSeq = i + 1;
                            managesqlexecparam.IsRequired = model.QueryParametersList[i].ParamRequired.Equals("Yes");
                            managesqlexecparam.IsDataType = managesqlexecparam.IsDataType == null ? string.Empty : managesqlexecparam.IsDataType;
                            var paramTypeObj = db.tqqconditiontypes.Where(a => a.Label.Equals(model.QueryParametersList[i].ParamType)).FirstOrDefault();
                            if (paramTypeObj != null)
                            {
                                managesqlexecparam.ParamType = paramTypeObj.ConditionTypeDesc;
                            }
                            // The label is the column name, a space, then the client's condition
                            // label. That label, plus CreatorSeq, is what the naming function
                            // receives below.
                            managesqlexecparam.ParamLabel = managesqlexecparam.ColumnName + " " + model.QueryParametersList[i].ParamType;
                            // Null/not-null conditions skip the schema lookup and use a fixed
                            // varchar(20), matching the creator row set earlier.
                            if (!model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                            {
                                string sqlQuery = null;

                                sqlQuery = "select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar,cast(NUMERIC_PRECISION as UNSIGNED) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";
                                MySqlParameter[] parameters = new MySqlParameter[]{
                                        new MySqlParameter{ParameterName="@Table",Value=model.FromObjectName,Direction= ParameterDirection.Input},
                                        new MySqlParameter{ParameterName= "@Column",Value=managesqlexecparam.ColumnName,Direction= ParameterDirection.Input}
                                    };
                                GetQueryParameterColumnInfoViewModel queryParameterInfo = db.Database.SqlQuery<GetQueryParameterColumnInfoViewModel>(sqlQuery, parameters).FirstOrDefault();
                                if (queryParameterInfo != null)
                                {
                                    managesqlexecparam.IsDataType = queryParameterInfo.IsDataType;
                                    managesqlexecparam.IsMaxChar = queryParameterInfo.IsMaxChar;
                                    managesqlexecparam.IsPrecision = queryParameterInfo.IsPrecision;
                                    managesqlexecparam.ParamScale = queryParameterInfo.IsScale;
                                    managesqlexecparam.ParamDataType = managesqlexecparam.IsDataType + (managesqlexecparam.IsMaxChar == null ? string.Empty : "(" + (managesqlexecparam.IsMaxChar == -1 ? "1000" : managesqlexecparam.IsMaxChar.ToString()) + ")");
                                }
                                else
                                {
                                    if (managesqlexecparam.IsDataType.Contains("varchar"))
                                    {
                                        managesqlexecparam.ParamDataType = "Nvarchar(1000)";
                                    }
                                    else
                                    {
                                        managesqlexecparam.ParamDataType = managesqlexecparam.IsDataType;
                                    }
                                }
                            }
                            else
                            {
                                managesqlexecparam.IsDataType = "varchar";
                                managesqlexecparam.IsMaxChar = 20;
                                managesqlexecparam.ParamDataType = managesqlexecparam.IsDataType + "("+managesqlexecparam.IsMaxChar+")";
                            }

                            managesqlexecparam.DateLastChanged = System.DateTime.Now;
                            managesqlexecparam.DateCreated = System.DateTime.Now;
                            managesqlexecparam.CreatedBy = modifierUser.UserName;
                            managesqlexecparam.ChangedBy = modifierUser.UserName;
                            string sqlFieldName = "SELECT EQQuery.fQQMakeValidParameterName(@Name)";
                            string strFieldNameObj = db.Database.SqlQuery<string>(sqlFieldName, new MySqlParameter("@Name", managesqlexecparam.ParamLabel + managesqlexecparam.CreatorSeq)).FirstOrDefault();
                            managesqlexecparam.ParamFieldName = strFieldNameObj;
                            managesqlexecparam.RealParamName = strFieldNameObj;
                            db.tqqsqlexecparams.Add(managesqlexecparam);
                            paramSeq++;
                        }
                        #endregion
                    }
                    // One SaveChanges commits the deletions, the new creator and execution rows
                    // and the query update together. EF runs them in one transaction, so a failure
                    // leaves the old parameters in place.
                    db.SaveChanges();
                }
                // Reloads the query by id with its creator columns, creator parameters, sort-bys,
                // static wheres and execution parameters eager-loaded, so the mapping below has
                // every child collection.
                tqqsqlexec querySQLObject = db.tqqsqlexecs.Include("tqqsqlcreatorcolumns").Include("tqqsqlcreatorparams").Include("tqqsqlcreatorsortbies").Include("tqqsqlcreatorstaticwheres").Include("tqqsqlexecparams").Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();
                if (querySQLObject == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // AutoMapper builds the detail model from the reloaded entity. Only its parameter
                // list and the entity's status are used for the result.
                GetCreatedQueryDetailViewModel createdQueryResult = Mapper.Map<GetCreatedQueryDetailViewModel>(querySQLObject);

                // The list is sorted by CreatorSeq and then given OrderIndex 1..n in that order.
                // Three parameters get OrderIndex 1, 2 and 3, following their creator positions.
                createdQueryResult.QueryParametersList = createdQueryResult.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();
                for (var i = 0; i < createdQueryResult.QueryParametersList.Count; i++)
                {
                    createdQueryResult.QueryParametersList[i].OrderIndex = i + 1;
                }
                // The status text comes from the reloaded query's status navigation. When the save
                // ran, it shows the AllSaved or InProcess value just written.
                return new UpdateQueryParametersListViewModel()
                {
                    QueryParametersList = createdQueryResult.QueryParametersList,
                    QueryStatus = querySQLObject.tqqstatu.StatusDescription
                };

            }
        }
        #endregion
    }
}
