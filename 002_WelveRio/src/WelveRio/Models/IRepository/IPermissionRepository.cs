namespace WelveRio.Models.IRepository
{
    // Implemented by PermissionRepositoryBase; nothing in the build calls through it.
    public interface IPermissionRepository
    {
    }
}
