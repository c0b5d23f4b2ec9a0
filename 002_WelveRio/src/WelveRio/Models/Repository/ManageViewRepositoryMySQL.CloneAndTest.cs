/*
 * Implements three MySQL-backed view operations: running a saved view through a stored procedure,
 * cloning a view with its child rows and function relations, and marking a view as void. Each
 * operation opens its own context from _mySQLEQQDbContext. Each first requires an unlocked user
 * and an active database, and throws a plain Exception when either of these or the view is
 * missing. Cloning saves twice. The first save inserts the copied view graph so that it gets new
 * keys. The second inserts function relations whose condition, column and table ids have been
 * remapped onto the copies.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.IRepository;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Runs a saved view through the pQQTestView stored procedure and returns its rows plus a
        /// total count. formatDateTime is passed on to ResultHelper.Read for the rows.
        /// </summary>
        private async Task<ViewResultViewModel> GetTestViewResultMySQL(TestViewBindingModel model, string userId, CancellationToken cancellationToken, string formatDateTime = null)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                // A user counts as active only when LockoutEnabled is false. Beyond this guard the
                // user row is not used here.
                var checkUser = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                // The database id is checked for existence and IsActive only as a guard; the view
                // lookup below does not filter by it.
                var checkDB = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // The view is looked up by model.Id, and only its ViewName and SQLName are used
                // below.
                var obj = context.tqqsqlviews
                    .Include("tQQSQLViewColumns")
                    .Include("tQQSQLViewConditions")
                    .Include("tQQSQLViewJoinColumns")
                    .Include("tQQSQLViewTables")
                    .Where(s => s.SQLViewId == model.Id).FirstOrDefault();
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                using (var cmd = context.Database.Connection.CreateCommand())
                {
                    var result = new ViewResultViewModel();
                    result.ViewName = obj.ViewName;

                    // The connection is opened by hand because the command comes from the raw
                    // connection rather than from an EF query. Disposing the context afterwards
                    // releases it.
                    context.Database.Connection.Open();

                    cmd.CommandText = "pQQTestView";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // A timeout of zero makes ADO.NET wait without limit, so a long-running view
                    // is stopped only by the cancellation token.
                    cmd.CommandTimeout = 0;

                    // @SQLName carries the view's technical name, which the procedure receives
                    // alongside the caller's parameters.
                    DbParameter p = cmd.CreateParameter();
                    p.ParameterName = "@SQLName";
                    p.Value = obj.SQLName;
                    cmd.Parameters.Add(p);

                    foreach (var item in model.EQQParameters)
                    {
                        // An entry named TotalRows never reaches the procedure. Every other name
                        // gets an "@" prefix, so a parameter named Year is sent as @Year.
                        if (!item.ParameterName.Equals("TotalRows"))
                        {
                            DbParameter param = cmd.CreateParameter();
                            param.ParameterName = "@" + item.ParameterName;
                            param.Value = item.Value;
                            cmd.Parameters.Add(param);
                        }
                    }

                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken))
                    {
                        // The first result set holds the data rows. ToList reads all of them
                        // before the reader moves on, since a data reader only goes forward.
                        result.Data = ResultHelper.Read(reader, cancellationToken, formatDateTime: formatDateTime).ToList();
                        // The count is read from the second result set, so the procedure has to
                        // return the rows first and the total second.
                        reader.NextResult();
                        result.TotalItems = ResultHelper.ReadTotalItems(reader);
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Copies a view and its child rows under a new name, copies its function relations onto
        /// the new rows, and returns the new SQLViewId.
        /// </summary>
        private CloneCreatedViewViewModel CloneViewMySQL(CloneCreatedViewBindingModel model, string userId)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                var checkUser = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var checkDB = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // AsNoTracking yields a detached graph. Because of that, the Add further down
                // inserts the view and its included columns, conditions, join columns and tables
                // as new rows instead of updating the originals.
                var obj = context.tqqsqlviews.AsNoTracking()
                    .Include("tQQSQLViewColumns")
                    .Include("tQQSQLViewConditions")
                    .Include("tQQSQLViewJoinColumns")
                    .Include("tQQSQLViewTables")
                    .Where(s => s.SQLViewId == model.SQLViewId).FirstOrDefault();
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // Get original function relations before cloning
                var originalFunctionRelations = context.tqqsqlfunctionrelations
                    .Where(fr => fr.SQLViewId == model.SQLViewId)
                    .ToList();

                // The name has to be set first, because the technical name is built from the new
                // ViewName and the catalog. Swapping these two lines would build SQLName from the
                // old name.
                obj.ViewName = GetCloneViewName(obj.ViewName, obj.SQLName);
                obj.SQLName = GetTechnicalName(obj.ViewName, obj.SQLCatalog);

                // A clone whose tables, columns and conditions are all non-empty is saved as
                // AllSaved, otherwise as InProcess. If the matching status row is not found, the
                // copied StatusId is kept.
                if (obj.tqqsqlviewtables.Count > 0 && obj.tqqsqlviewcolumns.Count > 0 && obj.tqqsqlviewconditions.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var statusAllSaved = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (statusAllSaved != null)
                    {
                        obj.StatusId = statusAllSaved.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var statusInProcess = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (statusInProcess != null)
                    {
                        obj.StatusId = statusInProcess.StatusId;
                    }
                }
                context.tqqsqlviews.Add(obj);
                // This first save assigns database keys to the new view and its children, and the
                // relation cloning below needs those keys.
                context.SaveChanges();

                // Clone function relations
                if (originalFunctionRelations.Any())
                {
                    // After SaveChanges, obj.SQLViewId holds the key of the copy, not of the
                    // original.
                    int newViewId = obj.SQLViewId;
                    Utility.LogInformation($"CloneView: Starting to clone {originalFunctionRelations.Count} function relations for new ViewId: {newViewId} (original ViewId: {model.SQLViewId})");

                    // Create mapping dictionaries for old IDs to new IDs
                    var conditionMapping = new Dictionary<int, int>();
                    var columnMapping = new Dictionary<int, int>();

                    // Get original and cloned conditions/columns for mapping
                    var originalConditions = context.tqqsqlviewconditions
                        .Where(c => c.SQLViewId == model.SQLViewId)
                        .OrderBy(c => c.DateLastChanged)
                        .ToList();
                    // The cloned conditions keep the copied DateLastChanged values, so sorting
                    // both lists by that field lines each original up with its copy. For example,
                    // the second-oldest original condition maps to the second-oldest cloned one.
                    var clonedConditions = obj.tqqsqlviewconditions
                        .OrderBy(c => c.DateLastChanged)
                        .ToList();

                    // Map by index position
                    for (int i = 0; i < originalConditions.Count && i < clonedConditions.Count; i++)
                    {
                        conditionMapping[originalConditions[i].SQLViewConditionId] = clonedConditions[i].SQLViewConditionId;
                    }

                    var originalColumns = context.tqqsqlviewcolumns
                        .Where(c => c.SQLViewId == model.SQLViewId)
                        .OrderBy(c => c.SQLViewColumnId)
                        .ToList();
                    var clonedColumns = obj.tqqsqlviewcolumns
                        .OrderBy(c => c.SQLViewColumnId)
                        .ToList();

                    // Originals are only walked up to the number of clones. A column with a
                    // function is matched by NewColumnName and any other by ExcelColumn, and the
                    // first clone with that value wins. So an original column 12 with ExcelColumn
                    // B maps to the first cloned column showing B. An original with id 0 or no
                    // match stays unmapped.
                    for (int i = 0; i < originalColumns.Count && i < clonedColumns.Count; i++)
                    {
                        // Match by NewColumnName as primary identifier for function columns
                        if (originalColumns[i].HasFunction)
                        {
                            var matchingCloned = clonedColumns.FirstOrDefault(n => n.NewColumnName == originalColumns[i].NewColumnName);
                            if (originalColumns[i].SQLViewColumnId != 0 && matchingCloned != null)
                            {
                                columnMapping[originalColumns[i].SQLViewColumnId] = matchingCloned.SQLViewColumnId;
                            }
                        }
                        else
                        {
                            var matchingCloned = clonedColumns.FirstOrDefault(n => n.ExcelColumn == originalColumns[i].ExcelColumn);
                            if (originalColumns[i].SQLViewColumnId != 0 && matchingCloned != null)
                            {
                                columnMapping[originalColumns[i].SQLViewColumnId] = matchingCloned.SQLViewColumnId;
                            }
                        }
                    }

                    // Clone each function relation
                    foreach (var originalRel in originalFunctionRelations)
                    {
                        Utility.LogInformation($"CloneView: Processing function relation - FunctionId: {originalRel.FunctionId}, OriginalViewConditionId: {originalRel.SQLViewConditionId}, OriginalViewColumnId: {originalRel.SQLViewColumnId}");

                        // resultTree stays empty when ArgsJson is empty or has no Args, and it is
                        // serialized into the new relation in that empty state.
                        SQLViewFunctionArgNode resultTree = new SQLViewFunctionArgNode();
                        int? newViewConditionId = null;
                        if (originalRel.SQLViewConditionId.HasValue)
                        {
                            // An id with no mapping leaves the new reference null rather than
                            // pointing at a row of the original view.
                            if (conditionMapping.TryGetValue(originalRel.SQLViewConditionId.Value, out int condId))
                            {
                                newViewConditionId = condId;
                            }
                            Utility.LogInformation($"CloneView: Condition mapping - OriginalConditionId: {originalRel.SQLViewConditionId}, NewConditionId: {newViewConditionId}");
                        }

                        int? newViewColumnId = null;
                        if (originalRel.SQLViewColumnId.HasValue)
                        {
                            if (columnMapping.TryGetValue(originalRel.SQLViewColumnId.Value, out int newColId))
                            {
                                newViewColumnId = newColId;
                            }
                            Utility.LogInformation($"CloneView: Column mapping - OriginalColumnId: {originalRel.SQLViewColumnId}, NewColumnId: {newViewColumnId}");
                        }

                        // Clone ArgsJson, pointing table references to the cloned tables
                        if (!string.IsNullOrEmpty(originalRel.ArgsJson))
                        {
                            // The argument tree is rebuilt rather than copied so that its table
                            // references point to the tables of the new view.
                            SQLViewFunctionArgNode originalTree = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(originalRel.ArgsJson);
                            if (originalTree.Args != null)
                            {
                                resultTree.Name = originalTree.Name;
                                resultTree.SyntaxTemplate = originalTree.SyntaxTemplate;

                                foreach (var arg in originalTree.Args)
                                {
                                    // Only arguments with both a table id and a column id are
                                    // treated as column references. All others are copied as plain
                                    // parameters without table or column fields.
                                    if (arg.SQLViewTableId != 0 && arg.TableColumnID != 0)
                                    {
                                        // Find original table alias by SQLViewTableId
                                        var originalTable = context.tqqsqlviewtables
                                            .Where(vt => vt.SQLViewId == model.SQLViewId && arg.SQLViewTableId == vt.SQLViewTableId).FirstOrDefault();
                                        if (originalTable != null)
                                        {
                                            string originalTableAlias = originalTable.TableAlias;

                                            // Find cloned table by TableAlias in new view
                                            var clonedTable = context.tqqsqlviewtables
                                                .Where(vt => vt.SQLViewId == newViewId && originalTableAlias == vt.TableAlias).FirstOrDefault();
                                            // If the original table is not found, the argument is
                                            // left out of the clone. TableColumnID keeps its value
                                            // because it refers to a table column, not to a row
                                            // owned by the view.
                                            resultTree.Args.Add(new ParameterViewInfoFunction
                                            {
                                                SQLViewTableId = clonedTable.SQLViewTableId,
                                                TableColumnID = arg.TableColumnID, // Preserve column reference
                                                ColumnName = arg.ColumnName,
                                                TableAlias = arg.TableAlias,
                                                DataType = arg.DataType,
                                                ParameterName = arg.ParameterName,
                                                ParameterType = arg.ParameterType,
                                                ParameterOrder = arg.ParameterOrder,
                                                ConstantValue = arg.ConstantValue,
                                                IsRequired = arg.IsRequired
                                            });
                                        }
                                    }
                                    else
                                    {
                                        resultTree.Args.Add(new ParameterViewInfoFunction
                                        {
                                            ParameterName = arg.ParameterName,
                                            DataType = arg.DataType,
                                            ParameterType = arg.ParameterType,
                                            ParameterOrder = arg.ParameterOrder,
                                            ConstantValue = arg.ConstantValue,
                                            IsRequired = arg.IsRequired
                                        });
                                    }
                                }
                            }
                        }

                        // Create cloned function relation
                        var clonedRel = new tqqsqlfunctionrelation
                        {
                            FunctionId = originalRel.FunctionId,
                            SQLViewId = newViewId, // Link to new view
                            SQLViewConditionId = newViewConditionId,
                            SQLViewColumnId = newViewColumnId,
                            RelationType = originalRel.RelationType,
                            ArgsJson = JsonConvert.SerializeObject(resultTree),
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now,
                            CreatedBy = checkUser.UserName
                        };
                        // Each copy gets OrderIndex 1 whatever the original's value was, and
                        // CreatedBy comes from the checked user's UserName.
                        Utility.LogInformation($"CloneView: Creating cloned function relation - FunctionId: {clonedRel.FunctionId}, NewViewId: {newViewId}, NewConditionId: {newViewConditionId}, NewColumnId: {newViewColumnId}");
                        context.tqqsqlfunctionrelations.Add(clonedRel);
                    }
                    // Relations added in the loop are inserted together by this second save, which
                    // runs separately from the save that already stored the view.
                    context.SaveChanges();
                    Utility.LogInformation($"CloneView: Successfully saved {originalFunctionRelations.Count} function relations for new ViewId: {newViewId}");
                }
                else
                {
                    Utility.LogInformation($"CloneView: No function relations found for original ViewId: {model.SQLViewId}");
                }

                // The caller receives only the key of the new view, which it can then use to load
                // or test the clone.
                var r = new CloneCreatedViewViewModel();
                r.SQLViewId = obj.SQLViewId;
                return r;
            }
        }

        /// <summary>
        /// Sets a view's status to Void and reports whether the change was saved.
        /// </summary>
        private BooleanViewModel VoidViewMySQL(UpdateViewStatusBindingModel model, string userId)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                var checkUser = context.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
                if (checkUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }

                var checkDB = context.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                var objs = context.tqqsqlviews.Where(s => s.SQLViewId == model.SQLViewId);
                // Only the first row with the given id is used; the query is not run again later.
                var r = objs.FirstOrDefault();
                if (r == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The result starts as false and becomes true only when the save below affects
                // rows.
                var result = new BooleanViewModel(false);

                string sttStrProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
                var sttInProcess = context.tqqstatus.Where(a => a.StatusDescription == sttStrProcess).FirstOrDefault();

                // When no InProcess status row exists, the status check is skipped. The view is
                // then saved with only ChangedBy and DateLastChanged updated.
                if (sttInProcess != null)
                {
                    // Statuses are compared by numeric StatusId, so any status whose id is at or
                    // above InProcess's can be voided. For example, with InProcess at 2, a view at
                    // 3 becomes Void, while a view at 1 returns false without saving. If no Void
                    // status row is found, the status stays as it is.
                    if (r.StatusId >= sttInProcess.StatusId)
                    {
                        string sttStr = Utility.GetEnumDescription(Constants.Status.Void);
                        var stt = context.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                        if (stt != null)
                        {
                            r.StatusId = stt.StatusId;
                        }
                    }
                    else
                    {
                        result.IsSuccess = false;
                        return result;
                    }
                }

                r.ChangedBy = checkUser.UserName;
                r.DateLastChanged = DateTime.Now;
                // Marking the entry Modified makes SaveChanges write the view's columns, so
                // IsSuccess is true when at least one row is affected.
                context.tqqsqlviews.Attach(r);
                context.Entry(r).State = System.Data.Entity.EntityState.Modified;
                result.IsSuccess = context.SaveChanges() > 0;
                return result;
            }
        }
    }
}
