/*
 * Builds the site binding dialog in code and checks what the user enters before passing a finished
 * SiteBinding to the subclass. The constructor fills the type, address and certificate lists and
 * lays out the rows; the subclass then shows either a blank binding or a stored one. On OK, Save
 * checks the port's range, the reserved ports and the ports of the other bindings in the owner's
 * list, then calls Apply, refreshes the owner's binding list and closes. When the owner is the
 * installer form, closing by OK or Cancel re-enables it and gives focus back to the button that
 * opened the dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using MetroFramework.Controls;
using MetroFramework.Forms;
using ValraRia.Model;
using ValraRia.Properties;

namespace ValraRia
{
    /// <summary>
    /// The site binding dialog of the Website tab (type, IP address, port, host name, SSL certificate);
    /// frmAddBinding adds the binding to the installer's list, frmEditBinding changes one.
    /// </summary>
    public abstract class frmBindingBase : MetroForm
    {
        /// <summary>
        /// Default ports that TypeChanged switches between, 5000 for http and 5001 for https.
        /// </summary>
        private const int HttpPort = 5000;
        private const int HttpsPort = 5001;
        /// <summary>
        /// Save rejects these on top of the 1024–65535 range. Of them, only 8080, 4430 and 3389
        /// fall inside that range; 80 and 443 are already below it.
        /// </summary>
        private static readonly int[] ReservedPorts = { 80, 443, 8080, 4430, 3389 };

        protected readonly MetroComboBox cboType = new MetroComboBox();
        protected readonly MetroComboBox cboIPAddress = new MetroComboBox();
        protected readonly MetroTextBox txtPort = new MetroTextBox();
        protected readonly MetroTextBox txtHostName = new MetroTextBox();
        protected readonly MetroComboBox cboCertificate = new MetroComboBox();
        /// <summary>
        /// Name of the installer form's button that gets focus back in OnFormClosed.
        /// </summary>
        private readonly string _ownerButtonId;

        protected frmBindingBase(string title, string ownerButtonId)
        {
            _ownerButtonId = ownerButtonId;
            Text = title;
            Name = GetType().Name;
            ClientSize = new Size(420, 300);
            Resizable = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;

            cboType.Items.AddRange(new object[] { "http", "https" });
            // "*" is always the first item, so ShowNewBinding's index 0 selects it for a new
            // binding.
            cboIPAddress.Items.Add("*");
            try
            {
                cboIPAddress.Items.AddRange(Helper.GetLocalIPAddress().ToArray());
            }
            catch (Exception)
            {
                // no name resolution for this machine: all unassigned addresses only
            }
            // LoadCertificates returns an empty list if the store can't be read, so the
            // certificate box may be empty.
            cboCertificate.Items.AddRange(LoadCertificates().ToArray());

            AddRow("Type:", cboType, 70);
            AddRow("IP address:", cboIPAddress, 110);
            AddRow("Port:", txtPort, 150);
            AddRow("Host name:", txtHostName, 190);
            AddRow("SSL certificate:", cboCertificate, 230);

            var btnOK = new MetroButton { Text = "OK", Location = new Point(220, 265), Size = new Size(90, 28) };
            var btnCancel = new MetroButton { Text = "Cancel", Location = new Point(320, 265), Size = new Size(90, 28), DialogResult = DialogResult.Cancel };
            // Save closes the form only when every check passes; on an error it shows a message
            // and leaves the dialog open.
            btnOK.Click += (s, e) => Save();
            btnCancel.Click += (s, e) => Close();
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            // This is wired last, so the derived constructor's ShowNewBinding (SelectedIndex 0,
            // "http") fires TypeChanged: the empty port becomes "5000" and the certificate box is
            // disabled.
            cboType.SelectedIndexChanged += (s, e) => TypeChanged();
        }

        /// <summary>
        /// Null when the dialog's owner is not the installer form.
        /// </summary>
        protected frmValraRia Installer => Owner as frmValraRia;

        /// <summary>
        /// Index of the binding being edited in the installer's list; -1 for a new binding.
        /// </summary>
        protected abstract int EditedIndex { get; }

        protected abstract string PortInUseMessage { get; }

        protected abstract void Apply(SiteBinding binding);

        /// <summary>
        /// The type is set before the port, so TypeChanged's default port is overwritten by the
        /// stored one. For example, an https binding on 8443 briefly gets 5001 and then shows 8443.
        /// </summary>
        protected void ShowBinding(SiteBinding binding)
        {
            cboType.SelectedItem = binding.BindingType;
            cboIPAddress.SelectedItem = binding.BindingIPAddress;
            txtPort.Text = binding.BindingPort.ToString();
            txtHostName.Text = binding.BindingHostName;
            // The certificates in the list are new objects read from the store, so the match is by
            // thumbprint. A stored null certificate, or one no longer in the store, leaves nothing
            // selected.
            cboCertificate.SelectedItem = cboCertificate.Items.Cast<Certificate>()
                .FirstOrDefault(c => binding.BindingSSLCertificate != null && c.Value.Thumbprint == binding.BindingSSLCertificate.Value.Thumbprint);
        }

        protected void ShowNewBinding()
        {
            cboType.SelectedIndex = 0;
            cboIPAddress.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs for both OK and Cancel.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (Installer != null)
            {
                Installer.Enabled = true;
                Installer.SetFocusBack(_ownerButtonId);
            }
        }

        private void TypeChanged()
        {
            bool https = (string)cboType.SelectedItem == "https";
            cboCertificate.Enabled = https;
            // Only an empty or default port is replaced, so a custom port survives a type switch.
            // For example, 5000 becomes 5001 when https is chosen, but 8443 stays.
            if (string.IsNullOrEmpty(txtPort.Text) || txtPort.Text == HttpPort.ToString() || txtPort.Text == HttpsPort.ToString())
            {
                txtPort.Text = (https ? HttpsPort : HttpPort).ToString();
            }
        }

        private void Save()
        {
            // Fails on text that isn't a number, on ports below 1024 or above 65535, and on the
            // reserved ports. For example, "1023", "80" and "8080" all fail, while "5001" passes.
            if (!int.TryParse(txtPort.Text.Trim(), out int port) || port < 1024 || port > 65535 || ReservedPorts.Contains(port))
            {
                Helper.ShowMessage(Resources.E009_InvalidPort, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                return;
            }
            var bindings = Installer.siteBindings;
            // The index from Where skips the binding being edited. Editing entry 2 while keeping
            // its own port 5001 is therefore not a clash, but using a port held by entry 0 is.
            if (bindings.Where((b, i) => i != EditedIndex && b.BindingPort == port).Any())
            {
                Helper.ShowMessage(string.Format(PortInUseMessage, port), Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                return;
            }
            bool https = (string)cboType.SelectedItem == "https";
            Apply(new SiteBinding
            {
                BindingType = (string)cboType.SelectedItem,
                BindingIPAddress = (string)cboIPAddress.SelectedItem,
                BindingPort = port,
                BindingHostName = txtHostName.Text.Trim(),
                BindingSSLCertificate = https ? cboCertificate.SelectedItem as Certificate : null
            });
            // The owner's list is redrawn before Close, and Close runs OnFormClosed.
            Installer.LoadBindingList();
            Close();
        }

        private void AddRow(string label, Control input, int top)
        {
            Controls.Add(new MetroLabel { Text = label, Location = new Point(20, top + 3), AutoSize = true });
            input.Location = new Point(150, top);
            input.Size = new Size(250, 28);
            Controls.Add(input);
        }

        /// <summary>
        /// Certificates of the machine's personal store, named as IIS shows them.
        /// </summary>
        private static List<Certificate> LoadCertificates()
        {
            // The local machine's personal store. The finally block closes it whether the read
            // succeeds or throws.
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().Select(c => new Certificate
                {
                    Name = string.IsNullOrEmpty(c.FriendlyName) ? (c.IssuerName.Name.IndexOf("CN=") == 0 ? c.IssuerName.Name.Substring(3) : c.IssuerName.Name) : c.FriendlyName,
                    Value = c
                }).ToList();
            }
            catch (Exception)
            {
                // Any failure to open or read the store gives an empty certificate list instead of
                // an exception.
                return new List<Certificate>();
            }
            finally
            {
                store.Close();
            }
        }
    }
}
