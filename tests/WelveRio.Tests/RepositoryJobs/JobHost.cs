// The site's pipeline (AutoMapperConfig.Initialize, WebApiConfig.Register with the site's container) in memory, with the
// request signed in as a given user by setting its principal (tokens are the sign-in job's), and HttpContext.Current
// set as ASP.NET sets it (the controllers read the query string and user agent from it).
using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // tests switch the system database's server setting

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The C# compiler recognises this attribute by its full name, so declaring it lets Register
    /// run as a module initializer.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace WelveRio.Tests.RepositoryJobs
{
    // Set up when the test assembly loads, before any test (JobHost or AccountHarness) touches the site's code.
    internal static class InTestServices
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            // ASP.NET's runtime, once started, reads configuration as a hosted site would (from Web.config files by request
            // path); keep the test assembly's App.config (what the site's Web.config holds) as the configuration.
            new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            // The private configSystem field is swapped for a fresh client configuration system
            // that reads the test assembly's App.config.
            typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
                Activator.CreateInstance(typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
        }
    }

    public static class JobHost
    {
        public const string AdminId = AccountHarness.AdminId;
        private static readonly HttpConfiguration Config;
        private static readonly HttpServer Server;

        static JobHost()
        {
            AutoMapperConfig.Initialize();
            Config = new HttpConfiguration();
            WebApiConfig.Register(Config);
            // Added last, this handler runs after the site's handlers on the way in, just before
            // dispatch.
            Config.MessageHandlers.Add(new SignInHandler());
            Server = new HttpServer(Config);
        }

        // Runs body as a second, active user whose role levels are all the given level (0 = none, 1 = View); removed after.
        public static void AsUserWithLevel(int level, Action<string> body)
        {
            // A fixed id lets the finally remove exactly this user. A row left over from an
            // aborted run would make the insert fail.
            const string id = "jobtest-user-0000-0000-000000000001";
            using (var db = new Models.ModelContexts.PostgreSQLContext.PostgreSQLEQQueryEntities())
            {
                db.Database.ExecuteSqlCommand(
                    "INSERT INTO \"tQQAspNetUser\" (\"Id\", \"UserName\", \"EmailConfirmed\", \"PhoneNumberConfirmed\", \"TwoFactorEnabled\", \"LockoutEnabled\", \"AccessFailedCount\", \"DatabaseId\") " +
                    "VALUES (@p0, 'jobtest_user', false, false, false, false, 0, 1);" +
                    "INSERT INTO \"tQQAspNetUserRole\" SELECT @p0, \"Id\", @p1, @p1, @p1, @p1, @p1, @p1, @p1 FROM \"tQQAspNetRole\" LIMIT 1;", id, (short)level);
                try
                {
                    body(id);
                }
                finally
                {
                    db.Database.ExecuteSqlCommand("DELETE FROM \"tQQAspNetUserRole\" WHERE \"UserId\" = @p0; DELETE FROM \"tQQAspNetUser\" WHERE \"Id\" = @p0;", id);
                }
            }
        }

        // The audit entry of an action by a user: a row of tQQAuditLog written in the last minute.
        public static void AssertAudited(string action, string userId)
        {
            // This makes up to 50 tries 100 ms apart, about 5 seconds in all.
            for (int wait = 0; wait < 50; wait++) // the unauthorized-request filter logs on the thread pool
            {
                using (var db = new Models.ModelContexts.PostgreSQLContext.PostgreSQLEQQueryEntities())
                {
                    var since = DateTime.Now.AddMinutes(-1);
                    // Contains lets longer action names match, and a null userId matches entries
                    // that have no user.
                    if (db.tQQAuditLogs.Any(a => a.Action.Contains(action) && a.UserId == userId && a.Timestamp >= since)) return;
                }
                Thread.Sleep(100);
            }
            Assert.Fail("no audit entry " + action + " for " + userId);
        }

        public static void UseDBSystem(string dbSystem)
        {
            // The setting changes for the whole process, not only for the current test.
            Properties.Settings.Default["SystemDatabaseServerType"] = dbSystem;
        }

        public static HttpResponseMessage Send(HttpMethod method, string pathAndQuery, object body = null, string userId = AdminId)
        {
            var request = new HttpRequestMessage(method, "http://localhost/api/v1/" + pathAndQuery);
            if (body != null)
                request.Content = new StringContent(JToken.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            // SignInHandler reads the user id from the request properties; null means an anonymous
            // request.
            request.Properties[SignInHandler.UserKey] = userId;
            // The context is built from the request's path and query. It is cleared in the
            // finally, so no context remains for the next call.
            HttpContext.Current = new HttpContext(
                new HttpRequest("", request.RequestUri.GetLeftPart(UriPartial.Path), request.RequestUri.Query.TrimStart('?')),
                new HttpResponse(TextWriter.Null));
            try
            {
                // Passing false keeps the client from disposing the shared server.
                using (var client = new HttpClient(Server, false))
                    return client.SendAsync(request).Result;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        public static JToken Json(this HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        // Sets what the host would have set for a signed-in request: HttpContext.Current and the request's principal.
        private class SignInHandler : DelegatingHandler
        {
            public const string UserKey = "test:userId";

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var userId = request.Properties[UserKey] as string;
                // An identity with no authentication type is unauthenticated, so the request
                // counts as anonymous.
                var identity = userId == null ? new ClaimsIdentity()
                    : new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId), new Claim(ClaimTypes.Name, "admin") }, "Bearer");
                var principal = new ClaimsPrincipal(identity);
                // The principal is set in all three places the pipeline and controllers may read
                // it from.
                HttpContext.Current.User = principal;
                request.GetRequestContext().Principal = principal;
                Thread.CurrentPrincipal = principal;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
