/*
 * Abstract base that the MySQL and PostgreSQL common repositories override: cloning between
 * databases, exporting views and queries, and a user check by id.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    // The base of CommonRepositoryMySQL/PostgreSQL: the members they override.
    public abstract class CommonRepositoryBase : ICommonRepository
    {
        public abstract CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDB(CloneDataFromDBToDBBindingModel model, string userId);
        public abstract ExportViewsAndQueriesViewModel ExportViewsAndQueries(ExportViewsAndQueriesBindingModel model, string userId);
        public abstract void ValidateUser(string userId);
    }
}
