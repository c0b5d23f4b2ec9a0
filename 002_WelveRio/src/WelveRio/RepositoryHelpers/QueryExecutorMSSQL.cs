/*
 * Runs SQL text against a SQL Server Entity Framework context that is created once in the
 * constructor and reused by every call on the instance. ExecuteNonQuery returns the affected-row
 * count from ExecuteSqlCommand. ExecuteStoredProcedure and ExecuteRawQuery make the same SqlQuery
 * call and read all rows into a list with ToList before returning.
 */
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System.Collections.Generic;
using System.Linq;

namespace WelveRio.RepositoryHelpers
{
    public class QueryExecutorMSSQL : IQueryExecutor
    {
        private readonly SQLServerEQQueryEntities _context;

        public QueryExecutorMSSQL(ISQLServerEQQDbContext context)
        {
            _context = context.Create();
        }

        public int ExecuteNonQuery(string sqlQuery, params object[] parameters)
        {
            return _context.Database.ExecuteSqlCommand(sqlQuery, parameters);
        }

        public List<T> ExecuteStoredProcedure<T>(string sqlQuery, params object[] parameters)
        {
            return _context.Database.SqlQuery<T>(sqlQuery, parameters).ToList();
        }

        public List<T> ExecuteRawQuery<T>(string sqlQuery, params object[] parameters)
        {
            return _context.Database.SqlQuery<T>(sqlQuery, parameters).ToList();
        }
    }
}
