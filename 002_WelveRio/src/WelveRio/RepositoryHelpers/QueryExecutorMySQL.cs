/*
 * Executes SQL against a MySQL Entity Framework context made once by the injected factory and
 * shared by all calls on the instance. ExecuteNonQuery reports affected rows. ExecuteRawQuery and
 * ExecuteStoredProcedure are identical SqlQuery calls whose results are fully read into a list
 * before they return.
 */
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;
using System.Collections.Generic;
using System.Linq;

namespace WelveRio.RepositoryHelpers
{
    public class QueryExecutorMySQL : IQueryExecutor
    {
        private readonly MySQLEQQueryEntities _context;

        public QueryExecutorMySQL(IMySQLEQQDbContext context)
        {
            _context = context.Create();
        }

        public int ExecuteNonQuery(string sqlQuery, params object[] parameters)
        {
            return _context.Database.ExecuteSqlCommand(sqlQuery, parameters);
        }

        public List<T> ExecuteRawQuery<T>(string sqlQuery, params object[] parameters)
        {
            return _context.Database.SqlQuery<T>(sqlQuery, parameters).ToList();
        }

        public List<T> ExecuteStoredProcedure<T>(string sqlQuery, params object[] parameters)
        {
            return _context.Database.SqlQuery<T>(sqlQuery, parameters).ToList();
        }
    }
}
