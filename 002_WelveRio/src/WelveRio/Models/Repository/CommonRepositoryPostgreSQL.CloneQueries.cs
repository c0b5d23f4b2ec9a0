/*
 * Copies saved query definitions from one registered database to another and returns a map from
 * each source query id to its id in the target, or to null where that copy failed. The acting user
 * and both database records are checked first, and any failure there throws before anything is
 * written. Each source query then gets its own transaction on one shared context. Its text fields
 * are rewritten from the source database name to the target name, the target row is inserted or
 * updated, and its columns, parameters, sort orders, static conditions and function relations are
 * copied with their keys remapped. Progress and errors for every query are appended to the
 * caller's log, and a failure on one query is logged without stopping the rest.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepositoryPostgreSQL : CommonRepositoryBase
    {
        /// <summary>
        /// When model.Overwrite is false, a source query whose renamed ProcName already appears in
        /// the target catalog is skipped and mapped to the existing target id. When it is true,
        /// every source query is written, and an existing target query with the same name is
        /// replaced in place.
        /// </summary>
        private Dictionary<int, int?> CloneQueriesFromDBToDBPostgreSQL(CloneDataFromDBToDBBindingModel model, string userId, ref StringBuilder log)
        {
            // Keyed by the source SQLExecId. The value is the target SQLExecId, or null when
            // copying that query failed.
            var retVal = new Dictionary<int, int?>();
            // One context serves the whole run while each query opens its own transaction on it,
            // so the catch block below must clear tracked changes left by a failed query.
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                // Rejects a missing id and also a user whose LockoutEnabled flag is true.
                var user = context.tQQAspNetUsers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // Only the Database name of these records is used, both to select queries by
                // catalog and as the text to replace.
                var sourceDatabase = context.tQQDatabases.AsNoTracking().Where(s => s.DatabaseId == model.SourceDatabaseId).FirstOrDefault();
                var targetDatabase = context.tQQDatabases.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).FirstOrDefault();
                if (sourceDatabase == null)
                {
                    throw new Exception("Invalid source database Id.");
                }

                if (targetDatabase == null)
                {
                    throw new Exception("Invalid target database Id.");
                }

                log.AppendLine("Checking Queries...");
                // A query belongs to a database when its SQLCatalog equals that database's
                // Database name.
                var listQuerySource = context.tQQSQLExecs.AsNoTracking().Where(s => s.SQLCatalog == sourceDatabase.Database).ToList();
                var listQueryTarget = context.tQQSQLExecs.AsNoTracking().Where(s => s.SQLCatalog == targetDatabase.Database).ToList();
                // listProcNameTarget is a deferred projection over an already loaded list. It is
                // evaluated when listCopyQuery is built, before the loop rewrites any ProcName.
                var listProcNameSource = listQuerySource.Select(s => s.ProcName);
                var listProcNameTarget = listQueryTarget.Select(s => s.ProcName);

                // Example: source "sales", target "sales_qa". "sales_get_orders" becomes
                // "sales_qa_get_orders" and is left out when the target already has that name. The
                // filtered entries are the same objects as in listQuerySource, which the lookup
                // inside the loop relies on.
                var listCopyQuery = model.Overwrite ? listQuerySource : listQuerySource.Where(s => !listProcNameTarget.Contains(s.ProcName.Replace(sourceDatabase.Database, targetDatabase.Database))).ToList();

                log.AppendLine(string.Format("There are {0} queries should be added.", listCopyQuery.Count()));
                // The loop runs over every source query, not just the copy list, so skipped
                // queries still get an entry in the result.
                for (int i = 0; i < listQuerySource.Count(); i++)
                {
                    var sourceQueryId = listQuerySource[i].SQLExecId;
                    // string.Replace is an ordinal, case-sensitive replacement of every occurrence
                    // of the source name, including occurrences inside longer words.
                    var procName = listQuerySource[i].ProcName.Replace(sourceDatabase.Database, targetDatabase.Database);
                    var fromObjectName = listQuerySource[i].FromObjectName.Replace(sourceDatabase.Database, targetDatabase.Database);
                    // Matches ProcName in any catalog, not only the target one.
                    var checkExisting = context.tQQSQLExecs.AsNoTracking().Where(s => s.ProcName == procName).FirstOrDefault();

                    // Because each query commits separately, queries copied earlier stay in place
                    // when a later one fails.
                    var transaction = context.Database.BeginTransaction();
                    try
                    {
                        // Compares against the item's ProcName before it is rewritten further
                        // down. A match means this query was chosen for copying.
                        var itemCopyQuery = listCopyQuery.Where(cq => cq.ProcName == listQuerySource[i].ProcName).FirstOrDefault();
                        if (itemCopyQuery == null)
                        {
                            // A skipped query maps to the id of the query that already exists
                            // under the renamed name. Disposing the transaction writes nothing.
                            var itemExist = context.tQQSQLExecs.AsNoTracking().Where(s => s.ProcName == procName).FirstOrDefault();
                            log.AppendLine(string.Format("Copying query {0} to {1} [{2}/{3}]: SKIPPED - ALREADY EXISTS", listQuerySource[i].ProcName, procName, (i + 1), listQuerySource.Count()));
                            retVal.Add(sourceQueryId, itemExist.SQLExecId);
                            transaction.Dispose();
                            continue;
                        }

                        // The renamed view must already exist in the target. Otherwise the
                        // exception is caught below, logged as FAILED, and the query maps to null.
                        var fromTableView = context.tQQSQLViews.Where(v => v.SQLName == fromObjectName).FirstOrDefault();
                        if (fromTableView == null)
                        {
                            throw new Exception(string.Format("View to use \"{0}\" does not exist.", fromObjectName));
                        }

                        // When overwriting, the existing row's id is reused and its six kinds of
                        // child rows are deleted. This keeps the copies made below from adding to
                        // old children.
                        if (checkExisting != null)
                        {
                            listQuerySource[i].SQLExecId = checkExisting.SQLExecId;
                            var itemQueryParamNeedRemoved = context.tQQSQLExecParams.Where(p => p.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (itemQueryParamNeedRemoved.Count > 0)
                            {
                                context.tQQSQLExecParams.RemoveRange(itemQueryParamNeedRemoved);
                                context.SaveChanges();
                            }

                            var itemQueryStaticWhereNeedRemoved = context.tQQSQLCreatorStaticWheres.Where(p => p.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (itemQueryStaticWhereNeedRemoved.Count > 0)
                            {
                                context.tQQSQLCreatorStaticWheres.RemoveRange(itemQueryStaticWhereNeedRemoved);
                                context.SaveChanges();
                            }

                            var itemQuerySortByNeedRemoved = context.tQQSQLCreatorSortBies.Where(p => p.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (itemQuerySortByNeedRemoved.Count > 0)
                            {
                                context.tQQSQLCreatorSortBies.RemoveRange(itemQuerySortByNeedRemoved);
                                context.SaveChanges();
                            }

                            var itemQueryCreatorParamNeedRemoved = context.tQQSQLCreatorParams.Where(p => p.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (itemQueryCreatorParamNeedRemoved.Count > 0)
                            {
                                context.tQQSQLCreatorParams.RemoveRange(itemQueryCreatorParamNeedRemoved);
                                context.SaveChanges();
                            }

                            var itemQueryColumnNeedRemoved = context.tQQSQLCreatorColumns.Where(p => p.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (itemQueryColumnNeedRemoved.Count > 0)
                            {
                                context.tQQSQLCreatorColumns.RemoveRange(itemQueryColumnNeedRemoved);
                                context.SaveChanges();
                            }

                            var itemQueryFunctionNeedRemoved = context.tQQSQLFunctionRelations.Where(p => p.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (itemQueryFunctionNeedRemoved.Count > 0)
                            {
                                context.tQQSQLFunctionRelations.RemoveRange(itemQueryFunctionNeedRemoved);
                                context.SaveChanges();
                            }
                        }
                        else
                        {
                            // A zero id marks a new row, and the insert-or-update choice further
                            // down depends on it.
                            listQuerySource[i].SQLExecId = 0;
                        }

                        // Points the entity at the target catalog and rewrites each stored SQL
                        // fragment. The null-conditional calls leave null fields null.
                        listQuerySource[i].SQLCatalog = targetDatabase.Database;
                        listQuerySource[i].FromObjectName = fromObjectName;
                        listQuerySource[i].ProcName = procName;
                        listQuerySource[i].DropStatement = listQuerySource[i].DropStatement?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].CreateSegment = listQuerySource[i].CreateSegment?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].ParameterSegment = listQuerySource[i].ParameterSegment?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].AsBeginInitializeSegment = listQuerySource[i].AsBeginInitializeSegment?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].ProcessParams = listQuerySource[i].ProcessParams?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].SelectStatement = listQuerySource[i].SelectStatement?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].StaticWhere = listQuerySource[i].StaticWhere?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].DynamicWhere = listQuerySource[i].DynamicWhere?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].SortBy = listQuerySource[i].SortBy?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        listQuerySource[i].ProcEnd = listQuerySource[i].ProcEnd?.Replace(sourceDatabase.Database, targetDatabase.Database);
                        // The child copies below read SQLExecId from this entity. After the insert
                        // it must therefore carry the id assigned on save.
                        if (listQuerySource[i].SQLExecId == 0)
                        {
                            context.tQQSQLExecs.Add(listQuerySource[i]);
                            context.SaveChanges();
                        }
                        else
                        {
                            // The entity was loaded with AsNoTracking. Marking it Modified
                            // attaches it and writes all of its columns over the existing row.
                            context.Entry(listQuerySource[i]).State = System.Data.Entity.EntityState.Modified;
                            context.SaveChanges();
                        }

                        // Maps each source column's SeqNo to the SeqNo of its copy, so function
                        // relations can be pointed at the new columns.
                        var mapColumnQuery = new Dictionary<int, int>();
                        // Source children are read by sourceQueryId because the entity's own
                        // SQLExecId has already been changed to the target id.
                        var listColumnSource = context.tQQSQLCreatorColumns.AsNoTracking().Where(c => c.SQLExecId == sourceQueryId).ToList();
                        var listColumnSourceSeq = listColumnSource.Select(c => c.SeqNo).ToList();
                        for (int cc = 0; cc < listColumnSource.Count; cc++)
                        {
                            listColumnSource[cc].SQLExecId = listQuerySource[i].SQLExecId;
                            // SeqNo is reset to 0 so the inserted copy receives a new sequence on
                            // save. Old and new values are then paired by list position. Example:
                            // old 41 and 42 saved as 105 and 106 give {41→105, 42→106}.
                            listColumnSource[cc].SeqNo = 0;
                        }

                        context.tQQSQLCreatorColumns.AddRange(listColumnSource);
                        context.SaveChanges();
                        for (int cc = 0; cc < listColumnSourceSeq.Count; cc++)
                        {
                            mapColumnQuery.Add(listColumnSourceSeq[cc], listColumnSource[cc].SeqNo);
                        }

                        // Creator parameters, sort orders and exec parameters need no key map.
                        // Only their SQLExecId changes before insert.
                        var listCreatorParam = context.tQQSQLCreatorParams.AsNoTracking().Where(c => c.SQLExecId == sourceQueryId).ToList();
                        for (int cc = 0; cc < listCreatorParam.Count; cc++)
                        {
                            listCreatorParam[cc].SQLExecId = listQuerySource[i].SQLExecId;
                        }

                        context.tQQSQLCreatorParams.AddRange(listCreatorParam);
                        context.SaveChanges();

                        var listCreatorSortBy = context.tQQSQLCreatorSortBies.AsNoTracking().Where(c => c.SQLExecId == sourceQueryId).ToList();
                        for (int cc = 0; cc < listCreatorSortBy.Count; cc++)
                        {
                            listCreatorSortBy[cc].SQLExecId = listQuerySource[i].SQLExecId;
                        }

                        context.tQQSQLCreatorSortBies.AddRange(listCreatorSortBy);
                        context.SaveChanges();

                        // Handled like the columns, keyed by CreatorSeq, because function
                        // relations refer to static conditions by that sequence.
                        var listStaticWhere = context.tQQSQLCreatorStaticWheres.AsNoTracking().Where(c => c.SQLExecId == sourceQueryId).ToList();
                        var listStaticWhereSeq = listStaticWhere.Select(c => c.CreatorSeq).ToList();
                        for (int cc = 0; cc < listStaticWhere.Count; cc++)
                        {
                            listStaticWhere[cc].SQLExecId = listQuerySource[i].SQLExecId;
                            listStaticWhere[cc].CreatorSeq = 0;
                        }

                        context.tQQSQLCreatorStaticWheres.AddRange(listStaticWhere);
                        context.SaveChanges();
                        var mapStaticWhere = new Dictionary<int, int>();
                        for (int cc = 0; cc < listStaticWhereSeq.Count; cc++)
                        {
                            mapStaticWhere.Add(listStaticWhereSeq[cc], listStaticWhere[cc].CreatorSeq);
                        }

                        var listQueryParam = context.tQQSQLExecParams.AsNoTracking().Where(c => c.SQLExecId == sourceQueryId).ToList();
                        for (int cc = 0; cc < listQueryParam.Count; cc++)
                        {
                            listQueryParam[cc].SQLExecId = listQuerySource[i].SQLExecId;
                        }

                        context.tQQSQLExecParams.AddRange(listQueryParam);
                        context.SaveChanges();

                        // These rows are read only to build new rows. The originals are not
                        // changed.
                        var listFunction = context.tQQSQLFunctionRelations.Where(fr => fr.SQLExecId == sourceQueryId).ToList();
                        if (listFunction.Any())
                        {
                            var newExecId = listQuerySource[i].SQLExecId;
                            foreach (var itemFunction in listFunction)
                            {
                                var newJsonObj = new SQLQueryFunctionArgNode();
                                int? newQueryConditionId = null;
                                // The condition reference is remapped through mapStaticWhere. When
                                // no mapping exists, the copy's reference stays null.
                                if (itemFunction.SQLQueryConditionId != null)
                                {
                                    var originalQueryCondition = context.tQQSQLCreatorStaticWheres.Where(v => v.FunctionId == itemFunction.FunctionId && v.SQLExecId == itemFunction.SQLExecId && v.CreatorSeq == itemFunction.SQLQueryConditionId).FirstOrDefault();
                                    int mappedConditionSeq;
                                    if (mapStaticWhere.TryGetValue((int)itemFunction.SQLQueryConditionId, out mappedConditionSeq)) newQueryConditionId = mappedConditionSeq;
                                }

                                int? newQueryColumnId = null;
                                // The column reference is remapped the same way through
                                // mapColumnQuery, and stays null when the old SeqNo has no entry.
                                if (itemFunction.QueryColumnId != null)
                                {
                                    var originalQueryColumn = context.tQQSQLCreatorColumns.Where(v => v.FunctionId == itemFunction.FunctionId && v.SQLExecId == itemFunction.SQLExecId && v.SeqNo == itemFunction.QueryColumnId).FirstOrDefault();
                                    int mappedColumnSeq;
                                    if (mapColumnQuery.TryGetValue((int)itemFunction.QueryColumnId, out mappedColumnSeq)) newQueryColumnId = mappedColumnSeq;
                                }

                                // The arguments are read as a SQLViewFunctionArgNode and copied
                                // field by field into a SQLQueryFunctionArgNode. When ArgsJson is
                                // empty or has no Args, the serialized value is a fresh
                                // SQLQueryFunctionArgNode without the copied name, template or
                                // arguments.
                                if (!string.IsNullOrEmpty(itemFunction.ArgsJson))
                                {
                                    var oldFunctionJson = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(itemFunction.ArgsJson);
                                    if (oldFunctionJson.Args != null)
                                    {
                                        newJsonObj.Name = oldFunctionJson.Name;
                                        newJsonObj.SyntaxTemplate = oldFunctionJson.SyntaxTemplate;
                                        foreach (var itemArg in oldFunctionJson.Args)
                                        {
                                            newJsonObj.Args.Add(new ParameterQueryInfoFunction()
                                            {
                                                ColumnName = itemArg.ColumnName,
                                                DataType = itemArg.DataType,
                                                ParameterName = itemArg.ParameterName,
                                                ParameterType = itemArg.ParameterType,
                                                ParameterOrder = itemArg.ParameterOrder,
                                                ConstantValue = itemArg.ConstantValue,
                                                IsRequired = itemArg.IsRequired
                                            });
                                        }
                                    }
                                }

                                // Every copied relation gets OrderIndex 1, the local time as
                                // CreatedDate and the acting user's name as CreatedBy, rather than
                                // the source row's values.
                                var itemFunctionCopy = new tQQSQLFunctionRelation()
                                {
                                    FunctionId = itemFunction.FunctionId,
                                    SQLExecId = newExecId,
                                    SQLQueryConditionId = newQueryConditionId,
                                    QueryColumnId = newQueryColumnId,
                                    RelationType = itemFunction.RelationType,
                                    ArgsJson = JsonConvert.SerializeObject(newJsonObj),
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now,
                                    CreatedBy = user.UserName
                                };
                                context.tQQSQLFunctionRelations.Add(itemFunctionCopy);
                            }

                            // A single save stores all relation copies for this query inside its
                            // transaction.
                            context.SaveChanges();
                        }

                        // The commit happens before query generation, so a generation error cannot
                        // undo the copied definition.
                        transaction.Commit();
                        retVal.Add(sourceQueryId, listQuerySource[i].SQLExecId);
                        try
                        {
                            // Generation runs only when a status row matching the Active
                            // description exists and the target view carries that status.
                            var sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                            var statusActive = context.tQQStatuses.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                            var itemView = context.tQQSQLViews.Where(v => v.SQLName == fromObjectName).FirstOrDefault();
                            if (statusActive != null && itemView.StatusId == statusActive.StatusId)
                            {
                                // Generates the copied query against the target database, using
                                // the new SQLExecId.
                                _manageQueryRepository.GenerateQuery(new GenerateCreatedQueryBindingModel()
                                {
                                    DatabaseId = model.TargetDatabaseId,
                                    SQLExecId = listQuerySource[i].SQLExecId
                                }, userId);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A generation failure goes to both the application log and the
                            // caller's log. The copy itself is still reported as SUCCESS.
                            _log.Error(string.Format("Error when trying to generate query {0}", procName), ex);
                            log.AppendLine(string.Format("Error when trying to generate query {0}: {1}", procName, ex.Message));
                        }

                        log.AppendLine(string.Format("Copying query {0} to {1} [{2}/{3}]: SUCCESS", listQuerySource[i].ProcName, procName, (i + 1), listQuerySource.Count()));
                    }
                    catch (Exception ex)
                    {
                        // Disposing a transaction that was never committed rolls back every change
                        // this query saved.
                        transaction.Dispose();
                        // Detaching every entry that is not Unchanged stops the next query's
                        // SaveChanges on the shared context from resending this query's failed
                        // inserts, updates or deletes.
                        foreach (var entry in context.ChangeTracker.Entries().Where(e => e.State != System.Data.Entity.EntityState.Unchanged).ToList())
                        {
                            entry.State = System.Data.Entity.EntityState.Detached;
                        }
                        log.AppendLine(string.Format("Copying query {0} to {1} [{2}/{3}]: FAILED", listQuerySource[i].ProcName, procName, (i + 1), listQuerySource.Count()));
                        log.AppendLine(string.Format("Error detail: {0}", ex.Message));
                        // A null value tells the caller this source query has no usable copy in
                        // the target.
                        retVal.Add(sourceQueryId, null);
                        _log.Error(string.Format("Error in copying query {0}", listQuerySource[i].ProcName), ex);
                    }
                }
            }

            // Holds one entry for each query in the source catalog: copied, skipped or failed.
            return retVal;
        }
    }
}
