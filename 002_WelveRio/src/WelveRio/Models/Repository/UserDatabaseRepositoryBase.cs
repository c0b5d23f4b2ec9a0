/*
 * Declares the contract each database-specific repository fills in: creating a user-to-database
 * record and reading one back by its ids.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public abstract class UserDatabaseRepositoryBase : IUserDatabaseRepository
    {
        public abstract CreateUserDatabaseViewModel CreateUserDatabase(CreateUserDatabaseBindingModel model, string userId);
        public abstract GetUserDatabaseViewModel GetUserDatabase(GetUserDatabaseBindingModel model);
    }
}
