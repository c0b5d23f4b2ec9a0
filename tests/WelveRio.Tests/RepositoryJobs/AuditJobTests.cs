// Job "Audit log" (api/v1/Audit) on PostgreSQL, and the handlers WebApiConfig joins that write audit entries.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Xunit;

namespace WelveRio.Tests.RepositoryJobs
{
    // A route that answers 403, as no action of the site does yet (the handler audits every 403 of the pipeline).
    [RoutePrefix("api/v1/JobTestForbidden")]
    public class JobTestForbiddenController : ApiController
    {
        /// <summary>
        /// AllowAnonymous keeps authorization filters from answering first, so the 403 comes from
        /// the action itself.
        /// </summary>
        [Route(""), HttpGet, AllowAnonymous]
        public IHttpActionResult Get() => StatusCode(HttpStatusCode.Forbidden);
    }

    public class AuditJobTests
    {
        [Fact]
        public void ReadTheLogFilteredAndPagedAndAUsersActivity()
        {
            // A unique Action value ties the inserted rows to this run, so the filters and the
            // cleanup touch no other entries.
            var marker = "JobTestAudit" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var db = new PostgreSQLEQQueryEntities())
            {
                // Timestamps one second apart give a fixed newest-first order: entity 2, then 1,
                // then 0.
                for (int i = 0; i < 3; i++)
                    db.Database.ExecuteSqlCommand("INSERT INTO \"tQQAuditLog\" (\"UserId\", \"Action\", \"EntityType\", \"EntityId\", \"Timestamp\") VALUES (@p0, @p1, 'Test', @p2, @p3)",
                        JobHost.AdminId, marker, i.ToString(), DateTime.Now.AddSeconds(i));
                try
                {
                    // The lower bound is one hour back, in sortable "s" format, escaped for the
                    // query string.
                    var from = Uri.EscapeDataString(DateTime.Now.AddHours(-1).ToString("s"));
                    // With pageSize 2 the three rows split into pages of 2 and 1, so page 2 holds
                    // only the oldest row (entityId 0), while totalItems still counts all 3.
                    var page = JobHost.Send(HttpMethod.Get, "Audit/GetAuditLogs?fromDate=" + from + "&userId=" + JobHost.AdminId + "&action=" + marker + "&page=2&pageSize=2").Json();
                    Assert.Equal(3, (int)page["totalItems"]);
                    Assert.Equal("0", (string)page["data"].Single()["entityId"]); // newest first: 2, 1 | 0

                    // The activity answer groups entries by action; the group for the marker must
                    // count all three and list each entity once.
                    var activity = JobHost.Send(HttpMethod.Get, "Audit/GetUserActivity/" + JobHost.AdminId).Json();
                    var mine = activity.Single(a => (string)a["action"] == marker);
                    Assert.Equal(3, (int)mine["count"]);
                    Assert.Equal(new[] { "0", "1", "2" }, mine["recentActivities"].Select(r => (string)r["entityId"]).OrderBy(e => e));
                }
                finally
                {
                    // Cleanup runs in finally, so failed assertions still leave no marker rows
                    // behind.
                    db.Database.ExecuteSqlCommand("DELETE FROM \"tQQAuditLog\" WHERE \"Action\" = @p0", marker);
                }
            }
        }

        [Fact]
        public void OnlySecurityAdminViewersReadOthersActivity()
        {
            // Level 0 gives the second user no role rights. It reads its own activity, but the
            // full log and another user's activity answer 401.
            JobHost.AsUserWithLevel(0, userId =>
            {
                Assert.Equal(HttpStatusCode.Unauthorized, JobHost.Send(HttpMethod.Get, "Audit/GetAuditLogs", userId: userId).StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, JobHost.Send(HttpMethod.Get, "Audit/GetUserActivity/" + JobHost.AdminId, userId: userId).StatusCode);
                Assert.Equal(HttpStatusCode.OK, JobHost.Send(HttpMethod.Get, "Audit/GetUserActivity/" + userId, userId: userId).StatusCode);
            });
        }

        [Fact]
        public void ForbiddenRequestIsAudited()
        {
            // The request is sent as the admin; the test route's 403 must still leave a
            // ForbiddenAccess entry under the admin id.
            Assert.Equal(HttpStatusCode.Forbidden, JobHost.Send(HttpMethod.Get, "JobTestForbidden").StatusCode);
            JobHost.AssertAudited("ForbiddenAccess", JobHost.AdminId);
        }

        [Fact]
        public void UnauthenticatedRequestIsAudited()
        {
            // With no user id the request carries an unauthenticated principal, and the 401 is
            // logged with a null UserId.
            Assert.Equal(HttpStatusCode.Unauthorized, JobHost.Send(HttpMethod.Get, "Audit/GetAuditLogs", userId: null).StatusCode);
            JobHost.AssertAudited("Unauthorized", null);
        }
    }
}
