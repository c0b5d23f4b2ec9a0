using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepositoryHelpers
{
    // Regenerates a query's SQL Server procedure (RealSegmentGeneratorMSSQL).
    public interface ISegmentGeneratorMSSQL
    {
        QueryGenerator RefreshSegment(GetCreatedQueryDetailViewModel model, IQueryExecutor executor);
    }
}
