/*
 * Rebuilds a segment on MSSQL. It builds a QueryGenerator from the model and runs its drop, create
 * and certificate statements, in that order, through the caller's executor, then returns the
 * generator.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepositoryHelpers;

namespace WelveRio.RepositoryHelpers
{
    public class RealSegmentGeneratorMSSQL : ISegmentGeneratorMSSQL
    {

        public QueryGenerator RefreshSegment(GetCreatedQueryDetailViewModel model, IQueryExecutor executor)
        {
            QueryGenerator qyGen = new QueryGenerator(model, Constants.DBSystemName.MSSQL);
            executor.ExecuteNonQuery(qyGen.DropSegment);
            executor.ExecuteNonQuery(qyGen.CreateSegment);
            executor.ExecuteNonQuery(qyGen.CertificateSegment);
            return qyGen;
        }
    }
}
