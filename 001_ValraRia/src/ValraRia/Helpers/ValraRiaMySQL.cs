/*
 * Drives the MySQL side of the installer: listing databases, validating form input, running SQL
 * script folders to create, upgrade or remove databases, recording the installed version and
 * pointing the web site's connection string at the new database. Each method works through a
 * MySQLDataAccess instance supplied by the caller, with script locations resolved by the shared
 * Common object. Scripts within a folder run in case-insensitive ordinal filename order. A failing
 * script stops create and upgrade runs, while uninstall runs every script. Errors from the script
 * runners are logged, shown through the notifier and reported as false instead of thrown.
 */
using ValraRia.Model;
using ValraRia.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Item = ValraRia.Model.Item;

namespace ValraRia.Helpers
{
    public class ValraRiaMySQL
    {
        private readonly Common _common;
        private readonly IUserNotifier _notifier;
        public ValraRiaMySQL(Common common, IUserNotifier notifier)
        {
            _common = common;
            _notifier = notifier;
        }

        //Get Database Name From MySQL Database
        public List<Item> GetAllMySQLDatabaseName(DataAccess.MySQLDataAccess mysqlDa, ValraRiaMySQLModel mySQLModel)
        {
            var connSetting = Helper.GetMySQLConnectionString(mySQLModel.txtMySQLHostName, mySQLModel.txtMySQLPort, "sys", mySQLModel.txtMySQLUserName, mySQLModel.txtMySQLPass) + ";Connection Timeout=10";
            // Names come from the first column of the returned table and serve as both Name and
            // Value, sorted by name; a null or empty table yields an empty list rather than null.
            var dt = mysqlDa.GetDatabaseList();
            return dt != null && dt.Rows.Count > 0
                       ? dt.AsEnumerable().Select(r => new Item { Name = r[0].ToString(), Value = r[0].ToString() }).OrderBy(r => r.Name).ToList()
                       : new List<Item>();
        }

        //Execute MySQL script to upgrade
        public bool ExecuteMySqlScriptsToUpgrade(List<string> list, DataAccess.MySQLDataAccess mysqlDa)
        {
            try
            {
                var res = true;

                #region Get the build number from MySQL DB
                // The upgrade runs only when a positive build number is read; zero, which covers a
                // missing or unparsable value, skips all scripts and returns true.
                var buildNumber = GetInstalledVersionBuildNumber(mysqlDa);

                #endregion

                if (buildNumber > 0)
                {
                    // For build 105, the procedure definer update runs before any upgrade scripts.
                    if (buildNumber == 105)
                    {
                        mysqlDa.UpdateProcedureDefiner();
                    }

                    foreach (var folderName in list)
                    {
                        // Only folders newer than the installed build are applied, in the order of
                        // the caller's list, with each subfolder's .sql files run by filename.
                        // Ordinal ignore-case sorting puts "10_a.sql" before "2_b.sql", so file
                        // names need zero padding to run in numeric order.
                        if (_common.IsNewerThanCurrentVersion(folderName, buildNumber))
                        {
                            var scriptFolder = _common.MakeValidUpgradeScriptFolderPath(Constants.DBSystemName.MySQL);
                            // When this check fails, the folder is skipped; otherwise only the
                            // .sql files inside its subfolders are run.
                            if (_common.IsContainFolder(Path.Combine(scriptFolder, folderName)))
                            {
                                var subFolderNames = _common.GetAllSubFoldersInParentFolder(Path.Combine(scriptFolder, folderName));

                                foreach (var subFolderName in subFolderNames)
                                {
                                    //Execute MySQL script file one by one
                                    string[] scriptsPath = Directory.GetFiles(Path.Combine(scriptFolder, folderName, subFolderName), "*.sql").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                                    foreach (string path in scriptsPath)
                                    {
                                        //Read script
                                        var script = File.ReadAllText(path);
                                        res = mysqlDa.RunScriptFile(script);
                                        if (!res) return false;
                                    }
                                }
                            }

                        }
                    }
                }

                // Also true when the list is empty or no folder qualifies.
                return res;
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log(ex.Message,LogType.Error, ex.StackTrace), addMoreDetail: false);
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
        }

        //Execute MySQL script
        public bool ExecuteMySQLScriptsToCreateDB(DataAccess.MySQLDataAccess mysqlDa, List<string> list, ValraRiaMySQLModel mySQLModel, string dbName = null)
        {
            try
            {
                // Starts false, so an empty list, or a filter that excludes every folder, reports
                // failure even though nothing ran.
                var res = false;
                foreach (var folderName in list)
                {
                    // Folder filter by dbName: null, empty or any other name runs every folder;
                    // "EQQDemo" runs only folders whose name contains EQQDemo, and "EQQuery" only
                    // those containing EQQuery. For example, dbName "EQQuery" skips a folder named
                    // "EQQDemo_Data".
                    if (string.IsNullOrEmpty(dbName) || ((!dbName.Equals("EQQDemo") || folderName.Contains("EQQDemo")) && (!dbName.Equals("EQQuery") || folderName.Contains("EQQuery"))))
                    {
                        var scriptFolder = _common.MakeValidScriptFolderPath(Constants.DBSystemName.MySQL, false);
                        if (_common.IsContainFolder(Path.Combine(scriptFolder, folderName)))
                        {
                            var subFolderNames = _common.GetAllSubFoldersInParentFolder(Path.Combine(scriptFolder, folderName));

                            foreach (var subFolderName in subFolderNames)
                            {
                                //Execute MySQL script file one by one
                                string[] scriptsPath = Directory.GetFiles(Path.Combine(scriptFolder, folderName, subFolderName), "*.sql").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                                foreach (string path in scriptsPath)
                                {
                                    //Read script
                                    var script = File.ReadAllText(path);
                                    res = mysqlDa.RunScriptFile(script);
                                    if (!res) return false;
                                }
                            }
                        }
                        else
                        {
                            //Execute MySQL script file one by one
                            string[] scriptsPath = Directory.GetFiles(Path.Combine(scriptFolder, folderName), "*.sql").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                            foreach (string path in scriptsPath)
                            {
                                //Read script
                                var script = File.ReadAllText(path);
                                // Only this procedure script is formatted, with the host name
                                // filling its {0} placeholder; other files run exactly as read.
                                if (path.EndsWith("2. EQQuery_Procedures.sql"))
                                {
                                    script = string.Format(script, mySQLModel.txtMySQLHostName);
                                }

                                res = mysqlDa.RunScriptFile(script);
                                if (!res) return false;
                            }
                        }
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace), addMoreDetail: false);
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
        }

        //Execute MySQL scripts to uninstall
        public bool ExecuteMySQLScriptsToUninstall(DataAccess.MySQLDataAccess mysqlDa, string path, string hostName)
        {
            try
            {
                var res = true;
                //Execute SQL script file 
                string[] scriptsPath = Directory.GetFiles(path, "*.sql").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
                foreach (string scriptpath in scriptsPath)
                {
                    //Read script
                    var script = File.ReadAllText(scriptpath);
                    // The &= keeps running the remaining scripts after a failure and reports false
                    // if any failed. Every script passes through string.Format with the host name
                    // as {0}, so literal braces in uninstall scripts must be doubled; a lone brace
                    // raises FormatException, which the catch turns into false.
                    res &= mysqlDa.RunScriptFile(string.Format(script, hostName));
                }
                return res;
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace), addMoreDetail: false);
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
        }

        //Change the connection string in web page
        public void ChangeConnectionString(DataAccess.MySQLDataAccess mysqlDa, string webFolder, ValraRiaMySQLModel mySQLModel)
        {
            string providerName = "MySql.Data.MySqlClient";
            string host = mySQLModel.txtMySQLHostName;
            string port = mySQLModel.txtMySQLPort;
            string database = "EQQuery";
            string uid = "EQQLogin";
            string pwd = mySQLModel.txtMySQLEQQLoginPass;

            // Targets the EQQuery database as the EQQLogin user, with the login password from the
            // form rather than the admin credentials the form also holds.
            string connectionString = Helper.GetMySQLConnectionString(host, port, database, uid, pwd);

            // The web folder's setting named MySQLEQQueryEntities is rewritten only when the data
            // access connection check succeeds; otherwise nothing changes and no error is raised.
            // The check tests mysqlDa's own connection, not the string built above.
            if (mysqlDa.CheckConnection(passwordIncluded: true))
            {
                _common.SetConnectionString(webFolder, "MySQLEQQueryEntities", connectionString, providerName);

                mysqlDa.CloseConnection();
            }
        }

        public bool ExecuteScript(string path, DataAccess.MySQLDataAccess mysqlDa)
        {
            try
            {
                var res = true;
                // A missing file counts as success and runs nothing; exceptions while reading or
                // running are logged, shown and returned as false.
                if (File.Exists(path))
                {
                    //Read script
                    var script = File.ReadAllText(path);
                    res = mysqlDa.RunScriptFile(script);
                }
                return res;
            }
            catch (Exception ex)
            {
                _notifier.UpdateLogs(new Log(ex.Message, LogType.Error, ex.StackTrace), addMoreDetail: false);
                _notifier.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
        }

        public void SetUpClientData(DataAccess.MySQLDataAccess mysqlDa, ValraRiaMySQLModel mySQLModel)
        {
            var savedSqlObjectsPath = mySQLModel.txtMySQLControlFolder;
            // A control folder of C:\Data gives C:\Data\EQQControl\SavedSQLObjects.
            savedSqlObjectsPath = Path.Combine(savedSqlObjectsPath, "EQQControl", "SavedSQLObjects");

            // The server is passed as host and port joined by a colon, such as "db01:3307", and
            // the database defaults to EQQDemo when none was chosen.
            mysqlDa.SetUpClientData(mySQLModel.txtMySQLHostName + ":" + mySQLModel.txtMySQLPort, !string.IsNullOrEmpty(mySQLModel.cbbMySQLDatabase) ? mySQLModel.cbbMySQLDatabase : "EQQDemo", savedSqlObjectsPath);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows one error message and
        /// returns false. Fields are trimmed only for the blank tests and the password rule; the
        /// confirmation is compared with the untrimmed password.
        /// </summary>
        public bool ValidateMySQLDatabaseInformation(bool isDatabaseStep, ValraRiaMySQLModel mySQLModel)
        {
            if (string.IsNullOrEmpty(mySQLModel.txtMySQLHostName.Trim()))
            {
                _notifier.ShowMessage(Resources.E022_InvalidMySQLHostName, Resources.Title_Common, MessageBoxIcon.Error, true);             
                return false;
            }
            if (string.IsNullOrEmpty(mySQLModel.txtMySQLPort.Trim()))
            {
                _notifier.ShowMessage(Resources.E023_InvalidMySQLPort, Resources.Title_Common, MessageBoxIcon.Error, true);                
                return false;
            }
            if (string.IsNullOrEmpty(mySQLModel.txtMySQLUserName.Trim()))
            {
                _notifier.ShowMessage(Resources.E024_InvalidMySQLUsername, Resources.Title_Common, MessageBoxIcon.Error, true);
                return false;
            }
            if (string.IsNullOrEmpty(mySQLModel.txtMySQLPass.Trim()))
            {
                _notifier.ShowMessage(Resources.E025_InvalidMySQLPass, Resources.Title_Common, MessageBoxIcon.Error, true);                
                return false;
            }
            if (string.IsNullOrEmpty(mySQLModel.txtMySQLEQQLoginPass.Trim()))
            {
                _notifier.ShowMessage(Resources.E014_InvalidEQQLoginPassword, Resources.Title_Common, MessageBoxIcon.Error, true);                
                return false;
            }
            // The password must pass the complexity rule before the confirmation is compared, so a
            // weak password reports the rule message even if the two entries differ.
            if (!string.IsNullOrEmpty(mySQLModel.txtMySQLEQQLoginPass.Trim()))
            {
                if (ValidateEQQLoginPassword(mySQLModel.txtMySQLEQQLoginPass))
                {
                    if (!mySQLModel.txtMySQLEQQLoginConfirmPass.Equals(mySQLModel.txtMySQLEQQLoginPass))
                    {
                        _notifier.ShowMessage(Resources.E015_RePasswordNotMatched, Resources.Title_Common, MessageBoxIcon.Error, true);                        
                        return false;
                    }
                }
                else
                {
                    _notifier.ShowMessage(Resources.E0016_RuleEQQLoginPassword, Resources.Title_Common, MessageBoxIcon.Error, true);
                    return false;
                }
            }
            if (string.IsNullOrEmpty(mySQLModel.txtMySQLControlFolder.Trim()))
            {
                _notifier.ShowMessage(Resources.E013_InvalidEQQControlFolder, Resources.Title_Common, MessageBoxIcon.Error, true);                
                return false;
            }
            // The control folder must already exist; it is not created here.
            var di = new DirectoryInfo(mySQLModel.txtMySQLControlFolder.Trim());
            if (!di.Exists)
            {
                _notifier.ShowMessage(Resources.E013_InvalidEQQControlFolder, Resources.Title_Common, MessageBoxIcon.Error, true);                
                return false;
            }
            // A database name is required only when demo is unchecked.
            if (!mySQLModel.cbDemoChecked)
            {
                if (string.IsNullOrEmpty(mySQLModel.cbbMySQLDatabase))
                {
                    _notifier.ShowMessage(Resources.E012_InvalidDatabaseName, Resources.Title_Common, MessageBoxIcon.Error, true);                    
                    return false;
                }
            }
            
            return true;
        }

        public void UpdateInstalledVersion(DataAccess.MySQLDataAccess mysqlDa, string latestInstalledVersion)
        {
            mysqlDa.UpdateVersion(latestInstalledVersion);
        }
        /// <summary>
        /// Reads InstalledBuildLevel from the first row and splits it on hyphens. "1-2-106" gives
        /// 106 from the third part and "106" gives 106, while two parts such as "1-106", or a
        /// non-numeric value, give 0. A missing column also gives 0.
        /// </summary>
        private int GetInstalledVersionBuildNumber(DataAccess.MySQLDataAccess mysqlDa)
        {
            var buildNumber = 0;
            DataTable dtVersion = null;

            dtVersion = mysqlDa.GetInstalledVersion();

            if (dtVersion.Columns["InstalledBuildLevel"] != null)
            {
                var buildArr = new string[3];
                buildArr = dtVersion.Rows[0]["InstalledBuildLevel"].ToString().Split('-');
                if (buildArr != null)
                {
                    if (buildArr.Length == 3)
                    {
                        int.TryParse(buildArr[2], out buildNumber);
                    }
                    else if (buildArr.Length == 1)
                    {
                        int.TryParse(buildArr[0], out buildNumber);
                    }
                }
            }

            return buildNumber;
        }

        #region Validation EQQLogin password with Password rule
        //Validation EQQLogin password with Password rule
        //Minimum 1 Upper case Alphabets, 1 Lower Case Alphabets, 1 Special Charater or Number and Minimum 8 Characters
        private bool ValidateEQQLoginPassword(string txtPasswordEQQLogin)
        {
            // Trimming comes first, so surrounding spaces do not count toward the eight
            // characters.
            var passText = txtPasswordEQQLogin.Trim();
            var returnValue = false;
            if (!string.IsNullOrEmpty(passText))
            {
                // Lookaheads require a digit or non-word character, a lowercase and an uppercase
                // letter, plus at least eight characters. "Passw0rd" and "Pass word" pass,
                // "password1" fails for lack of an uppercase letter and "Pa1" fails on length.
                Regex pwdRule = new Regex("(((?=.*\\d)|(?=.*\\W))(?=.*[a-z])(?=.*[A-Z])).{8,}");
                returnValue = pwdRule.IsMatch(passText);
            }
            return returnValue;
        }
        #endregion Validation EQQLogin password with Password rule

    }
}
