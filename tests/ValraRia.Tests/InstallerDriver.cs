using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Npgsql;
using ValraRia.Model;
using Xunit;

// Windows Forms under Mono (libgdiplus, Pango) must not draw from two test threads at once
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValraRia.Tests
{
    /// <summary>
    /// One database server as the installer's form shows it (the controls of its panel) and as the tests check it.
    /// Values are those of scripts/setup-db.sh.
    /// </summary>
    public sealed class Server
    {
        public const string EQQLoginPassword = "EqqLogin#2026";

        public Constants.DBSystemName Type;
        public string Host, Port, User, Password, AdminDatabase;
        public string HostBox, PortBox, UserBox, PasswordBox, EQQLoginBox, EQQLoginConfirmBox, ControlFolderBox, DemoOnlyBox, DatabaseBox, NewModeButton;
        public string PasswordLeaveHandler;
        public Action<frmValraRia> Install;

        public static readonly Server MariaDB = new Server
        {
            Type = Constants.DBSystemName.MySQL, Host = "127.0.0.1", Port = "3306", User = "root", Password = "root", AdminDatabase = "sys",
            HostBox = "txtMySQLHostName", PortBox = "txtMySQLPort", UserBox = "txtMySQLUserName", PasswordBox = "txtMySQLPass",
            EQQLoginBox = "txtMySQLEQQLoginPass", EQQLoginConfirmBox = "txtMySQLEQQLoginConfirmPass", ControlFolderBox = "txtMySQLControlFolder",
            DemoOnlyBox = "cbMySQLDemoOnly", DatabaseBox = "cbbMySQLDatabase", NewModeButton = "rbMySQLNewMode",
            PasswordLeaveHandler = "txtMySQLPass_Leave", Install = f => f.InstallMySQLSelection()
        };

        public static readonly Server PostgreSQL = new Server
        {
            Type = Constants.DBSystemName.PostgreSQL, Host = "127.0.0.1", Port = "5432", User = "postgres", Password = "postgres", AdminDatabase = "postgres",
            HostBox = "txtPostgreServer", PortBox = "txtPostgrePort", UserBox = "txtPostgreUser", PasswordBox = "txtPostgrePassword",
            EQQLoginBox = "txtPostgreEQQLoginPass", EQQLoginConfirmBox = "txtPostgreEQQLoginConfirmPass", ControlFolderBox = "txtPostgreControlFolder",
            DemoOnlyBox = "cbPostgreSQLDemoOnly", DatabaseBox = "cbbPostgreSQLDatabase", NewModeButton = "rbPostgreNew",
            PasswordLeaveHandler = "txtPostgreSQLPass_Leave", Install = f => f.InstallPostgreSQLSelection()
        };

        public static Server Of(Constants.DBSystemName type) => type == Constants.DBSystemName.MySQL ? MariaDB : PostgreSQL;

        /// <summary>Run a query on the server (null database: the administrator's database); the first column of each row.</summary>
        public List<string> Query(string sql, string database = null, string user = null, string password = null)
        {
            var rows = new List<string>();
            string db = database ?? AdminDatabase;
            if (Type == Constants.DBSystemName.MySQL)
            {
                using (var conn = new MySqlConnection(Helper.GetMySQLConnectionString(Host, Port, db, user ?? User, password ?? Password)))
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    conn.Open();
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read()) rows.Add(Convert.ToString(reader[0]));
                }
            }
            else
            {
                using (var conn = new NpgsqlConnection(Helper.GetPostgreSQLConnectionString(Host, Port, db, user ?? User, password ?? Password) + "Pooling=false;"))
                using (var cmd = new NpgsqlCommand(sql, conn))
                {
                    conn.Open();
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read()) rows.Add(Convert.ToString(reader[0]));
                }
            }
            return rows;
        }

        public bool DatabaseExists(string name) => Query(Type == Constants.DBSystemName.MySQL
            ? "SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '" + name + "'"
            : "SELECT datname FROM pg_database WHERE datname = '" + name + "'").Any();

        public string InstalledBuildLevel() => Query(Type == Constants.DBSystemName.MySQL
            ? "SELECT InstalledBuildLevel FROM tqqcontrol WHERE IsDefault = 1"
            : "SELECT \"InstalledBuildLevel\" FROM public.\"tQQControl\" WHERE \"IsDefault\" = true", "EQQuery").Single();
    }

    /// <summary>
    /// Answers the installer's message boxes (Yes to a question, OK otherwise) and records their texts.
    /// A Windows Forms timer of the calling thread: it ticks inside the message box's own modal loop.
    /// </summary>
    public sealed class MessageBoxAnswerer : IDisposable
    {
        private static readonly Type MessageBoxForm = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic);
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
        public readonly List<string> Messages = new List<string>();
        /// <summary>A question answered No whatever the answer to the others.</summary>
        public string AnswerNoTo;

        public MessageBoxAnswerer(DialogResult answerToQuestions = DialogResult.Yes)
        {
            _timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == MessageBoxForm).ToList())
                {
                    Messages.Add((string)MessageBoxForm.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    var buttons = (MessageBoxButtons)MessageBoxForm.GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                    box.DialogResult = buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel ? (Messages.Last() == AnswerNoTo ? DialogResult.No : answerToQuestions) : DialogResult.OK;
                }
            };
            _timer.Start();
        }

        public void Dispose() => _timer.Dispose();
    }

    /// <summary>
    /// A user of the installer: a fresh IIS stand-in state, registry and folders; each run on its own STA thread
    /// (the installer ends with Application.Exit, which ends that thread's message loop only).
    /// </summary>
    public static class InstallerUser
    {
        public const string SiteName = "EQQInstallerTest";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "valraria-tests");

        static InstallerUser()
        {
            // what the previous run left
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("IIS_APPLICATIONHOST_FILE", Path.Combine(Root, "applicationHost.xml"));
            // Mono keeps HKLM in this folder: the installer's profiles stay out of the machine's registry
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public static string ControlFolder => Directory.CreateDirectory(Path.Combine(Root, "control")).FullName;
        public static string WebFolder => Path.Combine(Root, "web");

        public static void RunOnSta(Action action)
        {
            // a fresh start of the program: no pooled connections to databases that an earlier run dropped
            NpgsqlConnection.ClearAllPools();
            MySqlConnection.ClearAllPools();
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw new Exception("Installer run failed", error);
            }
        }

        public static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        public static void CallHandler(object target, string handler) =>
            target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { null, EventArgs.Empty });

        /// <summary>
        /// The database page filled in as a user does (demo database only), and one http binding on the website page.
        /// </summary>
        public static frmValraRia NewInstaller(Server server, string eqqLoginPassword, string controlFolder, int port)
        {
            var form = new frmValraRia();
            Find<ComboBox>(form, "cboDbType").SelectedValue = server.Type;
            Find<TextBox>(form, server.HostBox).Text = server.Host;
            Find<TextBox>(form, server.PortBox).Text = server.Port;
            Find<TextBox>(form, server.UserBox).Text = server.User;
            Find<TextBox>(form, server.PasswordBox).Text = server.Password;
            Find<TextBox>(form, server.EQQLoginBox).Text = eqqLoginPassword;
            Find<TextBox>(form, server.EQQLoginConfirmBox).Text = eqqLoginPassword;
            Find<TextBox>(form, server.ControlFolderBox).Text = controlFolder;
            Find<CheckBox>(form, server.DemoOnlyBox).Checked = true;
            Find<RadioButton>(form, server.NewModeButton).Checked = true;
            Find<TextBox>(form, "txtSiteName").Text = SiteName;
            Find<TextBox>(form, "txtPathWebSiteFolder").Text = WebFolder;
            form.siteBindings.Add(new SiteBinding { BindingType = "http", BindingIPAddress = "*", BindingPort = port, BindingHostName = string.Empty });
            form.LoadBindingList();
            return form;
        }

        /// <summary>
        /// A new install of EQQuery and EQQDemo through the installer's Install button; the message boxes it showed.
        /// </summary>
        public static List<string> InstallNew(Server server, string controlFolder = null, int port = 5080, string eqqLoginPassword = Server.EQQLoginPassword)
        {
            List<string> messages = null;
            RunOnSta(() =>
            {
                using (var answers = new MessageBoxAnswerer())
                using (var form = NewInstaller(server, eqqLoginPassword, controlFolder ?? ControlFolder, port))
                {
                    form.Show();
                    CallHandler(form, "btnInstall_Click");
                    messages = answers.Messages;
                }
            });
            return messages;
        }

        /// <summary>
        /// Open the start form, choose the (only) installed profile and press one of its buttons; the message boxes shown.
        /// </summary>
        public static List<string> OnStartForm(Action<frmStartupForm, MessageBoxAnswerer> act)
        {
            List<string> messages = null;
            RunOnSta(() =>
            {
                using (var answers = new MessageBoxAnswerer())
                using (var start = new frmStartupForm())
                {
                    start.Show();
                    Application.DoEvents();
                    var profiles = Find<DataGridView>(start, "gridProfiles");
                    if (profiles.Rows.Count > 0)
                    {
                        profiles.Rows[0].Selected = true;
                    }
                    act(start, answers);
                    messages = answers.Messages;
                }
            });
            return messages;
        }

        public static frmValraRia OpenInstaller() => Application.OpenForms.OfType<frmValraRia>().Single();
    }
}
