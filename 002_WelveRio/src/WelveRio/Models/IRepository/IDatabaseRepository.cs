namespace WelveRio.Models.IRepository
{
    // Implemented by DatabaseRepositoryBase; nothing in the build calls through it.
    public interface IDatabaseRepository
    {
    }
}
