/*
 * Rebuilds, runs and reads back saved queries against a MySQL database through the Entity
 * Framework context MySQLEQQueryEntities, with each method opening and disposing its own context.
 * CorrectParameterListMySQL replaces a saved query's parameter rows, numbering them with ParamSeq
 * and translating each condition type's Label into its ConditionTypeDesc before storing it.
 * GetQueryParameterDetailMySQL loads those rows in ParamSeq order and reverses that translation to
 * fill ParamTypeLabel. ExecuteQueryMySQL checks that the saved query exists and that its source
 * view is active, then runs the stored procedure named by the caller and reads a page of rows plus
 * a total count.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepository : IManageQueryRepository
    {
        /// <summary>
        /// Replaces every parameter row of model.SQLExecId with rows built from
        /// model.QueryParametersList and returns true when SaveChanges reports at least one changed
        /// row. The removals and additions are only sent at the single SaveChanges at the end, so
        /// an exception part way through leaves the stored rows as they were. An empty list with
        /// existing rows still returns true, because the removals count as changes, while an empty
        /// list with no old rows returns false.
        /// </summary>
        private bool CorrectParameterListMySQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                // Old rows are only marked for removal here; they are deleted together with the
                // inserts when SaveChanges runs.
                var subparam = context.tqqsqlexecparams.Where(s => s.SQLExecId == model.SQLExecId).ToList();
                context.tqqsqlexecparams.RemoveRange(subparam);

                // paramSeq numbers the generated rows across the whole list, while CreatorSeq is
                // the index of the source entry plus one. For example, a ListInclude entry with
                // MaxEntries 3, then a FromToRange entry, then one other entry give ParamSeq 1 to
                // 3 with CreatorSeq 1, ParamSeq 4 and 5 with CreatorSeq 2, and ParamSeq 6 with
                // CreatorSeq 3.
                int paramSeq = 1;
                // userId must match a user row whenever the list produces any row, since every
                // generated row reads UserName from this result.
                var userInfo = context.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();
                for (int i = 0; i < model.QueryParametersList.Count; i++)
                {

                    // List include and exclude entries expand into MaxEntries separate rows, one
                    // per value slot, so MaxEntries must have a value here; a value of 0 produces
                    // no rows for the entry.
                    if (model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) || model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                    {
                        for (int j = 1; j <= model.QueryParametersList[i].MaxEntries.Value; j++)
                        {
                            var qQSQLExecParameter = Mapper.Map<tqqsqlexecparam>(model.QueryParametersList[i]);
                            qQSQLExecParameter.SQLExecId = model.SQLExecId;
                            // Slots are labelled "Column 1", "Column 2" and so on, and the first
                            // MinRequired slots are required; with MinRequired 2 and MaxEntries 4,
                            // slots 1 and 2 are required and slots 3 and 4 are optional.
                            qQSQLExecParameter.ParamLabel = qQSQLExecParameter.ColumnName + " " + j;
                            qQSQLExecParameter.CreatorSeq = i + 1;
                            qQSQLExecParameter.ParamSeq = paramSeq;
                            qQSQLExecParameter.IsRequired = j <= qQSQLExecParameter.MinRequired ? true : false;
                            // Keeps IsDataType from staying null when the column lookup below
                            // finds no row.
                            qQSQLExecParameter.IsDataType = qQSQLExecParameter.IsDataType == null ? string.Empty : qQSQLExecParameter.IsDataType;

                            var parType = model.QueryParametersList[i].ParamType;
                            // The incoming ParamType is matched against a condition type's Label;
                            // when found, the stored ParamType becomes that row's
                            // ConditionTypeDesc, otherwise the mapped value is kept.
                            // GetQueryParameterDetailMySQL reverses this by matching on
                            // ConditionTypeDesc.
                            var QQcType = context.tqqconditiontypes.Where(a => a.Label.Equals(parType)).FirstOrDefault();
                            if (QQcType != null)
                            {
                                qQSQLExecParameter.ParamType = QQcType.ConditionTypeDesc;
                            }


                            // Reads the column's type, length, precision and scale from
                            // INFORMATION_SCHEMA.COLUMNS for the query's source object; the filter
                            // uses only table and column name, so FirstOrDefault takes the first
                            // row if the same names exist in more than one schema.
                            var query = "select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar," +
                               "cast(NUMERIC_PRECISION as UNSIGNED) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";

                            var parameters = new[]{
                                    new MySql.Data.MySqlClient.MySqlParameter
                                    {
                                         ParameterName = "@Table",
                                         Value = model.FromObjectName,
                                         Direction = ParameterDirection.Input,
                                    },
                                    new MySql.Data.MySqlClient.MySqlParameter
                                    {
                                         ParameterName = "@Column",
                                         Value = qQSQLExecParameter.ColumnName,
                                         Direction = ParameterDirection.Input,
                                    }
                                };
                            // When no column row comes back, the type values from the mapper are
                            // left as they were.
                            var getParameterInfo = context.Database.SqlQuery<GetQueryParameterColumnInfoViewModel>(query, parameters).FirstOrDefault();

                            if (getParameterInfo != null)
                            {
                                qQSQLExecParameter.IsDataType = getParameterInfo.IsDataType;
                                qQSQLExecParameter.IsMaxChar = getParameterInfo.IsMaxChar;
                                qQSQLExecParameter.IsPrecision = getParameterInfo.IsPrecision;
                                qQSQLExecParameter.ParamScale = getParameterInfo.IsScale;
                            }

                            // Builds the declared type text, such as "varchar(50)" for varchar
                            // with IsMaxChar 50, or just "int" when IsMaxChar is null.
                            qQSQLExecParameter.ParamDataType = qQSQLExecParameter.IsDataType + (qQSQLExecParameter.IsMaxChar != null ? "(" + qQSQLExecParameter.IsMaxChar + ")" : string.Empty);

                            // The field name comes from the database function
                            // fQQMakeValidParameterName, applied to the label with CreatorSeq
                            // appended without a separator, so slot label "Status 2" of the first
                            // entry is sent as "Status 21". RealParamName is that name with "@" in
                            // front.
                            var getQQFieldName = "SELECT dbo.fQQMakeValidParameterName(@Label)";
                            var getParamFieldName = context.Database.SqlQuery<string>(getQQFieldName, new MySql.Data.MySqlClient.MySqlParameter("@Label", qQSQLExecParameter.ParamLabel + qQSQLExecParameter.CreatorSeq)).FirstOrDefault();
                            qQSQLExecParameter.ParamFieldName = getParamFieldName;
                            qQSQLExecParameter.RealParamName = "@" + getParamFieldName;
                            qQSQLExecParameter.DateLastChanged = DateTime.Now;
                            qQSQLExecParameter.DateCreated = DateTime.Now;
                            qQSQLExecParameter.CreatedBy = userInfo.UserName;
                            qQSQLExecParameter.ChangedBy = userInfo.UserName;
                            context.tqqsqlexecparams.Add(qQSQLExecParameter);

                            // Each list slot takes its own sequence number.
                            paramSeq++;


                        }
                    }
                    else if (model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.FromToRange)))
                    {
                        // A range entry produces two rows, From at paramSeq and To at paramSeq +
                        // 1, sharing one CreatorSeq; paramSeq then advances by 2.
                        var qQSQLExecParameterFrom = Mapper.Map<tqqsqlexecparam>(model.QueryParametersList[i]);
                        qQSQLExecParameterFrom.SQLExecId = model.SQLExecId;
                        qQSQLExecParameterFrom.ParamLabel = "From " + qQSQLExecParameterFrom.ColumnName;
                        qQSQLExecParameterFrom.ParamSeq = paramSeq;
                        qQSQLExecParameterFrom.CreatorSeq = i + 1;
                        // Only the exact, case-sensitive text "Yes" makes the parameter required;
                        // any other value gives false.
                        qQSQLExecParameterFrom.IsRequired = model.QueryParametersList[i].ParamRequired.Equals("Yes") ? true : false;
                        qQSQLExecParameterFrom.IsDataType = qQSQLExecParameterFrom.IsDataType == null ? string.Empty : qQSQLExecParameterFrom.IsDataType;

                        var parType = model.QueryParametersList[i].ParamType;
                        var QQcType = context.tqqconditiontypes.Where(a => a.Label.Equals(parType)).FirstOrDefault();
                        if (QQcType != null)
                        {
                            qQSQLExecParameterFrom.ParamType = QQcType.ConditionTypeDesc;
                        }

                        // Same column metadata lookup as the list branch, keyed on the source
                        // object and the From row's column.
                        var querytoRange = "select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar," +
                                "cast(NUMERIC_PRECISION as UNSIGNED) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";
                        var toRangeColumnparameters = new[]{
                                    new MySql.Data.MySqlClient.MySqlParameter
                                    {
                                         ParameterName = "@Table",
                                         Value = model.FromObjectName,
                                         Direction = ParameterDirection.Input,
                                    },
                                    new MySql.Data.MySqlClient.MySqlParameter
                                    {
                                         ParameterName = "@Column",
                                         Value = qQSQLExecParameterFrom.ColumnName,
                                         Direction = ParameterDirection.Input,
                                    }
                                };

                        var takeToRangeColumnDetail = context.Database.SqlQuery<GetQueryParameterColumnInfoViewModel>(querytoRange, toRangeColumnparameters).FirstOrDefault();
                        if (takeToRangeColumnDetail != null)
                        {
                            qQSQLExecParameterFrom.IsDataType = takeToRangeColumnDetail.IsDataType;
                            qQSQLExecParameterFrom.IsMaxChar = takeToRangeColumnDetail.IsMaxChar;
                            qQSQLExecParameterFrom.IsPrecision = takeToRangeColumnDetail.IsPrecision;
                            qQSQLExecParameterFrom.ParamScale = takeToRangeColumnDetail.IsScale;
                        }

                        qQSQLExecParameterFrom.ParamDataType = qQSQLExecParameterFrom.IsDataType + (qQSQLExecParameterFrom.IsMaxChar != null ? "(" + qQSQLExecParameterFrom.IsMaxChar + ")" : string.Empty);

                        qQSQLExecParameterFrom.DateLastChanged = DateTime.Now;
                        qQSQLExecParameterFrom.DateCreated = DateTime.Now;
                        qQSQLExecParameterFrom.CreatedBy = userInfo.UserName;
                        qQSQLExecParameterFrom.ChangedBy = userInfo.UserName;

                        // From and To labels differ, so the two rows get different field names
                        // even though they share CreatorSeq.
                        var getQQFieldName = "SELECT dbo.fQQMakeValidParameterName(@Label)";
                        var getParamFieldName = context.Database.SqlQuery<string>(getQQFieldName, new MySql.Data.MySqlClient.MySqlParameter("@Label", qQSQLExecParameterFrom.ParamLabel + qQSQLExecParameterFrom.CreatorSeq)).FirstOrDefault();
                        qQSQLExecParameterFrom.ParamFieldName = getParamFieldName;
                        qQSQLExecParameterFrom.RealParamName = "@" + getParamFieldName;

                        // The To row is filled field by field from the finished From row instead
                        // of being mapped again, so it inherits the resolved type, condition type,
                        // required flag and audit values.
                        var qQSQLExecParameterToRange = new tqqsqlexecparam();
                        qQSQLExecParameterToRange.SQLExecId = qQSQLExecParameterFrom.SQLExecId;
                        qQSQLExecParameterToRange.ChangedBy = qQSQLExecParameterFrom.ChangedBy;
                        qQSQLExecParameterToRange.ColumnName = qQSQLExecParameterFrom.ColumnName;
                        qQSQLExecParameterToRange.CreatedBy = qQSQLExecParameterFrom.CreatedBy;
                        qQSQLExecParameterToRange.CreatorSeq = qQSQLExecParameterFrom.CreatorSeq;
                        qQSQLExecParameterToRange.DateCreated = qQSQLExecParameterFrom.DateCreated;
                        qQSQLExecParameterToRange.DateLastChanged = qQSQLExecParameterFrom.DateLastChanged;
                        qQSQLExecParameterToRange.IsDataType = qQSQLExecParameterFrom.IsDataType;
                        qQSQLExecParameterToRange.IsMaxChar = qQSQLExecParameterFrom.IsMaxChar;
                        qQSQLExecParameterToRange.IsPrecision = qQSQLExecParameterFrom.IsPrecision;
                        qQSQLExecParameterToRange.IsRequired = qQSQLExecParameterFrom.IsRequired;
                        qQSQLExecParameterToRange.ParamDataType = qQSQLExecParameterFrom.ParamDataType;
                        qQSQLExecParameterToRange.ParamType = qQSQLExecParameterFrom.ParamType;
                        qQSQLExecParameterToRange.ParamLabel = "To " + qQSQLExecParameterToRange.ColumnName;
                        // Takes the number right after the From row; the two-step advance below
                        // keeps the next entry from reusing it.
                        qQSQLExecParameterToRange.ParamSeq = paramSeq + 1;
                        getQQFieldName = "SELECT dbo.fQQMakeValidParameterName(@Label)";
                        getParamFieldName = context.Database.SqlQuery<string>(getQQFieldName, new MySql.Data.MySqlClient.MySqlParameter("@Label", qQSQLExecParameterToRange.ParamLabel + qQSQLExecParameterToRange.CreatorSeq)).FirstOrDefault();
                        qQSQLExecParameterToRange.ParamFieldName = getParamFieldName;
                        qQSQLExecParameterToRange.RealParamName = "@" + getParamFieldName;
                        // Both rows are added only after their field names are resolved, with From
                        // added before To.
                        context.tqqsqlexecparams.Add(qQSQLExecParameterFrom);
                        context.tqqsqlexecparams.Add(qQSQLExecParameterToRange);
                        paramSeq = paramSeq + 2;
                    }
                    else
                    {
                        // Every other condition type produces exactly one row.
                        var qQSQLExecParameter = Mapper.Map<tqqsqlexecparam>(model.QueryParametersList[i]);
                        qQSQLExecParameter.SQLExecId = model.SQLExecId;
                        qQSQLExecParameter.ParamSeq = paramSeq;
                        qQSQLExecParameter.CreatorSeq = i + 1;
                        qQSQLExecParameter.IsRequired = model.QueryParametersList[i].ParamRequired.Equals("Yes") ? true : false;
                        qQSQLExecParameter.IsDataType = qQSQLExecParameter.IsDataType == null ? string.Empty : qQSQLExecParameter.IsDataType;

                        var parType = model.QueryParametersList[i].ParamType;
                        var QQcType = context.tqqconditiontypes.Where(a => a.Label.Equals(parType)).FirstOrDefault();
                        if (QQcType != null)
                        {
                            qQSQLExecParameter.ParamType = QQcType.ConditionTypeDesc;
                        }
                        // The label is the column name, a space, and the condition type's Label
                        // when one was found, otherwise the raw ParamType text.
                        qQSQLExecParameter.ParamLabel = qQSQLExecParameter.ColumnName + " " + (QQcType != null ? QQcType.Label : parType);

                        // For the null-check condition type the column type is not looked up; the
                        // row gets varchar with length 20, so ParamDataType becomes "varchar(20)".
                        if (!model.QueryParametersList[i].ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.IsNullOrNotNull)))
                        {
                            var query = "select DATA_TYPE as IsDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar," +
                                "cast(NUMERIC_PRECISION as UNSIGNED) as IsPrecision,NUMERIC_SCALE as IsScale from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table and COLUMN_NAME=@Column";
                            var parameters = new[]{
                                    new MySql.Data.MySqlClient.MySqlParameter
                                    {
                                         ParameterName = "@Table",
                                         Value = model.FromObjectName,
                                         Direction = ParameterDirection.Input,
                                    },
                                    new MySql.Data.MySqlClient.MySqlParameter
                                    {
                                         ParameterName = "@Column",
                                         Value = qQSQLExecParameter.ColumnName,
                                         Direction = ParameterDirection.Input,
                                    }
                                };
                            var getParameterInfo = context.Database.SqlQuery<GetQueryParameterColumnInfoViewModel>(query, parameters).FirstOrDefault();
                            if (getParameterInfo != null)
                            {
                                qQSQLExecParameter.IsDataType = getParameterInfo.IsDataType;
                                qQSQLExecParameter.IsMaxChar = getParameterInfo.IsMaxChar;
                                qQSQLExecParameter.IsPrecision = getParameterInfo.IsPrecision;
                                qQSQLExecParameter.ParamScale = getParameterInfo.IsScale;
                            }
                        }
                        else
                        {
                            qQSQLExecParameter.IsDataType = "varchar";
                            qQSQLExecParameter.IsMaxChar = 20;
                        }

                        qQSQLExecParameter.ParamDataType = qQSQLExecParameter.IsDataType + (qQSQLExecParameter.IsMaxChar != null ? "(" + qQSQLExecParameter.IsMaxChar + ")" : string.Empty);
                        qQSQLExecParameter.DateLastChanged = DateTime.Now;
                        qQSQLExecParameter.DateCreated = DateTime.Now;
                        qQSQLExecParameter.CreatedBy = userInfo.UserName;
                        qQSQLExecParameter.ChangedBy = userInfo.UserName;
                        var getQQFieldName = "SELECT dbo.fQQMakeValidParameterName(@Label)";
                        // Same naming rule as the other branches: label plus CreatorSeq passed to
                        // fQQMakeValidParameterName.
                        var getParamFieldName = context.Database.SqlQuery<string>(getQQFieldName, new MySql.Data.MySqlClient.MySqlParameter("@Label", qQSQLExecParameter.ParamLabel + qQSQLExecParameter.CreatorSeq)).FirstOrDefault();
                        qQSQLExecParameter.ParamFieldName = getParamFieldName;
                        qQSQLExecParameter.RealParamName = "@" + getParamFieldName;
                        context.tqqsqlexecparams.Add(qQSQLExecParameter);
                        paramSeq++;
                    }
                }

                // Sends all removals and inserts from this call in one SaveChanges.
                return context.SaveChanges() > 0;
            }
        }

        /// <summary>
        /// Runs the stored procedure named by model.CommandName and returns the rows of its first
        /// result set and the total taken from its second. model.Id must match a saved query, or an
        /// exception is thrown. If the query's FromObjectName matches a view row and an Active
        /// status row exists, the view must carry that status; if either row is missing, the check
        /// is skipped.
        /// </summary>
        private async Task<UseQueryResultViewModel> ExecuteQueryMySQL(ParameterModel model, string userId, CancellationToken cancellationToken)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var query = context.tqqsqlexecs.Where(s => s.SQLExecId == model.Id).FirstOrDefault();
                if (query == null) throw new Exception(string.Format("{0} is not found.", "Query"));

                var qryView = context.tqqsqlviews.Where(a => a.SQLName.Equals(query.FromObjectName)).FirstOrDefault();

                if (qryView != null)
                {
                    var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var sttActive = context.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();

                    if (sttActive != null)
                    {
                        if (qryView.StatusId != sttActive.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // The command is created on the context's own connection and opened explicitly,
                // and it is disposed before the context.
                using (System.Data.Common.DbCommand cmd = context.Database.Connection.CreateCommand())
                {
                    context.Database.Connection.Open();

                    cmd.CommandText = model.CommandName;
                    cmd.CommandType = CommandType.StoredProcedure;
                    // With no time limit, a long run can only be stopped through
                    // cancellationToken.
                    cmd.CommandTimeout = 0; //Cancel the time out here.

                    foreach (var param in model.Parameters)
                    {
                        // The @TotalRows entry from the caller's list is never sent as a procedure
                        // parameter.
                        if (!param.ParameterName.Equals("@TotalRows"))
                        {
                            // Date-typed values are rewritten in place on the caller's parameter
                            // as yyyy-MM-dd. Parsing uses the current culture, and a failed parse
                            // leaves dt at DateTime.MinValue, which is then sent formatted.
                            if (param.DataType != null && param.DataType.Contains("date") && !string.IsNullOrEmpty(param.Value))
                            {
                                DateTime dt;
                                DateTime.TryParse(param.Value, out dt);
                                param.Value = dt.ToString("yyyy-MM-dd");
                            }

                            var p = new MySql.Data.MySqlClient.MySqlParameter()
                            {
                                ParameterName = param.ParameterName,

                            };
                            // Non-empty values are sent as strings; a null or empty value becomes
                            // DBNull with an explicit VarChar type, because a DBNull value gives
                            // the provider no type to infer.
                            if (!string.IsNullOrEmpty(param.Value))
                            {
                                p.Value = param.Value;
                            }
                            else
                            {
                                p.Value = DBNull.Value;
                                p.MySqlDbType = MySql.Data.MySqlClient.MySqlDbType.VarChar;
                            }
                            cmd.Parameters.Add(p);


                        }
                    }
                    // ResultHelper.Read turns the first result set into rows using the
                    // "MM/dd/yyyy" format argument; NextResult then moves to the second result
                    // set, so the procedure must return both for TotalItems to be read.
                    using (System.Data.Common.DbDataReader reader = await cmd.ExecuteReaderAsync(cancellationToken))
                    {
                        var result = new UseQueryResultViewModel();
                        result.Data = ResultHelper.Read(reader, cancellationToken, "MM/dd/yyyy").ToList();
                        reader.NextResult();
                        result.TotalItems = ResultHelper.ReadTotalItems(reader);
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Loads a saved query with its parameter rows included, so the mapper sees them in the
        /// same query, and throws when key matches no saved query.
        /// </summary>
        private GetUseQueryDetailViewModel GetQueryParameterDetailMySQL(int key, string userId)
        {
            using (var context = new MySQLEQQueryEntities())
            {
                var queryList = context.tqqsqlexecs
                    .Include("tqqsqlexecparams")
                    .Where(s => s.SQLExecId == key).FirstOrDefault();
                if (queryList == null) throw new Exception(string.Format("{0} is not found.", "Query"));

                var result = Mapper.Map<GetUseQueryDetailViewModel>(queryList);

                // Parameters are returned in the ParamSeq order that CorrectParameterListMySQL
                // assigned, so a range's From row comes before its To row.
                result.Params = result.Params.OrderBy(a => a.ParamSeq).ToList();

                // The epilogue text is split into its parts by GenerateHelper.BreakDownEpilogue.
                result.EpilogueBreakDown = GenerateHelper.BreakDownEpilogue(queryList.Epilogue);

                foreach (var item in result.Params)
                {
                    // Reverses the write-time mapping: the stored ConditionTypeDesc is matched
                    // back to its condition type to fill ParamTypeLabel, using one query per
                    // parameter. When nothing matches, ParamTypeLabel keeps whatever the mapper
                    // set.
                    var qCnd = context.tqqconditiontypes.Where(a => a.ConditionTypeDesc.Equals(item.ParamType)).FirstOrDefault();
                    if (qCnd != null)
                    {
                        item.ParamTypeLabel = qCnd.Label;
                    }
                }

                return result;
            }
        }
    }
}
