/*
 * Holds one export strategy and forwards each of its five export calls to it unchanged, so the
 * caller picks the backend, such as ExportQueryResultMSSQL, when constructing it and can swap it
 * later. No checks or conversions happen here. Results, exceptions and cancellation handling all
 * come from the strategy.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public class ExportQueryResultContext
    {
        /// <summary>
        /// Read once by each export call, so replacing it affects only calls made afterwards.
        /// </summary>
        private IExportQueryResultStrategy _exportQueryResult;

        public ExportQueryResultContext(IExportQueryResultStrategy exportQueryResult)
        {
            _exportQueryResult = exportQueryResult;
        }

        /// <summary>
        /// Replaces the strategy for every later export call on this instance.
        /// </summary>
        public void SetExportQueryResultStrategy(IExportQueryResultStrategy exportQueryResult)
        {
            _exportQueryResult = exportQueryResult;
        }

        /// <summary>
        /// Returns the strategy's Task as is, without awaiting it.
        /// </summary>
        public Task<ExportQueryResultViewModel> ExportQueryResultXLSX(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, string userId, CancellationToken cancellationToken)
        {
            return _exportQueryResult.ExportQueryResultXLSX(model, queryData, userId, cancellationToken);
        }
        public ExportQueryResultViewModel ExportQueryResult2Level(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, string userId, CancellationToken cancellationToken)
        {
            return _exportQueryResult.ExportQueryResult2Level(model, queryData, userId, cancellationToken);
        }
        public ExportQueryResultViewModel ExportQueryResultJSON(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, CancellationToken cancellation)
        {
            return _exportQueryResult.ExportQueryResultJSON(model, queryData, cancellation);
        }
        public ExportQueryResultViewModel ExportQueryResultPrint(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData, CancellationToken cancellation)
        {
            return _exportQueryResult.ExportQueryResultPrint(model, queryData, cancellation);
        }
        public ExportQueryResultViewModel ExportQueryResultCSV(ExportQueryResultBindingModel model, UseQueryResultViewModel queryData)
        {
            return _exportQueryResult.ExportQueryResultCSV(model, queryData);
        }
    }
}
