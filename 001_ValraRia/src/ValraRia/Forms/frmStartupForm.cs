/*
 * Shows the installed profiles read from the registry in a grid, and the fields of the selected
 * row in editable boxes. Install opens an empty installer form. Upgrade and Uninstall open one in
 * upgrade mode, with the chosen profile first in its list, and load that profile into it. Save
 * profile copies the boxes into the selected profile, has a separate installer form write it, and
 * reads the registry again so the grid shows what was stored. While an installer form is open this
 * window is hidden, and it comes back if an upgrade or uninstall throws.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MetroFramework.Controls;
using MetroFramework.Forms;
using Microsoft.Win32;
using ValraRia.Model;
using ValraRia.Properties;

namespace ValraRia
{
    /// <summary>
    /// The installer's start window: lists the installed profiles (HKLM\Software\ValraRia, written by SaveToProfile) and offers
    /// a new install, the upgrade or the uninstall of a profile, and the edit of a profile. frmValraRia closes it when it closes.
    /// </summary>
    public class frmStartupForm : MetroForm
    {
        /// <summary>
        /// Rebuilt on each LoadInstalledProfiles call and bound to the grid, so grid rows are these
        /// profile objects.
        /// </summary>
        private BindingList<InstalledProfile> installedProfiles = new BindingList<InstalledProfile>();
        private readonly MetroLabel lblInfo = new MetroLabel();
        private readonly MetroGrid gridProfiles = new MetroGrid { Name = "gridProfiles" };
        private readonly MetroButton btnNewInstall = new MetroButton { Name = "btnNewInstall" };
        private readonly MetroButton btnUpgrade = new MetroButton { Name = "btnUpgrade" };
        private readonly MetroButton btnUninstall = new MetroButton { Name = "btnUninstall" };
        private readonly MetroButton btnSaveProfile = new MetroButton { Name = "btnSaveProfile" };
        private readonly MetroTextBox txtServerHostName = new MetroTextBox();
        private readonly MetroTextBox txtPort = new MetroTextBox();
        private readonly MetroTextBox txtServerAdminUser = new MetroTextBox();
        private readonly MetroTextBox txtServerAdminUserPwd = new MetroTextBox { PasswordChar = '*' };
        private readonly MetroTextBox txtDatabaseName = new MetroTextBox();
        private readonly MetroCheckBox cbDemoOnly = new MetroCheckBox { Text = "Demo only" };
        private readonly MetroTextBox txtLocationEQQControlFolder = new MetroTextBox();
        private readonly MetroTextBox txtSiteName = new MetroTextBox();
        private readonly MetroTextBox txtEQQLoginPwd = new MetroTextBox { PasswordChar = '*' };

        public frmStartupForm()
        {
            Name = "frmStartupForm";
            Text = Resources.Title_Common;
            ClientSize = new Size(800, 560);
            Resizable = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            lblInfo.Location = new Point(20, 65);
            lblInfo.Size = new Size(760, 40);
            Controls.Add(lblInfo);

            gridProfiles.Location = new Point(20, 110);
            gridProfiles.Size = new Size(760, 150);
            gridProfiles.ReadOnly = true;
            gridProfiles.AllowUserToAddRows = false;
            gridProfiles.MultiSelect = false;
            gridProfiles.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // Columns are only the ones added below, each bound by DataPropertyName to an
            // InstalledProfile property of the same name.
            gridProfiles.AutoGenerateColumns = false;
            gridProfiles.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            foreach (var column in new[] { "SystemDatabaseType", "ServerHostName", "Port", "DatabaseName", "SiteName", "AppVersion", "InstalledDate" })
            {
                gridProfiles.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = column, HeaderText = column, Name = column });
            }
            // The edit boxes follow the grid's selection.
            gridProfiles.SelectionChanged += (s, e) => ShowSelectedProfile();
            Controls.Add(gridProfiles);

            AddButton(btnNewInstall, "Install", 20, 270, btnNewInstall_Click);
            AddButton(btnUpgrade, "Upgrade", 270, 270, btnUpgrade_Click);
            AddButton(btnUninstall, "Uninstall", 520, 270, btnUninstall_Click);

            AddRow("Server:", txtServerHostName, 20, 320);
            AddRow("Port:", txtPort, 20, 355);
            AddRow("Admin user:", txtServerAdminUser, 20, 390);
            AddRow("Admin password:", txtServerAdminUserPwd, 20, 425);
            AddRow("Database:", txtDatabaseName, 400, 320);
            AddRow("EQQControl folder:", txtLocationEQQControlFolder, 400, 355);
            AddRow("Site name:", txtSiteName, 400, 390);
            AddRow("EQQLogin password:", txtEQQLoginPwd, 400, 425);
            cbDemoOnly.Location = new Point(150, 460);
            Controls.Add(cbDemoOnly);
            AddButton(btnSaveProfile, "Save profile", 20, 500, btnSaveProfile_Click);

            // Reads the profiles at once, so the grid and the button states are set before the
            // form first shows.
            LoadInstalledProfiles();
        }

        /// <summary>
        /// Null when no row is selected, which every button handler checks first.
        /// </summary>
        private InstalledProfile SelectedProfile => gridProfiles.SelectedRows.Count > 0 ? gridProfiles.SelectedRows[0].DataBoundItem as InstalledProfile : null;

        /// <summary>
        /// Read the profiles SaveToProfile writes under HKLM\Software\ValraRia.
        /// </summary>
        private void LoadInstalledProfiles()
        {
            // A new list, so profiles removed from the registry disappear from the grid.
            installedProfiles = new BindingList<InstalledProfile>();
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey("Software\\ValraRia"))
            {
                // A missing Software\ValraRia key gives no subkeys, so the loop is skipped and the
                // list stays empty.
                foreach (string name in root?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey key = root.OpenSubKey(name))
                    {
                        // Reads one named value of the profile key; a missing value comes back as
                        // an empty string.
                        Func<string, string> value = n => Convert.ToString(key.GetValue(n)) ?? string.Empty;
                        installedProfiles.Add(new InstalledProfile
                        {
                            UniqueProfileName = name,
                            SystemDatabaseType = (Constants.DBSystemName)Enum.Parse(typeof(Constants.DBSystemName), value("SystemDatabaseType")),
                            Port = int.TryParse(value("Port"), out int port) ? port : 0,
                            ServerHostName = value("ServerHostName"),
                            ServerAdminUser = value("ServerAdminUser"),
                            ServerAdminUserPwdEncrypted = value("ServerAdminUserPwdEncrypted"),
                            DatabaseName = value("DatabaseName"),
                            DemoOnly = value("DemoOnly").Equals("True", StringComparison.OrdinalIgnoreCase),
                            LocationEQQControlFolder = value("LocationEQQControlFolder"),
                            SiteName = value("SiteName"),
                            InstalledDate = value("InstalledDate"),
                            AppVersion = value("AppVersion"),
                            IsSetupDBStandard = value("IsSetupDBStandard").Equals("True", StringComparison.OrdinalIgnoreCase),
                            EQQLoginPwdEncrypted = value("EQQLoginPwdEncrypted"),
                            SeparateDbServer = value("SeparateDbServer").Equals("True", StringComparison.OrdinalIgnoreCase),
                            SeparateDbServerLocation = value("SeparateDbServerLocation")
                        });
                    }
                }
            }
            gridProfiles.DataSource = installedProfiles;

            // The version shown is the first profile's; with no profiles it is empty and the info
            // label is cleared.
            string version = installedProfiles.Select(p => p.AppVersion).FirstOrDefault() ?? string.Empty;
            lblInfo.Text = installedProfiles.Any() ? string.Format(Resources.I012_StartUpFormAlreadyInstalled, version) : string.Empty;
            btnUpgrade.Text = string.Format(Resources.I013_StartUpFormUpgrade, version);
            btnUninstall.Text = string.Format(Resources.I015_StartupFormUninstall, version);
            // Upgrade, Uninstall and Save profile all act on a selected profile, so they are
            // enabled only when there is at least one.
            btnUpgrade.Enabled = btnUninstall.Enabled = btnSaveProfile.Enabled = installedProfiles.Any();
            // Called again here because the grid's data source has just been replaced.
            ShowSelectedProfile();
        }

        private void ShowSelectedProfile()
        {
            InstalledProfile profile = SelectedProfile;
            // With no selection, every box is cleared and Demo only is unchecked.
            txtServerHostName.Text = profile?.ServerHostName;
            txtPort.Text = profile?.Port.ToString();
            txtServerAdminUser.Text = profile?.ServerAdminUser;
            txtServerAdminUserPwd.Text = profile?.ServerAdminUserPwd;
            txtDatabaseName.Text = profile?.DatabaseName;
            cbDemoOnly.Checked = profile?.DemoOnly ?? false;
            txtLocationEQQControlFolder.Text = profile?.LocationEQQControlFolder;
            txtSiteName.Text = profile?.SiteName;
            txtEQQLoginPwd.Text = profile?.EQQLoginPwd;
        }

        /// <summary>
        /// The profiles with the chosen one first: the upgrade form takes its database type from the first.
        /// </summary>
        private BindingList<InstalledProfile> ProfilesStartingWith(InstalledProfile profile)
        {
            // Compares by reference. For example, profiles [A, B, C] with B chosen give [B, A, C].
            return new BindingList<InstalledProfile>(new[] { profile }.Concat(installedProfiles.Where(p => p != profile)).ToList());
        }

        private void btnNewInstall_Click(object sender, EventArgs e)
        {
            // The start window is the form passed to Application.Run, so it is hidden, not closed;
            // closing it would end the application.
            new frmValraRia().Show();
            Hide();
        }

        private void btnUpgrade_Click(object sender, EventArgs e)
        {
            InstalledProfile profile = SelectedProfile;
            if (profile == null)
            {
                return;
            }
            try
            {
                // Upgrade mode with the chosen profile first. The form is shown before the profile
                // is loaded into it and logged.
                frmValraRia installer = new frmValraRia(ProfilesStartingWith(profile), (int)Constants.InstallMode.Upgrade);
                installer.Show();
                installer.LoadProfileToInstaller(profile);
                installer.UpdateLogs(new Log(Resources.I033_EQQFormLoadProfile));
                Hide();
            }
            catch (Exception ex)
            {
                // On any failure, the version of the profile is named in the message and the start
                // window shown again.
                Helper.ShowMessage(string.Format(Resources.I014_StartupFormUpgradeFailed, profile.AppVersion) + Environment.NewLine + ex.Message,
                    Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                Show();
            }
        }

        private void btnUninstall_Click(object sender, EventArgs e)
        {
            InstalledProfile profile = SelectedProfile;
            // When no row is selected, the short-circuit returns before asking. Otherwise anything
            // other than Yes cancels.
            if (profile == null || Helper.ShowMessage(string.Format(Resources.I032_EQQFormUninstallOnProfile, profile.AppVersion, profile.SiteName),
                    Resources.Title_Common, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, this, true) != DialogResult.Yes)
            {
                return;
            }
            try
            {
                // Uninstall also opens the installer in upgrade mode and loads the profile before
                // UninstallAppOnProfile runs.
                frmValraRia installer = new frmValraRia(ProfilesStartingWith(profile), (int)Constants.InstallMode.Upgrade);
                installer.Show();
                Hide();
                installer.LoadProfileToInstaller(profile);
                installer.UninstallAppOnProfile(profile);
            }
            catch (Exception ex)
            {
                Helper.ShowMessage(Resources.I016_StartupFormUninstallFailed + Environment.NewLine + ex.Message,
                    Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                Show();
            }
        }

        private void btnSaveProfile_Click(object sender, EventArgs e)
        {
            InstalledProfile profile = SelectedProfile;
            // Port, server, admin user and site name are required. Database name, control folder
            // and both passwords may be left empty.
            if (profile == null || !int.TryParse(txtPort.Text.Trim(), out int port) || string.IsNullOrWhiteSpace(txtServerHostName.Text)
                || string.IsNullOrWhiteSpace(txtServerAdminUser.Text) || string.IsNullOrWhiteSpace(txtSiteName.Text))
            {
                Helper.ShowMessage(Resources.I035_EditProfileFormInvalidProfile, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                return;
            }
            profile.ServerHostName = txtServerHostName.Text.Trim();
            profile.Port = port;
            profile.ServerAdminUser = txtServerAdminUser.Text.Trim();
            // Passwords are stored as typed, without trimming.
            profile.ServerAdminUserPwd = txtServerAdminUserPwd.Text;
            profile.DatabaseName = txtDatabaseName.Text.Trim();
            profile.DemoOnly = cbDemoOnly.Checked;
            profile.LocationEQQControlFolder = txtLocationEQQControlFolder.Text.Trim();
            profile.SiteName = txtSiteName.Text.Trim();
            profile.EQQLoginPwd = txtEQQLoginPwd.Text;
            // A separate installer form is created only to write the profile, and the using block
            // disposes it right after.
            using (frmValraRia installer = new frmValraRia())
            {
                installer.UpdateProfile(profile);
            }
            // Reading the registry again shows the stored values and resets the selection.
            LoadInstalledProfiles();
        }

        private void AddButton(MetroButton button, string text, int left, int top, EventHandler click)
        {
            button.Text = text;
            button.Location = new Point(left, top);
            button.Size = new Size(240, 30);
            button.Click += click;
            Controls.Add(button);
        }

        /// <summary>
        /// Each label is 130 pixels wide, and its input starts right after it in the same column.
        /// </summary>
        private void AddRow(string label, Control input, int left, int top)
        {
            Controls.Add(new MetroLabel { Text = label, Location = new Point(left, top + 3), Size = new Size(130, 25) });
            input.Location = new Point(left + 130, top);
            input.Size = new Size(240, 28);
            Controls.Add(input);
        }
    }
}
