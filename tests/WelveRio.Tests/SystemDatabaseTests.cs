// The system database (EQQuery, made by scripts/setup-db.sh) through the project's own EF6 contexts on MariaDB and
// PostgreSQL, which run through the stand-in providers in stubs/EntityFramework6.Providers.
using System.Data.Entity;
using System.Linq;
using EntityFramework6.Providers;
using MySql.Data.MySqlClient;
using Npgsql;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Xunit;

namespace WelveRio.Tests
{
    /// <summary>
    /// Every row these tests create has a name starting with Prefix, so queries and cleanup can
    /// find the test's rows by that prefix among other data in EQQuery.
    /// </summary>
    public class SystemDatabaseTests
    {
        private const string Prefix = "SysDbTest";

        /// <summary>
        /// A static constructor runs once, before the class is first used, so the configuration is
        /// set before any context is built; EF6 accepts SetConfiguration only before it first uses
        /// a configuration.
        /// </summary>
        static SystemDatabaseTests()
        {
            // what the app's codeConfigurationType does in Web.config
            DbConfiguration.SetConfiguration(new StandInDbConfiguration());
        }

        /// <summary>
        /// Each call opens a fresh context on its own connection, so a "read" context has none of
        /// the writer's tracked entities and its queries must go to the database.
        /// </summary>
        private static MySQLEQQueryEntities MySql() => new MySQLEQQueryEntities(
            new MySqlConnection("Server=127.0.0.1;Port=3306;Database=EQQuery;Uid=EQQLogin;Pwd=EqqLogin#2026;SslMode=None"));

        private static PostgreSQLEQQueryEntities PostgreSql() => new PostgreSQLEQQueryEntities(
            new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=EQQuery;Username=EQQLogin;Password=EqqLogin#2026"));

        [Fact]
        public void MySqlContextInsertsReadsPagesUpdatesAndDeletes()
        {
            using (var db = MySql())
            {
                // The two databases differ only in IsActive, so the filters on
                // tqqdatabase.IsActive below can tell them apart.
                var active = new tqqdatabase { ServerInstance = "127.0.0.1", Database = Prefix + "A", Schema = "", IsActive = true };
                var inactive = new tqqdatabase { ServerInstance = "127.0.0.1", Database = Prefix + "B", Schema = "", IsActive = false };
                // Only the tables are added; EF also inserts the tqqdatabase objects they
                // reference through the navigation property, ahead of the tables that point to
                // them.
                db.tqqtables.Add(new tqqtable { TableName = Prefix + "1", tqqdatabase = active });
                db.tqqtables.Add(new tqqtable { TableName = Prefix + "2", tqqdatabase = inactive });
                db.SaveChanges();
                try
                {
                    // SaveChanges writes the generated keys back onto the entities; the paging
                    // check below relies on B having the larger id.
                    Assert.True(inactive.DatabaseId > active.DatabaseId && active.DatabaseId > 0);
                    using (var read = MySql())
                    {
                        var tables = read.tqqtables.Include(t => t.tqqdatabase)
                            .Where(t => t.tqqdatabase.IsActive && t.TableName.StartsWith(Prefix)).ToList();
                        // Only table 1 joins an active database, so Single both checks that
                        // exactly one row came back and returns it.
                        Assert.Equal(Prefix + "A", Assert.Single(tables).tqqdatabase.Database);
                        // Ordered by id the prefixed databases are [A, B], so Skip(1).Take(1) must
                        // yield just B, the inactive one.
                        var page = read.tqqdatabases.Where(d => d.Database.StartsWith(Prefix))
                            .OrderBy(d => d.DatabaseId).Skip(1).Take(1).ToList();
                        Assert.Equal(inactive.DatabaseId, Assert.Single(page).DatabaseId);
                    }
                    // db still tracks inactive, so setting the property and saving sends an update
                    // without re-reading the row.
                    inactive.IsActive = true;
                    db.SaveChanges();
                    using (var read = MySql())
                        Assert.Equal(2, read.tqqtables.Count(t => t.tqqdatabase.IsActive && t.TableName.StartsWith(Prefix)));
                }
                finally
                {
                    // Cleanup matches by prefix, so it also removes rows left by an earlier run;
                    // in finally it runs even when an assertion above throws.
                    db.tqqtables.RemoveRange(db.tqqtables.Where(t => t.TableName.StartsWith(Prefix)));
                    db.tqqdatabases.RemoveRange(db.tqqdatabases.Where(d => d.Database.StartsWith(Prefix)));
                    db.SaveChanges();
                }
                // Reached only when the try block passed, since a failed assertion propagates
                // after finally.
                Assert.False(db.tqqdatabases.Any(d => d.Database.StartsWith(Prefix)));
            }
        }

        [Fact]
        public void PostgreSqlContextInsertsReadsPagesUpdatesAndDeletes()
        {
            using (var db = PostgreSql())
            {
                // Here IsActive lives on the tables too; they hang off the database's tQQTables
                // collection, so adding the database alone inserts all three rows.
                var first = new tQQTable { TableName = Prefix + "1", IsActive = true };
                var second = new tQQTable { TableName = Prefix + "2", IsActive = false };
                var database = new tQQDatabase { ServerInstance = "127.0.0.1", Database = Prefix, Schema = "public", IsActive = true };
                database.tQQTables.Add(first);
                database.tQQTables.Add(second);
                db.tQQDatabases.Add(database);
                db.SaveChanges();
                try
                {
                    // Checks that each child's foreign key DatabaseId was filled from the parent's
                    // generated key.
                    Assert.True(second.TableId > first.TableId && first.DatabaseId == database.DatabaseId);
                    using (var read = PostgreSql())
                    {
                        // Single throws unless exactly one database matches; the Any subquery
                        // needs the inactive second table.
                        var found = read.tQQDatabases.Include(d => d.tQQTables)
                            .Single(d => d.DatabaseId == database.DatabaseId && d.IsActive && d.tQQTables.Any(t => !t.IsActive));
                        Assert.Equal(2, found.tQQTables.Count);
                        // Ordered by name, "SysDbTest1" sorts before "SysDbTest2", so Skip(1)
                        // leaves only second; Take(5) asks for more rows than remain.
                        Assert.Equal(new[] { second.TableId }, read.tQQTables.Where(t => t.DatabaseId == database.DatabaseId)
                            .OrderBy(t => t.TableName).Skip(1).Take(5).Select(t => t.TableId).ToArray());
                    }
                    second.IsActive = true;
                    db.SaveChanges();
                    using (var read = PostgreSql())
                        Assert.True(read.tQQTables.Where(t => t.DatabaseId == database.DatabaseId).All(t => t.IsActive));
                }
                finally
                {
                    // Removes the tracked instances rather than querying by prefix, so only this
                    // run's rows go.
                    db.tQQTables.RemoveRange(new[] { first, second });
                    db.tQQDatabases.Remove(database);
                    db.SaveChanges();
                }
                Assert.Null(db.tQQDatabases.FirstOrDefault(d => d.Database == Prefix));
            }
        }
    }
}
