/*
 * PostgreSQL versions of the four security-password operations, with the same shapes as the SQL
 * Server and MySQL helpers.
 */
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepositoryHelpers
{
    // The public members of SecurityPasswordRepositoryPostgreSQLHelper.
    public interface ISecurityPasswordRepositoryPostgreSQLHelper
    {
        /// <summary>
        /// Listing all entries takes no user or filter.
        /// </summary>
        GetSecurityPasswordsViewModel GetAllSecurityPasswordsPostgreSQL();
        GetSecurityPasswordViewModel GetSecurityPasswordPostgreSQL(int Id, string userId);
        GetSecurityPasswordsViewModel GetSecurityPasswordsPostgreSQL(QueryModel model, string userId);
        BooleanViewModel UpdateSecurityPasswordPostgreSQL(UpdateSecurityPasswordBindingModel model, string userId);
    }
}
