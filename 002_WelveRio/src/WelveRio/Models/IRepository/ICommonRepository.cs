namespace WelveRio.Models.IRepository
{
    // Implemented by CommonRepositoryBase; no caller in the build goes through its members.
    public interface ICommonRepository
    {
    }
}
