/*
 * Rebuilds a MySQL view from a saved query definition. A QueryGenerator built from the model
 * supplies a drop statement and a create statement, which run in that order through one
 * MySqlScript on a single open connection. If the drop throws, the create never runs. The
 * generator is returned so the caller has the SQL that was used.
 */
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepositoryHelpers;
using MySql.Data.MySqlClient;

namespace WelveRio.RepositoryHelpers
{
    public class RealSegmentGeneratorMySQL : ISegmentGeneratorMySQL
    {
        public QueryGenerator RefreshSegment(GetCreatedQueryDetailViewModel model, string connString)
        {
            QueryGenerator queryGenerator = new QueryGenerator(model, DBSystemName.MySQL);
            using (var conn = new MySqlConnection(connString))
            {
                conn.Open();

                MySqlScript script = new MySqlScript(conn);

                // DROP VIEW
                script.Query = queryGenerator.DropSegment;
                script.Execute();

                // CREATE VIEW
                script.Query = queryGenerator.CreateSegment;
                script.Execute();
            }
            return queryGenerator;
        }
    }
}
