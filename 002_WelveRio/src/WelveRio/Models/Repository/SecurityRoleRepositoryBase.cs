using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public abstract class SecurityRoleRepositoryBase : ISecurityRoleRepository
    {
        public abstract CreateSecurityRoleViewModel CreateSecurityRole(CreateSecurityRoleBindingModel model, string userId);
        public abstract BooleanViewModel DeleteSecurityRole(string Id, string userId);
        public abstract GetSecurityRoleViewModel GetSecurityRole(string Id, string userId);
        public abstract GetSecurityRolesViewModel GetSecurityRoles(QueryModel model, string userId);
        public abstract BooleanViewModel UpdateSecurityRole(UpdateSecurityRoleBindingModel model, string userId);
    }
}
