namespace WelveRio.Models.IRepository
{
    // Implemented by UserDatabaseRepositoryBase; no caller in the build goes through its members.
    public interface IUserDatabaseRepository
    {
    }
}
