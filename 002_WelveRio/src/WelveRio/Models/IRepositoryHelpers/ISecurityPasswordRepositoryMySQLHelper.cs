using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepositoryHelpers
{
    // The public members of SecurityPasswordRepositoryMySQLHelper.
    public interface ISecurityPasswordRepositoryMySQLHelper
    {
        GetSecurityPasswordsViewModel GetAllSecurityPasswordsMySQL();
        GetSecurityPasswordViewModel GetSecurityPasswordMySQL(int Id, string userId);
        GetSecurityPasswordsViewModel GetSecurityPasswordsMySQL(QueryModel model, string userId);
        BooleanViewModel UpdateSecurityPasswordMySQL(UpdateSecurityPasswordBindingModel model, string userId);
    }
}
