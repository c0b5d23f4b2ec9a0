// Job "Manage function categories" (api/v1/ManageFunctionCategory) on PostgreSQL and MySQL, and its rules.
using System;
using System.Linq;
using System.Net.Http;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Xunit;

namespace WelveRio.Tests.RepositoryJobs
{
    public class FunctionCategoryJobTests
    {
        /// <summary>
        /// Posts a new category, fails with the full response text unless success is true, and
        /// returns the new functionCategoryId.
        /// </summary>
        private static int Create(string name)
        {
            var created = JobHost.Send(HttpMethod.Post, "ManageFunctionCategory/CreateFunctionCategory", new { FunctionCategory = name }).Json();
            Assert.True((bool?)created["success"] == true, created.ToString());
            return (int)created["functionCategoryId"];
        }

        [Theory]
        [InlineData("PostgreSQL")]
        [InlineData("MySQL")]
        public void CreateRenameListAndDelete(string dbSystem)
        {
            // Points the job host at the chosen database system; the finally block switches back
            // to PostgreSQL for the tests that follow.
            JobHost.UseDBSystem(dbSystem);
            var name = "JobTestCategory " + dbSystem;
            // Starts at 0 so the cleanup in finally can run even when Create throws before an id
            // exists.
            int id = 0;
            try
            {
                id = Create(name);

                var renamed = JobHost.Send(HttpMethod.Put, "ManageFunctionCategory/UpdateFunctionCategory",
                    new { FunctionCategoryId = id, FunctionCategory = name + " renamed" }).Json();
                Assert.True((bool?)renamed["success"] == true, renamed.ToString());

                // Count=1000 puts the new category on page 1 among the other rows.
                var list = JobHost.Send(HttpMethod.Get, "ManageFunctionCategory/GetFunctionCategories?Page=1&Count=1000").Json();
                var row = list["data"].Single(c => (int)c["functionCategoryId"] == id);
                Assert.Equal(name + " renamed", (string)row["functionCategory"]);
                // No function uses the new category yet, so it must be deletable.
                Assert.True((bool)row["canDelete"]);
                // Filters is a comma-joined list of JSON objects without brackets; the CreatedDate
                // filter gets only the day number of the row's created date, for example 9 for a
                // row made on the 9th.
                var filters = "{\"FieldName\":\"FunctionCategory\",\"FilterValue\":\"" + name + " renamed\"},{\"FieldName\":\"CreatedDate\",\"FilterValue\":\"" + ((DateTime)row["createdDate"]).Day + "\"}";
                // The quotes, braces and spaces of the filter text must be escaped to survive in
                // the query string.
                var filtered = JobHost.Send(HttpMethod.Get, "ManageFunctionCategory/GetFunctionCategories?Page=1&Count=1000&Filters=" + Uri.EscapeDataString(filters)).Json();
                Assert.Equal(new[] { id }, filtered["data"].Select(c => (int)c["functionCategoryId"]));
                Assert.Equal(name + " renamed", (string)JobHost.Send(HttpMethod.Get, "ManageFunctionCategory/GetFunctionCategory/" + id).Json()["functionCategory"]);

                var deleted = JobHost.Send(HttpMethod.Delete, "ManageFunctionCategory/DeleteFunctionCategory/" + id).Json();
                Assert.True((bool?)deleted["success"] == true, deleted.ToString());
                // A missing category gives the literal body "null", not an error.
                Assert.Equal("null", JobHost.Send(HttpMethod.Get, "ManageFunctionCategory/GetFunctionCategory/" + id).Content.ReadAsStringAsync().Result);
                JobHost.AssertAudited("DeleteFunctionCategory", JobHost.AdminId);
            }
            finally
            {
                // Cleanup deletes again even after a successful delete; the response is ignored.
                JobHost.Send(HttpMethod.Delete, "ManageFunctionCategory/DeleteFunctionCategory/" + id);
                JobHost.UseDBSystem("PostgreSQL");
            }
        }

        [Fact]
        public void DuplicateNameIsRefused()
        {
            // No UseDBSystem call, so this runs on whatever database system the job host is
            // currently set to.
            var id = Create("JobTestCategory Dup");
            try
            {
                // Leading space and lower case still count as the same name, as the expected
                // refusal shows.
                var again = JobHost.Send(HttpMethod.Post, "ManageFunctionCategory/CreateFunctionCategory", new { FunctionCategory = " jobtestcategory dup" }).Json();
                Assert.False((bool)again["success"]);
                Assert.Equal("A function category with this name already exists", (string)again["message"]);
            }
            finally
            {
                JobHost.Send(HttpMethod.Delete, "ManageFunctionCategory/DeleteFunctionCategory/" + id);
            }
        }

        [Fact]
        public void CategoryInUseCannotBeDeleted()
        {
            var id = Create("JobTestCategory InUse");
            // The function and its link are written straight to the PostgreSQL context, so the
            // category created through the API must live in that same database.
            using (var db = new PostgreSQLEQQueryEntities())
            {
                var function = new tQQSQLFunction { FunctionName = "jobtest_inuse", WrapperTemplate = "jobtest_inuse()", IsScalar = true, DatabaseTypes = "PostgreSQL", IsActive = true, CreatedDate = DateTime.Now, CreatedBy = "admin" };
                // The tag row is what ties the function to the category and blocks its deletion.
                function.tQQSQLFunctionCatTags.Add(new tQQSQLFunctionCatTag { FunctionCategoryId = id });
                db.tQQSQLFunctions.Add(function);
                db.SaveChanges();
                try
                {
                    var canDelete = JobHost.Send(HttpMethod.Get, "ManageFunctionCategory/CanDeleteCategory/" + id).Json();
                    Assert.False((bool)canDelete["canDelete"]);
                    Assert.Equal(new[] { "jobtest_inuse" }, canDelete["usedByFunctions"].Select(f => (string)f));
                    var deleted = JobHost.Send(HttpMethod.Delete, "ManageFunctionCategory/DeleteFunctionCategory/" + id).Json();
                    Assert.False((bool)deleted["success"]);
                    // Only the start of the message is checked.
                    Assert.StartsWith("Cannot delete category that is used by functions", (string)deleted["message"]);
                }
                finally
                {
                    // Link rows and the function are removed first, so the final category delete
                    // finds the category unused.
                    db.tQQSQLFunctionCatTags.RemoveRange(function.tQQSQLFunctionCatTags.ToList());
                    db.tQQSQLFunctions.Remove(function);
                    db.SaveChanges();
                    JobHost.Send(HttpMethod.Delete, "ManageFunctionCategory/DeleteFunctionCategory/" + id);
                }
            }
        }
    }
}
