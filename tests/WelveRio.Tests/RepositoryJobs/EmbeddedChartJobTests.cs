// Job "Embedded chart" (api/v1/EmbeddedChart) on PostgreSQL: a chart token for the seeded saved query
// pQQ_Customer_Orders_EQQDemo (scripts/setup-db.sh), the chart rendered from it or from query-string parameters.
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;

namespace WelveRio.Tests.RepositoryJobs
{
    /// <summary>
    /// Every test goes through JobHost; the MySQL test restores the global database setting before
    /// it ends.
    /// </summary>
    public class EmbeddedChartJobTests
    {
        /// <summary>
        /// The shared chart request uses the seeded saved query with no parameters. It draws a bar
        /// chart labelled by customer_name, valued by total_amount, and titled Orders.
        /// </summary>
        private const string Chart = "queryName=pQQ_Customer_Orders_EQQDemo&parameters=&chartType=bar&labelColumn=customer_name&dataColumn=total_amount&title=Orders";

        /// <summary>
        /// Asks the admin-signed endpoint for a token over Chart plus any extra query-string pairs.
        /// A missing token throws with the whole answer, so the failure shows why.
        /// </summary>
        private static string Token(string extra = "")
        {
            var answer = JobHost.Send(HttpMethod.Get, "EmbeddedChart/GenerateToken?" + Chart + extra).Json();
            return (string)answer["token"] ?? throw new Exception(answer.ToString());
        }

        /// <summary>
        /// Renders with no signed-in user, so the token alone must carry the chart. The status is
        /// passed out separately and the body comes back as text.
        /// </summary>
        private static string RenderByToken(string token, out HttpStatusCode status)
        {
            var response = JobHost.Send(HttpMethod.Get, "EmbeddedChart/RenderByToken?token=" + Uri.EscapeDataString(token), userId: null);
            status = response.StatusCode;
            return response.Content.ReadAsStringAsync().Result;
        }

        // The rows the chart draws, as GenerateChartHtml writes them into the page.
        private static JArray ChartData(string html) => JArray.Parse(Regex.Match(html, @"const filteredData = (\[.*?\]);").Groups[1].Value);

        /// <summary>
        /// Reads the expected chart rows straight from the demo database in order_id order. Each
        /// row is shaped as the chart data: label from customer_name, data from total_amount.
        /// </summary>
        private static JArray DemoOrders()
        {
            var rows = new JArray();
            using (var connection = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=EQQDemo;Username=EQQLogin;Password=EqqLogin#2026"))
            {
                connection.Open();
                using (var command = new NpgsqlCommand("SELECT c.customer_name, o.total_amount FROM orders o JOIN customers c ON c.customer_id = o.customer_id ORDER BY o.order_id", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(new JObject { ["label"] = reader.GetString(0), ["data"] = reader.GetDecimal(1) });
            }
            return rows;
        }

        [Fact]
        public void TokenForTheSavedQueryRendersABarChartOfTheDemoOrders()
        {
            // The page must hold the title, the chart type and exactly the database rows. The
            // anonymous query run must also be audited with a null user.
            var html = RenderByToken(Token(), out var status);

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("<title>Orders</title>", html);
            Assert.Contains("const chartType = 'bar';", html);
            var expected = DemoOrders();
            // Guards against an empty table, where two empty arrays would match without proving
            // anything.
            Assert.True(expected.Count > 0);
            Assert.True(JToken.DeepEquals(expected, ChartData(html)), ChartData(html).ToString());
            JobHost.AssertAudited("QueryExecuted", null);
        }

        [Fact]
        public void RenderFromParametersDrawsTheSameRows()
        {
            // The query-string route renders without a token or a user and must answer with an
            // HTML page of the same rows.
            var response = JobHost.Send(HttpMethod.Get, "EmbeddedChart/Render?" + Chart, userId: null);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            Assert.True(JToken.DeepEquals(DemoOrders(), ChartData(response.Content.ReadAsStringAsync().Result)));
        }

        [Fact]
        public void ChangedTokenIsRefused()
        {
            var token = Token();
            // Replaces the character a third of the way in with a different letter (A becomes B,
            // anything else becomes A). The token then differs from the issued one in exactly one
            // place.
            var i = token.Length / 3;
            var changed = token.Substring(0, i) + (token[i] == 'A' ? 'B' : 'A') + token.Substring(i + 1);

            var answer = RenderByToken(changed, out var status);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("Invalid chart token", answer);
        }

        [Fact]
        public void ExpiredTokenIsRefused()
        {
            // A negative expirationDays makes the token expired as soon as it is issued.
            var answer = RenderByToken(Token("&expirationDays=-1"), out var status);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("Chart token has expired", answer);
        }

        [Fact]
        public void TokenForAMissingQueryIsRefused()
        {
            // A token is still issued for a query name that does not exist; the refusal comes only
            // at render, and its message names the query.
            var token = JobHost.Send(HttpMethod.Get, "EmbeddedChart/GenerateToken?" + Chart.Replace("pQQ_Customer_Orders_EQQDemo", "pQQ_No_Such_Query")).Json()["token"];
            var answer = RenderByToken((string)token, out var status);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("pQQ_No_Such_Query", answer);
        }

        [Fact]
        public void OnMySqlTheChartStopsAtTheMissingUseQueryRepository()
        {
            // The setting is global, so finally switches it back to PostgreSQL for the tests that
            // follow.
            JobHost.UseDBSystem("MySQL");
            try
            {
                var response = JobHost.Send(HttpMethod.Get, "EmbeddedChart/Render?" + Chart);
                Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
                // The answer is BadRequest, with a message naming both the missing repository and
                // the database system.
                Assert.Equal("The UseQuery repository is not available for the database system MySQL.", (string)response.Json()["message"]);
            }
            finally
            {
                JobHost.UseDBSystem("PostgreSQL");
            }
        }
    }
}
