/*
 * Builds the installer's PostgreSQL databases: it lists the server's databases, recreates the
 * EQQDemo and EQQuery databases, runs the create, upgrade and uninstall .sql scripts, and checks
 * the form input. The injected Common object finds script folders and compares versions. The
 * IUserNotifier writes the logs and shows the error messages. Every script-running method takes
 * .sql files in ordinal, case-insensitive name order and stops at the first file or fragment that
 * PostgreSQLDataAccess.RunScriptFile reports as failed. Those methods turn an exception into a
 * logged error plus a message box and return false; CreateNewDatabase lets exceptions reach its
 * caller.
 */
using ValraRia.DataAccess;
using ValraRia.Model;
using ValraRia.Properties;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MetroFramework;
using System.Text;
using System.Runtime.CompilerServices;
using Microsoft.Web.Administration;
using System.Diagnostics;
using System.Web;

namespace ValraRia.Helpers
{
    /// <summary>
    /// Has no state of its own beyond the two collaborators passed in, so one instance can serve
    /// several installer steps.
    /// </summary>
    public class ValraRiaPostgreSQL
    {
        private readonly Common _common;
        private readonly IUserNotifier _notifier;
        /// <summary>
        /// Both dependencies are stored as given and never swapped later; a null notifier would
        /// only show up when a method tries to report an error.
        /// </summary>
        public ValraRiaPostgreSQL(Common common, IUserNotifier notifier)
        {
            _common = common;
            _notifier = notifier;
        }
        /// <summary>
        /// Asks the data access object for database and schema names through the "postgres"
        /// maintenance database, using the server, user, password and port from the model.
        /// </summary>
        public List<Item> GetAllPostgreSQLDatabaseName(PostgreSQLDataAccess postgreSQLDa, ValraRiaPostgreModel postgreModel)
        {
            Helper.GetPostgreSQLConnectionString(postgreModel.txtPostgreServer,
            postgreModel.txtPostgrePort, "postgres", postgreModel.txtPostgreUser, postgreModel.txtPostgrePassword);
            List<Item> lstDbName = postgreSQLDa.GetDatabaseNameAndSchemaName(postgreModel.txtPostgreServer, postgreModel.txtPostgreUser,
                postgreModel.txtPostgrePassword, postgreModel.txtPostgrePort, "postgres");
            // A null or empty result goes back unchanged; only a non-empty list is sorted by Name
            // before it is returned.
            if (lstDbName != null && lstDbName.Count > 0)
            {
                lstDbName = lstDbName.OrderBy(x => x.Name).ToList();
            }
            return lstDbName;
        }
        /// <summary>
        /// Clears and recreates EQQDemo and EQQuery. The steps run in a fixed order: take the
        /// EQQLogin role's rights away, end other sessions, drop both databases, then create them
        /// empty. Dropping a database fails while other sessions are connected to it, and the role
        /// can later only be dropped once it owns nothing, which is why the revoke and reassign
        /// steps come first.
        /// </summary>
        public void CreateNewDatabase(string host, string port, string user, string password)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection($"Host={host};Port={port};Database={"postgres"};Username={user};Password={password};"))
            {
                conn.Open();
                // The first entry revokes EQQLogin's rights on whichever of the two databases
                // exist and hands everything it owns to postgres. The second ends every other
                // backend connected to either database, but never the current one.
                string[] lstQuery = {
                "DO $$ DECLARE d text; BEGIN FOR d IN SELECT datname FROM pg_database WHERE datname IN ('EQQuery', 'EQQDemo') LOOP EXECUTE format('REVOKE ALL PRIVILEGES ON DATABASE %I FROM \"EQQLogin\"', d); END LOOP; END $$;" +
                "REVOKE ALL PRIVILEGES ON ALL TABLES IN SCHEMA information_schema FROM \"EQQLogin\";" +
                "REVOKE USAGE, CREATE ON SCHEMA public FROM \"EQQLogin\";" +
                "REASSIGN OWNED BY \"EQQLogin\" TO postgres;",
                "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = 'EQQDemo' AND pid <> pg_backend_pid();" +
                "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = 'EQQuery' AND pid <> pg_backend_pid();" };
                
                // These statements name the EQQLogin role directly and would error if it did not
                // exist, so they run only when pg_roles has a row for it.
                using (var cmd = new NpgsqlCommand(string.Format("SELECT 1 FROM pg_roles WHERE rolname = '{0}';", "EQQLogin"), conn))
                {
                    if (cmd.ExecuteScalar() != null)
                    {
                        foreach (string str in lstQuery)
                        {
                            using (NpgsqlCommand cmd1 = new NpgsqlCommand(str, conn))
                            {
                                cmd1.ExecuteNonQuery();
                            }
                        }
                    }
                }

                // Each DROP runs only after pg_database confirms the name exists, one database at
                // a time on the same open connection.
                Dictionary<string, string> dicQuery = new Dictionary<string, string>();
                dicQuery.Add("EQQDemo", "DROP DATABASE IF EXISTS \"EQQDemo\";");
                dicQuery.Add("EQQuery", "DROP DATABASE IF EXISTS \"EQQuery\";");
                foreach (var query1 in dicQuery)
                {
                    using (NpgsqlCommand comm = new NpgsqlCommand(string.Format("SELECT 1 FROM pg_database WHERE datname = '{0}'", query1.Key), conn))
                    {
                        if( comm.ExecuteScalar() != null)
                        {
                            using (NpgsqlCommand cmd = new NpgsqlCommand(query1.Value, conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }  
                    }            
                }

                // By this point both names are gone, so CREATE DATABASE should not hit an existing
                // database; each runs as its own command.
                string[] lstDB = new[] { "EQQDemo", "EQQuery" };
                foreach (string db in lstDB)
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand(string.Format("CREATE DATABASE \"{0}\";", db), conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

            }
        }
        /// <summary>
        /// Runs every upgrade script newer than the installed build against EQQuery, logged in as
        /// EQQLogin with a 30 second command timeout. Returns true when nothing needed to run,
        /// including when the installed build reads as 0.
        /// </summary>
        public bool ExecutePostgreSQLScriptsToUpgrade(List<string> list, PostgreSQLDataAccess postgreSQLDa, ValraRiaPostgreModel postgreModel, string connString)
        {
            try
            {
                bool success = true;
                string connectionString = string.Empty;
                // The scripts run through this EQQLogin connection string, while the build number
                // is read through the caller's connString.
                connectionString = Helper.GetPostgreSQLConnectionString(postgreModel.txtPostgreServer,postgreModel.txtPostgrePort, "EQQuery", "EQQLogin", postgreModel.txtPostgreEQQLoginPass);
                connectionString += "CommandTimeout=30;";

                // A result of 0 means the build could not be read or parsed, and the whole upgrade
                // loop is then skipped.
                int currentBuildNumber = GetInstalledVersionBuildNumber(postgreSQLDa, connString);
                if (currentBuildNumber > 0)
                {
                    foreach (var upgradeFolder in list)
                    {
                        // Only folders that Common judges newer than the current build are
                        // applied. They run in the order the caller's list gives them.
                        if (_common.IsNewerThanCurrentVersion(upgradeFolder, currentBuildNumber))
                        {
                            string dirPath = _common.MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.PostgreSQL);
                            // get sql folder path which need upgrade
                            if (_common.IsContainFolder(Path.Combine(dirPath, upgradeFolder)))
                            {
                                // Each subfolder of an upgrade folder is walked, and within it the
                                // .sql files run in name order.
                                List<string> allDirectories = _common.GetAllSubFoldersInParentFolder(Path.Combine(dirPath, upgradeFolder));
                                foreach (var subDir in allDirectories)
                                {
                                    // The sort is ordinal, not numeric, so "10_a.sql" runs before
                                    // "2_b.sql"; script names need zero-padded numbers to run in
                                    // numeric order.
                                    string[] sqlFiles = Directory.GetFiles(Path.Combine(dirPath, upgradeFolder, subDir), "*.sql").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                                    foreach (var sqlFile in sqlFiles)
                                    {
                                        string sqlScript = File.ReadAllText(sqlFile);
                                        success = postgreSQLDa.RunScriptFile(sqlScript, connectionString);
                                        if (!success)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Stays true when no folder or file ran, because success starts true here.
                return success;
            }
            catch (System.Exception ex)
            {
                // The message and stack trace go to the log first, and then the same message is
                // shown to the user.
                _notifier.UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace), false);
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
        }
        /// <summary>
        /// Runs the creation scripts for each folder in the list, choosing EQQuery or EQQDemo from
        /// the folder name. With no dbName every folder runs. With dbName "EQQDemo" only folders
        /// whose names contain "EQQDemo" run, and "EQQuery" works the same way. Any other dbName
        /// lets every folder through.
        /// </summary>
        public bool ExecutePostgreSQLScriptsToCreateDB(List<string> list, ValraRiaPostgreModel postgreModel, IDataAccess dataAccess, string dbName = null)
        {
            try
            {
                // Starts false, so an empty list, or one where no folder passes the filter or
                // holds a script, returns false.
                bool success = false;
                foreach (string folder in list)
                {
                    //If did not pass dbName value, that means it's in the New install scenario, we need to run all the scripts.
                    //If had passed dbName value, that means it's used to repair the missing information or the corrupt information on the database side.
                    //We need to determine the dbName value and run the corresponding version of scripts to repair the related databases.
                    if(string.IsNullOrEmpty(dbName) || (!dbName.Equals("EQQDemo") || folder.Contains("EQQDemo")) && (!dbName.Equals("EQQuery") || folder.Contains("EQQuery")))
                    {
                        // A folder name containing "EQQuery" targets EQQuery as EQQLogin. Any
                        // other folder targets EQQDemo as postgres with the main password.
                        bool isEQQuery = folder.Contains("EQQuery");

                        string dbNameNew = isEQQuery ? "EQQuery" : "EQQDemo";
                        string userName = isEQQuery ? "EQQLogin" : "postgres";
                        string userPassword = isEQQuery ? postgreModel.txtPostgreEQQLoginPass : postgreModel.txtPostgrePassword;
                        string connectionString = Helper.GetPostgreSQLConnectionString(postgreModel.txtPostgreServer, postgreModel.txtPostgrePort, dbNameNew, userName, userPassword);
                        connectionString +="CommandTimeout=30;";
                        // A new data access object is built for each folder, so every folder runs
                        // on its own connection settings.
                        PostgreSQLDataAccess pgDa = dataAccess.CreatePostgreSQLDataAccess(connectionString, true);

                        // get sql folder path
                        var dirPath = _common.MakeValidScriptFolderPath(Constants.DBSystemName.PostgreSQL, false);
                        /*Latest version, already split the scripts with schema name folder*/
                        if (_common.IsContainFolder(Path.Combine(dirPath, folder)))
                        {
                            // This layout has one subfolder per schema. Scripts run subfolder by
                            // subfolder, with no file-specific handling.
                            var allDirectories = _common.GetAllSubFoldersInParentFolder(Path.Combine(dirPath, folder));
                            foreach (var subDir in allDirectories)
                            {
                                string[] sqlFiles = Directory.GetFiles(Path.Combine(dirPath, folder, subDir), "*.sql").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                                foreach (var sqlFile in sqlFiles)
                                {
                                    string sqlScript = File.ReadAllText(sqlFile);
                                    success = pgDa.RunScriptFile(sqlScript, connectionString);
                                    if (!success)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In the flat layout some file names get special handling, and every
                            // other file runs whole.
                            string[] sqlFilesInTheFolder = Directory.GetFiles(Path.Combine(dirPath, folder), "*.sql").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                            foreach (var sqlFile in sqlFilesInTheFolder)
                            {
                                string sqlScript = File.ReadAllText(sqlFile);
                                // The script is passed through string.Format with the server as
                                // {0}, so any literal brace in that file must be written doubled
                                // or Format throws.
                                if (sqlFile.EndsWith("2_EQQDemo_Procedures.sql"))
                                {
                                    sqlScript = string.Format(sqlScript, postgreModel.txtPostgreServer);
                                }
                                if (sqlFile.EndsWith("2_EQQuery_Procedures.sql"))
                                {
                                    // The lookahead splits just before each CREATE OR REPLACE
                                    // PROCEDURE and keeps the keyword, so each procedure runs as
                                    // its own command. Any text before the first one becomes the
                                    // first fragment.
                                    string pattern = @"(?=CREATE\sOR\sREPLACE\sPROCEDURE)";
                                    string[] procs = Regex.Split(sqlScript, pattern);
                                    foreach (string proc in procs)
                                    {
                                        success = pgDa.RunScriptFile(proc, connectionString);
                                        if (!success)
                                        {
                                            return false;
                                        }
                                    }

                                    string setupProc = string.Empty;
                                    // After the procedures exist, fQQ_SetupFDWConnection is called
                                    // once for EQQDemo with schema "public". Values that sit
                                    // inside quotes go through EscapeLiteral so an embedded quote
                                    // does not end the literal.
                                    setupProc = string.Format("SELECT public.\"fQQ_SetupFDWConnection\"('{0}','{1}','{2}','{3}','{4}','{5}');",
                                    "EQQLogin", EscapeLiteral(postgreModel.txtPostgrePassword), "EQQDemo", EscapeLiteral(postgreModel.txtPostgreServer), EscapeLiteral(postgreModel.txtPostgrePort), "public");
                                    success = pgDa.RunScriptFile(setupProc, connectionString);
                                    if (!success)
                                    {
                                        return false;
                                    }
                                    // A second call is made only when the demo-only box is
                                    // unchecked; it uses the chosen database entry from the combo
                                    // box.
                                    if (!postgreModel.cbPostgreSQLDemoOnlyChecked)
                                    {
                                        // The entry is split on '.': the part after the dot fills
                                        // the database argument and the part before it fills the
                                        // schema argument. For example, "sales.ClientDb" gives
                                        // "ClientDb" and "sales". An entry with no dot throws
                                        // IndexOutOfRangeException, which the catch turns into
                                        // false.
                                        setupProc = string.Format("SELECT public.\"fQQ_SetupFDWConnection\"('{0}','{1}','{2}','{3}','{4}','{5}');",
                                        "EQQLogin", EscapeLiteral(postgreModel.txtPostgrePassword), EscapeLiteral(postgreModel.cbbPostgreSQLDatabase.Split('.')[1].Trim()), EscapeLiteral(postgreModel.txtPostgreServer), EscapeLiteral(postgreModel.txtPostgrePort), EscapeLiteral(postgreModel.cbbPostgreSQLDatabase.Split('.')[0].Trim()));
                                        success = pgDa.RunScriptFile(setupProc, connectionString);
                                        if (!success)
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else if (sqlFile.EndsWith("4_EQQuery_Functions.sql"))
                                {
                                    // Splits the same way as the procedures file, so each function
                                    // definition runs separately.
                                    string pattern = @"(?=CREATE\sOR\sREPLACE\sFUNCTION)";
                                    string[] funcs = Regex.Split(sqlScript, pattern);
                                    foreach (string func in funcs)
                                    {
                                        success = pgDa.RunScriptFile(func, connectionString);
                                        if (!success)
                                        {
                                            return false;
                                        }
                                    }
                                }
                                else
                                {
                                    success = pgDa.RunScriptFile(sqlScript, connectionString);
                                    if (!success)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
                // Holds the result of the last script that ran; every earlier failure has already
                // returned false.
                return success;
            }
            catch (System.Exception ex)
            {
                _notifier.UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace), false);
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
        }
        /// <summary>
        /// Uninstalls in a fixed order. It reads the client database names from EQQuery, runs the
        /// uninstall scripts in path, revokes EQQLogin's rights on each client database, then drops
        /// the EQQLogin user. The names are read first because the scripts may remove the table
        /// that holds them.
        /// </summary>
        public bool ExecutePostgreSQLScriptsToUninstall(PostgreSQLDataAccess postgreSQLDa, ValraRiaPostgreModel postgreModel, string path, InstalledProfile profile, string connString)
        {
            try
            {
                bool success = true;
                // EQQDemo is left out of the list; only the other registered databases get the
                // revoke below.
                string query = "SELECT \"Database\" FROM \"tQQDatabase\" WHERE \"Database\" <> 'EQQDemo';";
                // This read logs in with the model's user name and the password stored in the
                // installed profile, while later steps use the caller's connString.
                string connectionString = Helper.GetPostgreSQLConnectionString(postgreModel.txtPostgreServer, postgreModel.txtPostgrePort, "EQQuery", postgreModel.txtPostgreUser, profile.ServerAdminUserPwd);
                List<string> clientDatabases = new List<string>();

                using (var conn = new NpgsqlConnection(connectionString))
                {
                    conn.Open();

                    using (var cmd = new NpgsqlCommand(query, conn))
                    {
                        using(var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string dbName = reader.GetString(0);
                                clientDatabases.Add(dbName);
                            }
                        }
                    }
                }

                // Files in path run in ordinal, case-insensitive name order, using the caller's
                // data access object.
                string[] lstFile = Directory.GetFiles(path, "*.sql").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                foreach (string file in lstFile)
                {
                    string sqlScript = File.ReadAllText(file);
                    // Splits after each semicolon and drops the whitespace that follows, so "A;
                    // B;" becomes "A;", "B;" and an empty last piece. A semicolon inside a string
                    // literal or a function body would be split as well.
                    string[] sqlCommands = Regex.Split(sqlScript, @"(?<=;)\s*");
                    foreach (string sqlCommand in sqlCommands)
                    {
                        success = postgreSQLDa.RunScriptFile(sqlCommand, connString);
                        if (!success)
                        {
                            return false;
                        }
                    }
                }

                foreach(var dbName in clientDatabases)
                {
                    // The name sits inside a quoted identifier, so EscapeIdentifier doubles any
                    // double quote in it.
                    string commandText = $"REVOKE ALL PRIVILEGES ON DATABASE \"{EscapeIdentifier(dbName)}\" FROM \"EQQLogin\";";
                    success = postgreSQLDa.RunScriptFile(commandText, connString);
                    if (!success)
                    {
                        return false;
                    }
                }

                // PostgreSQL refuses to drop a role that still holds privileges, which is why this
                // comes last, after the scripts and the revokes.
                success = postgreSQLDa.RunScriptFile($"DROP USER \"EQQLogin\";", connString);
                if (!success)
                {
                    return false;
                }

                return success;                      
            }
            catch (System.Exception ex)
            {
                _notifier.UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace), false);
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
        }

        /// <summary>
        /// Writes connectionString into the web folder's configuration under the name
        /// PostgreSQLEQQueryEntities with provider Npgsql. This happens only when the connection
        /// check passes; otherwise nothing is written and nothing is reported.
        /// </summary>
        public void ChangeConnectionString(PostgreSQLDataAccess postgreSQLDa, string connectionString, string webFolder)
        {
            // The connection the check opened is closed again right after the configuration is
            // written.
            if (postgreSQLDa.CheckConnection(true))
            {
                _common.SetConnectionString(webFolder, "PostgreSQLEQQueryEntities", connectionString, "Npgsql");
                postgreSQLDa.CloseConnection();
            }
        }

        /// <summary>
        /// Checks the form fields in a fixed order and shows the message for the first one that
        /// fails, returning false; later fields are not checked. The fields are checked trimmed,
        /// except the confirm password, which must equal the raw password exactly.
        /// </summary>
        public bool ValidatePostgreSQLDatabaseInformation(bool isDatabaseStep, ValraRiaPostgreModel postgreModel)
        {
            if (string.IsNullOrEmpty(postgreModel.txtPostgreServer.Trim()))
            {
                _notifier.ShowMessage(Resources.SocketException_InvalidPostgreSQLHostName, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
            if (string.IsNullOrEmpty(postgreModel.txtPostgrePort.Trim()))
            {
                _notifier.ShowMessage(Resources._08001_InvalidPostgreSQLPort, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
            if (string.IsNullOrEmpty(postgreModel.txtPostgreUser.Trim()))
            {
                _notifier.ShowMessage(Resources._28000_InvalidPostgreSQLUsername, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
            if (string.IsNullOrEmpty(postgreModel.txtPostgrePassword.Trim()))
            {
                _notifier.ShowMessage(Resources._28P01_InvalidPostgreSQLPass, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
            if (string.IsNullOrEmpty(postgreModel.txtPostgreEQQLoginPass.Trim()))
            {
                _notifier.ShowMessage(Resources.E014_InvalidEQQLoginPassword, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
            // The password must pass the strength rule before the confirm field is compared, so a
            // weak password shows the rule message rather than a mismatch.
            if (!string.IsNullOrEmpty(postgreModel.txtPostgreEQQLoginPass.Trim()))
            {
                if (ValidateEQQLoginPassword(postgreModel.txtPostgreEQQLoginPass))
                {
                    if (!postgreModel.txtPostgreEQQLoginConfirmPass.Equals(postgreModel.txtPostgreEQQLoginPass))
                    {
                        _notifier.ShowMessage(Resources.E015_RePasswordNotMatched, Resources.Title_Common, MessageBoxIcon.Error, true);
                        return false;
                    }
                }
                else
                {
                    _notifier.ShowMessage(Resources.E0016_RuleEQQLoginPassword, Resources.Title_Common, MessageBoxIcon.Error, true);
                    return false;
                }
            }
            if (string.IsNullOrEmpty(postgreModel.txtPostgreControlFolder.Trim()))
            {
                _notifier.ShowMessage(Resources.E013_InvalidEQQControlFolder, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }

            // The control folder must already exist on disk; it is not created here.
            DirectoryInfo di = new DirectoryInfo(postgreModel.txtPostgreControlFolder.Trim());
            if (!di.Exists)
            {
                _notifier.ShowMessage(Resources.E013_InvalidEQQControlFolder, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
            // A client database must be chosen unless the demo box is checked.
            if (!postgreModel.cbDemoChecked && string.IsNullOrEmpty(postgreModel.cbbPostgreSQLDatabase))
            {
                _notifier.ShowMessage(Resources.E012_InvalidDatabaseName, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
            return true;
        }
        /*Auto Upgrade*/
        private int GetInstalledVersionBuildNumber(PostgreSQLDataAccess postgreSQLDa, string connString)
        {
            // Parses the build number from the InstalledBuildLevel column of the first returned
            // row. "1-2-345" gives 345, "345" gives 345, and "1-2" or an absent column gives 0.
            int buildNumber = 0;
            string currentVersion = string.Empty;
            DataTable dt = null;

            dt = postgreSQLDa.GetInstalledVersion(connString);
            if (dt.Columns["InstalledBuildLevel"] != null)
            {
                string[] versions = new string[3];
                // The string is split on '-'. Only three parts (use the last) or one part (use it
                // whole) are read; any other count leaves 0.
                versions = dt.Rows[0]["InstalledBuildLevel"].ToString().Split('-');
                if (versions != null)
                {
                    if (versions.Length == 3)
                    {
                        // A failed TryParse also sets buildNumber to 0, so a non-numeric part
                        // reads the same as no version.
                        int.TryParse(versions[2], out buildNumber);
                    }
                    else if (versions.Length == 1)
                    {
                        int.TryParse(versions[0], out buildNumber);
                    }
                }

            }
            return buildNumber;
        }


        /// <summary>
        /// Returns false for an empty or whitespace-only password. Otherwise it applies the
        /// strength rule to the trimmed text.
        /// </summary>
        private bool ValidateEQQLoginPassword(string txtPasswordEQQLogin)
        {
            string password = txtPasswordEQQLogin.Trim();
            bool isValidFinal = false;

            if (!string.IsNullOrEmpty(password))
            {
                // Needs a lowercase letter, an uppercase letter, a digit or non-word character,
                // and at least 8 characters. For example, "Passw0rd" matches, while "password1"
                // fails for lack of an uppercase letter.
                Regex regex = new Regex(@"(((?=.*\d)|(?=.*\W))(?=.*[a-z])(?=.*[A-Z])).{8,}");
                isValidFinal = regex.IsMatch(password);
            }
            return isValidFinal;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit between single quotes in SQL text; null
        /// comes back as null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Doubles each double quote so the value can sit inside a double-quoted identifier; null
        /// comes back as null.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value?.Replace("\"", "\"\"");
        }
    }
}
