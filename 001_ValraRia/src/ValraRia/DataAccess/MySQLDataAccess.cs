using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using ValraRia.Helpers;

namespace ValraRia.DataAccess
{
    /// <summary>
    /// Data Access for MySQL / MariaDB
    /// </summary>
    public class MySQLDataAccess
    {
        private readonly MySQLConnector connector;

        public MySQLDataAccess(string connectionString, IWin32Window window)
            : this(connectionString, window, true)
        {
        }

        public MySQLDataAccess(string connectionString, IWin32Window window, bool isMetroUI)
        {
            connector = new MySQLConnector(connectionString, window, isMetroUI);
        }

        /// <summary>
        /// Check the connection; a failure is shown to the user when passwordIncluded (the show-message flag) is true.
        /// </summary>
        public bool CheckConnection(bool passwordIncluded = true)
        {
            return connector.CheckConnection(passwordIncluded);
        }

        public bool CloseConnection()
        {
            return connector.CloseConnectionString();
        }

        public string GetMySQLVersion()
        {
            DataTable dt = connector.ExecuteQuery("SELECT VERSION();");
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : null;
        }

        /// <summary>
        /// Client databases: every schema except the server's own ones and EQQuery
        /// </summary>
        public DataTable GetDatabaseList()
        {
            return connector.ExecuteQuery("SELECT SCHEMA_NAME FROM information_schema.SCHEMATA " +
                "WHERE SCHEMA_NAME NOT IN ('information_schema', 'mysql', 'performance_schema', 'sys', 'EQQuery');");
        }

        public bool IsExistEQQuery()
        {
            return IsExistDatabase("EQQuery");
        }

        public bool IsExistEQQDemo()
        {
            return IsExistDatabase("EQQDemo");
        }

        /// <summary>
        /// Run a script file (DELIMITER blocks allowed)
        /// </summary>
        public bool RunScriptFile(string content)
        {
            return connector.ExecuteScriptFile(content);
        }

        public DataTable GetInstalledVersion()
        {
            return connector.ExecuteQuery("SELECT * FROM EQQuery.tqqcontrol LIMIT 1;");
        }

        public bool UpdateVersion(string version)
        {
            return connector.ExecuteNonQuery("UPDATE EQQuery.tqqcontrol SET InstalledBuildLevel = @version WHERE IsDefault = 1;",
                new List<ParameterModel> { new ParameterModel { Label = "version", Value = version } }) > 0;
        }

        /// <summary>
        /// Create the EQQLogin user with rights on EQQuery and on the client database
        /// </summary>
        public bool CreateUser(string password, string clientDbName)
        {
            string script =
                "DROP USER IF EXISTS 'EQQLogin'@'%';" +
                "CREATE USER 'EQQLogin'@'%' IDENTIFIED BY @password;" +
                "GRANT ALL PRIVILEGES ON `EQQuery`.* TO 'EQQLogin'@'%';" +
                "GRANT ALL PRIVILEGES ON `" + clientDbName.Replace("`", "``") + "`.* TO 'EQQLogin'@'%';" +
                "FLUSH PRIVILEGES;";
            connector.ExecuteNonQuery(script, new List<ParameterModel> { new ParameterModel { Label = "password", Value = password } });
            return true;
        }

        /// <summary>
        /// Register the client database and the saved SQL objects folder in EQQuery
        /// </summary>
        public bool SetUpClientData(string serverName, string databaseName, string savedObjectPath)
        {
            connector.ExecuteNonQuery("CALL EQQuery.pQQSetUpClientData(@servername, @databasename, @savedsqlobjectspath);",
                new List<ParameterModel>
                {
                    new ParameterModel { Label = "servername", Value = serverName },
                    new ParameterModel { Label = "databasename", Value = databaseName },
                    new ParameterModel { Label = "savedsqlobjectspath", Value = savedObjectPath }
                }, showMessage: false);
            return true;
        }

        /// <summary>
        /// Make the installing admin the definer of the EQQuery and EQQDemo routines
        /// </summary>
        public bool UpdateProcedureDefiner()
        {
            return connector.ExecuteNonQuery("UPDATE mysql.proc SET definer = CURRENT_USER() WHERE db IN ('EQQuery', 'EQQDemo');") >= 0;
        }

        private bool IsExistDatabase(string name)
        {
            DataTable dt = connector.ExecuteQuery("SELECT SCHEMA_NAME FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name;",
                new List<ParameterModel> { new ParameterModel { Label = "name", Value = name } });
            return dt != null && dt.Rows.Count > 0;
        }
    }
}
