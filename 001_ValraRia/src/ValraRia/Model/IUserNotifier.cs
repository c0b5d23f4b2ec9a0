using System.Windows.Forms;

namespace ValraRia.Model
{
    /// <summary>
    /// Where the installer helpers report progress and messages (the installer form).
    /// </summary>
    public interface IUserNotifier
    {
        void UpdateLogs(Log log, bool addMoreDetail = false);

        DialogResult ShowMessage(string text, string caption, MessageBoxIcon icon, bool isMetroUI = false);
    }
}
