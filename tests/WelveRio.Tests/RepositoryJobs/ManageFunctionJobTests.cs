// Job "Import and manage SQL functions" (api/v1/ManageFunction) on PostgreSQL: the function is created on the system
// database by the repository's query executor and saved to the control row's SavedSQLObjectsFolderPath.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Npgsql;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Xunit;

namespace WelveRio.Tests.RepositoryJobs
{
    /// <summary>
    /// Each test removes what it created, in the database, in the function list and among the saved
    /// script files, inside finally.
    /// </summary>
    public class ManageFunctionJobTests
    {
        /// <summary>
        /// A plpgsql function preceded by a comment line. With price 100 and discount 10 it returns
        /// 100 - 100 * 10 / 100 = 90, which the test calls after import.
        /// </summary>
        private const string Script =
            "-- Net price after a percentage discount\n" +
            "CREATE OR REPLACE FUNCTION public.fqq_jobtest_net_price(price numeric, discount integer)\n" +
            "RETURNS numeric LANGUAGE plpgsql AS $$ BEGIN RETURN price - price * discount / 100; END; $$;";

        /// <summary>
        /// Runs raw SQL on the system database and returns the first column of the first row. A
        /// statement that returns no rows gives null.
        /// </summary>
        private static object Sql(string sql)
        {
            using (var db = new PostgreSQLEQQueryEntities())
            {
                // Opening the context's own connection lets one command carry several statements,
                // as the scan test's setup and cleanup need.
                var connection = (NpgsqlConnection)db.Database.Connection;
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Deletes the script files the import saved for a function. Files match the name, a space,
        /// then anything ending in .sql, in the folder of the first control row.
        /// </summary>
        private static void RemoveSavedScripts(string functionName)
        {
            string folder;
            using (var db = new PostgreSQLEQQueryEntities())
                folder = db.tQQControls.First().SavedSQLObjectsFolderPath;
            // The folder may not exist yet when no import ever saved a script.
            if (Directory.Exists(folder))
                foreach (var file in Directory.GetFiles(folder, functionName + " *.sql"))
                    File.Delete(file);
        }

        [Fact]
        public void UploadImportDetailUsageStatusAndDelete()
        {
            // The script is sent as UTF-8 bytes; the info step parses it for database 1 and
            // reports the name and the arguments in order.
            var data = Encoding.UTF8.GetBytes(Script);
            var info = JobHost.Send(HttpMethod.Post, "ManageFunction/GetImportFunctionInfoFromUploadFile", new { Data = data, UsingDatabaseId = 1 }).Json();
            Assert.True("fqq_jobtest_net_price" == (string)info["functionName"], info.ToString());
            Assert.Equal(new[] { "price", "discount" }, info["functionArguments"].Select(a => (string)a["parameterName"]));

            // Creating sends the same bytes and reuses the description the info step returned. The
            // new functionId must come back, or the test throws with the answer.
            var created = JobHost.Send(HttpMethod.Post, "ManageFunction/CreateImportedFunction",
                new { Data = data, IsGlobalFunction = true, FunctionDescr = (string)info["functionDescr"] }).Json();
            var id = (int?)created["functionId"] ?? throw new Exception(created.ToString());
            try
            {
                // The function now exists in the database: 100 less 10 percent is 90.
                Assert.Equal(90m, Convert.ToDecimal(Sql("SELECT public.fqq_jobtest_net_price(100, 10)")));
                using (var db = new PostgreSQLEQQueryEntities())
                {
                    var folder = db.tQQControls.First().SavedSQLObjectsFolderPath;
                    // Exactly one saved script file exists for this name.
                    Assert.Single(Directory.GetFiles(folder, "fqq_jobtest_net_price *.sql"));
                }

                var detail = JobHost.Send(HttpMethod.Get, "ManageFunction/GetDetailImportedFunction/" + id + "?DatabaseId=1").Json();
                // The detail gives the name schema-qualified, with the function name in double
                // quotes.
                Assert.Equal("public.\"fqq_jobtest_net_price\"", (string)detail["functionName"]);
                Assert.True((bool)detail["isActive"]);
                var usage = JobHost.Send(HttpMethod.Get, "ManageFunction/GetFunctionUsage/" + id).Json();
                Assert.Equal(0, (int)usage["totalUsageCount"]);

                // Deactivation answers true, and the detail then shows isActive false.
                Assert.True((bool)JobHost.Send(HttpMethod.Post, "ManageFunction/UpdateFunctionStatus", new { FunctionId = id, IsActive = false }).Json());
                Assert.False((bool)JobHost.Send(HttpMethod.Get, "ManageFunction/GetDetailImportedFunction/" + id + "?DatabaseId=1").Json()["isActive"]);

                // The inactive function still appears in the function list.
                var list = JobHost.Send(HttpMethod.Get, "ManageFunction/GetBuiltInFunctions?Page=1&Count=1000").Json();
                Assert.Contains(list["data"], f => (int)f["functionId"] == id);

                var deleted = JobHost.Send(HttpMethod.Delete, "ManageFunction/DeleteImportedFunction/" + id).Json();
                Assert.True((bool)deleted["isSuccess"], deleted.ToString());
                // Deleting also drops the database function: pg_proc has no row of that name. The
                // count arrives as a long, hence 0L.
                Assert.Equal(0L, Sql("SELECT count(*) FROM pg_proc WHERE proname = 'fqq_jobtest_net_price'"));
            }
            finally
            {
                // Repeats the delete and file cleanup in case an assertion stopped the test before
                // its own delete.
                JobHost.Send(HttpMethod.Delete, "ManageFunction/DeleteImportedFunction/" + id);
                RemoveSavedScripts("fqq_jobtest_net_price");
            }
        }

        [Fact]
        public void ScanTheDatabaseAndBulkImportTwo()
        {
            // Two functions are created straight in the database, outside the site, so the scan
            // finds them as not yet imported.
            Sql("CREATE OR REPLACE FUNCTION public.fqq_jobtest_scan_a(x integer) RETURNS integer LANGUAGE sql AS $$ SELECT x + 1 $$;" +
                "CREATE OR REPLACE FUNCTION public.fqq_jobtest_scan_b(s text) RETURNS text LANGUAGE sql AS $$ SELECT upper(s) $$;");
            // Records whether a General category existed before, so cleanup removes only one this
            // test caused.
            bool generalExisted;
            using (var db = new PostgreSQLEQQueryEntities())
                generalExisted = db.tQQSQLFunctionCategorys.Any(c => c.FunctionCategory == "General");
            try
            {
                var scan = JobHost.Send(HttpMethod.Get, "ManageFunction/ScanExistingFunctions").Json();
                var found = scan["discoveredFunctions"].Where(f => ((string)f["functionName"]).StartsWith("fqq_jobtest_scan_")).ToList();
                // Both are found in name order, and scan_a has its single parameter x.
                Assert.Equal(new[] { "fqq_jobtest_scan_a", "fqq_jobtest_scan_b" }, found.Select(f => (string)f["functionName"]));
                Assert.Equal(new[] { "x" }, found[0]["parameters"].Select(p => (string)p["parameterName"]));

                // Each found function is imported with the definition text the scan returned for
                // it.
                var bulk = JobHost.Send(HttpMethod.Post, "ManageFunction/BulkImportExistingFunctions", new
                {
                    Functions = found.Select(f => new { FunctionName = (string)f["functionName"], FunctionContent = (string)f["definition"], IsGlobalFunction = true })
                }).Json();
                Assert.True(2 == (int)bulk["successCount"], bulk.ToString());
                // Both imported functions are tagged General; the bulk import places them there,
                // and the category is created when absent.
                using (var db = new PostgreSQLEQQueryEntities())
                    Assert.Equal(2, db.tQQSQLFunctions.Count(f => f.FunctionName.StartsWith("fqq_jobtest_scan_") && f.tQQSQLFunctionCatTags.Any(t => t.tQQSQLFunctionCategory.FunctionCategory == "General")));
                var categories = JobHost.Send(HttpMethod.Get, "ManageFunction/GetFunctionCategories?Page=1&Count=1000").Json();
                Assert.Contains(categories["data"], c => (string)c["functionCategory"] == "General");
                // Once imported, a rescan no longer offers them.
                var rescan = JobHost.Send(HttpMethod.Get, "ManageFunction/ScanExistingFunctions").Json();
                Assert.DoesNotContain(rescan["discoveredFunctions"], f => ((string)f["functionName"]).StartsWith("fqq_jobtest_scan_"));
            }
            finally
            {
                using (var db = new PostgreSQLEQQueryEntities())
                {
                    // Deletes each imported scan function by id through the endpoint. The database
                    // functions and saved scripts are removed after.
                    foreach (var id in db.tQQSQLFunctions.Where(f => f.FunctionName.StartsWith("fqq_jobtest_scan_")).Select(f => f.FunctionId).ToList())
                        JobHost.Send(HttpMethod.Delete, "ManageFunction/DeleteImportedFunction/" + id);
                    if (!generalExisted)
                    {
                        db.tQQSQLFunctionCategorys.RemoveRange(db.tQQSQLFunctionCategorys.Where(c => c.FunctionCategory == "General"));
                        db.SaveChanges();
                    }
                }
                // PostgreSQL identifies a function by its name and argument types, so each DROP
                // lists the types.
                Sql("DROP FUNCTION IF EXISTS public.fqq_jobtest_scan_a(integer); DROP FUNCTION IF EXISTS public.fqq_jobtest_scan_b(text);");
                RemoveSavedScripts("fqq_jobtest_scan_a");
                RemoveSavedScripts("fqq_jobtest_scan_b");
            }
        }

        // RETURNS int is a scalar function, and the script is created with its string literals as written
        [Theory]
        [InlineData("fqq_jobtest_twice", "(n int) RETURNS int LANGUAGE sql AS $$ SELECT n * 2 $$;", "(21)", "42")]
        [InlineData("fqq_jobtest_greet", "(s text) RETURNS text LANGUAGE sql AS $$ SELECT 'order from ' || s $$;", "('Ann')", "order from Ann")]
        public void ScalarFunctionIsCreatedAsWritten(string name, string rest, string call, string expected)
        {
            // Runs once per data row: the name, the text after it, the call arguments, and the
            // expected result as text.
            var created = JobHost.Send(HttpMethod.Post, "ManageFunction/CreateImportedFunction",
                new { Data = Encoding.UTF8.GetBytes("CREATE OR REPLACE FUNCTION public." + name + rest), IsGlobalFunction = true }).Json();
            var id = (int?)created["functionId"];
            try
            {
                Assert.True(id != null, created.ToString());
                // 21 doubled is 42. The text case joins 'order from ' with Ann, which shows the
                // quotes inside the body survive creation.
                Assert.Equal(expected, Convert.ToString(Sql("SELECT public." + name + call)));
            }
            finally
            {
                // Deletes only when an id came back; saved scripts are removed either way.
                if (id != null) JobHost.Send(HttpMethod.Delete, "ManageFunction/DeleteImportedFunction/" + id);
                RemoveSavedScripts(name);
            }
        }

        [Fact]
        public void ScriptThatDoesNotParseIsRefused()
        {
            // The script lacks a LANGUAGE clause, and the parser's message comes back inside a 404
            // answer.
            var response = JobHost.Send(HttpMethod.Post, "ManageFunction/GetImportFunctionInfoFromUploadFile", new
            {
                Data = Encoding.UTF8.GetBytes("CREATE FUNCTION fqq_jobtest_bad(id integer) RETURNS integer AS $$ BEGIN RETURN id; END; $$;"),
                UsingDatabaseId = 1
            });
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Contains("LANGUAGE clause is missing.", (string)response.Json()["message"]);
        }

        [Fact]
        public void UserWithoutManageFunctionLevelIsRefused()
        {
            // Level 1 is View, below what import needs. The refusal is a 404 whose message names
            // the required level.
            JobHost.AsUserWithLevel(1, userId =>
            {
                var response = JobHost.Send(HttpMethod.Post, "ManageFunction/GetImportFunctionInfoFromUploadFile",
                    new { Data = Encoding.UTF8.GetBytes(Script), UsingDatabaseId = 1 }, userId);
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.StartsWith("Requires role level '", (string)response.Json()["message"]);
                Assert.EndsWith(" - Use' for this action.", (string)response.Json()["message"]);
            });
        }

        [Fact]
        public void OnMySqlTheMissingRepositoryIsNamedInTheAnswer()
        {
            // On MySQL the ManageFunction repository does not exist, and the 404 answer names it
            // and the database system.
            JobHost.UseDBSystem("MySQL");
            try
            {
                var response = JobHost.Send(HttpMethod.Get, "ManageFunction/GetFunctionCategories");
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Equal("The ManageFunction repository is not available for the database system MySQL.", (string)response.Json()["message"]);
            }
            finally
            {
                JobHost.UseDBSystem("PostgreSQL");
            }
        }
    }
}
