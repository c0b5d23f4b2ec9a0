// Runs AccountController actions as the site does, on the system database chosen by Settings.SystemDatabaseServerType:
// the controller from the app's Unity container, the OWIN app started (Startup: bearer options, user manager, maps),
// an ASP.NET HttpContext for the request, and SQL to set up and clean up the rows the tests touch.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.AspNet.Identity;
using Microsoft.Owin.Host.SystemWeb;
using Unity;
using WelveRio.Controllers;
using WelveRio.Properties;

namespace WelveRio.Tests
{
    /// <summary>
    /// Owns one test's changes to the system database. The constructor switches the database type
    /// setting and records the highest audit and login ids. Dispose runs the KeepRow restores,
    /// deletes fixture users, removes audit and login rows above the recorded ids, and puts the
    /// setting back. Create one per test and dispose it even when the test fails.
    /// </summary>
    internal sealed class AccountHarness : IDisposable
    {
        /// <summary>
        /// AdminId keys the admin's security option row in AdminSecurityOptionKey, and UserRoleId
        /// is the role that CreateFixtureUser gives each new user.
        /// </summary>
        public const string AdminId = "1c137bf7-9bc8-45f3-958a-33847f6b8c3b";
        public const string AdminRoleId = "31e4fb73-b402-4bab-a2f3-549498ed4421";
        public const string UserRoleId = "5745e707-867b-403f-afa1-e556b6cccf51";
        public const string SeedPassword = "QuickQuery@123";

        private readonly string previousDbSystem;
        /// <summary>
        /// These are the highest ids at construction; rows above them count as this test's rows, so
        /// the SinceStart methods count them and Dispose deletes them.
        /// </summary>
        private readonly long maxAuditId, maxLoginId;
        private readonly List<string> fixtureUsers = new List<string>();
        /// <summary>
        /// KeepRow fills this list, and Dispose runs the entries first, in the order they were
        /// added.
        /// </summary>
        private readonly List<Action> restores = new List<Action>();
        /// <summary>
        /// Each Controller call replaces this, so Call and the synchronization context always use
        /// the request of the latest controller.
        /// </summary>
        private HttpContext http;

        public AccountHarness(string dbSystem)
        {
            DbSystem = dbSystem;
            // The current value is saved before it is overwritten, so Dispose can put it back even
            // when the cleanup SQL throws.
            previousDbSystem = (string)Settings.Default["SystemDatabaseServerType"];
            Settings.Default["SystemDatabaseServerType"] = dbSystem;
            Settings.Default["EmailApiUrl"] = "http://127.0.0.1:8025/AcmeUtilsAPI/api/Email/SendEmail";
            // COALESCE turns MAX on an empty table into 0, so on an empty table every later row
            // still compares as newer.
            maxAuditId = Scalar("SELECT COALESCE(MAX(" + Q("AuditId") + "),0) FROM " + T("AuditLog"));
            maxLoginId = Scalar("SELECT COALESCE(MAX(" + Q("Id") + "),0) FROM " + T("LoginHistory"));
            // The OWIN app is started before any controller action runs.
            OwinHttpModule.EnsureStarted();
        }

        public string DbSystem { get; }

        /// <summary>
        /// True only for the exact text "PostgreSQL"; any other value gets MySQL-style table names
        /// and quoting in T and Q.
        /// </summary>
        private bool Pg => DbSystem == "PostgreSQL";

        // ---- running actions

        public AccountController Controller(string userId, string query = "")
        {
            // A new container per controller resolves the controller with the app's own
            // registrations and shares nothing with earlier calls.
            var controller = UnityWebActivator.RegisterTypes(new UnityContainer()).Resolve<AccountController>();
            var config = new HttpConfiguration();
            // The same query string goes on the Web API request and on the ASP.NET HttpRequest, so
            // code that reads either one sees the same values.
            var request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/v1/Account?" + query);
            request.SetConfiguration(config);
            controller.Request = request;
            controller.Configuration = config;
            // A null userId gives an identity with no authentication type, which counts as not
            // signed in; otherwise a Bearer identity carries only the user id claim.
            var identity = userId == null ? new ClaimsIdentity()
                : new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, userId) }, "Bearer");
            controller.User = new ClaimsPrincipal(identity);
            http = new HttpContext(new HttpRequest("", "http://localhost/api/v1/Account", query), new HttpResponse(new StringWriter()))
            {
                User = controller.User
            };
            // This is set here for code that runs before Call, and Call sets it again because it
            // clears it when it finishes.
            HttpContext.Current = http;
            return controller;
        }

        /// <summary>
        /// A synchronous action is wrapped in a finished task, so both overloads go through the
        /// same context handling.
        /// </summary>
        public HttpResponseMessage Call(Func<IHttpActionResult> action) => Call(() => Task.FromResult(action()));

        // Runs the action with HttpContext.Current set on every continuation (as ASP.NET's synchronization context does).
        public HttpResponseMessage Call(Func<Task<IHttpActionResult>> action)
        {
            // While the action runs, continuations after an await resume through the request
            // context with http restored; GetResult blocks until the action and its response are
            // done.
            var previous = SynchronizationContext.Current;
            var context = new RequestSynchronizationContext(() => http);
            SynchronizationContext.SetSynchronizationContext(context);
            HttpContext.Current = http;
            try
            {
                var result = action().GetAwaiter().GetResult();
                // ExecuteAsync turns the action result into the HttpResponseMessage that the tests
                // inspect.
                return result.ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (HttpResponseException ex)
            {
                // An HttpResponseException gives its response back the same way a normal result
                // would.
                return ex.Response;
            }
            finally
            {
                // The caller's synchronization context is restored and HttpContext.Current is
                // cleared, so no request is left behind on this thread.
                SynchronizationContext.SetSynchronizationContext(previous);
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// Returns null when the response has no content; otherwise it blocks until the body has
        /// been read.
        /// </summary>
        public static string Body(HttpResponseMessage response) => response.Content?.ReadAsStringAsync().Result;

        private sealed class RequestSynchronizationContext : SynchronizationContext
        {
            private readonly Func<HttpContext> http;

            public RequestSynchronizationContext(Func<HttpContext> http)
            {
                this.http = http;
            }

            /// <summary>
            /// The callback goes to the thread pool instead of running inline, but it still runs
            /// through Send, so the context and HttpContext are set there too.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => Send(d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                // Only the synchronization context is put back afterwards; HttpContext.Current
                // stays as Send set it.
                var previous = Current;
                SetSynchronizationContext(this);
                HttpContext.Current = http();
                try { d(state); }
                finally { SetSynchronizationContext(previous); }
            }
        }

        // ---- the system database

        public string T(string table)
        {
            // Example: T("AuditLog") gives "tQQAuditLog" in double quotes on PostgreSQL and
            // tqqauditlog on MySQL. The two AspNet tables need their own cases because their MySQL
            // names end in a plural "s".
            switch (table)
            {
                case "AspNetUser": return Pg ? "\"tQQAspNetUser\"" : "tqqaspnetusers";
                case "AspNetUserRole": return Pg ? "\"tQQAspNetUserRole\"" : "tqqaspnetuserroles";
                default: return Pg ? "\"tQQ" + table + "\"" : "tqq" + table.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Double quotes keep PostgreSQL names case-sensitive, and MySQL uses backticks.
        /// </summary>
        public string Q(string column) => Pg ? "\"" + column + "\"" : "`" + column + "`";

        private DbConnection Open()
        {
            // The connection comes from the app's own identity context, so the harness reads and
            // writes the same database the controller uses.
            var db = new IdentityEQQDbContext();
            var connection = db.Database.Connection;
            connection.Open();
            return connection;
        }

        private DbCommand Command(DbConnection connection, string sql, object[] args)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                var p = command.CreateParameter();
                p.ParameterName = "p" + i;
                p.Value = args[i] ?? DBNull.Value;
                command.Parameters.Add(p);
            }
            return command;
        }

        public int Exec(string sql, params object[] args)
        {
            using (var connection = Open())
                return Command(connection, sql, args).ExecuteNonQuery();
        }

        /// <summary>
        /// Convert.ToInt64 accepts whatever integer type the provider returns for COUNT or MAX.
        /// </summary>
        public long Scalar(string sql, params object[] args)
        {
            using (var connection = Open())
                return Convert.ToInt64(Command(connection, sql, args).ExecuteScalar());
        }

        public Dictionary<string, object> Row(string table, string keyColumn, object key)
        {
            using (var connection = Open())
            using (var reader = Command(connection, "SELECT * FROM " + T(table) + " WHERE " + Q(keyColumn) + " = @p0", new[] { key }).ExecuteReader())
            {
                // Returns null when no row matches; otherwise it maps each column name to its
                // value, with database nulls as null.
                if (!reader.Read()) return null;
                return Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i));
            }
        }

        // Puts the row back as it is now when the test ends.
        public void KeepRow(string table, string keyColumn, object key)
        {
            // Takes a snapshot now. The restore updates every other column by key, with the key
            // bound to @p0 and the columns to @p1 onward in the same order.
            var row = Row(table, keyColumn, key);
            var columns = row.Keys.Where(c => c != keyColumn).ToList();
            restores.Add(() => Exec("UPDATE " + T(table) + " SET " + string.Join(", ", columns.Select((c, i) => Q(c) + " = @p" + (i + 1)))
                + " WHERE " + Q(keyColumn) + " = @p0", new[] { key }.Concat(columns.Select(c => row[c])).ToArray()));
        }

        public string AdminSecurityOptionKey() => Row("SecurityOption", "AspNetUserId", AdminId)["Id"].ToString();

        // A user with a role (no SecurityAdmin), the database 1 and a security option (8 characters, all kinds).
        public string CreateFixtureUser(string name, string password, bool withDatabase = true, bool locked = false)
        {
            // The id is recorded before any insert, so Dispose deletes the user's rows even when a
            // later insert fails.
            string id = Guid.NewGuid().ToString();
            fixtureUsers.Add(id);
            // Parameters are reused: @p3 (false) fills EmailConfirmed, PhoneNumberConfirmed,
            // TwoFactorEnabled and DefaultPassword, @p2 (the email) is also the UserName, and @p6
            // sets LockoutEnabled from locked.
            Exec("INSERT INTO " + T("AspNetUser") + " (" + string.Join(",", new[] { "Id", "OwnName", "Email", "EmailConfirmed", "PasswordHash", "SecurityStamp",
                "PhoneNumberConfirmed", "TwoFactorEnabled", "LockoutEnabled", "AccessFailedCount", "UserName", "DefaultPassword" }.Select(Q))
                + ") VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p3,@p3,@p6,0,@p2,@p3)",
                id, name, name + "@eqq.test", false, new PasswordHasher().HashPassword(password), Guid.NewGuid().ToString(), locked);
            // Every permission flag is 1 except SecurityAdmin, which is 0.
            Exec("INSERT INTO " + T("AspNetUserRole") + " (" + string.Join(",", new[] { "UserId", "RoleId", "UseQQ", "ManageQQ", "ManageView", "SettingsAdmin",
                "SecurityAdmin", "UpdateAppData", "ManageFunction" }.Select(Q)) + ") VALUES (@p0,@p1,1,1,1,1,0,1,1)", id, UserRoleId);
            if (withDatabase)
                Exec("INSERT INTO " + T("UserDatabase") + " (" + Q("UserId") + "," + Q("DatabaseId") + ") VALUES (@p0,1)", id);
            // @p1 (false) fills IsPasswordExpired and RequestChangePassword, @p2 (now) fills the
            // three dates, and @p3 (true) fills the four Require flags; RequiredLength is 8 and
            // PasswordEffectiveDays is -1.
            Exec("INSERT INTO " + T("SecurityOption") + " (" + string.Join(",", new[] { "AspNetUserId", "IsPasswordExpired", "PasswordEffectiveDays", "CreatedDate",
                "LastModifiedDate", "RequiredLength", "RequireDigit", "RequireLowerCase", "RequireUpperCase", "RequireNonLetterOrDigit", "RequestChangePassword",
                "PasswordCreatedDate" }.Select(Q)) + ") VALUES (@p0,@p1,-1,@p2,@p2,8,@p3,@p3,@p3,@p3,@p1,@p2)", id, false, DateTime.Now, true);
            return id;
        }

        /// <summary>
        /// Deletes the user's SecurityOption rows by AspNetUserId, then UserDatabase,
        /// AspNetUserRole and LoginHistory rows by UserId, and the user row itself last.
        /// </summary>
        public void DeleteUserRows(string userId)
        {
            foreach (var table in new[] { "SecurityOption" })
                Exec("DELETE FROM " + T(table) + " WHERE " + Q("AspNetUserId") + " = @p0", userId);
            foreach (var table in new[] { "UserDatabase", "AspNetUserRole", "LoginHistory" })
                Exec("DELETE FROM " + T(table) + " WHERE " + Q("UserId") + " = @p0", userId);
            Exec("DELETE FROM " + T("AspNetUser") + " WHERE " + Q("Id") + " = @p0", userId);
        }

        /// <summary>
        /// Every user with this email is added to the cleanup list, so users that an action creates
        /// are also removed in Dispose.
        /// </summary>
        public void ForgetUserByEmail(string email)
        {
            using (var connection = Open())
            using (var reader = Command(connection, "SELECT " + Q("Id") + " FROM " + T("AspNetUser") + " WHERE " + Q("Email") + " = @p0", new object[] { email }).ExecuteReader())
                while (reader.Read()) fixtureUsers.Add(reader.GetString(0));
        }

        /// <summary>
        /// Counts only the rows with this action that were added after the harness was built.
        /// </summary>
        public long AuditRowsSinceStart(string action) =>
            Scalar("SELECT COUNT(*) FROM " + T("AuditLog") + " WHERE " + Q("AuditId") + " > @p0 AND " + Q("Action") + " = @p1", maxAuditId, action);

        public long LoginRowsSinceStart() => Scalar("SELECT COUNT(*) FROM " + T("LoginHistory") + " WHERE " + Q("Id") + " > @p0", maxLoginId);

        // ---- the mail stand-in (stubs/MailApi)

        public static string MailFolder => Environment.GetEnvironmentVariable("EQQ_MAIL_DIR") ?? "/tmp/eqq-mail";

        public static void EnsureMailApi()
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // A GET answered with 405 Method Not Allowed means the mail API is already up;
                    // a failed connection falls through and starts it.
                    if (client.GetAsync("http://127.0.0.1:8025/AcmeUtilsAPI/api/Email/SendEmail").Result.StatusCode == HttpStatusCode.MethodNotAllowed) return;
                }
                catch (AggregateException) { }
            }
            // Walks up from the test binaries to the folder that holds Backend.slnx, runs the
            // start script there and waits for it to exit.
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (root != null && !File.Exists(Path.Combine(root.FullName, "Backend.slnx"))) root = root.Parent;
            var start = Process.Start(new ProcessStartInfo("bash", "scripts/mailapi.sh start") { WorkingDirectory = root.FullName, UseShellExecute = false });
            start.WaitForExit();
        }

        // The newest mail the stand-in kept for the address, written after the given time.
        public static string LatestMailTo(string address, DateTime sinceUtc)
        {
            // When the folder is missing there are no files, and the result is null.
            var files = Directory.Exists(MailFolder) ? new DirectoryInfo(MailFolder).GetFiles("*.json") : new FileInfo[0];
            // Files written up to one second before sinceUtc still count. They are read newest
            // first, and the first one whose text holds the address in quotes is returned.
            return files.Where(f => f.LastWriteTimeUtc >= sinceUtc.AddSeconds(-1)).OrderByDescending(f => f.LastWriteTimeUtc)
                .Select(f => File.ReadAllText(f.FullName)).FirstOrDefault(text => text.Contains("\"" + address + "\""));
        }

        /// <summary>
        /// Restores run first, then fixture users are deleted, then audit and login rows above the
        /// recorded maxima; the setting is put back in finally even if any of this SQL fails.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (var restore in restores) restore();
                foreach (var id in fixtureUsers) DeleteUserRows(id);
                Exec("DELETE FROM " + T("AuditLog") + " WHERE " + Q("AuditId") + " > @p0", maxAuditId);
                Exec("DELETE FROM " + T("LoginHistory") + " WHERE " + Q("Id") + " > @p0", maxLoginId);
            }
            finally
            {
                Settings.Default["SystemDatabaseServerType"] = previousDbSystem;
            }
        }
    }
}
