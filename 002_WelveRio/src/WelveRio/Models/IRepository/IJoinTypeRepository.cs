namespace WelveRio.Models.IRepository
{
    // Implemented by JoinTypeRepositoryBase; nothing in the build calls through it.
    public interface IJoinTypeRepository
    {
    }
}
