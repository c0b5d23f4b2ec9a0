/*
 * Drives the SQL Server and MySQL install wizard on this form: it resolves script folders under
 * InstallPackage, runs .sql files through the data access object chosen by the radio buttons, and
 * runs the full SQL Server install or upgrade sequence. InstallSQLServerSelection validates the
 * input and opens _da against master, then either creates or restores the EQQDemo and EQQuery
 * databases (new install) or creates what is missing and applies upgrade scripts (upgrade). Both
 * modes then run post-install scripts, copy and deploy the website, record the installed version
 * and copy the EQQControl folder. The _da field is replaced during the install and is read by
 * ExecuteScript, so the two share one connection object.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using ValraRia.DataAccess;
using Newtonsoft.Json;
using System.Linq;
using ValraRia.Model;
using System.Web.Configuration;
using MetroFramework.Controls;
using MetroFramework.Forms;
using MetroFramework.Components;
using System.Security.AccessControl;
using System.Security;
using System.Web;

namespace ValraRia
{
    public partial class frmValraRia : MetroForm
    {
        #region Execute scripts
        /// <summary>
        /// Execute a script.
        /// </summary>
        /// <param name="path">The script file path.</param>
        public bool ExecuteScript(string path)
        {
            // Starts as true, so a path that does not exist, or a state where neither database
            // radio button is checked, returns true without running anything.
            bool result = true;
            try
            {
                // File.Exists resolves a relative path against the process's current directory,
                // not the application base directory.
                if (File.Exists(path))
                {
                    string script = File.ReadAllText(path);
                    // The whole file is passed as one string, and the SQL Server or MySQL data
                    // access object runs it. _da or _mysqlDa must already be assigned for the
                    // checked engine.
                    if (rbSQLServer.Checked)
                    {
                        result = _da.ExecuteScriptFile(script);
                    }
                    else if (rbMySQL.Checked)
                    {
                        result = _mysqlDa.RunScriptFile(script);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or execution exception is shown to the user and turned into false
                // instead of being thrown to the caller.
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Builds the placeholder-to-value map for script substitution from the form fields. An
        /// empty database name combo box falls back to "EQQDemo", and the schema is fixed to "dbo".
        /// </summary>
        private Dictionary<string, string> ParameterList(string folderPath)
        {
            string databaseName = string.Empty;
            if (string.IsNullOrEmpty(cbDatabaseName.Text))
            {
                databaseName = "EQQDemo";
            }
            else
            {
                databaseName = cbDatabaseName.Text;
            }

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("@ServerName", txtSQLServer.Text);
            parameters.Add("@SchemaName", "dbo");
            parameters.Add("@DatabaseName", databaseName);
            parameters.Add("@PasswordToAccessDatabase", txtPasswordEQQLogin.Text);
            string certificatePath = string.Empty;
            // With a separate database server, the certificate folder is taken under the
            // user-entered location. Otherwise it sits under the application base directory, for
            // example "C:\App\" gives "C:\App\Databases\Certificate".
            if (cbSeparateDbServer.Checked)
            {
                certificatePath = Path.Combine(txtSeparateDbLocation.Text, "Databases", "Certificate");
            }
            else
            {
                certificatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases", "Certificate");
            }
            parameters.Add("@CertificatePath", certificatePath);
            parameters.Add("@SavedSQLObjectsPath", txtEQQControlFolder.Text);
            return parameters;
        }

        /// <summary>
        /// Lấy ra tất cả các subfolder trong thư mục cha có chứa file .sql để thực thi
        /// </summary>
        /// <param name="path">Folder chứa các subfolder cần thực thi</param>
        /// <returns></returns>

        private List<string> GetAllSubFoldersInParentFolder(string path)
        {
            // Returns only the names, not the full paths, of the direct subfolders that contain at
            // least one .sql file at any depth. For example, "1_EQQDemo" holding "Tables\a.sql" is
            // kept and an empty "Docs" is dropped. A missing path throws
            // DirectoryNotFoundException.
            return new DirectoryInfo(path)
                .EnumerateDirectories()
                .Where(d => d.EnumerateFiles("*.sql", SearchOption.AllDirectories).Any())
                .Select(d => d.Name).ToList();
        }

        /// <summary>
        /// Chuẩn hóa lại đường dẫn thư mục Script
        /// </summary>
        /// <param name="dbSystem">Loại CSDL</param>
        /// <returns></returns>
        private string MakeValidScriptFolderPath(Constants.DBSystemName dbSystem, bool isBackupMode = false)
        {
            // The folder name comes from the app settings. For SQL Server, backup mode picks the
            // backup-script setting instead of the create-script setting. If the setting is
            // missing, Path.Combine throws ArgumentNullException.
            string folderPath = "";
            if (dbSystem == Constants.DBSystemName.MSSQL)
            {
                //MS-SQL
                if (!isBackupMode)
                    folderPath = Path.Combine("InstallPackage", WebConfigurationManager.AppSettings["SQLServerScriptFolder"]);
                else
                    folderPath = Path.Combine("InstallPackage", WebConfigurationManager.AppSettings["SQLServerBackupScriptFolder"]);
            }
            else if (dbSystem == Constants.DBSystemName.MySQL)
            {
                //MySQL
                folderPath = Path.Combine("InstallPackage", WebConfigurationManager.AppSettings["MySQLScriptFolder"]);
            }
            else
            {
                //Khac
            }

            // Joined by plain concatenation, which relies on BaseDirectory ending with a
            // separator. "C:\App\" plus "InstallPackage\2_SQLServer" gives
            // "C:\App\InstallPackage\2_SQLServer". Any other database system leaves folderPath
            // empty and returns the base directory itself.
            return string.Concat(AppDomain.CurrentDomain.BaseDirectory, folderPath);
        }

        /// <summary>
        /// Chuẩn hóa lại đường dẫn thư mục Upgrade script
        /// </summary>
        /// <param name="dbSystem"></param>
        /// <returns></returns>
        private string MakeValidUpgradeScriptFolderPath(Constants.DBSystemName dbSystem)
        {
            // Same resolution as the script folder, but reads the upgrade-script settings and has
            // no backup variant.
            string folderPath = string.Empty;

            if (dbSystem == Constants.DBSystemName.MSSQL)
            {
                //MS-SQL
                folderPath = Path.Combine("InstallPackage", WebConfigurationManager.AppSettings["SQLServerUpgradeScriptFolder"]);
            }
            else if (dbSystem == Constants.DBSystemName.MySQL)
            {
                //MySQL
                folderPath = Path.Combine("InstallPackage", WebConfigurationManager.AppSettings["MySQLUpgradeScriptFolder"]);
            }
            else
            {
                //Khac
            }

            // BaseDirectory is concatenated with the relative folder, so an unhandled database
            // system yields just the base directory.
            return string.Concat(AppDomain.CurrentDomain.BaseDirectory, folderPath);
        }

        /// <summary>
        /// Chuẩn hóa lại đường dẫn thư mục Uninstall script
        /// </summary>
        /// <param name="dbSystem"></param>
        /// <returns></returns>
        private string MakeValidUninstallScriptFolderPath(Constants.DBSystemName dbSystem)
        {
            string folderPath = "";
            if (dbSystem == Constants.DBSystemName.MSSQL)
            {
                //MS-SQL
                folderPath = Path.Combine("InstallPackage", WebConfigurationManager.AppSettings["SQLServerUninstallScriptFolder"]);
            }
            else if (dbSystem == Constants.DBSystemName.MySQL)
            {
                //MySQL
                folderPath = Path.Combine("InstallPackage", WebConfigurationManager.AppSettings["MySQLUninstallScriptFolder"]);
            }
            else
            {
                //Khac
            }

            // Uses the uninstall-script settings. The joining and the fallback for other systems
            // match the two methods above.
            return string.Concat(AppDomain.CurrentDomain.BaseDirectory, folderPath);
        }
        #endregion

        /// <summary>
        /// True when the directory has at least one direct subdirectory. Files alone do not count,
        /// and a missing directory throws from GetDirectories.
        /// </summary>
        private bool IsContainFolder(string path)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            DirectoryInfo[] directories = directoryInfo.GetDirectories();
            if (directories.Length == 0)
            {
                return false;
            }

            return true;
        }

        #region Events
        /// <summary>
        /// Moves to the second tab only after validation for the selected engine passes. With no
        /// engine selected, the click does nothing.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // The true argument is passed to validation here, while the install path passes false
            // for the same SQL Server check.
            if (rbSQLServer.Checked)
            {
                if (ValidateDatabaseInformation(true))
                {
                    tabEQQ.SelectedIndex = 1;
                }
            }
            else
            {
                if (rbMySQL.Checked)
                {
                    if (ValidateMySQLDatabaseInformation(true))
                    {
                        tabEQQ.SelectedIndex = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Shows fixed help text from the resources. This handler and the site-name handler change
        /// no state.
        /// </summary>
        private void btnContentDirHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Properties.Resources.E020_ContentDirHelp, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this, true);
        }

        private void btnSiteNameHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Properties.Resources.E021_SiteNameHelp, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this, true);
        }

        private void tabEQQ_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        // Install button
        private void btnInstall_Click(object sender, EventArgs e)
        {
            // Only the SQL Server and MySQL radio buttons start an install. If neither is checked,
            // the click is ignored.
            if (rbSQLServer.Checked)
            {
                InstallSQLServerSelection();
            }
            else
            {
                if (rbMySQL.Checked)
                {
                    InstallMySQLSelection();
                }
            }
        }


        #endregion

        // install sqlserver choice
        public void InstallSQLServerSelection()
        {
            // The wait cursor is set first and reset only at the end of the method, after the try
            // block finishes or catches.
            Cursor.Current = Cursors.WaitCursor;
            string dbFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases");
            // Grants read access to Everyone on the Databases and InstallPackage folders before
            // any validation, so this happens even when a later check stops the install.
            Helper.AddDirectorySecurity(dbFolder, "Everyone", FileSystemRights.Read, AccessControlType.Allow);
            string installPackageFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage");
            Helper.AddDirectorySecurity(installPackageFolder, "Everyone", FileSystemRights.Read, AccessControlType.Allow);

            // Three checks run in order: form input, server connection, then website fields. A
            // failed database check returns the user to the first tab, but a failed website check
            // leaves the current tab selected.
            if (!ValidateDatabaseInformation(false))
            {
                tabEQQ.SelectedIndex = 0;
                return;
            }

            if (!CheckSQLServerConnection())
            {
                tabEQQ.SelectedIndex = 0;
                return;
            }

            if (!ValidateWebsiteInformation())
            {
                return;
            }

            #region Get IIS information

            // Reads the IIS fields into form state used later by the copy and deployment steps,
            // such as _siteName in the overwrite prompt.
            GetWebsiteFormValues();
            #endregion

            #region Get database information
            string serverName = txtSQLServer.Text;
            // The admin connection targets master, so the later existence checks and database
            // creation can run before EQQuery or EQQDemo exist.
            string databaseName = "master";
            string username = txtSQLServerAdmin.Text;
            string password = txtPasswordSQLServerAdmin.Text;
            string passwordForEQQLogin = txtPasswordEQQLogin.Text;
            string connectionString = Helper.GetConnectionString(serverName, databaseName, username, password, 60);

            // Replaces the shared _da, so ExecuteScript and every later _da call in this method
            // use this admin connection.
            _da = new SQLServerDataAccess(connectionString, this, isShowMEssageBox: true);
            if (!_da.CheckConnection())
            {
                tabEQQ.SelectedIndex = 0;
                return;
            }
            #endregion

            try
            {
                UpdateLogs(new Log("Installing...", null));
                // The EQQ login password is set before either mode runs, and the connection is
                // closed straight after.
                _da.UpdateEqqLoginPassword(passwordForEQQLogin);
                _da.CloseConnection();
                // The "new" radio button selects a fresh install. Otherwise the method takes the
                // upgrade branch.
                if (rbSQLServerNew.Checked)
                {
                    UpdateLogs(new Log(string.Concat("Installing mode: ", "INSTALL."), null));
                    //***** Khoi tao database ***** //
                    bool databaseCreatedStatus = false;
                    List<string> folders;
                    // Standard-backup mode restores EQQDemo from the backup-script folders.
                    // Otherwise it runs the create scripts. Either failure shows an error, logs it
                    // and ends the install.
                    if (rbUseStdBkp.Checked)
                    {
                        //1. Restore database
                        UpdateLogs(new Log("Restoring EQQDemo database...", null));
                        folders = GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, isBackupMode: true));
                        // The folder names come from GetAllSubFoldersInParentFolder and the target
                        // database name is passed alongside.
                        if (!ExecuteScriptToRestoreDb(folders, "EQQDemo"))
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), null));
                            UpdateLogs(new Log("Done installing.", null));
                            return;
                        }
                        UpdateLogs(new Log("Done restoring EQQDemo database.", null));
                    }
                    else
                    {
                        //1. Create database, create tables
                        UpdateLogs(new Log("Executing scripts to create new EQQDemo database...", null));
                        folders = GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL));
                        // databaseCreatedStatus is assigned only in this branch, and the restore
                        // branch returns directly on failure.
                        databaseCreatedStatus = ExecuteScriptsToCreateDB(folders, "EQQDemo");
                        UpdateLogs(new Log("Done executing scripts to create new database.", null));
                        if (!databaseCreatedStatus)
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), null));
                            UpdateLogs(new Log("Done installing.", null));
                            return;
                        }
                    }

                    // Asks before overwriting an existing EQQuery database. A "No" skips creating
                    // EQQuery but still lets the rest of the install run.
                    bool isAllowed = _da.IsExistEQQuery();
                    bool allowed = true;

                    bool restoreStatus = false;
                    if (isAllowed)
                    {
                        if (
                            Helper.ShowMessage(string.Format(Properties.Resources.I005_OverwriteEQQueryDB, _siteName), Properties.Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this, isShowMessageBox: true)
                            == DialogResult.No
                            )
                        {
                            UpdateLogs(new Log(Properties.Resources.I005_OverwriteEQQueryDB + " Select NO.", null));
                            allowed = false;
                        }
                    }

                    // EQQuery is restored or created with the same backup choice used for EQQDemo.
                    // A failure ends the install before post-install scripts run.
                    if (allowed)
                    {
                        //2. Restore
                        if (rbUseStdBkp.Checked)
                        {
                            UpdateLogs(new Log("Restoring database from backup file...", null));
                            restoreStatus = ExecuteScriptToRestoreDb(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, isBackupMode: true)), "EQQuery");
                            UpdateLogs(new Log("Done restoring database from backup file.", null));
                            if (!restoreStatus)
                            {
                                Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                                UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), null));
                                UpdateLogs(new Log("Done installing.", null));
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Log("Executing scripts to create new database...", null));
                            //2.3. Create new database...
                            restoreStatus = ExecuteScriptsToCreateDB(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL)), "EQQuery");
                            UpdateLogs(new Log("Done executing scripts to create new database.", null));
                            if (!restoreStatus)
                            {
                                Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                                UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), null));
                                UpdateLogs(new Log("Done installing.", null));
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Setting restoreStatus to true after a declined overwrite keeps the
                        // existing EQQuery and still runs post-install scripts, the web copy and
                        // deployment.
                        restoreStatus = true;
                    }

                    // restoreStatus is true at this point on every path that reaches it, because
                    // each failure above has already returned.
                    if (restoreStatus)
                    {
                        // Execute post installing scripts
                        UpdateLogs(new Log("Executing scripts post installing..", null));
                        //3. Run scripts in folder InstallPackage\2_SQLServer\6_PostInstall
                        string[] postInstallScriptFiles = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "InstallPackage\\2_SQLServer\\6_PostInstall", "*.sql");

                        // Each .sql file in 6_PostInstall is read whole and run through _da. The
                        // return values are not consulted, so one failing script does not stop the
                        // loop.
                        foreach (var item in postInstallScriptFiles)
                        {
                            string script = File.ReadAllText(item);
                            _da.ExecuteScriptFile(script);
                        }

                        // Copy files to website folder
                        UpdateLogs(new Log("Copying web and change connection string...", null));
                        // Copying the website comes before deployment. A failed copy or a failed
                        // deployment logs and returns, skipping the version and EQQControl steps
                        // below.
                        bool copyResult = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Log("Done copying web and change connection string.", null));

                        if (copyResult)
                        {
                            //4. Deploy website
                            if (!DoDeployment())
                            {
                                UpdateLogs(new Log("Deploying website: FAILED", null));
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Log("Copying web and change connection string: FAILED", null));
                            return;
                        }
                    }
                }
                else
                {
                    // =============== Upgrade ==============
                    // =====================================
                    UpdateLogs(new Log(string.Concat("Installing mode: ", "UPGRADE."), null));
                    bool databaseCreatedStatus;
                    // In upgrade mode, a missing EQQuery is first created or restored according to
                    // the backup choice, so the upgrade scripts have a database to run against.
                    if (!_da.IsExistEQQuery())
                    {
                        databaseCreatedStatus = false;
                        if (rbUseStdBkp.Checked)
                        {
                            databaseCreatedStatus = ExecuteScriptToRestoreDb(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, isBackupMode: true)), "EQQuery");
                        }
                        else
                        {
                            databaseCreatedStatus = ExecuteScriptsToCreateDB(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL)), "EQQuery");
                        }

                        if (!databaseCreatedStatus)
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), null));
                            UpdateLogs(new Log("Done installing.", null));
                            return;
                        }
                    }

                    // A missing EQQDemo is installed only if the user answers Yes. Answering No
                    // continues the upgrade without it.
                    if (!_da.IsExistEQQDemo())
                    {
                        if (
                            Helper.ShowMessage(string.Format(Properties.Resources.I007_EQQDemoNotYetInstalled, _siteName), Properties.Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this, isShowMessageBox: true)
                            == DialogResult.Yes
                            )
                        {
                            databaseCreatedStatus = false;
                            if (rbUseStdBkp.Checked)
                            {
                                databaseCreatedStatus = ExecuteScriptToRestoreDb(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, isBackupMode: true)), "EQQDemo");
                            }
                            else
                            {
                                databaseCreatedStatus = ExecuteScriptsToCreateDB(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL)), "EQQDemo");
                            }

                            if (!databaseCreatedStatus)
                            {
                                Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                                UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), null));
                                UpdateLogs(new Log("Done installing.", null));
                                return;
                            }

                            // Set only after EQQDemo is created successfully during an upgrade.
                            _isEQQDemoInstalledOK = true;
                        }
                    }
                    else
                    {
                        // When EQQDemo already exists, only its datetime update script is run. The
                        // path is relative, so ExecuteScript resolves it against the current
                        // directory, and its result is not checked.
                        string filePath = "InstallPackage\\2_SQLServer\\1_Scripts to run after restore database\\1_EQQDemo\\3 Update datetime fields.sql";
                        ExecuteScript(filePath);
                    }

                    //===== upgrade
                    UpdateLogs(new Log("Executing scripts to upgrade to the latest version...", null));
                    // All upgrade folders are run and the result is kept. The post-install scripts
                    // below run before this result is checked, so they run even when the upgrade
                    // failed.
                    bool upgradeResult = ExecuteScriptsToUpgrade(GetAllSubFoldersInParentFolder(MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.MSSQL)));

                    UpdateLogs(new Log("Executing scripts post installing..", null));
                    //3. Run scripts in folder InstallPackage\2_SQLServer\6_PostInstall
                    string[] postScriptFiles = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "InstallPackage\\2_SQLServer\\6_PostInstall", "*.sql");

                    foreach (var item in postScriptFiles)
                    {
                        string script = File.ReadAllText(item);
                        _da.ExecuteScriptFile(script);
                    }
                    UpdateLogs(new Log("Done executing scripts to upgrade to the latest version.", null));

                    // Only a successful upgrade goes on to replace the website. Otherwise the
                    // failure is logged and the method returns.
                    if (upgradeResult)
                    {
                        //===== websites
                        UpdateLogs(new Log("Copying web and change connection string...", null));
                        // The website path is built from the form field and "QuickQuery". Old
                        // files are deleted before the copy, and deployment runs with isUpgrade
                        // set.
                        var websitePath = Helper.FormatPath(txtPathWebSiteFolder.Text, "QuickQuery", this, true);
                        //2. Delete website files
                        DeleteFolderBeforeUpgrade(websitePath);
                        //1. Copy files
                        bool isSuccess = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Log("Done copying web and change connection string.", null));
                        if (isSuccess)
                        {
                            //3. Deploy website
                            if (!DoDeployment(isUpgrade: true))
                            {
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Log("Copying web and change connection string: FAILED", null));
                            return;
                        }
                    }
                    else
                    {
                        UpdateLogs(new Log("Executing scripts to upgrade to the latest version: FAILED", null));
                        return;

                    }
                }

                // Both modes reach this shared finish only after their database, copy and
                // deployment steps succeed.
                UpdateLogs(new Log("Updating installed version...", null));
                UpdateInstalledVersion();
                UpdateLogs(new Log("Done updating installed version.", null));

                UpdateLogs(new Log("Updating EQQControl folder in tQQControl...", null));
                UpdateControlFolderPath();
                UpdateLogs(new Log("Done updating EQQControl folder in tQQControl.", null));
                UpdateLogs(new Log("Copying EQQControl folder...", null));
                // The EQQControl folder is copied from the InstallPackage folder named by one
                // setting into the user's control folder, under the name given by another setting.
                var sourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", Helper.GetSetting("SQLServerSourceEQQControlFolder"));
                var destinationPath = Path.Combine(txtEQQControlFolder.Text, Helper.GetSetting("DestinationEQQControlFolder"));
                CopyFolder(sourcePath, destinationPath);
                UpdateLogs(new Log("Done copying EQQControl folder.", null));
                // Marks the install as complete by setting CanOpenURL before the success message
                // is shown.
                CanOpenURL = true;
                Helper.ShowMessage(Properties.Resources.I011_InstallingDone, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this, true);
                UpdateLogs(new Log("Done installing.", null));
                // The form closes after a successful install. The failure paths keep it open with
                // the log visible.
                Close();

            }
            catch (Exception ex)
            {
                // Any exception in either mode is shown and logged with the serialized exception.
                // The steps already done, such as created databases or copied files, are not
                // undone.
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                UpdateLogs(new Log("Install() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
                UpdateLogs(new Log("Done installing.", null));
            }

            // Reached after the try block completes or after the catch runs, but not on the early
            // returns above.
            Cursor.Current = Cursors.Default;
        }
    }
}
