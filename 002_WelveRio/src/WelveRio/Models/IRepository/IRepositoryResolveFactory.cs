/*
 * Each method returns one repository contract, so the caller never sees which server class stands
 * behind it.
 */
namespace WelveRio.Models.IRepository
{
    // Gives controllers and repositories the repository of the system database's server (ConnectionSQLModel.DBSystem).
    public interface IRepositoryResolveFactory
    {
        /// <summary>
        /// Seven repository families are resolved here, all without arguments.
        /// </summary>
        IManageFunctionRepository ResolveManageFunctionRepository();
        IManageFunctionCategoryRepository ResolveManageFunctionCategoryRepository();
        IAuditRepository ResolveAuditRepository();
        IJsonBuilderRepository ResolveJsonBuilderRepository();
        IUseQueryRepository ResolveUseQueryRepository();
        IManageViewRepository ResolveManageViewRepository();
        IManageQueryRepository ResolveManageQueryRepository();
    }
}
