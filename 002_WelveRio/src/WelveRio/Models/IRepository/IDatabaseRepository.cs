using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of DatabaseRepositoryBase (written from the overrides of DatabaseRepositoryMySQL/PostgreSQL).
    public interface IDatabaseRepository
    {
        CreateDatabaseViewModel CreateDatabase(CreateDatabaseBindingModel model, string userId);
        BooleanViewModel DeleteDatabase(DeleteDatabaseBindingModel model, string userId);
        GetDatabaseViewModel GetDatabaseForAnonymous(int Id);
        GetDatabasesViewModel GetDatabases(QueryModel model, string userId);
        GetServerInstancesViewModel GetServerInstances();
        GetDatabaseViewModel GetSettingDatabase(int Id, string userId);
        BooleanViewModel UpdateDatabase(UpdateDatabaseBindingModel model, string userId);
    }
}
