/*
 * Runs the PostgreSQL installation from the form. It validates the inputs and the server
 * connection, then either creates the EQQDemo and EQQuery databases and the login user or, in
 * upgrade mode, fills in missing databases and runs upgrade scripts. After copying and deploying
 * the website it records the installed version, registers the client data and copies the
 * EQQControl folder. DoDeployment also saves an installer profile to the registry through
 * SaveToProfile, and UpdateProfile rewrites an existing one. Every step writes to the log through
 * UpdateLogs, and a failure stops the run at that step.
 */
using ValraRia.DataAccess;
using ValraRia.Helpers;
using ValraRia.Model;
using ValraRia.Properties;
using Microsoft.Web.Administration;
using Microsoft.Win32;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace ValraRia
{
    public partial class frmValraRia : MetroFramework.Forms.MetroForm, IUserNotifier, IDataAccess
    {
        /// <summary>
        /// Each early return leaves the steps after it undone. The database work already finished
        /// stays in place, because nothing here rolls it back.
        /// </summary>
        public void InstallPostgreSQLSelection()
        {
            Cursor.Current = Cursors.WaitCursor;
            // Set permission so ValraRiaEXE can read scripts database
            string dbSubFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases");
            // Grants Everyone read access to the bundled Databases and InstallPackage folders.
            // Neither call does anything on Unix or when the folder is missing.
            Helper.AddDirectorySecurity(dbSubFolderPath, "Everyone", FileSystemRights.Read, AccessControlType.Allow);

            string deploymentFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage");
            Helper.AddDirectorySecurity(deploymentFolderPath, "Everyone", FileSystemRights.Read, AccessControlType.Allow);

            // PostgreSQL  
            ValraRiaModels valraRiaModel = MappingValraRiaModels();
            if (!_installationPostgreSQL.ValidatePostgreSQLDatabaseInformation(false, valraRiaModel.postgreModel))
            {
                // A validation or connection failure switches to the configuration tab so the user
                // can correct the server fields.
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }
            if (!CheckPostgreSQLConnection(false, null, null, null, null, null, true))
            {
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }
            // The website check returns without switching tabs; it works on the site name, folder
            // and binding grid.
            if (!_common.ValidateWebsiteInformation(this.txtSiteName.Text, this.txtPathWebSiteFolder.Text, this.gridBinding.Rows.Count, siteBindings))
            {
                return;
            }
            GetWebsiteFormValues();

            // The data access object connects to the "postgres" maintenance database and is
            // created only once. Later runs reuse it.
            if (null == _postgreSQLDa)
            {
                string masterConnStr = Helper.GetPostgreSQLConnectionString(this.txtPostgreServer.Text, this.txtPostgrePort.Text, "postgres", this.txtPostgreUser.Text, this.txtPostgrePassword.Text);
                _postgreSQLDa = new PostgreSQLDataAccess(masterConnStr, this, true);
            }
            if (false == _postgreSQLDa.CheckConnection(true))
            {
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }

            try
            {
                UpdateLogs(new Log("Installing...", null));
                // The combo text is read as "schema.database". "public.Sales" gives dbName "Sales"
                // and dbSchema "public". Demo-only or empty text gives "EQQDemo" and "public".
                // Text without a dot throws here, and the exception goes to the outer catch.
                string dbName = !string.IsNullOrEmpty(this.cbbPostgreSQLDatabase.Text) && !this.cbPostgreSQLDemoOnly.Checked
                    ? this.cbbPostgreSQLDatabase.Text.Split('.')[1].Trim()
                    : "EQQDemo";
                string dbSchema = !string.IsNullOrEmpty(this.cbbPostgreSQLDatabase.Text) && !this.cbPostgreSQLDemoOnly.Checked
                    ? this.cbbPostgreSQLDatabase.Text.Split('.')[0].Trim()
                    : "public";
                // Each string ends with ';' so that "CommandTimeout=30;" can be appended where a
                // command timeout is needed.
                string eqqueryConnstr = string.Format("Host={0};Port={1};Database={2};Username={3};Password={4};", this.txtPostgreServer.Text, this.txtPostgrePort.Text, "EQQuery", this.txtPostgreUser.Text, this.txtPostgrePassword.Text);
                string eqqdemoConnstr = string.Format("Host={0};Port={1};Database={2};Username={3};Password={4};", this.txtPostgreServer.Text, this.txtPostgrePort.Text, "EQQDemo", this.txtPostgreUser.Text, this.txtPostgrePassword.Text);
                string masterConnstr = string.Format("Host={0};Port={1};Database={2};Username={3};Password={4};", this.txtPostgreServer.Text, this.txtPostgrePort.Text, "postgres", this.txtPostgreUser.Text, this.txtPostgrePassword.Text);
                string latestPathOfControlFolder, sourceEqqControlFolder, destEqqControlFolder;
                // The New radio button selects a fresh install. Any other choice takes the upgrade
                // branch below.
                if (rbPostgreNew.Checked)
                {
                    UpdateLogs(new Log("Installing mode: INSTALL.", null));
                    // Check if EQQuery db already exists
                    bool isEqqueryExists = _postgreSQLDa.IsExistEQQuery(masterConnstr);
                    bool canDropAndRestore = true;
                    bool isSuccessfulCreatedDb = false;
                    // The overwrite question is asked only when EQQuery already exists. Answering
                    // No keeps EQQuery and creates only EQQDemo.
                    if (isEqqueryExists && Helper.ShowMessage(string.Format(Resources.I005_OverwriteEQQueryDB, this._siteName), 
                        Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this) == DialogResult.No)
                    {
                        UpdateLogs(new Log(Resources.I005_OverwriteEQQueryDB + " Select NO.", null));
                        // No, do not reset/restore, just create a new EQQDemo
                        canDropAndRestore = false;
                    }
                    // Restore database by scripts   
                    if (canDropAndRestore)
                    {
                        #region EQQuery
                        UpdateLogs(new Log("Executing scripts to create new database...", null));
                        // The databases are created first, then the login user, then its rights on
                        // the client database and on EQQuery. The scripts that follow then run
                        // against the new databases.
                        this._installationPostgreSQL.CreateNewDatabase(this.txtPostgreServer.Text, this.txtPostgrePort.Text, this.txtPostgreUser.Text, this.txtPostgrePassword.Text);
                        UpdateLogs(new Log("Creating EQQUser...", null));
                        _postgreSQLDa.CreateUser(this.txtPostgreEQQLoginPass.Text, dbName, masterConnstr);
                        _postgreSQLDa.GrantUserToDatabase(dbName, dbSchema, eqqdemoConnstr + "CommandTimeout=30;");
                        _postgreSQLDa.GrantUserToDatabase("EQQuery", "public", eqqueryConnstr + "CommandTimeout=30;");
                        UpdateLogs(new Log("Done creating EQQUser.", null));
                        // Get 1_EQQDemo and 2_EQQuery folders
                        List<string> folderPathNames = _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.PostgreSQL));
                        // All script subfolders are run with no database name given, unlike the
                        // upgrade branch, which passes "EQQDemo" or "EQQuery".
                        isSuccessfulCreatedDb = this._installationPostgreSQL.ExecutePostgreSQLScriptsToCreateDB(folderPathNames, valraRiaModel.postgreModel, this, null);
                        UpdateLogs(new Log("Done executing scripts to create new database.", null));

                        if (!isSuccessfulCreatedDb)
                        {
                            Helper.ShowMessage(string.Format(Resources.E011_RestoreDBFailed, string.Empty), 
                                Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                            UpdateLogs(new Log(string.Format(Resources.E011_RestoreDBFailed, string.Empty), null));
                            UpdateLogs(new Log("Done installing.", null));
                            return;
                        }
                        #endregion
                    }
                    else
                    {
                        // The flag is set before the demo step because a failure there returns
                        // early, so reaching the copy step always means success.
                        isSuccessfulCreatedDb = true;
                        #region EQQDemo
                        UpdateLogs(new Log("Creating EQQDemo database...", null));
                        this._installationPostgreSQL.CreateNewDatabase(this.txtPostgreServer.Text, 
                                            this.txtPostgrePort.Text, this.txtPostgreUser.Text, this.txtPostgrePassword.Text);
                        List<string> folderPathNames = _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.PostgreSQL));
                        // Only the first subfolder returned is run, so this depends on the list's
                        // order putting the EQQDemo scripts first.
                        var folderPathNameEQQDemoScript = new List<string> { folderPathNames[0] };
                        if (!this._installationPostgreSQL.ExecutePostgreSQLScriptsToCreateDB(folderPathNameEQQDemoScript, valraRiaModel.postgreModel, this, null))
                        {
                            Helper.ShowMessage(string.Format(Resources.E011_RestoreDBFailed, "EQQDemo"), Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                            UpdateLogs(new Log(string.Format(Resources.E011_RestoreDBFailed, "EQQDemo"), null));
                            UpdateLogs(new Log("Done installing.", null));
                            return;
                        }
                        UpdateLogs(new Log("Done restoring EQQDemo database.", null));
                        #endregion
                    }

                    // COPY folder
                    if (isSuccessfulCreatedDb)
                    { 
                        UpdateLogs(new Log("Copying web and change connection string...", null));
                        // If the copy fails, nothing is deployed, and the version, client data and
                        // control-folder steps are skipped.
                        var result = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Log("Done copying web and change connection string.", null));
                        if (result)
                        {
                            // DoDeployment saves the profile before it reports the result, so a
                            // failed deployment still leaves a registry profile behind.
                            if(!this.DoDeployment())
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
                    UpdateLogs(new Log("Installing mode: UPGRADE.", null));
                    // Upgrade
                    if (!_postgreSQLDa.IsExistEQQDemo(masterConnstr))
                    {
                        if (Helper.ShowMessage(string.Format(Resources.I007_EQQDemoNotYetInstalled, this._siteName),  
                                            Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this) == DialogResult.Yes)
                        {                            
                            var isSuccessfulCreatedDb = this._installationPostgreSQL.ExecutePostgreSQLScriptsToCreateDB(_common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.PostgreSQL)), valraRiaModel.postgreModel, this, "EQQDemo");
                            if (!isSuccessfulCreatedDb)
                            {
                                Helper.ShowMessage(string.Format(Resources.E011_RestoreDBFailed, "EQQDemo"),  
                                                    Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                                UpdateLogs(new Log(string.Format(Resources.E011_RestoreDBFailed, "EQQDemo"), null));
                                UpdateLogs(new Log("Done installing.", null));
                                return;
                            }
                            // This is set only when EQQDemo was created during an upgrade.
                            _isEQQDemoInstalledOK = true;
                        }
                    }
                    else
                    {
                        // Create or update EQQDemo; always execute to make it the latest EQQDemo
                        string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", "4_PostgreSQL", "2_NewInstallation", "1_EQQDemo", "2_EQQDemo_Procedures.sql");
                        // The procedures script is read from a fixed path under the install
                        // package. A missing file is skipped silently, and the script's result is
                        // not checked.
                        if (File.Exists(filePath))
                        {
                            string script = File.ReadAllText(filePath);
                            _postgreSQLDa.RunScriptFile(script, eqqdemoConnstr);
                        }                            
                    }

                    // After EQQDemo is created, do EQQuery
                    if (!_postgreSQLDa.IsExistEQQuery(masterConnstr))
                    {
                        var isSuccessfulCreatedDb = this._installationPostgreSQL.ExecutePostgreSQLScriptsToCreateDB(_common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.PostgreSQL)), valraRiaModel.postgreModel, this, "EQQuery");
                        if (!isSuccessfulCreatedDb)
                        {
                            Helper.ShowMessage(string.Format(Resources.E011_RestoreDBFailed, "EQQuery"),  
                                                Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                            UpdateLogs(new Log(string.Format(Resources.E011_RestoreDBFailed, "EQQuery"), null));
                            UpdateLogs(new Log("Done installing.", null));
                            return;
                        }
                    }

                    UpdateLogs(new Log("Executing scripts to upgrade to the latest version...", null));
                    // The scripts come from the upgrade folder, not from the new-installation
                    // folder the creation steps use.
                    var isSuccessful = this._installationPostgreSQL.ExecutePostgreSQLScriptsToUpgrade(_common.GetAllSubFoldersInParentFolder(_common.MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.PostgreSQL)), 
                                        _postgreSQLDa, valraRiaModel.postgreModel, 
                                        eqqueryConnstr);
                    UpdateLogs(new Log("Done executing scripts to upgrade to the latest version.", null));
                    if (isSuccessful)
                    {
                        UpdateLogs(new Log("Copying web and change connection string...", null));
                        // Remove subFolder
                        string quickqueryFolder = Helper.FormatPath(this.txtPathWebSiteFolder.Text, "QuickQuery", this);
                        _common.DeleteFolderBeforeUpgrade(quickqueryFolder);
                        var result = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Log("Done copying web and change connection string.", null));
                        if (result)
                        {
                            // Upgrade mode is passed on to DeployWebsite. A failure returns
                            // without a log line of its own here.
                            if (!this.DoDeployment(true))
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
                // Both branches reach this point only after the site was copied and deployed
                // successfully.
                UpdateLogs(new Log("Updating installed version...", null));
                // Update latest version to database
                _postgreSQLDa.UpdateVersion(_latestInstalledVersion, eqqueryConnstr + "CommandTimeout=30;");
                UpdateLogs(new Log("Done updating installed version.", null));

                UpdateLogs(new Log("Setting up client data...", null));
                latestPathOfControlFolder = this.txtPostgreControlFolder.Text;
                // "D:\Data" becomes "D:\Data\EQQControl\SavedSQLObjects".
                latestPathOfControlFolder = Path.Combine(latestPathOfControlFolder, "EQQControl", "SavedSQLObjects");
                // The server is registered as "host:port", for example "db01:5432", together with
                // the client database name and schema.
                if (!_postgreSQLDa.SetUpClientData(this.txtPostgreServer.Text + ":" + this.txtPostgrePort.Text, dbName, latestPathOfControlFolder, dbSchema, eqqueryConnstr + "CommandTimeout=30;"))
                {
                    UpdateLogs(new Log("Setting up client data: FAILED", null));
                    return;
                }
                UpdateLogs(new Log("Done Setting up client data.", null));

                // Copy EQQControl folder from InstallFolder to the selected folder
                UpdateLogs(new Log("Copying EQQControl folder...", null));
                // Both folder names come from appSettings. A missing key yields null, which makes
                // Path.Combine throw, and that ends up in the catch below.
                sourceEqqControlFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", Helper.GetSetting("PostgreSQLSourceEQQControlFolder"));
                destEqqControlFolder = Path.Combine(this.txtPostgreControlFolder.Text, Helper.GetSetting("DestinationEQQControlFolder"));
                //Copy all files and subFolder
                _common.CopyFolder(sourceEqqControlFolder, destEqqControlFolder);
                UpdateLogs(new Log("Done copying EQQControl folder.", null));
                // Set just before the form closes, after every install step has finished.
                CanOpenURL = true;
                Helper.ShowMessage(Resources.I011_InstallingDone, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this);
                UpdateLogs(new Log("Done installing.", null));
                this.Close();
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and logged in full as JSON. The form then
                // stays open for another attempt.
                Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                UpdateLogs(new Log("Install() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
                UpdateLogs(new Log("Done installing.", null));
            }
            Cursor.Current = Cursors.Default;
        }
        /// <summary>
        /// Saves the profile whether or not the deployment succeeded, then returns only the
        /// deployment result.
        /// </summary>
        private bool DoDeployment(bool isUpgradeMode =false)
        {
            UpdateLogs(new Log("Deploying website...", null));
            bool deploySuccessFlag = this.DeployWebsite(isUpgradeMode);
            UpdateLogs(new Log("Done deploying website.", null));

            UpdateLogs(new Log("Saving installer profile...", null));
            SaveToProfile();
            UpdateLogs(new Log("Done saving installer profile.", null));
            return deploySuccessFlag;
        }
        private void btnShowHideLog_Click(object sender, EventArgs e)
        {
            // Both Visible and Show/Hide are set. The button text always names the action the next
            // click will take.
            if (!_showLogs)
            {
                _showLogs = true;
                btnShowHideLog.Text = "Hide Logs";
                txtLogs.Visible = true;
                txtLogs.Show();
            }
            else
            {
                _showLogs = false;
                btnShowHideLog.Text = "Show Logs";
                txtLogs.Visible = false;
                txtLogs.Hide();
            }
        }
        /// <summary>
        /// Builds a profile from the fields of the selected database type and stores it under
        /// HKLM\Software\ValraRia. Any exception, such as missing rights on HKLM, is logged but not
        /// thrown, so the install still continues.
        /// </summary>
        private void SaveToProfile()
        {
            try
            {
                InstalledProfile profile = new InstalledProfile();
                // A random five-character suffix gives the profile key a new name each time, for
                // example "InstalledProfile_K3Z9A".
                var uniqueProfileName = string.Format("InstalledProfile_{0}", Helper.RandomString(5));
                profile.UniqueProfileName = uniqueProfileName;
                Constants.DBSystemName dbType = (Constants.DBSystemName)this.cboDbType.SelectedValue;

                switch (dbType)
                {
                    case Constants.DBSystemName.MSSQL:
                        profile.SystemDatabaseType = Constants.DBSystemName.MSSQL;
                        profile.ServerHostName = this.txtSQLServer.Text.Trim();
                        profile.ServerAdminUser = this.txtSQLServerAdmin.Text.Trim();
                        profile.ServerAdminUserPwd = this.txtPasswordSQLServerAdmin.Text.Trim();
                        profile.DatabaseName = !this.cbDemo.Checked && this.cbDatabaseName.SelectedValue != null ? this.cbDatabaseName.SelectedValue.ToString() : string.Empty;
                        profile.DemoOnly = this.cbDemo.Checked;
                        profile.LocationEQQControlFolder = this.txtEQQControlFolder.Text.Trim();
                        profile.EQQLoginPwd = this.txtPasswordEQQLogin.Text.Trim();
                        profile.IsSetupDBStandard = this.rbUseStdBkp.Checked;
                        profile.SeparateDbServer = this.cbSeparateDbServer.Checked;
                        profile.SeparateDbServerLocation = this.txtSeparateDbLocation.Text;
                        break;
                    case Constants.DBSystemName.MySQL:
                        profile.SystemDatabaseType = Constants.DBSystemName.MySQL;
                        profile.ServerHostName = this.txtMySQLHostName.Text.Trim();
                        // A port that is not a number throws here, and then no profile is saved at
                        // all.
                        profile.Port = int.Parse(this.txtMySQLPort.Text);
                        profile.ServerAdminUser = this.txtMySQLUserName.Text.Trim();
                        profile.ServerAdminUserPwd = this.txtMySQLPass.Text.Trim();
                        profile.DatabaseName = !this.cbMySQLDemoOnly.Checked && this.cbbMySQLDatabase.SelectedValue != null ? this.cbbMySQLDatabase.SelectedValue.ToString() : string.Empty;
                        profile.DemoOnly = this.cbMySQLDemoOnly.Checked;
                        profile.LocationEQQControlFolder = this.txtMySQLControlFolder.Text.Trim();
                        profile.EQQLoginPwd = this.txtMySQLEQQLoginPass.Text.Trim();
                        break;
                    case Constants.DBSystemName.PostgreSQL:
                        profile.SystemDatabaseType = Constants.DBSystemName.PostgreSQL;
                        profile.ServerHostName = this.txtPostgreServer.Text;
                        profile.Port = int.Parse(this.txtPostgrePort.Text);
                        profile.ServerAdminUser = this.txtPostgreUser.Text;
                        profile.ServerAdminUserPwd = this.txtPostgrePassword.Text;
                        // The selected value is split the same way as dbName in the install
                        // method, so only the database part after the dot is kept.
                        profile.DatabaseName = !this.cbPostgreSQLDemoOnly.Checked && this.cbbPostgreSQLDatabase.SelectedValue != null ? this.cbbPostgreSQLDatabase.SelectedValue.ToString().Split('.')[1].Trim() : string.Empty;
                        profile.DemoOnly = this.cbPostgreSQLDemoOnly.Checked;
                        profile.LocationEQQControlFolder = this.txtPostgreControlFolder.Text.Trim();
                        profile.EQQLoginPwd = this.txtPostgreEQQLoginPass.Text.Trim();
                        break;
                    default:
                        break;
                }
                profile.SiteName = this.txtSiteName.Text.Trim();
                // A version of the form "2-5-104" becomes "2.5 Build 104". Any other number of
                // parts falls back to "1.0". Empty parts are dropped, so "2--5-104" is also
                // accepted.
                string[] versions = this._latestInstalledVersion.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                string latestVersion = "1.0";
                if (versions.Length == 3)
                {
                    latestVersion = string.Format("{0}.{1} Build {2}", versions[0], versions[1], versions[2]);
                }
                profile.AppVersion = latestVersion;
                // The date is stored as text in the current culture's format.
                profile.InstalledDate = DateTime.Now.ToString();
                // Save all profiles value
                var regKey = Registry.LocalMachine.OpenSubKey("Software", true);
                // CreateSubKey also opens an existing key, so this works on the first install and
                // on later ones. The key is then reopened for writing.
                regKey.CreateSubKey(@"ValraRia", RegistryKeyPermissionCheck.Default);
                regKey = regKey.OpenSubKey(@"ValraRia", true);
                // Get all sub key
                foreach (var subKey in regKey.GetSubKeyNames())
                {
                    try
                    {
                        // try to delete the subKey
                        regKey.DeleteSubKey(subKey, false);
                    }
                    catch (Exception ex)
                    {
                        UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace));
                    }
                }
                regKey = regKey.CreateSubKey(uniqueProfileName);
                // SetValue stores the int as a DWORD and the enum and bool values as their
                // ToString text. A null value throws, which is why the last value falls back to
                // "".
                regKey.SetValue("SystemDatabaseType", profile.SystemDatabaseType);
                regKey.SetValue("Port", profile.Port);
                regKey.SetValue("ServerHostName", profile.ServerHostName);
                regKey.SetValue("ServerAdminUser", profile.ServerAdminUser);
                regKey.SetValue("ServerAdminUserPwdEncrypted", profile.ServerAdminUserPwdEncrypted);
                regKey.SetValue("DatabaseName", profile.DatabaseName);
                regKey.SetValue("DemoOnly", profile.DemoOnly);
                regKey.SetValue("LocationEQQControlFolder", profile.LocationEQQControlFolder);
                regKey.SetValue("SiteName", profile.SiteName);
                regKey.SetValue("InstalledDate", profile.InstalledDate);
                regKey.SetValue("AppVersion", profile.AppVersion);
                regKey.SetValue("IsSetupDBStandard", profile.IsSetupDBStandard);
                regKey.SetValue("EQQLoginPwdEncrypted", profile.EQQLoginPwdEncrypted);
                regKey.SetValue("SeparateDbServer", profile.SeparateDbServer);
                regKey.SetValue("SeparateDbServerLocation", profile.SeparateDbServerLocation ?? string.Empty);
            }
            catch (Exception ex)
            {
                UpdateLogs(new Log("SaveToProfile() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
            }
        }
        /// <summary>
        /// Rewrites the named profile's values in place. Values not written here, such as the
        /// database type and the separate-server fields, keep what is stored. If the profile key
        /// does not exist, OpenSubKey returns null and the resulting exception is logged.
        /// </summary>
        public void UpdateProfile(InstalledProfile profile)
        {
            try
            {
                // Save all profiles value
                var regKey = Registry.LocalMachine.OpenSubKey("Software", true);
                regKey.CreateSubKey(@"ValraRia", RegistryKeyPermissionCheck.Default);
                regKey = regKey.OpenSubKey(@"ValraRia", true);
                var regKeyProfile = regKey.OpenSubKey(profile.UniqueProfileName, true);
                regKeyProfile.SetValue("ServerHostName", profile.ServerHostName);
                regKeyProfile.SetValue("Port", profile.Port);
                regKeyProfile.SetValue("ServerAdminUser", profile.ServerAdminUser);
                regKeyProfile.SetValue("ServerAdminUserPwdEncrypted", profile.ServerAdminUserPwdEncrypted);
                regKeyProfile.SetValue("DatabaseName", profile.DatabaseName);
                regKeyProfile.SetValue("DemoOnly", profile.DemoOnly);
                regKeyProfile.SetValue("LocationEQQControlFolder", profile.LocationEQQControlFolder);
                regKeyProfile.SetValue("SiteName", profile.SiteName);
                regKeyProfile.SetValue("InstalledDate", profile.InstalledDate);
                regKeyProfile.SetValue("AppVersion", profile.AppVersion);
                regKeyProfile.SetValue("IsSetupDBStandard", profile.IsSetupDBStandard);
                regKeyProfile.SetValue("EQQLoginPwdEncrypted", profile.EQQLoginPwdEncrypted);
            }
            catch (Exception ex)
            {
                UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace));
            }
        }
    }
}
