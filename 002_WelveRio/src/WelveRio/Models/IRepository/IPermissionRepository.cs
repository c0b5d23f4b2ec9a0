using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of PermissionRepositoryBase.
    public interface IPermissionRepository
    {
        GetPermissionViewModel GetPermission(int Id, string userId);
        GetPermissionsViewModel GetPermissions(QueryModel model, string userId);
    }
}
