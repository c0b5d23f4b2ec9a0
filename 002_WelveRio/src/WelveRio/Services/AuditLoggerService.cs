/*
 * Audit logging in three parts. The service shapes each event as an anonymous object of column
 * values. The factory picks a writer for the current system-database server on every write, and
 * the generic writer copies those values by property name onto a new entity row and saves it in a
 * fresh context. Apart from the injected context factories, writes share no state.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using MySQLContext = WelveRio.Models.ModelContexts.MySQLContext;
using PostgreSQLContext = WelveRio.Models.ModelContexts.PostgreSQLContext;
using SQLServerContext = WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Helpers
{
    // Writes one audit row; the values are read by name (UserId, Action, EntityType, EntityId, Details, IPAddress, UserAgent).
    public interface IAuditLoggerStrategy
    {
        /// <summary>
        /// values may be any object; its properties are matched to the entity's columns by name.
        /// </summary>
        Task WriteAsync(object values);
    }

    // Picks the strategy of the system database chosen by ConnectionSQLModel.DBSystem (read on each call, as the repositories do).
    public class AuditLoggerStrategyFactory
    {
        /// <summary>
        /// One context factory per server, and a write uses only the one matching the server.
        /// </summary>
        private readonly ISQLServerEQQDbContext _sqlServer;
        private readonly IMySQLEQQDbContext _mySQL;
        private readonly IPostgreSQLEQQDbContext _postgreSQL;

        public AuditLoggerStrategyFactory(ISQLServerEQQDbContext sqlServer, IMySQLEQQDbContext mySQL, IPostgreSQLEQQDbContext postgreSQL)
        {
            _sqlServer = sqlServer;
            _mySQL = mySQL;
            _postgreSQL = postgreSQL;
        }

        public IAuditLoggerStrategy Create()
        {
            // Read on every Create, so a change of server takes effect on the next write.
            switch (ConnectionSQLModel.DBSystem)
            {
                // On MySQL the audit entity type is tqqauditlog, in lower case. Each context's
                // Create method group converts to Func<DbContext>.
                case Constants.DBSystemName.MySQL: return new AuditLoggerStrategy<MySQLContext.tqqauditlog>(_mySQL.Create);
                case Constants.DBSystemName.PostgreSQL: return new AuditLoggerStrategy<PostgreSQLContext.tQQAuditLog>(_postgreSQL.Create);
                // Any other server value writes through the SQL Server context.
                default: return new AuditLoggerStrategy<SQLServerContext.tQQAuditLog>(_sqlServer.Create);
            }
        }
    }

    // Adds a row of the audit entity TEntity (tQQAuditLog / tqqauditlog: the same column names) in a new context.
    public class AuditLoggerStrategy<TEntity> : IAuditLoggerStrategy where TEntity : class, new()
    {
        /// <summary>
        /// Makes a new context on each call and never keeps one.
        /// </summary>
        private readonly Func<DbContext> _createContext;

        public AuditLoggerStrategy(Func<DbContext> createContext)
        {
            _createContext = createContext;
        }

        public async Task WriteAsync(object values)
        {
            // A new context per write, disposed after saving, so rows from different calls never
            // share change tracking.
            using (var db = _createContext())
            {
                // Add returns the tracked entity, which SetValues then fills in place before the
                // save.
                var row = db.Set<TEntity>().Add(new TEntity());
                // Only properties with matching names are copied, and the rest are ignored. For
                // example, LogLoginAsync supplies no Details, so that column keeps the new
                // entity's default.
                db.Entry(row).CurrentValues.SetValues(values);
                await db.SaveChangesAsync();
            }
        }
    }

    // The audit log of the application: every call writes one row to tQQAuditLog / tqqauditlog.
    public class AuditLoggerService : IAuditLoggerService
    {
        private readonly AuditLoggerStrategyFactory _factory;

        public AuditLoggerService(AuditLoggerStrategyFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Details stays null when null, a string is stored as given, and any other object is
        /// serialized. For example, new { Rows = 3 } becomes {"Rows":3}.
        /// </summary>
        public Task LogAsync(string userId, Constants.AuditAction action, string entityType, string entityId, object details, string ipAddress)
        {
            return WriteAsync(new
            {
                UserId = userId,
                Action = action.ToString(),
                EntityType = entityType,
                EntityId = entityId,
                Details = details == null ? null : details as string ?? JsonConvert.SerializeObject(details),
                IPAddress = ipAddress
            });
        }

        public Task LogAdminActionAsync(string userId, string action, string detailsJson, string ipAddress)
        {
            // EntityId repeats userId, so the row points at the acting user.
            return WriteAsync(new { UserId = userId, Action = action, EntityType = "User", EntityId = userId, Details = detailsJson, IPAddress = ipAddress });
        }

        public Task LogLoginAsync(string userId, bool success, string ipAddress, string userAgent)
        {
            // The outcome is recorded in the Action text, not in a separate flag, and EntityId is
            // again the user's id.
            return WriteAsync(new { UserId = userId, Action = success ? "LoginSuccess" : "LoginFailed", EntityType = "User", EntityId = userId, IPAddress = ipAddress, UserAgent = userAgent });
        }

        public Task LogQueryExecutionAsync(string userId, int? queryId, string queryName, int rowCount, string ipAddress, List<EQQParameter> parameters)
        {
            // A null queryId leaves EntityId null. The name, row count and parameters go into
            // Details as one JSON object.
            return WriteAsync(new
            {
                UserId = userId,
                Action = "QueryExecuted",
                EntityType = "Query",
                EntityId = queryId?.ToString(),
                Details = JsonConvert.SerializeObject(new { QueryName = queryName, RowCount = rowCount, Parameters = parameters }),
                IPAddress = ipAddress
            });
        }

        public Task LogViewAccessAsync(string userId, int viewId, string viewName, string ipAddress)
        {
            // viewId is stored as text in EntityId, and the name is wrapped as {"Name": ...} in
            // Details.
            return WriteAsync(new { UserId = userId, Action = "ViewAccessed", EntityType = "View", EntityId = viewId.ToString(), Details = JsonConvert.SerializeObject(new { Name = viewName }), IPAddress = ipAddress });
        }

        private Task WriteAsync(object values)
        {
            // A new strategy for each call, so the server check happens on every write. The task
            // is returned, not awaited here, so a failure reaches the caller's await.
            return _factory.Create().WriteAsync(values);
        }
    }
}
