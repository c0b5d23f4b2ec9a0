/*
 * Declares, for subclasses to implement, a lookup of one permission by id and a query-driven
 * lookup of many, each also given the caller's user id.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public abstract class PermissionRepositoryBase: IPermissionRepository
    {
        public abstract GetPermissionViewModel GetPermission(int Id, string userId);

        public abstract GetPermissionsViewModel GetPermissions(QueryModel model, string userId);
    }
}
