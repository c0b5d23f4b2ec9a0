/*
 * Rebuilds a query's MySQL procedure from its detail model.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepositoryHelpers
{
    // Regenerates a query's MySQL procedure (RealSegmentGeneratorMySQL).
    public interface ISegmentGeneratorMySQL
    {
        /// <summary>
        /// Unlike the SQL Server form, this takes a connection string, not an executor.
        /// </summary>
        QueryGenerator RefreshSegment(GetCreatedQueryDetailViewModel model, string connString);
    }
}
