using System.Threading;
using System.Threading.Tasks;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // Runs a saved query by name for JSON/chart output (JsonBuilderRepositoryBase and its MSSQL/MySQL/PostgreSQL classes).
    public interface IJsonBuilderRepository
    {
        Task<JSONReponseViewModel> ExecuteQuery(GraphBuilderRequestModel model, string userId, string rowSizeStr, string queryLogCode, string rowIndexStr, CancellationToken cancellation);
    }
}
