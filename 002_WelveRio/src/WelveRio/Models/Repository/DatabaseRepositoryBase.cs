/*
 * Abstract base that turns each of these seven IDatabaseRepository members into an abstract
 * method, so every derived class must supply all seven.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    // The base of DatabaseRepositoryMySQL/PostgreSQL: the members they override.
    public abstract class DatabaseRepositoryBase : IDatabaseRepository
    {
        public abstract CreateDatabaseViewModel CreateDatabase(CreateDatabaseBindingModel model, string userId);
        public abstract BooleanViewModel DeleteDatabase(DeleteDatabaseBindingModel model, string userId);
        /// <summary>
        /// GetDatabaseForAnonymous and GetServerInstances are the two members that take no userId.
        /// </summary>
        public abstract GetDatabaseViewModel GetDatabaseForAnonymous(int Id);
        public abstract GetDatabasesViewModel GetDatabases(QueryModel model, string userId);
        public abstract GetServerInstancesViewModel GetServerInstances();
        public abstract GetDatabaseViewModel GetSettingDatabase(int Id, string userId);
        public abstract BooleanViewModel UpdateDatabase(UpdateDatabaseBindingModel model, string userId);
    }
}
