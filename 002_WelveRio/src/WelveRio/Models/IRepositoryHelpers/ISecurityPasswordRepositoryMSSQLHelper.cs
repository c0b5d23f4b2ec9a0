/*
 * SQL Server versions of the security-password operations: all passwords, one by id, a filtered
 * page, and an update.
 */
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepositoryHelpers
{
    // The public members of SecurityPasswordRepositoryMSSQLHelper.
    public interface ISecurityPasswordRepositoryMSSQLHelper
    {
        GetSecurityPasswordsViewModel GetAllSecurityPasswordsMSSQL();
        GetSecurityPasswordViewModel GetSecurityPasswordMSSQL(int Id, string userId);
        GetSecurityPasswordsViewModel GetSecurityPasswordsMSSQL(QueryModel model, string userId);
        /// <summary>
        /// The update answers with a BooleanViewModel, not the changed record.
        /// </summary>
        BooleanViewModel UpdateSecurityPasswordMSSQL(UpdateSecurityPasswordBindingModel model, string userId);
    }
}
