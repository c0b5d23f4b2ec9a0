/*
 * Runs a saved SQL view against PostgreSQL and clones a saved view definition. Both methods first
 * check that the user exists with lockout disabled and that the database record is active. They
 * then load the view with its columns, conditions, join columns and tables, and throw a plain
 * Exception if any lookup fails. The test path passes the view's SQL name and the caller's
 * parameters to a database function and turns its JSON output into rows and a total count. The
 * clone path adds a detached copy of the view under a new name and saves it to get new ids, then
 * copies its function relations with condition, column and table ids remapped to the copy.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryPostgreSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Returns one page of the view's output for preview. Only the reader call observes the
        /// cancellation token; the entity lookups before it run synchronously.
        /// </summary>
        private async Task<ViewResultViewModel> GetTestViewResultPostgreSQL(TestViewBindingModel model, string userId, CancellationToken cancellationToken, string formatDateTime = null)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                // A user counts as active only when LockoutEnabled is false, not when a lockout
                // end date has passed.
                var checkUser = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (checkUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var checkDB = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // The view graph is only read here; only ViewName and SQLName are used from it
                // below.
                var obj = context.tQQSQLViews.Include(x => x.tQQSQLViewColumns)
                    .Include(v => v.tQQSQLViewConditions)
                    .Include(v => v.tQQSQLViewJoinColumns)
                    .Include(v => v.tQQSQLViewTables).FirstOrDefault(s => s.SQLViewId == model.Id);
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }

                // The command is built on the context's own connection, so it must be opened
                // explicitly before it can run raw SQL outside Entity Framework.
                using (var cmd = context.Database.Connection.CreateCommand())
                {
                    var result = new ViewResultViewModel();
                    result.ViewName = obj.ViewName;

                    context.Database.Connection.Open();

                    // Only @SQLName is bound explicitly; @RowIndex and @RowSize must arrive
                    // through EQQParameters under the names RowIndex and RowSize, because each
                    // name is prefixed with "@" below.
                    cmd.CommandText = "SELECT * FROM public.\"fQQTestView\"(@SQLName, @RowIndex, @RowSize)";
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = 0;

                    var p = cmd.CreateParameter();
                    p.ParameterName = "@SQLName";
                    p.Value = obj.SQLName;
                    cmd.Parameters.Add(p);
                    // Each caller parameter is forwarded with an "@" prefix, so a parameter named
                    // RowSize with value 50 becomes @RowSize = 50. TotalRows is skipped because
                    // the function reports the count itself.
                    foreach (var pa in model.EQQParameters)
                    {
                        if (!pa.ParameterName.Equals("TotalRows"))
                        {
                            var param = cmd.CreateParameter();
                            param.ParameterName = "@" + pa.ParameterName;
                            param.Value = pa.Value;
                            cmd.Parameters.Add(param);
                        }
                    }
                    // If the function returns no rows, the result carries only ViewName, and Data
                    // and TotalItems keep their defaults.
                    using (var reader = await cmd.ExecuteReaderAsync(cancellationToken))
                    {
                        // Each row overwrites Data and TotalItems, so when several rows come back
                        // the last one wins.
                        while (reader.Read())
                        {
                            // The first column holds JSON text such as
                            // {"Result":[{"a":1},{"a":2}],"Count":120}. That example yields two
                            // dictionaries in Data and TotalItems 120, a total that is independent
                            // of the page size.
                            string jsonResult = reader.GetString(0);
                            JObject jsonObj = JObject.Parse(jsonResult);
                            // A missing or null Result becomes an empty list. A Result that is
                            // present but not an array makes the cast throw.
                            JArray resultArray = (jsonObj["Result"] != null && jsonObj["Result"].Type != JTokenType.Null) ? (JArray)jsonObj["Result"] : new JArray();
                            int resultCount = (jsonObj["Count"] != null && jsonObj["Count"].Type != JTokenType.Null) ? jsonObj["Count"].ToObject<int>() : 0;
                            result.Data = resultArray.ToObject<List<Dictionary<string, dynamic>>>();
                            result.TotalItems = resultCount;
                        }
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Copies a view and its function relations within one context. The new view is saved
        /// before the relations are created because they need its generated id.
        /// </summary>
        private CloneCreatedViewViewModel CloneViewPostgreSQL(CloneCreatedViewBindingModel model, string userId)
        {
            using (var context = _postgreSQLEQQDbContext.Create())
            {
                var checkUser = context.tQQAspNetUsers.FirstOrDefault(s => s.Id == userId && !s.LockoutEnabled);
                if (checkUser == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var checkDB = context.tQQDatabases.FirstOrDefault(s => s.DatabaseId == model.DatabaseId && s.IsActive);
                if (checkDB == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }
                // AsNoTracking leaves the loaded graph detached, so adding it later inserts the
                // view and its included children as new entities instead of updating the source
                // rows.
                var obj = context.tQQSQLViews.Include(x => x.tQQSQLViewColumns).AsNoTracking()
                    .Include(v => v.tQQSQLViewConditions)
                    .Include(v => v.tQQSQLViewJoinColumns)
                    .Include(v => v.tQQSQLViewTables).FirstOrDefault(s => s.SQLViewId == model.SQLViewId);
                if (obj == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "View"));
                }
                
                // Get function relations before modifying the view
                var originalFunctionRelations = context.tQQSQLFunctionRelations
                    .Where(fr => fr.SQLViewId == model.SQLViewId)
                    .ToList();
                
                // GetCloneViewName receives the original SQLName before it is overwritten. The
                // technical name is then derived from the new display name, so these two lines
                // must stay in this order.
                obj.ViewName = GetCloneViewName(obj.ViewName, obj.SQLName);
                obj.SQLName = GetTechnicalName(obj.ViewName, obj.SQLCatalog);

                // The copy is marked AllSaved only when it has at least one table, column and
                // condition. Join columns are not considered. If the matching status row is
                // missing, the StatusId copied from the original stays.
                if (obj.tQQSQLViewTables.Count > 0 && obj.tQQSQLViewColumns.Count > 0
                               && obj.tQQSQLViewConditions.Count > 0)
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var status = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (status != null)
                    {
                        obj.StatusId = status.StatusId;
                    }

                }
                else
                {
                    var sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var status = context.tQQStatuses.FirstOrDefault(a => a.StatusDescription == sttStr);
                    if (status != null)
                    {
                        obj.StatusId = status.StatusId;
                    }
                }

                // Saving here assigns the new SQLViewId and the new child ids that the mapping
                // below depends on.
                context.tQQSQLViews.Add(obj);
                context.SaveChanges();
                
                // Clone SQLViewFunctionRelation records after creating the new view
                if (originalFunctionRelations.Any())
                {
                    // newViewId is the id generated by the save above, not the source view's id.
                    var newViewId = obj.SQLViewId;
                    Utility.LogInformation($"CloneView: Starting to clone {originalFunctionRelations.Count} function relations for new ViewId: {newViewId} (original ViewId: {model.SQLViewId})");
                    
                    // Create mapping dictionaries to track ID changes
                    var conditionIdMapping = new Dictionary<int, int>();
                    var columnIdMapping = new Dictionary<int, int>();
                    
                    // Build condition mapping by order (assuming same order in conditions and columns)
                    var originalConditions = context.tQQSQLViewConditions
                        .Where(c => c.SQLViewId == model.SQLViewId)
                        .OrderBy(c => c.DateLastChanged)
                        .ToList();
                    // The cloned conditions carry the DateLastChanged values copied from the
                    // originals, so sorting both lists the same way pairs each original with its
                    // copy by position.
                    var newConditions = obj.tQQSQLViewConditions
                        .OrderBy(c => c.DateLastChanged)
                        .ToList();
                    
                    // Pairing stops at the shorter list. Conditions without a partner get no
                    // mapping, and relations that point to them end up with a null condition id.
                    for (int i = 0; i < originalConditions.Count && i < newConditions.Count; i++)
                    {
                        conditionIdMapping[originalConditions[i].SQLViewConditionId] = newConditions[i].SQLViewConditionId;
                    }
                    
                    // Build column mapping by order (assuming same order in columns)
                    var originalColumns = context.tQQSQLViewColumns
                        .Where(c => c.SQLViewId == model.SQLViewId)
                        .OrderBy(c => c.SQLViewColumnId)
                        .ToList();
                    // The new columns only serve as a search pool. The match below is by name, not
                    // by position.
                    var newColumns = obj.tQQSQLViewColumns
                        .OrderBy(c => c.SQLViewColumnId)
                        .ToList();
                    
                    // Function columns are matched by NewColumnName and regular columns by
                    // ExcelColumn. FirstOrDefault takes the first hit, so duplicate names all map
                    // to the same new column.
                    for (int i = 0; i < originalColumns.Count && i < newColumns.Count; i++)
                    {
                        if (originalColumns[i].HasFunction)
                        {
                            // Column name mapping for function columns
                            var mappedColumn = newColumns.FirstOrDefault(n => n.NewColumnName == originalColumns[i].NewColumnName);
                            // An original id of 0 is never mapped, so relations that reference it
                            // keep a null column id.
                            if (originalColumns[i].SQLViewColumnId != 0 && mappedColumn != null)
                            {
                                columnIdMapping[originalColumns[i].SQLViewColumnId] = mappedColumn.SQLViewColumnId;
                            }
                        }
                        else
                        {
                            // Excel column mapping for regular columns
                            var mappedColumn = newColumns.FirstOrDefault(n => n.ExcelColumn == originalColumns[i].ExcelColumn);
                            if (originalColumns[i].SQLViewColumnId != 0 && mappedColumn != null)
                            {
                                columnIdMapping[originalColumns[i].SQLViewColumnId] = mappedColumn.SQLViewColumnId;
                            }
                        }
                    }
                    
                    // Clone each function relation
                    foreach (var originalFunctionRel in originalFunctionRelations)
                    {
                        Utility.LogInformation($"CloneView: Processing function relation - FunctionId: {originalFunctionRel.FunctionId}, OriginalViewConditionId: {originalFunctionRel.SQLViewConditionId}, OriginalViewColumnId: {originalFunctionRel.SQLViewColumnId}");
                        
                        // A fresh node is always serialized. When ArgsJson is empty or holds no
                        // Args, the clone stores a node without name, template or arguments.
                        var updatedArgsNode = new SQLViewFunctionArgNode();

                        // This stays null when the original relation had no condition or its
                        // condition was not mapped.
                        int? newSqlViewConditionId = null;
                        if (originalFunctionRel.SQLViewConditionId.HasValue)
                        {
                            if (conditionIdMapping.TryGetValue(originalFunctionRel.SQLViewConditionId.Value, out int mappedConditionId))
                            {
                                newSqlViewConditionId = mappedConditionId;
                            }
                            Utility.LogInformation($"CloneView: Condition mapping - OriginalConditionId: {originalFunctionRel.SQLViewConditionId}, NewConditionId: {newSqlViewConditionId}");
                        }

                        int? newSqlViewColumnId = null;
                        if (originalFunctionRel.SQLViewColumnId.HasValue)
                        {
                            if (columnIdMapping.TryGetValue(originalFunctionRel.SQLViewColumnId.Value, out int mappedColumnId))
                            {
                                newSqlViewColumnId = mappedColumnId;
                            }
                            Utility.LogInformation($"CloneView: Column mapping - OriginalColumnId: {originalFunctionRel.SQLViewColumnId}, NewColumnId: {newSqlViewColumnId}");
                        }

                        // The original ArgsJson is rebuilt rather than copied, because table ids
                        // inside it refer to the source view.
                        if (!string.IsNullOrEmpty(originalFunctionRel.ArgsJson))
                        {
                            var deserializedArgsNode = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(originalFunctionRel.ArgsJson);

                            if (deserializedArgsNode.Args != null)
                            {
                                updatedArgsNode.Name = deserializedArgsNode.Name;
                                updatedArgsNode.SyntaxTemplate = deserializedArgsNode.SyntaxTemplate;

                                foreach (var arg in deserializedArgsNode.Args)
                                {
                                    // Arguments bound to a table column need their view-table id
                                    // remapped. TableColumnID is kept as is because it refers to
                                    // the underlying table column.
                                    if (arg.SQLViewTableId != 0 && arg.TableColumnID != 0)
                                    {
                                        // The original table is looked up by its id inside the
                                        // source view, then its alias is used to find the matching
                                        // table of the new view. For example, a table with id 10
                                        // and alias t1 maps to the new view's t1 table, say id 57,
                                        // and the argument gets 57.
                                        var parameterTable = context.tQQSQLViewTables.FirstOrDefault(vt => vt.SQLViewId == model.SQLViewId && arg.SQLViewTableId == vt.SQLViewTableId);
                                        // If the original table cannot be found, the argument is
                                        // left out of the cloned node.
                                        if (parameterTable != null)
                                        {
                                            var originalTableAlias = parameterTable.TableAlias;
                                            var newParameterTable = context.tQQSQLViewTables
                                                                    .FirstOrDefault(vt => vt.SQLViewId == newViewId && originalTableAlias == vt.TableAlias);

                                            updatedArgsNode.Args.Add(new ParameterViewInfoFunction()
                                            {
                                                SQLViewTableId = newParameterTable.SQLViewTableId,
                                                TableColumnID = arg.TableColumnID,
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
                                        // Arguments not bound to a table keep only their parameter
                                        // fields. ColumnName, TableAlias and table ids are not
                                        // carried over.
                                        updatedArgsNode.Args.Add(new ParameterViewInfoFunction()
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

                        // Every cloned relation gets OrderIndex 1 and the local time as
                        // CreatedDate, and it is attributed to the user who ran the clone.
                        var clonedFunctionRel = new tQQSQLFunctionRelation
                        {
                            FunctionId = originalFunctionRel.FunctionId,
                            SQLViewId = newViewId,
                            SQLViewConditionId = newSqlViewConditionId,
                            SQLViewColumnId = newSqlViewColumnId,
                            RelationType = originalFunctionRel.RelationType,
                            ArgsJson = JsonConvert.SerializeObject(updatedArgsNode),
                            OrderIndex = 1,
                            CreatedDate = DateTime.Now,
                            CreatedBy = checkUser.UserName
                        };
                        
                        Utility.LogInformation($"CloneView: Creating cloned function relation - FunctionId: {clonedFunctionRel.FunctionId}, NewViewId: {newViewId}, NewConditionId: {newSqlViewConditionId}, NewColumnId: {newSqlViewColumnId}");
                        
                        context.tQQSQLFunctionRelations.Add(clonedFunctionRel);
                    }
                    
                    // All cloned relations are saved in a single call. A failure here still leaves
                    // the view saved by the earlier call.
                    context.SaveChanges();
                    Utility.LogInformation($"CloneView: Successfully saved {originalFunctionRelations.Count} function relations for new ViewId: {newViewId}");
                }
                else
                {
                    Utility.LogInformation($"CloneView: No function relations found for original ViewId: {model.SQLViewId}");
                }
                
                // Only the new view's id is returned; the caller must reload it for any other
                // details.
                return new CloneCreatedViewViewModel()
                {
                    SQLViewId = obj.SQLViewId
                };
            }
        }                

    }
}
