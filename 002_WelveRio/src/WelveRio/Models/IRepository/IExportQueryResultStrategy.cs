using System.Threading;
using System.Threading.Tasks;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // How a query result is exported (XLSX, two-level XLSX, JSON, print/PDF, CSV); ExportQueryResultContext calls it.
    public interface IExportQueryResultStrategy
    {
        Task<ExportQueryResultViewModel> ExportQueryResultXLSX(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, string userId, CancellationToken cancellationToken);
        ExportQueryResultViewModel ExportQueryResult2Level(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, string userId, CancellationToken cancellationToken);
        ExportQueryResultViewModel ExportQueryResultJSON(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, CancellationToken cancellation);
        ExportQueryResultViewModel ExportQueryResultPrint(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, CancellationToken cancellation);
        ExportQueryResultViewModel ExportQueryResultCSV(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData);
    }
}
