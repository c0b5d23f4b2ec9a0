// Stand-in for MetroFramework.Drawing.Html.HtmlPanel: the installer only uses it as a container panel.
using System.Windows.Forms;

namespace MetroFramework.Drawing.Html
{
    public class HtmlPanel : Panel
    {
    }
}
