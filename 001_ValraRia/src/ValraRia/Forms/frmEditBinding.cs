/*
 * Loads the binding at the given index of the installer form's list into the shared dialog and, on
 * OK, replaces that entry. A bad index or a failure while showing the binding brings up an error,
 * then closes the form.
 */
using System;
using System.Windows.Forms;
using ValraRia.Model;
using ValraRia.Properties;

namespace ValraRia
{
    /// <summary>
    /// Changes the binding selected in the installer's binding list.
    /// </summary>
    public class frmEditBinding : frmBindingBase
    {
        private readonly int _rowIndex;

        public frmEditBinding(int rowIndex)
            : base("Edit Site Binding", "btnBindingEdit")
        {
            _rowIndex = rowIndex;
        }

        /// <summary>
        /// Save skips this index when looking for duplicate ports, so the binding can keep its own
        /// port.
        /// </summary>
        protected override int EditedIndex => _rowIndex;

        protected override string PortInUseMessage => Resources.I023_EditBindingFormInvalidPort;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // An index outside the list is reported instead of shown, so Apply can't later write
            // to a missing entry.
            if (_rowIndex < 0 || _rowIndex >= Installer.siteBindings.Count)
            {
                Helper.ShowMessage(Resources.I024_EditBindingFormWrongIndexOfList, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                // closing inside Load is ignored by Mono's Windows Forms: close once the form is shown
                BeginInvoke(new Action(Close));
                return;
            }
            try
            {
                // This runs after base.OnLoad, by which time the type list holds its items and the
                // TypeChanged handler is wired.
                ShowBinding(Installer.siteBindings[_rowIndex]);
            }
            catch (Exception)
            {
                Helper.ShowMessage(Resources.I022_EditBindingFormLoadInfoFailed, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, this, true);
                BeginInvoke(new Action(Close));
            }
        }

        protected override void Apply(SiteBinding binding)
        {
            // Replaces the entry in place, so its position in the list stays the same.
            Installer.siteBindings[_rowIndex] = binding;
        }
    }
}
