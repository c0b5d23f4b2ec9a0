/*
 * MySQL versions of the same four security-password operations: all, one by id for a user, a
 * filtered page, and an update.
 */
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepositoryHelpers
{
    // The members of SecurityPasswordRepositoryMySQLHelper that its callers use.
    public interface ISecurityPasswordRepositoryMySQLHelper
    {
        GetSecurityPasswordsViewModel GetAllSecurityPasswordsMySQL();
        /// <summary>
        /// Reading a single entry needs both the id and the user.
        /// </summary>
        GetSecurityPasswordViewModel GetSecurityPasswordMySQL(int Id, string userId);
        GetSecurityPasswordsViewModel GetSecurityPasswordsMySQL(QueryModel model, string userId);
        BooleanViewModel UpdateSecurityPasswordMySQL(UpdateSecurityPasswordBindingModel model, string userId);
    }
}
