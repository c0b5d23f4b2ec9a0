/*
 * Rewrites the parameter set of a saved query and returns the refreshed list.
 * UpdateParameterListMSSQL first checks that the user is not locked out and the target database is
 * active, and that a registered view matching the query's FromObjectName carries the Active
 * status; if any check fails it throws. It then maps the binding model over the stored tQQSQLExec
 * row and sets its status from whether columns are selected. When ValidateParameterList accepts
 * the list, it deletes the query's creator and exec parameter rows and rebuilds them, reading each
 * column's SQL type from INFORMATION_SCHEMA and naming each parameter through a database function.
 * Finally it reloads the query and returns its parameters in creator order, together with the
 * status text.
 */
using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using static WelveRio.Helpers.Constants;
using WelveRio.Helpers;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {

        /// <summary>
        /// Replaces every parameter of query model.SQLExecId for user userId. It returns the
        /// reloaded parameter list and the query's status description, and throws on an unknown or
        /// locked user, an inactive database, an inactive view or a missing query.
        /// </summary>
        private UpdateQueryParametersListViewModel UpdateParameterListMSSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            // One context serves every lookup, delete, insert and the final reload. It is disposed
            // when the using block ends, so all entities built here belong to this context only.
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                // The user must exist and have LockoutEnabled false. Its UserName is later stamped
                // into ChangedBy on the query row.
                var userDetail = context.tQQAspNetUsers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();

                if (userDetail == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                //--- check for database id exist and active
                var databaseInfo = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true)
                             .FirstOrDefault();
                // A database row that is missing or has IsActive false stops the update before
                // anything is changed.
                if (databaseInfo == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The binding model is mapped onto a fresh entity rather than loaded from the
                // database. Every value the mapper produces, including SQLExecId, is later written
                // back as the row's new state.
                tQQSQLExec updatedObj = Mapper.Map<tQQSQLExec>(model);
                var sqlexec = context.tQQSQLExecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (sqlexec == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                // The view check applies only when FromObjectName matches a tQQSQLViews row by
                // SQLName. An unregistered name skips the check.
                var viewInfo = context.tQQSQLViews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if (viewInfo != null)
                {
                    // The Active status row is found through its description text. If no such
                    // status row exists, the view is not rejected.
                    var sttActiveStr = Utility.GetEnumDescription(Status.Active);
                    var sttViewToUse = context.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (sttViewToUse != null)
                    {
                        // A view with a null StatusId counts as not active, the same as a view
                        // with a different StatusId.
                        if (viewInfo.StatusId == null || viewInfo.StatusId != sttViewToUse.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // A query with at least one selected column gets the AllSaved status, and one with
                // none stays InProcess. If the matching status row is absent, StatusId keeps
                // whatever value the mapper gave it.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    //in edit
                    var sttStr = Utility.GetEnumDescription(Status.AllSaved);
                    var sttTemp = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttTemp != null)
                    {
                        updatedObj.StatusId = sttTemp.StatusId;
                    }
                }
                else {
                    //--- still in process but hv no column select no able to move to next step, also not have one column
                    var sttStr = Utility.GetEnumDescription(Status.InProcess);
                    var sttTemp = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (sttTemp != null)
                    {
                        updatedObj.StatusId = sttTemp.StatusId;
                    }
                }
                // Only ChangedBy and DateLastChanged are stamped here; CreatedBy and DateCreated
                // come from the mapped model.
                updatedObj.ChangedBy = userDetail.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attaching the detached entity and setting its state to Modified makes EF write
                // every mapped column of this query row on the next SaveChanges, without reading
                // the row first.
                context.tQQSQLExecs.Attach(updatedObj);
                context.Entry(updatedObj).State = EntityState.Modified;

                // This second user lookup carries no lockout filter. Its UserName is stamped on
                // every parameter row created below.
                var loginUserName = context.tQQAspNetUsers.Where(a => a.Id == userId).FirstOrDefault();
                //by this time: to update parameters
                if (ValidateParameterList(model.QueryParametersList))
                {
                    // The update is a full replace, not a diff: all creator parameters of this
                    // query are removed before the list is re-added.
                    var updSQlcCreatorParams = context.tQQSQLCreatorParams.Where(s => s.SQLExecId == model.SQLExecId).ToList();
                    context.tQQSQLCreatorParams.RemoveRange(updSQlcCreatorParams);

                    // Exec parameters are removed as well, so the rows derived from the creator
                    // list are rebuilt from scratch too.
                    var updSQLExecParams = context.tQQSQLExecParams.Where(s => s.SQLExecId == model.SQLExecId).ToList();
                    context.tQQSQLExecParams.RemoveRange(updSQLExecParams);

                    // paramSeq numbers the exec parameter rows across the whole query, while
                    // CreatorSeq is idx + 1 and numbers creator rows. For example, a list entry
                    // with MaxEntries 3, then a range, then a single-value entry gives ParamSeq
                    // 1,2,3,4,5,6 with CreatorSeq 1,1,1,2,2,3.
                    var paramSeq = 1; //param sequence
                    for (var idx = 0; idx < model.QueryParametersList.Count; idx++)
                    {
                        // The data type is compared to the enum member name, case-sensitively. A
                        // missing max length on an Nvarchar entry becomes -1, the value the
                        // type-string code below renders as "max".
                        if (model.QueryParametersList[idx].IsDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                        {
                            if (!model.QueryParametersList[idx].ISMaxChar.HasValue)
                            {
                                model.QueryParametersList[idx].ISMaxChar = -1;
                            }
                        }

                        // Each list entry produces exactly one creator parameter row, whatever its
                        // condition type.
                        var paramSqlCreatorObj = Mapper.Map<tQQSQLCreatorParam>(model.QueryParametersList[idx]);
                        paramSqlCreatorObj.SQLExecId = model.SQLExecId;
                        paramSqlCreatorObj.CreatorSeq = idx + 1;
                        paramSqlCreatorObj.DateLastChanged = DateTime.Now;
                        paramSqlCreatorObj.DateCreated = DateTime.Now;
                        paramSqlCreatorObj.CreatedBy = loginUserName.UserName;
                        paramSqlCreatorObj.ChangedBy = loginUserName.UserName;

                        // IsNullOrNotNull parameters are always stored as varchar of length 20,
                        // regardless of the column's real type. The single-value branch below
                        // mirrors this for the exec row.
                        if (paramSqlCreatorObj.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull))) {
                            paramSqlCreatorObj.ISDataType = "varchar";
                            paramSqlCreatorObj.ISMaxChar = 20;
                        }

                        context.tQQSQLCreatorParams.Add(paramSqlCreatorObj);

                        // List include and exclude entries expand into MaxEntries separate exec
                        // parameters. MaxEntries must be set, because reading .Value on a null
                        // nullable throws InvalidOperationException.
                        if (model.QueryParametersList[idx].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude))
                   || model.QueryParametersList[idx].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                        {
                            for (var col = 1; col <= model.QueryParametersList[idx].MaxEntries.Value; col++)
                            {
                                var paramSqlObj = Mapper.Map<tQQSQLExecParam>(model.QueryParametersList[idx]);
                                paramSqlObj.SQLExecId = model.SQLExecId;
                                // Labels are numbered per slot. For a column Region with
                                // MaxEntries 3, the labels are "Region 1", "Region 2" and "Region
                                // 3".
                                paramSqlObj.ParamLabel = paramSqlObj.ColumnName + " " + col;
                                paramSqlObj.CreatorSeq = idx + 1;
                                paramSqlObj.ParamSeq = paramSeq;
                                // The first MinRequired slots are required. With MinRequired 2 and
                                // MaxEntries 4, slots 1 and 2 are required and slots 3 and 4 are
                                // optional.
                                paramSqlObj.IsRequired = col <= paramSqlObj.MinRequired ? true : false;

                                // A null data type becomes an empty string, so the
                                // Contains("varchar") fallback below can run without a null
                                // reference.
                                paramSqlObj.IsDataType = paramSqlObj.IsDataType == null ? string.Empty : paramSqlObj.IsDataType;
                                var paramType = model.QueryParametersList[idx].ParamType;
                                // The stored ParamType is the condition type's description, looked
                                // up by its label. If no row matches, the mapped value is kept.
                                var conditionTypeInfo = context.tQQConditionTypes.Where(a => a.Label.Equals(paramType)).FirstOrDefault();
                                if (conditionTypeInfo != null)
                                {
                                    paramSqlObj.ParamType = conditionTypeInfo.ConditionTypeDesc;
                                }

                                //get the isdatatype, iseditable, ismaxchar if any for same column name
                                string queryStr = @"select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar,cast(NUMERIC_PRECISION as INT) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";
                                // The table and column names go in as SQL parameters, not spliced
                                // into the text. Only the first matching INFORMATION_SCHEMA row is
                                // used.
                                SqlParameter[] sqlParams = new SqlParameter[]
                                  {
                                            new SqlParameter {ParameterName = "@Table", Value = model.FromObjectName ,Direction = ParameterDirection.Input},
                                            new SqlParameter {ParameterName = "@Column", Value = paramSqlObj.ColumnName ,Direction = ParameterDirection.Input},
                                  };
                                // When the column is found, its live type, length, precision and
                                // scale replace the mapped values.
                                var isType = _executor.ExecuteRawQuery<GetQueryParameterColumnInfoViewModel>(queryStr, sqlParams).FirstOrDefault();
                                if (isType != null)
                                {
                                    paramSqlObj.IsDataType = isType.IsDataType;
                                    paramSqlObj.IsMaxChar = isType.IsMaxChar;
                                    paramSqlObj.IsPrecision = isType.IsPrecision;
                                    paramSqlObj.ParamScale = isType.IsScale;

                                    // The display type is built from the type and length. For
                                    // example, nvarchar with 50 gives "nvarchar(50)", nvarchar
                                    // with -1 gives "nvarchar(max)", and int with a null length
                                    // gives "int".
                                    paramSqlObj.ParamDataType = paramSqlObj.IsDataType + (paramSqlObj.IsMaxChar == null ? string.Empty : "(" + ((paramSqlObj.IsMaxChar == -1) ? "max" : paramSqlObj.IsMaxChar.ToString()) + ")");
                                }
                                else
                                {

                                    // If the column is not found, any type containing "varchar"
                                    // becomes "Nvarchar(max)", and anything else uses the raw
                                    // type, which may be empty.
                                    if (paramSqlObj.IsDataType.Contains("varchar"))
                                    {
                                        paramSqlObj.ParamDataType = "Nvarchar(max)";
                                    }
                                    else
                                    {
                                        paramSqlObj.ParamDataType = paramSqlObj.IsDataType;
                                    }
                                }

                                //--- Create Valid Parameter Name
                                string sqlQueryString = "SELECT dbo.fQQMakeValidParameterName(@ParamName)";
                                // The label with CreatorSeq appended, such as "Region 2" plus 1
                                // giving "Region 21", goes to dbo.fQQMakeValidParameterName. Its
                                // first result becomes the field name, and the same name with "@"
                                // in front becomes the SQL parameter name.
                                var validParameterName = _executor.ExecuteRawQuery<string>(sqlQueryString, new SqlParameter("@ParamName", paramSqlObj.ParamLabel + paramSqlObj.CreatorSeq)).FirstOrDefault();
                                paramSqlObj.ParamFieldName = validParameterName;
                                paramSqlObj.RealParamName = "@" + validParameterName;

                                paramSqlObj.DateLastChanged = DateTime.Now;
                                paramSqlObj.DateCreated = DateTime.Now;
                                paramSqlObj.CreatedBy = loginUserName.UserName;
                                paramSqlObj.ChangedBy = loginUserName.UserName;
                                context.tQQSQLExecParams.Add(paramSqlObj);
                                // Each slot takes its own sequence number, so the next entry
                                // starts after the last slot.
                                paramSeq++;
                            }
                        }
                        else if (model.QueryParametersList[idx].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                        {
                            //-- 1. to add the from parameters
                            var paramSqlObjFrom = Mapper.Map<tQQSQLExecParam>(model.QueryParametersList[idx]);
                            paramSqlObjFrom.SQLExecId = model.SQLExecId;
                            // A range yields two exec parameters, labelled "From <column>" and "To
                            // <column>", which share one CreatorSeq.
                            paramSqlObjFrom.ParamLabel = "From " + paramSqlObjFrom.ColumnName;
                            paramSqlObjFrom.ParamSeq = paramSeq;
                            paramSqlObjFrom.CreatorSeq = idx + 1;
                            // Range and single-value entries take required from the text "Yes",
                            // compared case-sensitively; any other value, such as "No", makes the
                            // parameter optional.
                            paramSqlObjFrom.IsRequired = model.QueryParametersList[idx].ParamRequired.Equals("Yes");
                            paramSqlObjFrom.IsDataType = paramSqlObjFrom.IsDataType == null ? string.Empty : paramSqlObjFrom.IsDataType;
                            var paramType = model.QueryParametersList[idx].ParamType;
                            var conditionTypeInfo = context.tQQConditionTypes.Where(a => a.Label.Equals(paramType)).FirstOrDefault();
                            if (conditionTypeInfo != null)
                            {
                                paramSqlObjFrom.ParamType = conditionTypeInfo.ConditionTypeDesc;
                            }

                            //get the isdatatype, iseditable, ismaxchar if any for same column name
                            string queryStr = @"select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar,cast(NUMERIC_PRECISION as INT) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";
                            SqlParameter[] sqlParams = new SqlParameter[]
                              {
                                            new SqlParameter {ParameterName = "@Table", Value = model.FromObjectName ,Direction = ParameterDirection.Input},
                                            new SqlParameter {ParameterName = "@Column", Value = paramSqlObjFrom.ColumnName ,Direction = ParameterDirection.Input},
                              };
                            // The column type is looked up once for the From half, and the To half
                            // reuses the result.
                            var isType = _executor.ExecuteRawQuery<GetQueryParameterColumnInfoViewModel>(queryStr, sqlParams).FirstOrDefault();
                            if (isType != null)
                            {
                                paramSqlObjFrom.IsDataType = isType.IsDataType;
                                paramSqlObjFrom.IsMaxChar = isType.IsMaxChar;
                                paramSqlObjFrom.IsPrecision = isType.IsPrecision;
                                paramSqlObjFrom.ParamScale = isType.IsScale;

                                paramSqlObjFrom.ParamDataType = paramSqlObjFrom.IsDataType + (paramSqlObjFrom.IsMaxChar == null ? string.Empty : "(" + ((paramSqlObjFrom.IsMaxChar == -1) ? "max" : paramSqlObjFrom.IsMaxChar.ToString()) + ")");
                            }
                            else
                            {
                                if (paramSqlObjFrom.IsDataType.Contains("varchar"))
                                {
                                    paramSqlObjFrom.ParamDataType = "Nvarchar(max)";
                                }
                                else
                                {
                                    paramSqlObjFrom.ParamDataType = paramSqlObjFrom.IsDataType;
                                }
                            }

                            paramSqlObjFrom.DateLastChanged = DateTime.Now;
                            paramSqlObjFrom.DateCreated = DateTime.Now;
                            paramSqlObjFrom.CreatedBy = loginUserName.UserName;
                            paramSqlObjFrom.ChangedBy = loginUserName.UserName;

                            //--- Create Valid Parameter Name
                            string sqlQueryString = "SELECT dbo.fQQMakeValidParameterName(@ParamName)";
                            var validParameterName = _executor.ExecuteRawQuery<string>(sqlQueryString, new SqlParameter("@ParamName", paramSqlObjFrom.ParamLabel + paramSqlObjFrom.CreatorSeq)).FirstOrDefault();
                            paramSqlObjFrom.ParamFieldName = validParameterName;
                            paramSqlObjFrom.RealParamName = "@" + validParameterName;

                            //-- 2. to add the to parameters
                            var paramSqlObjTo = new tQQSQLExecParam();
                            paramSqlObjTo.SQLExecId = paramSqlObjFrom.SQLExecId;
                            paramSqlObjTo.ChangedBy = paramSqlObjFrom.ChangedBy;
                            paramSqlObjTo.ColumnName = paramSqlObjFrom.ColumnName;
                            paramSqlObjTo.CreatedBy = paramSqlObjFrom.CreatedBy;
                            paramSqlObjTo.CreatorSeq = paramSqlObjFrom.CreatorSeq;
                            paramSqlObjTo.DateCreated = paramSqlObjFrom.DateCreated;
                            paramSqlObjTo.DateLastChanged = paramSqlObjFrom.DateLastChanged;
                            paramSqlObjTo.IsDataType = paramSqlObjFrom.IsDataType;
                            paramSqlObjTo.IsMaxChar = paramSqlObjFrom.IsMaxChar;
                            paramSqlObjTo.IsPrecision = paramSqlObjFrom.IsPrecision;
                            paramSqlObjTo.IsRequired = paramSqlObjFrom.IsRequired;
                            paramSqlObjTo.ParamDataType = paramSqlObjFrom.ParamDataType;
                            paramSqlObjTo.ParamType = paramSqlObjFrom.ParamType;
                            paramSqlObjTo.ParamLabel = "To " + paramSqlObjTo.ColumnName;
                            // The To half takes the sequence number right after the From half. For
                            // example, From at 4 puts To at 5, and the counter then moves on to 6.
                            paramSqlObjTo.ParamSeq = paramSeq + 1;
                            //--- Create Valid Parameter Name
                            validParameterName = _executor.ExecuteRawQuery<string>(sqlQueryString, new SqlParameter("@ParamName", paramSqlObjTo.ParamLabel + paramSqlObjTo.CreatorSeq)).FirstOrDefault();
                            paramSqlObjTo.ParamFieldName = validParameterName;
                            paramSqlObjTo.RealParamName = "@" + validParameterName;

                            // The From half is added before the To half, matching their ParamSeq
                            // order.
                            context.tQQSQLExecParams.Add(paramSqlObjFrom);
                            context.tQQSQLExecParams.Add(paramSqlObjTo);
                            paramSeq = paramSeq + 2;
                        }
                        else
                        {
                            // Every other condition type yields exactly one exec parameter.
                            var paramSqlObj = Mapper.Map<tQQSQLExecParam>(model.QueryParametersList[idx]);
                            paramSqlObj.SQLExecId = model.SQLExecId;
                            paramSqlObj.ParamSeq = paramSeq;
                            paramSqlObj.CreatorSeq = idx + 1;
                            paramSqlObj.IsRequired = model.QueryParametersList[idx].ParamRequired.Equals("Yes");
                            paramSqlObj.IsDataType = paramSqlObj.IsDataType == null ? string.Empty : paramSqlObj.IsDataType;

                            var paramType = model.QueryParametersList[idx].ParamType;
                            var conditionTypeInfo = context.tQQConditionTypes.Where(a => a.Label.Equals(paramType)).FirstOrDefault();
                            if (conditionTypeInfo != null)
                            {
                                paramSqlObj.ParamType = conditionTypeInfo.ConditionTypeDesc;
                            }

                            // The label pairs the column with the condition's label, or with the
                            // raw type text when no condition row matched.
                            paramSqlObj.ParamLabel = paramSqlObj.ColumnName + " " + (conditionTypeInfo != null ? conditionTypeInfo.Label : paramType);

                            // Null-or-not-null checks skip the column lookup, because their value
                            // is a fixed varchar(20) choice rather than a value of the column's
                            // type.
                            if (!model.QueryParametersList[idx].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                            {
                                //get the isdatatype, iseditable, ismaxchar if any for same column name
                                string queryStr = @"select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar,cast(NUMERIC_PRECISION as INT) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";
                                SqlParameter[] sqlParams = new SqlParameter[]
                                  {
                                            new SqlParameter {ParameterName = "@Table", Value = model.FromObjectName ,Direction = ParameterDirection.Input},
                                            new SqlParameter {ParameterName = "@Column", Value = paramSqlObj.ColumnName ,Direction = ParameterDirection.Input},
                                  };
                                var isType = _executor.ExecuteRawQuery<GetQueryParameterColumnInfoViewModel>(queryStr, sqlParams).FirstOrDefault();
                                if (isType != null)
                                {
                                    paramSqlObj.IsDataType = isType.IsDataType;
                                    paramSqlObj.IsMaxChar = isType.IsMaxChar;
                                    paramSqlObj.IsPrecision = isType.IsPrecision;
                                    paramSqlObj.ParamScale = isType.IsScale;

                                    paramSqlObj.ParamDataType = paramSqlObj.IsDataType + (paramSqlObj.IsMaxChar == null ? string.Empty : "(" + ((paramSqlObj.IsMaxChar == -1) ? "max" : paramSqlObj.IsMaxChar.ToString()) + ")");
                                }
                                else
                                {
                                    if (paramSqlObj.IsDataType.Contains("varchar"))
                                    {
                                        paramSqlObj.ParamDataType = "Nvarchar(max)";
                                    }
                                    else
                                    {
                                        paramSqlObj.ParamDataType = paramSqlObj.IsDataType;
                                    }
                                }
                            }
                            else
                            {
                                paramSqlObj.IsDataType = "varchar";
                                paramSqlObj.IsMaxChar = 20;
                                // This yields the display type "varchar(20)".
                                paramSqlObj.ParamDataType = paramSqlObj.IsDataType + "(" + paramSqlObj.IsMaxChar + ")";
                            }

                            paramSqlObj.DateLastChanged = DateTime.Now;
                            paramSqlObj.DateCreated = DateTime.Now;
                            paramSqlObj.CreatedBy = loginUserName.UserName;
                            paramSqlObj.ChangedBy = loginUserName.UserName;

                            //--- Create Valid Parameter Name
                            string sqlQueryString = "SELECT dbo.fQQMakeValidParameterName(@ParamName)";
                            // The name comes from the label plus CreatorSeq, exactly as in the
                            // other two branches.
                            var validParameterName = _executor.ExecuteRawQuery<string>(sqlQueryString, new SqlParameter("@ParamName", paramSqlObj.ParamLabel + paramSqlObj.CreatorSeq)).FirstOrDefault();
                            paramSqlObj.ParamFieldName = validParameterName;
                            paramSqlObj.RealParamName = "@" + validParameterName;

                            context.tQQSQLExecParams.Add(paramSqlObj);
                            paramSeq++;
                        }
                    }
                    // One SaveChanges writes the modified query row, the deletions and all new
                    // parameters, and EF runs them in a single transaction. If
                    // ValidateParameterList returns false, this method makes no SaveChanges call.
                    context.SaveChanges();
                }

                // The query is reloaded with all its child collections, so the returned list
                // reflects the rows stored for it.
                var sqlDetailObj = context.tQQSQLExecs.Include("tQQSQLCreatorColumns")
                                                        .Include("tQQSQLCreatorParams")
                                                        .Include("tQQSQLCreatorSortBies")
                                                        .Include("tQQSQLCreatorStaticWheres")
                                                        .Include("tQQSQLExecParams")
                                                        .Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();
                // A query id with no row throws here, after any changes above have been saved.
                if (sqlDetailObj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                var sqlViewModelObj = Mapper.Map<GetCreatedQueryDetailViewModel>(sqlDetailObj);
                // Parameters are sorted by CreatorSeq and then given OrderIndex values 1, 2, 3 and
                // so on in that order. An expanded list entry therefore occupies several
                // consecutive indexes.
                sqlViewModelObj.QueryParametersList = sqlViewModelObj.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();
                for (var idx = 0; idx < sqlViewModelObj.QueryParametersList.Count; idx++)
                {
                    sqlViewModelObj.QueryParametersList[idx].OrderIndex = idx + 1;
                }

                // The caller receives only the parameter list and the status description taken
                // from the reloaded query's status.
                var updateParameterObj = new UpdateQueryParametersListViewModel();
                updateParameterObj.QueryParametersList = sqlViewModelObj.QueryParametersList;
                updateParameterObj.QueryStatus = sqlDetailObj.tQQStatu.StatusDescription;

                return updateParameterObj;
            }
        }
    }
}
