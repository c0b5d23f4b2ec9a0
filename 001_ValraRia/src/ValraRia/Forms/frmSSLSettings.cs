/*
 * Edits two settings held on the installer form: whether the site requires SSL and how client
 * certificates are handled. OnLoad reads them into one check box and three radio buttons. Save
 * writes them back as a bool and a flag string, then closes; Cancel closes without writing
 * anything.
 */
using System.Drawing;
using System.Windows.Forms;
using MetroFramework.Controls;
using MetroFramework.Forms;

namespace ValraRia
{
    /// <summary>
    /// SSL settings of the site (IIS "SSL Settings"): require SSL and what to do with client certificates.
    /// </summary>
    public class frmSSLSettings : MetroForm
    {
        private readonly MetroCheckBox cbRequireSSL = new MetroCheckBox { Text = "Require SSL", Location = new Point(20, 70), AutoSize = true };
        /// <summary>
        /// Ignore is checked by default.
        /// </summary>
        private readonly MetroRadioButton rbIgnore = new MetroRadioButton { Text = "Ignore", Location = new Point(40, 130), AutoSize = true, Checked = true };
        private readonly MetroRadioButton rbAccept = new MetroRadioButton { Text = "Accept", Location = new Point(40, 155), AutoSize = true };
        private readonly MetroRadioButton rbRequire = new MetroRadioButton { Text = "Require", Location = new Point(40, 180), AutoSize = true };

        public frmSSLSettings()
        {
            Name = "frmSSLSettings";
            Text = "SSL Settings";
            ClientSize = new Size(320, 260);
            Resizable = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            var btnOK = new MetroButton { Text = "OK", Location = new Point(120, 220), Size = new Size(90, 28) };
            var btnCancel = new MetroButton { Text = "Cancel", Location = new Point(220, 220), Size = new Size(90, 28) };
            btnOK.Click += (s, e) => Save();
            btnCancel.Click += (s, e) => Close();
            Controls.AddRange(new Control[]
            {
                cbRequireSSL,
                new MetroLabel { Text = "Client certificates:", Location = new Point(20, 105), AutoSize = true },
                rbIgnore, rbAccept, rbRequire, btnOK, btnCancel
            });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private frmValraRia Installer => Owner as frmValraRia;

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            cbRequireSSL.Checked = Installer.SSLRequire;
            // Flag to radio button: "SslNegotiateCert" selects Accept and "SslRequireCert" selects
            // Require. Any other value, the empty string included, falls through to Ignore.
            rbAccept.Checked = Installer.ClientSSLFlag == "SslNegotiateCert";
            rbRequire.Checked = Installer.ClientSSLFlag == "SslRequireCert";
            // Ignore is worked out from the other two, so it is checked only when neither flag
            // matched.
            rbIgnore.Checked = !rbAccept.Checked && !rbRequire.Checked;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (Installer != null)
            {
                Installer.Enabled = true;
                // Focus goes back to the installer form's button that opened this dialog.
                Installer.SetFocusBack("btnSSLSetting");
            }
        }

        private void Save()
        {
            Installer.SSLRequire = cbRequireSSL.Checked;
            // The reverse mapping writes string.Empty for Ignore, which OnLoad reads back as
            // Ignore.
            Installer.ClientSSLFlag = rbAccept.Checked ? "SslNegotiateCert" : rbRequire.Checked ? "SslRequireCert" : string.Empty;
            Close();
        }
    }
}
