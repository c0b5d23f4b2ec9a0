/*
 * Runs the database and web-site steps of an installer form. It reads SQL Server or MySQL
 * connection details from the form's text boxes, checks the connection, logs the server version,
 * lists MySQL databases into a combo box, and runs folders of .sql scripts to create, upgrade or
 * remove the MySQL database. The fields _da and _mysqlDa hold the data-access object made by the
 * most recent connection check, so later database loads and script runs use whatever server that
 * check pointed at. Upgrades compare a build number read from the database with the number at the
 * end of each upgrade folder's name. Finally the web site is copied from the install package, and
 * its web.config gets new connection strings, the control folder path and the chosen database
 * type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Configuration;
using System.Web.Configuration;
using ValraRia.Events;
using Newtonsoft.Json;
using MetroFramework.Controls;
using MetroFramework.Forms;
using ValraRia.Model;
using ValraRia.Utilities;
using Constants = ValraRia.Utilities.Constants;
using EQQInstaller.DataAccess;
using Exception = System.Exception;
using Panel = System.Windows.Forms.Panel;
using ValraRia.DataAccess;
using System.Xml;
using System.Xml.Linq;
using System.ServiceProcess;

namespace ValraRia
{
    public partial class frmValraRia : MetroForm
    {
        #region Private Method

        /// <summary>
        /// Any argument left null or empty falls back to the form's fields, and the database falls
        /// back to "master". The method then replaces _da with a new SQL Server data-access object,
        /// so a call made only to test the connection still changes which server later calls use.
        /// Any exception, including one from building the connection string, gives false rather
        /// than reaching the caller.
        /// </summary>
        private bool CheckSQLServerConnection(bool isDatabaseStep = true, string sqlServerName = null, string databaseName = null, string sqlServerAdminAccount = null, string passwordSqlServerAdmin = null, bool isShowMessage = true)
        {
            try
            {
                if (string.IsNullOrEmpty(sqlServerName)) sqlServerName = txtSQLServer.Text;
                if (string.IsNullOrEmpty(databaseName)) databaseName = "master";
                if (string.IsNullOrEmpty(sqlServerAdminAccount)) sqlServerAdminAccount = txtSQLServerAdmin.Text;
                if (string.IsNullOrEmpty(passwordSqlServerAdmin)) passwordSqlServerAdmin = txtPasswordSQLServerAdmin.Text;
                string connectionString = Helper.GetConnectionString(sqlServerName, databaseName, sqlServerAdminAccount, passwordSqlServerAdmin, 10);
                _da = new SQLServerDataAccess(connectionString, this);

                // The wait cursor covers only the connection check. The version query below runs
                // after the cursor is back to normal.
                Cursor.Current = Cursors.WaitCursor;
                UpdateLogs(new Log("Checking SQL connection...", null));
                bool result = _da.CheckConnection(isShowMessage);
                Cursor.Current = Cursors.Default;

                UpdateLogs(new Log(string.Format("SQL connection status : {0}", result ? "OK" : "FAILED"), null));

                if (result)
                {
                    // The version is read and kept in _sqlServerVersion only after a successful
                    // check. An empty result is logged as UNKNOWN but stored as it came back.
                    _sqlServerVersion = _da.GetSQLServerVersion();
                    UpdateLogs(new Log(string.Format("SQL server version : {0}", string.IsNullOrEmpty(_sqlServerVersion) ? "UNKNOWN" : _sqlServerVersion), null));
                }

                return result;
            }
            catch
            {
                return false;
            }
        }

        #region MySQL 

        private void txtRepasswordEQQLogin_Leave(object sender, EventArgs e)
        {

        }

        private void txtPasswordEQQLogin_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The password is trimmed first, so leading or trailing spaces never count toward the
        /// rules. Empty or whitespace-only input gives false without running the regex.
        /// </summary>
        private bool ValidateEQQLoginPassword()
        {
            string password = txtPasswordEQQLogin.Text.Trim();
            bool isMatch = false;
            if (!string.IsNullOrEmpty(password))
            {
                // The pattern needs a lowercase letter, an uppercase letter, a digit or non-word
                // character, and at least 8 characters in total. For example, "Passw0rd" matches,
                // while "password1" fails because it has no uppercase letter. An underscore is a
                // word character, so it does not meet the digit-or-symbol rule.
                string pattern = @"(((?=.*\d)|(?=.*\W))(?=.*[a-z])(?=.*[A-Z])).{8,}";
                isMatch = new Regex(pattern).IsMatch(password);
            }
            return isMatch;
        }

        private void cbShowPassword_CheckStateChanged(object sender, EventArgs e)
        {
            if (cbShowPassword.Checked)
            {
                // Setting PasswordChar to '\0' shows the typed text as it is. '*' masks it again.
                txtPasswordEQQLogin.PasswordChar = '\0';
                txtRepasswordEQQLogin.PasswordChar = '\0';
            }
            else
            {
                txtPasswordEQQLogin.PasswordChar = '*';
                txtRepasswordEQQLogin.PasswordChar = '*';
            }
        }

        /// <summary>
        /// The checkbox works as the toggle state. When it is checked, a click reveals both
        /// password boxes, clears the box and shows the eyepasson image. When it is unchecked, a
        /// click masks both boxes, sets the box and shows eyepassoff. Either way, each click flips
        /// the state.
        /// </summary>
        private void btnEyePassword_Click(object sender, EventArgs e)
        {
            if (cbShowPassword.Checked)
            {
                txtPasswordEQQLogin.PasswordChar = '\0';
                txtRepasswordEQQLogin.PasswordChar = '\0';
                cbShowPassword.Checked = false;
                btnEyePassword.BackgroundImage = Properties.Resources.eyepasson;
            }
            else
            {
                txtPasswordEQQLogin.PasswordChar = '*';
                txtRepasswordEQQLogin.PasswordChar = '*';
                cbShowPassword.Checked = true;
                btnEyePassword.BackgroundImage = Properties.Resources.eyepassoff;
            }
        }

        private void btnPasswordHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Properties.Resources.E0016_RuleEQQLoginPassword, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnServerHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Properties.Resources.E018_ServerHelp, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void btnAdminHelp_Click(object sender, EventArgs e)
        {
            Helper.ShowMessage(Properties.Resources.E019_AdminHelp, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void rbSQLServer_CheckedChanged(object sender, EventArgs e)
        {
            pnlSQLServer.Visible = rbSQLServer.Checked;
        }

        /// <summary>
        /// Validate database information
        /// </summary>
        /// <returns></returns>
        private bool ValidateMySQLDatabaseInformation(bool isDatabaseStep)
        {
            // The checks run in a fixed order, and the first failure shows its own message and
            // returns false, so the user sees one problem at a time. Text made only of whitespace
            // counts as empty.
            if (string.IsNullOrEmpty(txtMySQLHostName.Text.Trim()))
            {
                Helper.ShowMessage(Properties.Resources.E022_InvalidMySQLHostName, Properties.Resources.Title_Common);
                return false;
            }

            if (string.IsNullOrEmpty(txtMySQLPort.Text.Trim()))
            {
                Helper.ShowMessage(Properties.Resources.E023_InvalidMySQLPort, Properties.Resources.Title_Common);
                return false;
            }

            if (string.IsNullOrEmpty(txtMySQLUserName.Text.Trim()))
            {
                Helper.ShowMessage(Properties.Resources.E024_InvalidMySQLUsername, Properties.Resources.Title_Common);
                return false;
            }

            if (string.IsNullOrEmpty(txtMySQLPass.Text.Trim()))
            {
                Helper.ShowMessage(Properties.Resources.E025_InvalidMySQLPass, Properties.Resources.Title_Common);
                return false;
            }

            if (string.IsNullOrEmpty(txtMySQLControlFolder.Text.Trim()))
            {
                Helper.ShowMessage(Properties.Resources.E013_InvalidEQQControlFolder, Properties.Resources.Title_Common);
                return false;
            }

            // The control folder must already exist on disk. A non-empty path that does not
            // resolve to an existing directory is rejected with the same message as an empty one.
            DirectoryInfo EQQControlFolder = new DirectoryInfo(txtMySQLControlFolder.Text.Trim());
            if (EQQControlFolder.Exists == false)
            {
                Helper.ShowMessage(Properties.Resources.E013_InvalidEQQControlFolder, Properties.Resources.Title_Common);
                return false;
            }

            // A database name is required only when the demo-only box is unchecked. In demo-only
            // mode the combo box is disabled and cleared, so an empty name is accepted.
            if (!cbMySQLDemoOnly.Checked && string.IsNullOrEmpty(cbbMySQLDatabase.Text))
            {
                Helper.ShowMessage(Properties.Resources.E012_InvalidDatabaseName, Properties.Resources.Title_Common);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the MySQL database combo box with the names in the first column of the result,
        /// sorted by name, and puts back the previous selection if that name is still listed. If
        /// the query gives no rows, the list is cleared and a warning is shown.
        /// </summary>
        public void LoadAllMySQLDatabaseName()
        {
            Cursor.Current = Cursors.WaitCursor;

            UpdateLogs(new Log("Loading database...", null));

            // The current selection is saved before DataSource is replaced, because binding a new
            // list resets the selected item.
            var value = string.Empty;
            if (cbbMySQLDatabase.SelectedIndex > -1)
                value = cbbMySQLDatabase.SelectedValue.ToString();

            string connectionString = Helper.GetMySQLConnectionString(txtMySQLHostName.Text, txtMySQLPort.Text, "sys", txtMySQLUserName.Text, txtMySQLPass.Text);

            // A new data-access object is built only when none exists. Otherwise the one from the
            // last CheckMySQLConnection is reused, so the connection string built above has no
            // effect in that case.
            if (_mysqlDa == null)
            {
                _mysqlDa = new MySQLDataAccess(connectionString, this);
            }

            var dt = _mysqlDa.GetDatabaseList();

            if (dt != null && dt.Rows.Count > 0)
            {
                var items = dt.AsEnumerable().Select(r => new Item
                {
                    Name = r[0].ToString(),
                    Value = r[0].ToString()
                }).ToList();               
                // The list is sorted with string.CompareTo, a culture-aware comparison, so the
                // display order follows the current culture rather than raw character codes.
                items.Sort((x, y) => { return x.Name.CompareTo(y.Name); });
                cbbMySQLDatabase.DataSource = items;
                cbbMySQLDatabase.DisplayMember = "Name";
                cbbMySQLDatabase.ValueMember = "Value";
                if (!string.IsNullOrEmpty(value))
                {
                    // Setting SelectedValue to a name that is no longer in the list simply leaves
                    // no matching item selected.
                    cbbMySQLDatabase.SelectedValue = value;
                }
            }
            else
            {
                cbbMySQLDatabase.DataSource = null;
                Helper.ShowMessage(Properties.Resources.I009_NoDatabaseFound, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            UpdateLogs(new Log("Done loading database.", null));

            Cursor.Current = Cursors.Default;

        }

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
        /// Returns true when nothing needs to run. This includes an installed build number of 0,
        /// which is what GetInstalledVersionBuildNumber returns when it cannot read or parse a
        /// build. Any exception shows its message and gives false.
        /// </summary>
        public bool ExecuteMySqlScriptsToUpgrade(List<string> list)
        {
            bool result = true;
            try
            {
                int installedVersionBuildNumber = GetInstalledVersionBuildNumber(Constants.DBSystemName.MySQL);

                if (installedVersionBuildNumber > 0)
                {

                    // A database at build 105 has UpdateProcedureDefiner run on it first, before
                    // any upgrade folders.
                    if (installedVersionBuildNumber == 105)
                    {
                        _mysqlDa.UpdateProcedureDefiner();
                    }

                    foreach (var item in list)
                    {
                        // Only folders whose trailing build number is greater than the installed
                        // one run. For example, with build 105 installed, a folder ending "ToB110"
                        // runs and one ending "ToB105" is skipped. Folders run in the order the
                        // caller's list gives.
                        if (IsNewerThanCurrentVersion(item, installedVersionBuildNumber))
                        {
                            string path = System.IO.Path.Combine(MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.MySQL), item);
                            // Scripts are read only from the subfolders of a qualifying folder. A
                            // folder for which IsContainFolder reports false adds nothing to the
                            // upgrade.
                            if (IsContainFolder(System.IO.Path.Combine(path)))
                            {
                                List<string> folders = GetAllSubFoldersInParentFolder(System.IO.Path.Combine(path));
                                foreach (var folder in folders)
                                {
                                    foreach (var file in Directory.GetFiles(System.IO.Path.Combine(path, folder), "*.sql"))
                                    {
                                        var script = File.ReadAllText(file);
                                        // The script runs before the AND, so every remaining
                                        // script still executes after a failure. The overall
                                        // result stays false once any script has failed.
                                        result = _mysqlDa.RunScriptFile(script) && result;
                                    }
                                }
                            }
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common);
                return false;
            }

            return result;
        }
        /// <summary>
        /// Runs every .sql file under each listed folder and stops at the first script that fails.
        /// Because the result starts as false, a list that runs no scripts at all also returns
        /// false.
        /// </summary>
        public bool ExecuteMySQLScriptsToCreateDB(List<string> list, string dbName = null)
        {

            bool result = false;
            try
            {
                foreach (var item in list)
                {
                    // A dbName of "EQQDemo" or "EQQuery" limits the run to list entries whose
                    // names contain that same text. Any other dbName, or none, runs every entry.
                    if (!string.IsNullOrEmpty(dbName) && dbName.Equals("EQQDemo") && item.Contains("EQQDemo") == false)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(dbName) && dbName.Equals("EQQuery") && item.Contains("EQQuery") == false)
                    {
                        continue;
                    }

                    string path = System.IO.Path.Combine(MakeValidScriptFolderPath(Constants.DBSystemName.MySQL), item);
                    // A folder with subfolders runs the scripts in each subfolder. Otherwise the
                    // .sql files directly inside the folder run.
                    if (IsContainFolder(path))
                    {
                        List<string> folders = GetAllSubFoldersInParentFolder(path);
                        foreach (var folder in folders)
                        {
                            foreach (var file in Directory.GetFiles(System.IO.Path.Combine(path, folder), "*.sql"))
                            {
                                var script = File.ReadAllText(file);
                                result = _mysqlDa.RunScriptFile(script);
                                if (!result)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var file in Directory.GetFiles(path, "*.sql"))
                        {
                            var script = File.ReadAllText(file);
                            // Only the file ending "2. EQQuery_Procedures.sql" goes through
                            // string.Format, with {0} replaced by the MySQL host name. That file
                            // must therefore double any literal braces. A FormatException from it
                            // is caught below and returns false.
                            if (file.EndsWith("2. EQQuery_Procedures.sql"))
                            {
                                script = string.Format(script, txtMySQLHostName.Text);
                            }
                            result = _mysqlDa.RunScriptFile(script);
                            if (!result)
                            {
                                return false;
                            }
                        }
                    }
                   
                }

            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common);
                return false;
            }
           
            return result;
        }

        /// <summary>
        /// Every .sql file in the folder goes through string.Format with the host name as {0}, so
        /// each uninstall script must escape literal braces by doubling them. A format or read
        /// error shows the message and returns false.
        /// </summary>
        public bool ExecuteMySQLScriptsToUninstall(string path, string hostName)
        {
            bool result = true;

            try
            {
                foreach (var file in Directory.GetFiles(path, "*.sql"))
                {
                    var script = File.ReadAllText(file);
                    result = _mysqlDa.RunScriptFile(string.Format(script, hostName));
                }
            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Works like CheckSQLServerConnection. Empty arguments fall back to the form's MySQL
        /// fields, the database defaults to "sys", and _mysqlDa is always replaced with an object
        /// for this connection before it is checked.
        /// </summary>
        private bool CheckMySQLConnection(bool isDatabaseStep = true, string hostName = null, string port = null, string databaseName = null, string user = null, string pass = null, bool isShowMessage = true)
        {
            try
            {
                if (string.IsNullOrEmpty(hostName)) hostName = txtMySQLHostName.Text;
                if (string.IsNullOrEmpty(port)) port = txtMySQLPort.Text;
                if (string.IsNullOrEmpty(databaseName)) databaseName = "sys";
                if (string.IsNullOrEmpty(user)) user = txtMySQLUserName.Text;
                if (string.IsNullOrEmpty(pass)) pass = txtMySQLPass.Text;

                Cursor.Current = Cursors.WaitCursor;

                UpdateLogs(new Log("Checking MySQL connection...", null));

                string connectionString = Helper.GetMySQLConnectionString(hostName, port, databaseName, user, pass);
                _mysqlDa = new MySQLDataAccess(connectionString, this);
                bool result = _mysqlDa.CheckConnection(isShowMessage);

                Cursor.Current = Cursors.Default;

                UpdateLogs(new Log(string.Format("MySQL connection status : {0}", result ? "OK" : "FAILED"), null));

                if (result)
                {
                    // The MySQL version is stored in _mySqlVersion only when the connection
                    // succeeds, so a failed check leaves the previous value in place.
                    _mySqlVersion = _mysqlDa.GetMySQLVersion();
                    UpdateLogs(new Log(string.Format("MySQL version : {0}", string.IsNullOrEmpty(_mySqlVersion) ? "UNKNOWN" : _mySqlVersion), null));
                }

                return result;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        private void rbMySQL_CheckedChanged(object sender, EventArgs e)
        {
            pnlMySQL.Visible = rbMySQL.Checked;
            // In a new install, upgrade mode is turned off and disabled and new mode is forced on,
            // so choosing MySQL cannot start an upgrade.
            if (_installMode == Constants.INSTALL_MODE.New)
            {
                rbMySQLUpgradeMode.Checked = false;
                rbMySQLUpgradeMode.Enabled = false;

                rbMySQLNewMode.Checked = true;
                rbMySQLNewMode.Enabled = true;
            }
        }
        private void txtMySQLHostName_Leave(object sender, EventArgs e)
        {
            // Select(0, 0) clears the highlighted text when the field loses focus.
            txtMySQLHostName.Select(0, 0);
            // Because the conditions short-circuit, the connection is attempted only after host,
            // port, user and password all hold non-whitespace text. Leaving any of the four MySQL
            // fields runs this same check and loads the database list unless demo-only is ticked.
            if (!string.IsNullOrEmpty(txtMySQLHostName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPort.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLUserName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPass.Text.Trim())
                && CheckMySQLConnection())
            {
                if (!cbMySQLDemoOnly.Checked)
                {
                    LoadAllMySQLDatabaseName();
                }
            }
        }

        private void txtMySQLPort_Leave(object sender, EventArgs e)
        {
            txtMySQLPort.Select(0, 0);
            if (!string.IsNullOrEmpty(txtMySQLHostName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPort.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLUserName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPass.Text.Trim())
                && CheckMySQLConnection())
            {
                if (!cbMySQLDemoOnly.Checked)
                {
                    LoadAllMySQLDatabaseName();
                }
            } 
        }

        private void txtMySQLUserName_Leave(object sender, EventArgs e)
        {
            txtMySQLUserName.Select(0, 0);
            if (!string.IsNullOrEmpty(txtMySQLHostName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPort.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLUserName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPass.Text.Trim())
                && CheckMySQLConnection())
            {
                if (!cbMySQLDemoOnly.Checked)
                {
                    LoadAllMySQLDatabaseName();
                }
            }
        }

        private void txtMySQLPass_Leave(object sender, EventArgs e)
        {
            txtMySQLPass.Select(0, 0);
            if (!string.IsNullOrEmpty(txtMySQLHostName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPort.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLUserName.Text.Trim())
                && !string.IsNullOrEmpty(txtMySQLPass.Text.Trim())
                && CheckMySQLConnection())
            {
                if (!cbMySQLDemoOnly.Checked)
                {
                    LoadAllMySQLDatabaseName();
                }
            }
        }

        /// <summary>
        /// The database list is rebuilt each time the combo box gets focus, so databases created
        /// after the last load appear.
        /// </summary>
        private void cbbMySQLDatabase_Enter(object sender, EventArgs e)
        {
            LoadAllMySQLDatabaseName();
        }

        private void cbMySQLDemoOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (cbMySQLDemoOnly.Checked)
            {
                cbbMySQLDatabase.Enabled = false;
                // SelectedIndex -1 empties the selection, so no database name is carried into the
                // demo-only install.
                cbbMySQLDatabase.SelectedIndex = -1;
            }
            else
            {
                cbbMySQLDatabase.Enabled = true;
            }
        }

        /// <summary>
        /// The checkbox holds the shown or hidden state. A click while it is checked reveals both
        /// EQQ login password boxes and clears it, and a click while it is unchecked masks them and
        /// sets it.
        /// </summary>
        private void btnMySQLEyePass_Click(object sender, EventArgs e)
        {
            if (cbMySQLShowPass.Checked)
            {
                txtMySQLEQQLoginPass.PasswordChar = '\0';
                txtMySQLEQQLoginConfirmPass.PasswordChar = '\0';
                cbMySQLShowPass.Checked = false;
                btnMySQLEyePass.BackgroundImage = Properties.Resources.eyepasson;
            }
            else
            {
                txtMySQLEQQLoginPass.PasswordChar = '*';
                txtMySQLEQQLoginConfirmPass.PasswordChar = '*';
                cbMySQLShowPass.Checked = true;
                btnMySQLEyePass.BackgroundImage = Properties.Resources.eyepassoff;
            }
        }

        private void SetUpClientData()
        {
            // Builds the SavedSQLObjects path under EQQControl inside the chosen MySQL control
            // folder and passes it to the data-access object together with "host:port" and the
            // selected database name. Nothing happens unless MySQL is the chosen database type.
            var path = txtMySQLControlFolder.Text;

            path = Path.Combine(path, "EQQControl", "SavedSQLObjects");

            if (rbMySQL.Checked)
            {
                _mysqlDa.SetUpClientData(txtMySQLHostName.Text + ":" + txtMySQLPort.Text, cbbMySQLDatabase.Text, path);
            }

        }


        private void TxtSiteNameValidating(object sender, CancelEventArgs e)
        {
            // A name made only of spaces counts as empty. Setting e.Cancel keeps focus in the
            // field until it has text.
            if (txtSiteName.Text.Trim() == "")
            {
                e.Cancel = true;
                Helper.ShowMessage(Properties.Resources.E004_InvalidSQLServerAdminPassword, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }

        /// <summary>
        /// Opens the web.config in webFolder by mapping that folder as the root virtual directory.
        /// The connection strings are written only if a test connection with the new settings
        /// succeeds, and a failed check leaves the file unchanged.
        /// </summary>
        public void ChangeConnectionString(string webFolder)
        {
            var fileMap = new VirtualDirectoryMapping(webFolder, true);            
            var wcfm = new WebConfigurationFileMap();
            wcfm.VirtualDirectories.Add("/", fileMap);          

            Configuration configuration = WebConfigurationManager.OpenMappedWebConfiguration(wcfm, "/");        
            ConnectionStringsSection webconfigSection = (ConnectionStringsSection)configuration.GetSection("connectionStrings");
            if (rbSQLServer.Checked)
            {
                var providerName = string.Format("{0}", "System.Data.SqlClient");
                var sqlServerHost = txtSQLServer.Text;
                var dbName = "EQQuery";
                var userName = "EQQLogin";
                var password = txtPasswordEQQLogin.Text;

                // The SQL Server strings always use the "EQQuery" database and the "EQQLogin"
                // account, with the password typed on the form, rather than the admin account used
                // for setup.
                var defaultconnectionString = Helper.GetConnectionString(sqlServerHost, dbName, userName,  password, 60);

                _da = new SQLServerDataAccess(defaultconnectionString, this);

                if (_da.CheckConnection())
                {
                    // If the site already has QQConnectionString, only that entry is replaced.
                    // Otherwise DefaultConnection and SQLServerEQQueryEntities are written
                    // instead.
                    if (webconfigSection.ConnectionStrings["QQConnectionString"] != null)
                    {
                        //Generate the new connection string
                        var newconnectionstring = new ConnectionStringSettings("QQConnectionString", defaultconnectionString, providerName);
                        // Any entry with the same name is removed before the add, so the add
                        // replaces an existing value instead of clashing with it.
                        webconfigSection.ConnectionStrings.Remove(newconnectionstring);
                        webconfigSection.ConnectionStrings.Add(newconnectionstring);
                    }
                    else
                    {                       
                        //Generate the new connection string
                        string defaultConnectionStr = Helper.GetDefaultConnectionString(sqlServerHost, dbName, userName,  password);
                        var newconnectionstring = new ConnectionStringSettings("DefaultConnection", defaultConnectionStr, providerName);
                        webconfigSection.ConnectionStrings.Remove(newconnectionstring);
                        webconfigSection.ConnectionStrings.Add(newconnectionstring);

                        //QQ Entities
                        string connectionStrQQEntities = Helper.GetEQQueryEntitiesConnectionString(sqlServerHost, dbName, userName, password);
                        var newconnString = new ConnectionStringSettings("SQLServerEQQueryEntities", connectionStrQQEntities, "System.Data.EntityClient");
                        webconfigSection.ConnectionStrings.Remove(newconnString);
                        webconfigSection.ConnectionStrings.Add(newconnString);
                    }
                    // Modified mode writes back only the changed settings. The data-access
                    // connection is then closed, because it was needed only for the check.
                    configuration.Save(ConfigurationSaveMode.Modified);
                    _da.CloseConnection();
                }

            }
            else if (rbMySQL.Checked)
            {
                // Connectivity is tested against "sys" with the admin credentials. The string
                // written to the site, however, uses the EQQLogin account and its password.
                string connectionString = Helper.GetMySQLConnectionString(txtMySQLHostName.Text, txtMySQLPort.Text, "sys",txtMySQLUserName.Text, txtMySQLPass.Text);
                _mysqlDa = new MySQLDataAccess(connectionString, this);
                if (_mysqlDa.CheckConnection())
                {

                    string connectionStrQQEntities = Helper.GetMySQLEQQueryEntitiesConnectionString(txtMySQLHostName.Text, txtMySQLPort.Text, "EQQLogin", txtMySQLEQQLoginPass.Text);
                    var newconnString = new ConnectionStringSettings("MySQLEQQueryEntities", connectionStrQQEntities, "System.Data.EntityClient");
                    webconfigSection.ConnectionStrings.Remove(newconnString);
                    webconfigSection.ConnectionStrings.Add(newconnString);

                    configuration.Save(ConfigurationSaveMode.Modified);
                    _mysqlDa.CloseConnection();
                }
            }
        }

        /// <summary>
        /// Writes the certificate path built from the control folder into the site's web.config and
        /// reads the installed version into _latestInstalledVersion for the database upgrade. For
        /// the applicationSettings layout, it also records the chosen database type.
        /// </summary>
        public void ChangeControlFolderValueInAppConfigSection(string webFolder)
        {
            var fileMap = new VirtualDirectoryMapping(webFolder, true);
            var wcfm = new WebConfigurationFileMap();
            wcfm.VirtualDirectories.Add("/", fileMap);

            Configuration configuration = WebConfigurationManager.OpenMappedWebConfiguration(wcfm, "/");
            string controlFolder = txtEQQControlFolder.Text;
            // The path is checked for a trailing backslash so that exactly one separator comes
            // before "EQQControl". For example, "C:\Data\" and "C:\Data" both become
            // "C:/Data/EQQControl/Certificate". An empty folder gives -1 on both sides of the
            // comparison below, which leaves only "EQQControl/Certificate".
            int index = controlFolder.LastIndexOf('\\');

            if (configuration.AppSettings.Settings["EqqControlFolder"] != null)
            {
                if (index == controlFolder.Length - 1)
                {
                    configuration.AppSettings.Settings["EqqControlFolder"].Value = controlFolder.Replace("\\", "/") + "EQQControl/Certificate";
                }
                else
                {
                    configuration.AppSettings.Settings["EqqControlFolder"].Value = controlFolder.Replace("\\", "/") + "/EQQControl/Certificate";
                }

                // In the appSettings layout the version comes from the EQQVersion key.
                _latestInstalledVersion = configuration.AppSettings.Settings["EQQVersion"].Value; //use for database upgrade
            }
            else
            {
                // When there is no EqqControlFolder appSetting, the same values are looked for in
                // this applicationSettings section. If the section is missing, nothing is changed
                // before the save.
                var settingsSection = configuration.GetSection("applicationSettings/WelveRio.Properties.Settings") as ClientSettingsSection;

                if (settingsSection != null)
                {
                    //EqqControlFolder
                    if (settingsSection.Settings.Get("EQQControlFolder") != null)
                    {
                        string newValue = "";
                        if (index == controlFolder.Length - 1)
                        {
                            newValue = controlFolder.Replace("\\", "/") + "EQQControl/Certificate";
                        }
                        else
                        {
                            newValue = controlFolder.Replace("\\", "/") + "/EQQControl/Certificate";
                        }

                        var targetvalue = settingsSection.Settings.Get("EQQControlFolder");
                        // A settings value is held as an XmlNode, so an empty <value/> element is
                        // read into an XmlDocument node, given the new text, and assigned as the
                        // setting's ValueXml.
                        var replacementValueElement = new XElement("value");
                        var replacementValue = new XmlDocument().ReadNode(replacementValueElement.CreateReader()) as XmlElement;
                        replacementValue.InnerText = newValue;
                        targetvalue.Value.ValueXml = replacementValue;
                    }

                    //Version
                    if (settingsSection.Settings.Get("AppVersion") != null)
                    {
                        _latestInstalledVersion = settingsSection.Settings.Get("AppVersion").Value.ValueXml.InnerText; //use for database upgrade
                    }

                    //Database type
                    string dbType = "";
                    if (rbSQLServer.Checked)
                    {
                        dbType = Constants.DBSystemName.MSSQL.ToString();
                    }
                    else if (rbMySQL.Checked)
                    {
                        dbType = Constants.DBSystemName.MySQL.ToString();
                    }
                    else if (rbOracle.Checked)
                    {
                        dbType = Constants.DBSystemName.Oracle.ToString();
                    }

                    if (settingsSection.Settings.Get("SystemDatabaseServerType") != null)
                    {
                        var targetvalue = settingsSection.Settings.Get("SystemDatabaseServerType");

                        var replacementValueElement = new XElement("value");
                        var replacementValue = new XmlDocument().ReadNode(replacementValueElement.CreateReader()) as XmlElement;
                        replacementValue.InnerText = dbType;
                        targetvalue.Value.ValueXml = replacementValue;
                    }
                    else
                    {
                        // If SystemDatabaseServerType does not exist, a new setting element is
                        // built with the same value node and added to the section.
                        var targetvalue = new SettingElement();
                        targetvalue.Name = "SystemDatabaseServerType";

                        var replacementValueElement = new XElement("value");
                        var replacementValue = new XmlDocument().ReadNode(replacementValueElement.CreateReader()) as XmlElement;
                        replacementValue.InnerText = dbType;
                        targetvalue.Value.ValueXml = replacementValue;
                        settingsSection.Settings.Add(targetvalue);

                    }


                }

            }

            configuration.Save(ConfigurationSaveMode.Modified);
        }
        /// <summary>
        /// Copies the packaged web site, grants the current Windows user full control of the copy,
        /// then rewrites its connection strings and its app settings, in that order. A failed copy
        /// returns false without touching any config. An exception is logged with the serialized
        /// error, shown, and returns false.
        /// </summary>
        private bool CopyWebAndChangeConnectionString()
        {
            bool result = false;
            if (!string.IsNullOrEmpty(txtPathWebSiteFolder.Text))
            {
                try
                {
                    var destFolder = Helper.FormatPath(txtPathWebSiteFolder.Text, "QuickQuery", this);
                    // The relative "InstallPackage" path is resolved against the process's working
                    // directory, not the folder the executable is in.
                    var sourceFolder = Path.GetFullPath(Path.Combine("InstallPackage", Helper.GetSetting("WebsiteFolder")));
                    if (CopyFolder(sourceFolder, destFolder))
                    {
                        Helper.AddDirectorySecurity(destFolder, WindowsIdentity.GetCurrent().Name, FileSystemRights.FullControl, AccessControlType.Allow);
                        ChangeConnectionString(destFolder);
                        ChangeControlFolderValueInAppConfigSection(destFolder);
                        result = true;
                    }


                }
                catch (Exception ex)
                {
                    UpdateLogs(new Log("CopyWebAndChangeConnectionString() Error", LogType.Error, JsonConvert.SerializeObject(ex)));
                    Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common);
                    result = false;
                }

            }
            else
            {
                Helper.ShowMessage(Properties.Resources.E006_InvalidDirectory, Properties.Resources.Title_Common);
                result = false;
            }
            return result;
        }
     
        #endregion
        /// <summary>
        /// Takes the text after the last "ToB" in the folder name as its build number. For example,
        /// "...ToB110" gives 110, which is newer than 105. If the text does not parse, the number
        /// stays 0, so the folder counts as newer only when dbVersion is negative.
        /// </summary>
        private bool IsNewerThanCurrentVersion(string folderVersion, int dbVersion)
        {
            int folderVer;
            Int32.TryParse(folderVersion.Substring(folderVersion.LastIndexOf("ToB") + 3), out folderVer);
            if (folderVer > dbVersion)
            {
                return true;

            }

            return false;
        }
        /// <summary>
        /// Reads the InstalledBuildLevel column of the first row. A value of "a-b-110" gives 110
        /// from its third part, and a plain "110" gives 110 directly. Any other number of
        /// dash-separated parts, or a value that does not parse, leaves the result at 0.
        /// </summary>
        private int GetInstalledVersionBuildNumber(Constants.DBSystemName dBSystem)
        {
            int installedBuildNumber = 0;

            DataTable dtinstalledVersion = null;
            if (dBSystem == Constants.DBSystemName.MSSQL)
            {
                dtinstalledVersion = _da.GetInstalledVersion();
            }
            else if (dBSystem == Constants.DBSystemName.MySQL)
            {
                dtinstalledVersion = _mysqlDa.GetInstalledVersion();
            }


            if (dtinstalledVersion.Columns["InstalledBuildLevel"] != null)
            {
                string[] array = new string[3];
                array = dtinstalledVersion.Rows[0]["InstalledBuildLevel"].ToString().Split('-');
                if (array != null)
                {
                    if (array.Length == 3)
                        Int32.TryParse(array[2], out installedBuildNumber);
                    else if (array.Length == 1)
                        Int32.TryParse(array[0], out installedBuildNumber);
                }

            }

            return installedBuildNumber;
        }

    }
}
