using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // Using saved queries (UseQueryRepositoryBase; PostgreSQL class only).
    public interface IUseQueryRepository
    {
        GetUseQueriesViewModel GetQueries(QueryModel model, string userId);
        Task<UseQueryResultViewModel> ExecuteQuery(ParameterModel model, string userId, CancellationToken cancellationToken);
        Task<ExecuteQueryAndExportViewModel> ExecuteQueryAndExport(ExportQueryResultBindingModel model, string userId, CancellationToken cancellation);
        Task<ExportQueryResultViewModel> ExportQueryResult(ExportQueryResultBindingModel model, string userId, CancellationToken cancellationToken);
        GetUseQueryDetailViewModel GetQueryDetailAsync(int key, string userId);
        List<GetQueryParameterViewModel> GetQueryParameters(string queryName, string userId);
    }
}
