using AutoMapper;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Models.Repository
{
    // The SQL Server bodies of GetQueryParameterDetail, ExecuteQuery and the parameter correction.
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// A query with its execution parameters in order, each with its condition label, and its epilogue read.
        /// </summary>
        private GetUseQueryDetailViewModel GetQueryParameterDetailMSSQL(int key, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                tQQSQLExec query = context.tQQSQLExecs.Include(s => s.tQQSQLExecParams).FirstOrDefault(s => s.SQLExecId == key);
                if (query == null)
                    throw new Exception(string.Format(Constants.MessageString.NotFoundMessage, "Query"));

                GetUseQueryDetailViewModel detail = Mapper.Map<GetUseQueryDetailViewModel>(query);
                // Parameters are sorted by ParamSeq, so the caller sees them in execution order.
                detail.Params = detail.Params.OrderBy(a => a.ParamSeq).ToList();
                detail.EpilogueBreakDown = GenerateHelper.BreakDownEpilogue(query.Epilogue);
                foreach (GetQueryParameterViewModel parameter in detail.Params)
                {
                    // When no condition type matches, the mapped label is kept.
                    parameter.ParamTypeLabel = context.tQQConditionTypes.Where(a => a.ConditionTypeDesc.Equals(parameter.ParamType)).Select(a => a.Label).FirstOrDefault() ?? parameter.ParamTypeLabel;
                }
                return detail;
            }
        }

        /// <summary>
        /// Run the query's procedure (a test run from the query builder: IsEpilogue stays 0).
        /// </summary>
        private async Task<UseQueryResultViewModel> ExecuteQueryMSSQL(ParameterModel model, string userId, CancellationToken cancellationToken)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                tQQSQLExec query = await context.tQQSQLExecs.FirstOrDefaultAsync(s => s.SQLExecId == model.Id, cancellationToken);
                if (query == null)
                    throw new Exception(string.Format(Constants.MessageString.NotFoundMessage, "Query"));

                // An empty schema becomes dbo, and a CommandName overrides the stored ProcName.
                // For example, schema "" with ProcName "X" gives "[dbo].[X]".
                string procedure = "[" + (string.IsNullOrEmpty(query.SQLSchema) ? "dbo" : query.SQLSchema) + "].[" + (model.CommandName ?? query.ProcName) + "]";
                // The reader uses this context's connection, so it is awaited inside the using
                // block before the context is disposed.
                return await ProcedureResultReader.ReadAsync(context.Database.Connection, procedure, model.Parameters, cancellationToken);
            }
        }

        /// <summary>
        /// Rebuild the query's execution parameters from its saved parameter list (as saving the parameter list does).
        /// </summary>
        private bool CorrectParameterListMSSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                // a model mapped from the saved query names its database by catalog only
                model.DatabaseId = model.DatabaseId != 0 ? model.DatabaseId : context.tQQDatabases.Where(d => d.Database == model.SQLCatalog && d.IsActive).Select(d => d.DatabaseId).FirstOrDefault();
            }
            // The update runs after this context is disposed. Any non-null result counts as
            // success.
            return UpdateParameterListMSSQL(model, userId) != null;
        }
    }
}
