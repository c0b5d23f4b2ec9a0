/*
 * Runs the same credential, database and schema checks as the MySQL helper against PostgreSQL, and
 * grants a fixed role access to a database. Connections built by the public methods target
 * EQQuery, from which pg_database can be queried because that catalog spans the whole server.
 * Schema lookups and table-level grants instead reconnect to the target database with the same
 * credentials, since information_schema and table grants only cover the database a session is
 * connected to. ExecuteCertificate stops at its first failed check with a user-facing exception,
 * while the private checks turn any exception into false.
 */
using WelveRio.Models.IRepositoryHelpers;
using Npgsql;
using System;
using System.Configuration;
using System.Data;

namespace WelveRio.RepositoryHelpers
{
    public class DatabaseRepositoryPostgreSQLHelper : IDatabaseRepositoryPostgreSQLHelper
    {
        /// <summary>
        /// Opening and closing is the whole test; any exception becomes false.
        /// </summary>
        public bool CheckConnectionStringSettings(ConnectionStringSettings connectionStringSettings)
        {
            try
            {
                NpgsqlConnection conn = new NpgsqlConnection(connectionStringSettings.ToString());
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
        /// server is host or host:port, so "pg1:5433" yields Host=pg1 and Port=5433; the database
        /// argument only names the settings object.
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

                connectionString = string.Format("Host={0};Port={1};Username={2};Password={3};Database=EQQuery", _serverIP, _serverPort, userid, password);
                providerName = "Npgsql";
                ConnectionStringSettings conn = new ConnectionStringSettings(database, connectionString, providerName);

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

        public bool GrantPermissionToPostgreSQLDatabase(string server, string port, string database, string userid, string password)
        {
            try
            {
                string connectionString = string.Format("Host={0};Port={1};Username={2};Password={3};Database=EQQuery", server, port, userid, password);
                ConnectionStringSettings conn = new ConnectionStringSettings(database, connectionString, "Npgsql");
                using (NpgsqlConnection sqlConn = new NpgsqlConnection(conn.ToString()))
                {
                    sqlConn.Open();
                    using (NpgsqlCommand sqlCmd = sqlConn.CreateCommand())
                    {
                        // Unlike the MySQL helper the match is case-sensitive: "EQQuery" is
                        // refused when it exists, while "eqquery" is handled as an ordinary name.
                        // For other names the comparison value is null, so a missing database
                        // (ExecuteScalar returns null) throws and an existing one returns its name
                        // and passes.
                        bool isEQQueryDb = database.Equals("EQQuery");
                        string errorMessage = isEQQueryDb ? "This database cannot being added because it is core database of the application." : "Database does not exist. Please check it again.";
                        string comparisonValue = isEQQueryDb ? "EQQuery" : null;

                        sqlCmd.CommandText = "SELECT datname FROM pg_database WHERE datname = @name";
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.Parameters.AddWithValue("@name", database);
                        object result = sqlCmd.ExecuteScalar();

                        if (string.Equals(result as string, comparisonValue))
                        {
                            throw new Exception(errorMessage);
                        }

                        sqlCmd.Parameters.Clear();
                        // The database name is quoted as an identifier with embedded double quotes
                        // doubled, since it cannot be a parameter. Database-level privileges do
                        // not reach tables, hence the second connection below.
                        sqlCmd.CommandText = string.Format("GRANT ALL PRIVILEGES ON DATABASE \"{0}\" TO \"EQQLogin\";", database.Replace("\"", "\"\""));
                        sqlCmd.CommandType = CommandType.Text;
                        sqlCmd.ExecuteNonQuery();

                        // The builder parses connectionString and overrides only Database, so
                        // host, port and credentials stay the same.
                        NpgsqlConnectionStringBuilder targetBuilder = new NpgsqlConnectionStringBuilder(connectionString) { Database = database };
                        using (NpgsqlConnection targetConn = new NpgsqlConnection(targetBuilder.ToString()))
                        {
                            targetConn.Open();
                            using (NpgsqlCommand targetCmd = targetConn.CreateCommand())
                            {
                                // The schema is fixed to public; ALL TABLES grants cover only
                                // tables that exist at this moment, so tables created later
                                // receive nothing from this call.
                                targetCmd.CommandText = string.Format("GRANT SELECT ON ALL TABLES IN SCHEMA \"{0}\" TO \"EQQLogin\";GRANT SELECT ON ALL TABLES IN SCHEMA information_schema TO \"EQQLogin\";", "public");
                                targetCmd.CommandType = CommandType.Text;
                                targetCmd.ExecuteNonQuery();
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private bool CheckTargetDatabaseExist(ConnectionStringSettings connectionStringSettings, string targetDatabase)
        {
            try
            {
                // pg_database is readable from the EQQuery connection and lists every database on
                // the server; an exception counts as not existing.
                string query = "SELECT datname FROM pg_database WHERE datname = @name";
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
                // Looks up schema, not the database name, inside targetDatabase: for schema
                // "sales" in "crm" it reconnects to crm and checks for a sales row.
                NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(connectionStringSettings.ConnectionString) { Database = targetDatabase };
                return ExecuteQuery(new ConnectionStringSettings(connectionStringSettings.Name, builder.ToString(), connectionStringSettings.ProviderName), query, schema);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses a new connection per call and returns true when at least one row comes back,
        /// leaving exceptions to the callers, which map them to false.
        /// </summary>
        private bool ExecuteQuery(ConnectionStringSettings stringSettings, string query, string name)
        {
            using (NpgsqlConnection myConnection = new NpgsqlConnection(stringSettings.ToString()))
            {
                using (NpgsqlCommand myCommand = new NpgsqlCommand(query, myConnection))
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
