namespace WelveRio.Models.IRepository
{
    // Implemented by UserDatabaseRepositoryBase; nothing in the build calls through it.
    public interface IUserDatabaseRepository
    {
    }
}
