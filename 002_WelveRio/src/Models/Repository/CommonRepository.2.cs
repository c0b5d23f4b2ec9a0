/*
 * Copies stored query definitions, and their child rows, from one registered database to another
 * inside the same SQL Server metadata context. The source and target database names are looked up
 * first. Each source query is then renamed by replacing the source database name with the target
 * name, and either inserted or written over an existing query with that name. Each query is copied
 * in its own transaction, and the last tracked changes are discarded on failure so the next query
 * starts clean. Callers get back a map from each source query id to its target id, or to null when
 * that query failed, plus the text appended to the shared log.
 */
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using WelveRio.Controllers;
using WelveRio.Helpers;
using WelveRio.Models.ClientModels;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.DataExportModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext.ManageQueryModels;
using WelveRio.Models.ModelContexts.SQLServerContext.UsersModels;
using WelveRio.Models.RemoteServerModels;
using WelveRio.Models.ReportModels;
using System;
using System.Collections.Generic;
using System.Linq;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System.Text;
using WelveRio.Helpers.Web;
using System.Data.Entity;
using log4net;
using WelveRio.Models.ReportModels.MySQLModels;
using System.IO.Compression;
using Microsoft.Win32;
using WelveRio.Models.DataControllerModels.FormFileModels;
using RestSharp;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using WelveRio.Models.ModelContexts.LogModelContext;
using WelveRio.Models.BusinessModels;
using WelveRio.Models.BusinessModels.DataController;
using WelveRio.Models.ModelContexts.SQLServerContext.LogModels;
using WelveRio.Models.ModelContexts.MySQLContext.LogModels;
using System.Transactions;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepository : ICommonRepository
    {
        /// <summary>
        /// Returns one entry per source query, keyed by its SQLExecId; the caller's StringBuilder
        /// collects human-readable progress and error lines as it goes.
        /// </summary>
        private Dictionary<int, int?> CloneQueriesFromDBToDBMSSQL(CloneDataFromDBToDBBindingModel model, string userId, ref StringBuilder log)
        {
            int i = 0;
            // Entries are added exactly once per source query, whether it was skipped, copied or
            // failed.
            var returnObject = new Dictionary<int, int?>();

            using (var db = new SQLServerEQQueryEntities())
            {
                // Both lookups run before either is checked, and an invalid source id is reported
                // even when the target id is also invalid.
                var checkSourceDBId = db.tQQDatabases.AsNoTracking().FirstOrDefault(s => s.DatabaseId == model.SourceDatabaseId);
                var checkTargetDBId = db.tQQDatabases.AsNoTracking().FirstOrDefault(s => s.DatabaseId == model.TargetDatabaseId);
                if (checkSourceDBId == null)
                {
                    throw new Exception("Invalid source database Id.");
                }
                else if (checkTargetDBId == null)
                {
                    throw new Exception("Invalid target database Id.");
                }

                log.AppendLine("Checking Queries...");
                // Queries belong to a database through SQLCatalog, which holds the database name,
                // not its id.
                var listQuerySource = db.tQQSQLExecs.AsNoTracking().Where(s => s.SQLCatalog == checkSourceDBId.Database).ToList();
                var listQueryTarget = db.tQQSQLExecs.AsNoTracking().Where(s => s.SQLCatalog == checkTargetDBId.Database).ToList();
                var listQuerySourceName = listQuerySource.Select(s => s.ProcName);
                var listQueryTargetName = listQueryTarget.Select(s => s.ProcName);

                // With Overwrite off, a source query is left out when its renamed ProcName already
                // exists in the target. For example, if the source has P_Sales and P_Stock and the
                // target already has the renamed P_Sales, only P_Stock is copied. Replace swaps
                // every occurrence of the source name, including ones inside longer words.
                var listToAdd = model.Overwrite ? listQuerySource : listQuerySource.Where(s => !listQueryTargetName.Contains(s.ProcName.Replace(checkSourceDBId.Database, checkTargetDBId.Database))).ToList();
                log.AppendLine(string.Format("There are {0} queries should be added.", listToAdd.Count()));

                // The loop walks every source query, not just listToAdd, so that queries left out
                // still get a mapping to their existing target id.
                for (i = 0; i < listQuerySource.Count; i++)
                {
                    var data = new
                    {
                        sourceQueryId = listQuerySource[i].SQLExecId,
                        procName = listQuerySource[i].ProcName.Replace(checkSourceDBId.Database, checkTargetDBId.Database),
                        fromObjectName = listQuerySource[i].FromObjectName.Replace(checkSourceDBId.Database, checkTargetDBId.Database)
                    };
                    // Matches on the renamed ProcName alone, in any catalog, and decides whether
                    // the copy reuses an existing row id.
                    var checkExisting = db.tQQSQLExecs.AsNoTracking().FirstOrDefault(s => s.ProcName == data.procName);

                    // Each query gets its own transaction, so a failure rolls back only that
                    // query's inserts and deletes.
                    var transaction = db.Database.BeginTransaction();
                    try
                    {
                        // A null here means the query was filtered out by the overwrite rule
                        // above, so its target counterpart is reused instead of copied.
                        var sourceSQLExecs = listToAdd.FirstOrDefault(s => s.ProcName == listQuerySource[i].ProcName);
                        if (sourceSQLExecs == null)
                        {
                            var querySQLExecId = db.tQQSQLExecs.AsNoTracking().FirstOrDefault(s => s.ProcName == data.procName).SQLExecId;
                            log.AppendLine(string.Format("Copying query {0} to {1} [{2}/{3}]: SKIPPED - ALREADY EXISTS", listQuerySource[i].ProcName, data.procName, i + 1, listQuerySource.Count()));
                            returnObject.Add(data.sourceQueryId, querySQLExecId);
                            // Nothing was written on this path, so disposing without commit just
                            // ends the transaction.
                            transaction.Dispose();
                            continue;
                        }

                        //check if view exists
                        var viewCheck = db.tQQSQLViews.FirstOrDefault(s => s.SQLName == data.fromObjectName);
                        // The view lookup uses the renamed object name, so the target view must
                        // already exist before its queries can be copied; otherwise this query is
                        // reported as FAILED.
                        if (viewCheck == null)
                        {
                            throw new Exception(string.Format("View to use \"{0}\" does not exist.", data.fromObjectName));
                        }
                        // Overwriting reuses the existing row id and first deletes all five kinds
                        // of child rows under it, so that the copies added below don't pile up
                        // beside the old ones.
                        if (checkExisting != null)
                        {
                            listQuerySource[i].SQLExecId = checkExisting.SQLExecId;
                            var deleteExistingParams = db.tQQSQLExecParams.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (deleteExistingParams.Count > 0)
                            {
                                db.tQQSQLExecParams.RemoveRange(deleteExistingParams);
                                db.SaveChanges();
                            }
                            var deleteExistingCreation = db.tQQSQLCreatorStaticWheres.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (deleteExistingCreation.Count > 0)
                            {
                                db.tQQSQLCreatorStaticWheres.RemoveRange(deleteExistingCreation);
                                db.SaveChanges();
                            }
                            var deleteExistingCreation2 = db.tQQSQLCreatorSortBies.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (deleteExistingCreation2.Count > 0)
                            {
                                db.tQQSQLCreatorSortBies.RemoveRange(deleteExistingCreation2);
                                db.SaveChanges();
                            }
                            var deleteExistingCreation3 = db.tQQSQLCreatorParams.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (deleteExistingCreation3.Count > 0)
                            {
                                db.tQQSQLCreatorParams.RemoveRange(deleteExistingCreation3);
                                db.SaveChanges();
                            }
                            var deleteExistingCreation4 = db.tQQSQLCreatorColumns.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (deleteExistingCreation4.Count > 0)
                            {
                                db.tQQSQLCreatorColumns.RemoveRange(deleteExistingCreation4);
                                db.SaveChanges();
                            }
                        }
                        else
                        {
                            // An id of zero routes the entity to the insert branch below.
                            listQuerySource[i].SQLExecId = 0;
                        }

                        // The source entity itself is rewritten in memory and saved as the target
                        // row, so from here on listQuerySource[i] holds target values.
                        listQuerySource[i].SQLCatalog = checkTargetDBId.Database;
                        listQuerySource[i].FromObjectName = data.fromObjectName;
                        listQuerySource[i].ProcName = data.procName;
                        // Each SQL text segment may be null, hence the null-conditional Replace;
                        // non-null segments get every occurrence of the source database name
                        // replaced.
                        listQuerySource[i].DropStatement = listQuerySource[i].DropStatement?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].CreateSegment = listQuerySource[i].CreateSegment?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].ParameterSegment = listQuerySource[i].ParameterSegment?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].AsBeginInitializeSegment = listQuerySource[i].AsBeginInitializeSegment?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].ProcessParams = listQuerySource[i].ProcessParams?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].SelectStatement = listQuerySource[i].SelectStatement?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].StaticWhere = listQuerySource[i].StaticWhere?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].DynamicWhere = listQuerySource[i].DynamicWhere?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].SortBy = listQuerySource[i].SortBy?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].ProcEnd = listQuerySource[i].ProcEnd?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);

                        // After the insert's SaveChanges, SQLExecId holds the id of the new row,
                        // which the child copies below depend on.
                        if (listQuerySource[i].SQLExecId == 0)
                        {
                            db.tQQSQLExecs.Add(listQuerySource[i]);
                            db.SaveChanges();
                        }
                        else
                        {
                            // The entity was loaded untracked, so marking it Modified attaches it
                            // and updates every column of the existing row.
                            db.Entry(listQuerySource[i]).State = EntityState.Modified;
                            db.SaveChanges();
                        }

                        var listSQLCreatorParams = new Dictionary<int, int>();
                        // Child rows are still read by the source query id. Because they are
                        // loaded with AsNoTracking, AddRange inserts them as new rows rather than
                        // moving the source rows.
                        var creatorColumns = db.tQQSQLCreatorColumns.AsNoTracking().Where(s => s.SQLExecId == data.sourceQueryId).ToList();
                        var querySeq = creatorColumns.Select(s => s.SeqNo).ToList();
                        for (int j = 0; j < creatorColumns.Count(); j++)
                        {
                            creatorColumns[j].SQLExecId = listQuerySource[i].SQLExecId;
                            // SeqNo is zeroed before the insert and read back after SaveChanges.
                            // The original values are kept in querySeq first.
                            creatorColumns[j].SeqNo = 0;
                        }
                        db.tQQSQLCreatorColumns.AddRange(creatorColumns);
                        db.SaveChanges();

                        // Pairs source and copied SeqNo values by list position, which holds
                        // because AddRange keeps the list order.
                        for (int j = 0; j < querySeq.Count(); j++)
                        {
                            listSQLCreatorParams.Add(querySeq[j], creatorColumns[j].SeqNo);
                        }

                        var creatorParams = db.tQQSQLCreatorParams.AsNoTracking().Where(s => s.SQLExecId == data.sourceQueryId).ToList();
                        for (int j = 0; j < creatorParams.Count(); j++)
                        {
                            creatorParams[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }
                        db.tQQSQLCreatorParams.AddRange(creatorParams);
                        db.SaveChanges();

                        var querySort = db.tQQSQLCreatorSortBies.AsNoTracking().Where(s => s.SQLExecId == data.sourceQueryId).ToList();
                        for (int j = 0; j < querySort.Count(); j++)
                        {
                            querySort[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }
                        db.tQQSQLCreatorSortBies.AddRange(querySort);
                        db.SaveChanges();

                        var queryWhere = db.tQQSQLCreatorStaticWheres.AsNoTracking().Where(s => s.SQLExecId == data.sourceQueryId).ToList();
                        for (int j = 0; j < queryWhere.Count(); j++)
                        {
                            queryWhere[j].SQLExecId = listQuerySource[i].SQLExecId;
                            // CreatorSeq is zeroed on the copied static where rows.
                            queryWhere[j].CreatorSeq = 0;
                        }
                        db.tQQSQLCreatorStaticWheres.AddRange(queryWhere);
                        db.SaveChanges();

                        var queryParam = db.tQQSQLExecParams.AsNoTracking().Where(s => s.SQLExecId == data.sourceQueryId).ToList();
                        for (int j = 0; j < queryParam.Count(); j++)
                        {
                            queryParam[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }
                        db.tQQSQLExecParams.AddRange(queryParam);
                        db.SaveChanges();

                        // The commit happens before generation, so a failure to generate never
                        // undoes the copied definition.
                        transaction.Commit();
                        // The target id is recorded here; errors in the generation step below are
                        // logged but leave this mapping in place.
                        returnObject.Add(data.sourceQueryId, listQuerySource[i].SQLExecId);

                        //generate the new query
                        try
                        {
                            // The Active status row is found by matching its description text
                            // against the enum's description.
                            var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                            var checkRequestCreate = db.tQQStatus.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));
                            var query = db.tQQSQLViews.FirstOrDefault(v => v.SQLName == data.fromObjectName);
                            // A query is generated against the target database only when its view
                            // currently has the Active status; otherwise only the definition is
                            // copied.
                            if (checkRequestCreate != null && query.StatusId == checkRequestCreate.StatusId)
                            {
                                _manageQueryRepository.GenerateQuery(new GenerateCreatedQueryBindingModel()
                                {
                                    DatabaseId = model.TargetDatabaseId,
                                    SQLExecId = listQuerySource[i].SQLExecId
                                }, userId);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A generation error is written to both the application log and the
                            // caller's log text, and the query is still reported as SUCCESS.
                            _log.Error(string.Format("Error when trying to generate query {0}", data.procName), ex);
                            log.AppendLine(string.Format("Error when trying to generate query {0}: {1}", data.procName, ex.Message));
                        }
                        log.AppendLine(string.Format("Copying query {0} to {1} [{2}/{3}]: SUCCESS", listQuerySource[i].ProcName, data.procName, i + 1, listQuerySource.Count()));
                    }
                    catch (Exception ex)
                    {
                        // Disposing the uncommitted transaction rolls back this query's writes.
                        transaction.Dispose();
                        // Detaching every tracked entry keeps half-applied adds, deletes or
                        // modifications from being sent again by the next query's SaveChanges.
                        foreach (var entry in db.ChangeTracker.Entries().ToList())
                        {
                            entry.State = EntityState.Detached;
                        }
                        log.AppendLine(string.Format("Copying query {0} to {1} [{2}/{3}]: FAILED", listQuerySource[i].ProcName, data.procName, i + 1, listQuerySource.Count()));
                        log.AppendLine(string.Format("Error detail: {0}", ex.Message));
                        // A null value tells the caller this source query was not copied.
                        returnObject.Add(data.sourceQueryId, null);
                        _log.Error(string.Format("Error in copying query {0}", listQuerySource[i].ProcName), ex);
                    }
                }
            }
            // The context is disposed by the using block before the map is returned, so the
            // entities it holds are no longer tracked.
            return returnObject;
        }
    }
}
