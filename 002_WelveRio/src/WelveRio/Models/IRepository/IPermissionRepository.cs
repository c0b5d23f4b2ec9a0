namespace WelveRio.Models.IRepository
{
    // Implemented by PermissionRepositoryBase; no caller in the build goes through its members.
    public interface IPermissionRepository
    {
    }
}
