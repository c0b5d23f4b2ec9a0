/*
 * The whole round trip to a generated procedure in one static call. The caller owns the
 * connection: only the command and the reader are disposed here, so the connection stays open
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.Repository
{
    // Runs a generated stored procedure (a created view's pQQTestView, a created query's procedure) on the system database
    // with the request's parameters and reads its rows, then the total that a second result set gives.
    internal static class ProcedureResultReader
    {
        /// <summary>
        /// formatDateTime is passed unchanged to ResultHelper.Read.
        /// </summary>
        public static async Task<UseQueryResultViewModel> ReadAsync(DbConnection connection, string procedure, IEnumerable<EQQParameter> parameters, CancellationToken cancellationToken, string formatDateTime = null)
        {
            using (DbCommand cmd = connection.CreateCommand())
            {
                // Opens the connection only when it is not already open, so a caller may pass in
                // an open connection and keep using it.
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync(cancellationToken);
                cmd.CommandText = procedure;
                cmd.CommandType = CommandType.StoredProcedure;
                // A timeout of 0 means no limit, so a long-running procedure is not cut off by the
                // command.
                cmd.CommandTimeout = 0;
                // TotalRows is left out with or without its @, since the total comes from the
                // second result set. For example, both "@TotalRows" and "TotalRows" are skipped.
                foreach (EQQParameter parameter in parameters.Where(a => !a.ParameterName.TrimStart('@').Equals("TotalRows")))
                {
                    DbParameter dbParameter = cmd.CreateParameter();
                    // Leading @ signs are trimmed and exactly one is added, so "x", "@x" and "@@x"
                    // all become "@x".
                    dbParameter.ParameterName = "@" + parameter.ParameterName.TrimStart('@');
                    // A null value is sent as DBNull.Value, as ADO.NET parameters require.
                    dbParameter.Value = (object)parameter.Value ?? DBNull.Value;
                    cmd.Parameters.Add(dbParameter);
                }

                using (DbDataReader reader = await cmd.ExecuteReaderAsync(cancellationToken))
                {
                    UseQueryResultViewModel result = new UseQueryResultViewModel();
                    // ToList materializes the rows before NextResult moves the reader on to the
                    // next result set.
                    result.Data = ResultHelper.Read(reader, cancellationToken, formatDateTime: formatDateTime).ToList();
                    // With no second result set, TotalItems is 0, not the number of rows read.
                    result.TotalItems = reader.NextResult() ? ResultHelper.ReadTotalItems(reader) : 0;
                    return result;
                }
            }
        }
    }
}
