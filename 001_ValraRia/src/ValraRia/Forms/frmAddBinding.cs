/*
 * Lets the user add a site binding. The shared dialog checks the entered binding, and Apply adds
 * it to the end of the installer form's binding list.
 */
using ValraRia.Model;
using ValraRia.Properties;

namespace ValraRia
{
    /// <summary>
    /// Adds a binding to the installer's binding list.
    /// </summary>
    public class frmAddBinding : frmBindingBase
    {
        public frmAddBinding()
            : base("Add Site Binding", "btnBindingAdd")
        {
            ShowNewBinding();
        }

        /// <summary>
        /// -1 matches no list index, so Save checks the new port against every existing binding.
        /// </summary>
        protected override int EditedIndex => -1;

        protected override string PortInUseMessage => Resources.I021_AddBindingFormInUsedPort;

        protected override void Apply(SiteBinding binding)
        {
            Installer.siteBindings.Add(binding);
        }
    }
}
