// Stand-in for MetroFramework.Forms.MetroForm: a WinForms Form with Metro's header and resize switches.
using System.Windows.Forms;

namespace MetroFramework.Forms
{
    public class MetroForm : Form
    {
        private bool _resizable = true;

        /// <summary>Metro draws the form title inside the client area when the header is shown.</summary>
        public bool DisplayHeader { get; set; } = true;

        public bool Resizable
        {
            get { return _resizable; }
            set
            {
                _resizable = value;
                FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
            }
        }
    }
}
