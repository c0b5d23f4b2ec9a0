namespace WelveRio.Models.IRepository
{
    // Implemented by StatusRepositoryBase; nothing in the build calls through it.
    public interface IStatusRepository
    {
    }
}
