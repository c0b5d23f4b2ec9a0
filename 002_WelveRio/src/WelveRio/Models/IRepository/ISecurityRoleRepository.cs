using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of SecurityRoleRepositoryBase.
    public interface ISecurityRoleRepository
    {
        CreateSecurityRoleViewModel CreateSecurityRole(CreateSecurityRoleBindingModel model, string userId);
        BooleanViewModel DeleteSecurityRole(string Id, string userId);
        GetSecurityRoleViewModel GetSecurityRole(string Id, string userId);
        GetSecurityRolesViewModel GetSecurityRoles(QueryModel model, string userId);
        BooleanViewModel UpdateSecurityRole(UpdateSecurityRoleBindingModel model, string userId);
    }
}
