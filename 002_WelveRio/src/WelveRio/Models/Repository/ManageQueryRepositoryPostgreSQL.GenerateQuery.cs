/*
 * Reads stored query definitions from the PostgreSQL metadata context and either returns a query's
 * parameter details or rebuilds its SQL. GenerateQueryPostgreSQL checks the user, the database and
 * the source view, then loads the query with all its creator and exec collections and maps it to a
 * view model. It then orders the lists, attaches function arguments, column metadata and labels,
 * and passes the model to the segment generator. The resulting drop and create statements are
 * saved on the query row, returned as one script, and written to a file when a control row exists.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Newtonsoft.Json;
using Npgsql;
using System;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Builds the parameter view for one query: exec parameters ordered by ParamSeq, the
        /// epilogue split by GenerateHelper, and each parameter's display label taken from the
        /// condition type whose description equals its ParamType.
        /// </summary>
        private GetUseQueryDetailViewModel GetQueryParameterDetailPostgreSQL(int key, string userId)
        {
            using (var ctx = _postgreSQLEQQDbContext.Create())
            {
                // Only tQQSQLExecParams is included, because the mapped Params list is the only
                // child collection this view uses.
                var query = ctx.tQQSQLExecs.Include(s => s.tQQSQLExecParams).FirstOrDefault(s => s.SQLExecId == key);

                if (query == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                var queryModel = Mapper.Map<GetUseQueryDetailViewModel>(query);

                queryModel.Params = queryModel.Params.OrderBy(a => a.ParamSeq).ToList<GetQueryParameterViewModel>();

                queryModel.EpilogueBreakDown = GenerateHelper.BreakDownEpilogue(query.Epilogue);

                foreach (var item in queryModel.Params)
                {
                    // A parameter with no matching condition type keeps whatever ParamTypeLabel
                    // the mapper gave it.
                    var conditionType = ctx.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(item.ParamType)).FirstOrDefault();
                    if (conditionType != null)
                    {
                        item.ParamTypeLabel = conditionType.Label;
                    }
                }

                return queryModel;
            }
        }

        private GenerateCreatedQueryViewModel GenerateQueryPostgreSQL(GenerateCreatedQueryBindingModel model, string userId)
        {
            var resultModel = new GenerateCreatedQueryViewModel();

            using (var ctx = _postgreSQLEQQDbContext.Create())
            {
                // A user only passes if LockoutEnabled is false, so a user with lockout enabled is
                // rejected with the same message as an unknown id.
                var user = ctx.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled == false);

                if (user == null)
                    throw new Exception("User Id is not found or inactive.");

                // An inactive database is rejected here, before any query data is loaded.
                var database = ctx.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive == true);

                if (database == null)
                    throw new Exception("Database Id is not found or inactive.");

                var query = ctx.tQQSQLExecs
                                .Include(s => s.tQQSQLCreatorColumns)
                                .Include(s => s.tQQSQLCreatorParams)
                                .Include(s => s.tQQSQLCreatorSortBies)
                                .Include(s => s.tQQSQLCreatorStaticWheres)
                                .Include(s => s.tQQSQLExecParams)
                                .FirstOrDefault(s => s.SQLExecId == model.SQLExecId);

                if (query == null)
                    throw new Exception(string.Format("{0} is not found.", "Query"));

                // The view check is skipped when no view carries the query's FromObjectName, or
                // when no status row matches the Active description; only a found view with a
                // different status id throws.
                var _viewToUse = ctx.tQQSQLViews.FirstOrDefault(a => a.SQLName.Equals(query.FromObjectName));
                if (_viewToUse != null)
                {
                    var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var _statusActive = ctx.tQQStatuses.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));
                    if(_statusActive != null)
                    {
                        if (_viewToUse.StatusId != _statusActive.StatusId) throw new Exception("View To Use is not active.");
                    }

                }

                var queryModel = Mapper.Map<GetCreatedQueryDetailViewModel>(query);

                // Each creator parameter needs an exec parameter with the same CreatorSeq and
                // ColumnName. On the first one that lacks it, the whole list is passed to
                // CorrectParameterListPostgreSQL, and the query is then reloaded and remapped so
                // the model shows the corrected rows.
                foreach (var item in queryModel.QueryParametersList)
                {
                    var referenceParams = queryModel.QueryParametersExecList.FirstOrDefault(a => a.CreatorSeq == item.CreatorSeq && a.ColumnName == item.ColumnName);
                    if (referenceParams == null)
                    {
                        var updateCreatedQueryBindingModel = Mapper.Map<UpdateCreatedQueryBindingModel>(query);

                        updateCreatedQueryBindingModel.QueryParametersList = query.tQQSQLCreatorParams.AsEnumerable().Select(f => Mapper.Map<QueryParameterListBindingModel>(f)).ToList();

                        CorrectParameterListPostgreSQL(updateCreatedQueryBindingModel, userId);

                        query = ctx.tQQSQLExecs
                                .Include(s => s.tQQSQLCreatorColumns)
                                .Include(s => s.tQQSQLCreatorParams)
                                .Include(s => s.tQQSQLCreatorSortBies)
                                .Include(s => s.tQQSQLCreatorStaticWheres)
                                .Include(s => s.tQQSQLExecParams)
                                .FirstOrDefault(s => s.SQLExecId == model.SQLExecId);

                        queryModel = Mapper.Map<GetCreatedQueryDetailViewModel>(query);

                        // The loop stops because the reload replaced queryModel, and the list
                        // being iterated belongs to the old model.
                        break;
                    }
                }

                // Ordering by length and then by ordinal text gives spreadsheet column order. For
                // example, A, B, Z, AA and AB come out in that order, while a plain ordinal sort
                // would put AA before B.
                queryModel.QuerySelectedColumnsList = queryModel.QuerySelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                queryModel.QueryConditionsList = queryModel.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();
                queryModel.QueryParametersList = queryModel.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();
                queryModel.QueryParametersExecList = queryModel.QueryParametersExecList.OrderBy(s => s.ParamSeq).ToList();
                queryModel.QuerySortsByList = queryModel.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();

                // For conditions that use a function, the stored arguments are read as JSON from
                // the relation matched by function id, exec id and the condition's CreatorSeq,
                // which acts as the condition id.
                foreach (var condition in queryModel.QueryConditionsList.Where(c => c.HasFunction == true))
                {
                    var functionId = condition.FunctionId.Value;
                    var sqlExecId = condition.SQLExecId;
                    var queryConditionId = condition.CreatorSeq;
                    var fnRelation = ctx.tQQSQLFunctionRelations.FirstOrDefault(f => f.FunctionId == functionId && f.SQLExecId == sqlExecId && f.SQLQueryConditionId == queryConditionId);
                    condition.FunctionArgs = JsonConvert.DeserializeObject<SQLQueryFunctionArgNode>(fnRelation.ArgsJson);
                }

                // Unlike the earlier lookup, this lookup does not filter on IsActive; it only
                // gates whether the column metadata is loaded.
                var db = ctx.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId);

                if (db != null)
                {

                    // The column names, data types and maximum lengths of the FROM object come
                    // from information_schema. The table name is passed as a bound parameter and
                    // not concatenated into the SQL text.
                    var q = @"
                    SELECT 
                        COLUMN_NAME as ""ColumnName"",
                        DATA_TYPE as ""ISDataType"",
                        CHARACTER_MAXIMUM_LENGTH as ""ISMaxChar"" 
                        FROM information_schema.COLUMNS WHERE TABLE_NAME = @Table";

                    var param = new NpgsqlParameter[]
                    {
                         new NpgsqlParameter()
                        {
                            ParameterName = "@Table",
                            Value = query.FromObjectName,
                            Direction = ParameterDirection.Input
                        }

                    };
                    var columns = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(q, param);
                    queryModel.ViewColumnsList = columns;
                }



                // Condition labels are filled the same way as parameter labels: a condition with
                // no matching condition type keeps its mapped label.
                foreach (var item in queryModel.QueryConditionsList)
                {
                    var conditionType = ctx.tQQConditionTypes.FirstOrDefault(a => a.ConditionTypeDesc.Equals(item.ConditionType));
                    if (conditionType != null)
                    {
                        item.ConditionTypeLabel = conditionType.Label;
                    }
                }

                foreach (var item in queryModel.QueryParametersExecList)
                {
                    var conditionType = ctx.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(item.ParamType)).FirstOrDefault();
                    if (conditionType != null)
                    {
                        item.ParamTypeLabel = conditionType.Label;
                    }
                }

                // Input conditions are filtered before the segment is built, so RefreshSegment
                // only sees the model as reduced by FilterInputCondition.
                FilterInputCondition(queryModel);

                // The segment supplies both the drop statement and the create statement, which are
                // used for storage and for export.
                var segment = _segmentGeneratorPostgreSQL.RefreshSegment(queryModel);

                var sttStr = Utility.GetEnumDescription(Constants.Status.Generated);

                var _status = ctx.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);

                // The new statements and the Generated status are saved only when a status row
                // with that description exists. Otherwise nothing is persisted and IsSuccess keeps
                // its initial value, although the script is still returned below.
                if (_status != null)
                {
                    query.StatusId = _status.StatusId;
                    query.DropStatement = segment.DropSegment;
                    query.SelectStatement = segment.CreateSegment;
                    // Attaching the query and marking it Modified makes SaveChanges issue an
                    // update for the whole row. IsSuccess is true when at least one row was
                    // written.
                    ctx.tQQSQLExecs.Attach(query);
                    ctx.Entry(query).State = EntityState.Modified;

                    resultModel.IsSuccess = ctx.SaveChanges() > 0;

                }

                // The drop statement comes first so that the exported script replaces any existing
                // object when it runs.
                var sqltoexport = segment.DropSegment + segment.CreateSegment;

                resultModel.Script = sqltoexport;

                // Only the first control row is read; if there is none, no file is written and the
                // script is only returned.
                var _controlConfig = ctx.tQQControls.FirstOrDefault();

                if (_controlConfig != null)
                {
                    if (!Directory.Exists(_controlConfig.SavedSQLObjectsFolderPath))
                    {
                        Directory.CreateDirectory(_controlConfig.SavedSQLObjectsFolderPath);
                    }
                    // The file name is the procedure name plus a local timestamp that uses hyphens
                    // instead of colons, for example "Proc 2000-01-31 13-05-09.sql". This keeps
                    // repeated runs from overwriting earlier exports unless they fall within the
                    // same second.
                    var outputFile = System.IO.Path.Combine(_controlConfig.SavedSQLObjectsFolderPath, query.ProcName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".sql");
                    using (System.IO.FileStream fs = System.IO.File.Create(outputFile))
                    {
                        // The script text is encoded as UTF-8, and the full byte array is written
                        // to the new file.
                        Byte[] title = new UTF8Encoding(true).GetBytes(sqltoexport);
                        fs.Write(title, 0, title.Length);
                    }
                }
                return resultModel;
            }
        }
    }
}
