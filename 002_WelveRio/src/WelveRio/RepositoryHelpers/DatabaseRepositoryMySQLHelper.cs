/*
 * Verifies MySQL credentials and database existence, and grants a fixed login data-modification
 * rights on a chosen database. Both public entry points build a connection string that always
 * targets the EQQuery database; the database argument only names the ConnectionStringSettings
 * object. ExecuteCertificate runs its checks in order (connect, then target database, then schema)
 * and stops at the first failure with an exception carrying a user-facing message. Each check
 * opens its own connection, so no state is shared between calls.
 */
using WelveRio.Models.IRepositoryHelpers;
using MySql.Data.MySqlClient;
using System;
using System.Configuration;
using System.Data;

namespace WelveRio.RepositoryHelpers
{
    public class DatabaseRepositoryMySQLHelper : IDatabaseRepositoryMySQLHelper
    {
        /// <summary>
        /// Expects server as host or host:port, for example "db01:3307" gives host db01 and port
        /// 3307, while "db01" leaves the port empty so the string reads "port=;" and any third
        /// colon-separated part is ignored. The method returns true when every check passes and
        /// throws otherwise.
        /// </summary>
        public bool ExecuteCertificate(string server, string schema, string database, string userid, string password, string spCertificate, string targetDatabase, string path)
        {
            try
            {             
                string connectionString = string.Empty;
                string providerName = string.Empty;

                string[] parts = server.Split(':');
                string _serverIP = parts.Length > 0 ? parts[0] : string.Empty;
                string _serverPort = parts.Length > 1 ? parts[1] : string.Empty;

                connectionString = string.Format("server={0};port={1};user id={2};password={3};persistsecurityinfo=True;database=EQQuery;", _serverIP, _serverPort, userid, password);
                providerName = "MySql.Data.MySqlClient";
                ConnectionStringSettings conn = new ConnectionStringSettings(database, connectionString, providerName);

                // Connectivity is tested first so a login failure gets its own message; the later
                // lookups report any exception as false and would otherwise show it as a missing
                // database.
                if (CheckConnectionStringSettings(conn))
                {
                    bool checkDbExist = CheckTargetDatabaseExist(conn, targetDatabase);
                    if (!checkDbExist)
                        throw new Exception("Database does not exist. Please check it again.");

                    bool schemaExist = CheckSchemaExist(conn, schema, targetDatabase);
                    if (!schemaExist)
                        throw new Exception("Schema does not exist. Please check it again.");
                }
                else
                {
                    throw new Exception("Cannot connect to database. Please make sure username or password entered correctly or database exists.");
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opening and closing a connection is the whole test; any exception, whether bad
        /// credentials, an unreachable host or a malformed string, becomes false.
        /// </summary>
        public bool CheckConnectionStringSettings(ConnectionStringSettings connectionStringSettings)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection(connectionStringSettings.ToString());
                conn.Open();
                conn.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Refuses EQQuery itself and names that don't exist, then grants select, insert, update
        /// and delete on every table of the database to EQQLogin from any host.
        /// </summary>
        public bool GrantPermissionToMySQLDatabase(string server, string port, string database, string userid, string password)
        {
            try
            {
                string connectionString = "server=" + server + ";port=" + port + ";user id=" + userid + ";password=" + password + ";persistsecurityinfo=True;database=EQQuery;";
                ConnectionStringSettings conn = new ConnectionStringSettings(database, connectionString, "MySql.Data.MySqlClient");
                using (MySqlConnection sqlConn = new MySqlConnection(conn.ToString()))
                {
                    sqlConn.Open();
                    using (MySqlCommand sqlCmd = sqlConn.CreateCommand())
                    {

                        // The comparison value flips the meaning of the lookup. For EQQuery in any
                        // letter case the check throws the core-database message when the lookup
                        // returns "eqquery". For any other name the comparison value is null and
                        // ExecuteScalar gives null when no row matches, so an existing "Sales"
                        // returns "Sales" and proceeds, while a missing name returns null and
                        // throws.
                        bool isEQQueryDb = database.Equals("eqquery", StringComparison.OrdinalIgnoreCase);
                        string schemaToCheck = isEQQueryDb ? "eqquery" : database;
                        string errorMessage = isEQQueryDb ? "This database cannot being added because it is core database of the application." : "Database does not exist. Please check it again.";
                        string comparisonValue = isEQQueryDb ? "eqquery" : null;

                        sqlCmd.CommandText = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @name";
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.Parameters.AddWithValue("@name", schemaToCheck);
                        object result = sqlCmd.ExecuteScalar();

                        if (string.Equals(result as string, comparisonValue))
                        {
                            throw new Exception(errorMessage);
                        }

                        sqlCmd.Parameters.Clear();
                        // Identifiers cannot be bound as parameters, so the name is spliced in
                        // with each backtick doubled to keep it inside the quoted identifier;
                        // parameters were cleared because this statement uses none.
                        sqlCmd.CommandText = string.Format("GRANT select,insert,update,delete ON `{0}`.* TO 'EQQLogin'@'%';", database.Replace("`", "``"));
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// In MySQL a database and a schema are the same object, so SCHEMATA lists databases; an
        /// exception here is reported as not existing.
        /// </summary>
        private bool CheckTargetDatabaseExist(ConnectionStringSettings connectionStringSettings, string targetDatabase)
        {
            try
            {
                string query = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @name";

                return ExecuteQuery(connectionStringSettings, query, targetDatabase);
            }
            catch
            {
                return false;
            }
        }
               
        private bool CheckSchemaExist(ConnectionStringSettings connectionStringSettings, string schema, string targetDatabase)
        {
            try
            {
                string query = "SELECT SCHEMA_NAME FROM INFORMATION_SCHEMA.SCHEMATA WHERE SCHEMA_NAME = @name";

                return ExecuteQuery(connectionStringSettings, query, targetDatabase);
            }
            catch
            {
                return false;
            }
        }

        private bool ExecuteQuery(ConnectionStringSettings stringSettings, string query, string name)
        {
            using (MySqlConnection myConnection = new MySqlConnection(stringSettings.ToString()))
            {
                using (MySqlCommand myCommand = new MySqlCommand(query, myConnection))
                {
                    myCommand.Parameters.AddWithValue("@name", name);
                    myConnection.Open();
                    bool recorsetExist = myCommand.ExecuteReader().HasRows;
                    return recorsetExist;
                }
            }
        }
    }
}
