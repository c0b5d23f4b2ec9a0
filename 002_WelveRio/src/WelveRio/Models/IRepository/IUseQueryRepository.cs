/*
 * Two operations on saved queries: running one with export, and listing a query's parameters.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // Using saved queries (UseQueryRepositoryBase; PostgreSQL class only).
    public interface IUseQueryRepository
    {
        Task<ExecuteQueryAndExportViewModel> ExecuteQueryAndExport(ExportQueryResultBindingModel model, string userId, CancellationToken cancellation);
        /// <summary>
        /// Synchronous, and finds the query by name and user, not by id.
        /// </summary>
        List<GetQueryParameterViewModel> GetQueryParameters(string queryName, string userId);
    }
}
