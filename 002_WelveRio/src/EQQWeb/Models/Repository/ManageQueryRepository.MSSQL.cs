/*
 * Reads saved query definitions, builds SQL Server objects from them, and clones them, as the SQL
 * Server part of a partial repository. Each method opens its own SQLServerEQQueryEntities context
 * and disposes it before returning. Generation first checks the user, the database, the query
 * record and the view it reads from. It then brings parameters back in line, sorts every list,
 * adds column metadata and labels, and runs the drop, create and certificate scripts built by
 * QueryGenerator. Finally it marks the record Generated and saves the combined script to a file.
 * Cloning inserts an untracked copy of a record under new names.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.CodeDom.Compiler;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepository : IManageQueryRepository
    {
        /// <summary>
        /// Loads the query with its exec parameters and maps it to the view model. Parameters are
        /// sorted by ParamSeq, the epilogue is split with GenerateHelper, and each parameter gets
        /// the label of the condition type whose description equals its ParamType.
        /// </summary>
        private GetUseQueryDetailViewModel GetQueryParameterDetailMSSQL(int key, string userId)
        {
            using (var context = new SQLServerEQQueryEntities())
            {
                var item = context.tQQSQLExecs.Include("tQQSQLExecParams")
                            .Where(s => s.SQLExecId == key)
                            .FirstOrDefault();
                // A missing key throws with the message "Query is not found.".
                if (item == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "Query"));
                }

                GetUseQueryDetailViewModel output = AutoMapper.Mapper.Map<GetUseQueryDetailViewModel>(item);
                // Include gives no ordering guarantee, so the mapped parameters are re-sorted here
                // before labels are added or the output is returned.
                output.Params = output.Params.OrderBy(a => a.ParamSeq).ToList();
                output.EpilogueBreakDown = GenerateHelper.BreakDownEpilogue(item.Epilogue);

                foreach (var subitem in output.Params)
                {
                    // This runs one database lookup per parameter; a ParamType with no matching
                    // condition type leaves ParamTypeLabel as the mapper set it.
                    var type = context.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(subitem.ParamType)).FirstOrDefault();
                    if (type != null)
                    {
                        subitem.ParamTypeLabel = type.Label;
                    }
                }

                return output;
            }
        }

        /// <summary>
        /// Checks the request, rebuilds the stored object for one query, records the generated
        /// statements, and returns the full script text. Statements run in this order: drop,
        /// create, certificate. The status update and file write come after them.
        /// </summary>
        private GenerateCreatedQueryViewModel GenerateQueryMSSQL(GenerateCreatedQueryBindingModel model, string userId)
        {           
            using (var context = new SQLServerEQQueryEntities())
            {
                var output = new GenerateCreatedQueryViewModel();

                // A user counts as active only when LockoutEnabled is false; a user with lockout
                // enabled is rejected like an unknown id.
                var aspnetuser = context.tQQAspNetUsers.Where(s => s.Id == userId && false == s.LockoutEnabled).FirstOrDefault();
                    if (aspnetuser == null)
                    {
                        throw new Exception("User Id is not found or inactive.");
                    }

                var database = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                    if (database == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }

                // All five child collections are loaded eagerly because the mapping below and the
                // parameter rebuild both read them.
                var sqlexec = context.tQQSQLExecs.Include("tQQSQLCreatorColumns").Include("tQQSQLCreatorParams")
                                .Include("tQQSQLCreatorSortBies").Include("tQQSQLCreatorStaticWheres")
                                .Include("tQQSQLExecParams")
                                .Where(s => s.SQLExecId == model.SQLExecId)
                                .FirstOrDefault();
                    if (sqlexec == null)
                    {
                        throw new Exception(String.Format("{0} is not found.", "Query"));
                    }

                // Generation is blocked only when three things hold: a view named like
                // FromObjectName exists, an Active status row exists, and the two status ids
                // differ. Otherwise the method goes on.
                var sqlview = context.tQQSQLViews.Where(a => a.SQLName.Equals(sqlexec.FromObjectName)).FirstOrDefault();
                    if (sqlview != null)
                    {
                        string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                        var sttActive = context.tQQStatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                        if (sttActive != null)
                        {
                            if (sqlview.StatusId != sttActive.StatusId)
                            {
                                throw new Exception("View To Use is not active.");
                            }
                        }
                    }

                var query = AutoMapper.Mapper.Map<GetCreatedQueryDetailViewModel>(sqlexec);

                // Each creator parameter must have an exec parameter with the same CreatorSeq and
                // ColumnName. The first one missing a match triggers CorrectParameterList, after
                // which sqlexec and query are reloaded from the database so the later steps use
                // the record as it then stands. The break ends the check after this single
                // rebuild.
                foreach (var itemQParam in query.QueryParametersList)
                {
                    var param = query.QueryParametersExecList.Where(a => 
                                        a.CreatorSeq == itemQParam.CreatorSeq && a.ColumnName == itemQParam.ColumnName
                                        ).FirstOrDefault();
                    if (param == null)
                    {
                        var creator = AutoMapper.Mapper.Map<UpdateCreatedQueryBindingModel>(sqlexec);
                        creator.QueryParametersList = sqlexec.tQQSQLCreatorParams.AsEnumerable().Select(f => AutoMapper.Mapper.Map<QueryParameterListBindingModel>(f)).ToList();
                        CorrectParameterList(creator, userId);

                        sqlexec = context.tQQSQLExecs.Include("tQQSQLCreatorColumns").Include("tQQSQLCreatorParams")
                                .Include("tQQSQLCreatorSortBies").Include("tQQSQLCreatorStaticWheres")
                                .Include("tQQSQLExecParams")
                                .Where(s => s.SQLExecId == model.SQLExecId)
                                .FirstOrDefault();

                        query = AutoMapper.Mapper.Map<GetCreatedQueryDetailViewModel>(sqlexec);
                        break;
                    }
                }

                // Order By
                query.QuerySelectedColumnsList = query.QuerySelectedColumnsList.OrderBy(p => p.ExcelColumn.Length).ThenBy(p => p.ExcelColumn, StringComparer.Ordinal).ToList();
                // Just above, selected columns are sorted by ExcelColumn length and then
                // ordinally, giving spreadsheet order: A, B, Z, then AA, AB. The remaining lists
                // follow CreatorSeq, or ParamSeq for the exec parameters.
                query.QueryConditionsList = query.QueryConditionsList.OrderBy(s => s.CreatorSeq).ToList();
                query.QueryParametersList = query.QueryParametersList.OrderBy(s => s.CreatorSeq).ToList();
                query.QueryParametersExecList = query.QueryParametersExecList.OrderBy(s => s.ParamSeq).ToList();
                query.QuerySortsByList = query.QuerySortsByList.OrderBy(s => s.CreatorSeq).ToList();

                var database2 = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId).FirstOrDefault();
                if (database2 != null)
                {
                    // The lookup matches only TABLE_NAME against the query's FromObjectName. It
                    // runs on this context's connection, and its result fills ViewColumnsList for
                    // the generator.
                    var qrystr = @"select COLUMN_NAME as ColumnName,DATA_TYPE as ISDataType,CHARACTER_MAXIMUM_LENGTH as ISMaxChar from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @Table";

                    // The object name is passed as a parameter rather than pasted into the SQL
                    // text.
                    SqlParameter[] param = { new SqlParameter { ParameterName = "@Table", Value = sqlexec.FromObjectName, Direction = System.Data.ParameterDirection.Input } };
                    var viewColumns = context.Database.SqlQuery<GetQueryViewColumnViewModel>(qrystr, param).ToList();

                    query.ViewColumnsList = viewColumns;
                }

                // This fills condition labels the same way parameter labels are filled below;
                // unmatched types keep their mapped label.
                foreach (var subitem in query.QueryConditionsList)
                {
                    var type = context.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(subitem.ConditionType)).FirstOrDefault();
                    if (type != null)
                    {
                        subitem.ConditionTypeLabel = type.Label;
                    }
                }

                foreach (var subitem in query.QueryParametersExecList)
                {
                    var type = context.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(subitem.ParamType)).FirstOrDefault();
                    if (type != null)
                    {
                        subitem.ParamTypeLabel = type.Label;
                    }
                }

                // The generator works from the sorted and labelled query. Each segment runs as its
                // own command, which keeps the create statement in a batch of its own. For the
                // same reason the saved script puts GO after the create segment.
                var segment = new QueryGenerator(query, Constants.DBSystemName.MSSQL);
                context.Database.ExecuteSqlCommand(segment.DropSegment);
                context.Database.ExecuteSqlCommand(segment.CreateSegment);
                context.Database.ExecuteSqlCommand(segment.CertificateSegment);

                // Update its status
                string sttStr = Utility.GetEnumDescription(Constants.Status.Generated);
                // The drop and create statements are stored only when a Generated status row
                // exists. Without it nothing is saved, and IsSuccess keeps its default value.
                var status = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                if (status != null)
                {
                    sqlexec.StatusId = status.StatusId;
                    sqlexec.DropStatement = segment.DropSegment;
                    sqlexec.SelectStatement = segment.CreateSegment;

                    // Marking the entity Modified makes SaveChanges write its columns. IsSuccess
                    // is true when at least one row was affected.
                    context.tQQSQLExecs.Attach(sqlexec);
                    context.Entry(sqlexec).State = System.Data.Entity.EntityState.Modified;
                    output.IsSuccess = context.SaveChanges() > 0;
                }

                //Write the string to a file.
                var viewText = segment.DropSegment + segment.AnsiiSegment + segment.CreateSegment + "\r\nGO\r\n" + segment.CertificateSegment;
                // AnsiiSegment appears only in the returned and saved script; it is never executed
                // against the database.
                output.Script = viewText;

                // Only the first control row is read. If there is none, no file is written, but
                // the script is still returned.
                var configtable = context.tQQControls.FirstOrDefault();
                if (configtable != null)
                {
                    if (!System.IO.Directory.Exists(configtable.SavedSQLObjectsFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(configtable.SavedSQLObjectsFolderPath);
                    }
                    // The file name is ProcName, a space, and the local time with hyphens in place
                    // of colons, so it is a valid Windows file name. Saving twice within one
                    // second gives the same path, and File.Create overwrites it.
                    var path = System.IO.Path.Combine(configtable.SavedSQLObjectsFolderPath, sqlexec.ProcName + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + ".sql");
                    using (System.IO.FileStream fs = System.IO.File.Create(path))
                    {
                        byte[] info = new UTF8Encoding(true).GetBytes(viewText);

                        // Add some information to the file.
                        fs.Write(info, 0, info.Length);
                    }
                }

                return output;
            }
        }

        /// <summary>
        /// Copies a query definition with all its child rows as a new record and returns the new
        /// SQLExecId.
        /// </summary>
        private CloneCreatedQueryViewModel CloneQueryMSSQL(CloneCreatedQueryBindingModel model, string userId)
        {
            using (var context = new SQLServerEQQueryEntities())
            {
                var aspnetuser = context.tQQAspNetUsers.Where(s => s.Id == userId && false == s.LockoutEnabled).FirstOrDefault();
                    if (aspnetuser == null)
                    {
                        throw new Exception("User Id is not found or inactive.");
                    }

                var database = context.tQQDatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                    if (database == null)
                    {
                        throw new Exception("Database Id is not found or inactive.");
                    }

                // AsNoTracking detaches the record and its children. Adding them below therefore
                // inserts the whole graph as new rows and leaves the source record unchanged.
                var sqlexec = context.tQQSQLExecs.AsNoTracking().Include("tQQSQLCreatorColumns").Include("tQQSQLCreatorParams")
                                .Include("tQQSQLCreatorSortBies").Include("tQQSQLCreatorStaticWheres")
                                .Include("tQQSQLExecParams")
                                .Where(s => s.SQLExecId == model.SQLExecId)
                                .FirstOrDefault();

                if (sqlexec == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The clone name is worked out from the source's own SQLName and ProcName, so it
                // must run first. The new ProcName is then derived from that new SQLName and the
                // catalog.
                sqlexec.SQLName = GetCloneQueryName(sqlexec.SQLName, sqlexec.ProcName);
                sqlexec.ProcName = GetTechnicalName(sqlexec.SQLName, sqlexec.SQLCatalog);

                // The copy is AllSaved only when all four creator collections have rows and the
                // epilogue is non-empty; otherwise it is InProcess. If the chosen status row is
                // missing, the copy keeps the source's StatusId.
                if (sqlexec.tQQSQLCreatorColumns.Count > 0 && sqlexec.tQQSQLCreatorStaticWheres.Count > 0 && sqlexec.tQQSQLCreatorParams.Count > 0
                        && sqlexec.tQQSQLCreatorSortBies.Count > 0 && !String.IsNullOrEmpty(sqlexec.Epilogue))
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var status = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (status != null)
                    {
                        sqlexec.StatusId = status.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var status = context.tQQStatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (status != null)
                    {
                        sqlexec.StatusId = status.StatusId;
                    }
                }

                context.tQQSQLExecs.Add(sqlexec);
                context.SaveChanges();

                // After SaveChanges the key holds the value of the inserted row, not the source
                // id.
                return new CloneCreatedQueryViewModel { SQLExecId = sqlexec.SQLExecId };
            }
        }
    }
}
