namespace ValraRia
{
    public partial class frmValraRia : MetroFramework.Forms.MetroForm, ValraRia.Model.IUserNotifier, ValraRia.Model.IDataAccess
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            this.tabEQQ = new MetroFramework.Controls.MetroTabControl();
            this.tabPageDatabase = new MetroFramework.Controls.MetroTabPage();
            this.metroButton1 = new MetroFramework.Controls.MetroButton();
            this.metroLabel3 = new MetroFramework.Controls.MetroLabel();
            this.btnNext = new MetroFramework.Controls.MetroButton();
            this.cboDbType = new MetroFramework.Controls.MetroComboBox();
            this.btnShowHideLog = new MetroFramework.Controls.MetroButton();
            this.pnlPostgreSQL = new MetroFramework.Controls.MetroPanel();
            this.btnPostgreSQLEyePass = new MetroFramework.Controls.MetroButton();
            this.cbPostgreSQLShowPass = new MetroFramework.Controls.MetroCheckBox();
            this.cbPostgreSQLDemoOnly = new MetroFramework.Controls.MetroCheckBox();
            this.btnPostgreSQLEyePassServer = new MetroFramework.Controls.MetroButton();
            this.cbbPostgreSQLDatabase = new MetroFramework.Controls.MetroComboBox();
            this.metroButton6 = new MetroFramework.Controls.MetroButton();
            this.metroButton4 = new MetroFramework.Controls.MetroButton();
            this.lblPostgreServer = new MetroFramework.Controls.MetroLabel();
            this.txtPostgreServer = new MetroFramework.Controls.MetroTextBox();
            this.lblPostgrePort = new MetroFramework.Controls.MetroLabel();
            this.txtPostgrePort = new MetroFramework.Controls.MetroTextBox();
            this.lblPostgreUser = new MetroFramework.Controls.MetroLabel();
            this.txtPostgreUser = new MetroFramework.Controls.MetroTextBox();
            this.lblPostgrePassword = new MetroFramework.Controls.MetroLabel();
            this.txtPostgrePassword = new MetroFramework.Controls.MetroTextBox();
            this.lblPostgreDatabase = new MetroFramework.Controls.MetroLabel();
            this.lblPostgreEQQPass = new MetroFramework.Controls.MetroLabel();
            this.txtPostgreEQQLoginPass = new MetroFramework.Controls.MetroTextBox();
            this.lblPostgreEQQConfirmPass = new MetroFramework.Controls.MetroLabel();
            this.txtPostgreEQQLoginConfirmPass = new MetroFramework.Controls.MetroTextBox();
            this.lblPostgreControlFolder = new MetroFramework.Controls.MetroLabel();
            this.txtPostgreControlFolder = new MetroFramework.Controls.MetroTextBox();
            this.btnPostgreControlFolder = new MetroFramework.Controls.MetroButton();
            this.lblPostgreInstallMode = new MetroFramework.Controls.MetroLabel();
            this.pnlPostgreInstallMode = new MetroFramework.Controls.MetroPanel();
            this.rbPostgreNew = new MetroFramework.Controls.MetroRadioButton();
            this.rbPostgreUpgrade = new MetroFramework.Controls.MetroRadioButton();
            this.cbShowPasswordPostgreSQLServer = new MetroFramework.Controls.MetroCheckBox();
            this.pnlSQLServer = new MetroFramework.Drawing.Html.HtmlPanel();
            this.lblLocationEQQControl = new MetroFramework.Controls.MetroLabel();
            this.btnEyePasswordServer = new MetroFramework.Controls.MetroButton();
            this.txtSeparateDbLocation = new MetroFramework.Controls.MetroTextBox();
            this.cbSeparateDbServer = new MetroFramework.Controls.MetroCheckBox();
            this.lblSQLServer = new MetroFramework.Controls.MetroLabel();
            this.txtSQLServer = new MetroFramework.Controls.MetroTextBox();
            this.lblSQLServerAdmin = new MetroFramework.Controls.MetroLabel();
            this.txtSQLServerAdmin = new MetroFramework.Controls.MetroTextBox();
            this.lblPasswordSQLServerAdmin = new MetroFramework.Controls.MetroLabel();
            this.txtPasswordSQLServerAdmin = new MetroFramework.Controls.MetroTextBox();
            this.lblDatabaseName = new MetroFramework.Controls.MetroLabel();
            this.btnEyePassword = new MetroFramework.Controls.MetroButton();
            this.lblPasswordEQQLogin = new MetroFramework.Controls.MetroLabel();
            this.btnAdminHelp = new MetroFramework.Controls.MetroButton();
            this.txtPasswordEQQLogin = new MetroFramework.Controls.MetroTextBox();
            this.btnServerHelp = new MetroFramework.Controls.MetroButton();
            this.lblRepasswordEQQLogin = new MetroFramework.Controls.MetroLabel();
            this.metroPanel2 = new MetroFramework.Controls.MetroPanel();
            this.rbUseScript = new MetroFramework.Controls.MetroRadioButton();
            this.rbUseStdBkp = new MetroFramework.Controls.MetroRadioButton();
            this.txtRepasswordEQQLogin = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel2 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel1 = new MetroFramework.Controls.MetroLabel();
            this.txtEQQControlFolder = new MetroFramework.Controls.MetroTextBox();
            this.btnPasswordHelp = new MetroFramework.Controls.MetroButton();
            this.cbDemo = new MetroFramework.Controls.MetroCheckBox();
            this.cbDatabaseName = new MetroFramework.Controls.MetroComboBox();
            this.cbShowPassword = new MetroFramework.Controls.MetroCheckBox();
            this.cbShowPasswordServer = new MetroFramework.Controls.MetroCheckBox();
            this.metroPanel1 = new MetroFramework.Controls.MetroPanel();
            this.rbSQLServerUpgrade = new MetroFramework.Controls.MetroRadioButton();
            this.rbSQLServerNew = new MetroFramework.Controls.MetroRadioButton();
            this.btnBrowseEQQControl = new MetroFramework.Controls.MetroButton();
            this.pnlMySQL = new MetroFramework.Drawing.Html.HtmlPanel();
            this.btnMySQLEyePassServer = new MetroFramework.Controls.MetroButton();
            this.btnMySQLEyePass = new MetroFramework.Controls.MetroButton();
            this.metroLabel11 = new MetroFramework.Controls.MetroLabel();
            this.txtMySQLEQQLoginPass = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel12 = new MetroFramework.Controls.MetroLabel();
            this.txtMySQLEQQLoginConfirmPass = new MetroFramework.Controls.MetroTextBox();
            this.metroButton5 = new MetroFramework.Controls.MetroButton();
            this.metroLabel10 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel9 = new MetroFramework.Controls.MetroLabel();
            this.metroPanel4 = new MetroFramework.Controls.MetroPanel();
            this.rbMySQLUpgradeMode = new MetroFramework.Controls.MetroRadioButton();
            this.rbMySQLNewMode = new MetroFramework.Controls.MetroRadioButton();
            this.txtMySQLPort = new MetroFramework.Controls.MetroTextBox();
            this.metroButton2 = new MetroFramework.Controls.MetroButton();
            this.metroLabel8 = new MetroFramework.Controls.MetroLabel();
            this.metroButton3 = new MetroFramework.Controls.MetroButton();
            this.txtMySQLHostName = new MetroFramework.Controls.MetroTextBox();
            this.cbMySQLShowPass = new MetroFramework.Controls.MetroCheckBox();
            this.metroLabel7 = new MetroFramework.Controls.MetroLabel();
            this.btnMySQLControlFolder = new MetroFramework.Controls.MetroButton();
            this.txtMySQLUserName = new MetroFramework.Controls.MetroTextBox();
            this.cbbMySQLDatabase = new MetroFramework.Controls.MetroComboBox();
            this.metroLabel6 = new MetroFramework.Controls.MetroLabel();
            this.cbMySQLDemoOnly = new MetroFramework.Controls.MetroCheckBox();
            this.txtMySQLPass = new MetroFramework.Controls.MetroTextBox();
            this.txtMySQLControlFolder = new MetroFramework.Controls.MetroTextBox();
            this.metroLabel5 = new MetroFramework.Controls.MetroLabel();
            this.metroLabel4 = new MetroFramework.Controls.MetroLabel();
            this.tabPageWebsite = new MetroFramework.Controls.MetroTabPage();
            this.btnSiteNameHelp = new MetroFramework.Controls.MetroButton();
            this.btnReloadAppPool = new MetroFramework.Controls.MetroButton();
            this.tabControlBinding = new MetroFramework.Controls.MetroTabControl();
            this.tabPageBinding = new MetroFramework.Controls.MetroTabPage();
            this.btnSSLSetting = new MetroFramework.Controls.MetroButton();
            this.btnBindingRemove = new MetroFramework.Controls.MetroButton();
            this.btnBindingEdit = new MetroFramework.Controls.MetroButton();
            this.btnBindingAdd = new MetroFramework.Controls.MetroButton();
            this.gridBinding = new MetroFramework.Controls.MetroGrid();
            this.BindingType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BindingHostName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BindingPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BindingIPAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BindingSSLCertificate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnInstall = new MetroFramework.Controls.MetroButton();
            this.tabControlContentDirectory = new MetroFramework.Controls.MetroTabControl();
            this.tabPageContentDirectory = new MetroFramework.Controls.MetroTabPage();
            this.btnContentDirHelp = new MetroFramework.Controls.MetroButton();
            this.btnBrowseWebsiteFolder = new MetroFramework.Controls.MetroButton();
            this.txtPathWebSiteFolder = new MetroFramework.Controls.MetroTextBox();
            this.lblLocationForWebFolder = new MetroFramework.Controls.MetroLabel();
            this.lblApplicationPool = new MetroFramework.Controls.MetroLabel();
            this.cbApplicationPool = new MetroFramework.Controls.MetroComboBox();
            this.txtSiteName = new MetroFramework.Controls.MetroTextBox();
            this.lblSiteName = new MetroFramework.Controls.MetroLabel();
            this.cbShowPasswordMysqlServer = new MetroFramework.Controls.MetroCheckBox();
            this.txtLogs = new MetroFramework.Controls.MetroTextBox();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolTipOrigin = new System.Windows.Forms.ToolTip(this.components);
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tabEQQ.SuspendLayout();
            this.tabPageDatabase.SuspendLayout();
            this.pnlPostgreSQL.SuspendLayout();
            this.pnlPostgreInstallMode.SuspendLayout();
            this.pnlSQLServer.SuspendLayout();
            this.metroPanel2.SuspendLayout();
            this.metroPanel1.SuspendLayout();
            this.pnlMySQL.SuspendLayout();
            this.metroPanel4.SuspendLayout();
            this.tabPageWebsite.SuspendLayout();
            this.tabControlBinding.SuspendLayout();
            this.tabPageBinding.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBinding)).BeginInit();
            this.tabControlContentDirectory.SuspendLayout();
            this.tabPageContentDirectory.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabEQQ
            // 
            this.tabEQQ.Controls.Add(this.tabPageDatabase);
            this.tabEQQ.Controls.Add(this.tabPageWebsite);
            this.tabEQQ.FontWeight = MetroFramework.MetroTabControlWeight.Regular;
            this.tabEQQ.Location = new System.Drawing.Point(1, 74);
            this.tabEQQ.Name = "tabEQQ";
            this.tabEQQ.SelectedIndex = 0;
            this.tabEQQ.Size = new System.Drawing.Size(472, 585);
            this.tabEQQ.TabIndex = 0;
            this.tabEQQ.UseSelectable = true;
            this.tabEQQ.SelectedIndexChanged += new System.EventHandler(this.tabEQQ_SelectedIndexChanged);
            // 
            // tabPageDatabase
            // 
            this.tabPageDatabase.Controls.Add(this.metroButton1);
            this.tabPageDatabase.Controls.Add(this.metroLabel3);
            this.tabPageDatabase.Controls.Add(this.btnNext);
            this.tabPageDatabase.Controls.Add(this.cboDbType);
            this.tabPageDatabase.Controls.Add(this.btnShowHideLog);
            this.tabPageDatabase.Controls.Add(this.pnlPostgreSQL);
            this.tabPageDatabase.Controls.Add(this.pnlSQLServer);
            this.tabPageDatabase.Controls.Add(this.pnlMySQL);
            this.tabPageDatabase.HorizontalScrollbarBarColor = true;
            this.tabPageDatabase.HorizontalScrollbarHighlightOnWheel = false;
            this.tabPageDatabase.HorizontalScrollbarSize = 10;
            this.tabPageDatabase.Location = new System.Drawing.Point(4, 38);
            this.tabPageDatabase.Name = "tabPageDatabase";
            this.tabPageDatabase.Size = new System.Drawing.Size(464, 543);
            this.tabPageDatabase.TabIndex = 0;
            this.tabPageDatabase.Tag = "0";
            this.tabPageDatabase.Text = "Database";
            this.tabPageDatabase.VerticalScrollbarBarColor = true;
            this.tabPageDatabase.VerticalScrollbarHighlightOnWheel = false;
            this.tabPageDatabase.VerticalScrollbarSize = 10;
            // 
            // metroButton1
            // 
            this.metroButton1.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton1.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton1.Location = new System.Drawing.Point(116, 14);
            this.metroButton1.Name = "metroButton1";
            this.metroButton1.Size = new System.Drawing.Size(15, 15);
            this.metroButton1.TabIndex = 31;
            this.metroButton1.Text = "?";
            this.toolTipOrigin.SetToolTip(this.metroButton1, "Choose a server you want to install EQQ");
            this.metroButton1.UseCustomBackColor = true;
            this.metroButton1.UseSelectable = true;
            // 
            // metroLabel3
            // 
            this.metroLabel3.AutoSize = true;
            this.metroLabel3.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel3.Location = new System.Drawing.Point(13, 10);
            this.metroLabel3.Name = "metroLabel3";
            this.metroLabel3.Size = new System.Drawing.Size(101, 19);
            this.metroLabel3.TabIndex = 30;
            this.metroLabel3.Text = "Database Type:";
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(374, 454);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 29);
            this.btnNext.TabIndex = 19;
            this.btnNext.Text = "Next";
            this.btnNext.UseSelectable = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // cboDbType
            // 
            this.cboDbType.FormattingEnabled = true;
            this.cboDbType.ItemHeight = 23;
            this.cboDbType.Location = new System.Drawing.Point(246, 1);
            this.cboDbType.Name = "cboDbType";
            this.cboDbType.Size = new System.Drawing.Size(206, 29);
            this.cboDbType.TabIndex = 1;
            this.cboDbType.UseSelectable = true;
            this.cboDbType.SelectedIndexChanged += new System.EventHandler(this.cboDbType_SelectedIndexChanged);
            // 
            // btnShowHideLog
            // 
            this.btnShowHideLog.Location = new System.Drawing.Point(18, 494);
            this.btnShowHideLog.Name = "btnShowHideLog";
            this.btnShowHideLog.Size = new System.Drawing.Size(75, 23);
            this.btnShowHideLog.TabIndex = 20;
            this.btnShowHideLog.Text = "Show Logs";
            this.btnShowHideLog.UseSelectable = true;
            this.btnShowHideLog.Click += new System.EventHandler(this.btnShowHideLog_Click);
            // 
            // pnlPostgreSQL
            // 
            this.pnlPostgreSQL.Controls.Add(this.btnPostgreSQLEyePass);
            this.pnlPostgreSQL.Controls.Add(this.cbPostgreSQLShowPass);
            this.pnlPostgreSQL.Controls.Add(this.cbPostgreSQLDemoOnly);
            this.pnlPostgreSQL.Controls.Add(this.btnPostgreSQLEyePassServer);
            this.pnlPostgreSQL.Controls.Add(this.cbbPostgreSQLDatabase);
            this.pnlPostgreSQL.Controls.Add(this.metroButton6);
            this.pnlPostgreSQL.Controls.Add(this.metroButton4);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgreServer);
            this.pnlPostgreSQL.Controls.Add(this.txtPostgreServer);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgrePort);
            this.pnlPostgreSQL.Controls.Add(this.txtPostgrePort);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgreUser);
            this.pnlPostgreSQL.Controls.Add(this.txtPostgreUser);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgrePassword);
            this.pnlPostgreSQL.Controls.Add(this.txtPostgrePassword);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgreDatabase);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgreEQQPass);
            this.pnlPostgreSQL.Controls.Add(this.txtPostgreEQQLoginPass);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgreEQQConfirmPass);
            this.pnlPostgreSQL.Controls.Add(this.txtPostgreEQQLoginConfirmPass);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgreControlFolder);
            this.pnlPostgreSQL.Controls.Add(this.txtPostgreControlFolder);
            this.pnlPostgreSQL.Controls.Add(this.btnPostgreControlFolder);
            this.pnlPostgreSQL.Controls.Add(this.lblPostgreInstallMode);
            this.pnlPostgreSQL.Controls.Add(this.pnlPostgreInstallMode);
            this.pnlPostgreSQL.Controls.Add(this.cbShowPasswordPostgreSQLServer);
            this.pnlPostgreSQL.HorizontalScrollbarBarColor = true;
            this.pnlPostgreSQL.HorizontalScrollbarHighlightOnWheel = false;
            this.pnlPostgreSQL.HorizontalScrollbarSize = 10;
            this.pnlPostgreSQL.Location = new System.Drawing.Point(15, 35);
            this.pnlPostgreSQL.Name = "pnlPostgreSQL";
            this.pnlPostgreSQL.Size = new System.Drawing.Size(443, 413);
            this.pnlPostgreSQL.TabIndex = 39;
            this.pnlPostgreSQL.VerticalScrollbarBarColor = true;
            this.pnlPostgreSQL.VerticalScrollbarHighlightOnWheel = false;
            this.pnlPostgreSQL.VerticalScrollbarSize = 10;
            this.pnlPostgreSQL.Visible = false;
            // 
            // btnPostgreSQLEyePass
            // 
            this.btnPostgreSQLEyePass.BackgroundImage = global::ValraRia.Properties.Resources.eyepassoff;
            this.btnPostgreSQLEyePass.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPostgreSQLEyePass.Location = new System.Drawing.Point(404, 203);
            this.btnPostgreSQLEyePass.Name = "btnPostgreSQLEyePass";
            this.btnPostgreSQLEyePass.Size = new System.Drawing.Size(34, 29);
            this.btnPostgreSQLEyePass.TabIndex = 57;
            this.btnPostgreSQLEyePass.UseSelectable = true;
            this.btnPostgreSQLEyePass.Click += new System.EventHandler(this.btnPostgreSQLEyePass_Click);
            // 
            // cbPostgreSQLShowPass
            // 
            this.cbPostgreSQLShowPass.AutoSize = true;
            this.cbPostgreSQLShowPass.Checked = true;
            this.cbPostgreSQLShowPass.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPostgreSQLShowPass.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbPostgreSQLShowPass.Location = new System.Drawing.Point(63, 180);
            this.cbPostgreSQLShowPass.Name = "cbPostgreSQLShowPass";
            this.cbPostgreSQLShowPass.Size = new System.Drawing.Size(120, 19);
            this.cbPostgreSQLShowPass.TabIndex = 50;
            this.cbPostgreSQLShowPass.Text = "Show Password";
            this.cbPostgreSQLShowPass.UseSelectable = true;
            this.cbPostgreSQLShowPass.Visible = false;
            // 
            // cbPostgreSQLDemoOnly
            // 
            this.cbPostgreSQLDemoOnly.AutoSize = true;
            this.cbPostgreSQLDemoOnly.Checked = true;
            this.cbPostgreSQLDemoOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPostgreSQLDemoOnly.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbPostgreSQLDemoOnly.Location = new System.Drawing.Point(230, 180);
            this.cbPostgreSQLDemoOnly.Name = "cbPostgreSQLDemoOnly";
            this.cbPostgreSQLDemoOnly.Size = new System.Drawing.Size(95, 19);
            this.cbPostgreSQLDemoOnly.TabIndex = 49;
            this.cbPostgreSQLDemoOnly.Text = "Demo Only";
            this.cbPostgreSQLDemoOnly.UseSelectable = true;
            this.cbPostgreSQLDemoOnly.CheckedChanged += new System.EventHandler(this.cbPostgreSQLDemoOnly_CheckedChanged);
            // 
            // btnPostgreSQLEyePassServer
            // 
            this.btnPostgreSQLEyePassServer.BackgroundImage = global::ValraRia.Properties.Resources.eyepassoff;
            this.btnPostgreSQLEyePassServer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPostgreSQLEyePassServer.Location = new System.Drawing.Point(403, 108);
            this.btnPostgreSQLEyePassServer.Name = "btnPostgreSQLEyePassServer";
            this.btnPostgreSQLEyePassServer.Size = new System.Drawing.Size(34, 29);
            this.btnPostgreSQLEyePassServer.TabIndex = 48;
            this.btnPostgreSQLEyePassServer.UseSelectable = true;
            this.btnPostgreSQLEyePassServer.Click += new System.EventHandler(this.btnPostgreSQLEyePassServer_Click);
            // 
            // cbbPostgreSQLDatabase
            // 
            this.cbbPostgreSQLDatabase.Enabled = false;
            this.cbbPostgreSQLDatabase.FormattingEnabled = true;
            this.cbbPostgreSQLDatabase.ItemHeight = 23;
            this.cbbPostgreSQLDatabase.Location = new System.Drawing.Point(230, 143);
            this.cbbPostgreSQLDatabase.Name = "cbbPostgreSQLDatabase";
            this.cbbPostgreSQLDatabase.Size = new System.Drawing.Size(207, 29);
            this.cbbPostgreSQLDatabase.TabIndex = 47;
            this.cbbPostgreSQLDatabase.UseSelectable = true;
            this.cbbPostgreSQLDatabase.Enter += new System.EventHandler(this.cbbPostgreSQLDatabase_Enter);
            // 
            // metroButton6
            // 
            this.metroButton6.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton6.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton6.Location = new System.Drawing.Point(154, 209);
            this.metroButton6.Name = "metroButton6";
            this.metroButton6.Size = new System.Drawing.Size(15, 15);
            this.metroButton6.TabIndex = 46;
            this.metroButton6.Text = "?";
            this.toolTipOrigin.SetToolTip(this.metroButton6, "Password must contain at least one upper case letter, one lower case letter, one digit or one special symbol and minimum length is 8 characters");
            this.metroButton6.UseCustomBackColor = true;
            this.metroButton6.UseSelectable = true;
            // 
            // metroButton4
            // 
            this.metroButton4.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton4.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton4.Location = new System.Drawing.Point(63, 11);
            this.metroButton4.Name = "metroButton4";
            this.metroButton4.Size = new System.Drawing.Size(15, 15);
            this.metroButton4.TabIndex = 40;
            this.metroButton4.Text = "?";
            this.toolTipOrigin.SetToolTip(this.metroButton4, "Example: localhost");
            this.metroButton4.UseCustomBackColor = true;
            this.metroButton4.UseSelectable = true;
            // 
            // lblPostgreServer
            // 
            this.lblPostgreServer.AutoSize = true;
            this.lblPostgreServer.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgreServer.Location = new System.Drawing.Point(-1, 7);
            this.lblPostgreServer.Name = "lblPostgreServer";
            this.lblPostgreServer.Size = new System.Drawing.Size(47, 19);
            this.lblPostgreServer.TabIndex = 27;
            this.lblPostgreServer.Text = "Server";
            // 
            // txtPostgreServer
            // 
            this.txtPostgreServer.CustomButton.Image = null;
            this.txtPostgreServer.CustomButton.Location = new System.Drawing.Point(179, 1);
            this.txtPostgreServer.CustomButton.Name = "";
            this.txtPostgreServer.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPostgreServer.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPostgreServer.CustomButton.TabIndex = 1;
            this.txtPostgreServer.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPostgreServer.CustomButton.UseSelectable = true;
            this.txtPostgreServer.CustomButton.Visible = false;
            this.txtPostgreServer.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPostgreServer.Lines = new string[] { "localhost" };
            this.txtPostgreServer.Location = new System.Drawing.Point(230, 1);
            this.txtPostgreServer.MaxLength = 32767;
            this.txtPostgreServer.Name = "txtPostgreServer";
            this.txtPostgreServer.PasswordChar = '\0';
            this.txtPostgreServer.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPostgreServer.SelectedText = "";
            this.txtPostgreServer.SelectionLength = 0;
            this.txtPostgreServer.SelectionStart = 0;
            this.txtPostgreServer.ShortcutsEnabled = true;
            this.txtPostgreServer.Size = new System.Drawing.Size(207, 29);
            this.txtPostgreServer.TabIndex = 28;
            this.txtPostgreServer.Text = "localhost";
            this.txtPostgreServer.UseSelectable = true;
            this.txtPostgreServer.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPostgreServer.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtPostgreServer.Leave += new System.EventHandler(this.txtPostgreSQLHostName_Leave);
            // 
            // lblPostgrePort
            // 
            this.lblPostgrePort.AutoSize = true;
            this.lblPostgrePort.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgrePort.Location = new System.Drawing.Point(0, 39);
            this.lblPostgrePort.Name = "lblPostgrePort";
            this.lblPostgrePort.Size = new System.Drawing.Size(34, 19);
            this.lblPostgrePort.TabIndex = 29;
            this.lblPostgrePort.Text = "Port";
            // 
            // txtPostgrePort
            // 
            this.txtPostgrePort.CustomButton.Image = null;
            this.txtPostgrePort.CustomButton.Location = new System.Drawing.Point(28, 1);
            this.txtPostgrePort.CustomButton.Name = "";
            this.txtPostgrePort.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPostgrePort.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPostgrePort.CustomButton.TabIndex = 1;
            this.txtPostgrePort.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPostgrePort.CustomButton.UseSelectable = true;
            this.txtPostgrePort.CustomButton.Visible = false;
            this.txtPostgrePort.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPostgrePort.Lines = new string[] { "5432" };
            this.txtPostgrePort.Location = new System.Drawing.Point(230, 36);
            this.txtPostgrePort.MaxLength = 32767;
            this.txtPostgrePort.Name = "txtPostgrePort";
            this.txtPostgrePort.PasswordChar = '\0';
            this.txtPostgrePort.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPostgrePort.SelectedText = "";
            this.txtPostgrePort.SelectionLength = 0;
            this.txtPostgrePort.SelectionStart = 0;
            this.txtPostgrePort.ShortcutsEnabled = true;
            this.txtPostgrePort.Size = new System.Drawing.Size(56, 29);
            this.txtPostgrePort.TabIndex = 30;
            this.txtPostgrePort.Text = "5432";
            this.txtPostgrePort.UseSelectable = true;
            this.txtPostgrePort.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPostgrePort.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtPostgrePort.Leave += new System.EventHandler(this.txtPostgreSQLPort_Leave);
            // 
            // lblPostgreUser
            // 
            this.lblPostgreUser.AutoSize = true;
            this.lblPostgreUser.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgreUser.Location = new System.Drawing.Point(-1, 77);
            this.lblPostgreUser.Name = "lblPostgreUser";
            this.lblPostgreUser.Size = new System.Drawing.Size(81, 19);
            this.lblPostgreUser.TabIndex = 31;
            this.lblPostgreUser.Text = "Admin User";
            // 
            // txtPostgreUser
            // 
            this.txtPostgreUser.CustomButton.Image = null;
            this.txtPostgreUser.CustomButton.Location = new System.Drawing.Point(179, 1);
            this.txtPostgreUser.CustomButton.Name = "";
            this.txtPostgreUser.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPostgreUser.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPostgreUser.CustomButton.TabIndex = 1;
            this.txtPostgreUser.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPostgreUser.CustomButton.UseSelectable = true;
            this.txtPostgreUser.CustomButton.Visible = false;
            this.txtPostgreUser.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPostgreUser.Lines = new string[] { "postgres" };
            this.txtPostgreUser.Location = new System.Drawing.Point(230, 71);
            this.txtPostgreUser.MaxLength = 32767;
            this.txtPostgreUser.Name = "txtPostgreUser";
            this.txtPostgreUser.PasswordChar = '\0';
            this.txtPostgreUser.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPostgreUser.SelectedText = "";
            this.txtPostgreUser.SelectionLength = 0;
            this.txtPostgreUser.SelectionStart = 0;
            this.txtPostgreUser.ShortcutsEnabled = true;
            this.txtPostgreUser.Size = new System.Drawing.Size(207, 29);
            this.txtPostgreUser.TabIndex = 32;
            this.txtPostgreUser.Text = "postgres";
            this.txtPostgreUser.UseSelectable = true;
            this.txtPostgreUser.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPostgreUser.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtPostgreUser.Leave += new System.EventHandler(this.txtPostgreSQLUserName_Leave);
            // 
            // lblPostgrePassword
            // 
            this.lblPostgrePassword.AutoSize = true;
            this.lblPostgrePassword.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgrePassword.Location = new System.Drawing.Point(-1, 115);
            this.lblPostgrePassword.Name = "lblPostgrePassword";
            this.lblPostgrePassword.Size = new System.Drawing.Size(111, 19);
            this.lblPostgrePassword.TabIndex = 33;
            this.lblPostgrePassword.Text = "Admin Password";
            // 
            // txtPostgrePassword
            // 
            this.txtPostgrePassword.CustomButton.Image = null;
            this.txtPostgrePassword.CustomButton.Location = new System.Drawing.Point(147, 1);
            this.txtPostgrePassword.CustomButton.Name = "";
            this.txtPostgrePassword.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPostgrePassword.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPostgrePassword.CustomButton.TabIndex = 1;
            this.txtPostgrePassword.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPostgrePassword.CustomButton.UseSelectable = true;
            this.txtPostgrePassword.CustomButton.Visible = false;
            this.txtPostgrePassword.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPostgrePassword.Lines = new string[0];
            this.txtPostgrePassword.Location = new System.Drawing.Point(230, 108);
            this.txtPostgrePassword.MaxLength = 32767;
            this.txtPostgrePassword.Name = "txtPostgrePassword";
            this.txtPostgrePassword.PasswordChar = '*';
            this.txtPostgrePassword.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPostgrePassword.SelectedText = "";
            this.txtPostgrePassword.SelectionLength = 0;
            this.txtPostgrePassword.SelectionStart = 0;
            this.txtPostgrePassword.ShortcutsEnabled = true;
            this.txtPostgrePassword.Size = new System.Drawing.Size(175, 29);
            this.txtPostgrePassword.TabIndex = 34;
            this.txtPostgrePassword.UseSelectable = true;
            this.txtPostgrePassword.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPostgrePassword.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtPostgrePassword.Leave += new System.EventHandler(this.txtPostgreSQLPass_Leave);
            // 
            // lblPostgreDatabase
            // 
            this.lblPostgreDatabase.AutoSize = true;
            this.lblPostgreDatabase.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgreDatabase.Location = new System.Drawing.Point(-1, 147);
            this.lblPostgreDatabase.Name = "lblPostgreDatabase";
            this.lblPostgreDatabase.Size = new System.Drawing.Size(66, 19);
            this.lblPostgreDatabase.TabIndex = 35;
            this.lblPostgreDatabase.Text = "Database";
            // 
            // lblPostgreEQQPass
            // 
            this.lblPostgreEQQPass.AutoSize = true;
            this.lblPostgreEQQPass.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgreEQQPass.Location = new System.Drawing.Point(-1, 205);
            this.lblPostgreEQQPass.Name = "lblPostgreEQQPass";
            this.lblPostgreEQQPass.Size = new System.Drawing.Size(138, 19);
            this.lblPostgreEQQPass.TabIndex = 37;
            this.lblPostgreEQQPass.Text = "EQQ Login Password";
            // 
            // txtPostgreEQQLoginPass
            // 
            this.txtPostgreEQQLoginPass.CustomButton.Image = null;
            this.txtPostgreEQQLoginPass.CustomButton.Location = new System.Drawing.Point(149, 1);
            this.txtPostgreEQQLoginPass.CustomButton.Name = "";
            this.txtPostgreEQQLoginPass.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPostgreEQQLoginPass.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPostgreEQQLoginPass.CustomButton.TabIndex = 1;
            this.txtPostgreEQQLoginPass.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPostgreEQQLoginPass.CustomButton.UseSelectable = true;
            this.txtPostgreEQQLoginPass.CustomButton.Visible = false;
            this.txtPostgreEQQLoginPass.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPostgreEQQLoginPass.Lines = new string[0];
            this.txtPostgreEQQLoginPass.Location = new System.Drawing.Point(230, 203);
            this.txtPostgreEQQLoginPass.MaxLength = 32767;
            this.txtPostgreEQQLoginPass.Name = "txtPostgreEQQLoginPass";
            this.txtPostgreEQQLoginPass.PasswordChar = '*';
            this.txtPostgreEQQLoginPass.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPostgreEQQLoginPass.SelectedText = "";
            this.txtPostgreEQQLoginPass.SelectionLength = 0;
            this.txtPostgreEQQLoginPass.SelectionStart = 0;
            this.txtPostgreEQQLoginPass.ShortcutsEnabled = true;
            this.txtPostgreEQQLoginPass.Size = new System.Drawing.Size(177, 29);
            this.txtPostgreEQQLoginPass.TabIndex = 38;
            this.txtPostgreEQQLoginPass.UseSelectable = true;
            this.txtPostgreEQQLoginPass.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPostgreEQQLoginPass.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // lblPostgreEQQConfirmPass
            // 
            this.lblPostgreEQQConfirmPass.AutoSize = true;
            this.lblPostgreEQQConfirmPass.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgreEQQConfirmPass.Location = new System.Drawing.Point(0, 238);
            this.lblPostgreEQQConfirmPass.Name = "lblPostgreEQQConfirmPass";
            this.lblPostgreEQQConfirmPass.Size = new System.Drawing.Size(120, 19);
            this.lblPostgreEQQConfirmPass.TabIndex = 39;
            this.lblPostgreEQQConfirmPass.Text = "Confirm Password";
            // 
            // txtPostgreEQQLoginConfirmPass
            // 
            this.txtPostgreEQQLoginConfirmPass.CustomButton.Image = null;
            this.txtPostgreEQQLoginConfirmPass.CustomButton.Location = new System.Drawing.Point(180, 1);
            this.txtPostgreEQQLoginConfirmPass.CustomButton.Name = "";
            this.txtPostgreEQQLoginConfirmPass.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPostgreEQQLoginConfirmPass.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPostgreEQQLoginConfirmPass.CustomButton.TabIndex = 1;
            this.txtPostgreEQQLoginConfirmPass.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPostgreEQQLoginConfirmPass.CustomButton.UseSelectable = true;
            this.txtPostgreEQQLoginConfirmPass.CustomButton.Visible = false;
            this.txtPostgreEQQLoginConfirmPass.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPostgreEQQLoginConfirmPass.Lines = new string[0];
            this.txtPostgreEQQLoginConfirmPass.Location = new System.Drawing.Point(230, 238);
            this.txtPostgreEQQLoginConfirmPass.MaxLength = 32767;
            this.txtPostgreEQQLoginConfirmPass.Name = "txtPostgreEQQLoginConfirmPass";
            this.txtPostgreEQQLoginConfirmPass.PasswordChar = '*';
            this.txtPostgreEQQLoginConfirmPass.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPostgreEQQLoginConfirmPass.SelectedText = "";
            this.txtPostgreEQQLoginConfirmPass.SelectionLength = 0;
            this.txtPostgreEQQLoginConfirmPass.SelectionStart = 0;
            this.txtPostgreEQQLoginConfirmPass.ShortcutsEnabled = true;
            this.txtPostgreEQQLoginConfirmPass.Size = new System.Drawing.Size(208, 29);
            this.txtPostgreEQQLoginConfirmPass.TabIndex = 40;
            this.txtPostgreEQQLoginConfirmPass.UseSelectable = true;
            this.txtPostgreEQQLoginConfirmPass.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPostgreEQQLoginConfirmPass.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // lblPostgreControlFolder
            // 
            this.lblPostgreControlFolder.AutoSize = true;
            this.lblPostgreControlFolder.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgreControlFolder.Location = new System.Drawing.Point(0, 279);
            this.lblPostgreControlFolder.Name = "lblPostgreControlFolder";
            this.lblPostgreControlFolder.Size = new System.Drawing.Size(140, 19);
            this.lblPostgreControlFolder.TabIndex = 41;
            this.lblPostgreControlFolder.Text = "EQQControl Location";
            // 
            // txtPostgreControlFolder
            // 
            this.txtPostgreControlFolder.CustomButton.Image = null;
            this.txtPostgreControlFolder.CustomButton.Location = new System.Drawing.Point(149, 1);
            this.txtPostgreControlFolder.CustomButton.Name = "";
            this.txtPostgreControlFolder.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPostgreControlFolder.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPostgreControlFolder.CustomButton.TabIndex = 1;
            this.txtPostgreControlFolder.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPostgreControlFolder.CustomButton.UseSelectable = true;
            this.txtPostgreControlFolder.CustomButton.Visible = false;
            this.txtPostgreControlFolder.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPostgreControlFolder.Lines = new string[] { "C:\\" };
            this.txtPostgreControlFolder.Location = new System.Drawing.Point(230, 275);
            this.txtPostgreControlFolder.MaxLength = 32767;
            this.txtPostgreControlFolder.Name = "txtPostgreControlFolder";
            this.txtPostgreControlFolder.PasswordChar = '\0';
            this.txtPostgreControlFolder.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPostgreControlFolder.SelectedText = "";
            this.txtPostgreControlFolder.SelectionLength = 0;
            this.txtPostgreControlFolder.SelectionStart = 0;
            this.txtPostgreControlFolder.ShortcutsEnabled = true;
            this.txtPostgreControlFolder.Size = new System.Drawing.Size(177, 29);
            this.txtPostgreControlFolder.TabIndex = 42;
            this.txtPostgreControlFolder.Text = "C:\\";
            this.txtPostgreControlFolder.UseSelectable = true;
            this.txtPostgreControlFolder.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPostgreControlFolder.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // btnPostgreControlFolder
            // 
            this.btnPostgreControlFolder.BackgroundImage = global::ValraRia.Properties.Resources.browse;
            this.btnPostgreControlFolder.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnPostgreControlFolder.Location = new System.Drawing.Point(404, 275);
            this.btnPostgreControlFolder.Name = "btnPostgreControlFolder";
            this.btnPostgreControlFolder.Size = new System.Drawing.Size(33, 29);
            this.btnPostgreControlFolder.TabIndex = 43;
            this.btnPostgreControlFolder.UseSelectable = true;
            this.btnPostgreControlFolder.Click += new System.EventHandler(this.btnPostgreControlFolder_Click);
            // 
            // lblPostgreInstallMode
            // 
            this.lblPostgreInstallMode.AutoSize = true;
            this.lblPostgreInstallMode.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPostgreInstallMode.Location = new System.Drawing.Point(0, 322);
            this.lblPostgreInstallMode.Name = "lblPostgreInstallMode";
            this.lblPostgreInstallMode.Size = new System.Drawing.Size(85, 19);
            this.lblPostgreInstallMode.TabIndex = 44;
            this.lblPostgreInstallMode.Text = "Install Mode";
            // 
            // pnlPostgreInstallMode
            // 
            this.pnlPostgreInstallMode.Controls.Add(this.rbPostgreNew);
            this.pnlPostgreInstallMode.Controls.Add(this.rbPostgreUpgrade);
            this.pnlPostgreInstallMode.HorizontalScrollbarBarColor = true;
            this.pnlPostgreInstallMode.HorizontalScrollbarHighlightOnWheel = false;
            this.pnlPostgreInstallMode.HorizontalScrollbarSize = 10;
            this.pnlPostgreInstallMode.Location = new System.Drawing.Point(230, 313);
            this.pnlPostgreInstallMode.Name = "pnlPostgreInstallMode";
            this.pnlPostgreInstallMode.Size = new System.Drawing.Size(207, 67);
            this.pnlPostgreInstallMode.TabIndex = 45;
            this.pnlPostgreInstallMode.VerticalScrollbarBarColor = true;
            this.pnlPostgreInstallMode.VerticalScrollbarHighlightOnWheel = false;
            this.pnlPostgreInstallMode.VerticalScrollbarSize = 10;
            // 
            // rbPostgreNew
            // 
            this.rbPostgreNew.AutoSize = true;
            this.rbPostgreNew.Checked = true;
            this.rbPostgreNew.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.rbPostgreNew.Location = new System.Drawing.Point(6, 9);
            this.rbPostgreNew.Name = "rbPostgreNew";
            this.rbPostgreNew.Size = new System.Drawing.Size(52, 19);
            this.rbPostgreNew.TabIndex = 46;
            this.rbPostgreNew.TabStop = true;
            this.rbPostgreNew.Text = "New";
            this.rbPostgreNew.UseSelectable = true;
            // 
            // rbPostgreUpgrade
            // 
            this.rbPostgreUpgrade.AutoSize = true;
            this.rbPostgreUpgrade.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.rbPostgreUpgrade.Location = new System.Drawing.Point(6, 34);
            this.rbPostgreUpgrade.Name = "rbPostgreUpgrade";
            this.rbPostgreUpgrade.Size = new System.Drawing.Size(78, 19);
            this.rbPostgreUpgrade.TabIndex = 47;
            this.rbPostgreUpgrade.Text = "Upgrade";
            this.rbPostgreUpgrade.UseSelectable = true;
            // 
            // cbShowPasswordPostgreSQLServer
            // 
            this.cbShowPasswordPostgreSQLServer.AutoSize = true;
            this.cbShowPasswordPostgreSQLServer.Checked = true;
            this.cbShowPasswordPostgreSQLServer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowPasswordPostgreSQLServer.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbShowPasswordPostgreSQLServer.Location = new System.Drawing.Point(107, 115);
            this.cbShowPasswordPostgreSQLServer.Margin = new System.Windows.Forms.Padding(2);
            this.cbShowPasswordPostgreSQLServer.Name = "cbShowPasswordPostgreSQLServer";
            this.cbShowPasswordPostgreSQLServer.Size = new System.Drawing.Size(120, 19);
            this.cbShowPasswordPostgreSQLServer.TabIndex = 51;
            this.cbShowPasswordPostgreSQLServer.Text = "Show Password";
            this.cbShowPasswordPostgreSQLServer.UseSelectable = true;
            this.cbShowPasswordPostgreSQLServer.Visible = false;
            // 
            // pnlSQLServer
            // 
            this.pnlSQLServer.AutoScroll = true;
            this.pnlSQLServer.AutoScrollMinSize = new System.Drawing.Size(447, 0);
            this.pnlSQLServer.BackColor = System.Drawing.SystemColors.Window;
            this.pnlSQLServer.Controls.Add(this.lblLocationEQQControl);
            this.pnlSQLServer.Controls.Add(this.btnEyePasswordServer);
            this.pnlSQLServer.Controls.Add(this.txtSeparateDbLocation);
            this.pnlSQLServer.Controls.Add(this.cbSeparateDbServer);
            this.pnlSQLServer.Controls.Add(this.lblSQLServer);
            this.pnlSQLServer.Controls.Add(this.txtSQLServer);
            this.pnlSQLServer.Controls.Add(this.lblSQLServerAdmin);
            this.pnlSQLServer.Controls.Add(this.txtSQLServerAdmin);
            this.pnlSQLServer.Controls.Add(this.lblPasswordSQLServerAdmin);
            this.pnlSQLServer.Controls.Add(this.txtPasswordSQLServerAdmin);
            this.pnlSQLServer.Controls.Add(this.lblDatabaseName);
            this.pnlSQLServer.Controls.Add(this.btnEyePassword);
            this.pnlSQLServer.Controls.Add(this.lblPasswordEQQLogin);
            this.pnlSQLServer.Controls.Add(this.btnAdminHelp);
            this.pnlSQLServer.Controls.Add(this.txtPasswordEQQLogin);
            this.pnlSQLServer.Controls.Add(this.btnServerHelp);
            this.pnlSQLServer.Controls.Add(this.lblRepasswordEQQLogin);
            this.pnlSQLServer.Controls.Add(this.metroPanel2);
            this.pnlSQLServer.Controls.Add(this.txtRepasswordEQQLogin);
            this.pnlSQLServer.Controls.Add(this.metroLabel2);
            this.pnlSQLServer.Controls.Add(this.metroLabel1);
            this.pnlSQLServer.Controls.Add(this.txtEQQControlFolder);
            this.pnlSQLServer.Controls.Add(this.btnPasswordHelp);
            this.pnlSQLServer.Controls.Add(this.cbDemo);
            this.pnlSQLServer.Controls.Add(this.cbDatabaseName);
            this.pnlSQLServer.Controls.Add(this.cbShowPassword);
            this.pnlSQLServer.Controls.Add(this.cbShowPasswordServer);
            this.pnlSQLServer.Controls.Add(this.metroPanel1);
            this.pnlSQLServer.Controls.Add(this.btnBrowseEQQControl);
            this.pnlSQLServer.Location = new System.Drawing.Point(18, 34);
            this.pnlSQLServer.Name = "pnlSQLServer";
            this.pnlSQLServer.Size = new System.Drawing.Size(447, 414);
            this.pnlSQLServer.TabIndex = 32;
            // 
            // lblLocationEQQControl
            // 
            this.lblLocationEQQControl.AutoSize = true;
            this.lblLocationEQQControl.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblLocationEQQControl.Location = new System.Drawing.Point(-4, 236);
            this.lblLocationEQQControl.Name = "lblLocationEQQControl";
            this.lblLocationEQQControl.Size = new System.Drawing.Size(230, 19);
            this.lblLocationEQQControl.TabIndex = 14;
            this.lblLocationEQQControl.Text = "Location for the EQQControl Folder:";
            // 
            // btnEyePasswordServer
            // 
            this.btnEyePasswordServer.BackgroundImage = global::ValraRia.Properties.Resources.eyepassoff;
            this.btnEyePasswordServer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnEyePasswordServer.Location = new System.Drawing.Point(400, 71);
            this.btnEyePasswordServer.Name = "btnEyePasswordServer";
            this.btnEyePasswordServer.Size = new System.Drawing.Size(34, 29);
            this.btnEyePasswordServer.TabIndex = 30;
            this.btnEyePasswordServer.UseSelectable = true;
            this.btnEyePasswordServer.Click += new System.EventHandler(this.btnEyePasswordServer_Click);
            // 
            // txtSeparateDbLocation
            // 
            this.txtSeparateDbLocation.CustomButton.Image = null;
            this.txtSeparateDbLocation.CustomButton.Location = new System.Drawing.Point(179, 1);
            this.txtSeparateDbLocation.CustomButton.Name = "";
            this.txtSeparateDbLocation.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtSeparateDbLocation.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtSeparateDbLocation.CustomButton.TabIndex = 1;
            this.txtSeparateDbLocation.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtSeparateDbLocation.CustomButton.UseSelectable = true;
            this.txtSeparateDbLocation.CustomButton.Visible = false;
            this.txtSeparateDbLocation.Enabled = false;
            this.txtSeparateDbLocation.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtSeparateDbLocation.Lines = new string[] { "C:\\" };
            this.txtSeparateDbLocation.Location = new System.Drawing.Point(228, 270);
            this.txtSeparateDbLocation.MaxLength = 32767;
            this.txtSeparateDbLocation.Name = "txtSeparateDbLocation";
            this.txtSeparateDbLocation.PasswordChar = '\0';
            this.txtSeparateDbLocation.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtSeparateDbLocation.SelectedText = "";
            this.txtSeparateDbLocation.SelectionLength = 0;
            this.txtSeparateDbLocation.SelectionStart = 0;
            this.txtSeparateDbLocation.ShortcutsEnabled = true;
            this.txtSeparateDbLocation.Size = new System.Drawing.Size(207, 29);
            this.txtSeparateDbLocation.TabIndex = 29;
            this.txtSeparateDbLocation.Text = "C:\\";
            this.txtSeparateDbLocation.UseSelectable = true;
            this.txtSeparateDbLocation.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtSeparateDbLocation.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // cbSeparateDbServer
            // 
            this.cbSeparateDbServer.AutoSize = true;
            this.cbSeparateDbServer.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbSeparateDbServer.Location = new System.Drawing.Point(0, 273);
            this.cbSeparateDbServer.Name = "cbSeparateDbServer";
            this.cbSeparateDbServer.Size = new System.Drawing.Size(204, 19);
            this.cbSeparateDbServer.TabIndex = 27;
            this.cbSeparateDbServer.Text = "Use separate database server";
            this.cbSeparateDbServer.UseSelectable = true;
            this.cbSeparateDbServer.CheckedChanged += new System.EventHandler(this.cbSeparateDbServer_CheckedChanged);
            // 
            // lblSQLServer
            // 
            this.lblSQLServer.AutoSize = true;
            this.lblSQLServer.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblSQLServer.Location = new System.Drawing.Point(-4, 1);
            this.lblSQLServer.Name = "lblSQLServer";
            this.lblSQLServer.Size = new System.Drawing.Size(79, 19);
            this.lblSQLServer.TabIndex = 2;
            this.lblSQLServer.Text = "SQL Server:";
            // 
            // txtSQLServer
            // 
            this.txtSQLServer.CustomButton.Image = null;
            this.txtSQLServer.CustomButton.Location = new System.Drawing.Point(178, 1);
            this.txtSQLServer.CustomButton.Name = "";
            this.txtSQLServer.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtSQLServer.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtSQLServer.CustomButton.TabIndex = 1;
            this.txtSQLServer.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtSQLServer.CustomButton.UseSelectable = true;
            this.txtSQLServer.CustomButton.Visible = false;
            this.txtSQLServer.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtSQLServer.Lines = new string[0];
            this.txtSQLServer.Location = new System.Drawing.Point(228, 1);
            this.txtSQLServer.MaxLength = 32767;
            this.txtSQLServer.Name = "txtSQLServer";
            this.txtSQLServer.PasswordChar = '\0';
            this.txtSQLServer.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtSQLServer.SelectedText = "";
            this.txtSQLServer.SelectionLength = 0;
            this.txtSQLServer.SelectionStart = 0;
            this.txtSQLServer.ShortcutsEnabled = true;
            this.txtSQLServer.Size = new System.Drawing.Size(206, 29);
            this.txtSQLServer.TabIndex = 1;
            this.txtSQLServer.UseSelectable = true;
            this.txtSQLServer.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtSQLServer.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtSQLServer.Leave += new System.EventHandler(this.txtSQLServer_TextChanged);
            // 
            // lblSQLServerAdmin
            // 
            this.lblSQLServerAdmin.AutoSize = true;
            this.lblSQLServerAdmin.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblSQLServerAdmin.Location = new System.Drawing.Point(-4, 36);
            this.lblSQLServerAdmin.Name = "lblSQLServerAdmin";
            this.lblSQLServerAdmin.Size = new System.Drawing.Size(155, 19);
            this.lblSQLServerAdmin.TabIndex = 4;
            this.lblSQLServerAdmin.Text = "SQL Server Admin User:";
            // 
            // txtSQLServerAdmin
            // 
            this.txtSQLServerAdmin.CustomButton.Image = null;
            this.txtSQLServerAdmin.CustomButton.Location = new System.Drawing.Point(178, 1);
            this.txtSQLServerAdmin.CustomButton.Name = "";
            this.txtSQLServerAdmin.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtSQLServerAdmin.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtSQLServerAdmin.CustomButton.TabIndex = 1;
            this.txtSQLServerAdmin.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtSQLServerAdmin.CustomButton.UseSelectable = true;
            this.txtSQLServerAdmin.CustomButton.Visible = false;
            this.txtSQLServerAdmin.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtSQLServerAdmin.Lines = new string[] { "sa" };
            this.txtSQLServerAdmin.Location = new System.Drawing.Point(228, 36);
            this.txtSQLServerAdmin.MaxLength = 32767;
            this.txtSQLServerAdmin.Name = "txtSQLServerAdmin";
            this.txtSQLServerAdmin.PasswordChar = '\0';
            this.txtSQLServerAdmin.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtSQLServerAdmin.SelectedText = "";
            this.txtSQLServerAdmin.SelectionLength = 0;
            this.txtSQLServerAdmin.SelectionStart = 0;
            this.txtSQLServerAdmin.ShortcutsEnabled = true;
            this.txtSQLServerAdmin.Size = new System.Drawing.Size(206, 29);
            this.txtSQLServerAdmin.TabIndex = 2;
            this.txtSQLServerAdmin.Text = "sa";
            this.txtSQLServerAdmin.UseSelectable = true;
            this.txtSQLServerAdmin.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtSQLServerAdmin.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtSQLServerAdmin.Leave += new System.EventHandler(this.txtSQLServerAdmin_Leave);
            // 
            // lblPasswordSQLServerAdmin
            // 
            this.lblPasswordSQLServerAdmin.AutoSize = true;
            this.lblPasswordSQLServerAdmin.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPasswordSQLServerAdmin.Location = new System.Drawing.Point(-4, 72);
            this.lblPasswordSQLServerAdmin.Name = "lblPasswordSQLServerAdmin";
            this.lblPasswordSQLServerAdmin.Size = new System.Drawing.Size(206, 19);
            this.lblPasswordSQLServerAdmin.TabIndex = 6;
            this.lblPasswordSQLServerAdmin.Text = "Password for SQL Server Admin:";
            // 
            // txtPasswordSQLServerAdmin
            // 
            this.txtPasswordSQLServerAdmin.CustomButton.Image = null;
            this.txtPasswordSQLServerAdmin.CustomButton.Location = new System.Drawing.Point(147, 1);
            this.txtPasswordSQLServerAdmin.CustomButton.Name = "";
            this.txtPasswordSQLServerAdmin.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPasswordSQLServerAdmin.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPasswordSQLServerAdmin.CustomButton.TabIndex = 1;
            this.txtPasswordSQLServerAdmin.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPasswordSQLServerAdmin.CustomButton.UseSelectable = true;
            this.txtPasswordSQLServerAdmin.CustomButton.Visible = false;
            this.txtPasswordSQLServerAdmin.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPasswordSQLServerAdmin.Lines = new string[0];
            this.txtPasswordSQLServerAdmin.Location = new System.Drawing.Point(228, 71);
            this.txtPasswordSQLServerAdmin.MaxLength = 32767;
            this.txtPasswordSQLServerAdmin.Name = "txtPasswordSQLServerAdmin";
            this.txtPasswordSQLServerAdmin.PasswordChar = '*';
            this.txtPasswordSQLServerAdmin.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPasswordSQLServerAdmin.SelectedText = "";
            this.txtPasswordSQLServerAdmin.SelectionLength = 0;
            this.txtPasswordSQLServerAdmin.SelectionStart = 0;
            this.txtPasswordSQLServerAdmin.ShortcutsEnabled = true;
            this.txtPasswordSQLServerAdmin.Size = new System.Drawing.Size(175, 29);
            this.txtPasswordSQLServerAdmin.TabIndex = 3;
            this.txtPasswordSQLServerAdmin.UseSelectable = true;
            this.txtPasswordSQLServerAdmin.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPasswordSQLServerAdmin.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtPasswordSQLServerAdmin.Leave += new System.EventHandler(this.txtPasswordSQLServerAdmin_Leave);
            // 
            // lblDatabaseName
            // 
            this.lblDatabaseName.AutoSize = true;
            this.lblDatabaseName.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblDatabaseName.Location = new System.Drawing.Point(-4, 106);
            this.lblDatabaseName.Name = "lblDatabaseName";
            this.lblDatabaseName.Size = new System.Drawing.Size(109, 19);
            this.lblDatabaseName.TabIndex = 8;
            this.lblDatabaseName.Text = "Database Name:";
            // 
            // btnEyePassword
            // 
            this.btnEyePassword.BackgroundImage = global::ValraRia.Properties.Resources.eyepassoff;
            this.btnEyePassword.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnEyePassword.Location = new System.Drawing.Point(400, 166);
            this.btnEyePassword.Name = "btnEyePassword";
            this.btnEyePassword.Size = new System.Drawing.Size(34, 29);
            this.btnEyePassword.TabIndex = 26;
            this.btnEyePassword.UseSelectable = true;
            this.btnEyePassword.Click += new System.EventHandler(this.btnEyePassword_Click);
            // 
            // lblPasswordEQQLogin
            // 
            this.lblPasswordEQQLogin.AutoSize = true;
            this.lblPasswordEQQLogin.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblPasswordEQQLogin.Location = new System.Drawing.Point(-4, 166);
            this.lblPasswordEQQLogin.Name = "lblPasswordEQQLogin";
            this.lblPasswordEQQLogin.Size = new System.Drawing.Size(182, 19);
            this.lblPasswordEQQLogin.TabIndex = 10;
            this.lblPasswordEQQLogin.Text = "Password for the EQQLogin:";
            // 
            // btnAdminHelp
            // 
            this.btnAdminHelp.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnAdminHelp.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnAdminHelp.Location = new System.Drawing.Point(153, 40);
            this.btnAdminHelp.Name = "btnAdminHelp";
            this.btnAdminHelp.Size = new System.Drawing.Size(15, 15);
            this.btnAdminHelp.TabIndex = 25;
            this.btnAdminHelp.Text = "?";
            this.toolTipOrigin.SetToolTip(this.btnAdminHelp, "Example: sa");
            this.btnAdminHelp.UseCustomBackColor = true;
            this.btnAdminHelp.UseSelectable = true;
            this.btnAdminHelp.Click += new System.EventHandler(this.btnAdminHelp_Click);
            // 
            // txtPasswordEQQLogin
            // 
            this.txtPasswordEQQLogin.CustomButton.Image = null;
            this.txtPasswordEQQLogin.CustomButton.Location = new System.Drawing.Point(147, 1);
            this.txtPasswordEQQLogin.CustomButton.Name = "";
            this.txtPasswordEQQLogin.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPasswordEQQLogin.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPasswordEQQLogin.CustomButton.TabIndex = 1;
            this.txtPasswordEQQLogin.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPasswordEQQLogin.CustomButton.UseSelectable = true;
            this.txtPasswordEQQLogin.CustomButton.Visible = false;
            this.txtPasswordEQQLogin.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPasswordEQQLogin.Lines = new string[0];
            this.txtPasswordEQQLogin.Location = new System.Drawing.Point(228, 166);
            this.txtPasswordEQQLogin.MaxLength = 32767;
            this.txtPasswordEQQLogin.Name = "txtPasswordEQQLogin";
            this.txtPasswordEQQLogin.PasswordChar = '*';
            this.txtPasswordEQQLogin.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPasswordEQQLogin.SelectedText = "";
            this.txtPasswordEQQLogin.SelectionLength = 0;
            this.txtPasswordEQQLogin.SelectionStart = 0;
            this.txtPasswordEQQLogin.ShortcutsEnabled = true;
            this.txtPasswordEQQLogin.Size = new System.Drawing.Size(175, 29);
            this.txtPasswordEQQLogin.TabIndex = 5;
            this.toolTipOrigin.SetToolTip(this.txtPasswordEQQLogin, "Password must contain at least one upper case letter, one lower case letter, one digit or one special symbol and minimum length is 8 characters");
            this.txtPasswordEQQLogin.UseSelectable = true;
            this.txtPasswordEQQLogin.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPasswordEQQLogin.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtPasswordEQQLogin.Leave += new System.EventHandler(this.txtPasswordEQQLogin_Leave);
            // 
            // btnServerHelp
            // 
            this.btnServerHelp.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnServerHelp.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnServerHelp.Location = new System.Drawing.Point(77, 5);
            this.btnServerHelp.Name = "btnServerHelp";
            this.btnServerHelp.Size = new System.Drawing.Size(15, 15);
            this.btnServerHelp.TabIndex = 24;
            this.btnServerHelp.Text = "?";
            this.toolTipOrigin.SetToolTip(this.btnServerHelp, "Example: DBServer1 or DBServer1\\SQLEXPRESS");
            this.btnServerHelp.UseCustomBackColor = true;
            this.btnServerHelp.UseSelectable = true;
            this.btnServerHelp.Click += new System.EventHandler(this.btnServerHelp_Click);
            // 
            // lblRepasswordEQQLogin
            // 
            this.lblRepasswordEQQLogin.AutoSize = true;
            this.lblRepasswordEQQLogin.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblRepasswordEQQLogin.Location = new System.Drawing.Point(-4, 202);
            this.lblRepasswordEQQLogin.Name = "lblRepasswordEQQLogin";
            this.lblRepasswordEQQLogin.Size = new System.Drawing.Size(123, 19);
            this.lblRepasswordEQQLogin.TabIndex = 12;
            this.lblRepasswordEQQLogin.Text = "Confirm Password:";
            // 
            // metroPanel2
            // 
            this.metroPanel2.Controls.Add(this.rbUseScript);
            this.metroPanel2.Controls.Add(this.rbUseStdBkp);
            this.metroPanel2.HorizontalScrollbarBarColor = true;
            this.metroPanel2.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel2.HorizontalScrollbarSize = 10;
            this.metroPanel2.Location = new System.Drawing.Point(228, 361);
            this.metroPanel2.Name = "metroPanel2";
            this.metroPanel2.Size = new System.Drawing.Size(206, 48);
            this.metroPanel2.TabIndex = 13;
            this.metroPanel2.VerticalScrollbarBarColor = true;
            this.metroPanel2.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel2.VerticalScrollbarSize = 10;
            // 
            // rbUseScript
            // 
            this.rbUseScript.AutoSize = true;
            this.rbUseScript.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.rbUseScript.Location = new System.Drawing.Point(3, 26);
            this.rbUseScript.Name = "rbUseScript";
            this.rbUseScript.Size = new System.Drawing.Size(85, 19);
            this.rbUseScript.TabIndex = 12;
            this.rbUseScript.Text = "Use script";
            this.rbUseScript.UseSelectable = true;
            // 
            // rbUseStdBkp
            // 
            this.rbUseStdBkp.AutoSize = true;
            this.rbUseStdBkp.Checked = true;
            this.rbUseStdBkp.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.rbUseStdBkp.Location = new System.Drawing.Point(3, 4);
            this.rbUseStdBkp.Name = "rbUseStdBkp";
            this.rbUseStdBkp.Size = new System.Drawing.Size(154, 19);
            this.rbUseStdBkp.TabIndex = 11;
            this.rbUseStdBkp.TabStop = true;
            this.rbUseStdBkp.Text = "Use standard backup";
            this.rbUseStdBkp.UseSelectable = true;
            // 
            // txtRepasswordEQQLogin
            // 
            this.txtRepasswordEQQLogin.CustomButton.Image = null;
            this.txtRepasswordEQQLogin.CustomButton.Location = new System.Drawing.Point(178, 1);
            this.txtRepasswordEQQLogin.CustomButton.Name = "";
            this.txtRepasswordEQQLogin.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtRepasswordEQQLogin.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtRepasswordEQQLogin.CustomButton.TabIndex = 1;
            this.txtRepasswordEQQLogin.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtRepasswordEQQLogin.CustomButton.UseSelectable = true;
            this.txtRepasswordEQQLogin.CustomButton.Visible = false;
            this.txtRepasswordEQQLogin.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtRepasswordEQQLogin.Lines = new string[0];
            this.txtRepasswordEQQLogin.Location = new System.Drawing.Point(228, 201);
            this.txtRepasswordEQQLogin.MaxLength = 32767;
            this.txtRepasswordEQQLogin.Name = "txtRepasswordEQQLogin";
            this.txtRepasswordEQQLogin.PasswordChar = '*';
            this.txtRepasswordEQQLogin.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtRepasswordEQQLogin.SelectedText = "";
            this.txtRepasswordEQQLogin.SelectionLength = 0;
            this.txtRepasswordEQQLogin.SelectionStart = 0;
            this.txtRepasswordEQQLogin.ShortcutsEnabled = true;
            this.txtRepasswordEQQLogin.Size = new System.Drawing.Size(206, 29);
            this.txtRepasswordEQQLogin.TabIndex = 7;
            this.toolTipOrigin.SetToolTip(this.txtRepasswordEQQLogin, "Password must contain at least one upper case letter, one lower case letter, one digit or one special symbol and minimum length is 8 characters");
            this.txtRepasswordEQQLogin.UseSelectable = true;
            this.txtRepasswordEQQLogin.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtRepasswordEQQLogin.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtRepasswordEQQLogin.Leave += new System.EventHandler(this.txtRepasswordEQQLogin_Leave);
            // 
            // metroLabel2
            // 
            this.metroLabel2.AutoSize = true;
            this.metroLabel2.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel2.Location = new System.Drawing.Point(-6, 365);
            this.metroLabel2.Name = "metroLabel2";
            this.metroLabel2.Size = new System.Drawing.Size(149, 19);
            this.metroLabel2.TabIndex = 23;
            this.metroLabel2.Text = "Database Install Mode:";
            // 
            // metroLabel1
            // 
            this.metroLabel1.AutoSize = true;
            this.metroLabel1.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel1.Location = new System.Drawing.Point(-6, 309);
            this.metroLabel1.Name = "metroLabel1";
            this.metroLabel1.Size = new System.Drawing.Size(88, 19);
            this.metroLabel1.TabIndex = 22;
            this.metroLabel1.Text = "Install Mode:";
            // 
            // txtEQQControlFolder
            // 
            this.txtEQQControlFolder.CustomButton.Image = null;
            this.txtEQQControlFolder.CustomButton.Location = new System.Drawing.Point(147, 1);
            this.txtEQQControlFolder.CustomButton.Name = "";
            this.txtEQQControlFolder.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtEQQControlFolder.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtEQQControlFolder.CustomButton.TabIndex = 1;
            this.txtEQQControlFolder.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtEQQControlFolder.CustomButton.UseSelectable = true;
            this.txtEQQControlFolder.CustomButton.Visible = false;
            this.txtEQQControlFolder.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtEQQControlFolder.Lines = new string[] { "C:\\" };
            this.txtEQQControlFolder.Location = new System.Drawing.Point(228, 236);
            this.txtEQQControlFolder.MaxLength = 32767;
            this.txtEQQControlFolder.Name = "txtEQQControlFolder";
            this.txtEQQControlFolder.PasswordChar = '\0';
            this.txtEQQControlFolder.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtEQQControlFolder.SelectedText = "";
            this.txtEQQControlFolder.SelectionLength = 0;
            this.txtEQQControlFolder.SelectionStart = 0;
            this.txtEQQControlFolder.ShortcutsEnabled = true;
            this.txtEQQControlFolder.Size = new System.Drawing.Size(175, 29);
            this.txtEQQControlFolder.TabIndex = 9;
            this.txtEQQControlFolder.Text = "C:\\";
            this.txtEQQControlFolder.UseSelectable = true;
            this.txtEQQControlFolder.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtEQQControlFolder.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // btnPasswordHelp
            // 
            this.btnPasswordHelp.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnPasswordHelp.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnPasswordHelp.Location = new System.Drawing.Point(185, 170);
            this.btnPasswordHelp.Name = "btnPasswordHelp";
            this.btnPasswordHelp.Size = new System.Drawing.Size(15, 15);
            this.btnPasswordHelp.TabIndex = 21;
            this.btnPasswordHelp.Text = "?";
            this.toolTipOrigin.SetToolTip(this.btnPasswordHelp, "Password must contain at least one upper case letter, one lower case letter, one digit or one special symbol and minimum length is 8 characters");
            this.btnPasswordHelp.UseCustomBackColor = true;
            this.btnPasswordHelp.UseSelectable = true;
            this.btnPasswordHelp.Click += new System.EventHandler(this.btnPasswordHelp_Click);
            // 
            // cbDemo
            // 
            this.cbDemo.AutoSize = true;
            this.cbDemo.Checked = true;
            this.cbDemo.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbDemo.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbDemo.Location = new System.Drawing.Point(228, 142);
            this.cbDemo.Name = "cbDemo";
            this.cbDemo.Size = new System.Drawing.Size(95, 19);
            this.cbDemo.TabIndex = 4;
            this.cbDemo.Text = "Demo Only";
            this.cbDemo.UseSelectable = true;
            this.cbDemo.CheckedChanged += new System.EventHandler(this.cbDemo_CheckedChanged);
            // 
            // cbDatabaseName
            // 
            this.cbDatabaseName.Enabled = false;
            this.cbDatabaseName.FormattingEnabled = true;
            this.cbDatabaseName.ItemHeight = 23;
            this.cbDatabaseName.Location = new System.Drawing.Point(228, 106);
            this.cbDatabaseName.Name = "cbDatabaseName";
            this.cbDatabaseName.Size = new System.Drawing.Size(206, 29);
            this.cbDatabaseName.TabIndex = 5;
            this.cbDatabaseName.UseSelectable = true;
            this.cbDatabaseName.Enter += new System.EventHandler(this.cbDatabaseName_Enter);
            // 
            // cbShowPassword
            // 
            this.cbShowPassword.AutoSize = true;
            this.cbShowPassword.Checked = true;
            this.cbShowPassword.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowPassword.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbShowPassword.Location = new System.Drawing.Point(48, 142);
            this.cbShowPassword.Name = "cbShowPassword";
            this.cbShowPassword.Size = new System.Drawing.Size(120, 19);
            this.cbShowPassword.TabIndex = 20;
            this.cbShowPassword.Text = "Show Password";
            this.cbShowPassword.UseSelectable = true;
            this.cbShowPassword.Visible = false;
            // 
            // cbShowPasswordServer
            // 
            this.cbShowPasswordServer.AutoSize = true;
            this.cbShowPasswordServer.Checked = true;
            this.cbShowPasswordServer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowPasswordServer.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbShowPasswordServer.Location = new System.Drawing.Point(48, 142);
            this.cbShowPasswordServer.Name = "cbShowPasswordServer";
            this.cbShowPasswordServer.Size = new System.Drawing.Size(120, 19);
            this.cbShowPasswordServer.TabIndex = 20;
            this.cbShowPasswordServer.Text = "Show Password";
            this.cbShowPasswordServer.UseSelectable = true;
            this.cbShowPasswordServer.Visible = false;
            // 
            // metroPanel1
            // 
            this.metroPanel1.Controls.Add(this.rbSQLServerUpgrade);
            this.metroPanel1.Controls.Add(this.rbSQLServerNew);
            this.metroPanel1.HorizontalScrollbarBarColor = true;
            this.metroPanel1.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel1.HorizontalScrollbarSize = 10;
            this.metroPanel1.Location = new System.Drawing.Point(228, 305);
            this.metroPanel1.Name = "metroPanel1";
            this.metroPanel1.Size = new System.Drawing.Size(206, 51);
            this.metroPanel1.TabIndex = 10;
            this.metroPanel1.VerticalScrollbarBarColor = true;
            this.metroPanel1.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel1.VerticalScrollbarSize = 10;
            // 
            // rbSQLServerUpgrade
            // 
            this.rbSQLServerUpgrade.AutoSize = true;
            this.rbSQLServerUpgrade.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.rbSQLServerUpgrade.Location = new System.Drawing.Point(3, 27);
            this.rbSQLServerUpgrade.Name = "rbSQLServerUpgrade";
            this.rbSQLServerUpgrade.Size = new System.Drawing.Size(78, 19);
            this.rbSQLServerUpgrade.TabIndex = 12;
            this.rbSQLServerUpgrade.Text = "Upgrade";
            this.rbSQLServerUpgrade.UseSelectable = true;
            this.rbSQLServerUpgrade.CheckedChanged += new System.EventHandler(this.rbUpgrade_CheckedChanged);
            // 
            // rbSQLServerNew
            // 
            this.rbSQLServerNew.AutoSize = true;
            this.rbSQLServerNew.Checked = true;
            this.rbSQLServerNew.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.rbSQLServerNew.Location = new System.Drawing.Point(3, 4);
            this.rbSQLServerNew.Name = "rbSQLServerNew";
            this.rbSQLServerNew.Size = new System.Drawing.Size(52, 19);
            this.rbSQLServerNew.TabIndex = 11;
            this.rbSQLServerNew.TabStop = true;
            this.rbSQLServerNew.Text = "New";
            this.rbSQLServerNew.UseSelectable = true;
            // 
            // btnBrowseEQQControl
            // 
            this.btnBrowseEQQControl.BackgroundImage = global::ValraRia.Properties.Resources.browse;
            this.btnBrowseEQQControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnBrowseEQQControl.Location = new System.Drawing.Point(400, 236);
            this.btnBrowseEQQControl.Name = "btnBrowseEQQControl";
            this.btnBrowseEQQControl.Size = new System.Drawing.Size(34, 29);
            this.btnBrowseEQQControl.TabIndex = 8;
            this.toolTipOrigin.SetToolTip(this.btnBrowseEQQControl, "Browse");
            this.btnBrowseEQQControl.UseSelectable = true;
            this.btnBrowseEQQControl.Click += new System.EventHandler(this.btnBrowseEQQControl_Click);
            // 
            // pnlMySQL
            // 
            this.pnlMySQL.AutoScroll = true;
            this.pnlMySQL.AutoScrollMinSize = new System.Drawing.Size(440, 0);
            this.pnlMySQL.BackColor = System.Drawing.SystemColors.Window;
            this.pnlMySQL.Controls.Add(this.btnMySQLEyePassServer);
            this.pnlMySQL.Controls.Add(this.btnMySQLEyePass);
            this.pnlMySQL.Controls.Add(this.metroLabel11);
            this.pnlMySQL.Controls.Add(this.txtMySQLEQQLoginPass);
            this.pnlMySQL.Controls.Add(this.metroLabel12);
            this.pnlMySQL.Controls.Add(this.txtMySQLEQQLoginConfirmPass);
            this.pnlMySQL.Controls.Add(this.metroButton5);
            this.pnlMySQL.Controls.Add(this.metroLabel10);
            this.pnlMySQL.Controls.Add(this.metroLabel9);
            this.pnlMySQL.Controls.Add(this.metroPanel4);
            this.pnlMySQL.Controls.Add(this.txtMySQLPort);
            this.pnlMySQL.Controls.Add(this.metroButton2);
            this.pnlMySQL.Controls.Add(this.metroLabel8);
            this.pnlMySQL.Controls.Add(this.metroButton3);
            this.pnlMySQL.Controls.Add(this.txtMySQLHostName);
            this.pnlMySQL.Controls.Add(this.cbMySQLShowPass);
            this.pnlMySQL.Controls.Add(this.metroLabel7);
            this.pnlMySQL.Controls.Add(this.btnMySQLControlFolder);
            this.pnlMySQL.Controls.Add(this.txtMySQLUserName);
            this.pnlMySQL.Controls.Add(this.cbbMySQLDatabase);
            this.pnlMySQL.Controls.Add(this.metroLabel6);
            this.pnlMySQL.Controls.Add(this.cbMySQLDemoOnly);
            this.pnlMySQL.Controls.Add(this.txtMySQLPass);
            this.pnlMySQL.Controls.Add(this.txtMySQLControlFolder);
            this.pnlMySQL.Controls.Add(this.metroLabel5);
            this.pnlMySQL.Controls.Add(this.metroLabel4);
            this.pnlMySQL.Location = new System.Drawing.Point(18, 33);
            this.pnlMySQL.Name = "pnlMySQL";
            this.pnlMySQL.Size = new System.Drawing.Size(440, 412);
            this.pnlMySQL.TabIndex = 33;
            this.pnlMySQL.Visible = false;
            // 
            // btnMySQLEyePassServer
            // 
            this.btnMySQLEyePassServer.BackgroundImage = global::ValraRia.Properties.Resources.eyepassoff;
            this.btnMySQLEyePassServer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnMySQLEyePassServer.Location = new System.Drawing.Point(400, 111);
            this.btnMySQLEyePassServer.Name = "btnMySQLEyePassServer";
            this.btnMySQLEyePassServer.Size = new System.Drawing.Size(34, 29);
            this.btnMySQLEyePassServer.TabIndex = 57;
            this.btnMySQLEyePassServer.UseSelectable = true;
            this.btnMySQLEyePassServer.Click += new System.EventHandler(this.btnMySQLEyePassServer_Click);
            // 
            // btnMySQLEyePass
            // 
            this.btnMySQLEyePass.BackgroundImage = global::ValraRia.Properties.Resources.eyepassoff;
            this.btnMySQLEyePass.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnMySQLEyePass.Location = new System.Drawing.Point(400, 203);
            this.btnMySQLEyePass.Name = "btnMySQLEyePass";
            this.btnMySQLEyePass.Size = new System.Drawing.Size(34, 29);
            this.btnMySQLEyePass.TabIndex = 56;
            this.btnMySQLEyePass.UseSelectable = true;
            this.btnMySQLEyePass.Click += new System.EventHandler(this.btnMySQLEyePass_Click);
            // 
            // metroLabel11
            // 
            this.metroLabel11.AutoSize = true;
            this.metroLabel11.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel11.Location = new System.Drawing.Point(-4, 203);
            this.metroLabel11.Name = "metroLabel11";
            this.metroLabel11.Size = new System.Drawing.Size(170, 19);
            this.metroLabel11.TabIndex = 53;
            this.metroLabel11.Text = "Password for user of EQQ:";
            // 
            // txtMySQLEQQLoginPass
            // 
            this.txtMySQLEQQLoginPass.CustomButton.Image = null;
            this.txtMySQLEQQLoginPass.CustomButton.Location = new System.Drawing.Point(147, 1);
            this.txtMySQLEQQLoginPass.CustomButton.Name = "";
            this.txtMySQLEQQLoginPass.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtMySQLEQQLoginPass.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtMySQLEQQLoginPass.CustomButton.TabIndex = 1;
            this.txtMySQLEQQLoginPass.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtMySQLEQQLoginPass.CustomButton.UseSelectable = true;
            this.txtMySQLEQQLoginPass.CustomButton.Visible = false;
            this.txtMySQLEQQLoginPass.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtMySQLEQQLoginPass.Lines = new string[0];
            this.txtMySQLEQQLoginPass.Location = new System.Drawing.Point(228, 203);
            this.txtMySQLEQQLoginPass.MaxLength = 32767;
            this.txtMySQLEQQLoginPass.Name = "txtMySQLEQQLoginPass";
            this.txtMySQLEQQLoginPass.PasswordChar = '*';
            this.txtMySQLEQQLoginPass.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtMySQLEQQLoginPass.SelectedText = "";
            this.txtMySQLEQQLoginPass.SelectionLength = 0;
            this.txtMySQLEQQLoginPass.SelectionStart = 0;
            this.txtMySQLEQQLoginPass.ShortcutsEnabled = true;
            this.txtMySQLEQQLoginPass.Size = new System.Drawing.Size(175, 29);
            this.txtMySQLEQQLoginPass.TabIndex = 51;
            this.toolTipOrigin.SetToolTip(this.txtMySQLEQQLoginPass, "Password must contain at least one upper case letter, one lower case letter, one digit or one special symbol and minimum length is 8 characters");
            this.txtMySQLEQQLoginPass.UseSelectable = true;
            this.txtMySQLEQQLoginPass.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtMySQLEQQLoginPass.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel12
            // 
            this.metroLabel12.AutoSize = true;
            this.metroLabel12.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel12.Location = new System.Drawing.Point(-4, 240);
            this.metroLabel12.Name = "metroLabel12";
            this.metroLabel12.Size = new System.Drawing.Size(123, 19);
            this.metroLabel12.TabIndex = 54;
            this.metroLabel12.Text = "Confirm Password:";
            // 
            // txtMySQLEQQLoginConfirmPass
            // 
            this.txtMySQLEQQLoginConfirmPass.CustomButton.Image = null;
            this.txtMySQLEQQLoginConfirmPass.CustomButton.Location = new System.Drawing.Point(178, 1);
            this.txtMySQLEQQLoginConfirmPass.CustomButton.Name = "";
            this.txtMySQLEQQLoginConfirmPass.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtMySQLEQQLoginConfirmPass.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtMySQLEQQLoginConfirmPass.CustomButton.TabIndex = 1;
            this.txtMySQLEQQLoginConfirmPass.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtMySQLEQQLoginConfirmPass.CustomButton.UseSelectable = true;
            this.txtMySQLEQQLoginConfirmPass.CustomButton.Visible = false;
            this.txtMySQLEQQLoginConfirmPass.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtMySQLEQQLoginConfirmPass.Lines = new string[0];
            this.txtMySQLEQQLoginConfirmPass.Location = new System.Drawing.Point(228, 240);
            this.txtMySQLEQQLoginConfirmPass.MaxLength = 32767;
            this.txtMySQLEQQLoginConfirmPass.Name = "txtMySQLEQQLoginConfirmPass";
            this.txtMySQLEQQLoginConfirmPass.PasswordChar = '*';
            this.txtMySQLEQQLoginConfirmPass.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtMySQLEQQLoginConfirmPass.SelectedText = "";
            this.txtMySQLEQQLoginConfirmPass.SelectionLength = 0;
            this.txtMySQLEQQLoginConfirmPass.SelectionStart = 0;
            this.txtMySQLEQQLoginConfirmPass.ShortcutsEnabled = true;
            this.txtMySQLEQQLoginConfirmPass.Size = new System.Drawing.Size(206, 29);
            this.txtMySQLEQQLoginConfirmPass.TabIndex = 52;
            this.toolTipOrigin.SetToolTip(this.txtMySQLEQQLoginConfirmPass, "Password must contain at least one upper case letter, one lower case letter, one digit or one special symbol and minimum length is 8 characters");
            this.txtMySQLEQQLoginConfirmPass.UseSelectable = true;
            this.txtMySQLEQQLoginConfirmPass.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtMySQLEQQLoginConfirmPass.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroButton5
            // 
            this.metroButton5.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton5.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton5.Location = new System.Drawing.Point(178, 207);
            this.metroButton5.Name = "metroButton5";
            this.metroButton5.Size = new System.Drawing.Size(15, 15);
            this.metroButton5.TabIndex = 55;
            this.metroButton5.Text = "?";
            this.toolTipOrigin.SetToolTip(this.metroButton5, "Password must contain at least one upper case letter, one lower case letter, one digit or one special symbol and minimum length is 8 characters");
            this.metroButton5.UseCustomBackColor = true;
            this.metroButton5.UseSelectable = true;
            // 
            // metroLabel10
            // 
            this.metroLabel10.AutoSize = true;
            this.metroLabel10.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel10.Location = new System.Drawing.Point(-4, 309);
            this.metroLabel10.Name = "metroLabel10";
            this.metroLabel10.Size = new System.Drawing.Size(88, 19);
            this.metroLabel10.TabIndex = 24;
            this.metroLabel10.Text = "Install Mode:";
            // 
            // metroLabel9
            // 
            this.metroLabel9.AutoSize = true;
            this.metroLabel9.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel9.Location = new System.Drawing.Point(-4, 41);
            this.metroLabel9.Name = "metroLabel9";
            this.metroLabel9.Size = new System.Drawing.Size(37, 19);
            this.metroLabel9.TabIndex = 50;
            this.metroLabel9.Text = "Port:";
            // 
            // metroPanel4
            // 
            this.metroPanel4.Controls.Add(this.rbMySQLUpgradeMode);
            this.metroPanel4.Controls.Add(this.rbMySQLNewMode);
            this.metroPanel4.HorizontalScrollbarBarColor = true;
            this.metroPanel4.HorizontalScrollbarHighlightOnWheel = false;
            this.metroPanel4.HorizontalScrollbarSize = 10;
            this.metroPanel4.Location = new System.Drawing.Point(229, 312);
            this.metroPanel4.Name = "metroPanel4";
            this.metroPanel4.Size = new System.Drawing.Size(206, 61);
            this.metroPanel4.TabIndex = 23;
            this.metroPanel4.VerticalScrollbarBarColor = true;
            this.metroPanel4.VerticalScrollbarHighlightOnWheel = false;
            this.metroPanel4.VerticalScrollbarSize = 10;
            // 
            // rbMySQLUpgradeMode
            // 
            this.rbMySQLUpgradeMode.AutoSize = true;
            this.rbMySQLUpgradeMode.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.rbMySQLUpgradeMode.Location = new System.Drawing.Point(3, 33);
            this.rbMySQLUpgradeMode.Name = "rbMySQLUpgradeMode";
            this.rbMySQLUpgradeMode.Size = new System.Drawing.Size(78, 19);
            this.rbMySQLUpgradeMode.TabIndex = 12;
            this.rbMySQLUpgradeMode.Text = "Upgrade";
            this.rbMySQLUpgradeMode.UseSelectable = true;
            // 
            // rbMySQLNewMode
            // 
            this.rbMySQLNewMode.AutoSize = true;
            this.rbMySQLNewMode.Checked = true;
            this.rbMySQLNewMode.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.rbMySQLNewMode.Location = new System.Drawing.Point(3, 8);
            this.rbMySQLNewMode.Name = "rbMySQLNewMode";
            this.rbMySQLNewMode.Size = new System.Drawing.Size(52, 19);
            this.rbMySQLNewMode.TabIndex = 11;
            this.rbMySQLNewMode.TabStop = true;
            this.rbMySQLNewMode.Text = "New";
            this.rbMySQLNewMode.UseSelectable = true;
            // 
            // txtMySQLPort
            // 
            this.txtMySQLPort.CustomButton.Image = null;
            this.txtMySQLPort.CustomButton.Location = new System.Drawing.Point(178, 1);
            this.txtMySQLPort.CustomButton.Name = "";
            this.txtMySQLPort.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtMySQLPort.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtMySQLPort.CustomButton.TabIndex = 1;
            this.txtMySQLPort.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtMySQLPort.CustomButton.UseSelectable = true;
            this.txtMySQLPort.CustomButton.Visible = false;
            this.txtMySQLPort.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtMySQLPort.Lines = new string[] { "3306" };
            this.txtMySQLPort.Location = new System.Drawing.Point(229, 39);
            this.txtMySQLPort.MaxLength = 32767;
            this.txtMySQLPort.Name = "txtMySQLPort";
            this.txtMySQLPort.PasswordChar = '\0';
            this.txtMySQLPort.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtMySQLPort.SelectedText = "";
            this.txtMySQLPort.SelectionLength = 0;
            this.txtMySQLPort.SelectionStart = 0;
            this.txtMySQLPort.ShortcutsEnabled = true;
            this.txtMySQLPort.Size = new System.Drawing.Size(206, 29);
            this.txtMySQLPort.TabIndex = 49;
            this.txtMySQLPort.Text = "3306";
            this.txtMySQLPort.UseSelectable = true;
            this.txtMySQLPort.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtMySQLPort.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtMySQLPort.Leave += new System.EventHandler(this.txtMySQLPort_Leave);
            // 
            // metroButton2
            // 
            this.metroButton2.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton2.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton2.Location = new System.Drawing.Point(77, 79);
            this.metroButton2.Name = "metroButton2";
            this.metroButton2.Size = new System.Drawing.Size(15, 15);
            this.metroButton2.TabIndex = 48;
            this.metroButton2.Text = "?";
            this.toolTipOrigin.SetToolTip(this.metroButton2, "Example: sa");
            this.metroButton2.UseCustomBackColor = true;
            this.metroButton2.UseSelectable = true;
            // 
            // metroLabel8
            // 
            this.metroLabel8.AutoSize = true;
            this.metroLabel8.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel8.Location = new System.Drawing.Point(-4, 5);
            this.metroLabel8.Name = "metroLabel8";
            this.metroLabel8.Size = new System.Drawing.Size(75, 19);
            this.metroLabel8.TabIndex = 36;
            this.metroLabel8.Text = "Hostname:";
            // 
            // metroButton3
            // 
            this.metroButton3.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton3.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.metroButton3.Location = new System.Drawing.Point(77, 9);
            this.metroButton3.Name = "metroButton3";
            this.metroButton3.Size = new System.Drawing.Size(15, 15);
            this.metroButton3.TabIndex = 47;
            this.metroButton3.Text = "?";
            this.toolTipOrigin.SetToolTip(this.metroButton3, "Example: DBServer1 or DBServer1\\SQLEXPRESS");
            this.metroButton3.UseCustomBackColor = true;
            this.metroButton3.UseSelectable = true;
            // 
            // txtMySQLHostName
            // 
            this.txtMySQLHostName.CustomButton.Image = null;
            this.txtMySQLHostName.CustomButton.Location = new System.Drawing.Point(178, 1);
            this.txtMySQLHostName.CustomButton.Name = "";
            this.txtMySQLHostName.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtMySQLHostName.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtMySQLHostName.CustomButton.TabIndex = 1;
            this.txtMySQLHostName.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtMySQLHostName.CustomButton.UseSelectable = true;
            this.txtMySQLHostName.CustomButton.Visible = false;
            this.txtMySQLHostName.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtMySQLHostName.Lines = new string[] { "localhost" };
            this.txtMySQLHostName.Location = new System.Drawing.Point(229, 3);
            this.txtMySQLHostName.MaxLength = 32767;
            this.txtMySQLHostName.Name = "txtMySQLHostName";
            this.txtMySQLHostName.PasswordChar = '\0';
            this.txtMySQLHostName.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtMySQLHostName.SelectedText = "";
            this.txtMySQLHostName.SelectionLength = 0;
            this.txtMySQLHostName.SelectionStart = 0;
            this.txtMySQLHostName.ShortcutsEnabled = true;
            this.txtMySQLHostName.Size = new System.Drawing.Size(206, 29);
            this.txtMySQLHostName.TabIndex = 34;
            this.txtMySQLHostName.Text = "localhost";
            this.txtMySQLHostName.UseSelectable = true;
            this.txtMySQLHostName.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtMySQLHostName.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtMySQLHostName.Leave += new System.EventHandler(this.txtMySQLHostName_Leave);
            // 
            // cbMySQLShowPass
            // 
            this.cbMySQLShowPass.AutoSize = true;
            this.cbMySQLShowPass.Checked = true;
            this.cbMySQLShowPass.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMySQLShowPass.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbMySQLShowPass.Location = new System.Drawing.Point(48, 180);
            this.cbMySQLShowPass.Name = "cbMySQLShowPass";
            this.cbMySQLShowPass.Size = new System.Drawing.Size(120, 19);
            this.cbMySQLShowPass.TabIndex = 46;
            this.cbMySQLShowPass.Text = "Show Password";
            this.cbMySQLShowPass.UseSelectable = true;
            this.cbMySQLShowPass.Visible = false;
            // 
            // metroLabel7
            // 
            this.metroLabel7.AutoSize = true;
            this.metroLabel7.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel7.Location = new System.Drawing.Point(-4, 77);
            this.metroLabel7.Name = "metroLabel7";
            this.metroLabel7.Size = new System.Drawing.Size(74, 19);
            this.metroLabel7.TabIndex = 39;
            this.metroLabel7.Text = "Username:";
            // 
            // btnMySQLControlFolder
            // 
            this.btnMySQLControlFolder.BackgroundImage = global::ValraRia.Properties.Resources.browse;
            this.btnMySQLControlFolder.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnMySQLControlFolder.Location = new System.Drawing.Point(400, 275);
            this.btnMySQLControlFolder.Name = "btnMySQLControlFolder";
            this.btnMySQLControlFolder.Size = new System.Drawing.Size(34, 29);
            this.btnMySQLControlFolder.TabIndex = 42;
            this.toolTipOrigin.SetToolTip(this.btnMySQLControlFolder, "Browse");
            this.btnMySQLControlFolder.UseSelectable = true;
            this.btnMySQLControlFolder.Click += new System.EventHandler(this.btnMySQLControlFolder_Click);
            // 
            // txtMySQLUserName
            // 
            this.txtMySQLUserName.CustomButton.Image = null;
            this.txtMySQLUserName.CustomButton.Location = new System.Drawing.Point(178, 1);
            this.txtMySQLUserName.CustomButton.Name = "";
            this.txtMySQLUserName.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtMySQLUserName.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtMySQLUserName.CustomButton.TabIndex = 1;
            this.txtMySQLUserName.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtMySQLUserName.CustomButton.UseSelectable = true;
            this.txtMySQLUserName.CustomButton.Visible = false;
            this.txtMySQLUserName.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtMySQLUserName.Lines = new string[] { "root" };
            this.txtMySQLUserName.Location = new System.Drawing.Point(229, 75);
            this.txtMySQLUserName.MaxLength = 32767;
            this.txtMySQLUserName.Name = "txtMySQLUserName";
            this.txtMySQLUserName.PasswordChar = '\0';
            this.txtMySQLUserName.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtMySQLUserName.SelectedText = "";
            this.txtMySQLUserName.SelectionLength = 0;
            this.txtMySQLUserName.SelectionStart = 0;
            this.txtMySQLUserName.ShortcutsEnabled = true;
            this.txtMySQLUserName.Size = new System.Drawing.Size(206, 29);
            this.txtMySQLUserName.TabIndex = 35;
            this.txtMySQLUserName.Text = "root";
            this.txtMySQLUserName.UseSelectable = true;
            this.txtMySQLUserName.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtMySQLUserName.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtMySQLUserName.Leave += new System.EventHandler(this.txtMySQLUserName_Leave);
            // 
            // cbbMySQLDatabase
            // 
            this.cbbMySQLDatabase.Enabled = false;
            this.cbbMySQLDatabase.FormattingEnabled = true;
            this.cbbMySQLDatabase.ItemHeight = 23;
            this.cbbMySQLDatabase.Location = new System.Drawing.Point(229, 147);
            this.cbbMySQLDatabase.Name = "cbbMySQLDatabase";
            this.cbbMySQLDatabase.Size = new System.Drawing.Size(206, 29);
            this.cbbMySQLDatabase.TabIndex = 40;
            this.cbbMySQLDatabase.UseSelectable = true;
            this.cbbMySQLDatabase.Enter += new System.EventHandler(this.cbbMySQLDatabase_Enter);
            // 
            // metroLabel6
            // 
            this.metroLabel6.AutoSize = true;
            this.metroLabel6.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel6.Location = new System.Drawing.Point(-4, 113);
            this.metroLabel6.Name = "metroLabel6";
            this.metroLabel6.Size = new System.Drawing.Size(70, 19);
            this.metroLabel6.TabIndex = 41;
            this.metroLabel6.Text = "Password:";
            // 
            // cbMySQLDemoOnly
            // 
            this.cbMySQLDemoOnly.AutoSize = true;
            this.cbMySQLDemoOnly.Checked = true;
            this.cbMySQLDemoOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMySQLDemoOnly.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbMySQLDemoOnly.Location = new System.Drawing.Point(228, 180);
            this.cbMySQLDemoOnly.Name = "cbMySQLDemoOnly";
            this.cbMySQLDemoOnly.Size = new System.Drawing.Size(95, 19);
            this.cbMySQLDemoOnly.TabIndex = 38;
            this.cbMySQLDemoOnly.Text = "Demo Only";
            this.cbMySQLDemoOnly.UseSelectable = true;
            this.cbMySQLDemoOnly.CheckedChanged += new System.EventHandler(this.cbMySQLDemoOnly_CheckedChanged);
            // 
            // txtMySQLPass
            // 
            this.txtMySQLPass.CustomButton.Image = null;
            this.txtMySQLPass.CustomButton.Location = new System.Drawing.Point(146, 1);
            this.txtMySQLPass.CustomButton.Name = "";
            this.txtMySQLPass.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtMySQLPass.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtMySQLPass.CustomButton.TabIndex = 1;
            this.txtMySQLPass.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtMySQLPass.CustomButton.UseSelectable = true;
            this.txtMySQLPass.CustomButton.Visible = false;
            this.txtMySQLPass.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtMySQLPass.Lines = new string[0];
            this.txtMySQLPass.Location = new System.Drawing.Point(229, 111);
            this.txtMySQLPass.MaxLength = 32767;
            this.txtMySQLPass.Name = "txtMySQLPass";
            this.txtMySQLPass.PasswordChar = '*';
            this.txtMySQLPass.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtMySQLPass.SelectedText = "";
            this.txtMySQLPass.SelectionLength = 0;
            this.txtMySQLPass.SelectionStart = 0;
            this.txtMySQLPass.ShortcutsEnabled = true;
            this.txtMySQLPass.Size = new System.Drawing.Size(174, 29);
            this.txtMySQLPass.TabIndex = 37;
            this.txtMySQLPass.UseSelectable = true;
            this.txtMySQLPass.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtMySQLPass.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.txtMySQLPass.Leave += new System.EventHandler(this.txtMySQLPass_Leave);
            // 
            // txtMySQLControlFolder
            // 
            this.txtMySQLControlFolder.CustomButton.Image = null;
            this.txtMySQLControlFolder.CustomButton.Location = new System.Drawing.Point(147, 1);
            this.txtMySQLControlFolder.CustomButton.Name = "";
            this.txtMySQLControlFolder.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtMySQLControlFolder.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtMySQLControlFolder.CustomButton.TabIndex = 1;
            this.txtMySQLControlFolder.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtMySQLControlFolder.CustomButton.UseSelectable = true;
            this.txtMySQLControlFolder.CustomButton.Visible = false;
            this.txtMySQLControlFolder.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtMySQLControlFolder.Lines = new string[] { "C:\\" };
            this.txtMySQLControlFolder.Location = new System.Drawing.Point(229, 275);
            this.txtMySQLControlFolder.MaxLength = 32767;
            this.txtMySQLControlFolder.Name = "txtMySQLControlFolder";
            this.txtMySQLControlFolder.PasswordChar = '\0';
            this.txtMySQLControlFolder.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtMySQLControlFolder.SelectedText = "";
            this.txtMySQLControlFolder.SelectionLength = 0;
            this.txtMySQLControlFolder.SelectionStart = 0;
            this.txtMySQLControlFolder.ShortcutsEnabled = true;
            this.txtMySQLControlFolder.Size = new System.Drawing.Size(175, 29);
            this.txtMySQLControlFolder.TabIndex = 44;
            this.txtMySQLControlFolder.Text = "C:\\";
            this.txtMySQLControlFolder.UseSelectable = true;
            this.txtMySQLControlFolder.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtMySQLControlFolder.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // metroLabel5
            // 
            this.metroLabel5.AutoSize = true;
            this.metroLabel5.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel5.Location = new System.Drawing.Point(-4, 149);
            this.metroLabel5.Name = "metroLabel5";
            this.metroLabel5.Size = new System.Drawing.Size(109, 19);
            this.metroLabel5.TabIndex = 43;
            this.metroLabel5.Text = "Database Name:";
            // 
            // metroLabel4
            // 
            this.metroLabel4.AutoSize = true;
            this.metroLabel4.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.metroLabel4.Location = new System.Drawing.Point(-4, 276);
            this.metroLabel4.Name = "metroLabel4";
            this.metroLabel4.Size = new System.Drawing.Size(230, 19);
            this.metroLabel4.TabIndex = 45;
            this.metroLabel4.Text = "Location for the EQQControl Folder:";
            // 
            // tabPageWebsite
            // 
            this.tabPageWebsite.Controls.Add(this.btnSiteNameHelp);
            this.tabPageWebsite.Controls.Add(this.btnReloadAppPool);
            this.tabPageWebsite.Controls.Add(this.tabControlBinding);
            this.tabPageWebsite.Controls.Add(this.btnInstall);
            this.tabPageWebsite.Controls.Add(this.tabControlContentDirectory);
            this.tabPageWebsite.Controls.Add(this.lblApplicationPool);
            this.tabPageWebsite.Controls.Add(this.cbApplicationPool);
            this.tabPageWebsite.Controls.Add(this.txtSiteName);
            this.tabPageWebsite.Controls.Add(this.lblSiteName);
            this.tabPageWebsite.HorizontalScrollbarBarColor = true;
            this.tabPageWebsite.HorizontalScrollbarHighlightOnWheel = false;
            this.tabPageWebsite.HorizontalScrollbarSize = 10;
            this.tabPageWebsite.Location = new System.Drawing.Point(4, 38);
            this.tabPageWebsite.Name = "tabPageWebsite";
            this.tabPageWebsite.Size = new System.Drawing.Size(464, 543);
            this.tabPageWebsite.TabIndex = 1;
            this.tabPageWebsite.Tag = "1";
            this.tabPageWebsite.Text = "Website";
            this.tabPageWebsite.VerticalScrollbarBarColor = true;
            this.tabPageWebsite.VerticalScrollbarHighlightOnWheel = false;
            this.tabPageWebsite.VerticalScrollbarSize = 10;
            // 
            // btnSiteNameHelp
            // 
            this.btnSiteNameHelp.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnSiteNameHelp.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnSiteNameHelp.Location = new System.Drawing.Point(85, 18);
            this.btnSiteNameHelp.Name = "btnSiteNameHelp";
            this.btnSiteNameHelp.Size = new System.Drawing.Size(15, 15);
            this.btnSiteNameHelp.TabIndex = 23;
            this.btnSiteNameHelp.Text = "?";
            this.toolTipOrigin.SetToolTip(this.btnSiteNameHelp, "Example: QuickQuery");
            this.btnSiteNameHelp.UseCustomBackColor = true;
            this.btnSiteNameHelp.UseSelectable = true;
            this.btnSiteNameHelp.Click += new System.EventHandler(this.btnSiteNameHelp_Click);
            // 
            // btnReloadAppPool
            // 
            this.btnReloadAppPool.BackgroundImage = global::ValraRia.Properties.Resources.refresh;
            this.btnReloadAppPool.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnReloadAppPool.Location = new System.Drawing.Point(411, 62);
            this.btnReloadAppPool.Name = "btnReloadAppPool";
            this.btnReloadAppPool.Size = new System.Drawing.Size(34, 29);
            this.btnReloadAppPool.TabIndex = 13;
            this.toolTipOrigin.SetToolTip(this.btnReloadAppPool, "Reload");
            this.btnReloadAppPool.UseSelectable = true;
            this.btnReloadAppPool.Click += new System.EventHandler(this.btnReloadAppPool_Click);
            // 
            // tabControlBinding
            // 
            this.tabControlBinding.Controls.Add(this.tabPageBinding);
            this.tabControlBinding.Location = new System.Drawing.Point(9, 218);
            this.tabControlBinding.Name = "tabControlBinding";
            this.tabControlBinding.SelectedIndex = 0;
            this.tabControlBinding.Size = new System.Drawing.Size(457, 179);
            this.tabControlBinding.TabIndex = 5;
            this.tabControlBinding.UseSelectable = true;
            // 
            // tabPageBinding
            // 
            this.tabPageBinding.Controls.Add(this.btnSSLSetting);
            this.tabPageBinding.Controls.Add(this.btnBindingRemove);
            this.tabPageBinding.Controls.Add(this.btnBindingEdit);
            this.tabPageBinding.Controls.Add(this.btnBindingAdd);
            this.tabPageBinding.Controls.Add(this.gridBinding);
            this.tabPageBinding.HorizontalScrollbarBarColor = true;
            this.tabPageBinding.HorizontalScrollbarHighlightOnWheel = false;
            this.tabPageBinding.HorizontalScrollbarSize = 10;
            this.tabPageBinding.Location = new System.Drawing.Point(4, 38);
            this.tabPageBinding.Name = "tabPageBinding";
            this.tabPageBinding.Size = new System.Drawing.Size(449, 137);
            this.tabPageBinding.TabIndex = 0;
            this.tabPageBinding.Text = "Binding";
            this.tabPageBinding.VerticalScrollbarBarColor = true;
            this.tabPageBinding.VerticalScrollbarHighlightOnWheel = false;
            this.tabPageBinding.VerticalScrollbarSize = 10;
            // 
            // btnSSLSetting
            // 
            this.btnSSLSetting.BackgroundImage = global::ValraRia.Properties.Resources.settings;
            this.btnSSLSetting.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnSSLSetting.Location = new System.Drawing.Point(397, 105);
            this.btnSSLSetting.Name = "btnSSLSetting";
            this.btnSSLSetting.Size = new System.Drawing.Size(34, 29);
            this.btnSSLSetting.TabIndex = 15;
            this.toolTipOrigin.SetToolTip(this.btnSSLSetting, "SSL settings");
            this.btnSSLSetting.UseSelectable = true;
            this.btnSSLSetting.Click += new System.EventHandler(this.btnSSLSetting_Click);
            // 
            // btnBindingRemove
            // 
            this.btnBindingRemove.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnBindingRemove.BackgroundImage = global::ValraRia.Properties.Resources.remove;
            this.btnBindingRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnBindingRemove.Enabled = false;
            this.btnBindingRemove.Location = new System.Drawing.Point(397, 73);
            this.btnBindingRemove.Name = "btnBindingRemove";
            this.btnBindingRemove.Size = new System.Drawing.Size(34, 29);
            this.btnBindingRemove.TabIndex = 14;
            this.toolTipOrigin.SetToolTip(this.btnBindingRemove, "Remove binding");
            this.btnBindingRemove.UseSelectable = true;
            this.btnBindingRemove.Click += new System.EventHandler(this.btnBindingRemove_Click);
            // 
            // btnBindingEdit
            // 
            this.btnBindingEdit.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.btnBindingEdit.BackgroundImage = global::ValraRia.Properties.Resources.edit;
            this.btnBindingEdit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnBindingEdit.Enabled = false;
            this.btnBindingEdit.Location = new System.Drawing.Point(397, 38);
            this.btnBindingEdit.Name = "btnBindingEdit";
            this.btnBindingEdit.Size = new System.Drawing.Size(34, 29);
            this.btnBindingEdit.TabIndex = 13;
            this.toolTipOrigin.SetToolTip(this.btnBindingEdit, "Edit binding");
            this.btnBindingEdit.UseSelectable = true;
            this.btnBindingEdit.Click += new System.EventHandler(this.btnBindingEdit_Click);
            // 
            // btnBindingAdd
            // 
            this.btnBindingAdd.BackgroundImage = global::ValraRia.Properties.Resources.add;
            this.btnBindingAdd.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnBindingAdd.Location = new System.Drawing.Point(397, 3);
            this.btnBindingAdd.Name = "btnBindingAdd";
            this.btnBindingAdd.Size = new System.Drawing.Size(34, 29);
            this.btnBindingAdd.TabIndex = 12;
            this.toolTipOrigin.SetToolTip(this.btnBindingAdd, "Add new binding");
            this.btnBindingAdd.UseSelectable = true;
            this.btnBindingAdd.Click += new System.EventHandler(this.btnBindingAdd_Click);
            // 
            // gridBinding
            // 
            this.gridBinding.AllowUserToAddRows = false;
            this.gridBinding.AllowUserToDeleteRows = false;
            this.gridBinding.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.gridBinding.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.gridBinding.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridBinding.BackgroundColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridBinding.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gridBinding.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.gridBinding.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.Color.FromArgb(0, 174, 219);
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle2.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridBinding.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.gridBinding.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridBinding.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.BindingType,
            this.BindingHostName,
            this.BindingPort,
            this.BindingIPAddress,
            this.BindingSSLCertificate});
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.FromArgb(136, 136, 136);
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridBinding.DefaultCellStyle = dataGridViewCellStyle3;
            this.gridBinding.EnableHeadersVisualStyles = false;
            this.gridBinding.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.gridBinding.GridColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridBinding.Location = new System.Drawing.Point(0, 3);
            this.gridBinding.MultiSelect = false;
            this.gridBinding.Name = "gridBinding";
            this.gridBinding.ReadOnly = true;
            this.gridBinding.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.FromArgb(0, 174, 219);
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle4.ForeColor = System.Drawing.Color.FromArgb(255, 255, 255);
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.Color.FromArgb(17, 17, 17);
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridBinding.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.gridBinding.RowHeadersWidth = 51;
            this.gridBinding.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.gridBinding.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridBinding.Size = new System.Drawing.Size(391, 131);
            this.gridBinding.TabIndex = 5;
            this.gridBinding.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridBinding_CellClick);
            // 
            // BindingType
            // 
            this.BindingType.DataPropertyName = "BindingType";
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.BindingType.DefaultCellStyle = dataGridViewCellStyle5;
            this.BindingType.HeaderText = "Type";
            this.BindingType.MinimumWidth = 6;
            this.BindingType.Name = "BindingType";
            this.BindingType.ReadOnly = true;
            // 
            // BindingHostName
            // 
            this.BindingHostName.DataPropertyName = "BindingHostName";
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.BindingHostName.DefaultCellStyle = dataGridViewCellStyle6;
            this.BindingHostName.HeaderText = "Host Name";
            this.BindingHostName.MinimumWidth = 6;
            this.BindingHostName.Name = "BindingHostName";
            this.BindingHostName.ReadOnly = true;
            // 
            // BindingPort
            // 
            this.BindingPort.DataPropertyName = "BindingPort";
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.BindingPort.DefaultCellStyle = dataGridViewCellStyle7;
            this.BindingPort.HeaderText = "Port";
            this.BindingPort.MinimumWidth = 6;
            this.BindingPort.Name = "BindingPort";
            this.BindingPort.ReadOnly = true;
            // 
            // BindingIPAddress
            // 
            this.BindingIPAddress.DataPropertyName = "BindingIPAddress";
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.BindingIPAddress.DefaultCellStyle = dataGridViewCellStyle8;
            this.BindingIPAddress.HeaderText = "IP Address";
            this.BindingIPAddress.MinimumWidth = 6;
            this.BindingIPAddress.Name = "BindingIPAddress";
            this.BindingIPAddress.ReadOnly = true;
            // 
            // BindingSSLCertificate
            // 
            this.BindingSSLCertificate.DataPropertyName = "BindingSSLCertificate";
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.BindingSSLCertificate.DefaultCellStyle = dataGridViewCellStyle9;
            this.BindingSSLCertificate.HeaderText = "SSL Certificate";
            this.BindingSSLCertificate.MinimumWidth = 6;
            this.BindingSSLCertificate.Name = "BindingSSLCertificate";
            this.BindingSSLCertificate.ReadOnly = true;
            // 
            // btnInstall
            // 
            this.btnInstall.Location = new System.Drawing.Point(367, 454);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(85, 29);
            this.btnInstall.TabIndex = 10;
            this.btnInstall.Text = "Install";
            this.btnInstall.UseSelectable = true;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // tabControlContentDirectory
            // 
            this.tabControlContentDirectory.Controls.Add(this.tabPageContentDirectory);
            this.tabControlContentDirectory.Location = new System.Drawing.Point(9, 113);
            this.tabControlContentDirectory.Name = "tabControlContentDirectory";
            this.tabControlContentDirectory.SelectedIndex = 0;
            this.tabControlContentDirectory.Size = new System.Drawing.Size(457, 129);
            this.tabControlContentDirectory.TabIndex = 3;
            this.tabControlContentDirectory.UseSelectable = true;
            // 
            // tabPageContentDirectory
            // 
            this.tabPageContentDirectory.Controls.Add(this.btnContentDirHelp);
            this.tabPageContentDirectory.Controls.Add(this.btnBrowseWebsiteFolder);
            this.tabPageContentDirectory.Controls.Add(this.txtPathWebSiteFolder);
            this.tabPageContentDirectory.Controls.Add(this.lblLocationForWebFolder);
            this.tabPageContentDirectory.HorizontalScrollbarBarColor = true;
            this.tabPageContentDirectory.HorizontalScrollbarHighlightOnWheel = false;
            this.tabPageContentDirectory.HorizontalScrollbarSize = 10;
            this.tabPageContentDirectory.Location = new System.Drawing.Point(4, 38);
            this.tabPageContentDirectory.Name = "tabPageContentDirectory";
            this.tabPageContentDirectory.Size = new System.Drawing.Size(449, 87);
            this.tabPageContentDirectory.TabIndex = 0;
            this.tabPageContentDirectory.Text = "Content Directory";
            this.tabPageContentDirectory.VerticalScrollbarBarColor = true;
            this.tabPageContentDirectory.VerticalScrollbarHighlightOnWheel = false;
            this.tabPageContentDirectory.VerticalScrollbarSize = 10;
            // 
            // btnContentDirHelp
            // 
            this.btnContentDirHelp.BackColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnContentDirHelp.ForeColor = System.Drawing.Color.FromArgb(0, 198, 247);
            this.btnContentDirHelp.Location = new System.Drawing.Point(182, 16);
            this.btnContentDirHelp.Name = "btnContentDirHelp";
            this.btnContentDirHelp.Size = new System.Drawing.Size(15, 15);
            this.btnContentDirHelp.TabIndex = 22;
            this.btnContentDirHelp.Text = "?";
            this.toolTipOrigin.SetToolTip(this.btnContentDirHelp, "Example: C:\\Inetpub\\wwwroot");
            this.btnContentDirHelp.UseCustomBackColor = true;
            this.btnContentDirHelp.UseSelectable = true;
            this.btnContentDirHelp.Click += new System.EventHandler(this.btnContentDirHelp_Click);
            // 
            // btnBrowseWebsiteFolder
            // 
            this.btnBrowseWebsiteFolder.BackColor = System.Drawing.SystemColors.Control;
            this.btnBrowseWebsiteFolder.BackgroundImage = global::ValraRia.Properties.Resources.browse;
            this.btnBrowseWebsiteFolder.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnBrowseWebsiteFolder.Location = new System.Drawing.Point(397, 12);
            this.btnBrowseWebsiteFolder.Name = "btnBrowseWebsiteFolder";
            this.btnBrowseWebsiteFolder.Size = new System.Drawing.Size(34, 29);
            this.btnBrowseWebsiteFolder.TabIndex = 4;
            this.toolTipOrigin.SetToolTip(this.btnBrowseWebsiteFolder, "Browse");
            this.btnBrowseWebsiteFolder.UseSelectable = true;
            this.btnBrowseWebsiteFolder.Click += new System.EventHandler(this.btnBrowseWebsiteFolder_Click);
            // 
            // txtPathWebSiteFolder
            // 
            this.txtPathWebSiteFolder.CustomButton.Image = null;
            this.txtPathWebSiteFolder.CustomButton.Location = new System.Drawing.Point(148, 1);
            this.txtPathWebSiteFolder.CustomButton.Name = "";
            this.txtPathWebSiteFolder.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtPathWebSiteFolder.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtPathWebSiteFolder.CustomButton.TabIndex = 1;
            this.txtPathWebSiteFolder.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtPathWebSiteFolder.CustomButton.UseSelectable = true;
            this.txtPathWebSiteFolder.CustomButton.Visible = false;
            this.txtPathWebSiteFolder.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtPathWebSiteFolder.Lines = new string[] { "C:\\inetpub\\wwwroot" };
            this.txtPathWebSiteFolder.Location = new System.Drawing.Point(215, 12);
            this.txtPathWebSiteFolder.MaxLength = 32767;
            this.txtPathWebSiteFolder.Name = "txtPathWebSiteFolder";
            this.txtPathWebSiteFolder.PasswordChar = '\0';
            this.txtPathWebSiteFolder.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtPathWebSiteFolder.SelectedText = "";
            this.txtPathWebSiteFolder.SelectionLength = 0;
            this.txtPathWebSiteFolder.SelectionStart = 0;
            this.txtPathWebSiteFolder.ShortcutsEnabled = true;
            this.txtPathWebSiteFolder.Size = new System.Drawing.Size(176, 29);
            this.txtPathWebSiteFolder.TabIndex = 3;
            this.txtPathWebSiteFolder.Text = "C:\\inetpub\\wwwroot";
            this.txtPathWebSiteFolder.UseSelectable = true;
            this.txtPathWebSiteFolder.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtPathWebSiteFolder.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // lblLocationForWebFolder
            // 
            this.lblLocationForWebFolder.AutoSize = true;
            this.lblLocationForWebFolder.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblLocationForWebFolder.Location = new System.Drawing.Point(0, 12);
            this.lblLocationForWebFolder.Name = "lblLocationForWebFolder";
            this.lblLocationForWebFolder.Size = new System.Drawing.Size(179, 19);
            this.lblLocationForWebFolder.TabIndex = 10;
            this.lblLocationForWebFolder.Text = "Location for Website Folder:";
            // 
            // lblApplicationPool
            // 
            this.lblApplicationPool.AutoSize = true;
            this.lblApplicationPool.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblApplicationPool.Location = new System.Drawing.Point(9, 65);
            this.lblApplicationPool.Name = "lblApplicationPool";
            this.lblApplicationPool.Size = new System.Drawing.Size(110, 19);
            this.lblApplicationPool.TabIndex = 7;
            this.lblApplicationPool.Text = "Application Pool:";
            // 
            // cbApplicationPool
            // 
            this.cbApplicationPool.AllowDrop = true;
            this.cbApplicationPool.BackColor = System.Drawing.SystemColors.Window;
            this.cbApplicationPool.FormattingEnabled = true;
            this.cbApplicationPool.IntegralHeight = false;
            this.cbApplicationPool.ItemHeight = 23;
            this.cbApplicationPool.Location = new System.Drawing.Point(132, 62);
            this.cbApplicationPool.Name = "cbApplicationPool";
            this.cbApplicationPool.Size = new System.Drawing.Size(272, 29);
            this.cbApplicationPool.TabIndex = 2;
            this.cbApplicationPool.UseSelectable = true;
            // 
            // txtSiteName
            // 
            this.txtSiteName.CustomButton.Image = null;
            this.txtSiteName.CustomButton.Location = new System.Drawing.Point(244, 1);
            this.txtSiteName.CustomButton.Name = "";
            this.txtSiteName.CustomButton.Size = new System.Drawing.Size(27, 27);
            this.txtSiteName.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtSiteName.CustomButton.TabIndex = 1;
            this.txtSiteName.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtSiteName.CustomButton.UseSelectable = true;
            this.txtSiteName.CustomButton.Visible = false;
            this.txtSiteName.FontSize = MetroFramework.MetroTextBoxSize.Medium;
            this.txtSiteName.Lines = new string[] { "QuickQuery" };
            this.txtSiteName.Location = new System.Drawing.Point(132, 12);
            this.txtSiteName.MaxLength = 32767;
            this.txtSiteName.Name = "txtSiteName";
            this.txtSiteName.PasswordChar = '\0';
            this.txtSiteName.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.txtSiteName.SelectedText = "";
            this.txtSiteName.SelectionLength = 0;
            this.txtSiteName.SelectionStart = 0;
            this.txtSiteName.ShortcutsEnabled = true;
            this.txtSiteName.Size = new System.Drawing.Size(272, 29);
            this.txtSiteName.TabIndex = 1;
            this.txtSiteName.Text = "QuickQuery";
            this.txtSiteName.UseSelectable = true;
            this.txtSiteName.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtSiteName.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // lblSiteName
            // 
            this.lblSiteName.AutoSize = true;
            this.lblSiteName.FontWeight = MetroFramework.MetroLabelWeight.Regular;
            this.lblSiteName.Location = new System.Drawing.Point(9, 14);
            this.lblSiteName.Name = "lblSiteName";
            this.lblSiteName.Size = new System.Drawing.Size(74, 19);
            this.lblSiteName.TabIndex = 4;
            this.lblSiteName.Text = "Site Name:";
            // 
            // cbShowPasswordMysqlServer
            // 
            this.cbShowPasswordMysqlServer.AutoSize = true;
            this.cbShowPasswordMysqlServer.Checked = true;
            this.cbShowPasswordMysqlServer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowPasswordMysqlServer.FontSize = MetroFramework.MetroCheckBoxSize.Medium;
            this.cbShowPasswordMysqlServer.Location = new System.Drawing.Point(48, 141);
            this.cbShowPasswordMysqlServer.Name = "cbShowPasswordMysqlServer";
            this.cbShowPasswordMysqlServer.Size = new System.Drawing.Size(120, 19);
            this.cbShowPasswordMysqlServer.TabIndex = 20;
            this.cbShowPasswordMysqlServer.Text = "Show Password";
            this.cbShowPasswordMysqlServer.UseSelectable = true;
            this.cbShowPasswordMysqlServer.Visible = false;
            // 
            // txtLogs
            // 
            this.txtLogs.CustomButton.Image = null;
            this.txtLogs.CustomButton.Location = new System.Drawing.Point(387, 2);
            this.txtLogs.CustomButton.Name = "";
            this.txtLogs.CustomButton.Size = new System.Drawing.Size(43, 43);
            this.txtLogs.CustomButton.Style = MetroFramework.MetroColorStyle.Blue;
            this.txtLogs.CustomButton.TabIndex = 1;
            this.txtLogs.CustomButton.Theme = MetroFramework.MetroThemeStyle.Light;
            this.txtLogs.CustomButton.UseSelectable = true;
            this.txtLogs.CustomButton.Visible = false;
            this.txtLogs.Lines = new string[0];
            this.txtLogs.Location = new System.Drawing.Point(21, 665);
            this.txtLogs.Margin = new System.Windows.Forms.Padding(3, 3, 3, 40);
            this.txtLogs.MaxLength = 32767;
            this.txtLogs.Multiline = true;
            this.txtLogs.Name = "txtLogs";
            this.txtLogs.PasswordChar = '\0';
            this.txtLogs.ReadOnly = true;
            this.txtLogs.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLogs.SelectedText = "";
            this.txtLogs.SelectionLength = 0;
            this.txtLogs.SelectionStart = 0;
            this.txtLogs.ShortcutsEnabled = true;
            this.txtLogs.Size = new System.Drawing.Size(433, 48);
            this.txtLogs.TabIndex = 19;
            this.txtLogs.UseSelectable = true;
            this.txtLogs.Visible = false;
            this.txtLogs.WaterMarkColor = System.Drawing.Color.FromArgb(109, 109, 109);
            this.txtLogs.WaterMarkFont = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            // 
            // statusStrip
            // 
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel});
            this.statusStrip.Location = new System.Drawing.Point(20, 717);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(441, 22);
            this.statusStrip.TabIndex = 27;
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(39, 17);
            this.toolStripStatusLabel.Text = "Ready";
            // 
            // button1
            // 
            this.button1.BackgroundImage = global::ValraRia.Properties.Resources.seldarenlogo2;
            this.button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.button1.Enabled = false;
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Location = new System.Drawing.Point(24, 17);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(210, 50);
            this.button1.TabIndex = 29;
            this.button1.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI Light", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(243, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(197, 37);
            this.label1.TabIndex = 28;
            this.label1.Text = "EQQ Installation";
            // 
            // frmValraRia
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(481, 759);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.tabEQQ);
            this.Controls.Add(this.txtLogs);
            this.Controls.Add(this.button1);
            this.DisplayHeader = false;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 661);
            this.Name = "frmValraRia";
            this.Padding = new System.Windows.Forms.Padding(20, 30, 20, 20);
            this.Resizable = false;
            this.Text = "EQQ Installation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Installation_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmValraRia_FormClosed);
            this.Load += new System.EventHandler(this.frmValraRia_Load);
            this.tabEQQ.ResumeLayout(false);
            this.tabPageDatabase.ResumeLayout(false);
            this.tabPageDatabase.PerformLayout();
            this.pnlPostgreSQL.ResumeLayout(false);
            this.pnlPostgreSQL.PerformLayout();
            this.pnlPostgreInstallMode.ResumeLayout(false);
            this.pnlPostgreInstallMode.PerformLayout();
            this.pnlSQLServer.ResumeLayout(false);
            this.pnlSQLServer.PerformLayout();
            this.metroPanel2.ResumeLayout(false);
            this.metroPanel2.PerformLayout();
            this.metroPanel1.ResumeLayout(false);
            this.metroPanel1.PerformLayout();
            this.pnlMySQL.ResumeLayout(false);
            this.pnlMySQL.PerformLayout();
            this.metroPanel4.ResumeLayout(false);
            this.metroPanel4.PerformLayout();
            this.tabPageWebsite.ResumeLayout(false);
            this.tabPageWebsite.PerformLayout();
            this.tabControlBinding.ResumeLayout(false);
            this.tabPageBinding.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridBinding)).EndInit();
            this.tabControlContentDirectory.ResumeLayout(false);
            this.tabPageContentDirectory.ResumeLayout(false);
            this.tabPageContentDirectory.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
