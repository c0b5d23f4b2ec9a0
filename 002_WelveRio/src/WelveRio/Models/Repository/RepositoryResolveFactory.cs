/*
 * Maps each repository interface to the class for the system database's server. Each public method
 * names an interface and its SQL Server, MySQL and PostgreSQL classes, and the private Resolve
 * picks one by ConnectionSQLModel.DBSystem and builds it through the Unity container, which
 * supplies its constructor dependencies. Where a server has no class, a remoting proxy is
 * returned, and every call on it throws NotSupportedException naming the family and the server.
 * The server is read on each call and nothing is cached.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Unity;
using WelveRio.Helpers;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    // Builds the repository class of the system database's server (read on every call, as ConnectionSQLModel.DBSystem is)
    // with its dependencies from the application's container.
    public class RepositoryResolveFactory : IRepositoryResolveFactory
    {
        /// <summary>
        /// The application's container, used only to build the chosen class.
        /// </summary>
        private readonly IUnityContainer _container;

        public RepositoryResolveFactory(IUnityContainer container)
        {
            _container = container;
        }

        public IManageFunctionRepository ResolveManageFunctionRepository()
        {
            // Only PostgreSQL has a class here, so on SQL Server or MySQL every call throws.
            return Resolve<IManageFunctionRepository, NotSupportedOnDBSystem, NotSupportedOnDBSystem, ManageFunctionRepositoryPostgreSQL>("ManageFunction");
        }

        public IManageFunctionCategoryRepository ResolveManageFunctionCategoryRepository()
        {
            // All three servers have a class.
            return Resolve<IManageFunctionCategoryRepository, ManageFunctionCategoryRepositoryMSSQL, ManageFunctionCategoryRepositoryMySQL, ManageFunctionCategoryRepositoryPostgreSQL>("ManageFunctionCategory");
        }

        public IAuditRepository ResolveAuditRepository()
        {
            // PostgreSQL only; on the other servers, calls throw.
            return Resolve<IAuditRepository, NotSupportedOnDBSystem, NotSupportedOnDBSystem, AuditRepositoryPostgreSQL>("Audit");
        }

        public IJsonBuilderRepository ResolveJsonBuilderRepository()
        {
            // All three servers have a class.
            return Resolve<IJsonBuilderRepository, JsonBuilderRepositoryMSSQL, JsonBuilderRepositoryMySQL, JsonBuilderRepositoryPostgreSQL>("JsonBuilder");
        }

        public IUseQueryRepository ResolveUseQueryRepository()
        {
            // PostgreSQL only; on the other servers, calls throw.
            return Resolve<IUseQueryRepository, NotSupportedOnDBSystem, NotSupportedOnDBSystem, UseQueryRepositoryPostgreSQL>("UseQuery");
        }

        public IManageViewRepository ResolveManageViewRepository()
        {
            // PostgreSQL is the one server without a class here.
            return Resolve<IManageViewRepository, ManageViewRepositoryMSSQL, ManageViewRepositoryMySQL, NotSupportedOnDBSystem>("ManageView");
        }

        public IManageQueryRepository ResolveManageQueryRepository()
        {
            // MySQL is the one server without a class here.
            return Resolve<IManageQueryRepository, ManageQueryRepositoryMSSQL, NotSupportedOnDBSystem, ManageQueryRepositoryPostgreSQL>("ManageQuery");
        }

        private TRepository Resolve<TRepository, TMSSQL, TMySQL, TPostgreSQL>(string family)
        {
            var dbSystem = ConnectionSQLModel.DBSystem;
            // Any value other than MySQL or PostgreSQL resolves to the SQL Server class.
            Type type = dbSystem == Constants.DBSystemName.MySQL ? typeof(TMySQL)
                : dbSystem == Constants.DBSystemName.PostgreSQL ? typeof(TPostgreSQL) : typeof(TMSSQL);
            // The marker type never reaches the container; a proxy typed as TRepository is made
            // instead. For example, ResolveAuditRepository on MySQL returns a proxy whose calls
            // throw with a message naming the Audit family and the MySQL value.
            if (type == typeof(NotSupportedOnDBSystem))
            {
                return (TRepository)new NotSupportedOnDBSystem(typeof(TRepository),
                    string.Format("The {0} repository is not available for the database system {1}.", family, dbSystem)).GetTransparentProxy();
            }
            // Resolving by a runtime Type returns object, hence the cast to TRepository.
            return (TRepository)_container.Resolve(type);
        }

        // Stands for a repository class the product has no version of for the database system: every member throws
        // NotSupportedException, which the callers' own try/catch turns into their error answer.
        private class NotSupportedOnDBSystem : RealProxy
        {
            private readonly string _message;

            /// <summary>
            /// RealProxy is given the interface type, so its transparent proxy can be cast to that
            /// interface.
            /// </summary>
            public NotSupportedOnDBSystem(Type repositoryInterface, string message) : base(repositoryInterface)
            {
                _message = message;
            }

            public override IMessage Invoke(IMessage msg)
            {
                // Every call, whatever the member or its arguments, returns this exception, which
                // the transparent proxy rethrows at the call site. For members that return Task,
                // the throw happens at the call itself, not on await.
                return new ReturnMessage(new NotSupportedException(_message), (IMethodCallMessage)msg);
            }
        }
    }
}
