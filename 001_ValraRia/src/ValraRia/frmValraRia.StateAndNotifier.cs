/*
 * Holds state shared with the binding and SSL forms and provides the form's side of the logging,
 * message and data-access callbacks. It also copies control values into a model for the
 * installation helpers. UpdateLogs writes each log to three places: the log text box, the status
 * strip, and the _logs list, so all three stay in step for every non-null entry.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ValraRia.DataAccess;
using ValraRia.Helpers;
using ValraRia.Model;

namespace ValraRia
{
    public partial class frmValraRia
    {
        #region Shared with the binding and SSL forms
        /// <summary>
        /// BindingList raises change events, so controls bound to these lists update when the other
        /// forms add or remove entries.
        /// </summary>
        public BindingList<SiteBinding> siteBindings = new BindingList<SiteBinding>();
        public BindingList<InstalledProfile> installedProfiles = new BindingList<InstalledProfile>();
        public bool SSLRequire = false;
        public string ClientSSLFlag = string.Empty;
        #endregion

        public bool SavedLog { get; set; }
        public bool CanOpenURL { get; set; }
        public bool IsURLOpened { get; set; }

        #region IUserNotifier, IDataAccess
        public void UpdateLogs(Log log, bool addMoreDetail = false)
        {
            // A null log is ignored: the text box, status label and _logs are all left unchanged.
            if (log == null)
            {
                return;
            }
            // The newline is written before the text, so each entry starts on its own line after
            // the previous one.
            txtLogs.AppendText(Environment.NewLine + log.LogText);
            // Detail is shown only when the caller asks for it and it is not empty.
            if (addMoreDetail && !string.IsNullOrEmpty(log.LogDetail))
            {
                txtLogs.AppendText(Environment.NewLine + log.LogDetail);
            }
            // The status label shows only the latest LogText, never the detail.
            toolStripStatusLabel.Text = log.LogText;
            // Refresh repaints the strip at once, so the status can change while long synchronous
            // work is still running.
            statusStrip.Refresh();
            // _logs keeps the whole entry, including detail that was not displayed.
            _logs.Add(log);
        }

        public DialogResult ShowMessage(string text, string caption, MessageBoxIcon icon, bool isMetroUI = false)
        {
            // Always uses a single OK button, with this form as the owner.
            return Helper.ShowMessage(text, caption, MessageBoxButtons.OK, icon, this, isMetroUI);
        }

        public PostgreSQLDataAccess CreatePostgreSQLDataAccess(string connectionString, bool isMetroUI)
        {
            // Passes the form itself to the new data access object, along with the connection
            // string and UI flag.
            return new PostgreSQLDataAccess(connectionString, this, isMetroUI);
        }
        #endregion

        /// <summary>
        /// The values of the form's controls, for the installation helpers
        /// </summary>
        private ValraRiaModels MappingValraRiaModels()
        {
            // Reads the controls at call time, so later edits are not reflected. An unselected
            // cbDatabaseName maps to null. The PostgreSQL demo flag fills two properties from the
            // same checkbox.
            return new ValraRiaModels
            {
                cboDbTypeSelectedValue = cboDbType.SelectedValue,
                sQLServerModel = new ValraRiaSQLServerModel
                {
                    txtSQLServer = txtSQLServer.Text,
                    txtSQLServerAdmin = txtSQLServerAdmin.Text,
                    txtPasswordSQLServerAdmin = txtPasswordSQLServerAdmin.Text,
                    cbSeparateDbServerChecked = cbSeparateDbServer.Checked,
                    cbDemoChecked = cbDemo.Checked,
                    cbDatabaseNameEnabled = cbDatabaseName.Enabled,
                    cbDatabaseName = cbDatabaseName.SelectedValue?.ToString(),
                    txtPasswordEQQLogin = txtPasswordEQQLogin.Text,
                    txtRepasswordEQQLogin = txtRepasswordEQQLogin.Text,
                    txtEQQControlFolder = txtEQQControlFolder.Text,
                    txtSeparateDbLocation = txtSeparateDbLocation.Text
                },
                mySQLModel = new ValraRiaMySQLModel
                {
                    txtMySQLHostName = txtMySQLHostName.Text,
                    txtMySQLPort = txtMySQLPort.Text,
                    txtMySQLUserName = txtMySQLUserName.Text,
                    txtMySQLPass = txtMySQLPass.Text,
                    txtMySQLEQQLoginPass = txtMySQLEQQLoginPass.Text,
                    txtMySQLEQQLoginConfirmPass = txtMySQLEQQLoginConfirmPass.Text,
                    txtMySQLControlFolder = txtMySQLControlFolder.Text,
                    cbbMySQLDatabase = cbbMySQLDatabase.Text,
                    cbDemoChecked = cbMySQLDemoOnly.Checked
                },
                postgreModel = new ValraRiaPostgreModel
                {
                    txtPostgreServer = txtPostgreServer.Text,
                    txtPostgrePort = txtPostgrePort.Text,
                    txtPostgreUser = txtPostgreUser.Text,
                    txtPostgrePassword = txtPostgrePassword.Text,
                    txtPostgreEQQLoginPass = txtPostgreEQQLoginPass.Text,
                    txtPostgreEQQLoginConfirmPass = txtPostgreEQQLoginConfirmPass.Text,
                    txtPostgreControlFolder = txtPostgreControlFolder.Text,
                    cbDemoChecked = cbPostgreSQLDemoOnly.Checked,
                    cbbPostgreSQLDatabase = cbbPostgreSQLDatabase.Text,
                    cbPostgreSQLDemoOnlyChecked = cbPostgreSQLDemoOnly.Checked
                }
            };
        }
    }
}
