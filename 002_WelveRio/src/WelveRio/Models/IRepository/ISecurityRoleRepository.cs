namespace WelveRio.Models.IRepository
{
    // Implemented by SecurityRoleRepositoryBase; no caller in the build goes through its members.
    public interface ISecurityRoleRepository
    {
    }
}
