/*
 * Drives an installer that collects database settings for one of three database engines plus IIS
 * website settings, then deploys the site. Both constructors create one shared Common helper and
 * one installer object per engine, passing the form itself as notifier and data-access host. They
 * then bind the engine list, verify IIS and load the application pools. Loading the database combo
 * and checking the SQL Server connection share the _da field: CheckSQLServerConnection replaces it
 * on every call, while LoadAllDatabaseName reuses whatever already exists. Deployment reads fields
 * that GetWebsiteFormValues must first copy from the controls, and closing the form saves the
 * collected logs and may open the site's URL.
 */
using ValraRia.DataAccess;
using ValraRia.Helpers;
using ValraRia.Model;
using ValraRia.Properties;
using MetroFramework;
using MetroFramework.Controls;
using MetroFramework.Drawing.Html;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security.AccessControl;
using System.Web;
using System.Windows.Forms;

namespace ValraRia
{
    public partial class frmValraRia : MetroFramework.Forms.MetroForm, IUserNotifier, IDataAccess
    {
        #region Properties


        /// <summary>
        /// Passed to _common.SaveLogsToFile in frmValraRia_FormClosed, together with the current
        /// SavedLog value.
        /// </summary>
        private List<Log> _logs = new List<Log>();
        private bool _showLogs = false;
        /// <summary>
        /// Shared SQL Server access object. CheckSQLServerConnection rebuilds it from the current
        /// fields on every call, even when the check then fails; LoadAllDatabaseName creates one
        /// only while it is still null.
        /// </summary>
        private SQLServerDataAccess _da;
        private MySQLDataAccess _mysqlDa;
        private PostgreSQLDataAccess _postgreSQLDa;
        private bool _isEQQDemoInstalledOK = false;
        /// <summary>
        /// Set by CheckSQLServerConnection after a successful connection only; it stays empty when
        /// no connection has succeeded yet.
        /// </summary>
        private string _sqlServerVersion = string.Empty;
        private string _mySqlVersion = string.Empty;
        private string _postgreSQLVersion = string.Empty;
        private string _latestInstalledVersion;

        /// <summary>
        /// Starts as Install. The profile-taking constructor overwrites it with its installMode
        /// argument, and only the Upgrade and Install values change any controls there.
        /// </summary>
        private int _installMode = (int)Constants.InstallMode.Install;
        /// <summary>
        /// Created first in both constructors because each engine installer below receives it, and
        /// LoadDbTypes reads the engine list through it.
        /// </summary>
        private Common _common;
        private ValraRiaSQLServer _installationSQLServer;
        private ValraRiaMySQL _installationMySQL;
        private ValraRiaPostgreSQL _installationPostgreSQL;
        #region Website properties
        /// <summary>
        /// Target folder after Helper.FormatPath. It is set by GetWebsiteFormValues and handed to
        /// BindingSite in DeployWebsite.
        /// </summary>
        private string _pathPackage
        {
            get;
            set;
        }
        /// <summary>
        /// Trimmed site name; DeployWebsite stops with an error message when it is null or empty.
        /// </summary>
        private string _siteName
        {
            get;
            set;
        }
        /// <summary>
        /// Starts as the combo's displayed text, then DeployWebsite replaces it with the pool name
        /// returned by BindingSite.
        /// </summary>
        private string _applicationPool
        {
            get;
            set;
        }
        /// <summary>
        /// Refreshed from GetItemsApplicationPool every time SetApplicationPool runs.
        /// </summary>
        private ApplicationPool _defaultApplicationPool
        {
            get;
            set;
        }
        #endregion

        #endregion Properties

        #region Controls
        private System.ComponentModel.IContainer components;
        private MetroTabControl tabEQQ;
        private MetroTabPage tabPageDatabase;
        private MetroTextBox txtSQLServer;
        private MetroLabel lblSQLServer;
        private MetroTabPage tabPageWebsite;
        private MetroButton btnNext;
        private MetroButton btnBrowseEQQControl;
        private MetroComboBox cbDatabaseName;
        private MetroCheckBox cbDemo;
        private MetroTextBox txtEQQControlFolder;
        private MetroLabel lblLocationEQQControl;
        private MetroTextBox txtRepasswordEQQLogin;
        private MetroLabel lblRepasswordEQQLogin;
        private MetroTextBox txtPasswordEQQLogin;
        private MetroLabel lblPasswordEQQLogin;
        private MetroLabel lblDatabaseName;
        private MetroTextBox txtPasswordSQLServerAdmin;
        private MetroLabel lblPasswordSQLServerAdmin;
        private MetroTextBox txtSQLServerAdmin;
        private MetroLabel lblSQLServerAdmin;
        private MetroButton btnShowHideLog;
        private MetroTextBox txtLogs;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabel;
        private MetroButton btnBrowseWebsiteFolder;
        private MetroTextBox txtPathWebSiteFolder;
        private MetroLabel lblLocationForWebFolder;
        private MetroLabel lblApplicationPool;
        private MetroComboBox cbApplicationPool;
        private MetroTextBox txtSiteName;
        private MetroLabel lblSiteName;
        private MetroButton btnInstall;
        private MetroTabControl tabControlBinding;
        private MetroTabPage tabPageBinding;
        private MetroTabControl tabControlContentDirectory;
        private MetroTabPage tabPageContentDirectory;
        private MetroGrid gridBinding;
        private MetroButton btnBindingRemove;
        private MetroButton btnBindingEdit;
        private MetroButton btnBindingAdd;
        private DataGridViewTextBoxColumn BindingType;
        private DataGridViewTextBoxColumn BindingHostName;
        private DataGridViewTextBoxColumn BindingPort;
        private DataGridViewTextBoxColumn BindingIPAddress;
        private DataGridViewTextBoxColumn BindingSSLCertificate;
        private MetroCheckBox cbShowPassword;
        private MetroCheckBox cbShowPasswordServer;
        private MetroCheckBox cbShowPasswordMysqlServer;
        private ToolTip toolTipOrigin;
        private MetroButton btnPasswordHelp;
        private Button button1;
        private Label label1;
        private MetroButton btnSSLSetting;
        private MetroLabel metroLabel2;
        private MetroLabel metroLabel1;
        private MetroPanel metroPanel2;
        private MetroRadioButton rbUseScript;
        private MetroRadioButton rbUseStdBkp;
        private MetroButton btnAdminHelp;
        private MetroButton btnServerHelp;
        private MetroButton btnContentDirHelp;
        private MetroButton btnReloadAppPool;
        private MetroButton btnEyePassword;
        private MetroButton btnSiteNameHelp;
        private MetroButton metroButton1;
        private MetroLabel metroLabel3;
        private HtmlPanel pnlSQLServer;
        private HtmlPanel pnlMySQL;
        private MetroLabel metroLabel9;
        private MetroPanel metroPanel4;
        private MetroRadioButton rbMySQLUpgradeMode;
        private MetroRadioButton rbMySQLNewMode;
        private MetroTextBox txtMySQLPort;
        private MetroButton metroButton2;
        private MetroLabel metroLabel8;
        private MetroButton metroButton3;
        private MetroTextBox txtMySQLHostName;
        private MetroCheckBox cbMySQLShowPass;
        private MetroLabel metroLabel7;
        private MetroButton btnMySQLControlFolder;
        private MetroTextBox txtMySQLUserName;
        private MetroComboBox cbbMySQLDatabase;
        private MetroLabel metroLabel6;
        private MetroCheckBox cbMySQLDemoOnly;
        private MetroTextBox txtMySQLPass;
        private MetroTextBox txtMySQLControlFolder;
        private MetroLabel metroLabel5;
        private MetroLabel metroLabel4;
        private MetroPanel metroPanel1;
        private MetroRadioButton rbSQLServerUpgrade;
        private MetroRadioButton rbSQLServerNew;
        private MetroButton btnMySQLEyePass;
        private MetroLabel metroLabel11;
        private MetroTextBox txtMySQLEQQLoginPass;
        private MetroLabel metroLabel12;
        private MetroTextBox txtMySQLEQQLoginConfirmPass;
        private MetroButton metroButton5;
        private MetroLabel metroLabel10;
        private MetroCheckBox cbSeparateDbServer;
        private MetroTextBox txtSeparateDbLocation;
        private MetroButton btnEyePasswordServer;
        private MetroButton btnMySQLEyePassServer;
        private MetroPanel pnlPostgreSQL;
        private MetroTextBox txtPostgreServer;
        private MetroTextBox txtPostgrePort;
        private MetroTextBox txtPostgreUser;
        private MetroTextBox txtPostgrePassword;
        private MetroLabel lblPostgreServer;
        private MetroLabel lblPostgrePort;
        private MetroLabel lblPostgreUser;
        private MetroLabel lblPostgrePassword;
        private MetroLabel lblPostgreDatabase;
        private MetroComboBox cboDbType;
        private MetroLabel lblPostgreEQQPass;
        private MetroTextBox txtPostgreEQQLoginPass;
        private MetroLabel lblPostgreEQQConfirmPass;
        private MetroTextBox txtPostgreEQQLoginConfirmPass;
        private MetroLabel lblPostgreControlFolder;
        private MetroTextBox txtPostgreControlFolder;
        private MetroButton btnPostgreControlFolder;
        private MetroLabel lblPostgreInstallMode;
        private MetroPanel pnlPostgreInstallMode;
        private MetroRadioButton rbPostgreNew;
        private MetroRadioButton rbPostgreUpgrade;
        private MetroButton metroButton6;
        private MetroButton metroButton4;
        private MetroComboBox cbbPostgreSQLDatabase;
        private MetroButton btnPostgreSQLEyePassServer;
        private MetroCheckBox cbPostgreSQLShowPass;
        private MetroCheckBox cbPostgreSQLDemoOnly;
        private MetroCheckBox cbShowPasswordPostgreSQLServer;
        private MetroButton btnPostgreSQLEyePass;
        #endregion Controls

        #region For Upgrade
        /// <summary>
        /// In Upgrade mode the first entry of installedProfilesList decides the database engine, so
        /// the list must hold at least one profile or installedProfiles[0] throws.
        /// </summary>
        public frmValraRia(BindingList<InstalledProfile> installedProfilesList, int installMode = (int)Constants.InstallMode.Install)
        {
            _common = new Common(this);
            _installationSQLServer = new ValraRiaSQLServer(_common, this);
            _installationMySQL = new ValraRiaMySQL(_common, this);
            _installationPostgreSQL = new ValraRiaPostgreSQL(_common, this);
            // InitializeComponent must run before LoadDbTypes and every line below, because they
            // all touch controls; LoadDbTypes also needs _common, which is created above.
            this.InitializeComponent();
            LoadDbTypes();

            installedProfiles = installedProfilesList;
            _installMode = installMode;
            if (_installMode == (int)Constants.InstallMode.Upgrade)
            {
                // An upgrade keeps the existing site name and folder, so the fields and the browse
                // button that would change them are locked.
                txtSiteName.Enabled = false;
                txtPathWebSiteFolder.Enabled = false;
                btnBrowseWebsiteFolder.Enabled = false;
                btnBrowseWebsiteFolder.BackColor = SystemColors.ScrollBar;

                // LoadDbTypes has re-attached cboDbType_SelectedIndexChanged, so this assignment
                // shows the panel for the profile's engine. The combo is then disabled so the
                // engine cannot be switched.
                this.cboDbType.SelectedValue = installedProfiles[0].SystemDatabaseType;
                this.cboDbType.Enabled = false;
                // For the installed engine only the upgrade option stays usable. A profile whose
                // engine matches none of the three cases leaves every radio button in its designer
                // state.
                if (installedProfiles[0].SystemDatabaseType == Constants.DBSystemName.MSSQL)
                {
                    rbSQLServerUpgrade.Checked = true;
                    rbSQLServerNew.Checked = false;
                    rbSQLServerNew.Enabled = false;
                }
                else if (installedProfiles[0].SystemDatabaseType == Constants.DBSystemName.MySQL)
                {
                    rbMySQLUpgradeMode.Checked = true;
                    rbMySQLNewMode.Checked = false;
                    rbMySQLNewMode.Enabled = false;
                }
                else if (installedProfiles[0].SystemDatabaseType == Constants.DBSystemName.PostgreSQL)
                {
                    rbPostgreUpgrade.Checked = true;
                    rbPostgreNew.Checked = false;
                    rbPostgreNew.Enabled = false;
                }
            } else if (_installMode == (int)Constants.InstallMode.Install)
            {
                // LoadDbTypes has just selected MSSQL, so this normally takes the MSSQL case. The
                // cast requires SelectedValue to hold a DBSystemName. A fresh install never offers
                // the upgrade option.
                var selectedDbType = (Constants.DBSystemName)(cboDbType.SelectedValue);
                switch (selectedDbType)
                {
                    case Constants.DBSystemName.MSSQL:
                        rbSQLServerUpgrade.Checked = false;
                        rbSQLServerUpgrade.Enabled = false;

                        rbSQLServerNew.Checked = true;
                        rbSQLServerNew.Enabled = true;
                        break;
                    case Constants.DBSystemName.MySQL:
                        rbMySQLUpgradeMode.Checked = false;
                        rbMySQLUpgradeMode.Enabled = false;

                        rbMySQLNewMode.Checked = true;
                        rbMySQLNewMode.Enabled = true;
                        break; 
                    case Constants.DBSystemName.PostgreSQL:
                        rbPostgreUpgrade.Checked = false;
                        rbPostgreUpgrade.Enabled = false;

                        rbPostgreNew.Checked = true;
                        rbPostgreNew.Enabled = true;
                        break;
                    default:
                        break;
                }
            }

            // Opens on the configuration tab regardless of mode.
            tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
            txtLogs.AppendText("\r\nInitializing...");

            statusStrip.Font
                = new MetroFramework.Fonts.FontResolver().ResolveFont(
                    "Segoe UI",
                    12,
                    System.Drawing.FontStyle.Bold,
                    System.Drawing.GraphicsUnit.Pixel);


            // When the IIS check fails, the user is told, an application exit is requested and the
            // constructor returns early. That skips LoadWebsiteForm, which reads application pools
            // from IIS, and the final "Done." log line.
            if (!_common.CheckIIS())
            {
                Helper.ShowMessage(
                    "Something is wrong with IIS. Make sure IIS is installed on the machine.",
                    Resources.Title_Common,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    this,
                    true);
                Application.Exit();
                return;
            }

            LoadWebsiteForm();

            txtLogs.AppendText("\r\nDone.");
        }

        /// <summary>
        /// Cancelling leaves the text unchanged. The using block disposes the dialog on either
        /// outcome.
        /// </summary>
        private void btnPostgreControlFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog f = new FolderBrowserDialog())
            {
                if (f.ShowDialog() == DialogResult.OK)
                {
                    txtPostgreControlFolder.Text = f.SelectedPath;
                }
            }
        }
        #endregion
        /// <summary>
        /// The handler is detached while DataSource and SelectedValue are assigned, so binding does
        /// not run the panel switch mid-setup. The panels are then set directly to match the MSSQL
        /// default.
        /// </summary>
        private void LoadDbTypes()
        {
            this.cboDbType.SelectedIndexChanged -= cboDbType_SelectedIndexChanged;
            List<DbTypeItemModel> dbTypeItems = _common.GetDbTypeItems();
            this.cboDbType.DataSource = dbTypeItems;
            this.cboDbType.DisplayMember = "DisplayName";
            this.cboDbType.ValueMember = "Value";
            this.cboDbType.SelectedValue = Constants.DBSystemName.MSSQL;
            this.cboDbType.SelectedIndexChanged += cboDbType_SelectedIndexChanged;

            this.pnlSQLServer.Visible = true;
            this.pnlMySQL.Visible = false;
            this.pnlPostgreSQL.Visible = false;
        }

        /// <summary>
        /// All three panels are hidden first so that exactly one is visible for a known engine; a
        /// value outside the three cases leaves all of them hidden. Example: choosing MySQL hides
        /// pnlSQLServer and pnlPostgreSQL and shows pnlMySQL.
        /// </summary>
        private void cboDbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.pnlSQLServer.Visible = false;
            this.pnlMySQL.Visible = false;
            this.pnlPostgreSQL.Visible = false;

            var selectedDbType = (Constants.DBSystemName)(cboDbType.SelectedValue);
            switch (selectedDbType)
            {
                case Constants.DBSystemName.MSSQL:
                    this.pnlSQLServer.Visible = true;
                    break;
                case Constants.DBSystemName.MySQL:
                    this.pnlMySQL.Visible = true;
                    break;
                case Constants.DBSystemName.PostgreSQL:
                    this.pnlPostgreSQL.Visible = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same setup as the profile-taking constructor, but without the upgrade/install branch.
        /// The radio buttons therefore keep their designer states and _installMode stays Install.
        /// </summary>
        public frmValraRia()
        {
            _common = new Common(this);
            _installationSQLServer = new ValraRiaSQLServer(_common, this);
            _installationMySQL = new ValraRiaMySQL(_common, this);
            _installationPostgreSQL = new ValraRiaPostgreSQL(_common, this);
            this.InitializeComponent();
            LoadDbTypes();

            tabEQQ.SelectedIndex = (int)Constants.MenuTab.EQQConfiguration;
            txtLogs.AppendText("\r\nInitializing...");

            statusStrip.Font
                = new MetroFramework.Fonts.FontResolver().ResolveFont(
                    "Segoe UI",
                    12,
                    System.Drawing.FontStyle.Bold,
                    System.Drawing.GraphicsUnit.Pixel);


            if (!_common.CheckIIS())
            {
                Helper.ShowMessage(
                    "Something is wrong with IIS. Make sure IIS is installed on the machine.",
                    Resources.Title_Common,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    this,
                    true);
                Application.Exit();
                return;
            }

            LoadWebsiteForm();

            txtLogs.AppendText("\r\nDone.");
        }

        #region Event

        private void frmValraRia_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The startup form is found by name in Application.OpenForms and closed as well when it is
        /// still open.
        /// </summary>
        private void Installation_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Application.OpenForms["frmStartupForm"] != null)
            {
                (Application.OpenForms["frmStartupForm"] as frmStartupForm).Close();
            }
        }

        /// <summary>
        /// Lets callers switch tabs; index must be a valid tab index of tabEQQ.
        /// </summary>
        public void InitTabPage(int index)
        {
            this.tabEQQ.SelectedIndex = index;
        }

        /// <summary>
        /// SaveLogsToFile receives the previous SavedLog and the collected logs and returns the new
        /// SavedLog. OpenURLOnBrowser receives the site bindings and both flags and returns their
        /// updated values, which are stored back before the application exits.
        /// </summary>
        private void frmValraRia_FormClosed(object sender, FormClosedEventArgs e)
        {
            SavedLog = _common.SaveLogsToFile(SavedLog, _logs);
            OpenURLOnBrowserModel returnOpenURLModel = _common.OpenURLOnBrowser(siteBindings, CanOpenURL, IsURLOpened);
            CanOpenURL = returnOpenURLModel.CanOpenURL;
            IsURLOpened = returnOpenURLModel.IsURLOpened;
            Application.Exit();
        }
        #endregion Event

        #region Process
        private void LoadWebsiteForm()
        {
            SetApplicationPool();
        }

        /// <summary>
        /// Rebinds the pool combo from IIS on each call and then selects the item whose Value
        /// equals selectedValue, which is "None" unless the caller passes another name.
        /// </summary>
        private void SetApplicationPool(string selectedValue = "None")
        {
            GetItemsApplicationPoolModel getItemsApplicationPoolModel = _common.GetItemsApplicationPool();
            _defaultApplicationPool = getItemsApplicationPoolModel.defaultApplicationPool;


            // DataSource is assigned before DisplayMember, ValueMember and finally SelectedValue,
            // because the selection can only match items that are already bound.
            cbApplicationPool.DataSource = getItemsApplicationPoolModel.applicationPools;
            cbApplicationPool.DisplayMember = "Name";
            cbApplicationPool.ValueMember = "Value";
            cbApplicationPool.SelectedValue = selectedValue;
        }

        /// <summary>
        /// Must run before DeployWebsite, which reads only the three fields set here. The pool is
        /// taken from the displayed text of the combo, not from SelectedValue.
        /// </summary>
        private void GetWebsiteFormValues()
        {
            _pathPackage = Helper.FormatPath(txtPathWebSiteFolder.Text, "QuickQuery", this, true);
            _siteName = txtSiteName.Text.Trim();
            _applicationPool = cbApplicationPool.Text.Trim();
        }

        /// <summary>
        /// Returns false when the site name is empty, when the user declines to overwrite an
        /// existing site, or when its removal reports Error; otherwise it binds the site and the
        /// result comes from _common.BindingFailed. With isUpgradeMode true the existence check is
        /// skipped, so binding goes onto the existing site without a prompt.
        /// </summary>
        private bool DeployWebsite(bool isUpgradeMode)
        {
            if (string.IsNullOrEmpty(_siteName))
            {
                Helper.ShowMessage(
                    Resources.E008_SiteNameRequired,
                    Resources.Title_Common,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    this,
                    true);
                return false;
            }

            if (!isUpgradeMode && _common.IsWebsiteExists(_siteName))
            {
                // Check for overwrite website
                if (Helper.ShowMessage(
                        string.Format(Resources.I010_OverwriteWebsite, _siteName),
                        Resources.Title_Common,
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        this,
                        true) != DialogResult.Yes)
                {
                    return false;
                }

                // The meaning of the false argument is decided inside RemoveWebsite; here only the
                // Error result stops the deployment.
                WebsiteRemovalResult result = _common.RemoveWebsite(_siteName, false);

                if (result == WebsiteRemovalResult.Error)
                {
                    return false;
                }

                // The removed pool would still be listed in the combo, so the list is rebuilt from
                // IIS.
                if (result == WebsiteRemovalResult.AppPoolRemoved)
                {
                    // reload the app pool dropdown
                    SetApplicationPool();
                }
            }


            // BindingSite takes the chosen pool, the name, the grid bindings, the folder and both
            // SSL settings, and returns the pool name it ended up using.
            _applicationPool = _common.BindingSite(
                _applicationPool,
                _siteName,
                siteBindings,
                _pathPackage,
                SSLRequire,
                ClientSSLFlag);

            // A "None" result causes the pool dropdown to be rebuilt from IIS.
            if (_applicationPool == "None")
            {
                SetApplicationPool();
            }

            return !_common.BindingFailed;
        }

        private void btnBrowseWebsiteFolder_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog leaves the path text as it was.
            FolderBrowserDialog f = new FolderBrowserDialog();

            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtPathWebSiteFolder.Text = f.SelectedPath;
            }
        }

        private void btnReloadAppPool_Click(object sender, EventArgs e)
        {
            SetApplicationPool();
        }

        /// <summary>
        /// Entering the combo and clicking it each call LoadAllDatabaseName, so the list is
        /// re-queried every time.
        /// </summary>
        private void cbDatabaseName_Enter(object sender, EventArgs e)
        {
            LoadAllDatabaseName();
        }

        /// <summary>
        /// The current selection is remembered, the databases are listed through
        /// _installationSQLServer, and the old value is reselected afterwards. The connection
        /// string built here, against master with 60 as the last argument, is used only when _da is
        /// still null. Otherwise the _da from the last CheckSQLServerConnection call is reused.
        /// </summary>
        public void LoadAllDatabaseName()
        {
            Cursor.Current = Cursors.WaitCursor;

            UpdateLogs(new Log("Loading database...", null), false);


            var selectedDatabase = string.Empty;
            if (cbDatabaseName.SelectedIndex > -1)
            {
                selectedDatabase = cbDatabaseName.SelectedValue.ToString();
            }

            string sqlServer = txtSQLServer.Text;
            string masterDatabase = "master";
            string sqlServerAdminAccount = txtSQLServerAdmin.Text;
            string sqlServerAdminPassword = txtPasswordSQLServerAdmin.Text;
            string connectionString = Helper.GetConnectionString(
                sqlServer,
                masterDatabase,
                sqlServerAdminAccount,
                sqlServerAdminPassword,
                60);

            if (_da == null)
            {
                _da = new SQLServerDataAccess(connectionString, this, true);
            }

            // MappingValraRiaModels supplies the models; only their SQL Server part is passed on
            // for listing the databases.
            ValraRiaModels valraRiaModel = MappingValraRiaModels();
            var dbItems = _installationSQLServer.GetAllDatabaseName(_da, valraRiaModel.sQLServerModel);

            // An empty result clears the combo and shows a warning, so no names from an earlier
            // server stay listed.
            if (dbItems.Any())
            {
                cbDatabaseName.DataSource = dbItems;
                cbDatabaseName.DisplayMember = "Name";
                cbDatabaseName.ValueMember = "Value";

                // An empty string means nothing was selected before, so the first bound item is
                // left as the combo picks it.
                if (!string.IsNullOrEmpty(selectedDatabase))
                {
                    cbDatabaseName.SelectedValue = selectedDatabase;
                }
            }
            else
            {
                cbDatabaseName.DataSource = null;
                Helper.ShowMessage(
                    Resources.I009_NoDatabaseFound,
                    Resources.Title_Common,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    this,
                    true);
            }

            UpdateLogs(new Log("Done loading database.", null), false);

            Cursor.Current = Cursors.Default;
        }

        private void btnBrowseEQQControl_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    txtEQQControlFolder.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void btnMySQLControlFolder_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    txtMySQLControlFolder.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void cbDatabaseName_Click(object sender, EventArgs e)
        {
            LoadAllDatabaseName();
        }

        /// <summary>
        /// Demo mode needs no target database, so the combo is cleared and locked. Unchecking only
        /// re-enables it; it stays empty until the list is loaded again.
        /// </summary>
        private void cbDemo_CheckedChanged(object sender, EventArgs e)
        {
            if (cbDemo.Checked)
            {
                cbDatabaseName.Enabled = false;
                cbDatabaseName.SelectedIndex = -1;
            }
            else
            {
                cbDatabaseName.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on every text change. Once the server, the admin account and the EQQ login password
        /// are all non-empty, each edit attempts a connection with messages enabled. Because of the
        /// &amp;&amp; order, the connection is tried before the demo check, and the list loads only
        /// when the connection succeeds and demo mode is off.
        /// </summary>
        private void txtSQLServer_TextChanged(object sender, EventArgs e)
        {
            // Clears any selection and places the caret at position 0.
            txtSQLServer.Select(0, 0);

            if (!string.IsNullOrEmpty(txtSQLServer.Text.Trim()) &&
                !string.IsNullOrEmpty(txtSQLServerAdmin.Text.Trim()) &&       
                !string.IsNullOrEmpty(txtPasswordEQQLogin.Text.Trim()) && 
                CheckSQLServerConnection(true, null, null, null, null, true) && !cbDemo.Checked)
            {
                LoadAllDatabaseName();
            }
        }

        private void txtSQLServerAdmin_Leave(object sender, EventArgs e)
        {
            txtSQLServerAdmin.Select(0, 0);

            if (!string.IsNullOrEmpty(txtSQLServer.Text.Trim()) &&
                !string.IsNullOrEmpty(txtSQLServerAdmin.Text.Trim()) &&       
                !string.IsNullOrEmpty(txtPasswordEQQLogin.Text.Trim()) &&
                CheckSQLServerConnection(true, null, null, null, null, true) && !cbDemo.Checked)
            {
                LoadAllDatabaseName();
            }
        }

        /// <summary>
        /// Unlike the two handlers above, this one does not require the EQQ login password before
        /// trying the connection.
        /// </summary>
        private void txtPasswordSQLServerAdmin_Leave(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtSQLServer.Text.Trim()) &&
                !string.IsNullOrEmpty(txtSQLServerAdmin.Text.Trim()) &&
                CheckSQLServerConnection(true, null, null, null, null, true) && !cbDemo.Checked)
            {
                LoadAllDatabaseName();
            }
        }

        /// <summary>
        /// Each null or empty argument falls back: server, admin account and password come from the
        /// text boxes, and the database becomes "master". A fresh _da is built with 10 as the
        /// connection-string argument and replaces the shared one. isShowMessage is forwarded to
        /// CheckConnection, and any exception is logged as an Error and yields false.
        /// </summary>
        private bool CheckSQLServerConnection(bool isDatabaseStep = true, string sqlServerName = null, string databaseName = null, string sqlServerAdminAccount = null, string passwordSqlServerAdmin = null, bool isShowMessage = true)
        {
            try
            {
                if (string.IsNullOrEmpty(sqlServerName))
                {
                    sqlServerName = txtSQLServer.Text;
                }
                if (string.IsNullOrEmpty(databaseName))
                {
                    databaseName = "master";
                }
                if (string.IsNullOrEmpty(sqlServerAdminAccount))
                {
                    sqlServerAdminAccount = txtSQLServerAdmin.Text;
                }
                if (string.IsNullOrEmpty(passwordSqlServerAdmin))
                {
                    passwordSqlServerAdmin = txtPasswordSQLServerAdmin.Text;
                }


                string connectionString = Helper.GetConnectionString(sqlServerName, databaseName, sqlServerAdminAccount, passwordSqlServerAdmin, 10);
                _da = new SQLServerDataAccess(connectionString, this, true);

                Cursor.Current = Cursors.WaitCursor;

                UpdateLogs(new Log("Checking SQL connection...", null), false);

                bool ok = _da.CheckConnection(isShowMessage);

                Cursor.Current = Cursors.Default;

                UpdateLogs(new Log(
                    string.Format("SQL connection status : {0}", ok ? "OK" : "FAILED"),
                    null), false);

                // The version is read and logged only after a successful check, and "UNKNOWN" is
                // logged when it comes back empty.
                if (ok)
                {
                    _sqlServerVersion = _da.GetSQLServerVersion();

                    UpdateLogs(new Log(
                        string.Format("SQL server version : {0}", string.IsNullOrEmpty(_sqlServerVersion) ? "UNKNOWN" : _sqlServerVersion),
                        null), false);
                }
                return ok;
            }
            catch (Exception ex)
            {
                UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace), false);
                return false;
            }
        }

        private void txtRepasswordEQQLogin_Leave(object sender, EventArgs e) { }

        private void txtPasswordEQQLogin_Leave(object sender, EventArgs e) { }

        /// <summary>
        /// '\0' turns masking off so both EQQ login password boxes show plain text, and '*'
        /// restores masking. Both boxes always change together.
        /// </summary>
        private void cbShowPassword_CheckStateChanged(object sender, EventArgs e)
        {
            if (cbShowPassword.Checked)
            {
                txtPasswordEQQLogin.PasswordChar = '\0';
                txtRepasswordEQQLogin.PasswordChar = '\0';
            }
            else
            {
                txtPasswordEQQLogin.PasswordChar = '*';
                txtRepasswordEQQLogin.PasswordChar = '*';
            }
        }
        #endregion Process
    }
}
