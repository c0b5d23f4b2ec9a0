/*
 * Rebuilds a PostgreSQL view from a saved query definition, taking the connection string from
 * configuration rather than from a parameter. The QueryGenerator's drop command runs before its
 * create command on one open connection, so the view is recreated from the current model. An
 * exception from the drop stops the create, and the generator is returned with the SQL it
 * produced.
 */
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepositoryHelpers;
using Npgsql;
using System.Configuration;

namespace WelveRio.RepositoryHelpers
{
    public class RealSegmentGeneratorPostgreSQL : ISegmentGeneratorPostgreSQL
    {
        public QueryGenerator RefreshSegment(GetCreatedQueryDetailViewModel model)
        {
            string connString = ConfigurationManager.ConnectionStrings["PostgreSQLEQQueryEntities"].ConnectionString;

            QueryGenerator queryGenerator = new QueryGenerator(model, DBSystemName.PostgreSQL);

            using (var conn = new NpgsqlConnection(connString))
            {
                conn.Open();

                // DROP VIEW
                using (var dropCommand = new NpgsqlCommand(queryGenerator.DropSegment, conn))
                {
                    dropCommand.ExecuteNonQuery();
                }

                // CREATE VIEW
                using (var createCommand = new NpgsqlCommand(queryGenerator.CreateSegment, conn))
                {
                    createCommand.ExecuteNonQuery();
                }
            }
            return queryGenerator;
        }
    }
}
