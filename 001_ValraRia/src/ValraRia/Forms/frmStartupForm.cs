using MetroFramework.Forms;

namespace ValraRia
{
    /// <summary>
    /// The installer's start window (install / upgrade / uninstall / edit an installed profile). Only its name is known here:
    /// frmValraRia closes it when it closes.
    /// </summary>
    public partial class frmStartupForm : MetroForm
    {
    }
}
