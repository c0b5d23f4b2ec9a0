/*
 * Copies saved query definitions from one registered MySQL database to another, all within one
 * context. It validates the user and both database records, then walks every source query in turn.
 * Each query is copied under a name where the source database name is replaced by the target's, or
 * it is skipped when it already exists and overwriting is off. Each query gets its own
 * transaction, which covers the header row and its child rows. Re-keyed column and static-where
 * rows are mapped so that function relations point at the new keys. A query's SQL is regenerated
 * only when its view is active.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text;

namespace WelveRio.Models.Repository
{
    public partial class CommonRepositoryMySQL : CommonRepositoryBase
    {
        /// <summary>
        /// Returns a map from each source query's SQLExecId to the id it ended up with in the
        /// target, and appends progress lines to the caller's log builder; checks for the user and
        /// the two database records throw, but a failure on any single query is caught and recorded
        /// instead of stopping the loop.
        /// </summary>
        private Dictionary<int, int?> CloneQueriesFromDBToDBMySQL(CloneDataFromDBToDBBindingModel model, string userId, ref StringBuilder log)
        {
            // The value is nullable so a failed copy can still be recorded, with null as its
            // target id.
            Dictionary<int, int?> newQueryIdBySourceId = new Dictionary<int, int?>();

            // Every read, insert and delete below goes through this one context, so entities left
            // in its change tracker by one query affect the next query's SaveChanges calls.
            using (MySQLEQQueryEntities db = _mySQLEQQDbContext.Create())
            {
                // The user must exist with LockoutEnabled not true (false or null passes); the
                // record is also needed later for its UserName, which is stamped on cloned
                // function relations.
                var checkUser = db.tqqaspnetusers.FirstOrDefault(s => s.Id == userId && s.LockoutEnabled != true);
                if (checkUser == null)
                    throw new Exception("User Id is not found or inactive.");

                // Both records are loaded before either is checked, so when both ids are wrong
                // only the source error is reported.
                var sourceDatabase = db.tqqdatabases.AsNoTracking().FirstOrDefault(s => s.DatabaseId == model.SourceDatabaseId);
                var targetDatabase = db.tqqdatabases.AsNoTracking().FirstOrDefault(s => s.DatabaseId == model.TargetDatabaseId);

                if (sourceDatabase == null)
                    throw new Exception("Invalid source database Id.");

                if (targetDatabase == null)
                    throw new Exception("Invalid target database Id.");

                log.AppendLine("Checking Queries...");

                // Queries belong to a database by matching SQLCatalog against the database
                // record's Database name, not its id.
                var listQuerySource = db.tqqsqlexecs.AsNoTracking().Where(s => s.SQLCatalog == sourceDatabase.Database).ToList();
                var listQueryTarget = db.tqqsqlexecs.AsNoTracking().Where(s => s.SQLCatalog == targetDatabase.Database).ToList();

                IEnumerable<string> lookupSource = listQuerySource.Select(ls => ls.ProcName);
                IEnumerable<string> lookupTarget = listQueryTarget.Select(lt => lt.ProcName);

                // Without Overwrite, a source query is left out when its renamed ProcName already
                // exists in the target; for example, with databases "sales_dev" and "sales_prod",
                // "sales_dev.getOrders" is excluded if "sales_prod.getOrders" is already there.
                List<tqqsqlexec> sqlToBeAdded = model.Overwrite ? listQuerySource : listQuerySource.Where(ls => !lookupTarget.Contains(ls.ProcName.Replace(sourceDatabase.Database, targetDatabase.Database))).ToList();
                log.AppendLine($"There are {sqlToBeAdded.Count()} queries should be added.");

                // The loop runs over all source queries, not just sqlToBeAdded, so skipped ones
                // are still logged and given a map entry.
                for (int i = 0; i < listQuerySource.Count; i++)
                {
                    #region preparation

                    int sourceQueryId = listQuerySource[i].SQLExecId;
                    // string.Replace swaps every occurrence of the source database name, including
                    // occurrences inside longer words.
                    string procName = listQuerySource[i].ProcName.Replace(sourceDatabase.Database, targetDatabase.Database);
                    string fromObjectName = listQuerySource[i].FromObjectName.Replace(sourceDatabase.Database, targetDatabase.Database);
                    // This lookup matches on ProcName alone, across every catalog, and runs before
                    // any change; a hit makes the copy reuse that row's key.
                    var checkExisting = db.tqqsqlexecs.AsNoTracking().FirstOrDefault(s => s.ProcName == procName);
                    // One transaction per query, so the deletes, the header write and the child
                    // inserts for a query commit or roll back together.
                    var dbContextTransaction = db.Database.BeginTransaction();

                    #endregion preparation

                    try
                    {
                        // sqlToBeAdded holds the same entity objects as listQuerySource, and
                        // element i has not been renamed yet, so matching on its current ProcName
                        // finds it when it is due to be copied.
                        var queryToBeCopied = sqlToBeAdded.FirstOrDefault(qt => qt.ProcName == listQuerySource[i].ProcName);

                        //if query does not exist
                        if (queryToBeCopied == null)
                        {
                            // In the skip case the source id maps to the existing target row's id;
                            // the transaction is disposed without committing, since nothing was
                            // written.
                            var skipAlreadyExist = db.tqqsqlexecs.AsNoTracking().FirstOrDefault(s => s.ProcName == procName);
                            log.AppendLine($"Copying query {listQuerySource[i].ProcName} to {procName} [{i + 1}/{listQuerySource.Count()}]: SKIPPED - ALREADY EXISTS");
                            newQueryIdBySourceId.Add(sourceQueryId, skipAlreadyExist.SQLExecId);
                            dbContextTransaction.Dispose();
                            continue;
                        }

                        #region preflight check

                        //check if views exist
                        var checkIfViewFromExists = db.tqqsqlviews.FirstOrDefault(s => s.SQLName == fromObjectName);

                        // The renamed view, such as "sales_prod.vOrders", must already be
                        // registered; throwing here sends the query to the catch below, which
                        // marks it FAILED with a null id.
                        if (checkIfViewFromExists == null)
                            throw new Exception($"View to use \"{fromObjectName}\" does not exist.");

                        // Overwriting keeps the existing primary key and first deletes all six
                        // kinds of child rows tied to it, so the copies inserted below replace
                        // them instead of adding to them.
                        if (checkExisting != null)
                        {
                            //use existing primary key
                            listQuerySource[i].SQLExecId = checkExisting.SQLExecId;

                            //delete existing column record
                            var destinationParams = db.tqqsqlexecparams.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            // Each child set is removed and saved only when rows exist, so a query
                            // with no children of a kind costs no extra round trip.
                            if (destinationParams.Count > 0)
                            {
                                db.tqqsqlexecparams.RemoveRange(destinationParams);
                                db.SaveChanges();
                            }

                            //delete existing creator static where clause
                            var destinationWheresStatic = db.tqqsqlcreatorstaticwheres.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (destinationWheresStatic.Count > 0)
                            {
                                db.tqqsqlcreatorstaticwheres.RemoveRange(destinationWheresStatic);
                                db.SaveChanges();
                            }

                            //delete existing creator sort by clause
                            var destinationSortBy = db.tqqsqlcreatorsortbies.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (destinationSortBy.Count > 0)
                            {
                                db.tqqsqlcreatorsortbies.RemoveRange(destinationSortBy);
                                db.SaveChanges();
                            }

                            //delete existing creator param
                            var destinationParam = db.tqqsqlcreatorparams.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (destinationParam.Count > 0)
                            {
                                db.tqqsqlcreatorparams.RemoveRange(destinationParam);
                                db.SaveChanges();
                            }

                            //delete existing creator column
                            var destinationColumns = db.tqqsqlcreatorcolumns.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (destinationColumns.Count > 0)
                            {
                                db.tqqsqlcreatorcolumns.RemoveRange(destinationColumns);
                                db.SaveChanges();
                            }

                            //delete existing SQL function
                            var destinationFunctionRelations = db.tqqsqlfunctionrelations.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (destinationFunctionRelations.Count > 0)
                            {
                                db.tqqsqlfunctionrelations.RemoveRange(destinationFunctionRelations);
                                db.SaveChanges();
                            }
                        }
                        else
                        {
                            // A zero key marks the row for insert; once it is saved, SQLExecId is
                            // the key that every child copy below is attached to.
                            listQuerySource[i].SQLExecId = 0;
                        }

                        // Moving the catalog and rewriting every text segment points the
                        // definition at the target database; the null-conditional calls keep null
                        // segments null instead of throwing.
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

                        // The branch follows the key chosen above: zero means a new row, while a
                        // reused key means updating the row found by ProcName.
                        if (listQuerySource[i].SQLExecId == 0)
                        {
                            db.tqqsqlexecs.Add(listQuerySource[i]);
                            db.SaveChanges();
                        }
                        else
                        {
                            // The entity came from a no-tracking query, so setting it Modified
                            // attaches it and writes all of its columns over the existing row with
                            // the reused key.
                            db.Entry(listQuerySource[i]).State = EntityState.Modified;
                            db.SaveChanges();
                        }

                        #endregion end preflight check

                        #region master prepration

                        // Maps each source column SeqNo to the SeqNo of its copy, so relations
                        // that point at columns can be re-pointed.
                        Dictionary<int, int> columnSequence = new Dictionary<int, int>();
                        var listColumns = db.tqqsqlcreatorcolumns.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        // The old SeqNo values are captured before they are zeroed, in the same
                        // order as listColumns.
                        var identities = listColumns.Select(r => r.SeqNo).ToList();
                        for (int j = 0; j < listColumns.Count(); j++)
                        {
                            listColumns[j].SQLExecId = listQuerySource[i].SQLExecId;
                            // Zeroing SeqNo has the database assign a fresh one on insert; the
                            // copies are new rows even though they were read from the source
                            // query.
                            listColumns[j].SeqNo = 0;
                        }

                        db.tqqsqlcreatorcolumns.AddRange(listColumns);
                        db.SaveChanges();

                        // After SaveChanges the new SeqNo values are back on the same list items,
                        // so index j pairs old and new; for example, old 10 and 11 saved as 57 and
                        // 58 give {10:57, 11:58}.
                        for (int j = 0; j < identities.Count; j++)
                        {
                            columnSequence.Add(identities[j], listColumns[j].SeqNo);
                        }

                        // Creator params and sort-bys only get the new SQLExecId; no old-to-new
                        // map is kept for them because nothing below refers to them.
                        var listParams = db.tqqsqlcreatorparams.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        for (int j = 0; j < listParams.Count(); j++)
                        {
                            listParams[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }

                        db.tqqsqlcreatorparams.AddRange(listParams);
                        db.SaveChanges();

                        var listSortBys = db.tqqsqlcreatorsortbies.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        for (int j = 0; j < listSortBys.Count(); j++)
                        {
                            listSortBys[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }

                        db.tqqsqlcreatorsortbies.AddRange(listSortBys);
                        db.SaveChanges();

                        // Static where clauses are re-keyed the same way as columns, using
                        // CreatorSeq, and whereSequence maps old CreatorSeq to new.
                        var listMasterWhere = db.tqqsqlcreatorstaticwheres.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        var whereIdentities = listMasterWhere.Select(r => r.CreatorSeq).ToList();
                        for (int j = 0; j < listMasterWhere.Count(); j++)
                        {
                            listMasterWhere[j].SQLExecId = listQuerySource[i].SQLExecId;
                            listMasterWhere[j].CreatorSeq = 0;
                        }

                        db.tqqsqlcreatorstaticwheres.AddRange(listMasterWhere);
                        db.SaveChanges();

                        Dictionary<int, int> whereSequence = new Dictionary<int, int>();
                        for (int j = 0; j < whereIdentities.Count; j++)
                        {
                            whereSequence.Add(whereIdentities[j], listMasterWhere[j].CreatorSeq);
                        }

                        // Exec params are copied as-is apart from their owner id.
                        var listParam = db.tqqsqlexecparams.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        for (int j = 0; j < listParam.Count(); j++)
                        {
                            listParam[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }

                        db.tqqsqlexecparams.AddRange(listParam);
                        db.SaveChanges();

                        // The relations are read from the source query and left unchanged; new
                        // objects are built for the copy instead of re-adding these.
                        var listFunctionRelation = db.tqqsqlfunctionrelations.Where(fr => fr.SQLExecId == sourceQueryId).ToList();
                        if (listFunctionRelation.Any())
                        {
                            int newExecId = listQuerySource[i].SQLExecId;

                            foreach (var originalFunctionRelation in listFunctionRelation)
                            {
                                // The argument node starts empty and is filled only when the
                                // stored ArgsJson carries an Args list; otherwise an empty node is
                                // serialized into the clone.
                                SQLQueryFunctionArgNode args = new SQLQueryFunctionArgNode
                                {
                                };

                                // A condition reference is remapped through whereSequence, for
                                // example old 4 with {4:19} becomes 19; an id missing from the
                                // map, or no reference at all, leaves it null.
                                int? creatorWhereSeq = null;
                                if (originalFunctionRelation.SQLQueryConditionId != null)
                                {
                                    var originalQueryCondition = db.tqqsqlcreatorstaticwheres.FirstOrDefault(v => v.FunctionId == originalFunctionRelation.FunctionId && v.SQLExecId == originalFunctionRelation.SQLExecId && v.CreatorSeq == originalFunctionRelation.SQLQueryConditionId);
                                    creatorWhereSeq = whereSequence.ContainsKey(originalFunctionRelation.SQLQueryConditionId.Value) ? whereSequence[originalFunctionRelation.SQLQueryConditionId.Value] : (int?)null;
                                }

                                int? columnSeq = null;
                                // Column references are remapped the same way through
                                // columnSequence.
                                if (originalFunctionRelation.QueryColumnId != null)
                                {
                                    var originalQueryColumn = db.tqqsqlcreatorcolumns.FirstOrDefault(v => v.FunctionId == originalFunctionRelation.FunctionId && v.SQLExecId == originalFunctionRelation.SQLExecId && v.SeqNo == originalFunctionRelation.QueryColumnId);
                                    columnSeq = columnSequence.ContainsKey(originalFunctionRelation.QueryColumnId.Value) ? columnSequence[originalFunctionRelation.QueryColumnId.Value] : (int?)null;
                                }
                                // The stored JSON is read as a view-function node and copied field
                                // by field into a query-function node, which is then serialized as
                                // the clone's ArgsJson.
                                if (!string.IsNullOrEmpty(originalFunctionRelation.ArgsJson))
                                {
                                    var basedQueryInfoFunction = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(originalFunctionRelation.ArgsJson);

                                    if (basedQueryInfoFunction.Args != null)
                                    {
                                        args.Name = basedQueryInfoFunction.Name;
                                        args.SyntaxTemplate = basedQueryInfoFunction.SyntaxTemplate;

                                        foreach (var original in basedQueryInfoFunction.Args)
                                        {
                                            args.Args.Add(new ParameterQueryInfoFunction
                                            {
                                                ColumnName = original.ColumnName,
                                                DataType = original.DataType,
                                                ParameterName = original.ParameterName,
                                                ParameterType = original.ParameterType,
                                                ParameterOrder = original.ParameterOrder,
                                                ConstantValue = original.ConstantValue,
                                                IsRequired = original.IsRequired
                                            });
                                        }
                                    }
                                }

                                // The clone gets the new exec id and the remapped references;
                                // OrderIndex is always 1 and the creation stamp uses local time
                                // and the checked user's name.
                                tqqsqlfunctionrelation clonedRelation = new tqqsqlfunctionrelation
                                {
                                    FunctionId = originalFunctionRelation.FunctionId,
                                    SQLExecId = newExecId,
                                    SQLQueryConditionId = creatorWhereSeq,
                                    QueryColumnId = columnSeq,
                                    RelationType = originalFunctionRelation.RelationType,
                                    ArgsJson = JsonConvert.SerializeObject(args),
                                    OrderIndex = 1,
                                    CreatedDate = DateTime.Now,
                                    CreatedBy = checkUser.UserName
                                };
                                db.tqqsqlfunctionrelations.Add(clonedRelation);
                            }

                            // All cloned relations are saved together, inside the query's
                            // transaction.
                            db.SaveChanges();
                        }

                        #endregion master prepration

                        // Committing before regeneration means the copied definition stays even if
                        // generating the query fails below.
                        dbContextTransaction.Commit();
                        newQueryIdBySourceId.Add(sourceQueryId, listQuerySource[i].SQLExecId);

                        // Regeneration is best effort: it happens only when an active status row
                        // exists and the target view carries that status, and any error is logged
                        // without changing this query's result.
                        try
                        {
                            var activeStatus = Utility.GetEnumDescription(Constants.Status.Active);

                            var objectStatus = db.tqqstatus.FirstOrDefault(a => a.StatusDescription.Equals(activeStatus));
                            var checkViewStatus = db.tqqsqlviews.FirstOrDefault(v => v.SQLName == fromObjectName);
                            if ((objectStatus is object) && (checkViewStatus.StatusId == objectStatus.StatusId))
                            {
                                _manageQueryRepository.GenerateQuery(new GenerateCreatedQueryBindingModel
                                {
                                    DatabaseId = model.TargetDatabaseId,
                                    SQLExecId = listQuerySource[i].SQLExecId
                                }, userId);
                            }
                        } catch(Exception ex)
                        {
                            // The error goes to both the application logger and the caller's log,
                            // and the query is still reported as SUCCESS.
                            _log.Error($"Error when trying to generate query {procName}", ex);
                            log.AppendLine($"Error when trying to generate query {procName}: {ex.Message}");
                        }

                        log.AppendLine($"Copying query {listQuerySource[i].ProcName} to {procName} [{i + 1}/{listQuerySource.Count()}]: SUCCESS");
                    }
                    catch (Exception ex)
                    {
                        // Disposing the uncommitted transaction rolls back this query's writes.
                        dbContextTransaction.Dispose();
                        // Detaching every tracked entry drops the failed query's pending Added,
                        // Modified or Deleted entities, which would otherwise be sent again by the
                        // next query's SaveChanges on this shared context.
                        foreach (var entry in db.ChangeTracker.Entries().ToList())
                        {
                            entry.State = EntityState.Detached;
                        }
                        log.AppendLine($"Copying query {listQuerySource[i].ProcName} to {procName} [{i + 1}/{listQuerySource.Count()}]: FAILED");
                        log.AppendLine($"Error detail: {ex.Message}");
                        // A null target id tells the caller this source query was not copied.
                        newQueryIdBySourceId.Add(sourceQueryId, null);
                        _log.Error($"Error in copying query {listQuerySource[i].ProcName}", ex);
                    }
                }

            }
            // Each processed source query appears once in the result: with its new or reused id,
            // with the existing target id when skipped, or with null when it failed.
            return newQueryIdBySourceId;
        }
    }
}
