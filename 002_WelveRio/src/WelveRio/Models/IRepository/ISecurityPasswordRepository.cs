using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of SecurityPasswordRepositoryBase.
    public interface ISecurityPasswordRepository
    {
        CreateSecurityPasswordViewModel CreateSecurityPassword(CreateSecurityPasswordBindingModel model, string userId);
        BooleanViewModel DeleteSecurityPassword(int Id, string userId);
        GetSecurityPasswordViewModel GetDefaultSecurityPassword();
        GetSecurityPasswordViewModel GetSecurityPassword(int Id, string userId);
        GetSecurityPasswordsViewModel GetSecurityPasswords(QueryModel model, string userId);
        BooleanViewModel UpdateSecurityPassword(UpdateSecurityPasswordBindingModel model, string userId);
        bool ValidatePassword(string newDefaultPassword, UpdateSecurityPasswordBindingModel model);
    }
}
