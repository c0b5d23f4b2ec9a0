/*
 * Builds the SQL Server creation script for one saved query and records the result. It first
 * checks that the user is not locked out, the database is active, the query exists and any
 * matching view row is active, then maps the query and its child rows to a detail model. If a
 * creator parameter has no exec counterpart, the parameters are corrected and the query is
 * reloaded. The lists are then sorted and filled with function arguments, view column metadata and
 * condition labels before the segment generator turns them into script segments. The drop and
 * select segments are saved with the Generated status, and the combined script is returned and
 * written to a .sql file when a control row exists.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.SQLServerContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Called by GenerateQuery after its role check. Each failed lookup throws an Exception
        /// with a message, so IsSuccess in the returned model only reports whether the status save
        /// wrote any rows.
        /// </summary>
        private GenerateCreatedQueryViewModel GenerateQueryMSSQL(GenerateCreatedQueryBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                GenerateCreatedQueryViewModel viewModel = new GenerateCreatedQueryViewModel();
                // A user row that exists but has LockoutEnabled set counts as not found.
                tQQAspNetUser acc = context.tQQAspNetUsers.Where(s => s.Id == userId
                                    && s.LockoutEnabled == false).FirstOrDefault();
                if (acc == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                // Only an active database passes here; the later metadata lookup reads the same id
                // without the IsActive filter.
                tQQDatabase qqDatabase = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (qqDatabase == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // The five Include paths load every child collection the mapper reads. The same
                // query is repeated after a parameter correction so that both loads give the
                // mapper the same shape.
                tQQSQLExec qqQuery = context.tQQSQLExecs.Include("tQQSQLCreatorColumns")
                                    .Include("tQQSQLCreatorParams")
                                    .Include("tQQSQLCreatorSortBies")
                                    .Include("tQQSQLCreatorStaticWheres")
                                    .Include("tQQSQLExecParams")
                                    .Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();
                if (qqQuery == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                // The view check applies only when a view row matches FromObjectName and an Active
                // status row exists; if either is missing, generation continues.
                tQQSQLView qqView = context.tQQSQLViews.Where(a => a.SQLName.Equals(qqQuery.FromObjectName)).FirstOrDefault();
                if (qqView != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    tQQStatu stt = context.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    if (stt != null && qqView.StatusId != stt.StatusId)
                    {
                        throw new Exception("View To Use is not active.");
                    }
                }

                GetCreatedQueryDetailViewModel query = AutoMapper.Mapper.Map<GetCreatedQueryDetailViewModel>(qqQuery);

                // Each creator parameter must have an exec parameter with the same CreatorSeq and
                // ColumnName. At the first one without a match, the list is rebuilt from the
                // stored creator rows, corrected, then reloaded and remapped; break ends the loop
                // because the remap already covers every parameter.
                foreach (GetQueryParameterListViewModel item in query.QueryParametersList)
                {
                    GetQueryParameterExecListViewModel p = query.QueryParametersExecList.Where(a => a.CreatorSeq == item.CreatorSeq && a.ColumnName == item.ColumnName).FirstOrDefault();
                    if (p == null)
                    {
                        UpdateCreatedQueryBindingModel newUseQuery = AutoMapper.Mapper.Map<UpdateCreatedQueryBindingModel>(qqQuery);
                        newUseQuery.QueryParametersList = qqQuery.tQQSQLCreatorParams.AsEnumerable().Select(f => AutoMapper.Mapper.Map<QueryParameterListBindingModel>(f)).ToList();
                        CorrectParameterList(newUseQuery, userId);
                        qqQuery = context.tQQSQLExecs.Include("tQQSQLCreatorColumns")
                                    .Include("tQQSQLCreatorParams")
                                    .Include("tQQSQLCreatorSortBies")
                                    .Include("tQQSQLCreatorStaticWheres")
                                    .Include("tQQSQLExecParams")
                                    .Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();
                        query = AutoMapper.Mapper.Map<GetCreatedQueryDetailViewModel>(qqQuery);
                        break;
                    }
                }

                // Excel column letters sort by length first and then ordinally, so B, Z and AA
                // come out as B, Z, AA instead of the plain ordinal AA, B, Z.
                query.QuerySelectedColumnsList = query.QuerySelectedColumnsList.OrderBy(p => p.ExcelColumn.Length)
                                                .ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                query.QueryConditionsList = query.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();
                query.QueryParametersList = query.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();
                query.QueryParametersExecList = query.QueryParametersExecList.OrderBy(s => s.ParamSeq).ToList();
                query.QuerySortsByList = query.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();

                // For each condition flagged with a function, the relation row is found by
                // function id, exec id and CreatorSeq (used as the condition id), and its ArgsJson
                // is parsed into the argument tree. FunctionId.Value throws
                // InvalidOperationException if the flag is set but the id is null.
                foreach (GetQueryConditionListViewModel item in query.QueryConditionsList.Where(c => c.HasFunction == true))
                {
                    int functionId = item.FunctionId.Value;
                    int sQLExecId = item.SQLExecId;
                    int queryConditionId = item.CreatorSeq;
                    tQQSQLFunctionRelation qqFuncRelation = context.tQQSQLFunctionRelations.FirstOrDefault(f =>
                                                            f.FunctionId == functionId && f.SQLExecId == sQLExecId && f.SQLQueryConditionId == queryConditionId);
                    item.FunctionArgs = JsonConvert.DeserializeObject<SQLQueryFunctionArgNode>(qqFuncRelation.ArgsJson);
                }

                tQQDatabase database = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (database != null)
                {
                    string queryStrView = "select COLUMN_NAME as ColumnName,"
                            + "DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar"
                            + " from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";

                    // The object name is passed as the @Table parameter value rather than being
                    // concatenated into the SQL text.
                    SqlParameter[] param = new SqlParameter[] {
                            new SqlParameter() {
                                ParameterName = "@Table",
                                Value = qqQuery.FromObjectName,
                                Direction = ParameterDirection.Input
                            }
                    };
                    List<GetQueryViewColumnViewModel> viewColumnsList = _executor.ExecuteRawQuery<GetQueryViewColumnViewModel>(queryStrView, param);
                    query.ViewColumnsList = viewColumnsList;
                }

                // Conditions here, and exec parameters below, keep their label unset when their
                // type text has no matching condition-type row.
                foreach (GetQueryConditionListViewModel item in query.QueryConditionsList)
                {
                    tQQConditionType desc = context.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(item.ConditionType)).FirstOrDefault();
                    if (desc != null)
                    {
                        item.ConditionTypeLabel = desc.Label;
                    }
                }

                foreach (GetQueryParameterExecListViewModel item in query.QueryParametersExecList)
                {
                    tQQConditionType desc = context.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(item.ParamType)).FirstOrDefault();
                    if (desc != null)
                    {
                        item.ParamTypeLabel = desc.Label;
                    }
                }

                // The segment generator receives the fully prepared model and the executor, so
                // every step above must finish before this call.
                QueryGenerator segmentFileSet = _segmentGeneratorMSSQL.RefreshSegment(query, _executor);

                string sttStr = Utility.GetEnumDescription(Constants.Status.Generated);
                tQQStatu stat = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                // Without a Generated status row nothing is saved and IsSuccess stays false, yet
                // the script is still returned and written to disk.
                if (stat != null)
                {
                    qqQuery.StatusId = stat.StatusId;
                    qqQuery.DropStatement = segmentFileSet.DropSegment;
                    qqQuery.SelectStatement = segmentFileSet.CreateSegment;
                    context.tQQSQLExecs.Attach(qqQuery);
                    // Setting the state to Modified marks every property of the entity for the
                    // update, not only the three just assigned.
                    context.Entry(qqQuery).State = EntityState.Modified;
                    viewModel.IsSuccess = context.SaveChanges() > 0;
                }

                // The script is laid out as drop, Ansii and create segments, then a GO line so the
                // certificate segment runs in its own batch.
                string result = segmentFileSet.DropSegment + segmentFileSet.AnsiiSegment + segmentFileSet.CreateSegment + "\r\nGO\r\n" + segmentFileSet.CertificateSegment;
                viewModel.Script = result;

                // Only the first control row is read, and its folder is created if missing. The
                // file name joins ProcName, a space and a local timestamp whose time part uses
                // hyphens, because colons are not allowed in Windows file names.
                tQQControl control = context.tQQControls.FirstOrDefault();
                if (control != null)
                {
                    if (!Directory.Exists(control.SavedSQLObjectsFolderPath)) { Directory.CreateDirectory(control.SavedSQLObjectsFolderPath); }
                    string filePath = Path.Combine(control.SavedSQLObjectsFolderPath, qqQuery.ProcName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".sql");
                    using (FileStream fs = System.IO.File.Create(filePath))
                    {
                        // GetBytes returns only the encoded text; the true flag affects
                        // GetPreamble, which is not written here, so the file has no byte order
                        // mark.
                        byte[] encodedText = new UTF8Encoding(true).GetBytes(result);
                        fs.Write(encodedText, 0, encodedText.Length);
                    }
                }

                return viewModel;
            }
        }
    }
}
