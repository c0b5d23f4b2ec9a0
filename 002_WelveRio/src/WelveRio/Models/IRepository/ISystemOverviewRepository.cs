namespace WelveRio.Models.IRepository
{
    // Implemented by SystemOverviewRepositoryBase; nothing in the build calls through it.
    public interface ISystemOverviewRepository
    {
    }
}
