/*
 * Runs the MySQL install or upgrade from the form's fields, and stores or reloads installer
 * profiles. InstallMySQLSelection checks the fields and the connection, then creates or upgrades
 * the databases by running script folders, copies and deploys the website, and finishes with the
 * user, version, client data and control-folder steps. DoDeployment ties deployment to
 * SaveToProfile, which writes one profile under HKLM\Software\ValraRia after clearing the older
 * ones. UpdateLogs appends each step to the log box, the status label and the shared _logs list,
 * and SaveLogsToFile later writes that list to disk once. LoadProfileToInstaller does the reverse
 * of saving: it refills the form from a profile and from the IIS site's configuration.
 */
using ValraRia.Model;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.AccessControl;
using System.Text;
using System.Windows.Forms;

namespace ValraRia
{
    public partial class frmValraRia : MetroFramework.Forms.MetroForm
    {
        /// <summary>
        /// Runs the whole MySQL path in a fixed order: validation, then either the INSTALL branch
        /// (rbMySQLNewMode) or the UPGRADE branch, then the shared closing steps. A branch that
        /// fails logs the failure, sometimes shows a message, and returns before the closing steps,
        /// so the form stays open for another attempt.
        /// </summary>
        public void InstallMySQLSelection()
        {
            // The wait cursor is reset at the end of the method only when control reaches the line
            // after the try/catch.
            Cursor.Current = Cursors.WaitCursor;
            // Grants Everyone execute, read and write rights on the Databases folder under the
            // installer's base directory.
            var dbFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases");
            Helper.AddDirectorySecurity(dbFolder, "Everyone", FileSystemRights.ExecuteFile | FileSystemRights.ReadAndExecute | FileSystemRights.Write, AccessControlType.Allow);
            var sourceScriptFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage");
            Helper.AddDirectorySecurity(dbFolder, "Everyone", FileSystemRights.ExecuteFile | FileSystemRights.ReadAndExecute | FileSystemRights.Write, AccessControlType.Allow);
            // Checks run in this order: database fields, live server connection, website fields.
            // When either of the first two fails, the view switches to the first tab; when the
            // website check fails, the current tab stays.
            if (!ValidateMySQLDatabaseInformation())
            {
                tabEQQ.SelectedIndex = 0;
                return;
            }
            if (!CheckMySQLConnection(false, null, null, null, null, null, true))
            {
                tabEQQ.SelectedIndex = 0;
                return;
            }

            if (!ValidateWebsiteInformation())
            {
                return;
            }

            // Reads the website form values before any install step that depends on them.
            GetWebsiteFormValues();
            // The data-access object is created only once. It connects to the sys schema with the
            // admin credentials, and later calls reuse it even if the host or user fields have
            // changed since.
            if (_mysqlDa == null)
            {
                string connection = Helper.GetMySQLConnectionString(txtMySQLHostName.Text, txtMySQLPort.Text, "sys", txtMySQLUserName.Text, txtMySQLPass.Text);
                _mysqlDa = new DataAccess.MySQLDataAccess(connection, this);
            }
            // A second connection check, made through the data-access object that the install
            // steps actually use.
            if (!_mysqlDa.CheckConnection())
            {
                tabEQQ.SelectedIndex = 0;
                return;
            }

            try
            {
                // Everything from here is inside the try. Any exception is shown in a message box
                // and logged with the serialized exception, and the form is not closed.
                UpdateLogs(new Model.Log("Installing...", null));

                if (rbMySQLNewMode.Checked)
                {
                    UpdateLogs(new Model.Log("Installing mode: INSTALL.", null));
                    // Check for overwriting EQQuery
                    bool isExistEQQuery = _mysqlDa.IsExistEQQuery();
                    bool doInstallEQQuery = true, doInstallEQQDemo = false;
                    if (isExistEQQuery)
                        if (Helper.ShowMessage(string.Format(Properties.Resources.I005_OverwriteEQQueryDB, _siteName), Properties.Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this) == DialogResult.No)
                        {
                            UpdateLogs(new Model.Log(Properties.Resources.I005_OverwriteEQQueryDB + " Select NO.", null));

                            doInstallEQQuery = false;
                        }

                    if (doInstallEQQuery)
                    {
                        // install EQQuery and EQQDemo
                        UpdateLogs(new Model.Log("Executing scripts to create new database...", null));
                        // The result of running all the create scripts is stored as
                        // doInstallEQQDemo. That means full script success is what lets the web
                        // copy run; on failure an error naming no database is shown and the method
                        // returns.
                        doInstallEQQDemo = ExecuteMySQLScriptsToCreateDB(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false)));
                        UpdateLogs(new Model.Log("Done executing scripts to create new database.", null));
                        if (!doInstallEQQDemo)
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, string.Empty), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                            UpdateLogs(new Model.Log(string.Format(Properties.Resources.E011_RestoreDBFailed, string.Empty), null));
                            UpdateLogs(new Model.Log("Done installing.", null));
                            return;
                        }
                    }
                    else
                    {
                        // Set to true before the scripts run; a failing EQQDemo script returns out
                        // of the method, so reaching the web-copy step still requires success.
                        doInstallEQQDemo = true;
                        //install only EQQDemo
                        UpdateLogs(new Model.Log("Creating EQQDemo database...", null));
                        // Only the first script subfolder is used, so this depends on the ordering
                        // that GetAllSubFoldersInParentFolder returns. An empty list makes the
                        // index throw, and the outer catch reports it.
                        var lstScriptSubFolders = GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false));// still install EQQDemo
                        var lstEQQDemoSubFolder = new List<string>() { lstScriptSubFolders[0] };
                        if (!ExecuteMySQLScriptsToCreateDB(lstEQQDemoSubFolder))
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                            UpdateLogs(new Model.Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), null));
                            UpdateLogs(new Model.Log("Done installing.", null));
                            return;
                        }
                        UpdateLogs(new Model.Log("Done restoring EQQDemo database.", null));
                    }

                    // On every path that reaches this line the flag is true, because each path
                    // that left it false has already returned.
                    if (doInstallEQQDemo)
                    {
                        //copy web and change connection
                        UpdateLogs(new Model.Log("Copying web and change connection string...", null));
                        // The web copy must succeed before deployment runs. A failed copy or
                        // deploy logs the failure and returns before EQQUser is created.
                        bool doCopyWeb = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Model.Log("Done copying web and change connection string.", null));
                        if (doCopyWeb)
                        {
                            bool deploymentDone = DoDeployment();
                            if (!deploymentDone)
                            {
                                UpdateLogs(new Model.Log("Deploying website: FAILED", null));
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Model.Log("Copying web and change connection string: FAILED", null));
                            return;
                        }
                    }
                }
                else
                {
                    // Upgrade
                    UpdateLogs(new Model.Log("Installing mode: UPGRADE.", null));
                    #region Check EQQDemo
                    // If EQQDemo is missing, the user is asked. Answering No skips creating it and
                    // the upgrade carries on. Answering Yes runs the create scripts with the
                    // "EQQDemo" argument and records success in _isEQQDemoInstalledOK.
                    if (!_mysqlDa.IsExistEQQDemo())
                    {
                        if (Helper.ShowMessage(string.Format(Properties.Resources.I007_EQQDemoNotYetInstalled, _siteName), Properties.Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this) == DialogResult.Yes)
                        {
                            //always install EQQDemo
                            if (!ExecuteMySQLScriptsToCreateDB(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false)), "EQQDemo"))
                            {
                                Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                                UpdateLogs(new Model.Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), null));
                                UpdateLogs(new Model.Log("Done installing.", null));
                                return;
                            }
                            else
                            {
                                _isEQQDemoInstalledOK = true;
                            }
                        }
                    }
                    else
                    {
                        //always install EQQDemo procedures
                        var pshsFolder = "InstallPackage\\3_MySQL\\2_NewInstallation\\1_EQQDemo\\2_EQQDemo_Procedures.sql";
                        ExecuteScript(pshsFolder);
                    }
                    #endregion

                    #region check EQQuery
                    // A missing EQQuery is created without asking; if that fails, the method
                    // returns before any upgrade script runs.
                    if (!_mysqlDa.IsExistEQQuery())
                    {
                        if (!ExecuteMySQLScriptsToCreateDB(GetAllSubFoldersInParentFolder(MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false)), "EQQuery"))
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                            UpdateLogs(new Model.Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), null));
                            UpdateLogs(new Model.Log("Done installing.", null));

                            return;
                        }
                    }
                    #endregion

                    //install and upgrade EQQuery
                    UpdateLogs(new Model.Log("Executing scripts to upgrade to the latest version...", null));
                    // Upgrade scripts come from the subfolders of the MySQL upgrade script path. A
                    // false result stops the branch before any web files are touched.
                    bool isEQQueryUpgraded = ExecuteMySqlScriptsToUpgrade(GetAllSubFoldersInParentFolder(MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.MySQL)));
                    UpdateLogs(new Model.Log("Done executing scripts to upgrade to the latest version.", null));

                    if (isEQQueryUpgraded)
                    {
                        UpdateLogs(new Model.Log("Copying web and change connection string...", null));
                        // The QuickQuery folder under the website folder is emptied (except a
                        // License subfolder) before the copy, so files left over from the older
                        // version are removed.
                        string strFolderPath = Helper.FormatPath(txtPathWebSiteFolder.Text, "QuickQuery", this, true);
                        DeleteFolderBeforeUpgrade(strFolderPath);
                        //copy web and change connection
                        bool doCopyWeb = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Model.Log("Done copying web and change connection string.", null));
                        if (doCopyWeb)
                        {
                            // Upgrade-mode deployment. DoDeployment already logs its own progress,
                            // so a failure here returns with no extra log line.
                            bool deploymentDone = DoDeployment(true);
                            if (!deploymentDone)
                            {
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Model.Log("Copying web and change connection string: FAILED", null));
                            return;
                        }
                    }
                    else
                    {
                        UpdateLogs(new Model.Log("Executing scripts to upgrade to the latest version: FAILED", null));
                        return;
                    }
                }

                #region Create EQQUSer
                // Closing steps shared by both modes. They run only when the chosen branch
                // finished without returning.
                UpdateLogs(new Model.Log("Creating EQQUser...", null));
                // The EQQ login password is used for the new user. The database name comes from
                // the combo box text, and "EQQDemo" is used when that text is empty.
                _mysqlDa.CreateUser(txtMySQLEQQLoginPass.Text, !string.IsNullOrEmpty(cbbMySQLDatabase.Text) ? cbbMySQLDatabase.Text : "EQQDemo");
                UpdateLogs(new Model.Log("Done creating EQQUser.", null));

                UpdateLogs(new Model.Log("Updating installed version...", null));
                // Writes _latestInstalledVersion through the data-access object that matches the
                // selected server type.
                UpdateInstalledVersion();
                UpdateLogs(new Model.Log("Done updating installed version.", null));

                UpdateLogs(new Model.Log("Setting up client data...", null));
                SetUpClientData();
                UpdateLogs(new Model.Log("Done Setting up client data.", null));

                UpdateLogs(new Model.Log("Copying EQQControl folder...", null));
                // The source is InstallPackage/<MySQLSourceEQQControlFolder setting> under the
                // base directory. The destination is the control folder field joined with the
                // DestinationEQQControlFolder setting.
                var sourceEQQControlFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", Helper.GetSetting("MySQLSourceEQQControlFolder"));
                var destEQQControlFolder = Path.Combine(txtMySQLControlFolder.Text, Helper.GetSetting("DestinationEQQControlFolder"));
                CopyFolder(sourceEQQControlFolder, destEQQControlFolder);
                UpdateLogs(new Model.Log("Done copying EQQControl folder.", null));
                #endregion

                // CanOpenURL is set only here, after every step succeeded, and the form closes
                // right after the success message.
                CanOpenURL = true;
                Helper.ShowMessage(Properties.Resources.I011_InstallingDone, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this);
                UpdateLogs(new Model.Log("Done installing.", null));

                this.Close();
            }
            catch (Exception e)
            {
                // The message box shows only e.Message; the log keeps the full serialized
                // exception as its detail.
                Helper.ShowMessage(e.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                UpdateLogs(new Model.Log("Install() Error", Model.LogType.Error, JsonConvert.SerializeObject(e)));
                UpdateLogs(new Model.Log("Done installing.", null));
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Deploys the site and then saves the installer profile whether or not deployment
        /// succeeded; only the deployment result is returned. So a failed deployment still writes a
        /// registry profile.
        /// </summary>
        private bool DoDeployment(bool isUpgradeMode = false)
        {
            UpdateLogs(new Model.Log("Deploying website...", null));
            bool doDeployment = DeployWebsite(isUpgradeMode);
            UpdateLogs(new Model.Log("Done deploying website.", null));

            UpdateLogs(new Model.Log("Saving installer profile...", null));
            SaveToProfile();
            UpdateLogs(new Model.Log("Done saving installer profile.", null));

            return doDeployment;
        }

        /// <summary>
        /// Picks the data-access object from the server radio buttons. If neither SQL Server nor
        /// MySQL is checked (for example Oracle), nothing is written.
        /// </summary>
        private void UpdateInstalledVersion()
        {
            string latestVersion = _latestInstalledVersion;
            if (rbSQLServer.Checked)
            {
                _da.UpdateVersion(latestVersion);
            }
            else if (rbMySQL.Checked)
            {
                _mysqlDa.UpdateVersion(latestVersion);
            }
        }

        /// <summary>
        /// Appends EQQControl\SavedSQLObjects to the control folder field, so "D:\Data" becomes
        /// "D:\Data\EQQControl\SavedSQLObjects". Only the SQL Server case writes it, with schema
        /// "dbo".
        /// </summary>
        private void UpdateControlFolderPath()
        {
            string controlFolderPath = txtEQQControlFolder.Text;
            controlFolderPath = Path.Combine(controlFolderPath, "EQQControl", "SavedSQLObjects");
            if (rbSQLServer.Checked)
            {
                _da.UpdatetQQControl(txtSQLServer.Text, controlFolderPath, "dbo");
            }
        }

        /// <summary>
        /// Deletes the top-level files of targetdir and every subfolder except one named License.
        /// Errors are logged rather than thrown. A missing targetdir makes GetFiles throw, and that
        /// lands in the outer catch.
        /// </summary>
        public void DeleteFolderBeforeUpgrade(string targetdir)
        {
            //Delete destination files with addine data in it
            try
            {
                DirectoryInfo di = new DirectoryInfo(targetdir);
                foreach (FileInfo file in di.GetFiles())
                {
                    if (file.Exists)
                    {
                        // Resets the attributes to Normal first, so that read-only files can be
                        // deleted.
                        File.SetAttributes(file.DirectoryName + "\\" + file.Name, FileAttributes.Normal);
                        // A file that cannot be deleted is logged, and the loop moves on to the
                        // next file.
                        try { file.Delete(); } catch (Exception ex) { UpdateLogs(new Model.Log("Delete Error " + file.Name, Model.LogType.Error, JsonConvert.SerializeObject(ex))); }

                    }
                }

                foreach (DirectoryInfo subDir in di.GetDirectories())
                {
                    // Both sides are upper-cased and the name trimmed, so "license" or " License "
                    // is also kept.
                    if (!subDir.Name.Trim().ToUpper().Equals("License".ToUpper()))
                        if (subDir.Exists)
                        {
                            // After the first failed delete, up to five more attempts are made one
                            // second apart, so at most six tries and about five seconds blocking
                            // the calling thread.
                            int numDelDirRetries = 5;
                            try
                            {
                                subDir.Delete(true);
                            }
                            catch (Exception ex)
                            {
                                for (int i = 0; i < numDelDirRetries; i++)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    try
                                    {
                                        subDir.Delete(true);
                                        break;
                                    }
                                    catch
                                    { }
                                }
                                // This log entry is written after the retry loop whatever its
                                // outcome, and it carries the first exception.
                                UpdateLogs(new Model.Log("Delete Error " + subDir.Name, Model.LogType.Error, JsonConvert.SerializeObject(ex)));
                            }
                        }
                }


            }
            catch (Exception exDelFld)
            {
                UpdateLogs(new Model.Log("DeleteFolderBeforeUpgrade() Error", Model.LogType.Error, JsonConvert.SerializeObject(exDelFld)));
            }
        }

        #region Custom Methods
        /// <summary>
        /// _showLogs records whether the log box is currently visible; each click flips it along
        /// with the button text.
        /// </summary>
        private void btnShowHideLog_Click(object sender, EventArgs e)
        {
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
        /// In normal mode a non-null log is added to the log box, the status label and _logs, which
        /// SaveLogsToFile writes out later. A null log is ignored. With doClean the label is only
        /// cleared and the log argument is ignored.
        /// </summary>
        private void UpdateLogs(Model.Log log, bool doClean = false)
        {
            if (!doClean)
            {
                if (log != null)
                {
                    txtLogs.AppendText(Environment.NewLine + log.LogText);
                    toolStripStatusLabel.Text = log.LogText;
                    // Refreshing forces the status strip to repaint, so the label changes even
                    // while long install work keeps the form busy.
                    statusStrip.Refresh();
                    _logs.Add(log);
                }
            }
            else
            {
                toolStripStatusLabel.Text = string.Empty;
                statusStrip.Refresh();
            }
        }

        /// <summary>
        /// Writes _logs to a new file at most once, guarded by SavedLog. The folder is
        /// EQQInstallerLog at the root of the system drive, for example C:\EQQInstallerLog.
        /// </summary>
        private void SaveLogsToFile()
        {
            try
            {
                if (!SavedLog)
                {
                    string strLogFolder = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "EQQInstallerLog");
                    // The name uses "hh", which is the 12-hour clock.
                    string installationLogFileName = string.Format("ValraRiaLog_{0}.txt", DateTime.Now.ToString("yyyy_MM_dd_hh_mm_ss"));
                    if (!Directory.Exists(strLogFolder))
                    {
                        Directory.CreateDirectory(strLogFolder);
                    }
                    string installationLogPath = Path.Combine(strLogFolder, installationLogFileName);
                    File.AppendAllText(installationLogPath, "\r\nStart installation at " + DateTime.Now.ToString());
                    foreach (Model.Log item in _logs)
                    {
                        // Each entry becomes "[LogType] CreatedDate: LogText" followed by a Detail
                        // line, which shows "NULL" when there is no detail.
                        string log = string.Format("\r\n[{0}] {1}: {2} \r\nDetail: {3}", item.LogType.ToString(), item.CreatedDate, item.LogText, string.IsNullOrEmpty(item.LogDetail) ? "NULL" : item.LogDetail);
                        File.AppendAllText(installationLogPath, log);
                    }
                    File.AppendAllText(installationLogPath, "\r\nEnd installation at " + DateTime.Now.ToString());
                    SavedLog = true;
                }
            }
            catch (Exception)
            {
                // SavedLog is set on failure too, so a failed write is not attempted again.
                SavedLog = true;
            }
        }

        /// <summary>
        /// Builds a profile from the form section of the selected server type and writes it as
        /// HKLM\Software\ValraRia\InstalledProfile_&lt;5 random characters&gt;. Existing subkeys
        /// are deleted first, so normally only the newest profile remains.
        /// </summary>
        private void SaveToProfile()
        {
            try
            {
                InstalledProfile profile = new InstalledProfile();
                string profileName = string.Format("InstalledProfile_{0}", Helper.RandomString(5));
                profile.UniqueProfileName = profileName;
                if (rbSQLServer.Checked)
                {
                    profile.SystemDatabaseType = Constants.DBSystemName.MSSQL;
                    profile.ServerHostName = txtSQLServer.Text.Trim();
                    profile.ServerAdminUser = txtSQLServerAdmin.Text.Trim();
                    profile.ServerAdminUserPwd = txtPasswordSQLServerAdmin.Text.Trim();
                    // An empty string is stored when demo-only is checked or no database is
                    // selected.
                    profile.DatabaseName = cbDemo.Checked == false ? (cbDatabaseName.SelectedValue == null ? string.Empty : cbDatabaseName.SelectedValue.ToString()) : string.Empty;
                    profile.DemoOnly = cbDemo.Checked;
                    profile.LocationEQQControlFolder = txtEQQControlFolder.Text.Trim();
                    profile.EQQLoginPwd = txtPasswordEQQLogin.Text.Trim();
                    profile.IsSetupDBStandard = rbUseStdBkp.Checked;
                    profile.SeparateDbServer = cbSeparateDbServer.Checked;
                    profile.SeparateDbServerLocation = txtSeparateDbLocation.Text;
                }
                else if (rbMySQL.Checked)
                {
                    profile.SystemDatabaseType = Constants.DBSystemName.MySQL;
                    profile.ServerHostName = txtMySQLHostName.Text.Trim();
                    // int.Parse throws on a non-numeric port; the catch logs it and nothing is
                    // saved.
                    profile.Port = int.Parse(txtMySQLPort.Text);
                    profile.ServerAdminUser = txtMySQLUserName.Text.Trim();
                    profile.ServerAdminUserPwd = txtMySQLPass.Text.Trim();
                    profile.DatabaseName = cbMySQLDemoOnly.Checked == false ? (cbbMySQLDatabase.SelectedValue == null ? string.Empty : cbbMySQLDatabase.SelectedValue.ToString()) : string.Empty;
                    profile.DemoOnly = cbMySQLDemoOnly.Checked;
                    profile.LocationEQQControlFolder = txtMySQLControlFolder.Text.Trim();
                    profile.EQQLoginPwd = txtMySQLEQQLoginPass.Text.Trim();
                }
                else if (rbOracle.Checked)
                {
                    // For Oracle only the type is set; the server fields keep their defaults.
                    profile.SystemDatabaseType = Constants.DBSystemName.Oracle;
                }
                profile.SiteName = txtSiteName.Text.Trim();

                // The version is split on "-". For example "3-2-105" gives "3.2 Build 105", while
                // any other number of parts gives "1.0".
                string[] versionPart = _latestInstalledVersion.Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                string version = "1.0";
                if (versionPart.Length == 3)
                {
                    version = string.Format("{0}.{1} Build {2}", versionPart[0], versionPart[1], versionPart[2]);
                }
                profile.AppVersion = version;
                profile.InstalledDate = DateTime.Now.ToString();
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                // Opening HKLM\Software for writing needs sufficient rights; if that fails, the
                // catch logs it and no profile is written.
                Microsoft.Win32.RegistryKey software = hklm.OpenSubKey("Software", true);
                // CreateSubKey makes sure ValraRia exists. Its return value is dropped, and the
                // key is reopened writable on the next line.
                software.CreateSubKey("ValraRia", Microsoft.Win32.RegistryKeyPermissionCheck.Default);
                software = software.OpenSubKey("ValraRia", true);
                string[] lstOldKeys = software.GetSubKeyNames();
                // Each old profile is deleted in turn. DeleteSubKey throws for a key that has its
                // own subkeys, and such errors are ignored, so that key stays.
                foreach (string subKeyName in lstOldKeys)
                {
                    try
                    {
                        software.DeleteSubKey(subKeyName, false);
                    }
                    catch { }
                }

                // From here on, software refers to the new profile key, and every value below is
                // written there.
                software = software.CreateSubKey(profileName);
                software.SetValue(Constants.SystemDatabaseType, profile.SystemDatabaseType);
                software.SetValue(Constants.Port, profile.Port);
                software.SetValue(Constants.ServerHostName, profile.ServerHostName);
                software.SetValue(Constants.ServerAdminUser, profile.ServerAdminUser);
                // The Encrypted properties of the profile are written, not the plain password
                // fields filled in above.
                software.SetValue(Constants.ServerAdminUserPwdEncrypted, profile.ServerAdminUserPwdEncrypted);
                software.SetValue(Constants.DatabaseName, profile.DatabaseName);
                software.SetValue(Constants.DemoOnly, profile.DemoOnly);
                software.SetValue(Constants.LocationEQQControlFolder, profile.LocationEQQControlFolder);
                software.SetValue(Constants.SiteName, profile.SiteName);
                software.SetValue(Constants.InstalledDate, profile.InstalledDate);
                software.SetValue(Constants.AppVersion, profile.AppVersion);
                software.SetValue(Constants.IsSetupDBStandard, profile.IsSetupDBStandard);
                software.SetValue(Constants.EQQLoginPwdEncrypted, profile.EQQLoginPwdEncrypted);
                software.SetValue(Constants.SeparateDbServer, profile.SeparateDbServer);
                software.SetValue(Constants.SeparateDbServerLocation, profile.SeparateDbServerLocation);
            }
            catch (Exception ex)
            {
                UpdateLogs(new Model.Log("SaveToProfile() Error", Model.LogType.Error, JsonConvert.SerializeObject(ex)));
            }
        }

        /// <summary>
        /// Overwrites the values of the existing key named UniqueProfileName. SystemDatabaseType,
        /// SeparateDbServer and SeparateDbServerLocation are left as they are. Any failure,
        /// including a profile key that does not exist, is swallowed silently.
        /// </summary>
        public void UpdateProfile(InstalledProfile profile)
        {
            try
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey software = hklm.OpenSubKey("Software", true);
                software.CreateSubKey("ValraRia", Microsoft.Win32.RegistryKeyPermissionCheck.Default);
                software = software.OpenSubKey("ValraRia", true);
                software = software.OpenSubKey(profile.UniqueProfileName, true);
                software.SetValue(Constants.ServerHostName, profile.ServerHostName);
                software.SetValue(Constants.Port, profile.Port);
                software.SetValue(Constants.ServerAdminUser, profile.ServerAdminUser);
                software.SetValue(Constants.ServerAdminUserPwdEncrypted, profile.ServerAdminUserPwdEncrypted);
                software.SetValue(Constants.DatabaseName, profile.DatabaseName);
                software.SetValue(Constants.DemoOnly, profile.DemoOnly);
                software.SetValue(Constants.LocationEQQControlFolder, profile.LocationEQQControlFolder);
                software.SetValue(Constants.SiteName, profile.SiteName);
                software.SetValue(Constants.InstalledDate, profile.InstalledDate);
                software.SetValue(Constants.AppVersion, profile.AppVersion);
                software.SetValue(Constants.IsSetupDBStandard, profile.IsSetupDBStandard);
                software.SetValue(Constants.EQQLoginPwdEncrypted, profile.EQQLoginPwdEncrypted);
            }
            catch (Exception)
            {

            }
        }
        #region delete/update profile
        /// <summary>
        /// Deletes each subkey under HKLM\Software\ValraRia. Nothing happens if ValraRia does not
        /// exist, and per-key errors are ignored.
        /// </summary>
        private void RemoveProfile(string profileName)
        {
            try
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey software = hklm.OpenSubKey("Software", true);
                software = software.OpenSubKey("ValraRia", true);
                if (software != null)
                {
                    string[] lstOldKeys = software.GetSubKeyNames();
                    foreach (string subKeyName in lstOldKeys)
                    {
                        try
                        {
                            software.DeleteSubKey(subKeyName, false);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateLogs(new Model.Log("RemoveProfile() Error", Model.LogType.Error, JsonConvert.SerializeObject(ex)));
            }
        }
        #endregion

        /// <summary>
        /// Fills the form for the profile's server type and site name. It then reads the IIS site
        /// of that name to fill the website folder, application pool, bindings and SSL settings,
        /// and finally shows the first tab.
        /// </summary>
        public void LoadProfileToInstaller(InstalledProfile profile)
        {
            try
            {
                if (profile.SystemDatabaseType == Constants.DBSystemName.MSSQL)
                {
                    rbSQLServer.Checked = true;
                    txtSQLServer.Text = profile.ServerHostName;
                    txtSQLServerAdmin.Text = profile.ServerAdminUser;
                    txtPasswordSQLServerAdmin.Text = profile.ServerAdminUserPwd;
                    cbDemo.Checked = profile.DemoOnly;
                    if (!profile.DemoOnly)
                    {
                        // The database list is loaded before SelectedValue is assigned, so the
                        // stored name can match an entry.
                        LoadAllDatabaseName();
                        cbDatabaseName.SelectedValue = profile.DatabaseName;
                    }
                    // The connection check runs after the server fields and the database selection
                    // are filled in.
                    CheckSQLServerConnection(true, null, null, null, null, false);
                    txtPasswordEQQLogin.Text = profile.EQQLoginPwd;
                    txtRepasswordEQQLogin.Text = profile.EQQLoginPwd;
                    txtEQQControlFolder.Text = profile.LocationEQQControlFolder;
                    rbUseStdBkp.Checked = profile.IsSetupDBStandard;
                    rbUseScript.Checked = !profile.IsSetupDBStandard;
                    cbSeparateDbServer.Checked = profile.SeparateDbServer;
                    txtSeparateDbLocation.Text = profile.SeparateDbServerLocation;
                }
                else if (profile.SystemDatabaseType == Constants.DBSystemName.MySQL)
                {
                    rbMySQL.Checked = true;
                    txtMySQLHostName.Text = profile.ServerHostName;
                    txtMySQLPort.Text = profile.Port.ToString();
                    txtMySQLUserName.Text = profile.ServerAdminUser;
                    txtMySQLPass.Text = profile.ServerAdminUserPwd;
                    if (!profile.DemoOnly)
                    {
                        LoadAllMySQLDatabaseName();
                        cbbMySQLDatabase.SelectedValue = profile.DatabaseName;
                    }
                    // Here the check runs before the demo-only box and the control folder are set,
                    // unlike the SQL Server order above.
                    CheckMySQLConnection(true, null, null, null, null, null, false);
                    cbMySQLDemoOnly.Checked = profile.DemoOnly;
                    txtMySQLControlFolder.Text = profile.LocationEQQControlFolder;
                    txtMySQLEQQLoginPass.Text = profile.EQQLoginPwd;
                    txtMySQLEQQLoginConfirmPass.Text = profile.EQQLoginPwd;
                }
                else if (profile.SystemDatabaseType == Constants.DBSystemName.Oracle)
                {
                    rbOracle.Checked = true;
                }
                txtSiteName.Text = profile.SiteName;
                using (ServerManager serverManager = new ServerManager())
                {
                    // The Sites indexer gives null for an unknown name; in that case the website
                    // fields keep their current values.
                    Site site = serverManager.Sites[profile.SiteName];
                    if (site != null)
                    {
                        // Uses the physical path of the first application's root virtual directory
                        // and shows its parent folder. For example "C:\inetpub\Sites\QuickQuery"
                        // becomes "C:\inetpub\Sites".
                        string sitePhysicalPath = site.Applications[0].VirtualDirectories["/"].PhysicalPath;
                        txtPathWebSiteFolder.Text = Directory.GetParent(sitePhysicalPath).FullName;
                        string appPool = site.Applications[0].ApplicationPoolName;
                        cbApplicationPool.SelectedValue = appPool;
                        // A new binding list replaces the old one on each load; LoadBindingList
                        // then displays it.
                        siteBindings = new BindingList<SiteBinding>();
                        foreach (Microsoft.Web.Administration.Binding binding in site.Bindings)
                        {
                            try
                            {
                                SiteBinding sb = new SiteBinding();
                                sb.BindingIPAddress = binding.EndPoint.Address.ToString() == "0.0.0.0" ? "*" : binding.EndPoint.Address.ToString();
                                sb.BindingPort = binding.EndPoint.Port;
                                sb.BindingType = binding.Protocol;
                                sb.BindingHostName = binding.Host;

                                // For https bindings, the certificate hash bytes are turned into
                                // an uppercase hex thumbprint (bytes 0x0A, 0xFF give "0AFF"). That
                                // thumbprint is looked up in the binding's LocalMachine store with
                                // validOnly false, so expired certificates are matched too.
                                if (sb.BindingType == "https")
                                {
                                    if (!string.IsNullOrEmpty(binding.CertificateStoreName))
                                    {
                                        System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(binding.CertificateStoreName, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                                        store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                                        StringBuilder sb_hash = new StringBuilder();

                                        for (int i = 0; i < binding.CertificateHash.Length; i++)
                                        {
                                            sb_hash.AppendFormat("{0:X2}", binding.CertificateHash[i]);
                                        }

                                        System.Security.Cryptography.X509Certificates.X509Certificate2Collection foundCerts = store.Certificates.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint, sb_hash.ToString(), false);
                                        if (foundCerts.Count > 0)
                                        {
                                            // The display name is the FriendlyName. When that is
                                            // empty, the issuer name is used with a leading "CN="
                                            // removed, so "CN=MyCA" shows as "MyCA".
                                            Certificate cert = new Certificate()
                                            {
                                                Value = foundCerts[0],
                                                Name = (string.IsNullOrEmpty(foundCerts[0].FriendlyName) ?
                                                (foundCerts[0].IssuerName.Name.IndexOf("CN=") == 0) ?
                                                foundCerts[0].IssuerName.Name.Substring(3) : foundCerts[0].IssuerName.Name : foundCerts[0].FriendlyName)
                                            };
                                            sb.BindingSSLCertificate = cert;
                                        }
                                    }
                                }
                                siteBindings.Add(sb);
                            }
                            catch { }
                        }
                        LoadBindingList();

                        // Reads sslFlags from the system.webServer/security/access section at this
                        // site's location; a missing attribute means SSL is not required.
                        ConfigurationAttribute enabled = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", profile.SiteName).Attributes["sslFlags"];
                        if (enabled == null)
                        {
                            SSLRequire = false;
                            ClientSSLFlag = string.Empty;
                        }
                        else
                        {
                            int sslFlagNumber = 0;
                            // 8 means SSL required with no client-certificate flag, 40 maps to
                            // SslNegotiateCert and 104 to SslRequireCert. Any other number, or a
                            // value that cannot be parsed, means SSL is not required.
                            if (int.TryParse(enabled.Value.ToString(), out sslFlagNumber))
                            {
                                switch (sslFlagNumber)
                                {
                                    case 8:
                                        SSLRequire = true;
                                        ClientSSLFlag = string.Empty;
                                        break;
                                    case 40:
                                        SSLRequire = true;
                                        ClientSSLFlag = Constants.SSLFlags.SslNegotiateCert.ToString();
                                        break;
                                    case 104:
                                        SSLRequire = true;
                                        ClientSSLFlag = Constants.SSLFlags.SslRequireCert.ToString();
                                        break;
                                    default:
                                        SSLRequire = false;
                                        ClientSSLFlag = string.Empty;
                                        break;
                                }
                            }
                            else
                            {
                                SSLRequire = false;
                                ClientSSLFlag = string.Empty;
                            }
                        }
                    }
                }
                tabEQQ.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged as detail; the message box shows the exception
                // message.
                UpdateLogs(new Model.Log("Loading installed profile failed.", Model.LogType.Error, ex.StackTrace));
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
            }
        }
        #endregion
    }
}
