/*
 * Runs installation and maintenance tasks against SQL Server: listing databases, checking for the
 * EQQuery and EQQDemo databases, running scripts, calling setup, restore, certificate, login and
 * drop procedures, and reading or writing the installed version. Each method builds a SqlCommand
 * with its type and parameters and hands it, with the query text or procedure name, to one
 * SQLServerConnector. The connector sets the command's connection and text, reopens the
 * connection, runs the command and closes it again. Reads return a DataTable filled by the
 * connector; writes return the connector's boolean, which is false when the open fails or a
 * SqlException occurs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

namespace ValraRia.DataAccess
{
    public class SQLServerDataAccess
    {
        /// <summary>
        /// This connector holds no connection, and both constructors replace it, so it is never
        /// used to run a command.
        /// </summary>
        private SQLServerConnector connector = new SQLServerConnector();
        public SQLServerDataAccess(string connectionString)
        {
            this.connector = new SQLServerConnector(connectionString);
        }
        public SQLServerDataAccess(string connectionString, IWin32Window window, bool isMetroUI)
        {
            this.connector = new SQLServerConnector(connectionString, window, isMetroUI);
        }

        /// <summary>
        /// The connector opens the connection and leaves it open on success; on failure it shows a
        /// message unless showMessage is false.
        /// </summary>
        public bool CheckConnection(bool showMessage = true)
        {
            return this.connector.CheckConnectionString(showMessage);
        }

        /// <summary>
        /// Opens and then closes the connection; a failure to open shows a message and returns
        /// false.
        /// </summary>
        public bool CloseConnection()
        {
            return this.connector.CloseConnectionString();
        }

        public DataTable GetDatabaseList()
        {
            DataTable resultData = new DataTable();
            SqlCommand sqlCommand = new SqlCommand();
            // dbid greater than 4 skips the system databases master, tempdb, model and msdb. Names
            // starting with ReportServer and the EQQuery database are also excluded.
            string query = "SELECT [name] FROM master.dbo.sysdatabases WHERE dbid > 4 and [name] not like 'ReportServer%' and [name]<>'EQQuery'";
            // The connector assigns resultData only after a successful load, and its boolean is
            // not checked, so on failure the empty table created above is returned.
            this.connector.ExecuteReader(ref resultData, query, sqlCommand);
            return resultData;
        }

        /// <summary>
        /// Execute sql script file command
        /// </summary>
        /// <param name="script">Content of sql file</param>
        /// <returns>True if successful otherwise will return false</returns>
        public bool ExecuteScriptFile(string script, bool showMessage = true)
        {
            // The connector splits the script at lines holding GO and runs each non-empty batch as
            // its own command, because GO is a client-side batch separator, not T-SQL. With
            // showMessage false, a SqlException is rethrown.
            return this.connector.ExecuteNonQueryWithGoCommand(script, showMessage);
        }



        /// <summary>
        /// Setup EQuery environment
        /// </summary>
        /// <returns>True if setup completed, othewise return false</returns>
        public bool SetUpEqqEnvironment(Dictionary<string, string> parameters)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;

            foreach (var parameter in parameters)
            {
                // Each dictionary key is used verbatim as a parameter name and each value is sent
                // as VarChar, so the keys have to match the procedure's parameter names.
                sqlCommand.Parameters.Add(parameter.Key, SqlDbType.VarChar).Value = parameter.Value;
            }
            // The three-part name runs the procedure in EQQuery whatever the connection's default
            // database is. Errors are shown as messages because showMessage keeps its default of
            // true.
            return this.connector.ExecuteNonQuery("EQQuery.dbo.pQQEstablishEQQEnvironment", sqlCommand);
        }

        /// <summary>
        /// Set up EQQ environment after dropping Certificate
        /// </summary>
        /// <param name="certPath">Certificate path</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool SetUpEqqEnvironmentAfterDropCertificate(string certPath)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            // The certificate path is sent as VarChar here but as NVarChar in
            // CreateUserAndCertOnClientDb.
            sqlCommand.Parameters.Add("@certificatePath", SqlDbType.VarChar).Value = certPath;
            return this.connector.ExecuteNonQuery("EQQuery.dbo.pQQEstablishEQQEnvironmentAfterDropCertificate", sqlCommand);
        }

        /// <summary>
        /// Restore backup file
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="dbName">Database name</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool RestoreBackupFile(string path, string dbName)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@path", SqlDbType.VarChar).Value = path;
            sqlCommand.Parameters.Add("@dbName", SqlDbType.NVarChar).Value = dbName;
            // The unqualified procedure name resolves in the connection's default database, unlike
            // the EQQuery.dbo names used elsewhere.
            return this.connector.ExecuteNonQuery("pQQRestoreBackUpFile", sqlCommand);
        }

        /// <summary>
        /// Create certificate and user on database
        /// </summary>
        /// <param name="certPath">Certificate path</param>
        /// <param name="clientDbName">Cilent database name</param>
        /// <returns>True if successful otherwise false</returns>
        public bool CreateUserAndCertOnClientDb(string certPath, string clientDbName)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@CertificatePath", SqlDbType.NVarChar).Value = certPath;
            sqlCommand.Parameters.Add("@TargetDatabaseName", SqlDbType.NVarChar).Value = clientDbName;
            return this.connector.ExecuteNonQuery("EQQuery.dbo.pQQCreateCertificateAndUserOnClientDbSeparately", sqlCommand);
        }

        /// <summary>
        /// Alter EQQLogin password
        /// </summary>
        /// <param name="password">Password</param>
        /// <returns>True if successful otherwise false</returns>
        public bool AlterEQQLoginPass(string password)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@password", SqlDbType.VarChar).Value = password;
            return this.connector.ExecuteNonQuery("pQQAlterEQQLoginPassword", sqlCommand);
        }

        /// <summary>
        /// Update tQQControl
        /// </summary>
        /// <param name="serverName">Server Name</param>
        /// <param name="savedObjectPath">Saved object path</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool UpdatetQQControl(string serverName, string savedObjectPath, string schema = "dbo")
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@ServerName", SqlDbType.NVarChar).Value = serverName;
            // Schema falls back to dbo when the caller omits it.
            sqlCommand.Parameters.Add("@SchemaName", SqlDbType.NVarChar).Value = schema;
            sqlCommand.Parameters.Add("@SavedSQLObjectsPath", SqlDbType.VarChar).Value = savedObjectPath;
            return this.connector.ExecuteNonQuery("EQQuery.dbo.pQQUpdatetQQControl", sqlCommand);
        }

        /// <summary>
        /// Update user
        /// </summary>
        /// <param name="serverName">Server Name</param>
        /// <param name="database">Database Name</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool UpdateUser(string serverName, string database)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.Parameters.Add("@ServerName", SqlDbType.NVarChar).Value = serverName;
            if (String.IsNullOrEmpty(database))
            {
                // A null or empty database name is sent as SQL NULL rather than as an empty
                // string.
                sqlCommand.Parameters.Add("@DatabaseName", SqlDbType.NVarChar).Value = DBNull.Value;
            }
            else
            {
                sqlCommand.Parameters.Add("@DatabaseName", SqlDbType.NVarChar).Value = database;
            }

            return this.connector.ExecuteNonQuery("EQQuery.dbo.pQQUpdateUser", sqlCommand);
        }

        /// <summary>
        /// Check if exist EQQuery
        /// </summary>
        public bool IsExistEQQuery()
        {
            DataTable resultData = new DataTable();
            SqlCommand sqlCommand = new SqlCommand();
            string query = "SELECT name from sys.databases where name='EQQuery'";
            this.connector.ExecuteReader(ref resultData, query, sqlCommand);
            // Zero rows means the database does not exist. A failed query also leaves the table
            // empty, so false covers both cases.
            if (resultData.Rows.Count <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if exist EQQDemo
        /// </summary>
        public bool IsExistEQQDemo()
        {
            DataTable resultData = new DataTable();
            SqlCommand sqlCommand = new SqlCommand();
            string query = "SELECT name from sys.databases where name='EQQDemo'";
            this.connector.ExecuteReader(ref resultData, query, sqlCommand);
            if (resultData.Rows.Count <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Update system version
        /// </summary>
        /// <param name="version">System version</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool UpdateVersion(string version)
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.Parameters.Add("@version", SqlDbType.VarChar).Value = version;
            // There is no WHERE clause, so every row of tQQControl gets the new
            // InstalledBuildLevel.
            return this.connector.ExecuteNonQuery("UPDATE EQQuery.dbo.tQQControl SET InstalledBuildLevel=@version", sqlCommand);
        }

        /// <summary>
        /// Get installed version
        /// </summary>
        /// <returns>DataTable</returns>
        public DataTable GetInstalledVersion()
        {
            DataTable resultData = new DataTable();
            SqlCommand sqlCommand = new SqlCommand();
            // TOP 1 without ORDER BY returns one row with all columns, and which row is not
            // defined when the table holds several.
            string query = "SELECT TOP 1* FROM EQQuery.dbo.tQQControl";
            this.connector.ExecuteReader(ref resultData, query, sqlCommand);
            return resultData;
        }

        /// <summary>
        /// Update EQQ login Password
        /// </summary>
        /// <param name="password">Password value</param>
        /// <returns></returns>
        public bool UpdateEqqLoginPassword(String password)
        {
            try
            {
                SqlCommand sqlCommand = new SqlCommand();
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Parameters.Add("@Password", SqlDbType.NVarChar).Value = password;
                // Runs as one text batch. If the EQQLogin login exists, the password is built into
                // a dynamic ALTER LOGIN, and REPLACE doubles each single quote; for example, a'b
                // becomes the literal 'a''b' and does not end the string early. The EQQUser user
                // is then remapped to the login when EQQuery exists. Otherwise
                // pQQAlterEQQLoginPassword is called inside TRY/CATCH, whose empty CATCH discards
                // its errors.
                return this.connector.ExecuteNonQuery("IF EXISTS ( SELECT * FROM sys.server_principals WHERE NAME = 'EQQLogin' ) BEGIN Declare @sql nvarchar (500) SET @sql = 'USE master  ALTER LOGIN EQQLogin WITH PASSWORD = ''' + REPLACE(@Password, '''', '''''') + ''';' EXEC (@sql) IF EXISTS (SELECT name FROM master.sys.databases WHERE name = N'EQQuery') BEGIN SET @sql = 'USE EQQuery ALTER USER EQQUser WITH LOGIN = EQQLogin' EXEC (@sql) END END ELSE BEGIN TRY EXEC [pQQAlterEQQLoginPassword]  @Password END TRY BEGIN CATCH END CATCH", sqlCommand);
            }
            catch (Exception)
            {
                // The connector handles SqlException itself; this catch turns any other exception
                // into false.
                return false;
            }
        }

        public bool DropUserAndCertOnClientDb()
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            // Called without parameters; the unqualified name resolves in the connection's default
            // database.
            return this.connector.ExecuteNonQuery("pQQDropCertificate", sqlCommand);
        }

        public bool DropDatabaseAndEQQLoginUser()
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.StoredProcedure;
            // Also parameterless and unqualified, so it depends on the connection's default
            // database.
            return this.connector.ExecuteNonQuery("pQQDropDatabaseAndEQQLogin", sqlCommand);
        }

        public bool DropEQQueryDatabase()
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            // SINGLE_USER WITH ROLLBACK IMMEDIATE disconnects other sessions and rolls back their
            // open transactions, so DROP DATABASE is not blocked by existing connections. Nothing
            // runs when EQQuery does not exist.
            return this.connector.ExecuteNonQuery(@"IF EXISTS (
			                                        SELECT *
			                                        FROM sys.databases
			                                        WHERE NAME = 'EQQuery'
			                                        )
	                                                    BEGIN
		                                                    ALTER DATABASE EQQuery

		                                                    SET SINGLE_USER
		                                                    WITH ROLLBACK IMMEDIATE;
		                                                    DROP DATABASE EQQuery
	                                                    END", sqlCommand);
        }

        public string GetSQLServerVersion()
        {
            DataTable resultData = new DataTable();
            SqlCommand sqlCommand = new SqlCommand();
            // SERVERPROPERTY('productversion') returns the server's version string as a single
            // row.
            string query = "SELECT  SERVERPROPERTY('productversion')";
            this.connector.ExecuteReader(ref resultData, query, sqlCommand);
            if (resultData.Rows.Count > 0)
            {
                return resultData.Rows[0][0].ToString();
            }
            // Null means no row was read, which includes a query that failed inside the connector.
            return null;
        }

        /// <summary>
        /// Execute SqlCommand with SqlParameter
        /// </summary>
        /// <value>
        /// Sql Query with parameter name 
        /// Example : INSERT INTO User (Name,Age,IsMale,Address,PicturePath) SELECT @Name,@Age,@IsMale,@Address,@Picutrepath
        /// param is a list of SqlParameter
        /// List&lt;SqlParameter&gt; sqlColmunValueList = new List&lt;SqlParameter&gt;();
        /// sqlColmunValueList.Add(new SqlParameter("@Name","SampleName")) ;
        /// sqlColmunValueList.Add(new SqlParameter("@Age",24)) ;
        /// sqlColmunValueList.Add(new SqlParameter("@IsMale",false)) ;
        /// sqlColmunValueList.Add(new SqlParameter("@Address","SampleAddress")) ;
        /// sqlColmunValueList.Add(new SqlParameter("@PicturePath", "\x20")) ;
        /// </value>
        public bool ExecuteNonQuery(string sql, List<SqlParameter> param = null, bool showMessage = false)
        {
            //Initial insert command
            SqlCommand sqlCommand = new SqlCommand();
            //Set insert mode with Text
            sqlCommand.CommandType = CommandType.Text;
            // Each SqlParameter is added as it is. A SqlParameter can belong to only one command's
            // collection, so passing the same list to a second call throws ArgumentException.
            if (param != null)
            {
                foreach (SqlParameter item in param)
                {
                    sqlCommand.Parameters.Add(item);
                }
            }
            // showMessage defaults to false here, unlike the other calls, so by default failures
            // show up only as a false result.
            return this.connector.ExecuteNonQuery(sql, sqlCommand, showMessage);
        }
    }
}
