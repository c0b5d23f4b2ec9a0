/*
 * Runs a saved query's generated PostgreSQL function as a test run, and rebuilds a query's
 * execution parameters. ExecuteQueryPostgreSQL checks that the query row exists and gets the
 * function's parameter names from _postgreSQLHelper. It binds each name from the caller's values,
 * calls the function and unpacks the single JSON text column into rows and a total count.
 * CorrectParameterListPostgreSQL fills in a missing DatabaseId and then defers to
 * UpdateParameterListPostgreSQL.
 */
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.ModelContexts.PostgreSQLContext;

namespace WelveRio.Models.Repository
{
    // The PostgreSQL bodies of ExecuteQuery and of the parameter correction in GenerateQuery.
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Run the query's generated function (a test run from the query builder: no epilogue) and read its JSON answer {Result, Count}.
        /// </summary>
        private async Task<UseQueryResultViewModel> ExecuteQueryPostgreSQL(ParameterModel model, string userId, CancellationToken cancellationToken)
        {
            using (PostgreSQLEQQueryEntities ctx = _postgreSQLEQQDbContext.Create())
            {
                tQQSQLExec query = await ctx.tQQSQLExecs.FirstOrDefaultAsync(s => s.SQLExecId == model.Id, cancellationToken);
                if (query == null)
                    throw new Exception(string.Format(Constants.MessageString.NotFoundMessage, "Query"));

                // The bound names come from the function named by model.CommandName; the saved row
                // is used only to check that the query exists.
                List<string> functionParameters = _postgreSQLHelper.GetFunctionParameters(model.CommandName);
                using (DbCommand cmd = ctx.Database.Connection.CreateCommand())
                {
                    await ctx.Database.Connection.OpenAsync(cancellationToken);
                    // Doubling quotes keeps the name one quoted identifier, so names
                    // ["rowindex","rowsize"] and function f give SELECT * FROM
                    // public."f"(@rowindex, @rowsize).
                    cmd.CommandText = string.Format("SELECT * FROM public.\"{0}\"({1})", (model.CommandName ?? string.Empty).Replace("\"", "\"\""), string.Join(", ", functionParameters.Select(p => "@" + p)));
                    // A timeout of 0 lets the command run without a time limit.
                    cmd.CommandTimeout = 0;
                    foreach (string name in functionParameters)
                    {
                        // Matching ignores a leading '@' and case, so "@RowIndex" binds to
                        // rowindex; the first match wins, and a missing or empty value becomes
                        // DBNull.
                        EQQParameter given = model.Parameters.FirstOrDefault(p => p.ParameterName.TrimStart('@').Equals(name, StringComparison.OrdinalIgnoreCase));
                        NpgsqlParameter parameter = new NpgsqlParameter(name, string.IsNullOrEmpty(given?.Value) ? (object)DBNull.Value : given.Value);
                        if (name.Equals("isepilogue", StringComparison.OrdinalIgnoreCase))
                        {
                            // isepilogue is always sent as false, whatever value the caller gave,
                            // since a test run never reads the epilogue.
                            parameter.NpgsqlDbType = NpgsqlDbType.Boolean;
                            parameter.Value = false;
                        }
                        else if (name.Equals("rowindex", StringComparison.OrdinalIgnoreCase) || name.Equals("rowsize", StringComparison.OrdinalIgnoreCase) || given?.DataType == null)
                        {
                            // Paging values and parameters without a DataType are bound as varchar
                            // with their raw string value.
                            parameter.NpgsqlDbType = NpgsqlDbType.Varchar;
                        }
                        else
                        {
                            // The helper returns the Npgsql type and converted value under the
                            // keys NpgsqlDbType and Value; a null converted value is sent as
                            // DBNull.
                            Dictionary<string, object> typed = _postgreSQLHelper.GetNpgsqlDbTypeAndValue(given.DataType, given.Value);
                            parameter.NpgsqlDbType = (NpgsqlDbType)typed["NpgsqlDbType"];
                            parameter.Value = typed["Value"] ?? DBNull.Value;
                        }
                        cmd.Parameters.Add(parameter);
                    }

                    UseQueryResultViewModel result = new UseQueryResultViewModel { Data = new List<Dictionary<string, object>>() };
                    using (DbDataReader reader = await cmd.ExecuteReaderAsync(cancellationToken))
                    {
                        // Only the first column of the first row is read; no row or a null column
                        // leaves Data empty and TotalItems at its default.
                        if (await reader.ReadAsync(cancellationToken) && !reader.IsDBNull(0))
                        {
                            JObject json = JObject.Parse(reader.GetString(0));
                            // A Result that is not an array leaves Data as the empty list.
                            if (json["Result"] is JArray rows)
                                result.Data = rows.ToObject<List<Dictionary<string, object>>>();
                            if (json["Count"] != null && json["Count"].Type != JTokenType.Null)
                                result.TotalItems = json["Count"].ToObject<int>();
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Rebuild the query's execution parameters from its saved parameter list (as saving the parameter list does).
        /// </summary>
        private bool CorrectParameterListPostgreSQL(UpdateCreatedQueryBindingModel model, string userId)
        {
            // When no active database matches the catalog, FirstOrDefault leaves DatabaseId at 0.
            using (PostgreSQLEQQueryEntities ctx = _postgreSQLEQQDbContext.Create())
            {
                // a model mapped from the saved query names its database by catalog only
                model.DatabaseId = model.DatabaseId != 0 ? model.DatabaseId : ctx.tQQDatabases.Where(d => d.Database == model.SQLCatalog && d.IsActive).Select(d => d.DatabaseId).FirstOrDefault();
            }
            // Success means only that the update returned a non-null result.
            return UpdateParameterListPostgreSQL(model, userId) != null;
        }
    }
}
