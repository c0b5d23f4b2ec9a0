/*
 * Tests installer rules without showing the form: the MySQL page's login password rule, which
 * upgrade folders run against an installed build, and the PostgreSQL page's refusal of a control
 * folder that does not exist. A recording notifier takes the place of dialogs, so each test can
 * assert the exact messages that validation raised.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ValraRia.Helpers;
using ValraRia.Model;
using ValraRia.Properties;
using Xunit;

namespace ValraRia.Tests
{
    public class InstallerRuleTests
    {
        /// <summary>
        /// Keeps each message text instead of showing a box and always answers OK, so validation
        /// that notifies the user can run without a screen.
        /// </summary>
        private class RecordingNotifier : IUserNotifier
        {
            public readonly List<string> Messages = new List<string>();

            /// <summary>
            /// Log entries are dropped, because these tests assert only the messages shown to the
            /// user.
            /// </summary>
            public void UpdateLogs(Log log, bool addMoreDetail = false) { }

            public DialogResult ShowMessage(string text, string caption, MessageBoxIcon icon, bool isMetroUI = false)
            {
                Messages.Add(text);
                return DialogResult.OK;
            }
        }

        /// <summary>
        /// Each rejected password breaks one part of the rule, yet all of them expect the same
        /// single E0016 message; the accepted password must raise no message at all.
        /// </summary>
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

        /// <summary>
        /// These cases set the boundary: a folder for build 106 runs over installed build 105,
        /// while a folder for 105 itself and one for 99 do not.
        /// </summary>
        [Theory]
        [InlineData("2023-1.0ToB106", 105, true)]
        [InlineData("2023-1.0ToB105", 105, false)]
        [InlineData("2022-2.0ToB99", 105, false)]
        public void AnUpgradeFolderRunsOnlyWhenItsBuildIsNewerThanTheInstalledOne(string folder, int installedBuild, bool runs)
        {
            Assert.Equal(runs, new Common(null).IsNewerThanCurrentVersion(folder, installedBuild));
        }

        [Fact]
        public void TheDatabasePageRefusesAnEQQControlFolderThatDoesNotExist()
        {
            var notifier = new RecordingNotifier();
            // The folder name ends in a fresh GUID, so the folder cannot exist, and the single
            // expected message shows that the folder check is the one that fails.
            var page = new ValraRiaPostgreModel
            {
                txtPostgreServer = "127.0.0.1", txtPostgrePort = "5432", txtPostgreUser = "postgres", txtPostgrePassword = "postgres",
                txtPostgreEQQLoginPass = "EqqLogin#2026", txtPostgreEQQLoginConfirmPass = "EqqLogin#2026",
                txtPostgreControlFolder = Path.Combine(Path.GetTempPath(), "no-such-folder-" + System.Guid.NewGuid()), cbDemoChecked = true
            };

            Assert.False(new ValraRiaPostgreSQL(new Common(notifier), notifier).ValidatePostgreSQLDatabaseInformation(true, page));
            Assert.Equal(new[] { Resources.E013_InvalidEQQControlFolder }, notifier.Messages);
        }
    }
}
