/*
 * Drives a SQL Server setup tool through listing databases, creating, restoring, upgrading and
 * uninstalling its databases by running .sql files from versioned script folders, then writing the
 * resulting connection strings into a web.config. Every public method takes a SQLServerDataAccess
 * that the caller has already pointed at the target server, and most also take the form's
 * ValraRiaSQLServerModel, which supplies server name, logins, passwords, folders and the demo or
 * separate-server choices. Script files are read whole and passed to ExecuteScriptFile; a false
 * result is folded into a success flag without stopping the run. Certificate, user and
 * control-folder steps come after the scripts they depend on. Exceptions are caught per operation,
 * shown through IUserNotifier, and turned into a false result.
 */
using ValraRia.DataAccess;
using ValraRia.Model;
using ValraRia.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Configuration;
using System.Windows.Forms;

namespace ValraRia.Helpers
{
    /// <summary>
    /// Holds no database state of its own; connection state lives in the SQLServerDataAccess passed
    /// to each call, so one instance can serve several operations.
    /// </summary>
    public class ValraRiaSQLServer
    {
        /// <summary>
        /// Supplies the script and upgrade folder paths, the sub-folder lists and the version
        /// comparison used to choose which scripts to run.
        /// </summary>
        private readonly Common _common;
        /// <summary>
        /// Receives every error message and, in some methods, a log entry; methods report failure
        /// through it and return false instead of throwing.
        /// </summary>
        private readonly IUserNotifier _notifier;

        public ValraRiaSQLServer(Common common, IUserNotifier notifier)
        {
            this._common = common;
            this._notifier = notifier;
        }

        /// <summary>
        /// Each row's first column becomes both Name and Value of an Item, and the list is sorted
        /// by name; a null table or one with no rows gives an empty list rather than null.
        /// </summary>
        public List<Item> GetAllDatabaseName(SQLServerDataAccess da, ValraRiaSQLServerModel sQLServerModel)
        {
            Helper.GetConnectionString(sQLServerModel.txtSQLServer, "master", sQLServerModel.txtSQLServerAdmin, sQLServerModel.txtPasswordSQLServerAdmin, 60);
            DataTable dbs = da.GetDatabaseList();
            if (dbs != null && dbs.Rows.Count > 0)
            {
                return dbs.AsEnumerable().Select(r => new Item () { Name = r[0].ToString(), Value = r[0].ToString() }).OrderBy(r => r.Name).ToList();
            }
            return new List<Item>();
        }

        /// <summary>
        /// Upgrades an existing install: it reads the installed build number, runs every newer
        /// upgrade folder in order, and then rebuilds certificates, signatures and users. When the
        /// build number is 0 (unreadable or absent), all upgrade scripts are skipped, but the
        /// certificate and user steps still run.
        /// </summary>
        public bool ExecuteScriptsToUpgrade(List<string> list, SQLServerDataAccess da, ValraRiaSQLServerModel sQLServerModel)
        {
            try
            {
                bool isSuccess = true;
                // The certificate folder sits under the separate database location when the
                // separate-server option is checked, and under the application folder otherwise.
                // The same rule appears in ExecuteScriptsToCreateDB, ExecuteScriptToRestoreDb and
                // ParameterList.
                string certificateFolderPath = string.Empty;
                if (sQLServerModel.cbSeparateDbServerChecked)
                {
                    certificateFolderPath = Path.Combine(sQLServerModel.txtSeparateDbLocation, "Databases", "Certificate");
                }
                else
                {
                    certificateFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Certificate");
                }

                int iVersion = GetInstalledVersionBuildNumber(da);
                if (iVersion > 0)
                {
                    // Installs at build 63 or below drop this view first; any error from the drop
                    // is swallowed, so a missing database or view does not stop the upgrade.
                    if (iVersion <= 63)
                    {
                        try
                        {
                            string dropStylesAndCustomerOrdersView = $@"USE EQQuery 
                                                                IF EXISTS(select * FROM sys.views where name = 'vQQ_StylesAndCustomerOrders')
                                                                BEGIN
	                                                                DROP VIEW vQQ_StylesAndCustomerOrders
                                                                END";
                            da.ExecuteScriptFile(dropStylesAndCustomerOrdersView, true);
                        }
                        catch
                        {
                        }
                    }
                    foreach (string item in list)
                    {

                        // Only version folders that _common reports as newer than the installed
                        // build are run, for example folder 64 when the build is 63; older or
                        // equal folders are skipped.
                        if (_common.IsNewerThanCurrentVersion(item, iVersion))
                        {
                            string parentUpgradeFolderVersion = _common.MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.MSSQL);

                            if (_common.IsContainFolder(Path.Combine(parentUpgradeFolderVersion, item)))
                            {
                                List<string> subFoldersInParentFolder = _common.GetAllSubFoldersInParentFolder(Path.Combine(parentUpgradeFolderVersion, item));

                                foreach (var subfolder in subFoldersInParentFolder)
                                {
                                    // Every .sql file in each sub-folder is run, and a failing
                                    // script only clears isSuccess, so the remaining scripts still
                                    // execute.
                                    string[] files = Directory.GetFiles(Path.Combine(parentUpgradeFolderVersion, item, subfolder), $"*.sql");

                                    foreach (var filePath in files)
                                    {
                                        string readText = File.ReadAllText(filePath);
                                        isSuccess &= da.ExecuteScriptFile(readText, true);

                                        // A script that mentions this procedure drops the
                                        // certificate, so the environment is set up again from the
                                        // certificate folder straight after it, before the next
                                        // script runs.
                                        if (readText.Contains("pQQEstablishEQQEnvironmentAfterDropCertificate"))
                                        {
                                            da.SetUpEqqEnvironmentAfterDropCertificate(certificateFolderPath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // With the demo option checked, only the demo database gets the user and
                // certificate. Otherwise the chosen client database gets them first and the demo
                // database second.
                if (sQLServerModel.cbDemoChecked)
                {
                    da.CreateUserAndCertOnClientDb(certificateFolderPath, "EQQDemo");
                }
                else
                {
                    da.CreateUserAndCertOnClientDb(certificateFolderPath, sQLServerModel.cbDatabaseName);
                    da.CreateUserAndCertOnClientDb(certificateFolderPath, "EQQDemo");
                }


                // Signed signatures are dropped and recreated once, after all upgrade scripts and
                // certificate work, so that objects changed by the upgrade are signed again; this
                // script's result does not affect the return value.
                string scriptSignAgainSqlSignature = System.IO.File.ReadAllText(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, true) + "//2_EQQuery//3 Drop all signed signature and create again.sql");
                da.ExecuteScriptFile(scriptSignAgainSqlSignature, true);


                // The selected database name is passed only while that combo box is enabled;
                // otherwise an empty string is sent.
                da.UpdateUser(sQLServerModel.txtSQLServer, sQLServerModel.cbDatabaseNameEnabled ? sQLServerModel.cbDatabaseName : string.Empty);

                return isSuccess;
            }
            catch (Exception ex)
            {
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Runs each .sql file directly in path, not in sub-folders, in the order
        /// Directory.GetFiles returns them; a failed script makes the result false, but the rest
        /// still run.
        /// </summary>
        public bool ExecuteScriptsToUninstall(SQLServerDataAccess da, string path)
        {
            try
            {
                bool isSuccess = true;
                string[] files = Directory.GetFiles(path, "*.sql");

                foreach (string filePath in files)
                {
                    string readText = File.ReadAllText(filePath);
                    isSuccess &= da.ExecuteScriptFile(readText, true);
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Runs the creation scripts for the list entries whose names contain dbName, walking each
        /// entry's sub-folders and files, then adds users and certificates if the EQQuery database
        /// now exists.
        /// </summary>
        public bool ExecuteScriptsToCreateDB(SQLServerDataAccess da, List<string> list, string dbName, ValraRiaSQLServerModel sQLServerModel)
        {
            try
            {
                // isSuccess holds only the latest script's result, while isAllSuccess accumulates
                // all of them. Since isSuccess starts false, a run where no entry matches dbName
                // and no script executes returns false.
                bool isSuccess = false;
                bool isAllSuccess = true;
                bool isDbExist = false;
                foreach (var item in list)
                {
                    if (item.Contains(dbName))
                    {
                        string parentScriptFolderVersion = _common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, false);

                        if (_common.IsContainFolder(Path.Combine(parentScriptFolderVersion, item)))
                        {
                            List<string> subFoldersInParentFolder = _common.GetAllSubFoldersInParentFolder(Path.Combine(parentScriptFolderVersion, item));

                            foreach (var subfolder in subFoldersInParentFolder)
                            {
                                string[] files = Directory.GetFiles(Path.Combine(parentScriptFolderVersion, item, subfolder), $"*.sql");

                                foreach (var filePath in files)
                                {
                                    string readText = File.ReadAllText(filePath);

                                    // In this one sub-folder, the environment setup with the
                                    // ParameterList values runs once before its first file;
                                    // isDbExist keeps it from repeating for later files. Each file
                                    // in that sub-folder then runs as usual.
                                    if (item.Equals("1_EQQuery Environment Scripts") && subfolder.Equals("05ElmahStoredProcedures"))
                                    {
                                        if (!isDbExist)
                                        {
                                            isSuccess = da.SetUpEqqEnvironment(ParameterList(Path.Combine(parentScriptFolderVersion, item), sQLServerModel));
                                            isAllSuccess &= isSuccess;
                                            isDbExist = true;
                                        }
                                        isSuccess = da.ExecuteScriptFile(readText, true);
                                        isAllSuccess &= isSuccess;
                                        continue;
                                    }
                                    isSuccess = da.ExecuteScriptFile(readText, true);
                                    isAllSuccess &= isSuccess;
                                }
                            }
                        }
                    }
                }

                string certificateFolderPath = string.Empty;
                if (sQLServerModel.cbSeparateDbServerChecked)
                {
                    certificateFolderPath = Path.Combine(sQLServerModel.txtSeparateDbLocation, "Databases", "Certificate");
                }
                else
                {
                    certificateFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Certificate");
                }

                // User and certificate creation needs the EQQuery database, so it is skipped if
                // the scripts above did not create it. In that case the method's result still
                // reflects only the scripts.
                if (da.IsExistEQQuery())
                {
                    if (sQLServerModel.cbDemoChecked)
                    {
                        da.CreateUserAndCertOnClientDb(certificateFolderPath, "EQQDemo");
                    }
                    else
                    {
                        //create user and certificate on the client database
                        da.CreateUserAndCertOnClientDb(certificateFolderPath, sQLServerModel.cbDatabaseName);
                        //create user in Demo Database
                        da.CreateUserAndCertOnClientDb(certificateFolderPath, "EQQDemo");
                    }

                    da.UpdateUser(sQLServerModel.txtSQLServer, sQLServerModel.cbDatabaseNameEnabled ? sQLServerModel.cbDatabaseName : string.Empty);
                }
                return isSuccess && isAllSuccess;
            }
            catch (Exception ex)
            {
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Restores dbName from a backup and runs its follow-up scripts. list holds script folder
        /// names under the script root, and sqlServerVersion chooses which backup set to use.
        /// </summary>
        public bool ExecuteScriptToRestoreDb(SQLServerDataAccess da, List<string> list, string dbName, string sqlServerVersion, ValraRiaSQLServerModel sQLServerModel)
        {
            try
            {
                bool isSuccess = true;
                foreach (var item in list)
                {
                    string parentScriptFolderVersion = _common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, true);

                    // These two tests filter the folders: for EQQDemo only folders whose names
                    // contain EQQDemo are used, for EQQuery only those containing EQQuery, and for
                    // any other name every folder is used.
                    if ((dbName.Equals("EQQDemo") && item.Contains("EQQDemo") || !dbName.Equals("EQQDemo")))
                    {
                        if ((dbName.Equals("EQQuery") && item.Contains("EQQuery") || !dbName.Equals("EQQuery")))
                        {
                            // Files are ordered by the first run of digits in their names, as
                            // numbers, so "2 x.sql" runs before "10 y.sql" even though plain text
                            // order would put it after.
                            var files = Directory.GetFiles(Path.Combine(parentScriptFolderVersion, item), "*.sql").OrderBy(s => int.Parse(System.Text.RegularExpressions.Regex.Match(new FileInfo(s).Name, @"\d+").Value));

                            foreach (var filePath in files)
                            {
                                var readtext = File.ReadAllText(filePath);
                                bool isExecuted = false;

                                // A script that defines the restore procedure must run before any
                                // backup file is restored, because the restore depends on it.
                                if (readtext.Contains("pQQRestoreBackUpFile"))
                                {
                                    isExecuted = da.ExecuteScriptFile(readtext, true);
                                    string folderPath = "v10";

                                    // The first two characters of the version pick the backup
                                    // folder. "13.0.x" or "15.0.x" gives v13. "9.00.x" gives "9.",
                                    // which does not parse, so v10 is kept, as it is for an empty
                                    // version.
                                    if (!string.IsNullOrEmpty(sqlServerVersion))
                                    {
                                        string rVersion = sqlServerVersion.Substring(0, 2);
                                        bool isSuccessParse = int.TryParse(rVersion, out int version);
                                        if (rVersion.Equals("13") || (isSuccessParse ? version : 0) >= int.Parse("13"))
                                        {
                                            folderPath = "v13";
                                        }
                                    }

                                    foreach (var f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Backup", folderPath), "*.bak"))
                                    {
                                        // Only .bak files whose names contain the database name,
                                        // ignoring case, are restored, and only for EQQuery or
                                        // EQQDemo. A failed restore returns false at once, which
                                        // also skips the UpdateUser step at the end.
                                        if (f.ToLower().Contains("EQQuery".ToLower()) && dbName.Equals("EQQuery"))
                                        {
                                            if (!da.RestoreBackupFile(f, dbName))
                                            {
                                                return false;
                                            }
                                        }
                                        if (f.ToLower().Contains("EQQDemo".ToLower()) && dbName.Equals("EQQDemo"))
                                        {
                                            if (!da.RestoreBackupFile(f, dbName))
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }

                                else if (dbName.Equals("EQQuery"))
                                {


                                    isExecuted = da.ExecuteScriptFile(readtext, true);

                                    if (readtext.Contains("pQQAlterEQQLoginPassword"))
                                    {
                                        da.AlterEQQLoginPass(sQLServerModel.txtPasswordEQQLogin);
                                    }

                                    if (readtext.Contains("pQQCreateCertificateAndUserOnClientDbSeparately"))
                                    {
                                        // The certificate folder follows the same separate-server
                                        // rule used elsewhere in this class. The returned result
                                        // comes from the EQQDemo call only; the client database
                                        // call is not checked.
                                        string certificateFolderPath = sQLServerModel.cbSeparateDbServerChecked
                                            ? Path.Combine(sQLServerModel.txtSeparateDbLocation, "Databases", "Certificate")
                                            : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Certificate");

                                        if (sQLServerModel.cbDemoChecked)
                                        {
                                            isSuccess = da.CreateUserAndCertOnClientDb(certificateFolderPath, "EQQDemo");
                                        }
                                        else
                                        {
                                            //create user and certificate on the user database
                                            da.CreateUserAndCertOnClientDb(certificateFolderPath, sQLServerModel.cbDatabaseName);
                                            //create user in Demo database
                                            isSuccess = da.CreateUserAndCertOnClientDb(certificateFolderPath, "EQQDemo");
                                        }
                                    }
                                    if (readtext.Contains("pQQUpdatetQQControl"))
                                    {
                                        // The stored path is the control folder with
                                        // EQQControl\SavedSQLObjects appended, matching
                                        // UpdateControlFolderPath.
                                        string savedSqlPath = sQLServerModel.txtEQQControlFolder;
                                        savedSqlPath = Path.Combine(savedSqlPath, "EQQControl", "SavedSQLObjects");
                                        da.UpdatetQQControl(sQLServerModel.txtSQLServer, savedSqlPath, "dbo");
                                    }
                                }
                                // Scripts not run by the branches above, such as every non-restore
                                // script when dbName is EQQDemo, are executed here. The result of
                                // this call is not added to isSuccess.
                                if (!isExecuted)
                                {
                                    try
                                    {
                                        da.ExecuteScriptFile(readtext, true);
                                    }
                                    catch (Exception)
                                    {
                                        throw;
                                    }
                                }                               
                            }
                        }
                    }
                }

                // User update happens only once, after all EQQuery scripts, because it needs the
                // objects those scripts create.
                if (dbName.Equals("EQQuery"))
                {
                    da.UpdateUser(sQLServerModel.txtSQLServer, sQLServerModel.cbDatabaseNameEnabled ? sQLServerModel.cbDatabaseName : string.Empty);
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error);
                // Unlike the upgrade and create methods, restore failures are also logged with
                // their stack trace.
                _notifier.UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace));
                return false;
            }
        }

        /// <summary>
        /// Opens the web.config in webFolder by mapping that folder as the site root "/", and
        /// points its connection strings at the EQQuery database through the EQQLogin account and
        /// the password from the form.
        /// </summary>
        public void ChangeConnectionString(SQLServerDataAccess da, string webFolder, ValraRiaSQLServerModel sQLServerModel)
        {
            VirtualDirectoryMapping vdm = new VirtualDirectoryMapping(webFolder, true);
            WebConfigurationFileMap wcfm = new WebConfigurationFileMap()
            {
                VirtualDirectories =
                {
                    { "/", vdm }
                }
            };
            var configuration = WebConfigurationManager.OpenMappedWebConfiguration(wcfm, "/");

            var section = ((ConnectionStringsSection)configuration.GetSection("connectionStrings"));


            //Update sql server configuration
            string provider = "System.Data.SqlClient";
            string dataSource = sQLServerModel.txtSQLServer;
            string databaseName = "EQQuery";
            string userID = "EQQLogin";
            string password = sQLServerModel.txtPasswordEQQLogin;

            // The timeout argument is 60, matching the value used for the master connection in
            // GetAllDatabaseName.
            string sQLServerConnectionString = Helper.GetConnectionString(dataSource, databaseName, userID, password, 60);

            // The config file is changed and saved only if the data access connection check
            // succeeds; otherwise the file is left untouched and no error is reported.
            if (da.CheckConnection(true))
            {
                // An existing QQConnectionString entry is replaced on its own. Without it, the
                // DefaultConnection and SQLServerEQQueryEntities entries are written instead, each
                // built by its own Helper format.
                if (section.ConnectionStrings["QQConnectionString"] != null)
                {
                    ConnectionStringSettings qEQueryEntitiesSettings = new ConnectionStringSettings("QQConnectionString", sQLServerConnectionString, provider);
                    // Removing the entry with this name before adding it lets Add replace the old
                    // value instead of clashing with an existing key.
                    section.ConnectionStrings.Remove(qEQueryEntitiesSettings);
                    section.ConnectionStrings.Add(qEQueryEntitiesSettings);
                }
                else
                {
                    string defaultConnection = Helper.GetDefaultConnectionString(dataSource, databaseName, userID, password);
                    ConnectionStringSettings defaultConnectionSettings = new ConnectionStringSettings("DefaultConnection", defaultConnection, provider);
                    section.ConnectionStrings.Remove(defaultConnectionSettings);
                    section.ConnectionStrings.Add(defaultConnectionSettings);

                    string qEQueryEntitiesConnection = Helper.GetEQQueryEntitiesConnectionString(dataSource, databaseName, userID, password);
                    ConnectionStringSettings qEQueryEntitiesSettings = new ConnectionStringSettings("SQLServerEQQueryEntities", qEQueryEntitiesConnection, provider);
                    section.ConnectionStrings.Remove(qEQueryEntitiesSettings);
                    section.ConnectionStrings.Add(qEQueryEntitiesSettings);
                }
                // Modified mode writes only the changed sections back to the file; the connection
                // is closed after the save.
                configuration.Save(ConfigurationSaveMode.Modified);
                da.CloseConnection();
            }
        }

        /// <summary>
        /// Runs one script file. A path that does not exist returns true without running anything,
        /// so callers cannot tell a missing file from a successful run.
        /// </summary>
        public bool ExecuteScript(string path, SQLServerDataAccess da)
        {
            try
            {
                bool isSuccess = true;
                if (File.Exists(path))
                {
                    string readText = File.ReadAllText(path);
                    isSuccess = da.ExecuteScriptFile(readText, true);
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace));
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Checks the form fields in a fixed order and stops at the first failure, showing its
        /// message. Server, admin user, admin password, login password, password rule and
        /// confirmation, control folder existence, database name unless demo, and separate location
        /// when that option is checked.
        /// </summary>
        public bool ValidateDatabaseInformation(bool isDatabaseStep, ValraRiaSQLServerModel sQLServerModel)
        {
            if (string.IsNullOrEmpty(sQLServerModel.txtSQLServer.Trim()))
            {
                _notifier.ShowMessage(Resources.E002_InvalidSQLServer, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }

            if (string.IsNullOrEmpty(sQLServerModel.txtSQLServerAdmin.Trim()))
            {
                _notifier.ShowMessage(Resources.E003_InvalidSQLServerAdminUser, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }

            if (string.IsNullOrEmpty(sQLServerModel.txtPasswordSQLServerAdmin.Trim()))
            {
                _notifier.ShowMessage(Resources.E004_InvalidSQLServerAdminPassword, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }

            if (string.IsNullOrEmpty(sQLServerModel.txtPasswordEQQLogin.Trim()))
            {
                _notifier.ShowMessage(Resources.E014_InvalidEQQLoginPassword, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }

            if (!string.IsNullOrEmpty(sQLServerModel.txtPasswordEQQLogin.Trim()))
            {
                if (ValidateEQQLoginPassword(sQLServerModel.txtPasswordEQQLogin))
                {
                    if (!sQLServerModel.txtRepasswordEQQLogin.Equals(sQLServerModel.txtPasswordEQQLogin))
                    {
                        _notifier.ShowMessage(Resources.E015_RePasswordNotMatched, Resources.Title_Common, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else
                {
                    _notifier.ShowMessage(Resources.E0016_RuleEQQLoginPassword, Resources.Title_Common, MessageBoxIcon.Error);
                    return false;
                }
            }


            if (string.IsNullOrEmpty(sQLServerModel.txtEQQControlFolder.Trim()))
            {
                _notifier.ShowMessage(Resources.E013_InvalidEQQControlFolder, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }

            // An entered control folder must already exist on disk; a folder that is only
            // well-formed is rejected with the same message as an empty one.
            if (!(new DirectoryInfo(sQLServerModel.txtEQQControlFolder.Trim())).Exists)
            {
                _notifier.ShowMessage(Resources.E013_InvalidEQQControlFolder, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }

            if (!sQLServerModel.cbDemoChecked && string.IsNullOrEmpty(sQLServerModel.cbDatabaseName))
            {
                _notifier.ShowMessage(Resources.E012_InvalidDatabaseName, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }

            if (sQLServerModel.cbSeparateDbServerChecked && string.IsNullOrEmpty(sQLServerModel.txtSeparateDbLocation))
            {
                _notifier.ShowMessage(Resources.E026_InvalidSeparateDbServerLocation, Resources.Title_Common, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records the given version string as installed. The upgrade path later reads it back
        /// through GetInstalledVersionBuildNumber.
        /// </summary>
        public void UpdateInstalledVersion(SQLServerDataAccess da, string latestInstalledVersion)
        {
            da.UpdateVersion(latestInstalledVersion);
        }

        /// <summary>
        /// For example, a control folder of D:\Data gives D:\Data\EQQControl\SavedSQLObjects,
        /// stored for the server with schema dbo.
        /// </summary>
        public void UpdateControlFolderPath(SQLServerDataAccess da, ValraRiaSQLServerModel sQLServerModel)
        {
            string savedSqlObjectsPath = sQLServerModel.txtEQQControlFolder;
            savedSqlObjectsPath = Path.Combine(savedSqlObjectsPath, "EQQControl", "SavedSQLObjects");
            da.UpdatetQQControl(sQLServerModel.txtSQLServer, savedSqlObjectsPath, "dbo");
        }

        /// <summary>
        /// The trimmed password must be at least 8 characters and contain a lowercase letter, an
        /// uppercase letter, and a digit or non-word character. "Passw0rd" passes; "password1"
        /// fails because it has no uppercase letter.
        /// </summary>
        private bool ValidateEQQLoginPassword(string txtPasswordEQQLogin)
        {
            string password = txtPasswordEQQLogin.Trim();
            bool isMatch = false;
            if (!string.IsNullOrEmpty(password))
            {
                // All lookaheads start from the match position, and a match at position 0 covers
                // the whole string, so the rules apply to the entire password even though the
                // pattern has no anchors.
                Regex rule = new Regex(@"(((?=.*\d)|(?=.*\W))(?=.*[a-z])(?=.*[A-Z])).{8,}");
                isMatch = rule.IsMatch(password);
            }
            return isMatch;
        }

        private Dictionary<string, string> ParameterList(string folderPath, ValraRiaSQLServerModel sQLServerModel)
        {
            string dbName = string.Empty;
            if (string.IsNullOrEmpty(sQLServerModel.cbDatabaseName))
            {
                dbName = "EQQDemo";
            }
            else
            {
                dbName = sQLServerModel.cbDatabaseName;
            }
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                {"@ServerName", sQLServerModel.txtSQLServer},
                {"@SchemaName", "dbo" },
                {"@DatabaseName",  dbName},
                {"@PasswordToAccessDatabase", sQLServerModel.txtPasswordEQQLogin }
            };

            string certificateFolderPath = string.Empty;
            if (sQLServerModel.cbSeparateDbServerChecked)
            {
                certificateFolderPath = Path.Combine(sQLServerModel.txtSeparateDbLocation, "Databases", "Certificate");
            }
            else
            {
                certificateFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Certificate");
            }
            parameters.Add("@CertificatePath", certificateFolderPath);
            // The control folder is passed as entered here, without the EQQControl\SavedSQLObjects
            // suffix that UpdateControlFolderPath adds.
            parameters.Add("@SavedSQLObjectsPath", sQLServerModel.txtEQQControlFolder);

            return parameters;
        }

        /// <summary>
        /// Reads InstalledBuildLevel from the first row and takes the build number from it.
        /// "1-2-75" gives 75, "64" gives 64, and any other form, or a missing column or text that
        /// does not parse, gives 0.
        /// </summary>
        private int GetInstalledVersionBuildNumber(SQLServerDataAccess da)
        {
            int build = 0;
            DataTable dtInstalled = null;
            dtInstalled = da.GetInstalledVersion();
            if (dtInstalled.Columns["InstalledBuildLevel"] != null)
            {
                string[] arrInstalledVersion = new string[3];
                // Splitting on '-' gives three parts for a full version or one part for a bare
                // build number; any other count leaves build at 0.
                arrInstalledVersion = dtInstalled.Rows[0]["InstalledBuildLevel"].ToString().Split((new char[] { '-' }));
                if (arrInstalledVersion != null)
                {
                    if (arrInstalledVersion.Length == 3)
                    {
                        int.TryParse(arrInstalledVersion[2], out build);
                    }
                    else if (arrInstalledVersion.Length == 1)
                    {
                        int.TryParse(arrInstalledVersion[0], out build);
                    }
                }
            }
            return build;
        }
    }
}
