/*
 * Rebuilds a query's PostgreSQL function from its detail model.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepositoryHelpers
{
    // Regenerates a query's PostgreSQL function (RealSegmentGeneratorPostgreSQL).
    public interface ISegmentGeneratorPostgreSQL
    {
        /// <summary>
        /// Needs only the model, with no executor or connection string.
        /// </summary>
        QueryGenerator RefreshSegment(GetCreatedQueryDetailViewModel model);
    }
}
