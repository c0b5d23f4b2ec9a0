using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    // Missing in the first commit; its members are CommonRepositoryMySQL/PostgreSQL's overrides.
    public abstract class CommonRepositoryBase : ICommonRepository
    {
        public abstract CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDB(CloneDataFromDBToDBBindingModel model, string userId);
        public abstract ExportViewsAndQueriesViewModel ExportViewsAndQueries(ExportViewsAndQueriesBindingModel model, string userId);
        public abstract void ValidateUser(string userId);
    }
}
