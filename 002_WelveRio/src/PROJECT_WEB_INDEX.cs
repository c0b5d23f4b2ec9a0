/*
 * Copies, voids and inactivates saved queries in a MySQL-backed store through Entity Framework,
 * each method opening its own context from _mySQLEQQDbContext and disposing it on return. Every
 * method first requires a user row that is not locked out and an active database row, throwing
 * otherwise, then loads the query by SQLExecId. Cloning inserts a detached copy of the query with
 * its included child rows, then rebuilds its function relations to point at the copied rows.
 * Voiding and inactivating change StatusId by looking up status rows through their enum
 * description text and report whether SaveChanges wrote anything.
 */
using System;
using System.Data.Entity;
using System.Linq;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.MySQLContext;
using Newtonsoft.Json;

namespace WelveRio.Models.Repository
{
	public partial class ManageQueryRepositoryMySQL : ManageQueryRepositoryBase
	{
		/// <summary>
		/// Copy query and its all associated: column list, selection criteria, parameters, functions
		/// </summary>
		/// <param name="model"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		private CloneCreatedQueryViewModel CloneQueryMySQL(CloneCreatedQueryBindingModel model, string userId)
		{
			using (var entities = _mySQLEQQDbContext.Create())
			{
				// Locked-out users are rejected the same as unknown ones; the matched row also
				// supplies the UserName stamped on rows written below.
				var userIdCheck = entities.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
				if (userIdCheck == null)
					throw new Exception("User Id is not found or inactive.");

				var databaseIdCheck = entities.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
				if (databaseIdCheck == null)
					throw new Exception("Database Id is not found or inactive.");

				// AsNoTracking leaves the query and its five included collections detached, so the
				// Add below marks the whole graph as new and inserts copies instead of updating
				// the source rows.
				var query = entities.tqqsqlexecs.AsNoTracking()
					.Include("tqqsqlcreatorcolumns")
					.Include("tqqsqlcreatorparams")
					.Include("tqqsqlcreatorsortbies")
					.Include("tqqsqlcreatorstaticwheres")
					.Include("tqqsqlexecparams")
					.Where(s => s.SQLExecId == model.SQLExecId).FirstOrDefault();
				if (query == null)
					throw new Exception(string.Format("{0} is not found.", "View"));
				// Relations are read for the source id before any insert, so the loop below only
				// ever iterates the original relations.
				var functionrelation = entities.tqqsqlfunctionrelations.Where(fr => fr.SQLExecId == model.SQLExecId).ToList();
				///generate query name
				query.SQLName = this.GetCloneQueryName(query.SQLName, query.ProcName);
				///generate technical name
				query.ProcName = this.GetTechnicalName(query.SQLName, query.SQLCatalog);

				///Check steps if all completed --> Saved
				if (query.tqqsqlcreatorcolumns.Count > 0 && query.tqqsqlcreatorstaticwheres.Count > 0
					&& query.tqqsqlcreatorparams.Count > 0 && query.tqqsqlcreatorsortbies.Count > 0 && !string.IsNullOrEmpty(query.Epilogue))
				{
					// A clone gets AllSaved only when columns, static conditions, params and sort
					// rows all exist and Epilogue is non-empty; exec params are not checked. In
					// either branch a missing status row leaves the source's StatusId on the copy.
					string sttStr = Utility.GetEnumDescription(Constants.Status.AllSaved);
					var stt = entities.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
					if (stt != null)
						query.StatusId = stt.StatusId;
				}
				else //--> InProcess
				{
					string sttStr = Utility.GetEnumDescription(Constants.Status.InProcess);
					var stt = entities.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
					if (stt != null)
						query.StatusId = stt.StatusId;
				}

				// After this SaveChanges, query.SQLExecId is read as the new execution id, so the
				// function block must run after it; the cloned query is already saved before any
				// relation is written.
				entities.tqqsqlexecs.Add(query);
				entities.SaveChanges();

				#region Function
				if (functionrelation.Any())// contains functions also
				{
					int newExecId = query.SQLExecId;
					foreach (var originalFunctionRelation in functionrelation)
					{
						var funcArgs = new SQLQueryFunctionArgNode();

						int? queryConditionId_new = null;
						if (originalFunctionRelation.SQLQueryConditionId.HasValue)
						{
							// The source condition is read from the database by its stored
							// CreatorSeq, then its copy is found in the in-memory cloned
							// collection by matching FunctionId, the new exec id, ConditionType,
							// FromValue and ToValue. A relation pointing at CreatorSeq 3 thus gets
							// the CreatorSeq of the copied row with equal values, or null when
							// none matches.
							var originalQueryCondition = entities.tqqsqlcreatorstaticwheres.FirstOrDefault(v => v.FunctionId == originalFunctionRelation.FunctionId && v.SQLExecId == originalFunctionRelation.SQLExecId && v.CreatorSeq == originalFunctionRelation.SQLQueryConditionId);
							queryConditionId_new = query.tqqsqlcreatorstaticwheres.FirstOrDefault(nc =>
							nc.FunctionId == originalFunctionRelation.FunctionId && nc.SQLExecId == newExecId
							&& nc.ConditionType == originalQueryCondition.ConditionType
							&& nc.FromValue == originalQueryCondition.FromValue
							&& nc.ToValue == originalQueryCondition.ToValue)?.CreatorSeq;
						}

						int? queryColumnId_new = null;
						if (originalFunctionRelation.QueryColumnId.HasValue)
						{
							// Columns are mapped the same way, matching the copied column by
							// FunctionId, new exec id and ExcelColumn and taking its SeqNo.
							var originalQueryColumn = entities.tqqsqlcreatorcolumns.FirstOrDefault(v => v.FunctionId == originalFunctionRelation.FunctionId && v.SQLExecId == originalFunctionRelation.SQLExecId && v.SeqNo == originalFunctionRelation.QueryColumnId);
							queryColumnId_new = query.tqqsqlcreatorcolumns.FirstOrDefault(nc =>
							nc.FunctionId == originalFunctionRelation.FunctionId
							&& nc.SQLExecId == newExecId
							&& nc.ExcelColumn == originalQueryColumn.ExcelColumn)?.SeqNo;
						}


						// When ArgsJson is empty or its Args is null, the new relation stores
						// funcArgs serialized as constructed, with no Name or SyntaxTemplate taken
						// from the source.
						if (!string.IsNullOrEmpty(originalFunctionRelation.ArgsJson))
						{
							var sqlViewFunctionArgNode = JsonConvert.DeserializeObject<SQLViewFunctionArgNode>(originalFunctionRelation.ArgsJson);
							if (sqlViewFunctionArgNode.Args != null)
							{
								funcArgs.Name = sqlViewFunctionArgNode.Name;
								funcArgs.SyntaxTemplate = sqlViewFunctionArgNode.SyntaxTemplate;
								// Each argument is copied field by field into a
								// ParameterQueryInfoFunction, converting the stored view-function
								// node into the query-function node serialized below.
								foreach (var arg in sqlViewFunctionArgNode.Args)
								{
									funcArgs.Args.Add(new ParameterQueryInfoFunction
									{
										ColumnName = arg.ColumnName,
										DataType = arg.DataType,
										ParameterName = arg.ParameterName,
										ParameterType = arg.ParameterType,
										ParameterOrder = arg.ParameterOrder,
										ConstantValue = arg.ConstantValue,
										IsRequired = arg.IsRequired
									});
								}
							}
						}

						// OrderIndex is set to 1 and CreatedDate to local time for each cloned
						// relation instead of being copied from the source.
						tqqsqlfunctionrelation funcRel = new tqqsqlfunctionrelation()
						{
							FunctionId = originalFunctionRelation.FunctionId,
							SQLExecId = newExecId,
							SQLQueryConditionId = queryConditionId_new,
							QueryColumnId = queryColumnId_new,
							RelationType = originalFunctionRelation.RelationType,
							ArgsJson = JsonConvert.SerializeObject(funcArgs),
							OrderIndex = 1,
							CreatedDate = DateTime.Now,
							CreatedBy = userIdCheck.UserName
						};

						entities.tqqsqlfunctionrelations.Add(funcRel);
					}
					// One SaveChanges writes all new relations together.
					entities.SaveChanges();
				}
				#endregion

				// The caller receives only the id of the inserted copy.
				var viewModel = new CloneCreatedQueryViewModel() { SQLExecId = query.SQLExecId };
				return viewModel;
			}
		}

		/// <summary>
		/// Void a procedure by Execution Id
		/// </summary>
		/// <param name="model"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		private BooleanViewModel VoidQueryMySQL(UpdateQueryStatusBindingModel model, string userId)
		{
			using (MySQLEQQueryEntities entities = _mySQLEQQDbContext.Create())
			{
				var userIdCheck = entities.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
				if (userIdCheck == null)
					throw new Exception("User Id is not found or inactive.");

				var databaseIdCheck = entities.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
				if (databaseIdCheck == null)
					throw new Exception("Database Id is not found or inactive.");

				var query = entities.tqqsqlexecs.Where(s => s.SQLExecId == model.SQLExecId);

				// The entity is loaded tracked, so the status and audit fields changed below are
				// picked up by SaveChanges.
				var sql = query.FirstOrDefault();
				if (sql == null)
					throw new Exception(string.Format("{0} is not found.", "Query"));
				var viewModel = new BooleanViewModel(false);
				///update status Void
				/// Validate Query Status
				string sttStrProcess = Utility.GetEnumDescription(Constants.Status.InProcess);
				// The check compares numeric StatusId values, so it depends on the order of ids in
				// the status table: with InProcess at 2, a query at 1 is refused and one at 3 is
				// voided.
				var sttProcess = entities.tqqstatus.Where(a => a.StatusDescription == sttStrProcess).FirstOrDefault();
				// Without an InProcess row the check is skipped, the status stays as is and only
				// ChangedBy and DateLastChanged are saved.
				if (sttProcess != null)/// Status exists
				{
					///Void: only those which are in Process or a later status
					if (sql.StatusId >= sttProcess.StatusId)
					{
						string sttStr = Utility.GetEnumDescription(Constants.Status.Void);
						var stt = entities.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
						if (stt != null)
							sql.StatusId = stt.StatusId;
					}
					else
					{
						// A refused query returns false without saving anything.
						viewModel.IsSuccess = false;
						return viewModel;
					}
				}
				sql.ChangedBy = userIdCheck.UserName;
				sql.DateLastChanged = DateTime.Now;
				entities.tqqsqlexecs.Attach(sql);
				// Setting Modified marks every property as changed, so the whole row is written;
				// IsSuccess is true when at least one row was written, which also holds when the
				// Void status row is missing and only the audit fields change.
				entities.Entry(sql).State = System.Data.Entity.EntityState.Modified;
				viewModel.IsSuccess = entities.SaveChanges() > 0;

				return viewModel;
			}
		}

		/// <summary>
		/// Temporarily disable a query by Execution Id
		/// </summary>
		/// <param name="model"></param>
		/// <param name="userId"></param>
		/// <returns></returns>
		private BooleanViewModel InactivateQueryMySQL(UpdateQueryStatusBindingModel model, string userId)
		{
			using (MySQLEQQueryEntities entities = _mySQLEQQDbContext.Create())
			{
				var userIdCheck = entities.tqqaspnetusers.Where(s => s.Id == userId && !s.LockoutEnabled).FirstOrDefault();
				if (userIdCheck == null)
					throw new Exception("User Id is not found or inactive.");

				var databaseIdCheck = entities.tqqdatabases.Where(s => s.DatabaseId == model.DatabaseId && s.IsActive).FirstOrDefault();
				if (databaseIdCheck == null)
					throw new Exception("Database Id is not found or inactive.");

				var procedure = entities.tqqsqlexecs.Where(s => s.SQLExecId == model.SQLExecId);

				var sql = procedure.FirstOrDefault();
				if (sql == null)
					throw new Exception(string.Format("{0} is not found.", "Query"));
				var viewModel = new BooleanViewModel(false);
				///inactive status
				/// Validate Query Status
				string sttStrAct = Utility.GetEnumDescription(Constants.Status.Active);
				// Unlike voiding, only a query whose StatusId equals the Active id qualifies; any
				// other status, including Inactive, returns false without saving.
				var sttActive = entities.tqqstatus.Where(a => a.StatusDescription == sttStrAct).FirstOrDefault();
				// Without an Active row the check is skipped and only the audit fields are saved.
				if (sttActive != null)/// Status exists
				{
					///Inactivate: only those which are in Active
					if (sql.StatusId == sttActive.StatusId)
					{
						string sttStr = Utility.GetEnumDescription(Constants.Status.Inactive);
						var stt = entities.tqqstatus.Where(a => a.StatusDescription == sttStr).FirstOrDefault();
						if (stt != null)
							sql.StatusId = stt.StatusId;
					}
					else
					{
						viewModel.IsSuccess = false;
						return viewModel;
					}
				}
				sql.ChangedBy = userIdCheck.UserName;
				sql.DateLastChanged = DateTime.Now;
				entities.tqqsqlexecs.Attach(sql);
				entities.Entry(sql).State = System.Data.Entity.EntityState.Modified;
				// Same save path as voiding: true whenever SaveChanges reports a written row.
				viewModel.IsSuccess = entities.SaveChanges() > 0;

				return viewModel;
			}
		}
	}
}
