namespace WelveRio.Models.IRepository
{
    // Implemented by UserRepository; nothing in the build calls through it.
    public interface IUserRepository
    {
    }
}
