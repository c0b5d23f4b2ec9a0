namespace WelveRio.Models.IRepository
{
    // Implemented by StatusRepositoryBase; no caller in the build goes through its members.
    public interface IStatusRepository
    {
    }
}
