/*
 * Installs a web application into local IIS and sets which database system choices the user can
 * change, working in either fresh-install or upgrade mode. The constructors check that IIS can be
 * reached through ServerManager and then fill the application pool list. In upgrade mode they also
 * lock the site fields and the database options that don't match the first installed profile.
 * DeployWebsite reads _siteName, _pathPackage and _applicationPool, which GetWebsiteFormValues
 * copies from the controls, so that call has to come first. DeployWebsite may remove a site with
 * the same name; BindingSite then creates or reuses the pool, clears the site's bindings and adds
 * each entry in siteBindings again. When the form closes it saves the logs, may open the first
 * binding's URL and exits the application.
 */
using ValraRia.Constants;
using ValraRia.DataAccess;
using ValraRia.Model;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Threading;

namespace ValraRia
{
    public partial class frmValraRia : MetroFramework.Forms.MetroForm
    {
        private bool _showLogs;
        private SQLServerDataAccess _da;
        private MySQLDataAccess _mysqlDa;
        private bool _isEQQDemoInstalledOK;
        private string _latestInstalledVersion;
        /// <summary>
        /// The constructor handles only 0 and 1; any other value leaves the database radio buttons
        /// as the designer set them.
        /// </summary>
        private int _installMode; // 0-Fresh install, 1 - Upgrade
        /// <summary>
        /// BindingSite resets this at its start and sets it when any single binding throws;
        /// DeployWebsite reads it right after BindingSite to decide its own result.
        /// </summary>
        private bool _bindingFailed;

        private System.ComponentModel.IContainer components;
        private MetroFramework.Controls.MetroTabControl tabEQQ;
        private MetroFramework.Controls.MetroTabPage tabPageDatabase;
        private MetroFramework.Controls.MetroTextBox txtSQLServer;
        private MetroFramework.Controls.MetroLabel lblSQLServer;
        private MetroFramework.Controls.MetroTabPage tabPageWebsite;
        private MetroFramework.Controls.MetroButton btnNext;
        private MetroFramework.Controls.MetroButton btnBrowseEQQControl;
        private MetroFramework.Controls.MetroComboBox cbDatabaseName;
        private MetroFramework.Controls.MetroCheckBox cbDemo;
        private MetroFramework.Controls.MetroTextBox txtEQQControlFolder;
        private MetroFramework.Controls.MetroLabel lblLocationEQQControl;
        private MetroFramework.Controls.MetroTextBox txtRepasswordEQQLogin;
        private MetroFramework.Controls.MetroLabel lblRepasswordEQQLogin;
        private MetroFramework.Controls.MetroTextBox txtPasswordEQQLogin;
        private MetroFramework.Controls.MetroLabel lblPasswordEQQLogin;
        private MetroFramework.Controls.MetroLabel lblDatabaseName;
        private MetroFramework.Controls.MetroTextBox txtPasswordSQLServerAdmin;
        private MetroFramework.Controls.MetroLabel lblPasswordSQLServerAdmin;
        private MetroFramework.Controls.MetroTextBox txtSQLServerAdmin;
        private MetroFramework.Controls.MetroLabel lblSQLServerAdmin;
        private MetroFramework.Controls.MetroButton btnShowHideLog;
        private MetroFramework.Controls.MetroTextBox txtLogs;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private MetroFramework.Controls.MetroButton btnBrowseWebsiteFolder;
        private MetroFramework.Controls.MetroTextBox txtPathWebSiteFolder;
        private MetroFramework.Controls.MetroLabel lblLocationForWebFolder;
        private MetroFramework.Controls.MetroLabel lblApplicationPool;
        private MetroFramework.Controls.MetroComboBox cbApplicationPool;
        private MetroFramework.Controls.MetroTextBox txtSiteName;
        private MetroFramework.Controls.MetroLabel lblSiteName;
        private MetroFramework.Controls.MetroButton btnInstall;
        private MetroFramework.Controls.MetroTabControl tabControlBinding;
        private MetroFramework.Controls.MetroTabPage tabPageBinding;
        private MetroFramework.Controls.MetroTabControl tabControlContentDirectory;
        private MetroFramework.Controls.MetroTabPage tabPageContentDirectory;
        private MetroFramework.Controls.MetroGrid gridBinding;
        private MetroFramework.Controls.MetroButton btnBindingRemove;
        private MetroFramework.Controls.MetroButton btnBindingEdit;
        private MetroFramework.Controls.MetroButton btnBindingAdd;
        private System.Windows.Forms.DataGridViewTextBoxColumn BindingType;
        private System.Windows.Forms.DataGridViewTextBoxColumn BindingHostName;
        private System.Windows.Forms.DataGridViewTextBoxColumn BindingPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn BindingIPAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn BindingSSLCertificate;
        private MetroFramework.Controls.MetroCheckBox cbShowPassword;
        private System.Windows.Forms.ToolTip toolTipOrigin;
        private MetroFramework.Controls.MetroButton btnPasswordHelp;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label label1;
        private MetroFramework.Controls.MetroButton btnSSLSetting;
        private MetroFramework.Controls.MetroLabel metroLabel2;
        private MetroFramework.Controls.MetroLabel metroLabel1;
        private MetroFramework.Controls.MetroPanel metroPanel2;
        private MetroFramework.Controls.MetroRadioButton rbUseScript;
        private MetroFramework.Controls.MetroRadioButton rbUseStdBkp;
        private MetroFramework.Controls.MetroButton btnAdminHelp;
        private MetroFramework.Controls.MetroButton btnServerHelp;
        private MetroFramework.Controls.MetroButton btnContentDirHelp;
        private MetroFramework.Controls.MetroButton btnReloadAppPool;
        private MetroFramework.Controls.MetroButton btnEyePassword;
        private MetroFramework.Controls.MetroButton btnSiteNameHelp;
        private MetroFramework.Controls.MetroButton metroButton1;
        private MetroFramework.Controls.MetroLabel metroLabel3;
        private MetroFramework.Controls.MetroRadioButton rbOracle;
        private MetroFramework.Controls.MetroRadioButton rbMySQL;
        private MetroFramework.Controls.MetroRadioButton rbSQLServer;
        private MetroFramework.Drawing.Html.HtmlPanel pnlSQLServer;
        private MetroFramework.Controls.MetroPanel metroPanel3;
        private MetroFramework.Drawing.Html.HtmlPanel pnlMySQL;
        private MetroFramework.Controls.MetroLabel metroLabel9;
        private MetroFramework.Controls.MetroPanel metroPanel4;
        private MetroFramework.Controls.MetroRadioButton rbMySQLUpgradeMode;
        private MetroFramework.Controls.MetroRadioButton rbMySQLNewMode;
        private MetroFramework.Controls.MetroTextBox txtMySQLPort;
        private MetroFramework.Controls.MetroButton metroButton2;
        private MetroFramework.Controls.MetroLabel metroLabel8;
        private MetroFramework.Controls.MetroButton metroButton3;
        private MetroFramework.Controls.MetroTextBox txtMySQLHostName;
        private MetroFramework.Controls.MetroCheckBox cbMySQLShowPass;
        private MetroFramework.Controls.MetroLabel metroLabel7;
        private MetroFramework.Controls.MetroButton btnMySQLControlFolder;
        private MetroFramework.Controls.MetroTextBox txtMySQLUserName;
        private MetroFramework.Controls.MetroComboBox cbbMySQLDatabase;
        private MetroFramework.Controls.MetroLabel metroLabel6;
        private MetroFramework.Controls.MetroCheckBox cbMySQLDemoOnly;
        private MetroFramework.Controls.MetroTextBox txtMySQLPass;
        private MetroFramework.Controls.MetroTextBox txtMySQLControlFolder;
        private MetroFramework.Controls.MetroLabel metroLabel5;
        private MetroFramework.Controls.MetroLabel metroLabel4;
        private MetroFramework.Controls.MetroPanel metroPanel1;
        private MetroFramework.Controls.MetroRadioButton rbSQLServerUpgrade;
        private MetroFramework.Controls.MetroRadioButton rbSQLServerNew;
        private MetroFramework.Controls.MetroButton btnMySQLEyePass;
        private MetroFramework.Controls.MetroLabel metroLabel11;
        private MetroFramework.Controls.MetroTextBox txtMySQLEQQLoginPass;
        private MetroFramework.Controls.MetroLabel metroLabel12;
        private MetroFramework.Controls.MetroTextBox txtMySQLEQQLoginConfirmPass;
        private MetroFramework.Controls.MetroButton metroButton5;
        private MetroFramework.Controls.MetroLabel metroLabel10;
        private MetroFramework.Controls.MetroCheckBox cbSeparateDbServer;
        private MetroFramework.Controls.MetroTextBox txtSeparateDbLocation;
        
        #region "Website form initial values"
        /// <summary>
        /// GetWebsiteFormValues fills these, and the website methods read these fields rather than
        /// the controls, so they hold the form's values as of the last capture.
        /// </summary>
        private string _pathPackage { get; set; }
        private string _siteName { get; set; }
        private string _applicationPool { get; set; }
        /// <summary>
        /// SetApplicationPool sets this to the pool named DefaultAppPool, or else to the first
        /// pool. It is not cleared before a rescan, so when no pool has that name a later call
        /// keeps the earlier object.
        /// </summary>
        private ApplicationPool _defaultApplicationPool { get; set; }
        #endregion

        List<Log> _logs = new List<Log>();
        string _sqlServerVersion = string.Empty;
        string _mySqlVersion = string.Empty;
        /// <summary>
        /// In upgrade mode the first entry of installedProfilesList decides which database system
        /// stays selectable, so the list needs at least one profile when installMode is 1; indexing
        /// [0] on an empty list throws.
        /// </summary>
        public frmValraRia(BindingList<InstalledProfile> installedProfilesList, int installMode=0)
        {
            InitializeComponent();
            installedProfiles = installedProfilesList;
            _installMode = installMode;
            // Only the radio group for the installed profile's database system stays enabled.
            // Within that group only the upgrade option is left usable and checked.
            if (_installMode == 1) //upgrade mode, will make use of existing IIS/ App Pool
            {
                txtSiteName.Enabled = false;
                txtPathWebSiteFolder.Enabled = false;
                btnBrowseWebsiteFolder.Enabled = false;
                btnBrowseWebsiteFolder.BackColor = SystemColors.ScrollBar;
                if (installedProfiles[0].SystemDatabaseType == DBSystemName.SQLServer)
                {
                    rbMySQL.Enabled = false;
                    rbOracle.Enabled = false;
                    rbSQLServerUpgrade.Checked = true;
                    rbSQLServerNew.Checked = false;
                    rbSQLServerNew.Enabled = false;
                }
                else if (installedProfiles[0].SystemDatabaseType == DBSystemName.MySQL)
                {
                    rbSQLServer.Enabled = false;
                    rbOracle.Enabled = false;
                    rbMySQLUpgradeMode.Checked = true;
                    rbMySQLNewMode.Checked = false;
                    rbMySQLNewMode.Enabled = false;
                }
                else if (installedProfiles[0].SystemDatabaseType == DBSystemName.Oracle)
                {
                    rbSQLServer.Enabled = false;
                    rbMySQL.Enabled = false;
                }
            }
            else if (_installMode == 0) //Fresh install
            {
                // Only the system radio that is checked at this point has its pair forced to the
                // new option. If neither SQL Server nor MySQL is checked, both pairs keep their
                // designer state.
                if (rbSQLServer.Checked)
                {
                    rbSQLServerUpgrade.Checked = false;
                    rbSQLServerUpgrade.Enabled = false;
                    rbSQLServerNew.Checked = true;
                    rbSQLServerNew.Enabled = true;
                }
                else if (rbMySQL.Checked)
                {
                    rbMySQLUpgradeMode.Checked = false;
                    rbMySQLUpgradeMode.Enabled = false;
                    rbMySQLNewMode.Checked = true;
                    rbMySQLNewMode.Enabled = true;
                }
            }
            tabEQQ.SelectedIndex = 0;
            txtLogs.AppendText("\r\nInitializing...");
            statusStrip.Font = new MetroFramework.Fonts.FontResolver().ResolveFont("Segoe UI", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            // IIS has to be reachable before LoadWebsiteForm, because filling the pool list opens
            // ServerManager. On failure the application is told to exit and the constructor
            // returns without loading the pool list.
            if (!CheckIIS())
            {
                Helper.ShowMessage("Something is wrong with IIS. Make sure IIS is installed on the machine.", Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                System.Windows.Forms.Application.Exit();
                return;
            }
            LoadWebsiteForm();

            txtLogs.AppendText("\r\nDone.");
        }

        /// <summary>
        /// Runs the same start-up as the other constructor but skips the install-mode setup.
        /// _installMode therefore keeps its default of 0, and installedProfiles is not assigned
        /// here.
        /// </summary>
        public frmValraRia()
        {
            InitializeComponent();
            tabEQQ.SelectedIndex = 0;
            txtLogs.AppendText("\r\nInitializing...");
            statusStrip.Font = new MetroFramework.Fonts.FontResolver().ResolveFont("Segoe UI", 12f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            if (!CheckIIS())
            {
                Helper.ShowMessage("Something is wrong with IIS. Make sure IIS is installed on the machine.", Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                System.Windows.Forms.Application.Exit();
                return;
            }
            LoadWebsiteForm();

            txtLogs.AppendText("\r\nDone.");
        }

        private void frmValraRia_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Looks for a form registered as frmStartupForm among the open forms and closes it if one
        /// is there.
        /// </summary>
        private void Installation_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (System.Windows.Forms.Application.OpenForms["frmStartupForm"] != null)
            {
                frmStartupForm frmStartup = (System.Windows.Forms.Application.OpenForms["frmStartupForm"] as frmStartupForm);
                frmStartup.Close();
            }
        }
        #region "Common Methods"
        /// <summary>
        /// Lets callers select a tab by index; the index goes straight to the tab control with no
        /// range check.
        /// </summary>
        public void InitTabPage(int index)
        {
            tabEQQ.SelectedIndex = index;
        }
        /// <summary>
        /// Logs are saved first, then the site URL may be opened, then the whole application exits,
        /// so closing this form ends the program even if other forms are open.
        /// </summary>
        private void frmValraRia_FormClosed(object sender, FormClosedEventArgs e)
        {
            SaveLogsToFile();

            OpenURLOnBrowser();
            System.Windows.Forms.Application.Exit();
        }
        #endregion

        #region "Website"
        /// <summary>
        /// Fills the pool list with None selected; BindingSite later reads None as a request to
        /// create a pool named after the site.
        /// </summary>
        private void LoadWebsiteForm()
        {
            SetApplicationPool("None");
        }
        /// <summary>
        /// Reading ApplicationPools serves as a probe of the IIS configuration; the collection
        /// itself is thrown away. Any exception is logged as serialized JSON and reported as false.
        /// </summary>
        private Boolean CheckIIS()
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    var appPools = serverManager.ApplicationPools;
                }
                return true;
            }
            catch (Exception ex)
            {
                UpdateLogs(new Log("CheckIIS() Error", LogType.Error, JsonConvert.SerializeObject(ex)), false);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the pool list from the current IIS pools. Names are sorted with culture-aware
        /// string comparison, and a None entry goes on top. Example: pools B, DefaultAppPool and A
        /// give None, A, B, DefaultAppPool. selectedValue is applied last and selects an entry only
        /// when it equals a pool name or None.
        /// </summary>
        private void SetApplicationPool(string selectedValue = "None")
        {
            List<Item> Poollist = new List<Item>();
            using (ServerManager serverManager = new ServerManager())
            {
                ApplicationPoolCollection appPools = serverManager.ApplicationPools;
                foreach (ApplicationPool ap in appPools)
                {
                    Poollist.Add(new Item { Name = ap.Name, Value = ap.Name });
                    if (ap.Name == "DefaultAppPool")
                    {
                        _defaultApplicationPool = ap;
                    }
                }
                // With no pools at all, appPools[0] throws, and the exception leaves this method.
                if (_defaultApplicationPool == null)
                {
                    _defaultApplicationPool = appPools[0];
                }
            }
            Poollist.Sort(delegate (Item x, Item y)
            {
                return x.Name.CompareTo(y.Name);
            });
            // None is inserted after sorting, so it stays first whatever the pool names are.
            Poollist.Insert(0, new Item { Name = "None", Value = "None" });

            cbApplicationPool.DataSource = Poollist;
            cbApplicationPool.DisplayMember = "Name";
            cbApplicationPool.ValueMember = "Value";
            cbApplicationPool.SelectedValue = selectedValue;
        }

        /// <summary>
        /// Example: 4.0 gives true, 3.5 gives false.
        /// </summary>
        private bool IsAtLeastFWVersionFourInstalled(double highestVersion)
        {
            if (highestVersion < 4d)
                return false;
            else
                return true;
        }

        private double GetHighestFWVersion()
        {
            RegistryKey installedDotNetVersions = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
            string[] VersionKeyName = installedDotNetVersions.GetSubKeyNames();
            double highestVersionOfFramework = Convert.ToDouble(VersionKeyName[(VersionKeyName.Length - 1)].Remove(0, 1), System.Globalization.CultureInfo.InvariantCulture);
            Convert.ToInt32(installedDotNetVersions.OpenSubKey(VersionKeyName[(VersionKeyName.Length - 1)]).GetValue("SP", 0));

            return highestVersionOfFramework;
        }

        /// <summary>
        /// Throws before touching IIS when the framework check fails, and callers get that
        /// exception. A new pool gets ManagedRuntimeVersion "v" plus the version to one decimal (4
        /// gives v4.0) and has 32-bit apps turned on. An existing pool of the same name is kept and
        /// only has 32-bit turned on. The pool list is then refreshed with this pool selected, and
        /// the name is returned unchanged.
        /// </summary>
        private string RegisterNewApplicationPool(string applicationPoolName)
        {

            double highestVersionOfFramework = GetHighestFWVersion();
            if (!IsAtLeastFWVersionFourInstalled(highestVersionOfFramework))
                throw new Exception(Properties.Resources.I025_EQQFormMissDotNetVersion);

            using (ServerManager serverManager = new ServerManager())
            {
                if (!CheckApplicationPoolExist(applicationPoolName))
                {
                    ApplicationPool ap = serverManager.ApplicationPools.Add(applicationPoolName);
                    ap.ManagedRuntimeVersion = "v" + highestVersionOfFramework.ToString("0.0");
                    ap.Enable32BitAppOnWin64 = true;
                    serverManager.CommitChanges();
                }
                else
                {
                    //make sure the existing app pool is enabled for 32 bit
                    Enable32BitAppForExistingPool(applicationPoolName);
                }
            }
            SetApplicationPool(applicationPoolName);
            return applicationPoolName;
        }

        /// <summary>
        /// Matches pool names exactly and case-sensitively; if no pool matches, CommitChanges still
        /// runs with nothing changed.
        /// </summary>
        private void Enable32BitAppForExistingPool(string poolName)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                ApplicationPoolCollection appPools = serverManager.ApplicationPools;
                foreach (ApplicationPool ap in appPools)
                {
                    if (ap.Name == poolName)
                    {
                        ap.Enable32BitAppOnWin64 = true;
                    }
                }
                serverManager.CommitChanges();
            }
        }
        /// <summary>
        /// Case-sensitive linear scan; the ServerManager is disposed on both return paths by the
        /// using block.
        /// </summary>
        private bool CheckApplicationPoolExist(string applicationPoolName)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                ApplicationPoolCollection appPools = serverManager.ApplicationPools;

                foreach (ApplicationPool ap in appPools)
                {

                    if (ap.Name == applicationPoolName)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The pool comes from the list's displayed text, so a list that shows None leaves
        /// _applicationPool as "None", which BindingSite treats as create-new.
        /// </summary>
        private void GetWebsiteFormValues()
        {
            _pathPackage = Helper.FormatPath(txtPathWebSiteFolder.Text, "QuickQuery", this, true);
            _siteName = txtSiteName.Text.Trim();
            _applicationPool = cbApplicationPool.Text.Trim();
        }

        /// <summary>
        /// The store built from StoreLocation alone is the LocalMachine personal store. Friendly
        /// names are compared exactly, and the first match is returned, or null when none matches.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 FindCertificateByName(string friendlyName)
        {
            System.Security.Cryptography.X509Certificates.X509Store store =
                new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
            store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);

            System.Security.Cryptography.X509Certificates.X509Certificate2Enumerator enumerator =
                store.Certificates.GetEnumerator();

            while (enumerator.MoveNext())
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 currentCertificate = enumerator.Current;
                if (currentCertificate.FriendlyName == friendlyName)
                {
                    return currentCertificate;
                }
            }
            return null;
        }

        /// <summary>
        /// The Sites indexer gives null for an unknown name. Errors are shown in a dialog and also
        /// reported as false, so a false result covers both a missing site and a failure.
        /// </summary>
        public bool IsWebsiteExists(string strWebsiteName)
        {
            using (ServerManager iisManager = new ServerManager())
            {
                try
                {
                    if (iisManager.Sites[strWebsiteName] != null)
                        return true;
                    else
                        return false;
                }
                catch (Exception ex)
                {
                    Helper.ShowMessage(ex.Message, ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK,
                        MessageBoxIcon.Error, this, true);
                    return false;
                }
            }
        }
        /// <summary>
        /// Stops the site, removes it and commits before any pool work. The pool name is read
        /// first, from the site's application defaults, because the site object is gone after
        /// removal. Returns true when no such site exists and false only when the outer block
        /// throws; errors while removing the pool are shown but the method still returns true.
        /// </summary>
        private bool RemoveWebsite(string siteName, bool isUninstalling = false)
        {
            try
            {
                using (ServerManager serverManager = new ServerManager())
                {
                    Site existedSite = serverManager.Sites[siteName];
                    if (existedSite != null)
                    {
                        existedSite.Stop();
                        string appPoolName = existedSite.ApplicationDefaults.ApplicationPoolName;
                        serverManager.Sites.Remove(existedSite);
                        serverManager.CommitChanges();
                        if (isUninstalling) //Only do when uninstalling
                        {
                            ApplicationPool appPool = serverManager.ApplicationPools[appPoolName];
                            if (appPool != null)
                            {
                                try
                                {
                                    // Counts remaining sites that have any application on this
                                    // pool, comparing names case-insensitively. The removed site
                                    // is already out of the collection, so zero means no other
                                    // site uses the pool.
                                    int countByApplicationPool = 0;
                                    foreach (Site site in serverManager.Sites)
                                    {
                                        if (site.Applications.Where(app => app.ApplicationPoolName.ToUpper().Equals(appPoolName.ToUpper())).FirstOrDefault() != null)
                                        {
                                            countByApplicationPool++;
                                        }
                                    }
                                    if (countByApplicationPool == 0)
                                    {
                                        serverManager.ApplicationPools.Remove(appPool);
                                        serverManager.CommitChanges();
                                        // Refreshes the list so it no longer offers the deleted
                                        // pool.
                                        SetApplicationPool("None");
                                    }
                                    else
                                    {
                                        // The pool is still in use: Yes removes it anyway, and No
                                        // keeps it.
                                        var result = Helper.ShowMessage(Properties.Resources.I026_EQQFormRemoveInUsedAppPool,
                                        Properties.Resources.Title_Common + " - Removing Application Pool", MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Warning, this, true);
                                        if (result == DialogResult.Yes)
                                        {
                                            serverManager.ApplicationPools.Remove(appPool);
                                            serverManager.CommitChanges();
                                            SetApplicationPool("None");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Helper.ShowMessage(ex.Message,
                                        Properties.Resources.Title_Common + " - Removing Application Pool", MessageBoxButtons.OK, MessageBoxIcon.Warning, this, true);
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK,
                    MessageBoxIcon.Error, this, true);
                return false;
            }
            return true;
        }

        public void OpenURLOnBrowser()
        {
            try
            {
                if (frmValraRia.CanOpenURL && !frmValraRia.IsURLOpened && siteBindings.Count > 0)
                {
                    var hostName = siteBindings[0].BindingHostName;
                    if (string.IsNullOrEmpty(siteBindings[0].BindingHostName))
                    {
                        if (!string.IsNullOrEmpty(siteBindings[0].BindingIPAddress) && !siteBindings[0].BindingIPAddress.Equals("*"))
                        {
                            hostName = siteBindings[0].BindingIPAddress;
                        }
                        else
                        {
                            hostName = "localhost";
                        }
                    }
                    Process.Start(siteBindings[0].BindingType + "://" + hostName + ":" + siteBindings[0].BindingPort.ToString());
                    frmValraRia.CanOpenURL = false;
                    frmValraRia.IsURLOpened = true;
                }                
            }
            catch
            {

            }
        }

        /// <summary>
        /// Pool step: None creates a pool named after the site, and any other name is only made
        /// 32-bit capable. Next, all bindings are stripped from a site with the same name, and
        /// errors there are ignored. Then each entry in siteBindings is added using its own
        /// ServerManager. A failing binding sets _bindingFailed, is logged and shown, and the loop
        /// moves on to the next binding.
        /// </summary>
        public void BindingSite()
        {
            _bindingFailed = false;
            if (_applicationPool == "None")
            {
                // An exception from the framework check is not caught here, so it reaches the
                // caller before any binding is touched.
                _applicationPool = RegisterNewApplicationPool(_siteName);
            }
            else
            {
                Enable32BitAppForExistingPool(_applicationPool); //Make sure it's also enabled for 32bit, eg, MySQL Connector may need this.
            }

            // Used only for https bindings, to tell whether the host name is one of this machine's
            // addresses.
            List<string> localIPAddressList = Helper.GetLocalIPAddress();
            using (ServerManager serverManager = new ServerManager())
            {
                try
                {
                    Site existingSite = serverManager.Sites.Where(s => s.Name.Equals(_siteName)).FirstOrDefault();
                    if (existingSite != null)
                    {
                        // Removes index 0 until the site has no bindings, commits, then restarts
                        // the site so it runs without the old bindings.
                        while (existingSite.Bindings.Count > 0)
                        {
                            existingSite.Bindings.RemoveAt(0);
                        }
                        serverManager.CommitChanges();
                        existingSite.Stop();
                        existingSite.Start();
                    }
                }
                catch { }
            }
            foreach (SiteBinding bindingItem in siteBindings)
            {
                try
                {
                    // An https binding without a certificate skips the block below and falls
                    // through to the error message, with no plain binding added. With a
                    // certificate, the certificate goes into the LocalMachine personal store first
                    // and the binding refers to it by hash.
                    if (bindingItem.BindingType == "https")
                    {
                        if (bindingItem.BindingSSLCertificate != null)
                        {
                            using (ServerManager serverManager = new ServerManager())
                            {
                                System.Security.Cryptography.X509Certificates.X509Store store = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
                                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
                                store.Add(bindingItem.BindingSSLCertificate.Value);
                                var bindingInfoLocal = "";
                                string bindingInfo;
                                // An empty host, a local IP or localhost gives no host header.
                                // Only a host equal to Environment.MachineName, compared
                                // case-insensitively, is kept, and any other host also gets an
                                // empty header. Example: IP *, port 443 and host localhost give
                                // "*:443:".
                                if (string.IsNullOrEmpty(bindingItem.BindingHostName) || localIPAddressList.Contains(bindingItem.BindingHostName) || bindingItem.BindingHostName.Equals("localhost"))
                                {
                                    bindingInfo = string.Format("{0}:{1}:{2}", bindingItem.BindingIPAddress, bindingItem.BindingPort, string.Empty);
                                }
                                else if (bindingItem.BindingHostName.ToUpper().Equals(Environment.MachineName.ToUpper()))
                                {
                                    bindingInfo = string.Format("{0}:{1}:{2}", bindingItem.BindingIPAddress, bindingItem.BindingPort, bindingItem.BindingHostName);
                                }
                                else
                                {
                                    bindingInfo = string.Format("{0}:{1}:{2}", bindingItem.BindingIPAddress, bindingItem.BindingPort, string.Empty);
                                }
                                Site existingSite = serverManager.Sites.Where(s => s.Name.Equals(_siteName)).FirstOrDefault();
                                // The first binding processed creates the site together with its
                                // content path; later bindings are added to it.
                                if (existingSite == null)
                                {
                                    existingSite = serverManager.Sites.Add(_siteName, bindingInfo, _pathPackage, bindingItem.BindingSSLCertificate.Value.GetCertHash());
                                }
                                else
                                {
                                    existingSite.Bindings.Add(bindingInfo, bindingItem.BindingSSLCertificate.Value.GetCertHash(), store.Name);
                                }
                                if (!string.IsNullOrEmpty(bindingInfoLocal))
                                {
                                    existingSite.Bindings.Add(bindingInfoLocal, bindingItem.BindingSSLCertificate.Value.GetCertHash(), store.Name);
                                }
                                store.Close();

                                existingSite.ApplicationDefaults.ApplicationPoolName = _applicationPool;
                                // sslFlags for system.webServer/security/access at the site's
                                // location starts as Ssl when SSLRequire is set, else None.
                                // ClientSSLFlag is appended when SSL is required and the flag is
                                // non-empty, or when SSL isn't required and the flag isn't
                                // SslRequireCert. Example: true with SslNegotiateCert gives
                                // "Ssl,SslNegotiateCert"; false with SslRequireCert gives "None".
                                Microsoft.Web.Administration.ConfigurationSection sectionSecurityAccess = serverManager.GetApplicationHostConfiguration().GetSection("system.webServer/security/access", _siteName);
                                string sslFlags = string.Empty;
                                if (SSLRequire)
                                    sslFlags = "Ssl";
                                else
                                    sslFlags = "None";
                                if ((SSLRequire && !string.IsNullOrEmpty(ClientSSLFlag))
                                    || (!SSLRequire && !ClientSSLFlag.Equals("SslRequireCert")))
                                {
                                    sslFlags = sslFlags + "," + ClientSSLFlag;
                                }
                                sectionSecurityAccess["sslFlags"] = sslFlags;
                                serverManager.CommitChanges();
                                
                                // After the commit it pauses one second, then stops and starts the
                                // site. The continue keeps a successful https binding from
                                // reaching the certificate error below.
                                System.Threading.Thread.Sleep(1000);
                                existingSite.Stop();
                                existingSite.Start();
                                continue;
                            }
                        }
                        // Reached only for an https binding that has no certificate.
                        Helper.ShowMessage(ValraRia.Properties.Resources.E005_CertificateNotEffect,
                            ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK,
                             MessageBoxIcon.Error, this, true);
                    }
                    else
                    {
                        // Any type other than https keeps the host name as the host header.
                        // Example: IP *, port 80 and host app.local give "*:80:app.local"; an
                        // empty host gives "*:80:".
                        using (ServerManager serverManager = new ServerManager())
                        {
                            var bindingLocal = "";

                            string binding;
                            if (string.IsNullOrEmpty(bindingItem.BindingHostName))
                            {
                                binding = string.Format("{0}:{1}:{2}", bindingItem.BindingIPAddress, bindingItem.BindingPort, string.Empty);
                            }
                            else
                            {
                                binding = string.Format("{0}:{1}:{2}", bindingItem.BindingIPAddress, bindingItem.BindingPort, bindingItem.BindingHostName);
                            }
                            Site existingSite = serverManager.Sites.Where(s => s.Name.Equals(_siteName)).FirstOrDefault();
                            if (existingSite == null)
                            {
                                existingSite = serverManager.Sites.Add(_siteName, bindingItem.BindingType, binding, _pathPackage);
                            }
                            else
                            {
                                existingSite.Bindings.Add(binding, bindingItem.BindingType);
                            }
                            if (!string.IsNullOrEmpty(bindingLocal))
                            {
                                existingSite.Bindings.Add(bindingLocal, bindingItem.BindingType);
                            }

                            // The pool is set again on every binding pass, so the site always ends
                            // up on _applicationPool.
                            existingSite.ApplicationDefaults.ApplicationPoolName = _applicationPool;
                            serverManager.CommitChanges();

                            System.Threading.Thread.Sleep(1000);
                            existingSite.Stop();
                            existingSite.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _bindingFailed = true;
                    UpdateLogs(new Log("BindingSite() Error", LogType.Error, JsonConvert.SerializeObject(ex)), false);
                    Helper.ShowMessage(ex.Message, ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK,
                        MessageBoxIcon.Error, this, true);
                }
            }
        }
        /// <summary>
        /// Returns true only when the site name is set, the site may be created or reused, and
        /// BindingSite finished with no failed binding. On a fresh install an existing site needs
        /// the user's consent to be removed; declining returns false without binding. Upgrade mode
        /// skips that check and rebinds the existing site in place.
        /// </summary>
        private bool DeployWebsite(bool isUpgradeMode)
        {
            bool allowToInstall = false;

            if (!string.IsNullOrEmpty(_siteName))
            {
                if (!isUpgradeMode)
                {
                    //fresh install
                    if (IsWebsiteExists(_siteName))
                    {
                        var result = Helper.ShowMessage(string.Format(ValraRia.Properties.Resources.I010_OverwriteWebsite, _siteName), ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.YesNo,
                       MessageBoxIcon.Question, this, true);
                        if (result == DialogResult.Yes)
                        {
                            // Called without isUninstalling, so the old site's application pool is
                            // left in place for reuse.
                            allowToInstall = RemoveWebsite(_siteName);
                        }
                    }
                    else
                    {
                        allowToInstall = true;
                    }
                }
                else
                {
                    // upgrade
                    allowToInstall = true;
                }
                if (allowToInstall)
                {
                    BindingSite();
                    // Binding errors are already shown to the user inside BindingSite; here they
                    // only turn the result into false.
                    allowToInstall = !_bindingFailed;
                }
            }
            else
            {
                // An empty site name stops the deployment before any IIS change.
                Helper.ShowMessage(ValraRia.Properties.Resources.E008_SiteNameRequired,
                        ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
            }

            return allowToInstall;
        }
        #endregion
    }
}
