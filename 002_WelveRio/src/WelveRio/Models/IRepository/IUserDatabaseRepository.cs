using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of UserDatabaseRepositoryBase.
    public interface IUserDatabaseRepository
    {
        CreateUserDatabaseViewModel CreateUserDatabase(CreateUserDatabaseBindingModel model, string userId);
        GetUserDatabaseViewModel GetUserDatabase(GetUserDatabaseBindingModel model);
    }
}
