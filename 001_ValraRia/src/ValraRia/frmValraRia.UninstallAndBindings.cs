/*
 * Fills the installer form from a saved installation profile, uninstalls a profile, and handles
 * the site-binding and password-toggle controls. For SQL Server, MySQL or PostgreSQL profiles,
 * LoadProfileToInstaller copies the saved values into that engine's controls, then reads the IIS
 * site's bindings, certificates and SSL flags into siteBindings and the SSL fields.
 * UninstallAppOnProfile first runs the engine-specific uninstall, which drops database objects and
 * removes the stored profile. It then removes the IIS site and deletes the web and EQQControl
 * folders. The binding handlers edit siteBindings through child forms and keep the edit and remove
 * buttons in step with the grid's selection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace ValraRia
{
    partial class frmValraRia
    {
        public void LoadProfileToInstaller(Model.InstalledProfile profile)
        {
            try
            {
                // Each branch below repeats one order: fill the server and credential fields, load
                // the database list only for non-demo profiles so the saved name can be selected
                // from it, then run the connection check. Profiles of any other database type skip
                // straight to the IIS section.
                cboDbType.SelectedValue = profile.SystemDatabaseType;
                if (profile.SystemDatabaseType == Constants.DBSystemName.MSSQL)
                {
                    txtSQLServer.Text = profile.ServerHostName;
                    txtSQLServerAdmin.Text = profile.ServerAdminUser;
                    txtPasswordSQLServerAdmin.Text = profile.ServerAdminUserPwd;
                    cbDemo.Checked = profile.DemoOnly;

                    if (!profile.DemoOnly)
                    {
                        LoadAllDatabaseName();
                        cbDatabaseName.SelectedValue = profile.DatabaseName;
                    }
                    CheckSQLServerConnection(true);
                    txtPasswordEQQLogin.Text = profile.EQQLoginPwd;
                    txtRepasswordEQQLogin.Text = profile.EQQLoginPwd;
                    txtEQQControlFolder.Text = profile.LocationEQQControlFolder;
                    // The two radio buttons are set as opposites, so exactly one of them reflects
                    // IsSetupDBStandard.
                    rbUseStdBkp.Checked = profile.IsSetupDBStandard;
                    rbUseScript.Checked = !profile.IsSetupDBStandard;
                    // This is set after the radio buttons. Changing it can run
                    // cbSeparateDbServer_CheckedChanged, which then overwrites the radio choice
                    // made just above.
                    cbSeparateDbServer.Checked = profile.SeparateDbServer;
                    txtSeparateDbLocation.Text = profile.SeparateDbServerLocation;

                }
                else if (profile.SystemDatabaseType == Constants.DBSystemName.MySQL)
                {
                    txtMySQLHostName.Text = profile.ServerHostName;
                    txtMySQLPort.Text = profile.Port.ToString();
                    txtMySQLUserName.Text = profile.ServerAdminUser;
                    txtMySQLPass.Text = profile.ServerAdminUserPwd;
                    // Demo-only profiles skip loading and selecting a database, leaving the MySQL
                    // database combo untouched.
                    if (!profile.DemoOnly) { 
                        LoadAllMySQLDatabaseName();
                        cbbMySQLDatabase.SelectedValue = profile.DatabaseName;
                    }
                    CheckMySQLConnection(true);
                    cbMySQLDemoOnly.Checked = profile.DemoOnly;
                    txtMySQLControlFolder.Text = profile.LocationEQQControlFolder;
                    txtMySQLEQQLoginPass.Text = profile.EQQLoginPwd;
                    txtMySQLEQQLoginConfirmPass.Text = profile.EQQLoginPwd;
                }
                else if (profile.SystemDatabaseType == Constants.DBSystemName.PostgreSQL)
                {
                    txtPostgreServer.Text = profile.ServerHostName;
                    txtPostgrePort.Text = profile.Port.ToString();
                    txtPostgreUser.Text = profile.ServerAdminUser;
                    txtPostgrePassword.Text = profile.ServerAdminUserPwd;
                    if (!profile.DemoOnly)
                    {
                        LoadAllPostgreSQLDatabaseName();
                        // The list values carry a prefix before the database name, so the saved
                        // name is matched by suffix. For a saved name "sales", an item whose value
                        // is "abc.sales" is selected. If nothing matches, or the data source is
                        // not a List of Model.Item, the plain saved name is used instead.
                        cbbPostgreSQLDatabase.SelectedValue = (cbbPostgreSQLDatabase.DataSource as System.Collections.Generic.List<Model.Item>)?.Select(i => i.Value).FirstOrDefault(v => v.EndsWith("." + profile.DatabaseName)) ?? profile.DatabaseName;
                    }
                    CheckPostgreSQLConnection(true);
                    cbPostgreSQLDemoOnly.Checked = profile.DemoOnly;
                    txtPostgreControlFolder.Text = profile.LocationEQQControlFolder;
                    txtPostgreEQQLoginPass.Text = profile.EQQLoginPwd;
                    txtPostgreEQQLoginConfirmPass.Text = profile.EQQLoginPwd;
                }
                
                txtSiteName.Text = profile.SiteName;
                // The IIS part runs only when a site with the saved name still exists. Otherwise
                // the bindings grid and SSL fields keep their previous values.
                using (var sm = new Microsoft.Web.Administration.ServerManager())
                {
                    var site = sm.Sites[profile.SiteName];
                    if (site != null)
                    {
                        // Applications[0] is taken as the site's root application. The website
                        // folder shown is the parent of its root physical path, e.g. C:\web\App
                        // gives C:\web.
                        var rootVR = site.Applications[0].VirtualDirectories["/"];
                        var parentDir = System.IO.Directory.GetParent(rootVR.PhysicalPath); 
                        txtPathWebSiteFolder.Text = parentDir.FullName;
                        cbApplicationPool.SelectedValue = site.Applications[0].ApplicationPoolName;

                        // A new list replaces any previous bindings, so loading a second profile
                        // does not mix bindings.
                        siteBindings = new BindingList<Model.SiteBinding>();
                        foreach (Microsoft.Web.Administration.Binding bind in site.Bindings)
                        {
                            // Each binding has its own try, so one unreadable binding or
                            // certificate is logged and left out while the rest still load.
                            try
                            {
                                var siteBind = new Model.SiteBinding()
                                {
                                    BindingIPAddress = bind.EndPoint.Address.ToString() == "0.0.0.0" ? "*" : bind.EndPoint.Address.ToString(),
                                    BindingPort = bind.EndPoint.Port,
                                    BindingType = bind.Protocol,
                                    BindingHostName = bind.Host
                                };
                                // Only https bindings with a certificate store get a certificate
                                // lookup. Other bindings are added with no certificate.
                                if (siteBind.BindingType == "https" && !string.IsNullOrEmpty(bind.CertificateStoreName))
                                {
                                    var store = new System.Security.Cryptography.X509Certificates.X509Store(bind.CertificateStoreName, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                                    store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                                    var hash = new System.Text.StringBuilder();
                                    // The hash bytes become the thumbprint as two uppercase hex
                                    // digits per byte, e.g. bytes 0x0A, 0xFF give "0AFF". Find is
                                    // called with validOnly false, so matching certificates are
                                    // returned whether or not they validate.
                                    for (int i = 0; i < bind.CertificateHash.Length; i++)
                                    {
                                        hash.AppendFormat("{0:X2}", bind.CertificateHash[i]);
                                    }
                                    var certs = store.Certificates.Find(System.Security.Cryptography.X509Certificates.X509FindType.FindByThumbprint, hash.ToString(), false);
                                    if (certs.Count > 0)
                                    {
                                        // The display name is the friendly name if set. Otherwise
                                        // it is the issuer name, with "CN=" removed only when the
                                        // name starts with it: "CN=MyCA" becomes "MyCA", while
                                        // "O=X, CN=Y" stays whole.
                                        var cert = new Model.Certificate()
                                        {
                                            Name = string.IsNullOrEmpty(certs[0].FriendlyName) ? (certs[0].IssuerName.Name.IndexOf("CN=") == 0 ? certs[0].IssuerName.Name.Substring(3) : certs[0].IssuerName.Name) : certs[0].FriendlyName,
                                            Value = certs[0]
                                        };
                                        siteBind.BindingSSLCertificate = cert;
                                    }
                                }
                                siteBindings.Add(siteBind);
                            }
                            catch (Exception ex)
                            {
                                UpdateLogs(new Model.Log(ex.Message, Model.LogType.Error, ex.StackTrace));
                            }
                        }
                        LoadBindingList();
                        // The access section is read for this site's path so its sslFlags
                        // attribute can be mapped to the two SSL fields.
                        var prop = sm.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", profile.SiteName);
                        var sslFlag = prop.Attributes["sslFlags"];
                        if (sslFlag == null)
                        {
                            SSLRequire = false;
                            ClientSSLFlag = string.Empty;
                        }
                        else
                        {
                            var v = 0;
                            // Only the exact values 8, 40 and 104 set SSLRequire. 40 also selects
                            // "SslNegotiateCert" and 104 also selects "SslRequireCert". Any other
                            // integer, e.g. 0, or a value that fails to parse clears both fields.
                            if (int.TryParse(sslFlag.Value.ToString(), out v))
                            {
                                switch (v)
                                {
                                    case 8:
                                        SSLRequire = true;
                                        ClientSSLFlag = string.Empty;
                                        break;
                                    case 40:
                                        SSLRequire = true;
                                        ClientSSLFlag = "SslNegotiateCert";
                                        break;
                                    case 104:
                                        SSLRequire = true;
                                        ClientSSLFlag = "SslRequireCert";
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
                // The tab switches to EQQ configuration only when every step above finished
                // without an exception.
                tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
            }
            catch (Exception ex)
            {
                // The log keeps a fixed message with the stack trace, while the dialog shows the
                // exception's own message.
                UpdateLogs(new Model.Log("Loading installed profile failed.", Model.LogType.Error, ex.StackTrace));
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
            }
        }

        /// <summary>
        /// Order matters: the database step runs first and can throw OperationCanceledException
        /// when the user declines to continue after a failed connection. That skips the IIS and
        /// folder removal below. The final log line and the optional Close run whether the
        /// uninstall succeeded, failed or was cancelled.
        /// </summary>
        public void UninstallAppOnProfile(Model.InstalledProfile profile, bool closeWhenDone = true)
        {
            UpdateLogs(new Model.Log("Unistalling..."));
            try
            {
                if (profile.SystemDatabaseType == Constants.DBSystemName.MSSQL)
                {
                    UninstallEQQSQLServer(profile);
                }
                else if (profile.SystemDatabaseType == Constants.DBSystemName.MySQL)
                {
                    UninstallEQQMySQL(profile);
                }
                else if (profile.SystemDatabaseType == Constants.DBSystemName.PostgreSQL)
                {
                    UninstallEQQPostgreSQL(profile);
                }

                using (var sm = new Microsoft.Web.Administration.ServerManager())
                {
                    var site = sm.Sites[profile.SiteName];
                    if (site != null)
                    {
                        UpdateLogs(new Model.Log("Removing website from IIS..."));
                        // The root virtual directory is read before the site is removed, so its
                        // physical path is still available for the folder deletion afterwards.
                        var rootVR = site.Applications[0].VirtualDirectories["/"];
                        var remWeb = _common.RemoveWebsite(profile.SiteName, true);
                        // When RemoveWebsite reports that the application pool was also removed,
                        // SetApplicationPool is called with "None".
                        if (remWeb == Model.WebsiteRemovalResult.AppPoolRemoved)
                        {
                            SetApplicationPool("None");
                        }
                        UpdateLogs(new Model.Log("Done removing website from IIS."));
                        if (System.IO.Directory.Exists(rootVR.PhysicalPath))
                        {
                            UpdateLogs(new Model.Log("Deleting web folder..."));
                            try
                            {
                                // Helper.CheckAndKill is given this library's path inside bin
                                // before the recursive delete.
                                Helper.CheckAndKill(System.IO.Path.Combine(rootVR.PhysicalPath, "bin", "rlmez1203.dll"));
                                System.IO.Directory.Delete(rootVR.PhysicalPath, true);
                            }
                            catch (Exception dex)
                            {
                                UpdateLogs(new Model.Log(dex.Message, Model.LogType.Error, dex.StackTrace));
                                Helper.ShowMessage(string.Format(Properties.Resources.I029_EQQFormUninstallRemoveFilesFailed, rootVR.PhysicalPath),
                                    Properties.Resources.Title_Common,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information,
                                    this);
                            }
                            UpdateLogs(new Model.Log("Done deleting web folder."));
                        }
                    }
                }

                var controlPath = System.IO.Path.Combine(profile.LocationEQQControlFolder, "EQQControl");
                if (System.IO.Directory.Exists(controlPath))
                {
                    var canDelete = false;
                    // With more than one installed profile the user is asked before the shared
                    // EQQControl folder is deleted. With one or none it is deleted without asking.
                    // For example, a count of 2 prompts, while a count of 1 deletes directly.
                    if (installedProfiles.Count > 1)
                    {
                        if (Helper.ShowMessage(string.Format(Properties.Resources.I030_EQQFormUninstallRemoveEQQControlFolder, controlPath),
                            "Uninstall EQQ Application",
                            MessageBoxButtons.YesNo,
                            MessageBoxIcon.Warning,
                            this) == DialogResult.Yes)
                        {
                            canDelete = true;
                        }
                    }
                    else
                    {
                        canDelete = true;
                    }
                    if (canDelete)
                    {
                        UpdateLogs(new Model.Log("Deleting EQQControl folder..."));
                        try
                        {
                            System.IO.Directory.Delete(controlPath, true);
                        }
                        catch (Exception cex)
                        {
                            UpdateLogs(new Model.Log(cex.Message, Model.LogType.Error, cex.StackTrace));
                            Helper.ShowMessage(string.Format(Properties.Resources.I031_EQQFormUninstallRemoveEQQControlFolderFailed, controlPath),
                                Properties.Resources.Title_Common,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information,
                                this);
                        }
                        UpdateLogs(new Model.Log("Done deleting EQQControl folder."));
                    }
                }

                // This success message appears even when a folder could not be deleted or the
                // database step was skipped after a connection failure.
                Helper.ShowMessage(Properties.Resources.I008_UninstallSuccess, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this);
            }
            catch (OperationCanceledException)
            {
                UpdateLogs(new Model.Log("Uninstalling cancelled."));
            }
            catch (Exception ex)
            {
                UpdateLogs(new Model.Log("Uninstalling failed.", Model.LogType.Error, ex.StackTrace));
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
            }
            UpdateLogs(new Model.Log("Done uninstalling."));
            if (closeWhenDone)
            {
                Close();
            }
        }

        /// <summary>
        /// Uninstalling EQQ in SQLServer db
        /// </summary>
        private void UninstallEQQSQLServer(Model.InstalledProfile profile)
        {
            var isConnError = false;
            // The connection is tested against EQQDemo for demo profiles and against the saved
            // database otherwise. On failure the user chooses: No cancels the whole uninstall,
            // while Yes skips all database work but still removes the stored profile.
            if (!CheckSQLServerConnection(false, profile.ServerHostName, profile.DemoOnly ? "EQQDemo" : profile.DatabaseName, profile.ServerAdminUser, profile.ServerAdminUserPwd, false))
            {
                if (Helper.ShowMessage(Properties.Resources.I028_EQQFormUninstallConnectDBFailed,
                    Properties.Resources.Title_Common,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    this) == DialogResult.No)
                {
                    throw new OperationCanceledException();
                }
                isConnError = true;
            }
            if (!isConnError)
            {
                var serverName = profile.ServerHostName;
                var adminUser = profile.ServerAdminUser;
                var adminPass = profile.ServerAdminUserPwd;
                // The drop steps run with the admin credentials on the master database. A new data
                // access object is created on every call and stored in _da.
                var connString = Helper.GetConnectionString(serverName, "master", adminUser, adminPass);
                var scriptsFolder = _common.MakeValidUninstallScriptFolderPath(Constants.DBSystemName.MSSQL);

                _da = new DataAccess.SQLServerDataAccess(connString, this, true);
                UpdateLogs(new Model.Log("Executing SQL scripts to uninstall..."));
                _installationSQLServer.ExecuteScriptsToUninstall(_da, scriptsFolder);
                UpdateLogs(new Model.Log("Done executing SQL scripts to uninstall."));
                UpdateLogs(new Model.Log("Dropping EQQuery database..."));
                // The EQQuery database is dropped first, then the EQQDemo database and EQQLogin
                // user, then the user and certificate on the client database. The log lines follow
                // each step.
                _da.DropEQQueryDatabase();
                UpdateLogs(new Model.Log("Done dropping EQQuery database."));
                UpdateLogs(new Model.Log("Dropping database EQQDemo and EQQLogin user..."));
                _da.DropDatabaseAndEQQLoginUser();
                UpdateLogs(new Model.Log("Done dropping database EQQDemo and EQQLogin user."));
                UpdateLogs(new Model.Log("Dropping user and certificate on client database..."));
                _da.DropUserAndCertOnClientDb();
                UpdateLogs(new Model.Log("Done dropping user and certificate on client database."));
            }
            // The profile is removed even when the database steps were skipped, so it stops
            // appearing as installed.
            UpdateLogs(new Model.Log("Removing installer profile in registry..."));
            _common.RemoveProfile(profile.UniqueProfileName);
            UpdateLogs(new Model.Log("Done removing installer profile in registry."));
        }

        /// <summary>
        /// Uninstalling EQQ in MySQL db
        /// </summary>
        private void UninstallEQQMySQL(Model.InstalledProfile profile)
        {
            var isConnError = false;
            // Same connection rule as the SQL Server uninstall: EQQDemo for demo profiles, and the
            // user decides whether to cancel or to skip database work.
            if (!CheckMySQLConnection(false, profile.ServerHostName, profile.Port.ToString(), profile.DemoOnly ? "EQQDemo" : profile.DatabaseName, profile.ServerAdminUser, profile.ServerAdminUserPwd, false))
            {
                if (Helper.ShowMessage(Properties.Resources.I028_EQQFormUninstallConnectDBFailed,
                    Properties.Resources.Title_Common,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    this) == DialogResult.No)
                {
                    throw new OperationCanceledException();
                }
                isConnError = true;
            }
            if (!isConnError)
            {
                // An existing _mysqlDa is reused as is. A new one connects to the sys database
                // using the form's MySQL text boxes rather than the profile's fields.
                if (_mysqlDa == null)
                {
                    var connString = Helper.GetMySQLConnectionString(txtMySQLHostName.Text, txtMySQLPort.Text, "sys", txtMySQLUserName.Text, txtMySQLPass.Text);
                    _mysqlDa = new DataAccess.MySQLDataAccess(connString, this, true);
                }
                var scriptsFolder = _common.MakeValidUninstallScriptFolderPath(Constants.DBSystemName.MySQL);

                UpdateLogs(new Model.Log("Executing SQL scripts to uninstall..."));
                _installationMySQL.ExecuteMySQLScriptsToUninstall(_mysqlDa, scriptsFolder, profile.ServerHostName);
                UpdateLogs(new Model.Log("Done executing SQL scripts to uninstall."));
            }
            UpdateLogs(new Model.Log("Removing installer profile in registry..."));
            _common.RemoveProfile(profile.UniqueProfileName);
            UpdateLogs(new Model.Log("Done removing installer profile in registry."));
        }

        /// <summary>
        /// Uninstalling EQQ in PostgreSQL db
        /// </summary>
        private void UninstallEQQPostgreSQL(Model.InstalledProfile profile)
        {
            var isConnError = false;
            // The models are mapped before the connection test, and their postgreModel is passed
            // to the uninstall scripts.
            var models = MappingValraRiaModels();
            if (!CheckPostgreSQLConnection(false, profile.ServerHostName, profile.Port.ToString(), profile.DemoOnly ? "EQQDemo" : profile.DatabaseName, profile.ServerAdminUser, profile.ServerAdminUserPwd, false))
            {
                if (Helper.ShowMessage(Properties.Resources.I028_EQQFormUninstallConnectDBFailed,
                    Properties.Resources.Title_Common,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning,
                    this) == DialogResult.No)
                {
                    throw new OperationCanceledException();
                }
                isConnError = true;
            }
            if (!isConnError)
            {
                // Host, port and user come from the form's PostgreSQL text boxes, while the
                // password comes from the profile. The connection targets the postgres database.
                var connString = Helper.GetPostgreSQLConnectionString(txtPostgreServer.Text, txtPostgrePort.Text, "postgres", txtPostgreUser.Text, profile.ServerAdminUserPwd);
                // An existing _postgreSQLDa is kept, but the newly built connection string is
                // still passed to the script runner.
                if (_postgreSQLDa == null)
                {
                    _postgreSQLDa = new DataAccess.PostgreSQLDataAccess(connString, this, true);
                }
                var scriptsFolder = _common.MakeValidUninstallScriptFolderPath(Constants.DBSystemName.PostgreSQL);

                UpdateLogs(new Model.Log("Executing SQL scripts to uninstall..."));
                _installationPostgreSQL.ExecutePostgreSQLScriptsToUninstall(_postgreSQLDa, models.postgreModel, scriptsFolder, profile, connString);
                UpdateLogs(new Model.Log("Done executing SQL scripts to uninstall."));
            }
            UpdateLogs(new Model.Log("Removing installer profile in registry..."));
            _common.RemoveProfile(profile.UniqueProfileName);
            UpdateLogs(new Model.Log("Done removing installer profile in registry."));
        }

        private void gridBinding_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicking any cell enables Edit and Remove, since a click leaves a row to act on.
            BindingActionButtonSwitcher(true);
        }

        /// <summary>
        /// status controls both Enabled and a grey ScrollBar back colour on the Edit and Remove
        /// buttons, so disabled buttons also look disabled.
        /// </summary>
        private void BindingActionButtonSwitcher(bool status)
        {
            btnBindingEdit.Enabled = status;
            btnBindingRemove.Enabled = status;
            btnBindingEdit.BackColor = status ? System.Drawing.SystemColors.Control : System.Drawing.SystemColors.ScrollBar;
            btnBindingRemove.BackColor = status ? System.Drawing.SystemColors.Control : System.Drawing.SystemColors.ScrollBar;
        }

        private void btnBindingAdd_Click(object sender, EventArgs e)
        {
            // This form is disabled while the add form is open, and nothing in this method enables
            // it again. An already open add form is found by its Name in OpenForms and shown again
            // rather than creating a second one.
            Enabled = false;
            if (System.Windows.Forms.Application.OpenForms["frmAddBinding"] == null)
            {
                frmAddBinding frmBinding = new frmAddBinding
                {
                    Owner = this
                };
                frmBinding.Show();
            }
            else
            {
                var openFrm = System.Windows.Forms.Application.OpenForms["frmAddBinding"] as frmAddBinding;
                openFrm.Show();
            }
        }

        public void SetFocusBack(string buttonId)
        {
            var btns = this.Controls.Find(buttonId, true);
            // The search includes nested controls by Name, and the first match must be a
            // MetroButton for the focus call to work.
            if (btns != null && btns.Length > 0)
            {
                (btns[0] as MetroFramework.Controls.MetroButton).Focus();
            }
        }

        public void LoadBindingList()
        {
            gridBinding.AutoGenerateColumns = false;
            // Clearing DataSource before assigning siteBindings makes the grid rebind even when
            // the same list instance is assigned again. With AutoGenerateColumns off, only the
            // grid's predefined columns are shown.
            gridBinding.DataSource = null;
            gridBinding.DataSource = siteBindings;
            // Edit and Remove are enabled only while a row is selected.
            BindingActionButtonSwitcher(gridBinding.SelectedRows.Count > 0);
        }

        private void btnBindingEdit_Click(object sender, EventArgs e)
        {
            if (gridBinding.SelectedRows.Count > 0)
            {
                Enabled = false;
                // The first selected row's index is passed to a new edit form. An already open
                // edit form is shown again unchanged and does not receive this index.
                var rowIndex = gridBinding.SelectedRows[0].Index;
                if (System.Windows.Forms.Application.OpenForms["frmEditBinding"] == null)
                {
                    frmEditBinding frmEditBinding = new frmEditBinding(rowIndex)
                    {
                        Owner = this
                    };
                    frmEditBinding.Show();
                }
                else
                {
                    var openFrm = System.Windows.Forms.Application.OpenForms["frmEditBinding"] as frmEditBinding;
                    openFrm.Show();
                }
            }
        }

        private void btnBindingRemove_Click(object sender, EventArgs e)
        {
            if (gridBinding.SelectedRows.Count > 0)
            {
                if (Helper.ShowMessage(Properties.Resources.I031_EQQFormUninstallRemoveBinding,
                   "Remove Binding Item",
                   MessageBoxButtons.YesNo,
                   MessageBoxIcon.Warning,
                   this) == DialogResult.Yes)
                {
                    try
                    {
                        // siteBindings is a BindingList, so removing the bound item also takes its
                        // row out of the grid. The finally block then updates the buttons for
                        // whatever selection remains.
                        siteBindings.Remove((Model.SiteBinding)gridBinding.SelectedRows[0].DataBoundItem);
                    }
                    catch (Exception ex)
                    {
                        UpdateLogs(new Model.Log("Remove binding item failed.", Model.LogType.Error, ex.StackTrace));
                        Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                    }
                    finally
                    {
                        BindingActionButtonSwitcher(gridBinding.SelectedRows.Count > 0);
                    }
                }
            }
        }

        private void btnSSLSetting_Click(object sender, EventArgs e)
        {
            // The SSL settings form opens only when at least one binding is https. Otherwise an
            // error message is shown and this form stays enabled.
            if (siteBindings.Where(s => s.BindingType == "https").FirstOrDefault() != null)
            {
                Enabled = false;
                if (System.Windows.Forms.Application.OpenForms["frmSSLSettings"] == null)
                {
                    frmSSLSettings frmSSL = new frmSSLSettings
                    {
                        Owner = this
                    };
                    frmSSL.Show();
                }
                else
                {
                    var openFrm = System.Windows.Forms.Application.OpenForms["frmSSLSettings"] as frmSSLSettings;
                    openFrm.Show();
                }

            }
            else
            {
                Helper.ShowMessage(Properties.Resources.I038_SSLSettingError,
                    Properties.Resources.Title_Common,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    this);
            }
        }

        private void cbSeparateDbServer_CheckedChanged(object sender, EventArgs e)
        {
            // A separate database server turns on the location box and forces the script option,
            // and the standard-backup option is disabled. Unchecking turns the location box off
            // and selects and re-enables standard backup.
            if (cbSeparateDbServer.Checked)
            {
                txtSeparateDbLocation.Enabled = true;
                rbUseScript.Checked = true;
                rbUseStdBkp.Enabled = false;
            }
            else
            {
                txtSeparateDbLocation.Enabled = false;
                rbUseStdBkp.Checked = true;
                rbUseStdBkp.Enabled = true;
            }
        }
        private void btnEyePasswordServer_Click(object sender, EventArgs e)
        {
            // cbShowPasswordServer works as a hidden state flag: checked means the password is
            // currently masked. Each click flips the mask, the flag and the eye icon together. A
            // PasswordChar of '\0' shows plain text.
            if (cbShowPasswordServer.Checked)
            {
                txtPasswordSQLServerAdmin.PasswordChar = '\0';
                cbShowPasswordServer.Checked = false;
                btnEyePasswordServer.BackgroundImage = Properties.Resources.eyepasson;
            }
            else
            {
                txtPasswordSQLServerAdmin.PasswordChar = '*';
                cbShowPasswordServer.Checked = true;
                btnEyePasswordServer.BackgroundImage = Properties.Resources.eyepassoff;
            }
        }
        private void btnMySQLEyePassServer_Click(object sender, EventArgs e)
        {
            // Same toggle as the SQL Server eye button, using cbShowPasswordMysqlServer as the
            // masked flag for txtMySQLPass.
            if (cbShowPasswordMysqlServer.Checked)
            {
                txtMySQLPass.PasswordChar = '\0';
                cbShowPasswordMysqlServer.Checked = false;
                btnMySQLEyePassServer.BackgroundImage = Properties.Resources.eyepasson;
            }
            else
            {
                txtMySQLPass.PasswordChar = '*';
                cbShowPasswordMysqlServer.Checked = true;
                btnMySQLEyePassServer.BackgroundImage = Properties.Resources.eyepassoff;
            }
        }
        private void btnPostgreSQLEyePassServer_Click(object sender, EventArgs e)
        {
            // Same toggle again, using cbShowPasswordPostgreSQLServer as the masked flag for
            // txtPostgrePassword.
            if (cbShowPasswordPostgreSQLServer.Checked)
            {
                txtPostgrePassword.PasswordChar = '\0';
                cbShowPasswordPostgreSQLServer.Checked = false;
                btnPostgreSQLEyePassServer.BackgroundImage = Properties.Resources.eyepasson;
            }
            else
            {
                txtPostgrePassword.PasswordChar = '*';
                cbShowPasswordPostgreSQLServer.Checked = true;
                btnPostgreSQLEyePassServer.BackgroundImage = Properties.Resources.eyepassoff;
            }
        }
    }
}
