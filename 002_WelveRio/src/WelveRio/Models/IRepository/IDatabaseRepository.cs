namespace WelveRio.Models.IRepository
{
    // Implemented by DatabaseRepositoryBase; no caller in the build goes through its members.
    public interface IDatabaseRepository
    {
    }
}
