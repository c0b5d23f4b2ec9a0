using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ValraRia.Helpers;
using ValraRia.Model;
using ValraRia.Properties;
using Xunit;

namespace ValraRia.Tests
{
    public class PasswordRuleTests
    {
        private class RecordingNotifier : IUserNotifier
        {
            public readonly List<string> Messages = new List<string>();

            public void UpdateLogs(Log log, bool addMoreDetail = false) { }

            public DialogResult ShowMessage(string text, string caption, MessageBoxIcon icon, bool isMetroUI = false)
            {
                Messages.Add(text);
                return DialogResult.OK;
            }
        }

        [Theory]
        [InlineData("eqqlogin#2026", false)] // no upper case letter
        [InlineData("EqqLogin", false)]      // neither digit nor special character
        [InlineData("Eq#2026", false)]       // shorter than 8
        [InlineData("EqqLogin#2026", true)]
        public void DatabasePageEnforcesTheEQQLoginPasswordRule(string password, bool accepted)
        {
            var notifier = new RecordingNotifier();
            var mySql = new ValraRiaMySQL(new Common(notifier), notifier);
            var page = new ValraRiaMySQLModel
            {
                txtMySQLHostName = "127.0.0.1",
                txtMySQLPort = "3306",
                txtMySQLUserName = "root",
                txtMySQLPass = "root",
                txtMySQLEQQLoginPass = password,
                txtMySQLEQQLoginConfirmPass = password,
                txtMySQLControlFolder = Path.GetTempPath(),
                cbDemoChecked = true
            };

            Assert.Equal(accepted, mySql.ValidateMySQLDatabaseInformation(true, page));
            Assert.Equal(accepted ? new string[0] : new[] { Resources.E0016_RuleEQQLoginPassword }, notifier.Messages);
        }
    }
}
