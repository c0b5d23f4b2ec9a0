/*
 * Rebuilds the parameter definitions of a saved PostgreSQL query and returns the refreshed
 * parameter list with the query's status. The method checks that the user, the database and any
 * registered view named as the query's source are active. It then marks the mapped query row as
 * modified, deletes every creator and exec parameter row of the query, and recreates them from the
 * incoming list. Column types come from information_schema and parameter field names from
 * fQQMakeValidParameterName, both run through _executor. All of this is written in one SaveChanges
 * call. The query is then reloaded with its child collections and its parameters are re-numbered
 * by CreatorSeq.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Both model.QuerySelectedColumnsList and model.QueryParametersList are read through
        /// Count, so neither may be null. The status change and the parameter rebuild reach the
        /// database only when ValidateParameterList accepts the list.
        /// </summary>
        private UpdateQueryParametersListViewModel UpdateParameterListPostgreSQL(
            UpdateCreatedQueryBindingModel model, string userId)
        {
            // One context serves the checks, the deletes, the inserts and the final reload, so the
            // reload sees the rows written below.
            using (PostgreSQLEQQueryEntities ctx = _postgreSQLEQQDbContext.Create())
            {
                // A user whose LockoutEnabled is true counts as inactive and is rejected the same
                // way as an unknown Id.
                tQQAspNetUser user = ctx.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);

                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // Check DatabaseId
                tQQDatabase _database = ctx.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (_database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The entity is built from the binding model rather than loaded, so each mapped
                // property replaces the stored value once it is attached as Modified below.
                tQQSQLExec updatedObj = Mapper.Map<tQQSQLExec>(model);

                var obj = ctx.tQQSQLExecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }



                // Only a source that is registered as a view is checked; a name with no matching
                // SQLName passes without a status check.
                var viewCheck = ctx.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(updatedObj.FromObjectName));

                if (viewCheck != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    // If no status row carries the Active description, the view's status is not
                    // checked at all.
                    var statusActive = ctx.tQQStatuses.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));

                    if (statusActive != null)
                    {
                        if (viewCheck.StatusId != statusActive.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // A query with at least one selected column is marked AllSaved, otherwise
                // InProcess; if the matching status row is missing, StatusId keeps the value
                // mapped from the model.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var status1 = ctx.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);

                    if (status1 != null)
                    {
                        updatedObj.StatusId = status1.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var status1 = ctx.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);

                    if (status1 != null)
                    {
                        updatedObj.StatusId = status1.StatusId;
                    }
                }

                // Audit fields are set after mapping so the model's values for them are
                // overwritten.
                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;

                // Attaching and then setting Modified makes EF write every scalar property of the
                // row, not only the changed ones, on the SaveChanges inside the validation branch.
                ctx.tQQSQLExecs.Attach(updatedObj);
                ctx.Entry(updatedObj).State = EntityState.Modified;

                List<int> addedList = new List<int>();
                // Looked up by Id alone; the same user was already found active above, so currUser
                // is not null here.
                var currUser = ctx.tQQAspNetUsers.FirstOrDefault(a => a.Id == userId);
                // When this returns false nothing is saved, including the status and audit changes
                // made above, and the method only reloads and returns the stored state.
                if (ValidateParameterList(model.QueryParametersList))
                {
                    // Existing rows are removed rather than matched, so every parameter is
                    // recreated and its sequence numbers restart from 1.
                    var oldSQLParamList = ctx.tQQSQLCreatorParams.Where(s => s.SQLExecId == model.SQLExecId).ToList();
                    ctx.tQQSQLCreatorParams.RemoveRange(oldSQLParamList);

                    var oldSQLExecParamList = ctx.tQQSQLExecParams.Where(s => s.SQLExecId == model.SQLExecId).ToList();
                    ctx.tQQSQLExecParams.RemoveRange(oldSQLExecParamList);

                    // cnt is the running ParamSeq across all exec rows, while CreatorSeq is the
                    // 1-based position in the input list; e.g. a list include with MaxEntries 2,
                    // then a from-to range, then one other type gives ParamSeq 1,2 (CreatorSeq 1),
                    // 3,4 (CreatorSeq 2) and 5 (CreatorSeq 3).
                    int cnt = 1;
                    for (int i = 0; i < model.QueryParametersList.Count; i++)
                    {
                        // An Nvarchar parameter without a length gets -1 on the input model before
                        // mapping, so both the creator row and the exec rows mapped from it carry
                        // -1.
                        if (model.QueryParametersList[i].IsDataType.Equals(Constants.NewColumnDataType.Nvarchar.ToString()))
                        {
                            if (!model.QueryParametersList[i].ISMaxChar.HasValue)
                            {
                                model.QueryParametersList[i].ISMaxChar = -1;
                            }
                        }

                        // One creator row is stored per input parameter, whatever its condition
                        // type.
                        tQQSQLCreatorParam creatorParam = Mapper.Map<tQQSQLCreatorParam>(model.QueryParametersList[i]);                        
                        creatorParam.SQLExecId = model.SQLExecId;
                        creatorParam.CreatorSeq = i + 1;
                        creatorParam.DateLastChanged = DateTime.Now;
                        creatorParam.DateCreated = DateTime.Now;
                        creatorParam.CreatedBy = currUser.UserName;
                        creatorParam.ChangedBy = currUser.UserName;

                        // Null/not-null conditions are stored as varchar(20) regardless of the
                        // column's own type; the exec row of the same parameter gets the same type
                        // further down.
                        if (creatorParam.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                        {
                            creatorParam.ISDataType = "varchar";
                            creatorParam.ISMaxChar = 20;
                        }

                        ctx.tQQSQLCreatorParams.Add(creatorParam);

                        // The branch is chosen from the input's ParamType, before it is replaced
                        // by the condition type description.
                        if (model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) ||
                            model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                        {
                            // MaxEntries must have a value for list parameters; MaxEntries 3 on
                            // column "Code" gives three rows labelled "Code 1", "Code 2" and "Code
                            // 3".
                            for (int j = 1; j <= model.QueryParametersList[i].MaxEntries.Value; j++)
                            {
                                tQQSQLExecParam sqlParam = Mapper.Map<tQQSQLExecParam>(model.QueryParametersList[i]);
                                sqlParam.SQLExecId = model.SQLExecId;
                                sqlParam.ParamLabel = sqlParam.ColumnName + " " + j;
                                sqlParam.CreatorSeq = i + 1;
                                sqlParam.ParamSeq = cnt;
                                // Only the first MinRequired entries are required; with
                                // MinRequired 1 and MaxEntries 3, only "Code 1" is.
                                sqlParam.IsRequired = j <= sqlParam.MinRequired;
                                // An empty string instead of null keeps the Contains check in the
                                // fallback below from throwing.
                                sqlParam.IsDataType = sqlParam.IsDataType == null ? string.Empty : sqlParam.IsDataType;
                                var paramType = model.QueryParametersList[i].ParamType;
                                // The condition type is matched by its Label; when found,
                                // ParamType becomes its ConditionTypeDesc, otherwise the mapped
                                // value stays.
                                var paramLookup = ctx.tQQConditionTypes.FirstOrDefault(a => a.Label.Equals(paramType));
                                if (paramLookup != null)
                                {
                                    sqlParam.ParamType = paramLookup.ConditionTypeDesc;
                                }

                                #region GetColumnsInfo

                                #region ExtraQuery
                                // Column metadata is matched by table and column name only; the
                                // table is the query's FromObjectName and the column is the
                                // parameter's ColumnName.
                                string getColumnInfo = @"
                                    SELECT 
                                        DATA_TYPE AS ""IsDataType"", 
                                        CHARACTER_MAXIMUM_LENGTH AS ""ISMaxChar"", 
                                        NUMERIC_PRECISION AS ""IsPrecision"", 
                                        NUMERIC_SCALE AS ""IsScale""
                                    FROM information_schema.COLUMNS
                                    WHERE TABLE_NAME = @Table AND COLUMN_NAME = @Column";
                                #endregion

                                NpgsqlParameter[] columnInfoParams = new NpgsqlParameter[]
                                {
                                    new NpgsqlParameter()
                                    {
                                        ParameterName = "@Table",
                                        Value = model.FromObjectName,
                                        Direction = ParameterDirection.Input
                                    },
                                    new NpgsqlParameter()
                                    {
                                        ParameterName = "@Column",
                                        Value = sqlParam.ColumnName,
                                        Direction = ParameterDirection.Input
                                    }
                                };

                                // The first matching row is used; null means information_schema
                                // has no such column, and the fallback below keeps the mapped
                                // type.
                                var columnInfo = _executor.ExecuteRawQuery<GetQueryParameterColumnInfoViewModel>(getColumnInfo, columnInfoParams).FirstOrDefault();

                                if (columnInfo != null)
                                {
                                    sqlParam.IsDataType = columnInfo.IsDataType;
                                    sqlParam.IsMaxChar = columnInfo.IsMaxChar;
                                    sqlParam.IsPrecision = columnInfo.IsPrecision;
                                    sqlParam.ParamScale = columnInfo.IsScale;
                                    // The length is appended only when present, with -1 shown as
                                    // 1000: a varchar with length 50 becomes "varchar(50)" and an
                                    // integer with no length becomes "integer".
                                    sqlParam.ParamDataType = columnInfo.IsDataType + (sqlParam.IsMaxChar == null ? string.Empty : ("(" + (sqlParam.IsMaxChar == -1 ? "1000" : sqlParam.IsMaxChar.ToString()) + ")"));
                                }
                                else
                                {
                                    // Without metadata, any type containing "varchar" gets a fixed
                                    // length of 1000 and any other type is used as it stands.
                                    if (sqlParam.IsDataType.Contains("varchar"))
                                    {
                                        sqlParam.ParamDataType = ("varchar(1000)");
                                    }
                                    else
                                    {
                                        sqlParam.ParamDataType = sqlParam.IsDataType;
                                    }
                                }


                                #endregion

                                // Creation and change audit values are both set to now, since
                                // every exec row is new.
                                sqlParam.DateLastChanged = DateTime.Now;
                                sqlParam.DateCreated = DateTime.Now;
                                sqlParam.CreatedBy = currUser.UserName;
                                sqlParam.ChangedBy = currUser.UserName;

                                #region ExtraQuery
                                string queryMakeRealParamName = @"SELECT * FROM public.""fQQMakeValidParameterName""(@ParamName)";
                                #endregion

                                // The function receives the label followed by CreatorSeq, e.g.
                                // "Code 2" with CreatorSeq 1 gives "Code 21", and its first result
                                // is stored as both field name and real parameter name.
                                var theName = _executor.ExecuteRawQuery<string>(queryMakeRealParamName, new NpgsqlParameter("@ParamName", sqlParam.ParamLabel + sqlParam.CreatorSeq)).FirstOrDefault();
                                sqlParam.ParamFieldName = theName;
                                sqlParam.RealParamName = theName;

                                ctx.tQQSQLExecParams.Add(sqlParam);

                                // Each list entry takes its own ParamSeq.
                                cnt++;
                            }
                        }
                        else if (model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                        {

                            // A from-to range produces two exec rows for one creator row; this
                            // first one is labelled "From" plus the column name.
                            tQQSQLExecParam sqlParam = Mapper.Map<tQQSQLExecParam>(model.QueryParametersList[i]);
                            sqlParam.SQLExecId = model.SQLExecId;
                            sqlParam.ParamLabel = "From " + sqlParam.ColumnName;
                            sqlParam.ParamSeq = cnt;
                            sqlParam.CreatorSeq = i + 1;
                            // Only the exact string "Yes" makes the parameter required; the To row
                            // copies this flag.
                            sqlParam.IsRequired = model.QueryParametersList[i].ParamRequired.Equals("Yes");
                            sqlParam.IsDataType = sqlParam.IsDataType == null ? string.Empty : sqlParam.IsDataType;
                            var paramType = model.QueryParametersList[i].ParamType;
                            var paramLookup = ctx.tQQConditionTypes.FirstOrDefault(a => a.Label.Equals(paramType));
                            if (paramLookup != null)
                            {
                                sqlParam.ParamType = paramLookup.ConditionTypeDesc;
                            }


                            #region GetColumnsInfo

                            #region ExtraQuery
                            // Same metadata lookup as for list entries, applied once and shared by
                            // the From and To rows.
                            string getColumnInfo = @"
                                    SELECT 
                                        DATA_TYPE AS ""IsDataType"", 
                                        CHARACTER_MAXIMUM_LENGTH AS ""ISMaxChar"", 
                                        NUMERIC_PRECISION AS ""IsPrecision"", 
                                        NUMERIC_SCALE AS ""IsScale""
                                    FROM information_schema.COLUMNS
                                    WHERE TABLE_NAME = @Table AND COLUMN_NAME = @Column";
                            #endregion

                            NpgsqlParameter[] columnInfoParams = new NpgsqlParameter[]
                            {
                                    new NpgsqlParameter()
                                    {
                                        ParameterName = "@Table",
                                        Value = model.FromObjectName,
                                        Direction = ParameterDirection.Input
                                    },
                                    new NpgsqlParameter()
                                    {
                                        ParameterName = "@Column",
                                        Value = sqlParam.ColumnName,
                                        Direction = ParameterDirection.Input
                                    }
                            };

                            var columnInfo = _executor.ExecuteRawQuery<GetQueryParameterColumnInfoViewModel>(getColumnInfo, columnInfoParams).FirstOrDefault();

                            if (columnInfo != null)
                            {
                                sqlParam.IsDataType = columnInfo.IsDataType;
                                sqlParam.IsMaxChar = columnInfo.IsMaxChar;
                                sqlParam.IsPrecision = columnInfo.IsPrecision;
                                sqlParam.ParamScale = columnInfo.IsScale;
                                // Same type-string rule as above: the length in brackets, -1 shown
                                // as 1000, nothing when there is no length.
                                sqlParam.ParamDataType = columnInfo.IsDataType + (sqlParam.IsMaxChar == null ? string.Empty : ("(" + (sqlParam.IsMaxChar == -1 ? "1000" : sqlParam.IsMaxChar.ToString()) + ")"));
                            }
                            else
                            {
                                if (sqlParam.IsDataType.Contains("varchar"))
                                {
                                    sqlParam.ParamDataType = ("varchar(1000)");
                                }
                                else
                                {
                                    sqlParam.ParamDataType = sqlParam.IsDataType;
                                }
                            }
                            #endregion

                            sqlParam.DateLastChanged = DateTime.Now;
                            sqlParam.DateCreated = DateTime.Now;
                            sqlParam.CreatedBy = currUser.UserName;
                            sqlParam.ChangedBy = currUser.UserName;

                            #region ExtraQuery
                            string queryMakeRealParamName = @"SELECT * FROM public.""fQQMakeValidParameterName""(@ParamName)";
                            #endregion

                            // The From row's name comes from "From <column>" followed by
                            // CreatorSeq.
                            var theName = _executor.ExecuteRawQuery<string>(queryMakeRealParamName, new NpgsqlParameter("@ParamName", sqlParam.ParamLabel + sqlParam.CreatorSeq)).FirstOrDefault();
                            sqlParam.ParamFieldName = theName;
                            sqlParam.RealParamName = theName;

                            // The To row is copied field by field from the From row after its type
                            // has been resolved, so both share column, type, required flag and
                            // CreatorSeq; it takes the next ParamSeq.
                            var secondParam = new tQQSQLExecParam();
                            secondParam.SQLExecId = sqlParam.SQLExecId;
                            secondParam.ChangedBy = sqlParam.ChangedBy;
                            secondParam.ColumnName = sqlParam.ColumnName;
                            secondParam.CreatedBy = sqlParam.CreatedBy;
                            secondParam.CreatorSeq = sqlParam.CreatorSeq;
                            secondParam.DateCreated = sqlParam.DateCreated;
                            secondParam.DateLastChanged = sqlParam.DateLastChanged;
                            secondParam.IsDataType = sqlParam.IsDataType;
                            secondParam.IsMaxChar = sqlParam.IsMaxChar;
                            secondParam.IsPrecision = sqlParam.IsPrecision;
                            secondParam.IsRequired = sqlParam.IsRequired;
                            secondParam.ParamDataType = sqlParam.ParamDataType;
                            secondParam.ParamType = sqlParam.ParamType;
                            secondParam.ParamLabel = "To " + secondParam.ColumnName;
                            secondParam.ParamSeq = cnt + 1;

                            #region ExtraQuery
                            queryMakeRealParamName = @"SELECT * FROM public.""fQQMakeValidParameterName""(@ParamName)";
                            #endregion

                            // The To row gets its own field name from "To <column>" plus
                            // CreatorSeq, so it differs from the From row's name.
                            var theName2 = _executor.ExecuteRawQuery<string>(queryMakeRealParamName, new NpgsqlParameter("@ParamName", secondParam.ParamLabel + secondParam.CreatorSeq)).FirstOrDefault();
                            secondParam.ParamFieldName = theName2;
                            secondParam.RealParamName = theName2;

                            // Both rows are added only after both names are resolved, and cnt
                            // moves past the two ParamSeq values they use.
                            ctx.tQQSQLExecParams.Add(sqlParam);
                            ctx.tQQSQLExecParams.Add(secondParam);

                            cnt += 2;
                        }
                        else
                        {
                            // Every other condition type yields exactly one exec row.
                            tQQSQLExecParam sqlParam = Mapper.Map<tQQSQLExecParam>(model.QueryParametersList[i]);
                            sqlParam.SQLExecId = model.SQLExecId;
                            sqlParam.ParamSeq = cnt;
                            sqlParam.CreatorSeq = i + 1;
                            sqlParam.IsRequired = model.QueryParametersList[i].ParamRequired.Equals("Yes");
                            sqlParam.IsDataType = sqlParam.IsDataType == null ? string.Empty : sqlParam.IsDataType;
                            var paramType = model.QueryParametersList[i].ParamType;
                            var paramLookup = ctx.tQQConditionTypes.FirstOrDefault(a => a.Label.Equals(paramType));
                            if (paramLookup != null)
                            {
                                sqlParam.ParamType = paramLookup.ConditionTypeDesc;
                            }
                            // The label joins the column name with the condition label, or with
                            // the raw ParamType when no condition type matched.
                            sqlParam.ParamLabel = sqlParam.ColumnName + " " + (paramLookup != null ? paramLookup.Label : paramType);

                            // Null/not-null checks skip the metadata lookup and always use
                            // varchar(20), the same as their creator row.
                            if (!model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                            {
                                #region GetColumnsInfo

                                #region ExtraQuery
                                string getColumnInfo = @"
                                    SELECT 
                                        DATA_TYPE AS ""IsDataType"", 
                                        CHARACTER_MAXIMUM_LENGTH AS ""ISMaxChar"", 
                                        NUMERIC_PRECISION AS ""IsPrecision"", 
                                        NUMERIC_SCALE AS ""IsScale""
                                    FROM information_schema.COLUMNS
                                    WHERE TABLE_NAME = @Table AND COLUMN_NAME = @Column";
                                #endregion

                                NpgsqlParameter[] columnInfoParams = new NpgsqlParameter[]
                                {
                                    new NpgsqlParameter()
                                    {
                                        ParameterName = "@Table",
                                        Value = model.FromObjectName,
                                        Direction = ParameterDirection.Input
                                    },
                                    new NpgsqlParameter()
                                    {
                                        ParameterName = "@Column",
                                        Value = sqlParam.ColumnName,
                                        Direction = ParameterDirection.Input
                                    }
                                };

                                var columnInfo = _executor.ExecuteRawQuery<GetQueryParameterColumnInfoViewModel>(getColumnInfo, columnInfoParams).FirstOrDefault();

                                if (columnInfo != null)
                                {
                                    sqlParam.IsDataType = columnInfo.IsDataType;
                                    sqlParam.IsMaxChar = columnInfo.IsMaxChar;
                                    sqlParam.IsPrecision = columnInfo.IsPrecision;
                                    sqlParam.ParamScale = columnInfo.IsScale;
                                    sqlParam.ParamDataType = columnInfo.IsDataType + (sqlParam.IsMaxChar == null ? string.Empty : ("(" + (sqlParam.IsMaxChar == -1 ? "1000" : sqlParam.IsMaxChar.ToString()) + ")"));
                                }
                                else
                                {
                                    if (sqlParam.IsDataType.Contains("varchar"))
                                    {
                                        sqlParam.ParamDataType = ("varchar(1000)");
                                    }
                                    else
                                    {
                                        sqlParam.ParamDataType = sqlParam.IsDataType;
                                    }
                                }

                                #endregion
                            }
                            else
                            {
                                sqlParam.IsDataType = "varchar";
                                sqlParam.IsMaxChar = 20;
                                sqlParam.ParamDataType = sqlParam.IsDataType + "(" + sqlParam.IsMaxChar + ")";
                            }

                            sqlParam.DateLastChanged = DateTime.Now;
                            sqlParam.DateCreated = DateTime.Now;
                            sqlParam.CreatedBy = currUser.UserName;
                            sqlParam.ChangedBy = currUser.UserName;

                            #region ExtraQuery
                            string queryMakeRealParamName = @"SELECT * FROM public.""fQQMakeValidParameterName""(@ParamName)";
                            #endregion

                            // The name is built from the label and CreatorSeq, as in the other
                            // branches.
                            var theName = _executor.ExecuteRawQuery<string>(queryMakeRealParamName, new NpgsqlParameter("@ParamName", sqlParam.ParamLabel + sqlParam.CreatorSeq)).FirstOrDefault();
                            sqlParam.ParamFieldName = theName;
                            sqlParam.RealParamName = theName;

                            ctx.tQQSQLExecParams.Add(sqlParam);

                            cnt++;
                        }
                    }

                    // Deletes, inserts and the Modified query row are all written by this one
                    // call.
                    ctx.SaveChanges();
                }

                // The reload runs for both outcomes of the validation and brings back every child
                // collection of the query.
                var result = ctx.tQQSQLExecs.Include(e => e.tQQSQLCreatorColumns)
                    .Include(e => e.tQQSQLCreatorParams)
                    .Include(e => e.tQQSQLCreatorSortBies)
                    .Include(e => e.tQQSQLCreatorStaticWheres)
                    .Include(e => e.tQQSQLExecParams).FirstOrDefault(s => s.SQLExecId == model.SQLExecId);

                if (result == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // The stored rows are mapped into the detail model, and the parameter list is
                // taken from it.
                var qObj = Mapper.Map<GetCreatedQueryDetailViewModel>(result);

                // reorder parameter lists
                qObj.QueryParametersList = qObj.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();
                // OrderIndex is renumbered 1..n after sorting by CreatorSeq; e.g. CreatorSeq
                // values 3, 1, 2 come back in order 1, 2, 3 with OrderIndex 1, 2, 3.
                for (int i = 0; i < qObj.QueryParametersList.Count; i++)
                {
                    qObj.QueryParametersList[i].OrderIndex = i + 1;
                }

                // The status text is read from the reloaded row, so it shows what was actually
                // saved.
                return new UpdateQueryParametersListViewModel
                {
                    QueryParametersList = qObj.QueryParametersList,
                    QueryStatus = result.tQQStatus.StatusDescription,
                };
            }
        }
    }
}
