namespace WelveRio.Models.IRepository
{
    // Implemented by SecurityRoleRepositoryBase; nothing in the build calls through it.
    public interface ISecurityRoleRepository
    {
    }
}
