/*
 * Offers setup and lookup operations on a PostgreSQL server: checking reachability, reading the
 * server version and database list, creating the EQQLogin role and granting it rights, recording
 * an installed version, calling pQQSetUpClientData and listing schema and database pairs. All but
 * GetDatabaseNameAndSchemaName go through one PostgreSQLConnector. CheckConnection and
 * CloseConnection use the connection string given to the constructor, while the query methods take
 * a connString per call and so may target another database. Method arguments spliced into SQL text
 * pass through EscapeLiteral or EscapeIdentifier first.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using ValraRia.Helpers;
using ValraRia.Model;

namespace ValraRia.DataAccess
{
    /// <summary>
    /// Data Access for PostgreSQL 
    /// </summary>
    public class PostgreSQLDataAccess
    {
        #region Private Declaration
        /// <summary>
        /// 
        /// PostgreSQL SQL Connection Property
        /// </summary>
        private PostgreSQLConnector connector;
        #endregion Private Declaration

        #region Public Methods

        /// <summary>
        /// 
        /// Public Constructor
        /// </summary>
        public PostgreSQLDataAccess(string connectionString)
        {
            // Builds a connector with no parent window, so its error messages are passed a null
            // window and isMetroUI false.
            connector = new PostgreSQLConnector(connectionString);
        }

        /// <summary>
        /// 
        /// Public Constructor
        /// </summary>
        /// <param name="connectionString">SQL Connection string</param>
        /// <param name="window">Parent Form</param>
        public PostgreSQLDataAccess(string connectionString, IWin32Window window, bool isMetroUI)
        {
            connector = new PostgreSQLConnector(connectionString, window, isMetroUI);
        }

        /// <summary>
        /// 
        /// Check Connection String
        /// </summary>
        public bool CheckConnection(bool showMessage = true)
        {
            return connector.CheckConnection(showMessage);
        }

        /// <summary>
        /// 
        /// Close Connection String
        /// </summary>
        public bool CloseConnection()
        {
            return connector.CloseConnectionString();
        }

        /// <summary>
        /// 
        /// Get PostgreSQL Version
        /// </summary>
        public string GetPostgreSQLVersion(string connString)
        {
            DataTable dt = new DataTable();
            string query = @"SELECT version();";
            // version() returns one row with one text column, read from cell [0][0]; a table with
            // no rows gives null.
            dt = connector.ExecuteQuery(query, connString);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0].ToString();
            }
            return null;
        }

        /// <summary>
        /// 
        /// Get Database List
        /// </summary>
        public DataTable GetDatabaseList(string connString)
        {
            DataTable dt = new DataTable();
            // Excludes postgres and the two template databases by name; EQQuery and any other
            // template databases are still listed.
            string query = @"SELECT datname FROM pg_database WHERE datname NOT IN ('postgres', 'template0', 'template1');";
            return connector.ExecuteQuery(query, connString);
        }

        /// <summary>
        /// 
        /// Check Exist EQQuery
        /// </summary>
        public bool IsExistEQQuery(string connString)
        {
            DataTable dt = new DataTable();
            // LIKE with no wildcard acts as an exact, case-sensitive match, so only a database
            // named exactly EQQuery counts.
            string query = @"SELECT datname FROM pg_database WHERE datname LIKE 'EQQuery';";
            if (connector.ExecuteQuery(query, connString).Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 
        /// Check Exist EQQDemo
        /// </summary>
        public bool IsExistEQQDemo(string connString)
        {
            DataTable dt = new DataTable();
            // Same exact-name test as IsExistEQQuery, applied to EQQDemo.
            string query = @"SELECT datname FROM pg_database WHERE datname LIKE 'EQQDemo'";
            if (connector.ExecuteQuery(query, connString).Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 
        /// RunScript
        /// </summary>
        /// <param name="content">Script text</param>
        /// <param name="connString">Connection string</param>
        public bool RunScriptFile(string content, string connString)
        {
            return connector.ExecuteScriptFile(content, connString);
        }

        /// <summary>
        /// 
        /// Create login user
        /// </summary>
        public bool CreateUser(string password, string clientDbName, string connString)
        {
            // The three statements go out as one script through ExecuteScriptFile: any existing
            // EQQLogin is dropped, the role is recreated with the given password, and it gets all
            // privileges on clientDbName. EscapeLiteral doubles quotes in the password, so pa'ss
            // becomes 'pa''ss', and EscapeIdentifier doubles double quotes in the database name. A
            // failing statement makes the call return false with no detail.
            string scriptStr =
               $@"DROP USER IF EXISTS ""EQQLogin"";" +
               $@"CREATE ROLE ""EQQLogin"" WITH LOGIN PASSWORD '{EscapeLiteral(password)}';" +
               $@"GRANT ALL PRIVILEGES ON DATABASE ""{EscapeIdentifier(clientDbName)}"" TO ""EQQLogin"";";

            // Execute the query
            return RunScriptFile(scriptStr, connString);
        }

        /// <summary>
        /// 
        /// Grant user to database
        /// </summary>
        public bool GrantUserToDatabase(string dbName, string schema, string connString)
        {
            string scriptStr = string.Empty;
            // The comparison is exact and case-sensitive; only the name EQQuery takes the broader
            // grant branch.
            if (dbName == "EQQuery")
            {
                // The schema and ALL TABLES grants act on the database connString connects to, not
                // on one named by dbName, so the caller must connect to the target database. GRANT
                // ON ALL TABLES covers only tables that exist when it runs.
                scriptStr = $@"ALTER DATABASE postgres OWNER TO ""EQQLogin"";" +
                $@"GRANT USAGE, CREATE ON SCHEMA ""{EscapeIdentifier(schema)}"" TO ""EQQLogin"";" +
                $@"GRANT ALL ON ALL TABLES IN SCHEMA ""{EscapeIdentifier(schema)}"" TO ""EQQLogin"";" +
                $@"CREATE EXTENSION IF NOT EXISTS postgres_fdw;" +
                $@"GRANT ALL ON DATABASE ""EQQuery"" TO ""EQQLogin"";" +
                $@"GRANT USAGE ON FOREIGN DATA WRAPPER postgres_fdw TO ""EQQLogin"";";
                return RunScriptFile(scriptStr, connString);
            }
            else
            {
                // Other databases get read-only SELECT on the chosen schema and on
                // information_schema, again in whichever database connString points at.
                scriptStr = $@"GRANT SELECT ON ALL TABLES IN SCHEMA ""{EscapeIdentifier(schema)}"" TO ""EQQLogin"";" +
                $@"GRANT SELECT ON ALL TABLES IN SCHEMA information_schema TO ""EQQLogin"";";
                return RunScriptFile(scriptStr, connString);
            }
        }

        /// <summary>
        /// 
        /// Update Version
        /// </summary>
        public bool UpdateVersion(string version, string connString)
        {
            // Every row with IsDefault true gets the new InstalledBuildLevel, and true is returned
            // only when at least one row changed; a failed update shows a message and yields 0,
            // hence false.
            string query = string.Format("UPDATE public.\"tQQControl\" SET \"InstalledBuildLevel\"='{0}' WHERE \"IsDefault\"=true", EscapeLiteral(version));
            return connector.ExecuteNonQuery(query, connString) > 0;
        }


        /// <summary>
        /// 
        /// Set up client data
        /// </summary>
        public bool SetUpClientData(string serverName, string databaseName, string savedObjectPath, string schemaName, string connString)
        {
            ProcedureModel store = new ProcedureModel();
            // The quoted name keeps the mixed-case procedure name exact, since PostgreSQL folds
            // unquoted names to lower case.
            store.Name = "public.\"pQQSetUpClientData\"";
            // Parameters are added in the order their CALL placeholders are written (servername,
            // schemaname, databasename, savedsqlobjectspath), so this order must match the
            // procedure's argument order.
            store.Params.Add(new ParameterModel()
            {
                Label = "servername",
                Value = serverName
            });
            store.Params.Add(new ParameterModel()
            {
                Label = "schemaname",
                Value = schemaName
            });
            store.Params.Add(new ParameterModel()
            {
                Label = "databasename",
                Value = databaseName
            });
            store.Params.Add(new ParameterModel()
            {
                Label = "savedsqlobjectspath",
                Value = savedObjectPath
            });
            // True only when the procedure's returnVal comes back above 0; ExecuteProcedure gives
            // 0 both for a null result and after an NpgsqlException.
            return connector.ExecuteProcedure(store, connString) > 0;
        }

        public DataTable GetInstalledVersion(string connString)
        {
            // LIMIT 1 with no ORDER BY returns a single row of tQQControl; when there are several
            // rows, PostgreSQL does not fix which one.
            string query = $@"SELECT * FROM public.""tQQControl"" LIMIT 1";
            return connector.ExecuteQuery(query, connString);
        }

        public List<Item> GetDatabaseNameAndSchemaName(string host, string userName, string password, string port, string databaseName)
        {
            List<Item> options = new List<Item>();
            try
            {
                var connString = $"Host={host};Username={userName};Password={password};Port={port};Database={databaseName}";
                using (var conn = new NpgsqlConnection(connString))
                {
                    conn.Open();
                    // Lists every non-template database except EQQuery, postgres included.
                    string queryStr = $"SELECT datname FROM pg_database WHERE datname <> 'EQQuery' AND datistemplate = false;";
                    using (var cmd = new NpgsqlCommand(queryStr, conn))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var dbNameItem = reader.GetString(0);
                                // A second connection per database is needed because the outer
                                // reader keeps the first connection busy while schemas are read.
                                var connString2 = $"Host={host};Username={userName};Password={password};Port={port};Database={dbNameItem}";
                                using (var conn2 = new NpgsqlConnection(connString2))
                                {
                                    conn2.Open();
                                    // POSITION returns 0 when 'pg_' occurs nowhere in the name, so
                                    // pg_catalog and pg_toast are dropped, and so would be a
                                    // schema such as my_pg_data; information_schema is excluded by
                                    // name.
                                    string queryStr2 = $"SELECT schema_name FROM information_schema.schemata WHERE POSITION('pg_' IN schema_name) = 0 AND schema_name <> 'information_schema';";
                                    using (var cmd2 = new NpgsqlCommand(queryStr2, conn2))
                                    {
                                        using (var reader2 = cmd2.ExecuteReader())
                                        {
                                            while (reader2.Read())
                                            {
                                                // Each item pairs the database name with
                                                // schema.database; for example, schema public in
                                                // database sales gives Name sales and Value
                                                // public.sales.
                                                var schemaAndDatabase = reader2.GetString(0) + "." + dbNameItem;
                                                options.Add(new Item()
                                                {
                                                    Name = dbNameItem,
                                                    Value = schemaAndDatabase
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return options;
            }
            catch (Exception)
            {
                // Any failure, including one database that cannot be opened, discards the items
                // gathered so far and returns an empty list.
                return new List<Item>();
            }
        }
        #endregion Public Methods

        /// <summary>
        /// Escape a value for use inside a quoted SQL literal
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            // Doubles each single quote so the value stays inside a quoted literal, so it's
            // becomes it''s; null becomes an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Escape a value for use inside a quoted SQL identifier
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            // Doubles each double quote so the value stays inside a quoted identifier, so my"db
            // becomes my""db; null becomes an empty string.
            return value == null ? string.Empty : value.Replace("\"", "\"\"");
        }
    }
}
