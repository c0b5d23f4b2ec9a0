/*
 * Drives the database part of an installer form for MySQL and PostgreSQL, plus the final site copy
 * for SQL Server, MySQL and PostgreSQL. Leaving any credential box tests the connection. If the
 * test passes and demo-only is off, the database drop-down is filled from the server. Each
 * connection check replaces the shared data-access field (_mysqlDa or _postgreSQLDa), and the
 * loaders reuse that object, so a check normally comes before a load. Next validates the chosen
 * engine's settings before moving to the second tab, and Install dispatches to a routine for that
 * engine. CopyWebAndChangeConnectionString copies the packaged website into the chosen folder,
 * grants the current Windows user full control and writes a connection string for the selected
 * engine.
 */
using ValraRia.DataAccess;
using ValraRia.Helpers;
using Microsoft.Web.Administration;
using MetroFramework.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using ValraRia.Model;
using static ValraRia.Constants;
using ValraRia.Properties;

namespace ValraRia
{
    public partial class frmValraRia : MetroForm, IUserNotifier, IDataAccess
    {
        #region Methods
        /// <summary>
        /// The checkbox's Checked value is the toggle state. When it is checked, a click unmasks
        /// both password boxes ('\0' turns masking off), shows the "on" eye and unchecks the box.
        /// The next click masks them with '*' and checks it again.
        /// </summary>
        private void btnEyePassword_Click(object sender, EventArgs e)
        {
            if (cbShowPassword.Checked)
            {
                txtPasswordEQQLogin.PasswordChar = '\0';
                txtRepasswordEQQLogin.PasswordChar = '\0';
                cbShowPassword.Checked = false;
                btnEyePassword.BackgroundImage = Resources.eyepasson;
            }
            else
            {
                txtPasswordEQQLogin.PasswordChar = '*';
                txtRepasswordEQQLogin.PasswordChar = '*';
                cbShowPassword.Checked = true;
                btnEyePassword.BackgroundImage = Resources.eyepassoff;
            }
        }

        /// <summary>
        /// The help buttons only show a fixed informational message from the resources, with this
        /// form as owner.
        /// </summary>
        private void btnPasswordHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Resources.E0016_RuleEQQLoginPassword, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this);
        }

        private void btnServerHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Resources.E018_ServerHelp, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this);
        }

        private void btnAdminHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Resources.E019_AdminHelp, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this);
        }
        #endregion

        #region MySQL
        /// <summary>
        /// Fills the MySQL database drop-down from the server. The current selection's value is
        /// saved first so it can be chosen again after the list is rebound. The Enter handler calls
        /// this on every focus, so without that step the user's choice would be lost on each
        /// reload.
        /// </summary>
        public void LoadAllMySQLDatabaseName()
        {
            Cursor.Current = Cursors.WaitCursor;
            UpdateLogs(new ValraRia.Model.Log("Loading database..."), false);
            string previousDatabase = string.Empty;
            if (cbbMySQLDatabase.SelectedIndex > -1)
            {
                // Once the list is bound, SelectedValue is the Value member of the chosen Item.
                previousDatabase = cbbMySQLDatabase.SelectedValue.ToString();
            }

            // This targets the "sys" database with the typed credentials, and the appended setting
            // caps the connect wait at 10 seconds.
            string connectionString = Helper.GetMySQLConnectionString(txtMySQLHostName.Text, txtMySQLPort.Text, "sys", txtMySQLUserName.Text, txtMySQLPass.Text);
            connectionString += ";Connection Timeout=10";
            // The string above is used only when no data-access object exists yet. Otherwise the
            // object from the last CheckMySQLConnection call is reused, along with that call's
            // connection string.
            if (_mysqlDa == null)
            {
                _mysqlDa = new MySQLDataAccess(connectionString, this);
            }

            ValraRiaModels models = MappingValraRiaModels();
            List<Item> databases = _installationMySQL.GetAllMySQLDatabaseName(_mysqlDa, models.mySQLModel);
            if (databases.Any())
            {
                // Items display their Name but bind their Value, and the Value is what gets saved
                // and restored as the selection.
                cbbMySQLDatabase.DataSource = databases;
                cbbMySQLDatabase.DisplayMember = "Name";
                cbbMySQLDatabase.ValueMember = "Value";
                if (!string.IsNullOrEmpty(previousDatabase))
                {
                    cbbMySQLDatabase.SelectedValue = previousDatabase;
                }
            }
            else
            {
                // An empty result unbinds the list and warns the user. Both log lines are still
                // written.
                cbbMySQLDatabase.DataSource = null;
                Helper.ShowMessage(Resources.I009_NoDatabaseFound, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Warning, this);
            }
            UpdateLogs(new ValraRia.Model.Log("Done loading database."), false);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// The install button's caption follows the upgrade radio button, so the same button serves
        /// both the install and upgrade paths.
        /// </summary>
        private void rbUpgrade_CheckedChanged(object sender, EventArgs e)
        {
            if (rbSQLServerUpgrade.Checked)
            {
                btnInstall.Text = "Upgrade Now";
            }
            else
            {
                btnInstall.Text = "Install";
            }
        }

        /// <summary>
        /// Tests MySQL credentials and leaves a fresh data-access object in _mysqlDa for later
        /// loads and installs. Null or empty arguments fall back to the form's text boxes, and the
        /// database falls back to "sys", so a call with no arguments checks exactly what the user
        /// typed. Any exception is logged and reported as false.
        /// </summary>
        private bool CheckMySQLConnection(bool isDatabaseStep = true, string hostName = null, string port = null, string databaseName = null, string user = null, string pass = null, bool isShowMessage = true)
        {
            try
            {
                if (string.IsNullOrEmpty(hostName))
                {
                    hostName = txtMySQLHostName.Text;
                }
                if (string.IsNullOrEmpty(port))
                {
                    port = txtMySQLPort.Text;
                }
                if (string.IsNullOrEmpty(databaseName))
                {
                    databaseName = "sys";
                }
                if (string.IsNullOrEmpty(user))
                {
                    user = txtMySQLUserName.Text;
                }
                if (string.IsNullOrEmpty(pass))
                {
                    pass = txtMySQLPass.Text;
                }

                Cursor.Current = Cursors.WaitCursor;
                UpdateLogs(new ValraRia.Model.Log("Checking MySQL connection..."), false);
                string connectionString = Helper.GetMySQLConnectionString(hostName, port, databaseName, user, pass);
                // The object is replaced on every call, even when the check then fails, so later
                // users of _mysqlDa always see the latest credentials.
                _mysqlDa = new MySQLDataAccess(connectionString, this);
                // isShowMessage is passed through, so callers can run a silent check.
                bool isSuccess = _mysqlDa.CheckConnection(isShowMessage);
                Cursor.Current = Cursors.Default;
                UpdateLogs(new ValraRia.Model.Log($"MySQL connection status : {(isSuccess ? "OK" : "FAILED")}"), false);
                if (isSuccess)
                {                    
                    // The version is read only after a successful check. An empty result is logged
                    // as UNKNOWN, but _mySqlVersion keeps the empty string.
                    _mySqlVersion = _mysqlDa.GetMySQLVersion();
                    UpdateLogs(new ValraRia.Model.Log($"MySQL version : {(string.IsNullOrEmpty(_mySqlVersion) ? "UNKNOWN" : _mySqlVersion)}"), false);
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                UpdateLogs(new ValraRia.Model.Log(ex.Message, LogType.Error, ex.StackTrace), false);
                return false;
            }
        }

        /// <summary>
        /// Select(0, 0) collapses any highlighted text on the way out. The &amp;&amp; operands
        /// short-circuit, so the connection test runs only when all four fields hold non-blank
        /// text. Because the test comes before the demo-only check, it still runs in demo mode, and
        /// only the database load is skipped. The other three Leave handlers apply the same rule.
        /// </summary>
        private void txtMySQLHostName_Leave(object sender, EventArgs e)
        {
            txtMySQLHostName.Select(0, 0);
            if (!string.IsNullOrEmpty(txtMySQLHostName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPort.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLUserName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPass.Text.Trim())
                && CheckMySQLConnection() && !cbMySQLDemoOnly.Checked)
            {
                LoadAllMySQLDatabaseName();
            }
        }

        /// <summary>
        /// Same rule as the host-name handler: test when all four fields are filled, and load only
        /// outside demo mode.
        /// </summary>
        private void txtMySQLPort_Leave(object sender, EventArgs e)
        {
            txtMySQLPort.Select(0, 0);
            if (!string.IsNullOrEmpty(txtMySQLHostName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPort.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLUserName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPass.Text.Trim())
                && CheckMySQLConnection() && !cbMySQLDemoOnly.Checked)
            {
                LoadAllMySQLDatabaseName();
            }
        }

        private void txtMySQLUserName_Leave(object sender, EventArgs e)
        {
            txtMySQLUserName.Select(0, 0);
            if (!string.IsNullOrEmpty(txtMySQLHostName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPort.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLUserName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPass.Text.Trim())
                && CheckMySQLConnection() && !cbMySQLDemoOnly.Checked)
            {
                LoadAllMySQLDatabaseName();
            }
        }

        private void txtMySQLPass_Leave(object sender, EventArgs e)
        {
            txtMySQLPass.Select(0, 0);
            if (!string.IsNullOrEmpty(txtMySQLHostName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPort.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLUserName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPass.Text.Trim())
                && CheckMySQLConnection() && !cbMySQLDemoOnly.Checked)
            {
                LoadAllMySQLDatabaseName();
            }
        }

        /// <summary>
        /// Reloads on every focus entry, which costs one server round trip each time.
        /// </summary>
        private void cbbMySQLDatabase_Enter(object sender, EventArgs e)
        {
            LoadAllMySQLDatabaseName();
        }

        /// <summary>
        /// Demo mode disables the drop-down and clears its selection. Unchecking it re-enables the
        /// drop-down but does not reload it; the list fills on the next Enter or credential Leave.
        /// </summary>
        private void cbMySQLDemoOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (cbMySQLDemoOnly.Checked)
            {
                cbbMySQLDatabase.Enabled = false;
                cbbMySQLDatabase.SelectedIndex = -1;
            }
            else
            {
                cbbMySQLDatabase.Enabled = true;
            }
        }

        /// <summary>
        /// Same toggle scheme as the first eye button, applied to the MySQL login password and
        /// confirmation boxes.
        /// </summary>
        private void btnMySQLEyePass_Click(object sender, EventArgs e)
        {
            if (cbMySQLShowPass.Checked)
            {
                txtMySQLEQQLoginPass.PasswordChar = '\0';
                txtMySQLEQQLoginConfirmPass.PasswordChar = '\0';
                cbMySQLShowPass.Checked = false;
                btnMySQLEyePass.BackgroundImage = Resources.eyepasson;
            }
            else
            {
                txtMySQLEQQLoginPass.PasswordChar = '*';
                txtMySQLEQQLoginConfirmPass.PasswordChar = '*';
                cbMySQLShowPass.Checked = true;
                btnMySQLEyePass.BackgroundImage = Resources.eyepassoff;
            }
        }
        #endregion

        #region PostgreSQL
        /// <summary>
        /// PostgreSQL counterpart of the MySQL loader. It connects to the "postgres" database,
        /// appends no timeout, sorts the result, and both displays and binds each item's Value.
        /// </summary>
        public void LoadAllPostgreSQLDatabaseName()
        {
            Cursor.Current = Cursors.WaitCursor;
            UpdateLogs(new ValraRia.Model.Log("Loading database..."), false);
            string previousDatabase = string.Empty;
            if (cbbPostgreSQLDatabase.SelectedIndex > -1)
            {
                previousDatabase = cbbPostgreSQLDatabase.SelectedValue.ToString();
            }

            string connectionString = Helper.GetPostgreSQLConnectionString(txtPostgreServer.Text, txtPostgrePort.Text, "postgres", txtPostgreUser.Text, txtPostgrePassword.Text);

            // As in the MySQL loader, an existing object from the last connection check takes
            // precedence over the string built above.
            if (_postgreSQLDa == null)
            {
                _postgreSQLDa = new PostgreSQLDataAccess(connectionString, this, true);
            }

            ValraRiaModels models = MappingValraRiaModels();
            List<Item> databases = _installationPostgreSQL.GetAllPostgreSQLDatabaseName(_postgreSQLDa, models.postgreModel);
            if (databases.Any())
            {
                // Sorts in place with string.CompareTo, which compares by culture rather than by
                // code point. For example, "alpha" sorts before "Zeta", while an ordinal sort
                // would put "Zeta" first because 'Z' precedes 'a'.
                databases.Sort(delegate (Item x, Item y)
                {
                    return x.Name.CompareTo(y.Name);
                });
                cbbPostgreSQLDatabase.DataSource = databases;
                cbbPostgreSQLDatabase.DisplayMember = "Value";
                cbbPostgreSQLDatabase.ValueMember = "Value";
                if (!string.IsNullOrEmpty(previousDatabase))
                {
                    // The earlier choice is looked up by Value, which for this list is also the
                    // displayed text.
                    cbbPostgreSQLDatabase.SelectedValue = previousDatabase;
                }
            }
            else
            {
                cbbPostgreSQLDatabase.DataSource = null;
                Helper.ShowMessage(Resources.I009_NoDatabaseFound, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Warning, this);
            }
            UpdateLogs(new ValraRia.Model.Log("Done loading database."), false);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Tests PostgreSQL credentials and replaces _postgreSQLDa, with the same fallbacks as the
        /// MySQL check except that the database defaults to "postgres". Any exception, including
        /// one from the version parsing below, is logged and returns false.
        /// </summary>
        private bool CheckPostgreSQLConnection(bool isDatabaseStep = true, string hostName = null, string port = null, string databaseName = null, string user = null, string pass = null, bool isShowMessage = true)
        {
            try
            {
                if (string.IsNullOrEmpty(hostName))
                {
                    hostName = txtPostgreServer.Text;
                }
                if (string.IsNullOrEmpty(port))
                {
                    port = txtPostgrePort.Text;
                }
                if (string.IsNullOrEmpty(databaseName))
                {
                    databaseName = "postgres";
                }
                if (string.IsNullOrEmpty(user))
                {
                    user = txtPostgreUser.Text;
                }
                if (string.IsNullOrEmpty(pass))
                {
                    pass = txtPostgrePassword.Text;
                }

                Cursor.Current = Cursors.WaitCursor;
                UpdateLogs(new ValraRia.Model.Log("Checking PostgreSQL connection..."), false);
                string connectionString = Helper.GetPostgreSQLConnectionString(hostName, port, databaseName, user, pass);
                _postgreSQLDa = new PostgreSQLDataAccess(connectionString, this, true);
                bool isSuccess = _postgreSQLDa.CheckConnection(isShowMessage);
                Cursor.Current = Cursors.Default;
                UpdateLogs(new ValraRia.Model.Log($"PostgreSQL connection status : {(isSuccess ? "OK" : "FAILED")}"), false);
                if (isSuccess)
                {
                    // The server's version text is queried over the same connection string that
                    // just passed the check.
                    string pgVersion = _postgreSQLDa.GetPostgreSQLVersion(connectionString);
                    // Only the text before the first comma is kept. For example, "X 1.2, build"
                    // becomes "X 1.2". If there is no comma, IndexOf gives -1, Substring throws,
                    // and the catch block reports the check as failed.
                    int index = pgVersion.IndexOf(',');
                    _postgreSQLVersion = pgVersion.Substring(0, index).Trim();
                    UpdateLogs(new ValraRia.Model.Log($"PostgreSQL version : {(string.IsNullOrEmpty(_postgreSQLVersion) ? "UNKNOWN" : _postgreSQLVersion)}"), false);
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                UpdateLogs(new ValraRia.Model.Log(ex.Message, LogType.Error, ex.StackTrace), false);
                return false;
            }
        }

        /// <summary>
        /// Same rule as the MySQL Leave handlers: test when all four PostgreSQL fields are
        /// non-blank, and load only outside demo mode. The next three handlers repeat it.
        /// </summary>
        private void txtPostgreSQLHostName_Leave(object sender, EventArgs e)
        {
            txtPostgreServer.Select(0, 0);
            if (!string.IsNullOrEmpty(txtPostgreServer.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgrePort.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgreUser.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgrePassword.Text.Trim())
                && CheckPostgreSQLConnection() && !cbPostgreSQLDemoOnly.Checked)
            {
                LoadAllPostgreSQLDatabaseName();
            }
        }

        private void txtPostgreSQLPort_Leave(object sender, EventArgs e)
        {
            txtPostgrePort.Select(0, 0);
            if (!string.IsNullOrEmpty(txtPostgreServer.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgrePort.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgreUser.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgrePassword.Text.Trim())
                && CheckPostgreSQLConnection() && !cbPostgreSQLDemoOnly.Checked)
            {
                LoadAllPostgreSQLDatabaseName();
            }
        }

        private void txtPostgreSQLUserName_Leave(object sender, EventArgs e)
        {
            txtPostgreUser.Select(0, 0);
            if (!string.IsNullOrEmpty(txtPostgreServer.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgrePort.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgreUser.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgrePassword.Text.Trim())
                && CheckPostgreSQLConnection() && !cbPostgreSQLDemoOnly.Checked)
            {
                LoadAllPostgreSQLDatabaseName();
            }
        }

        private void txtPostgreSQLPass_Leave(object sender, EventArgs e)
        {
            txtPostgrePassword.Select(0, 0);
            if (!string.IsNullOrEmpty(txtPostgreServer.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgrePort.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgreUser.Text.Trim())
                && !string.IsNullOrEmpty(txtPostgrePassword.Text.Trim())
                && CheckPostgreSQLConnection() && !cbPostgreSQLDemoOnly.Checked)
            {
                LoadAllPostgreSQLDatabaseName();
            }
        }

        /// <summary>
        /// Reloads the PostgreSQL list every time the drop-down gains focus.
        /// </summary>
        private void cbbPostgreSQLDatabase_Enter(object sender, EventArgs e)
        {
            LoadAllPostgreSQLDatabaseName();
        }

        /// <summary>
        /// Demo mode disables the drop-down and clears its selection; unchecking re-enables it
        /// without reloading.
        /// </summary>
        private void cbPostgreSQLDemoOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (cbPostgreSQLDemoOnly.Checked)
            {
                cbbPostgreSQLDatabase.Enabled = false;
                cbbPostgreSQLDatabase.SelectedIndex = -1;
            }
            else
            {
                cbbPostgreSQLDatabase.Enabled = true;
            }
        }

        /// <summary>
        /// Same toggle scheme, applied to the PostgreSQL login password and confirmation boxes.
        /// </summary>
        private void btnPostgreSQLEyePass_Click(object sender, EventArgs e)
        {
            if (cbPostgreSQLShowPass.Checked)
            {
                txtPostgreEQQLoginPass.PasswordChar = '\0';
                txtPostgreEQQLoginConfirmPass.PasswordChar = '\0';
                cbPostgreSQLShowPass.Checked = false;
                btnPostgreSQLEyePass.BackgroundImage = Resources.eyepasson;
            }
            else
            {
                txtPostgreEQQLoginPass.PasswordChar = '*';
                txtPostgreEQQLoginConfirmPass.PasswordChar = '*';
                cbPostgreSQLShowPass.Checked = true;
                btnPostgreSQLEyePass.BackgroundImage = Resources.eyepassoff;
            }
        }
        #endregion

        #region Validating TextBox
        /// <summary>
        /// Setting e.Cancel keeps focus in the site-name box while it is blank or whitespace, and
        /// an error message is shown.
        /// </summary>
        private void TxtSiteNameValidating(object sender, CancelEventArgs e)
        {
            if (txtSiteName.Text.Trim() == "")
            {
                e.Cancel = true;
                Helper.ShowMessage(Resources.E004_InvalidSQLServerAdminPassword, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
            }
        }
        #endregion

        #region Install
        /// <summary>
        /// Installs the web files. It needs a non-empty target path, copies the packaged site
        /// there, grants the current Windows user full control, writes the engine's connection
        /// string into the copy and updates its control-folder setting. It returns true only if
        /// every step finishes. It also replaces the matching shared data-access field for the
        /// selected engine.
        /// </summary>
        private bool CopyWebAndChangeConnectionString()
        {
            bool isSuccess = false;
            if (!string.IsNullOrEmpty(txtPathWebSiteFolder.Text))
            {
                try
                {
                    ValraRiaModels models = MappingValraRiaModels();
                    // The typed folder is combined with "QuickQuery" by Helper.FormatPath, which
                    // also receives this form as its notifier.
                    string webPath = Helper.FormatPath(txtPathWebSiteFolder.Text, "QuickQuery", this);
                    // The source folder is InstallPackage under the application's base directory,
                    // plus the name taken from the WebsiteFolder setting.
                    string sourceWeb = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallPackage", Helper.GetSetting("WebsiteFolder")));
                    // If CopyFolder returns false, nothing else runs and false is returned without
                    // a message from this method.
                    if (_common.CopyFolder(sourceWeb, webPath))
                    {
                        ///Allow full access for directory again.
                        Helper.AddDirectorySecurity(webPath, WindowsIdentity.GetCurrent().Name, FileSystemRights.FullControl, AccessControlType.Allow);

                        ///Create connection string section in Web.config
                        DBSystemName dbType = (DBSystemName)cboDbType.SelectedValue;
                        // These are separate if blocks, but dbType holds one value, so at most one
                        // block runs. Any other engine gets no connection string but still reaches
                        // the control-folder step.
                        if (dbType == DBSystemName.MSSQL)
                        {
                            string sqlServerStr = models.sQLServerModel.txtSQLServer;
                            string qqPass = models.sQLServerModel.txtPasswordEQQLogin;
                            // The SQL Server site connects to "EQQuery" as "EQQLogin", using the
                            // login password from the mapped model.
                            string connectionString = Helper.GetConnectionString(sqlServerStr, "EQQuery", "EQQLogin", qqPass, 60);

                            _da = new SQLServerDataAccess(connectionString, this, true);
                            _installationSQLServer.ChangeConnectionString(_da, webPath, models.sQLServerModel);
                        }
                        if (dbType == DBSystemName.MySQL)
                        {
                            // Unlike the other two branches, MySQL connects to "sys" with the
                            // admin credentials from the mapped model.
                            string connectionString = Helper.GetMySQLConnectionString(models.mySQLModel.txtMySQLHostName, models.mySQLModel.txtMySQLPort, "sys", models.mySQLModel.txtMySQLUserName, models.mySQLModel.txtMySQLPass);

                            _mysqlDa = new MySQLDataAccess(connectionString, this);
                            _installationMySQL.ChangeConnectionString(_mysqlDa, webPath, models.mySQLModel);
                        }
                        if (dbType == DBSystemName.PostgreSQL)
                        {
                            // PostgreSQL reads the form's text boxes directly and connects to
                            // "EQQuery" as "EQQLogin" with that login's password. The same string
                            // is also passed to ChangeConnectionString.
                            string connectionString = Helper.GetPostgreSQLConnectionString(txtPostgreServer.Text, txtPostgrePort.Text, "EQQuery", "EQQLogin", txtPostgreEQQLoginPass.Text);

                            _postgreSQLDa = new PostgreSQLDataAccess(connectionString, this, true);
                            _installationPostgreSQL.ChangeConnectionString(_postgreSQLDa, connectionString, webPath);
                        }

                        ///Change ControlFolder controlfolder key in the appSettings section
                        _latestInstalledVersion = _common.ChangeControlFolderValueInAppConfigSection(webPath, models);
                        // Reached only when the copy and all the configuration writes finished
                        // without throwing.
                        isSuccess = true;
                    }
                }
                catch (Exception ex)
                {
                    // The log receives the whole exception serialized as JSON, while the user sees
                    // only its message.
                    UpdateLogs(new ValraRia.Model.Log("CopyWebAndChangeConnectionString() Error", LogType.Error, JsonConvert.SerializeObject(ex)), false);
                    Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                    isSuccess = false;
                }
            }
            else
            {
                // An empty folder path fails at once with an error message, and nothing is copied.
                Helper.ShowMessage(Resources.E006_InvalidDirectory, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this);
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Moves to the second tab only if the selected engine's settings pass validation;
        /// otherwise the user stays on this tab. The true argument and the mapped form model go to
        /// each validator, and an engine outside these three does nothing.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            ValraRiaModels models = MappingValraRiaModels();
            DBSystemName selectedDb = (DBSystemName)cboDbType.SelectedValue;
            if (selectedDb == DBSystemName.MSSQL)
            {
                if (_installationSQLServer.ValidateDatabaseInformation(true, models.sQLServerModel))
                {
                    tabEQQ.SelectedIndex = 1;
                }
            }
            else if (selectedDb == DBSystemName.MySQL)
            {
                if (_installationMySQL.ValidateMySQLDatabaseInformation(true, models.mySQLModel))
                {
                    tabEQQ.SelectedIndex = 1;
                }
            }
            else if (selectedDb == DBSystemName.PostgreSQL)
            {
                if (_installationPostgreSQL.ValidatePostgreSQLDatabaseInformation(true, models.postgreModel))
                {
                    tabEQQ.SelectedIndex = 1;
                }
            }
        }
        #endregion

        private void btnContentDirHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Resources.E020_ContentDirHelp, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this);
        }

        private void btnSiteNameHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Resources.E021_SiteNameHelp, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information, this);
        }

        private void tabEQQ_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Dispatches to the install routine for the engine chosen in the type drop-down. Any other
        /// value does nothing.
        /// </summary>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            DBSystemName selectedDb = (DBSystemName)cboDbType.SelectedValue;
            if (selectedDb == DBSystemName.MSSQL)
            {
                InstallSQLServerSelection();
            }
            else if (selectedDb == DBSystemName.MySQL)
            {
                InstallMySQLSelection();
            }
            else if (selectedDb == DBSystemName.PostgreSQL)
            {
                InstallPostgreSQLSelection();
            }
        }
    }
}
