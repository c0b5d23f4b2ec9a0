namespace WelveRio.Models.IRepository
{
    // Implemented by SecurityPasswordRepositoryBase; no caller in the build goes through its members.
    public interface ISecurityPasswordRepository
    {
    }
}
