using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Models.IRepository
{
    // Factories of the system-database contexts, one per DB system; repositories call Create() for a new context.
    public interface ISQLServerEQQDbContext
    {
        SQLServerEQQueryEntities Create();
    }

    public interface IMySQLEQQDbContext
    {
        MySQLEQQueryEntities Create();
    }

    public interface IPostgreSQLEQQDbContext
    {
        PostgreSQLEQQueryEntities Create();
    }
}
