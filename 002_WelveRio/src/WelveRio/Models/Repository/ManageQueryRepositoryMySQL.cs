/*
 * Updates the selected columns of a saved MySQL query and returns the columns read back from the
 * database, together with the query's status. One private method does all the work in a single
 * context. It checks the user, database, functions and source view, then marks the query header as
 * modified. It replaces creator columns and their output parameters, then reconciles
 * function-relation rows, saving twice so that new column rows exist before their relations are
 * built. Finally it reloads the query with its child collections, maps and sorts the columns, and
 * copies function metadata from the request onto the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using System.Data.Entity.Core.Objects;
using AutoMapper;
using Newtonsoft.Json;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMySQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Throws a plain Exception when the user is locked or missing, the database is inactive, a
        /// function id is inactive, or the chosen view is not active. The header changes are saved
        /// only by the two SaveChanges calls inside the ValidateColumnList branch. If that check
        /// returns false, nothing tracked in this method is written before the context is disposed.
        /// </summary>
        private UpdateQueryColumnsListViewModel UpdateColumnListMySQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            // The context lives for the whole method and is disposed on return or throw. Every
            // Attach, Add and RemoveRange below is tracked by this one instance until SaveChanges.
            using (MySQLEQQueryEntities dbProd = _mySQLEQQDbContext.Create())
            {
                // Only accounts with LockoutEnabled false pass. Its UserName becomes ChangedBy on
                // the header.
                var user = dbProd.tqqaspnetusers.Where(s => s.Id == userId && s.LockoutEnabled == false).FirstOrDefault();
                if (user == null)
                {
                    throw new Exception("User Id is not found or inactive.");
                }
                var database = dbProd.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive == true).FirstOrDefault();
                if (database == null)
                {
                    throw new Exception("Database Id is not found or inactive.");
                }

                // ตรวจสอบ FunctionId ตั้งแต่ decorator ออกไป เพื่อให้อ่าน query เดิม และ save select list ลง db ได้โดยไม่ auto map FunctionId ลง DB
                // ถ้าตรวจสอบใน Properties FunctionId จะทำให้เมื่อเรียก Mapper.Map create entity tqqsqlexec โดย map selectlist เข้าไปด้วย จะ map FunctionId ลงระดับ tqqsqlcreatorcolumn
                // แล้ว save ลง db หลอก ๆ เป็นการแก้ไข query
                var functionIds = model.QuerySelectedColumnsList
                                      .Where(s => s.HasFunction == true && s.FunctionId > 0)
                                      .Select(s => s.FunctionId.Value)
                                      .Distinct()
                                      .ToList();
                // Skips the database round trip when no column has HasFunction set with a positive
                // FunctionId.
                if (functionIds.Any())
                {
                    // Fetches, in one query, which of the requested ids belong to active
                    // functions.
                    var activeFunctionIds = dbProd.tqqsqlfunctions
                                                  .Where(f => f.IsActive == true && functionIds.Contains(f.FunctionId))
                                                  .Select(f => f.FunctionId)
                                                  .ToHashSet();

                    // FirstOrDefault on an int list returns 0 when every id is active, and the ids
                    // are all positive, so 0 means "all valid". Example: functionIds [3, 7] and
                    // active {3} give invalidId 7, which throws.
                    int invalidId = functionIds.FirstOrDefault(id => !activeFunctionIds.Contains(id));

                    if (invalidId > 0)
                    {
                        throw new Exception(string.Format("{0} is not found.", "Function"));
                    }
                }

                // update tqqsqlexec - header
                var updatedObj = Mapper.Map<tqqsqlexec>(model);
                // The header entity is built from the request by AutoMapper, not loaded from the
                // database, so its values are the request's values.
                var tqqsqlexec = dbProd.tqqsqlexecs.Where(s => s.SQLExecId == updatedObj.SQLExecId);
                if (tqqsqlexec == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }
                // The view check runs only when FromObjectName matches a registered view's
                // SQLName. Its StatusId must equal the status whose description matches
                // Constants.Status.Active.
                var view = dbProd.tqqsqlviews.Where(a => a.SQLName.Equals(updatedObj.FromObjectName)).FirstOrDefault();
                if (view != null)
                {
                    string sttActiveStr = Utility.GetEnumDescription(Constants.Status.Active);
                    var sttDoNotCheckE = dbProd.tqqstatus.Where(a => a.StatusDescription.Equals(sttActiveStr)).FirstOrDefault();
                    // if sttDoNotCheckE == null ยังไม่ได้ seed ค่า จะ check ไม่ได้
                    if (sttDoNotCheckE != null)
                    {
                        if (view.StatusId != sttDoNotCheckE.StatusId)
                        {
                            throw new Exception("View To Use is not active.");
                        }
                    }
                }

                // A non-empty column list sets the AllSaved status, and an empty one sets
                // InProcess. If the matching status row is absent, StatusId keeps whatever the
                // mapper set.
                if (model.QuerySelectedColumnsList.Count > 0)
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
                    var stt = dbProd.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                else
                {
                    string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
                    var stt = dbProd.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
                    if (stt != null)
                    {
                        updatedObj.StatusId = stt.StatusId;
                    }
                }
                updatedObj.ChangedBy = user.UserName;
                updatedObj.DateLastChanged = DateTime.Now;
                // Attach plus Modified makes EF write every scalar property of the mapped header
                // on the next SaveChanges, not only the ones that changed.
                dbProd.tqqsqlexecs.Attach(updatedObj);
                dbProd.Entry(updatedObj).State = EntityState.Modified;


                // delete tqqsqlcreatorcolumn
                List<int> listUpdatedIDs = new List<int>();
                // Holds RelationIds of function relations matched to request columns. Relations of
                // this query that are linked to a column but not in this list are deleted after
                // the loop.
                List<int> listUpdatedFuncRelIDs = new List<int>();

                // A second lookup of the same user, this time without the lockout filter. Its
                // UserName stamps the created and changed fields of the column rows.
                var tqqaspnetuser = dbProd.tqqaspnetusers.Where(a => a.Id == userId).FirstOrDefault();

                // ต้อง Check Dupicate ที่นี่ เพราะ เรียก Mapper.Map ลง SaveChanges ไปแล้ว ถ้า Check หลัง SaveChange จะไม่ update เลย
                // Check ที่ Mapper.Map ก่อนได้ แต่ดูไม่ค่อย Make Sense เลยมา Check ต่อท้าย Select List Condition Where Sortby
                if (ValidateColumnList(model.QuerySelectedColumnsList))
                {
                    // A request item with a nonzero SQLExecId is an existing column, and its SeqNo
                    // is kept. New items arrive with SQLExecId 0.
                    for (int i = 0; i < model.QuerySelectedColumnsList.Count; i++)
                    {
                        if (model.QuerySelectedColumnsList[i].SQLExecId != 0)
                        {
                            listUpdatedIDs.Add(model.QuerySelectedColumnsList[i].SeqNo);
                        }
                    }

                    #region Add
                    // Stored columns of this query whose SeqNo is not kept are deleted. Example:
                    // stored SeqNo 1, 2 and 3, and a request holding 1, 3 and a new item, removes
                    // SeqNo 2.
                    var deleteSelectedColumnList = dbProd.tqqsqlcreatorcolumns.Where(s => s.SQLExecId == model.SQLExecId && !listUpdatedIDs.Contains(s.SeqNo)).ToList();

                    // tqqsqlcreatorparam.ParamType = CIROption.O เป็น output parameter function ให้ stored procedure ใน creator layer เอา output parameter มาทำเป็น columns
                    // ต้อง remove จาก tqqsqlcreatorparam, tqqsqlexecparam เพราะ remove จาก creatorcolumn แล้ว Executor ไม่รู้จัก seqno ของ CIROption = O
                    string outputStr = Utility.GetEnumDescription(Constants.ConditionType.Output);
                    // Parameters are matched by the removed column's NewColumnName against
                    // ColumnName, with ParamType equal to the Output description.
                    foreach (var column in deleteSelectedColumnList)
                    {
                        var tqqsqlparams = dbProd.tqqsqlcreatorparams.Where(s => s.SQLExecId == model.SQLExecId && column.NewColumnName.Equals(s.ColumnName) && s.ParamType.Equals(outputStr))
                                                                .ToList();
                        dbProd.tqqsqlcreatorparams.RemoveRange(tqqsqlparams);

                        var tqqsqlexecparam = dbProd.tqqsqlexecparams.Where(s => s.SQLExecId == model.SQLExecId && column.NewColumnName.Equals(s.ColumnName) && s.ParamType.Equals(outputStr))
                                                                            .ToList();
                        dbProd.tqqsqlexecparams.RemoveRange(tqqsqlexecparam);
                    }
                    dbProd.tqqsqlcreatorcolumns.RemoveRange(deleteSelectedColumnList);

                    // update tqqsqlcreatorcolumn
                    foreach (var item in model.QuerySelectedColumnsList)
                    {
                        // The mapped SQLExecId decides the branch: 0 means insert, anything else
                        // means overwrite the existing row.
                        var creatorColumn = Mapper.Map<tqqsqlcreatorcolumn>(item);
                        if (creatorColumn.SQLExecId == 0) // new
                        {
                            creatorColumn.SQLExecId = model.SQLExecId;
                            // Function columns are stored with an empty ColumnName.
                            creatorColumn.ColumnName = item.HasFunction ? string.Empty : item.ColumnName; // fixed, it is user input for function/Count, do not keep 2022/12/15
                            creatorColumn.DateLastChanged = DateTime.Now;
                            creatorColumn.DateCreated = DateTime.Now;
                            creatorColumn.CreatedBy = tqqaspnetuser.UserName;
                            creatorColumn.ChangedBy = tqqaspnetuser.UserName;
                            // CIROption defaults to C when the mapper left it null or empty.
                            creatorColumn.CIROption = string.IsNullOrEmpty(creatorColumn.CIROption) ? Constants.CIROption.C.ToString() : creatorColumn.CIROption;
                            dbProd.tqqsqlcreatorcolumns.Add(creatorColumn);
                        }
                        else // update tqqsqlcreatorcolumn
                        {
                            creatorColumn.DateLastChanged = DateTime.Now;
                            creatorColumn.ChangedBy = tqqaspnetuser.UserName;
                            // Existing rows are attached and fully overwritten with the mapped
                            // values. Fields such as CreatedBy keep only what the request carried.
                            dbProd.tqqsqlcreatorcolumns.Attach(creatorColumn);
                            dbProd.Entry(creatorColumn).State = EntityState.Modified;
                        }
                    }
                    // The first save persists new column rows, so the relation step can look them
                    // up by NewColumnName and read their SeqNo.
                    dbProd.SaveChanges();
                    #endregion

                    #region Func
                    foreach (var item in model.QuerySelectedColumnsList)
                    {
                        // A new column with a function gets a new relation pointing at the row
                        // just saved. Its RelationId is not yet in the database, so the cleanup
                        // query below does not see it.
                        if (item.HasFunction && item.SQLExecId == 0)
                        {
                            // The lookup is by name within the query. If the row is not found,
                            // SQLExecId and QueryColumnId on the relation are left null.
                            var creatorColumn = dbProd.tqqsqlcreatorcolumns.FirstOrDefault(c => c.SQLExecId == model.SQLExecId && item.NewColumnName == c.NewColumnName);

                            var funcArg = CreateSQLFunctionArg(new SQLQueryFunctionArgBindingModel
                            {
                                FunctionId = item.FunctionId,
                                FunctionParamInfos = item.FunctionParamInfos
                            });

                            var tqqsqlfunctionrelation = new tqqsqlfunctionrelation()
                            {
                                FunctionId = item.FunctionId.Value,
                                SQLExecId = creatorColumn?.SQLExecId,
                                QueryColumnId = creatorColumn?.SeqNo,
                                RelationType = "CALLS",
                                ArgsJson = funcArg != null ? JsonConvert.SerializeObject(funcArg): null,
                                OrderIndex = 1,
                                CreatedDate = DateTime.Now
                            };
                            dbProd.tqqsqlfunctionrelations.Add(tqqsqlfunctionrelation);
                        }
                        else
                        {
                            // For any other item, an existing relation is matched by function,
                            // query and SeqNo. Its id is recorded so the cleanup keeps it.
                            var tqqsqlfunctionrelation = dbProd.tqqsqlfunctionrelations.FirstOrDefault(s => s.FunctionId == item.FunctionId && s.SQLExecId == model.SQLExecId && s.QueryColumnId == item.SeqNo);
                            if (tqqsqlfunctionrelation != null)
                                listUpdatedFuncRelIDs.Add(tqqsqlfunctionrelation.RelationId);

                            var funcArg = CreateSQLFunctionArg(new SQLQueryFunctionArgBindingModel
                            {
                                FunctionId = item.FunctionId,
                                FunctionParamInfos = item.FunctionParamInfos
                            });

                            // When CreateSQLFunctionArg returns null, nothing is written. A
                            // matched relation is still kept unchanged because its id was already
                            // recorded.
                            if (funcArg != null)
                            {
                                if (tqqsqlfunctionrelation != null)
                                {
                                    tqqsqlfunctionrelation.FunctionId = item.FunctionId.Value;
                                    tqqsqlfunctionrelation.SQLExecId = item.SQLExecId;
                                    tqqsqlfunctionrelation.QueryColumnId = item.SeqNo;
                                    tqqsqlfunctionrelation.RelationType = "CALLS";
                                    tqqsqlfunctionrelation.ArgsJson = funcArg != null ? JsonConvert.SerializeObject(funcArg) : null;
                                    tqqsqlfunctionrelation.OrderIndex = 1;
                                } else
                                {
                                    var tqqsqlfunctionrelationE = new tqqsqlfunctionrelation()
                                    {
                                        FunctionId = item.FunctionId.Value,
                                        SQLExecId = item.SQLExecId,
                                        QueryColumnId = item.SeqNo,
                                        RelationType = "CALLS",
                                        ArgsJson = funcArg != null ? JsonConvert.SerializeObject(funcArg) : null,
                                        OrderIndex = 1,
                                        CreatedDate = DateTime.Now
                                    };
                                    dbProd.tqqsqlfunctionrelations.Add(tqqsqlfunctionrelationE);
                                }
                            }
                        }
                    }

                    // Runs against the database, so only saved relations are candidates. Relations
                    // with a null QueryColumnId are never removed here.
                    var deleteSelectedFuncRelationList = dbProd.tqqsqlfunctionrelations.Where(s => s.SQLExecId == model.SQLExecId && s.QueryColumnId != null && !listUpdatedFuncRelIDs.Contains(s.RelationId)).ToList();
                    dbProd.tqqsqlfunctionrelations.RemoveRange(deleteSelectedFuncRelationList);

                    // The second save commits the new or updated relations and the removals.
                    dbProd.SaveChanges(); 
                    #endregion
                }

                // ... ใส่ Include(...) ตั้งแต่ QueryBuilder Create พอ ก็ GetQueryById หรือ Update ไม่ต้อง Query แยกหลาย tables
                var tqqsqlexecE = dbProd.tqqsqlexecs.Include("tqqsqlcreatorcolumns")
                                                    .Include("tqqsqlcreatorparams")
                                                    .Include("tqqsqlcreatorsortbies")
                                                    .Include("tqqsqlcreatorstaticwheres")
                                                    .Include("tqqsqlexecparams")
                                                    .Where(s => s.SQLExecId == model.SQLExecId)
                                                    .FirstOrDefault();
                // The query is reloaded with its child collections so the result reflects what was
                // saved, not the request.
                if (tqqsqlexecE == null)
                {
                    throw new Exception(string.Format("{0} is not found.", "Query"));
                }

                // call mapper explicilty
                var tqqsqlexecViewModel = Mapper.Map<GetCreatedQueryDetailViewModel>(tqqsqlexecE);
                // Sorts the way spreadsheet columns are ordered: shorter ExcelColumn values first,
                // then ordinal text. Example: "B", "AA", "C" become B, C, AA.
                tqqsqlexecViewModel.QuerySelectedColumnsList = tqqsqlexecViewModel
                                                                .QuerySelectedColumnsList
                                                                .OrderBy(p => p.ExcelColumn.Length)
                                                                .ThenBy(p => p.ExcelColumn, StringComparer.Ordinal)
                                                                .ToList();



                // Each condition's label is looked up with its own query. Conditions with no
                // matching type keep the label the mapper gave.
                foreach (var item in tqqsqlexecViewModel.QueryConditionsList)
                {
                    var conType = dbProd.tqqconditiontypes
                                        .Where(a => a.ConditionTypeDesc.Equals(item.ConditionType))
                                        .FirstOrDefault();
                    if (conType != null)
                    {
                        item.ConditionTypeLabel = conType.Label;
                    }
                }

                // FunctionCategoryIds and FunctionParamInfos are not reloaded from the database.
                // They are copied from the request onto the result column with the same
                // NewColumnName.
                foreach (var item in model.QuerySelectedColumnsList.Where(c => c.HasFunction == true))
                {
                    var SQLExecColumn = tqqsqlexecViewModel.QuerySelectedColumnsList.FirstOrDefault(c => c.NewColumnName == item.NewColumnName);
                    SQLExecColumn.FunctionCategoryIds = item.FunctionCategoryIds;
                    SQLExecColumn.FunctionParamInfos = item.FunctionParamInfos;


                }

                // The status text comes from the reloaded header's tqqstatu navigation, so it
                // shows the status saved above.
                var updateQueryColumnsListViewModel = new UpdateQueryColumnsListViewModel()
                {
                    QuerySelectedColumnsList = tqqsqlexecViewModel.QuerySelectedColumnsList,
                    QueryStatus = tqqsqlexecE.tqqstatu.StatusDescription
                };

                return updateQueryColumnsListViewModel;
            }
        }
    }
}
