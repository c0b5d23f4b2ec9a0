/*
 * Drives the installer's forms against live MariaDB and PostgreSQL servers and then checks what
 * they left behind: databases, logins, Web.config, the IIS site and the saved profile. Each test
 * first runs InstallNew, which fills the install form and presses Install on its own STA thread,
 * or opens the start form through OnStartForm. The tests then read the result back with direct
 * queries or configuration reads. All tests share the same servers and temporary folders, so they
 * run one at a time. After the whole class has run, the class fixture installs both servers again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ValraRia.Properties;
using Xunit;
using static ValraRia.Tests.InstallerUser;

namespace ValraRia.Tests
{
    /// <summary>
    /// After the installer's jobs on EQQuery/EQQDemo, install them again through the installer with the values of
    /// scripts/setup-db.sh (admin root/postgres, EQQLogin / EqqLogin#2026, demo only, EQQControl under /var/lib/eqq,
    /// version 2023-1.0-0), so the WelveRio tests that run afterwards find the databases as setup-db.sh leaves them.
    /// </summary>
    public sealed class SetupDbStateRestorer : IDisposable
    {
        /// <summary>
        /// xUnit disposes the class fixture once, after every test of DatabaseInstallTests has run,
        /// so the databases are rebuilt only at the end.
        /// </summary>
        public void Dispose()
        {
            // The environment variable overrides the control folder; without it the installer gets
            // /var/lib/eqq.
            string controlFolder = Environment.GetEnvironmentVariable("EQQ_CONTROL_FOLDER") ?? "/var/lib/eqq";
            // CreateDirectory does nothing if the folder already exists, and otherwise creates it.
            Directory.CreateDirectory(controlFolder);
            // Both servers are restored, MariaDB first.
            foreach (Server server in new[] { Server.MariaDB, Server.PostgreSQL })
            {
                // This call passes the explicit control folder, so it does not use the temporary
                // ControlFolder that the tests use. It keeps the default port 5080 and the default
                // EQQLogin password.
                InstallNew(server, controlFolder);
                // Server.MariaDB carries the type MySQL, so this branch is the MariaDB one.
                if (server.Type == Constants.DBSystemName.MySQL)
                {
                    // setup-db.sh also gives EQQLogin@localhost
                    server.Query("CREATE USER IF NOT EXISTS 'EQQLogin'@'localhost' IDENTIFIED BY '" + Server.EQQLoginPassword + "'; " +
                        "GRANT ALL PRIVILEGES ON `EQQuery`.* TO 'EQQLogin'@'localhost'; GRANT ALL PRIVILEGES ON `EQQDemo`.* TO 'EQQLogin'@'localhost'");
                }
                else
                {
                    // the installer hands database postgres to EQQLogin; setup-db.sh leaves it with postgres
                    server.Query("ALTER DATABASE postgres OWNER TO postgres");
                }
            }
        }
    }

    /// <summary>
    /// Tests in one named collection never run at the same time, because they share the servers and
    /// the site.
    /// </summary>
    [Collection("Installer databases")]
    public class DatabaseInstallTests : IClassFixture<SetupDbStateRestorer>
    {
        [Theory]
        [InlineData(Constants.DBSystemName.MySQL, "EQQDemo")]
        [InlineData(Constants.DBSystemName.PostgreSQL, "public.EQQDemo")]
        public void LeavingThePasswordBoxTestsTheConnectionAndListsTheDatabases(Constants.DBSystemName type, string demoDatabase)
        {
            Server server = Server.Of(type);
            // Installs first, so the list built below has databases to show.
            InstallNew(server);
            RunOnSta(() =>
            {
                // NewInstaller has already typed the correct admin password, so the connection
                // test is expected to succeed.
                using (var form = NewInstaller(server, Server.EQQLoginPassword, ControlFolder, 5080))
                {
                    // Demo-only is cleared before the leave handler runs, and the assertions below
                    // expect the database list to be filled.
                    Find<CheckBox>(form, server.DemoOnlyBox).Checked = false;
                    // CallHandler invokes the private handler by reflection with a null sender and
                    // EventArgs.Empty, as if focus had left the password box.
                    CallHandler(form, server.PasswordLeaveHandler);

                    Assert.Contains("connection status : OK", Find<TextBox>(form, "txtLogs").Text);
                    // Items are compared by Value. PostgreSQL values carry the schema, which is
                    // why its expected entry is "public.EQQDemo".
                    var databases = Find<ComboBox>(form, server.DatabaseBox).Items.Cast<Model.Item>().Select(i => i.Value).ToList();
                    Assert.Contains(demoDatabase, databases);
                    // EndsWith covers both "EQQuery" and "public.EQQuery".
                    Assert.DoesNotContain(databases, d => d.EndsWith("EQQuery"));
                }
            });
        }

        [Theory]
        [InlineData(Constants.DBSystemName.MySQL, "MySQL")]
        [InlineData(Constants.DBSystemName.PostgreSQL, "PostgreSQL")]
        public void AWrongAdministratorPasswordShowsTheConnectionFailure(Constants.DBSystemName type, string serverName)
        {
            // No install is needed, because the test stops at the connection attempt.
            Server server = Server.Of(type);
            RunOnSta(() =>
            {
                // The answerer is created first, so its timer is running to close and record the
                // error box the handler shows.
                using (var answers = new MessageBoxAnswerer())
                using (var form = NewInstaller(server, Server.EQQLoginPassword, ControlFolder, 5080))
                {
                    form.Show();
                    // Replaces the correct password that NewInstaller typed.
                    Find<TextBox>(form, server.PasswordBox).Text = "wrong-password";
                    CallHandler(form, server.PasswordLeaveHandler);

                    Assert.Contains("connection status : FAILED", Find<TextBox>(form, "txtLogs").Text);
                    // Exactly one message box is expected. Its text is formatted with the server
                    // name, which is "MySQL" for the MariaDB entry.
                    Assert.Equal(new[] { string.Format(Resources.E001_TestConnectionFail, serverName) }, answers.Messages);
                }
            });
        }

        [Fact]
        public void NewMySqlInstallWritesAnEQQLoginPasswordWithASemicolonIntoTheSiteConnectionString()
        {
            // A semicolon separates the parts of a connection string, so it must be quoted to
            // survive inside the password.
            const string password = "Eqq;Login#2026";
            // The last message the installer showed is its completion message.
            Assert.Equal(Resources.I011_InstallingDone, InstallNew(Server.MariaDB, eqqLoginPassword: password).Last());

            var entry = System.Xml.Linq.XDocument.Load(Path.Combine(WebFolder, "QuickQuery", "Web.config")).Descendants("add")
                .First(a => (string)a.Attribute("name") == "MySQLEQQueryEntities");
            // Parsing with MySqlConnectionStringBuilder undoes any quoting, so the password must
            // match exactly, semicolon included.
            Assert.Equal(password, new MySql.Data.MySqlClient.MySqlConnectionStringBuilder((string)entry.Attribute("connectionString")).Password);
        }

        [Theory]
        [InlineData(Constants.DBSystemName.MySQL, "MySQLEQQueryEntities")]
        [InlineData(Constants.DBSystemName.PostgreSQL, "PostgreSQLEQQueryEntities")]
        public void NewInstallCreatesTheDatabasesTheLoginTheSiteAndTheProfile(Constants.DBSystemName type, string connectionName)
        {
            Server server = Server.Of(type);
            var messages = InstallNew(server);

            Assert.Equal(Resources.I011_InstallingDone, messages.Last());
            Assert.True(server.DatabaseExists("EQQuery") && server.DatabaseExists("EQQDemo"));
            // The query connects as EQQLogin with its password, which also proves the new login
            // can read EQQuery. MySQL uses the plain table name, while PostgreSQL needs quoted
            // mixed-case identifiers.
            Assert.Equal("2023-1.0-0", server.Query(type == Constants.DBSystemName.MySQL
                ? "SELECT InstalledBuildLevel FROM tqqcontrol" : "SELECT \"InstalledBuildLevel\" FROM \"tQQControl\"",
                "EQQuery", "EQQLogin", Server.EQQLoginPassword).Single());
            // This one connects as the administrator.
            Assert.Equal("EQQDemo", server.Query(type == Constants.DBSystemName.MySQL
                ? "SELECT SourceDatabase FROM tqqcontrol" : "SELECT \"SourceDatabase\" FROM \"tQQControl\"", "EQQuery").Single());
            string webConfig = File.ReadAllText(Path.Combine(WebFolder, "QuickQuery", "Web.config"));
            Assert.Contains(connectionName, webConfig);
            // type.ToString() gives the enum name, for example "PostgreSQL".
            Assert.Contains("<value>" + type + "</value>", webConfig);
            // For example, ControlFolder ending in valraria-tests/control yields
            // .../control/EQQControl/Certificate.
            Assert.Contains("<value>" + ControlFolder + "/EQQControl/Certificate</value>", webConfig);
            using (var sm = new Microsoft.Web.Administration.ServerManager())
            {
                var site = sm.Sites[SiteName];
                Assert.Equal(Path.Combine(WebFolder, "QuickQuery"), site.Applications[0].VirtualDirectories["/"].PhysicalPath);
                // The binding "*:5080:" has an empty host name; trimming its trailing colon gives
                // "*:5080".
                Assert.Equal(new[] { "http *:5080" }, site.Bindings.Select(b => b.Protocol + " " + b.BindingInformation.TrimEnd(':')));
                // The site's application pool is named after the site.
                Assert.Equal(SiteName, site.Applications[0].ApplicationPoolName);
                Assert.NotNull(sm.ApplicationPools[SiteName]);
            }
            // A fresh start form shows exactly one profile, and its first cell is the type name.
            OnStartForm((start, answers) =>
                Assert.Equal(new[] { type.ToString() }, Find<DataGridView>(start, "gridProfiles").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString())));
        }

        [Theory]
        [InlineData(Constants.DBSystemName.MySQL, "CREATE TABLE EQQuery.tqqupgradeb{0} (Id INT);", "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_NAME LIKE 'tqqupgradeb%'")]
        [InlineData(Constants.DBSystemName.PostgreSQL, "CREATE TABLE public.tqqupgradeb{0} (\"Id\" INT);", "SELECT tablename FROM pg_tables WHERE tablename LIKE 'tqqupgradeb%'")]
        public void UpgradeOfTheProfileRunsTheScriptsOfNewerBuildsOnly(Constants.DBSystemName type, string upgradeScript, string upgradeTables)
        {
            Server server = Server.Of(type);
            InstallNew(server);
            // the installed database is at build 105; the package brings the upgrades to builds 100 and 106
            server.Query(type == Constants.DBSystemName.MySQL
                ? "UPDATE tqqcontrol SET InstalledBuildLevel = '2023-1.0-105'" : "UPDATE \"tQQControl\" SET \"InstalledBuildLevel\" = '2023-1.0-105'", "EQQuery");
            // The installer's own helper gives the folder the upgrade looks in.
            string upgradeFolder = new Helpers.Common(null).MakeValidUpgradeScriptFolderPath(type);
            // Creates a folder named 2023-1.0ToB100 and one named 2023-1.0ToB106, each holding
            // 1_EQQuery/1_Tables.sql.
            foreach (int build in new[] { 100, 106 })
            {
                string folder = Directory.CreateDirectory(Path.Combine(upgradeFolder, "2023-1.0ToB" + build, "1_EQQuery")).FullName;
                // string.Format puts the build number into the table name, for example
                // tqqupgradeb106.
                File.WriteAllText(Path.Combine(folder, "1_Tables.sql"), string.Format(upgradeScript, build));
            }
            // The finally block deletes every subfolder of the upgrade folder, including the two
            // created here, so later installs find none.
            try
            {
                var messages = OnStartForm((start, answers) =>
                {
                    // The Upgrade button opens the installer form. OpenInstaller finds that single
                    // form, and Install presses the server's install step on it.
                    CallHandler(start, "btnUpgrade_Click");
                    server.Install(OpenInstaller());
                });

                Assert.Equal(Resources.I011_InstallingDone, messages.Last());
                // Only build 106 is newer than 105, so only its table exists; build 100 was
                // skipped.
                Assert.Equal(new[] { "tqqupgradeb106" }, server.Query(upgradeTables, "EQQuery"));
                // Reads the control row marked IsDefault.
                Assert.Equal("2023-1.0-0", server.InstalledBuildLevel());
            }
            finally
            {
                foreach (string folder in Directory.GetDirectories(upgradeFolder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Theory]
        [InlineData(Constants.DBSystemName.MySQL, "SELECT User FROM mysql.user WHERE User = 'EQQLogin'")]
        [InlineData(Constants.DBSystemName.PostgreSQL, "SELECT rolname FROM pg_roles WHERE rolname = 'EQQLogin'")]
        public void UninstallOfTheProfileDropsTheDatabasesTheLoginTheSiteAndTheProfile(Constants.DBSystemName type, string loginQuery)
        {
            Server server = Server.Of(type);
            InstallNew(server);

            // the admin password saved in the profile no longer opens the database, and the user stops the uninstall
            var stopped = OnStartForm((start, answers) =>
            {
                ((Model.InstalledProfile)Find<DataGridView>(start, "gridProfiles").SelectedRows[0].DataBoundItem).ServerAdminUserPwd = "Changed#2026";
                // The answerer says No to this question only and Yes to any other.
                answers.AnswerNoTo = Resources.I028_EQQFormUninstallConnectDBFailed;
                CallHandler(start, "btnUninstall_Click");
            });
            // The uninstall stopped, so nothing below may be gone.
            Assert.Contains(Resources.I028_EQQFormUninstallConnectDBFailed, stopped);
            Assert.DoesNotContain(Resources.I008_UninstallSuccess, stopped);
            Assert.True(server.DatabaseExists("EQQuery"));
            using (var sm = new Microsoft.Web.Administration.ServerManager())
            {
                Assert.NotNull(sm.Sites[SiteName]);
            }

            // A new start form loads the profile again, and this uninstall is expected to succeed
            // with the saved password.
            var messages = OnStartForm((start, answers) => CallHandler(start, "btnUninstall_Click"));

            Assert.Contains(Resources.I008_UninstallSuccess, messages);
            Assert.False(server.DatabaseExists("EQQuery") || server.DatabaseExists("EQQDemo"));
            // An empty result means the EQQLogin login is gone.
            Assert.Empty(server.Query(loginQuery));
            Assert.False(Directory.Exists(Path.Combine(WebFolder, "QuickQuery")));
            using (var sm = new Microsoft.Web.Administration.ServerManager())
            {
                Assert.Null(sm.Sites[SiteName]);
            }
            // No profile is left to list.
            OnStartForm((start, answers) => Assert.Equal(0, Find<DataGridView>(start, "gridProfiles").Rows.Count));
        }
    }
}
