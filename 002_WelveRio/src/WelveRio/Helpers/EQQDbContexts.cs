/*
 * Factories for the SQL Server and MySQL entity contexts: each Create call returns a new context
 * and keeps no reference to it, so the caller must dispose it.
 */
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Helpers
{
    // The SQL Server and MySQL twins of PostgreSQLEQQDbContext (LicenseManagerModels.cs).
    public class SQLServerEQQDbContext : ISQLServerEQQDbContext
    {
        public SQLServerEQQueryEntities Create()
        {
            return new SQLServerEQQueryEntities();
        }
    }

    public class MySQLEQQDbContext : IMySQLEQQDbContext
    {
        public MySQLEQQueryEntities Create()
        {
            return new MySQLEQQueryEntities();
        }
    }
}
