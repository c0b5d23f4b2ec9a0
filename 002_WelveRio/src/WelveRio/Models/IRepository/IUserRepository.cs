namespace WelveRio.Models.IRepository
{
    // Implemented by UserRepository; no caller in the build goes through its members.
    public interface IUserRepository
    {
    }
}
