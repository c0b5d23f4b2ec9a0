using System;
using Unity;
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.RepositoryHelpers;

namespace WelveRio
{
    // The application's Unity container, built once; WebApiConfig hands it to Web API as the dependency resolver.
    // Controllers and other concrete classes are built by the container without registration;
    // interfaces that constructors ask for are registered here.
    public static class UnityWebActivator
    {
        private static readonly Lazy<IUnityContainer> container = new Lazy<IUnityContainer>(() => RegisterTypes(new UnityContainer()));

        public static IUnityContainer UnityContainer
        {
            get { return container.Value; }
        }

        public static IUnityContainer RegisterTypes(IUnityContainer container)
        {
            container.RegisterType<ISQLServerEQQDbContext, SQLServerEQQDbContext>();
            container.RegisterType<IMySQLEQQDbContext, MySQLEQQDbContext>();
            container.RegisterType<IPostgreSQLEQQDbContext, PostgreSQLEQQDbContext>();
            container.RegisterType<IUtilityWrapper, UtilityWrapper>();
            // The executor of the system database's server, read when resolved.
            container.RegisterFactory<IQueryExecutor>(c =>
            {
                switch (ConnectionSQLModel.DBSystem)
                {
                    case Constants.DBSystemName.MySQL: return c.Resolve<QueryExecutorMySQL>();
                    case Constants.DBSystemName.PostgreSQL: return c.Resolve<QueryExecutorPostgreSQL>();
                    default: return c.Resolve<QueryExecutorMSSQL>();
                }
            });
            // views: the only export strategy (query results to CSV/JSON/XLSX/PDF), for ExportQueryResultContext.
            container.RegisterType<IExportQueryResultStrategy, WelveRio.Models.Repository.ExportQueryResultMSSQL>();
            return container;
        }
    }
}
