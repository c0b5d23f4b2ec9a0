namespace WelveRio.Models.IRepository
{
    // Implemented by SystemOverviewRepositoryBase; no caller in the build goes through its members.
    public interface ISystemOverviewRepository
    {
    }
}
