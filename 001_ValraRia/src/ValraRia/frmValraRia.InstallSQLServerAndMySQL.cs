/*
 * Runs the two install flows of the form, one for SQL Server and one for MySQL, each a fixed
 * sequence of checks, database work, website deployment and finishing steps. Both first validate
 * the database and website fields and test a connection; a failed database check or connection
 * test switches the tab control to the configuration page and returns. Inside a try block each
 * branches on a radio button into install mode, which creates EQQDemo and EQQuery with a Yes/No
 * prompt before overwriting EQQuery, or upgrade mode, which creates what is missing and then runs
 * upgrade scripts. Both modes then copy the web files and call DoDeployment, record the installed
 * version, copy the EQQControl folder, set CanOpenURL and close the form. A failing step shows a
 * message, logs it and returns, and the catch shows and logs any exception without closing the
 * form.
 */
using ValraRia.Model;
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Constants = ValraRia.Constants;
using ValraRia.Helpers;
using ValraRia.DataAccess;
using Newtonsoft.Json;
using Microsoft.Web.Administration;

namespace ValraRia
{
    public partial class frmValraRia : MetroForm, IUserNotifier, IDataAccess
    {
        #region Installing Functions
        /// <summary>
        /// Installs or upgrades on SQL Server. The models snapshot is mapped once from the form and
        /// passed to every script call, _da is replaced with a new connection built from the admin
        /// fields, and _sqlServerVersion and _latestInstalledVersion are read as they stand in
        /// their fields.
        /// </summary>
        public void InstallSQLServerSelection()
        {
            // The work below runs synchronously on the UI thread, so the wait cursor is the only
            // sign of progress besides the log.
            Cursor.Current = Cursors.WaitCursor;
            // Grants the Everyone group read access on the Databases folder under the application
            // base directory before any restore or script step.
            string databasePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Databases");
            Helper.AddDirectorySecurity(databasePath, "Everyone", System.Security.AccessControl.FileSystemRights.Read, System.Security.AccessControl.AccessControlType.Allow);
            string installPackagePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "InstallPackage");
            Helper.AddDirectorySecurity(databasePath, "Everyone", System.Security.AccessControl.FileSystemRights.Read, System.Security.AccessControl.AccessControlType.Allow);
            // Form values are captured once here; edits to the form after this point do not reach
            // the database calls that take models.sQLServerModel.
            ValraRiaModels models = MappingValraRiaModels();
            // The database check and the connection test send the user back to the configuration
            // tab on failure, while the website check below only returns and leaves the selected
            // tab unchanged.
            if (!_installationSQLServer.ValidateDatabaseInformation(false, models.sQLServerModel))
            {
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }

            if (!CheckSQLServerConnection(false, null, null, null, null, true))
            {
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }

            if (!_common.ValidateWebsiteInformation(this.txtSiteName.Text, this.txtPathWebSiteFolder.Text, this.gridBinding.Rows.Count, siteBindings))
            {
                return; 
            }
            // Runs only after the website fields have passed validation.
            GetWebsiteFormValues();
            string serverName = txtSQLServer.Text;
            string databaseName = "master";
            string loginName = txtSQLServerAdmin.Text;
            string password = txtPasswordSQLServerAdmin.Text;
            string eQQLoginPassword = txtPasswordEQQLogin.Text;
            // Targets the master database, so the connection does not depend on EQQDemo or EQQuery
            // already existing.
            string connectionString = Helper.GetConnectionString(serverName, databaseName, loginName, password, 60);
            // Any earlier _da instance is replaced, and every later call in this method uses this
            // one.
            _da = new DataAccess.SQLServerDataAccess(connectionString, this, true);
            // A second check, made on the instance that the rest of the install will use; it also
            // falls back to the configuration tab.
            if (!_da.CheckConnection(true))
            {
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }
            try
            {
                // From here on, exceptions are caught below, shown to the user and logged, so no
                // exception escapes this method.
                UpdateLogs(new Log("Installing...", null));
                // The EQQ login password is written in both modes, before any database is created,
                // restored or upgraded.
                _da.UpdateEqqLoginPassword(eQQLoginPassword);
                _da.CloseConnection();

                // The rbSQLServerNew radio button selects install mode; any other selection takes
                // the upgrade branch.
                if (rbSQLServerNew.Checked) // Install mode
                {
                    UpdateLogs(new Log("Installing mode: INSTALL.", null));

                    // rbUseStdBkp picks restore from backup (true passed to
                    // MakeValidScriptFolderPath) over running creation scripts (false); the same
                    // choice is reused for EQQuery and for the upgrade branch.
                    if (rbUseStdBkp.Checked == true) //using std_no_bkp_version
                    {
                        UpdateLogs(new Log("Restoring EQQDemo database...", null));
                        // The restore call also gets _sqlServerVersion, which the script-based
                        // call below does not take.
                        List<string> allFolders = _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, true));
                        if (!_installationSQLServer.ExecuteScriptToRestoreDb(_da, allFolders, "EQQDemo", _sqlServerVersion, models.sQLServerModel))
                        {
                            // On failure the same resource text is shown and logged, followed by
                            // "Done installing.", and the method returns; version, control folder
                            // and deployment steps are skipped and the form stays open.
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo")));
                            UpdateLogs(new Log("Done installing."));
                            return;
                        }
                        UpdateLogs(new Log("Done restoring EQQDemo database.", null));
                    }
                    else
                    {
                        UpdateLogs(new Log("Executing scripts to create new EQQDemo database..."));
                        List<string> allFolders = _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, false));
                        // Unlike the restore path, the completion line is logged before the result
                        // is checked, so the log reads "Done" even when creation failed.
                        bool isSuccessfully = _installationSQLServer.ExecuteScriptsToCreateDB(_da, allFolders, "EQQDemo", models.sQLServerModel);
                        UpdateLogs(new Log("Done executing scripts to create new database."));
                        if (!isSuccessfully)
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo")));
                            UpdateLogs(new Log("Done installing."));
                            return;
                        }
                    }

                    // The overwrite prompt appears only when EQQuery already exists; answering No
                    // keeps the existing database, while Yes or a missing database leads to
                    // recreation.
                    bool isExistEQQuery = _da.IsExistEQQuery();
                    bool isContinueCreateNewEQQuery = true;
                    bool isInstallEQQueryOk = false;
                    // Short-circuit evaluation means ShowMessage is not called at all when
                    // isExistEQQuery is false.
                    if (isExistEQQuery && Helper.ShowMessage(string.Format(Properties.Resources.I005_OverwriteEQQueryDB, _siteName), Properties.Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this, true) == DialogResult.No)
                    {
                        UpdateLogs(new Log(Properties.Resources.I005_OverwriteEQQueryDB + " Select NO."));
                        isContinueCreateNewEQQuery = false;
                    }
                    //Install new "EQQuery" database
                    if (isContinueCreateNewEQQuery)
                    {
                        if (rbUseStdBkp.Checked == true)
                        {
                            UpdateLogs(new Log("Restoring database from backup file..."));
                            isInstallEQQueryOk = _installationSQLServer.ExecuteScriptToRestoreDb(_da, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, true)), "EQQuery", _sqlServerVersion, models.sQLServerModel);
                            UpdateLogs(new Log("Done restoring database from backup file."));
                            if (!isInstallEQQueryOk)
                            {
                                Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                                UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery")));
                                UpdateLogs(new Log("Done installing."));
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Log("Executing scripts to create new database..."));
                            isInstallEQQueryOk = _installationSQLServer.ExecuteScriptsToCreateDB(_da, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, false)), "EQQuery", models.sQLServerModel);
                            UpdateLogs(new Log("Done executing scripts to create new database."));
                            if (!isInstallEQQueryOk)
                            {
                                Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                                UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery")));
                                UpdateLogs(new Log ("Done installing."));
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Keeping the existing EQQuery counts as success, so post-install and
                        // deployment still run for it.
                        isInstallEQQueryOk = true;
                    }

                    //Start: Post install
                    if (isInstallEQQueryOk)
                    {
                        // isInstallEQQueryOk is true on every path that reaches this block,
                        // because each failure above returns first.
                        UpdateLogs(new Log("Executing scripts post installing.."));
                        string folderPath = System.AppDomain.CurrentDomain.BaseDirectory + @"InstallPackage\2_SQLServer\6_PostInstall";

                        // Every .sql file in the PostInstall folder is read whole and run; an
                        // empty folder runs nothing, and a missing folder makes GetFiles throw,
                        // which the catch reports.
                        string[] postInstallScripts = System.IO.Directory.GetFiles(folderPath, "*.sql");
                        foreach (string file in postInstallScripts)
                        {
                            string scriptString = System.IO.File.ReadAllText(file);
                            _da.ExecuteScriptFile(scriptString, true);
                        }

                        UpdateLogs(new Log("Copying web and change connection string..."));
                        // Web files are copied before deployment; DoDeployment gets false here and
                        // true in the upgrade branch.
                        bool isCopyWebAndChangeConnectionStringOK = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Log("Done copying web and change connection string."));
                        if (isCopyWebAndChangeConnectionStringOK)
                        {
                            // A failed deployment logs "Deploying website: FAILED" and returns
                            // before the version and control-folder steps.
                            if (!DoDeployment(false))
                            {
                                UpdateLogs(new Log("Deploying website: FAILED"));
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Log("Copying web and change connection string: FAILED"));
                            return;
                        }
                    }
                    //End: Post install

                }
                else //Upgrade mode
                {
                    // In upgrade mode EQQuery is created without a prompt when it is missing,
                    // while a missing EQQDemo is offered to the user first.
                    UpdateLogs(new Log("Installing mode: UPGRADE.", null));
                    if (!_da.IsExistEQQuery())
                    {
                        bool isResult = false;
                        // Uses the same backup-versus-scripts choice as install mode.
                        if (rbUseStdBkp.Checked == true)
                        {
                            isResult = _installationSQLServer.ExecuteScriptToRestoreDb(_da, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, true)), "EQQuery", _sqlServerVersion, models.sQLServerModel);
                        }
                        else
                        {
                            isResult = _installationSQLServer.ExecuteScriptsToCreateDB(_da, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, false)), "EQQuery", models.sQLServerModel);
                        }
                        if (!isResult)
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery")));
                            UpdateLogs(new Log("Done installing."));
                            return;
                        }
                    }

                    if (!_da.IsExistEQQDemo() )
                    {
                        // Answering Yes creates EQQDemo; answering No skips it and the upgrade
                        // continues without it.
                        if (Helper.ShowMessage(string.Format(Properties.Resources.I007_EQQDemoNotYetInstalled, _siteName), Properties.Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this, true) == DialogResult.Yes)
                        {
                            bool isResult = false;
                            if (rbUseStdBkp.Checked == true)
                            {
                                isResult = _installationSQLServer.ExecuteScriptToRestoreDb(_da, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, true)), "EQQDemo", _sqlServerVersion, models.sQLServerModel);
                            }
                            else
                            {
                                isResult = _installationSQLServer.ExecuteScriptsToCreateDB(_da, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MSSQL, false)), "EQQDemo", models.sQLServerModel);
                            }

                            if (!isResult)
                            {
                                Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                                UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo")));
                                UpdateLogs(new Log("Done installing."));
                                return;
                            }
                            // Set only after EQQDemo was created successfully in this run; the No
                            // answer and the existing-database path leave it untouched.
                            _isEQQDemoInstalledOK = true;
                        }

                            
                    }
                    else
                    {
                        //UPGRADE
                        string scriptPath = @"InstallPackage\2_SQLServer\1_Scripts to run after restore database\1_EQQDemo\3 Update datetime fields.sql";
                        // Runs only when EQQDemo already existed; a database just created above
                        // skips it. The path is relative, unlike the post-install folder, which is
                        // joined to BaseDirectory.
                        _installationSQLServer.ExecuteScript(scriptPath, _da);
                    }

                    UpdateLogs(new Log("Executing scripts to upgrade to the latest version..."));
                    // Upgrade scripts come from the upgrade folder for MSSQL, not from the
                    // creation or restore folders used above.
                    bool isExecuteUpgradeScriptsSuccessFully = _installationSQLServer.ExecuteScriptsToUpgrade(_common.GetAllSubFoldersInParentFolder(_common.MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.MSSQL)), _da, models.sQLServerModel);
                    UpdateLogs(new Log("Executing scripts post installing.."));

                    // Post-install scripts run before the upgrade result is checked, so they
                    // execute whether or not the upgrade scripts reported success.
                    string folderScriptPostInstallPath = System.AppDomain.CurrentDomain.BaseDirectory + @"InstallPackage\2_SQLServer\6_PostInstall";

                    string[] postInstallScripts = System.IO.Directory.GetFiles(folderScriptPostInstallPath, "*.sql");
                    foreach (string file in postInstallScripts)
                    {
                        string scriptString = System.IO.File.ReadAllText(file);
                        _da.ExecuteScriptFile(scriptString, true);
                    }
                    UpdateLogs(new Log("Done executing scripts to upgrade to the latest version."));

                    // A failed upgrade logs "FAILED" and returns, so no files are copied or
                    // deployed.
                    if (isExecuteUpgradeScriptsSuccessFully)
                    {
                        UpdateLogs(new Log("Copying web and change connection string..."));
                        // The QuickQuery folder under the site folder is deleted before the copy
                        // in upgrade mode only; install mode copies without deleting.
                        string deployFolder = Helper.FormatPath(this.txtPathWebSiteFolder.Text, "QuickQuery", this, true);
                        _common.DeleteFolderBeforeUpgrade(deployFolder);
                        bool isCopyWebAndChangeConnectionStringOK = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Log("Done copying web and change connection string."));
                        if (isCopyWebAndChangeConnectionStringOK)
                        {
                            // Unlike install mode, a failed deployment here returns without
                            // writing a FAILED line to the log.
                            if (!DoDeployment(true))
                            {
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Log("Copying web and change connection string: FAILED"));
                            return;
                        }
                    }
                    else
                    {
                        UpdateLogs(new Log("Executing scripts to upgrade to the latest version: FAILED"));
                        return;
                    }
                }

                // Reached by both modes only when every earlier step succeeded; these finishing
                // steps run in this order on the same _da.
                UpdateLogs(new Log("Updating installed version..."));
                _installationSQLServer.UpdateInstalledVersion(_da, _latestInstalledVersion);
                UpdateLogs(new Log("Done updating installed version."));

                UpdateLogs(new Log("Updating EQQControl folder in tQQControl..."));
                // UpdateControlFolderPath is given the same model snapshot mapped at the start.
                _installationSQLServer.UpdateControlFolderPath(_da, models.sQLServerModel);
                UpdateLogs(new Log("Done updating EQQControl folder in tQQControl."));

                //Copy EQQControl folder to \EQQControl
                UpdateLogs(new Log("Copying EQQControl folder..."));
                // Source is the InstallPackage subfolder named by the
                // SQLServerSourceEQQControlFolder setting; the destination joins the EQQControl
                // folder field with the DestinationEQQControlFolder setting.
                string sourceFolder = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", Helper.GetSetting("SQLServerSourceEQQControlFolder"));
                string destFolder = System.IO.Path.Combine(this.txtEQQControlFolder.Text, Helper.GetSetting("DestinationEQQControlFolder"));
                _common.CopyFolder(sourceFolder, destFolder);
                UpdateLogs(new Log("Done copying EQQControl folder."));
                //Copy EQQControl Folder : END

                CanOpenURL = true;
                // CanOpenURL is set before the success message and Close, so it is already true
                // when the form closes.
                Helper.ShowMessage(Properties.Resources.I011_InstallingDone, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, this, true);
                UpdateLogs(new Log("Done installing."));
                // The form closes only on full success; every failure path leaves it open so the
                // user can correct the fields and retry.
                this.Close();
            }
            catch(Exception ex)
            {
                // The user sees only ex.Message, while the log gets the whole exception serialized
                // to JSON.
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                UpdateLogs(new Log("Install() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
                UpdateLogs(new Log("Done installing."));
            }
            // Reached only after the try/catch ends without an earlier return.
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Installs or upgrades on MySQL. Compared with the SQL Server flow, it reuses an existing
        /// _mysqlDa, connects to the sys database, offers no backup-restore option, creates the EQQ
        /// user and calls SetUpClientData in its finishing steps, and writes no login password
        /// before it starts.
        /// </summary>
        public void InstallMySQLSelection()
        {
            // Sets the same wait cursor and Everyone read grant on the Databases folder as the SQL
            // Server flow.
            Cursor.Current = Cursors.WaitCursor;
            string databasePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Databases");
            Helper.AddDirectorySecurity(databasePath, "Everyone", System.Security.AccessControl.FileSystemRights.Read, System.Security.AccessControl.AccessControlType.Allow);
            string installPackagePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "InstallPackage");
            Helper.AddDirectorySecurity(databasePath, "Everyone", System.Security.AccessControl.FileSystemRights.Read, System.Security.AccessControl.AccessControlType.Allow);
            // Models are mapped once, and models.mySQLModel is reused by every script call and by
            // SetUpClientData.
            ValraRiaModels models = MappingValraRiaModels();
            // Same three-step validation order as the SQL Server flow; only the database check and
            // the connection test switch to the configuration tab.
            if (!_installationMySQL.ValidateMySQLDatabaseInformation(false, models.mySQLModel))
            {
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }

            if (!CheckMySQLConnection(false, null, null, null, null, null, true))
            {
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }

            if (!_common.ValidateWebsiteInformation(this.txtSiteName.Text, this.txtPathWebSiteFolder.Text, this.gridBinding.Rows.Count, siteBindings))
            {
                return;
            }
            GetWebsiteFormValues();

            // The connection is built from the current fields only when no instance exists yet; an
            // existing _mysqlDa is kept as it is, even if the host, port or user fields have
            // changed since it was made.
            if (_mysqlDa == null)
            {
                // Connects to the sys database, so the connection does not depend on EQQDemo or
                // EQQuery existing.
                string connectionString = Helper.GetMySQLConnectionString(txtMySQLHostName.Text, txtMySQLPort.Text, "sys", txtMySQLUserName.Text, txtMySQLPass.Text);
                _mysqlDa = new DataAccess.MySQLDataAccess(connectionString, this, true);
            }

            if (!_mysqlDa.CheckConnection(true))
            {
                this.tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
                return;
            }

            try
            {
                UpdateLogs(new Log("Installing...", null));

                // The rbMySQLNewMode radio button selects install mode; any other selection takes
                // the upgrade branch.
                if (rbMySQLNewMode.Checked) // Install mode
                {
                    UpdateLogs(new Log("Installing mode: INSTALL.", null));

                    // Same overwrite prompt as the SQL Server flow, shown only when EQQuery
                    // already exists.
                    bool isExistEQQuery = _mysqlDa.IsExistEQQuery();
                    bool isContinueCreateNewEQQuery = true;
                    bool isInstallEQQueryOk = false;
                    if (isExistEQQuery && Helper.ShowMessage(string.Format(Properties.Resources.I005_OverwriteEQQueryDB, _siteName), Properties.Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this, true) == DialogResult.No)
                    {
                        UpdateLogs(new Log(Properties.Resources.I005_OverwriteEQQueryDB + " Select NO."));
                        isContinueCreateNewEQQuery = false;
                    }
                    //Install new "EQQuery" database
                    if (isContinueCreateNewEQQuery)
                    {
                        UpdateLogs(new Log("Executing scripts to create new database..."));
                        // Runs every creation subfolder and passes null as the last argument,
                        // where the upgrade calls below pass EQQDemo or EQQuery.
                        isInstallEQQueryOk = _installationMySQL.ExecuteMySQLScriptsToCreateDB(_mysqlDa, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false)), models.mySQLModel, null);
                        UpdateLogs(new Log("Done executing scripts to create new database."));
                        if (!isInstallEQQueryOk)
                        {
                            // The database-name slot of the error text is filled with an empty
                            // string, since no single database is named for this call.
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, string.Empty), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, string.Empty)));
                            UpdateLogs(new Log("Done installing."));
                            return;
                        }
                    }
                    else
                    {//Selected <No>=> installed EQQDemo only.
                        // Answering No keeps EQQuery, so only the first creation subfolder is run
                        // as the EQQDemo step; with subfolders [A, B, C] only A runs, and an empty
                        // list makes allFolders[0] throw, which the catch reports.
                        isInstallEQQueryOk = true;
                        UpdateLogs(new Log("Creating EQQDemo database..."));
                        List<string> allFolders = _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false));
                        List<string> demoFolders = new List<string> {  allFolders[0]};
                        if (_installationMySQL.ExecuteMySQLScriptsToCreateDB(_mysqlDa, demoFolders, models.mySQLModel, null) == false)
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo")));
                            UpdateLogs(new Log("Done installing."));
                            return;
                        }
                        UpdateLogs(new Log("Done restoring EQQDemo database."));
                    }

                    //Start: Post install
                    if (isInstallEQQueryOk)
                    {
                        // isInstallEQQueryOk is true on every path that reaches this block,
                        // because each failure above returns first.
                        UpdateLogs(new Log("Copying web and change connection string..."));
                        bool isCopyWebAndChangeConnectionStringOK = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Log("Done copying web and change connection string."));
                        if (isCopyWebAndChangeConnectionStringOK)
                        {
                            // Passes false for install mode, matching the SQL Server flow; a
                            // failure logs FAILED and returns.
                            if (!DoDeployment(false))
                            {
                                UpdateLogs(new Log("Deploying website: FAILED"));
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Log("Copying web and change connection string: FAILED"));
                            return;
                        }
                    }
                    //End: Post install

                }
                else //Upgrade mode
                {
                    // Unlike the SQL Server upgrade, EQQDemo is checked before EQQuery here.
                    UpdateLogs(new Log("Installing mode: UPGRADE.", null));

                    if (!_mysqlDa.IsExistEQQDemo() )
                    {
                        // Answering Yes creates EQQDemo from the creation folders with the name
                        // passed explicitly; answering No skips it and the upgrade goes on.
                        if (Helper.ShowMessage(string.Format(Properties.Resources.I007_EQQDemoNotYetInstalled, _siteName), Properties.Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Question, this, true) == DialogResult.Yes)
                        {
                            bool isResult = _installationMySQL.ExecuteMySQLScriptsToCreateDB(_mysqlDa, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false)), models.mySQLModel, "EQQDemo");
                            if (!isResult)
                            {
                                Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                                UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQDemo")));
                                UpdateLogs(new Log("Done installing."));
                                return;
                            }
                            // Set only after a successful creation in this run.
                            _isEQQDemoInstalledOK = true;
                        }     
                    }
                    else
                    {
                        // When EQQDemo already exists, its procedures script is run again from an
                        // absolute path under InstallPackage.
                        string scriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", "3_MySQL", "2_NewInstallation", "1_EQQDemo", "2_EQQDemo_Procedures.sql");
                        _installationMySQL.ExecuteScript(scriptPath, _mysqlDa);
                    }

                    // A missing EQQuery is created without asking the user, using the same
                    // creation folders with the name EQQuery.
                    if (!_mysqlDa.IsExistEQQuery())
                    {                  
                        if (!_installationMySQL.ExecuteMySQLScriptsToCreateDB(_mysqlDa, _common.GetAllSubFoldersInParentFolder(_common.MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false)), models.mySQLModel, "EQQuery"))
                        {
                            Helper.ShowMessage(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery"), Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                            UpdateLogs(new Log(string.Format(Properties.Resources.E011_RestoreDBFailed, "EQQuery")));
                            UpdateLogs(new Log("Done installing."));
                            return;
                        }
                    }
                        
                    UpdateLogs(new Log("Executing scripts to upgrade to the latest version..."));
                    // The MySQL upgrade call takes no model argument, and no separate post-install
                    // folder is run in this flow.
                    bool isExecuteUpgradeScriptsSuccessFully = _installationMySQL.ExecuteMySqlScriptsToUpgrade(_common.GetAllSubFoldersInParentFolder(_common.MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.MySQL)), _mysqlDa);

                    UpdateLogs(new Log("Done executing scripts to upgrade to the latest version."));

                    // A failed upgrade logs FAILED and returns, so no files are copied or
                    // deployed.
                    if (isExecuteUpgradeScriptsSuccessFully)
                    {
                        UpdateLogs(new Log("Copying web and change connection string..."));
                        string deployFolder = Helper.FormatPath(this.txtPathWebSiteFolder.Text, "QuickQuery", this, true);
                        // The QuickQuery deploy folder is removed before the copy in upgrade mode
                        // only.
                        _common.DeleteFolderBeforeUpgrade(deployFolder);
                        bool isCopyWebAndChangeConnectionStringOK = CopyWebAndChangeConnectionString();
                        UpdateLogs(new Log("Done copying web and change connection string."));
                        if (isCopyWebAndChangeConnectionStringOK)
                        {
                            // A failed deployment returns without its own log line, as in the SQL
                            // Server upgrade.
                            if (!DoDeployment(true))
                            {
                                return;
                            }
                        }
                        else
                        {
                            UpdateLogs(new Log("Copying web and change connection string: FAILED"));
                            return;
                        }
                    }
                    else
                    {
                        UpdateLogs(new Log("Executing scripts to upgrade to the latest version: FAILED"));
                        return;
                    }
                }

                // Finishing steps shared by both modes, reached only when every earlier step
                // succeeded.
                UpdateLogs(new Log("Creating EQQUser..."));
                // The database name comes from the combo box and falls back to "EQQDemo" when its
                // text is null or empty; for example, an empty combo creates the user with
                // "EQQDemo".
                _mysqlDa.CreateUser(txtMySQLEQQLoginPass.Text, !string.IsNullOrEmpty(cbbMySQLDatabase.Text) ? cbbMySQLDatabase.Text : "EQQDemo");
                UpdateLogs(new Log("Done creating EQQUser."));

                UpdateLogs(new Log("Updating installed version..."));
                _installationMySQL.UpdateInstalledVersion(_mysqlDa, _latestInstalledVersion);
                UpdateLogs(new Log("Done updating installed version."));

                UpdateLogs(new Log("Setting up client data..."));
                // SetUpClientData takes the model snapshot mapped at the start of the method.
                _installationMySQL.SetUpClientData(_mysqlDa, models.mySQLModel);
                UpdateLogs(new Log("Done Setting up client data."));

                UpdateLogs(new Log("Copying EQQControl folder..."));
                // Same copy as the SQL Server flow, but the source comes from the
                // MySQLSourceEQQControlFolder setting and the destination from the MySQL control
                // folder field.
                string sourceFolder = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", Helper.GetSetting("MySQLSourceEQQControlFolder"));
                string destFolder = System.IO.Path.Combine(this.txtMySQLControlFolder.Text, Helper.GetSetting("DestinationEQQControlFolder"));
                _common.CopyFolder(sourceFolder, destFolder);
                UpdateLogs(new Log("Done copying EQQControl folder."));

                // CanOpenURL is set before the success message and Close.
                CanOpenURL = true;
                Helper.ShowMessage(Properties.Resources.I011_InstallingDone, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, this, true);
                UpdateLogs(new Log("Done installing."));
                this.Close();
            }
            catch (Exception ex)
            {
                // The user sees ex.Message, the log gets the full serialized exception, and the
                // form stays open.
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                UpdateLogs(new Log("Install() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
                UpdateLogs(new Log("Done installing."));
            }
            // Reached only after the try/catch ends without an earlier return.
            Cursor.Current = Cursors.Default;
        }

        #endregion.
    }
}
