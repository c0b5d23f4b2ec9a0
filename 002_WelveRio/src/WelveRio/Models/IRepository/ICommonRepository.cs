using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of CommonRepositoryBase (written from CommonRepositoryMySQL/PostgreSQL's overrides).
    public interface ICommonRepository
    {
        CloneDataFromRDBMSToRDBMSViewMode CloneDataFromDBToDB(CloneDataFromDBToDBBindingModel model, string userId);
        ExportViewsAndQueriesViewModel ExportViewsAndQueries(ExportViewsAndQueriesBindingModel model, string userId);
        void ValidateUser(string userId);
    }
}
