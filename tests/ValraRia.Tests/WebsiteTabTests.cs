/*
 * Drives the installer's website tab on an STA thread. The tests add, edit and remove bindings
 * through the real dialogs, refuse duplicate ports and bad edit indexes, require an https binding
 * before SSL settings, and ask before deploying a port that another site uses. MessageBoxAnswerer
 * answers and records the boxes, and the grid's bound SiteBinding rows are compared with
 * form.siteBindings, the list that deployment reads.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ValraRia.Helpers;
using ValraRia.Model;
using ValraRia.Properties;
using Xunit;
using static ValraRia.Tests.InstallerUser;

namespace ValraRia.Tests
{
    /// <summary>
    /// Classes that share this collection name are run by xunit one after another, never side by
    /// side.
    /// </summary>
    [Collection("Installer databases")]
    public class WebsiteTabTests
    {
        /// <summary>
        /// The binding dialog the installer opened: type the port and press OK.
        /// </summary>
        private static void EnterPortInBindingDialog(int port)
        {
            // This runs after the add or edit handler has returned, so it finds the dialog by type
            // among the open forms; Single fails if none or more than one is open.
            Form dialog = Application.OpenForms.OfType<frmBindingBase>().Single();
            // txtPort is a non-public instance field, so it is read through reflection on
            // frmBindingBase.
            var txtPort = (TextBox)typeof(frmBindingBase).GetField("txtPort", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
            txtPort.Text = port.ToString();
            dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
            // Pending messages are pumped once, before the caller reads the grid.
            Application.DoEvents();
        }

        /// <summary>
        /// Ports are read from each row's data-bound SiteBinding, not from cell text, so the result
        /// matches the list the grid is bound to.
        /// </summary>
        private static int[] GridPorts(frmValraRia form) =>
            Find<DataGridView>(form, "gridBinding").Rows.Cast<DataGridViewRow>().Select(r => ((SiteBinding)r.DataBoundItem).BindingPort).ToArray();

        [Fact]
        public void BindingsAreAddedAndEditedThroughTheBindingDialogs()
        {
            RunOnSta(() =>
            {
                using (var form = new frmValraRia())
                {
                    form.Show();
                    // Handlers are called by name through reflection, with a null sender and empty
                    // event args, just as a button click would call them.
                    CallHandler(form, "btnBindingAdd_Click");
                    EnterPortInBindingDialog(5081);
                    Assert.Equal(new[] { 5081 }, GridPorts(form));

                    // Edit acts on the selected row, so row 0 is selected first; when the port
                    // changes from 5081 to 5082 and there is still one row, the binding was edited
                    // in place, not added.
                    Find<DataGridView>(form, "gridBinding").Rows[0].Selected = true;
                    CallHandler(form, "btnBindingEdit_Click");
                    EnterPortInBindingDialog(5082);
                    Assert.Equal(new[] { 5082 }, GridPorts(form));
                    Assert.True(form.Enabled);
                }
            });
        }

        [Fact]
        public void ARemovedBindingLeavesTheListTheDeploymentReads()
        {
            RunOnSta(() =>
            {
                // Yes answers the removal question, and the message assertion shows it was the
                // only box shown.
                using (var answers = new MessageBoxAnswerer(DialogResult.Yes))
                using (var form = new frmValraRia())
                {
                    form.Show();
                    CallHandler(form, "btnBindingAdd_Click");
                    EnterPortInBindingDialog(5081);
                    CallHandler(form, "btnBindingAdd_Click");
                    EnterPortInBindingDialog(5082);

                    // This removes the second binding (5082). The test then checks both the grid
                    // and siteBindings, so a removal that only changed the display would fail.
                    Find<DataGridView>(form, "gridBinding").Rows[1].Selected = true;
                    CallHandler(form, "btnBindingRemove_Click");

                    Assert.Equal(new[] { Resources.I031_EQQFormUninstallRemoveBinding }, answers.Messages);
                    Assert.Equal(new[] { 5081 }, GridPorts(form));
                    Assert.Equal(new[] { 5081 }, form.siteBindings.Select(b => b.BindingPort).ToArray());
                }
            });
        }

        [Fact]
        public void APortAlreadyInTheBindingListIsRefused()
        {
            RunOnSta(() =>
            {
                using (var answers = new MessageBoxAnswerer())
                using (var form = new frmValraRia())
                {
                    form.Show();
                    // Port 5081 is put straight into the list and the grid is reloaded, and then
                    // the same port is entered through the add dialog; the refusal names that port
                    // and the grid keeps one row.
                    form.siteBindings.Add(new SiteBinding { BindingType = "http", BindingIPAddress = "*", BindingPort = 5081 });
                    form.LoadBindingList();
                    CallHandler(form, "btnBindingAdd_Click");
                    EnterPortInBindingDialog(5081);

                    Assert.Equal(new[] { string.Format(Resources.I021_AddBindingFormInUsedPort, 5081) }, answers.Messages);
                    Assert.Equal(new[] { 5081 }, GridPorts(form));
                    // Single shows that the dialog is still open after the refusal, so it is
                    // closed here before the form is disposed.
                    Application.OpenForms.OfType<frmBindingBase>().Single().Close();
                }
            });
        }

        [Fact]
        public void EditingABindingThatIsNotInTheListIsRefused()
        {
            RunOnSta(() =>
            {
                using (var answers = new MessageBoxAnswerer())
                using (var form = new frmValraRia())
                {
                    form.Show();
                    // Index 3 points past an empty binding list. Messages are pumped twice before
                    // the asserts, and by then the wrong-index message must have been shown and
                    // the edit form closed.
                    new frmEditBinding(3) { Owner = form }.Show();
                    Application.DoEvents();
                    Application.DoEvents();

                    Assert.Equal(new[] { Resources.I024_EditBindingFormWrongIndexOfList }, answers.Messages);
                    Assert.Empty(Application.OpenForms.OfType<frmEditBinding>());
                }
            });
        }

        [Fact]
        public void SslSettingsNeedAnHttpsBindingAndAreKeptForTheDeployment()
        {
            RunOnSta(() =>
            {
                using (var answers = new MessageBoxAnswerer())
                using (var form = new frmValraRia())
                {
                    form.Show();
                    // With no https binding the SSL button shows only I038. The https binding on
                    // 5443 is then added to siteBindings without reloading the grid, and that is
                    // enough for the dialog to open.
                    CallHandler(form, "btnSSLSetting_Click");
                    Assert.Equal(new[] { Resources.I038_SSLSettingError }, answers.Messages);

                    form.siteBindings.Add(new SiteBinding { BindingType = "https", BindingIPAddress = "*", BindingPort = 5443 });
                    CallHandler(form, "btnSSLSetting_Click");
                    Form dialog = Application.OpenForms.OfType<frmSSLSettings>().Single();
                    dialog.Controls.OfType<CheckBox>().Single(c => c.Text == "Require SSL").Checked = true;
                    dialog.Controls.OfType<RadioButton>().Single(r => r.Text == "Accept").Checked = true;
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();

                    // Require SSL together with Accept ends up as SslNegotiateCert in
                    // ClientSSLFlag, and both values are still on the form after the dialog
                    // closes.
                    Assert.True(form.SSLRequire);
                    Assert.Equal("SslNegotiateCert", form.ClientSSLFlag);
                }
            });
        }

        [Theory]
        [InlineData(DialogResult.No, false)]
        [InlineData(DialogResult.Yes, true)]
        public void APortThatAnotherSiteUsesIsDeployedOnlyWhenTheUserAgrees(DialogResult answer, bool accepted)
        {
            RunOnSta(() =>
            {
                // The answer given decides the result. Either way exactly one warning is shown,
                // naming the clashing binding as "*:80:": address, port and an empty host name.
                using (var answers = new MessageBoxAnswerer(answer))
                {
                    // the IIS stand-in's "Default Web Site" is bound to *:80
                    var bindings = new System.ComponentModel.BindingList<SiteBinding> { new SiteBinding { BindingType = "http", BindingIPAddress = "*", BindingPort = 80 } };

                    Assert.Equal(accepted, new Common(null).ValidateWebsiteInformation(SiteName, WebFolder, bindings.Count, bindings));
                    Assert.Equal(new[] { string.Format(Resources.I027_EQQFormUsingInUsedPort, "*:80:") }, answers.Messages);
                }
            });
        }
    }
}
