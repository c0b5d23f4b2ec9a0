/*
 * Three ways to run SQL text with positional parameters on the system database.
 */
using System.Collections.Generic;

namespace WelveRio.Models.IRepositoryHelpers
{
    // Raw SQL on the system database (QueryExecutorMSSQL/MySQL/PostgreSQL).
    public interface IQueryExecutor
    {
        int ExecuteNonQuery(string sqlQuery, params object[] parameters);
        /// <summary>
        /// The two generic methods map each row to T, while ExecuteNonQuery returns only an int.
        /// </summary>
        List<T> ExecuteRawQuery<T>(string sqlQuery, params object[] parameters);
        List<T> ExecuteStoredProcedure<T>(string sqlQuery, params object[] parameters);
    }
}
