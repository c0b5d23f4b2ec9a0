/*
 * Copies the saved query definitions (tqqsqlexec rows and their creator column, creator param,
 * sort-by, static-where and exec-param child rows) from one registered database to another inside
 * one MySQL context. Every occurrence of the source database name in the copied text is replaced
 * with the target name. Each source query gets its own transaction: a query that already exists in
 * the target is either reported as skipped or, when Overwrite is set, has its child rows cleared
 * and is updated in place; otherwise it is inserted. After a commit the query is regenerated for
 * the target database if its view is active. Progress goes to the caller's log, and the result
 * maps each source query id to its target id, or to null on failure.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using WelveRio.Models.Repository;
using WelveRio.Models.IRepository;
using System.Data.Entity;
using WelveRio.Models.CommonModels;
using WelveRio.Helpers;

using SqlDb = WelveRio.Models.ModelContexts.MySQLContext;
using EntQb = WelveRio.Models.ModelContexts.EQQueryEntities;
using log4net;
using System.Web.UI.WebControls;
namespace WelveRio.Models.Repository
{
    public partial class CommonRepository : WelveRio.Models.IRepository.ICommonRepository
    {
        /// <summary>
        /// Works through every query of the source catalog in turn and appends progress lines to
        /// the caller's StringBuilder, which is passed by ref so all lines end up in one log.
        /// </summary>
        private Dictionary<int, int?> CloneQueriesFromDBToDBMySQL(CloneDataFromDBToDBBindingModel model, string userId, ref StringBuilder log)
        {
            // Key is the source SQLExecId; the value is the target SQLExecId, either newly
            // created, reused or already present, or null when that query's copy failed.
            Dictionary<int, int?> res = new Dictionary<int, int?>();

            using (MySQLEQQueryEntities db = new MySQLEQQueryEntities())
            {
                SqlDb.tqqdatabase checkSourceDBId = db.tqqdatabases.AsNoTracking().Where(s => s.DatabaseId == model.SourceDatabaseId).FirstOrDefault();
                SqlDb.tqqdatabase checkTargetDBId = db.tqqdatabases.AsNoTracking().Where(s => s.DatabaseId == model.TargetDatabaseId).FirstOrDefault();
                // Both database ids are checked before anything is read or written, so a bad id
                // aborts the whole clone with nothing changed.
                if (checkSourceDBId == null)
                {
                    throw new Exception("Invalid source database Id.");
                }
                if (checkTargetDBId == null)
                {
                    throw new Exception("Invalid target database Id.");
                }
                log.AppendLine($"Checking Queries...");
                // Queries belong to a database through SQLCatalog, which holds the database name
                // rather than its id.
                List<SqlDb.tqqsqlexec> listQuerySource = db.tqqsqlexecs.AsNoTracking().Where(s => s.SQLCatalog == checkSourceDBId.Database).ToList();
                List<SqlDb.tqqsqlexec> listQueryTarget = db.tqqsqlexecs.AsNoTracking().Where(s => s.SQLCatalog == checkTargetDBId.Database).ToList();
                var sourceProcNames = listQuerySource.Select(s => s.ProcName);
                var targetProcNames = listQueryTarget.Select(s => s.ProcName);
                // Without Overwrite, a source query is left out when its renamed ProcName already
                // exists in the target catalog. For example, with source "sales" and target
                // "sales_uat", "sales.GetOrders" is left out if "sales_uat.GetOrders" is already
                // there.
                List<SqlDb.tqqsqlexec> listToProceed = model.Overwrite ? listQuerySource : listQuerySource.Where(s => !targetProcNames.Contains(s.ProcName.Replace(checkSourceDBId.Database, checkTargetDBId.Database))).ToList();
                log.AppendLine($"There are {listToProceed.Count()} queries should be added.");
                // The loop runs over all source queries, not only listToProceed, so skipped
                // queries still get an entry in the result that points at their existing target
                // copy.
                for (int i = 0; i < listQuerySource.Count; i++)
                {
                    int sourceQueryId = listQuerySource[i].SQLExecId;
                    // String.Replace swaps every occurrence of the source name, including any
                    // inside a longer identifier, not only the schema prefix.
                    string procName = listQuerySource[i].ProcName.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                    string fromObjectName = listQuerySource[i].FromObjectName.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                    // Looked up by the renamed ProcName across all catalogs, so any existing row
                    // with that name becomes the one that gets overwritten.
                    SqlDb.tqqsqlexec checkExisting = db.tqqsqlexecs.AsNoTracking().Where(s => s.ProcName == procName).FirstOrDefault();
                    var transaction = db.Database.BeginTransaction();
                    try
                    {
                        //Write into tqqsqlexec
                        var toExecute = listToProceed.Where(s => s.SQLExecId == sourceQueryId).FirstOrDefault();
                        // A query missing from listToProceed already exists in the target and
                        // Overwrite is off, so it is only recorded and logged.
                        if (toExecute == null)
                        {
                            var alreadyExist = db.tqqsqlexecs.AsNoTracking().Where(s => s.ProcName == procName).FirstOrDefault();
                            log.AppendLine($"Copying query {listQuerySource[i].ProcName} to {procName} [{i + 1}/{listQuerySource.Count()}]: SKIPPED - ALREADY EXISTS");
                            res.Add(sourceQueryId, alreadyExist.SQLExecId);
                            // The transaction is disposed without a commit because nothing was
                            // written for this query.
                            transaction.Dispose();
                            continue;
                        }
                        // The renamed FROM object must already be registered as a view; otherwise
                        // the exception is caught below and the query is reported as FAILED.
                        SqlDb.tqqsqlview fromObjectChecker = db.tqqsqlviews.Where(s => s.SQLName == fromObjectName).FirstOrDefault();
                        if (fromObjectChecker == null)
                        {
                            throw new Exception($"View to use \"{fromObjectName}\" does not exist.");
                        }
                        #region Clear dependency
                        // When overwriting, the existing row's id is reused and all of its child
                        // rows are deleted first, so the children copied below replace the old
                        // ones instead of piling up next to them.
                        if (checkExisting != null)
                        {
                            // The source entity was loaded without tracking, so changing its key
                            // here only changes which row it is saved as.
                            listQuerySource[i].SQLExecId = checkExisting.SQLExecId;
                            var existingExec = db.tqqsqlexecparams.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (existingExec.Count > 0)
                            {
                                db.tqqsqlexecparams.RemoveRange(existingExec);
                                db.SaveChanges();
                            }
                            var existingStaticWhere = db.tqqsqlcreatorstaticwheres.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (existingStaticWhere.Count > 0)
                            {
                                db.tqqsqlcreatorstaticwheres.RemoveRange(existingStaticWhere);
                                db.SaveChanges();
                            }
                            var existingSortBy = db.tqqsqlcreatorsortbies.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (existingSortBy.Count > 0)
                            {
                                db.tqqsqlcreatorsortbies.RemoveRange(existingSortBy);
                                db.SaveChanges();
                            }
                            var existingParam = db.tqqsqlcreatorparams.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (existingParam.Count > 0)
                            {
                                db.tqqsqlcreatorparams.RemoveRange(existingParam);
                                db.SaveChanges();
                            }
                            var existingColumn = db.tqqsqlcreatorcolumns.Where(s => s.SQLExecId == checkExisting.SQLExecId).ToList();
                            if (existingColumn.Count > 0)
                            {
                                db.tqqsqlcreatorcolumns.RemoveRange(existingColumn);
                                db.SaveChanges();
                            }
                        }
                        else
                        {
                            // An id of 0 sends the entity down the insert branch below, where a
                            // new id is assigned.
                            listQuerySource[i].SQLExecId = 0;
                        }
                        #endregion
                        #region Proceed tqqsqlexec
                        // Every text segment is rewritten to the target database name; the
                        // null-conditional calls leave empty segments null.
                        listQuerySource[i].SQLCatalog = checkTargetDBId.Database;
                        listQuerySource[i].FromObjectName = fromObjectName;
                        listQuerySource[i].ProcName = procName;
                        listQuerySource[i].DropStatement = listQuerySource[i].DropStatement?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].CreateSegment = listQuerySource[i].CreateSegment?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].ParameterSegment = listQuerySource[i].ParameterSegment?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].AsBeginInitializeSegment = listQuerySource[i].AsBeginInitializeSegment?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].ProcessParams = listQuerySource[i].ProcessParams?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].SelectStatement = listQuerySource[i].SelectStatement?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);
                        listQuerySource[i].StaticWhere = listQuerySource[i].StaticWhere?.Replace(checkSourceDBId.Database, checkTargetDBId.Database); ;
                        listQuerySource[i].DynamicWhere = listQuerySource[i].DynamicWhere?.Replace(checkSourceDBId.Database, checkTargetDBId.Database); ;
                        listQuerySource[i].SortBy = listQuerySource[i].SortBy?.Replace(checkSourceDBId.Database, checkTargetDBId.Database); ;
                        listQuerySource[i].ProcEnd = listQuerySource[i].ProcEnd?.Replace(checkSourceDBId.Database, checkTargetDBId.Database);

                        // The branch depends on the id chosen above: 0 means insert, any other
                        // value means update the reused target row.
                        if (listQuerySource[i].SQLExecId == 0)
                        {
                            db.tqqsqlexecs.Add(listQuerySource[i]);
                            db.SaveChanges();
                        }
                        else
                        {
                            // The detached entity is attached as Modified, so all its columns are
                            // written over the row that has the reused id.
                            db.Entry<SqlDb.tqqsqlexec>(listQuerySource[i]).State = System.Data.Entity.EntityState.Modified;
                            db.SaveChanges();
                        }
                        //Proceed tqqsqlcreatorcolumn
                        Dictionary<int, int> columnPair = new Dictionary<int, int>();
                        // Children are read by sourceQueryId, the id captured before the entity's
                        // SQLExecId was changed, so they come from the source query.
                        var toCreate_tqqsqlcreatorcolumn = db.tqqsqlcreatorcolumns.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        // The source column ids are captured before saving, in the same order as
                        // the entities, so that index j pairs them after the insert.
                        List<int> toCreate_tqqsqlcreatorcolumn_SQLCreatorColumnId = toCreate_tqqsqlcreatorcolumn.Select(s => s.SQLCreatorColumnId).ToList();
                        for (int j = 0; j < toCreate_tqqsqlcreatorcolumn.Count(); j++)
                        {
                            toCreate_tqqsqlcreatorcolumn[j].SQLExecId = listQuerySource[i].SQLExecId;
                            // SeqNo is reset to 0 before the insert and read back after
                            // SaveChanges, so columnPair holds whatever SeqNo the save leaves on
                            // each new entity.
                            toCreate_tqqsqlcreatorcolumn[j].SeqNo = 0;
                        }
                        db.tqqsqlcreatorcolumns.AddRange(toCreate_tqqsqlcreatorcolumn);
                        db.SaveChanges();
                        for (int j = 0; j < toCreate_tqqsqlcreatorcolumn_SQLCreatorColumnId.Count(); j++)
                        {
                            // Maps each source SQLCreatorColumnId to the SeqNo of its copy.
                            columnPair.Add(toCreate_tqqsqlcreatorcolumn_SQLCreatorColumnId[j], toCreate_tqqsqlcreatorcolumn[j].SeqNo);
                        }

                        //Proceed tqqsqlcreatorparam
                        var toCreate_tqqsqlcreatorparam = db.tqqsqlcreatorparams.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        for (int j = 0; j < toCreate_tqqsqlcreatorparam.Count(); j++)
                        {
                            // Creator params, sort-bys, static-wheres and exec params are all
                            // copied the same way: read from the source id, re-parented onto the
                            // target id, then inserted.
                            toCreate_tqqsqlcreatorparam[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }
                        db.tqqsqlcreatorparams.AddRange(toCreate_tqqsqlcreatorparam);
                        db.SaveChanges();

                        //Proceed tqqsqlcreatorsortby
                        var toCreate_tqqsqlcreatorsortby = db.tqqsqlcreatorsortbies.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        for (int j = 0; j < toCreate_tqqsqlcreatorsortby.Count(); j++)
                        {
                            toCreate_tqqsqlcreatorsortby[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }
                        db.tqqsqlcreatorsortbies.AddRange(toCreate_tqqsqlcreatorsortby);
                        db.SaveChanges();
                        //Proceed tqqsqlcreatorstaticwhere
                        var toCreate_tqqsqlcreatorstaticwhere = db.tqqsqlcreatorstaticwheres.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        for (int j = 0; j < toCreate_tqqsqlcreatorstaticwhere.Count(); j++)
                        {
                            toCreate_tqqsqlcreatorstaticwhere[j].SQLExecId = listQuerySource[i].SQLExecId;
                            // CreatorSeq is reset to 0 on the copies, as SeqNo is for the columns.
                            toCreate_tqqsqlcreatorstaticwhere[j].CreatorSeq = 0;
                        }
                        db.tqqsqlcreatorstaticwheres.AddRange(toCreate_tqqsqlcreatorstaticwhere);
                        db.SaveChanges();

                        //Proceed tqqsqlexecparam
                        var toCreate_tqqsqlexecparam = db.tqqsqlexecparams.AsNoTracking().Where(s => s.SQLExecId == sourceQueryId).ToList();
                        for (int j = 0; j < toCreate_tqqsqlexecparam.Count(); j++)
                        {
                            toCreate_tqqsqlexecparam[j].SQLExecId = listQuerySource[i].SQLExecId;
                        }
                        db.tqqsqlexecparams.AddRange(toCreate_tqqsqlexecparam);
                        db.SaveChanges();

                        // The commit comes before query generation, so a failure while generating
                        // is only logged and does not undo the copy.
                        transaction.Commit();
                        res.Add(sourceQueryId, listQuerySource[i].SQLExecId);
                        try
                        {
                            #region Generate Applied Query
                            string sttActiveStr = WelveRio.Helpers.Utility.GetEnumDescription(WelveRio.Helpers.Constants.Status.Active);
                            SqlDb.tqqstatu sttActive = db.tqqstatus.FirstOrDefault(a => a.StatusDescription.Equals(sttActiveStr));
                            SqlDb.tqqsqlview referView = db.tqqsqlviews.FirstOrDefault(v => v.SQLName == fromObjectName);
                            // Generation runs only when the target view exists and its status
                            // matches the Active status description.
                            if (referView != null && referView.StatusId == sttActive.StatusId)
                            {
                                _manageQueryRepository.GenerateQuery(new GenerateCreatedQueryBindingModel { DatabaseId = model.TargetDatabaseId, SQLExecId = listQuerySource[i].SQLExecId }, userId);
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // Generation errors go to both the application logger and the caller's
                            // log, but the copy is still reported as SUCCESS.
                            _log.Error($"Error when trying to generate query {procName}", ex);
                            log.AppendLine($"Error when trying to generate query {procName}: {ex.Message}");
                        }
                        log.AppendLine($"Copying query {listQuerySource[i].ProcName} to {procName} [{i + 1}/{listQuerySource.Count()}]: SUCCESS");
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Disposing the uncommitted transaction rolls back whatever this query had
                        // already saved.
                        transaction.Dispose();
                        // The loop shares one context, so added, modified or deleted entries left
                        // behind by the failure are detached; otherwise the next query's
                        // SaveChanges would try to write them again.
                        foreach (var entry in db.ChangeTracker.Entries().Where(e => e.State != System.Data.Entity.EntityState.Unchanged && e.State != System.Data.Entity.EntityState.Detached).ToList())
                        {
                            entry.State = System.Data.Entity.EntityState.Detached;
                        }
                        log.AppendLine($"Copying query {listQuerySource[i].ProcName} to {procName} [{i + 1}/{listQuerySource.Count()}]: FAILED");
                        log.AppendLine($"Error detail: {ex.Message}");
                        // A null value tells the caller that this source query has no usable
                        // target copy.
                        res.Add(sourceQueryId, null);
                        _log.Error($"Error in copying query {listQuerySource[i].ProcName}", ex);
                    }
                }
            }
            // Returned only after every source query has been attempted; a failure in one query
            // does not stop the rest.
            return res;
        }
    }
}
