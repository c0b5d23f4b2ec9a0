/*
 * Runs PostgreSQL commands through Npgsql and reports errors through Helper.ShowMessage, using the
 * parent window and isMetroUI set at construction. Only CheckConnection, CloseConnectionString and
 * ExecuteProcedureNoParameter use the connection held in the connector, opened by OpenConnection.
 * Every other execute method takes its own connection string, opens a new NpgsqlConnection inside
 * a using block and disposes it before returning. Error handling differs per method: some show a
 * message and return a default (0 or null), some rethrow, and ExecuteScriptFile returns false.
 * Parameters are named by prefixing "@" to each Label, and the two transaction methods run at
 * Serializable isolation with no command timeout.
 */
using ValraRia.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Npgsql;
using NpgsqlTypes;
using System.Dynamic;
using ValraRia.Properties;

namespace ValraRia.DataAccess
{
    /// <summary>
    /// Connector for Postgres SQL Server
    /// </summary>
    public class PostgreSQLConnector
    {
        #region Private Declaration
        /// <summary>
        /// 
        /// PostgreSQL connection object
        /// </summary>
        private NpgsqlConnection connection;
        /// <summary>
        /// 
        /// Parent Window
        /// </summary>
        private IWin32Window window;
        /// <summary>
        /// 
        /// Check Metro UI
        /// </summary>
        private bool isMetroUI;
        #endregion Private Declaration

        #region Public Methods
        /// <summary>
        /// 
        /// Public Constructor
        /// </summary>
        public PostgreSQLConnector(string connectionString)
        {
            // Only the NpgsqlConnection is created, still closed; window stays null and isMetroUI
            // false, so messages from this instance are passed a null window.
            connection = new NpgsqlConnection(connectionString);
        }

        /// <summary>
        /// 
        /// Public Constructor
        /// </summary>
        /// <param name="connectionString">PostgreSQL Connection string</param>
        /// <param name="myWindow">Parent Form</param>
        public PostgreSQLConnector(string connectionString, IWin32Window myWindow, bool myIsMetroUI)
        {
            connection = new NpgsqlConnection(connectionString);
            window = myWindow;
            isMetroUI = myIsMetroUI;
        }
        #region Check Connection String
        /// <summary>
        /// 
        /// Check Connection String
        /// </summary>
        public bool CheckConnection(bool showMessage = true)
        {
            // A successful check leaves the shared connection open; CloseConnectionString or a
            // later OpenConnection call closes it.
            if (OpenConnection())
            {
                return true;
            }
            else
            {
                // With showMessage false the caller gets a plain false and decides what to report.
                if (showMessage)
                {
                    Helper.ShowMessage(string.Format(Properties.Resources.E001_TestConnectionFail, "PostgreSQL"), Properties.Resources.Title_Common,
                    MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
                }
                return false;
            }
        }

        /// <summary>
        /// 
        /// Private Close Connection
        /// </summary>
        private bool CloseConnection()
        {
            {
                try
                {
                    // Only NpgsqlException is mapped to false; other exceptions from Close reach
                    // the caller.
                    connection.Close();
                    return true;
                }
                catch (NpgsqlException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 
        /// Close Connection String
        /// </summary>
        public bool CloseConnectionString()
        {
            // Reopens before closing, so an unreachable server yields false plus a message that
            // cannot be suppressed, while true only reports a successful open; the CloseConnection
            // result is not checked.
            if (OpenConnection())
            {
                this.CloseConnection();
                return true;
            }
            else
            {
                Helper.ShowMessage(string.Format(Properties.Resources.E001_TestConnectionFail, "PostgreSQL"), Properties.Resources.Title_Common,
                    MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
                return false;
            }
        }
        #endregion Check Connection Setting

        /// <summary>
        /// 
        /// Open Connection
        /// </summary>
        private bool OpenConnection()
        {
            {
                try
                {
                    // Any state other than Closed is closed and reopened, so each call hands back
                    // a newly opened connection; NpgsqlConnection.Open on a connection that is
                    // already open throws InvalidOperationException.
                    if (connection.State == ConnectionState.Closed)
                    {
                        connection.Open();
                        return true;
                    }
                    else
                    {
                        connection.Close();
                        connection.Open();
                        return true;
                    }
                }
                catch (NpgsqlException)
                {
                    // Only NpgsqlException becomes false; exceptions of other types propagate to
                    // the caller.
                    return false;
                }
            }
        }

        /// <summary>
        /// 
        /// Execute Procedure
        /// </summary>
        /// <param name="procedure">Named of Procedure</param>
        public bool ExecuteProcedureNoParameter(string procedure)
        {
            try
            {
                // Runs on the shared connection, which is left open afterwards; false means the
                // open failed with an NpgsqlException, and any error from the procedure itself is
                // rethrown unchanged.
                if (OpenConnection())
                {
                    using (NpgsqlCommand command = new NpgsqlCommand(procedure, connection))
                    {
                        // The command text is treated as the procedure name, and no parameters are
                        // sent with it.
                        command.CommandType = CommandType.StoredProcedure;
                        command.ExecuteNonQuery();
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 
        /// Execute a Procedure
        /// </summary>
        /// <param name="store">Procedure name and parameters</param>
        public int ExecuteProcedure(ProcedureModel store, string connString, bool showMessage = true)
        {
            try
            {
                // A local connection built from connString shadows the connector's field, so this
                // call neither needs nor changes the shared connection.
                using (var connection = new NpgsqlConnection(connString))
                {
                    connection.Open();
                    // The CALL text lists one placeholder per parameter in Params order, so that
                    // order must match the procedure's signature. Example: Name
                    // public."pQQSetUpClientData" with labels servername and schemaname gives CALL
                    // public."pQQSetUpClientData"(@servername,@schemaname);. store.Name is placed
                    // in the text exactly as given, so any quoting it needs is up to the caller.
                    using (NpgsqlCommand command = new NpgsqlCommand("CALL " + store.Name + "(" + string.Join(",", store.Params.Select(p => "@" + p.Label)) + ");", connection))
                    {
                        foreach (var p in store.Params)
                        {
                            // NpgsqlDbType.Unknown with a string value sends the text untyped, so
                            // the server converts it to the declared argument type; a null Value
                            // becomes DBNull.Value, sent as SQL NULL.
                            command.Parameters.Add(new NpgsqlParameter("@" + p.Label, NpgsqlDbType.Unknown)
                            {
                                Value = p.Value == null ? (object)DBNull.Value : p.Value.ToString()
                            });
                        }

                        // @returnVal has no placeholder in the CALL text; its Value is read back
                        // once the command has run.
                        NpgsqlParameter outputParameter = new NpgsqlParameter("@returnVal", NpgsqlDbType.Integer);
                        outputParameter.Direction = ParameterDirection.Output;
                        command.Parameters.Add(outputParameter);

                        command.ExecuteNonQuery();
                        var result = outputParameter.Value;
                        // A null or DBNull result yields 0; any other value is unboxed as int,
                        // which throws InvalidCastException unless it is a boxed Int32, and that
                        // exception is not caught below.
                        return result == null || result == DBNull.Value ? 0 : (int)result;
                    }
                }
            }
            catch (NpgsqlException ex)
            {
                // Only NpgsqlException is handled, after which the method returns 0, the same
                // value a procedure gives when it sets no result; showMessage only decides whether
                // the message appears.
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common,
                      MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
                }
            }
            return 0;
        }

        /// <summary>
        /// 
        /// Execute a Procedure
        /// </summary>
        /// <param name="store">Procedure name and parameters</param>
        public List<object> ExecuteProcedures(ProcedureModel store, string connString)
        {
            List<object> listData = new List<object>();
            try
            {
                using (var connection = new NpgsqlConnection(connString))
                {
                    connection.Open();
                    // Unlike ExecuteProcedure, this uses CommandType.StoredProcedure and passes
                    // each value through AddWithValue without turning it into a string, so Npgsql
                    // infers each parameter's type from the value's CLR type.
                    using (NpgsqlCommand command = new NpgsqlCommand(store.Name, connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        foreach (var p in store.Params)
                        {
                            command.Parameters.AddWithValue("@" + p.Label, p.Value);
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            // Column names are read once before the rows, and each row becomes a
                            // name-to-value map wrapped by GetDynamicObject; Dictionary.Add throws
                            // ArgumentException if the result has two columns with the same name.
                            List<string> headers = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                            while (reader.Read())
                            {
                                Dictionary<string, object> properties = new Dictionary<string, object>();
                                foreach (var name in headers)
                                {
                                    // SQL NULL cells arrive from GetValue as DBNull.Value, not as
                                    // null.
                                    properties.Add(name, reader.GetValue(reader.GetOrdinal(name)));
                                }
                                listData.Add(GetDynamicObject(properties));
                            }
                        }

                        // An empty result gives null rather than an empty list, so callers must
                        // test for null before using it.
                        if (listData.Count > 0) return listData;
                        else return null;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get a dynamic object
        /// </summary>
        /// <param name="properties">Property names and values</param>
        public static dynamic GetDynamicObject(Dictionary<string, object> properties, bool showMessage = true)
        {
            // Returns the map wrapped in a DynamicDictionary, typed as dynamic; ExecuteProcedures
            // builds one of these per row.
            return new DynamicDictionary(properties);
        }

        /// <summary>
        /// 
        /// Execute Query
        /// </summary>
        /// <param name="query">Query permanent</param>
        /// <returns>DataTable</returns>
        public DataTable ExecuteQuery(string query, string connString, List<ParameterModel> sqlParameters = null, bool showMessage = true)
        {
            try
            {
                using (var connection = new NpgsqlConnection(connString))
                {
                    connection.Open();
                    using (NpgsqlCommand command = new NpgsqlCommand(query, connection))
                    {
                        // Without sqlParameters the query runs as written; with them, each Label
                        // binds to an @Label placeholder, so an entry labelled id fills @id in
                        // query.
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.AddWithValue("@" + param.Label, param.Value);
                            }
                        }

                        DataTable dataTable = new DataTable();
                        var dataAdapter = new NpgsqlDataAdapter(command);
                        // Fill reads every row of the result into dataTable over the connection
                        // already opened above.
                        dataAdapter.Fill(dataTable);
                        return dataTable;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception type is caught and the method then returns null, with or without
                // a message, so a null table is the only sign of failure.
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
                }
            }
            return null;
        }

        /// <summary>
        /// Execute Query With Transaction
        /// </summary>
        public DataTable ExecuteQueryWithTransaction(
            string query,
            string connString,
            List<ParameterModel> sqlParameters = null)
        {
            try
            {
                using (var connection = new NpgsqlConnection(connString))
                {
                    connection.Open();
                    // Serializable isolation makes the query behave as if it ran alone; under
                    // concurrent writes PostgreSQL may abort it with a serialization failure,
                    // which takes the rollback path below.
                    using (var transaction = connection.BeginTransaction(IsolationLevel.Serializable))
                    {
                        // The command is created from the connection and then tied to the
                        // transaction; a CommandTimeout of 0 lets it run with no time limit.
                        using (NpgsqlCommand command = connection.CreateCommand())
                        {
                            // The transaction is associated with the command
                            command.Transaction = transaction;
                            // Change the timeout
                            command.CommandTimeout = 0;
                            command.CommandText = query;

                            if (sqlParameters != null)
                            {
                                foreach (var param in sqlParameters)
                                {
                                    command.Parameters.AddWithValue("@" + param.Label, param.Value);
                                }
                            }

                            // Get the result
                            try
                            {
                                DataTable dataTable = new DataTable();
                                var dataAdapter = new NpgsqlDataAdapter(command);
                                // Commit is reached only after Fill has read the whole result, so
                                // any writes the query makes are committed only when it completes.
                                dataAdapter.Fill(dataTable);

                                // Commits all the changes into database
                                transaction.Commit();
                                return dataTable;
                            }
                            catch (Exception)
                            {
                                // Rollback runs before the original exception is rethrown; if
                                // Rollback itself fails, its exception replaces the original one.
                                try
                                {
                                    // Rollback
                                    transaction.Rollback();
                                }
                                // Could not rollback
                                catch (Exception)
                                {
                                    throw;
                                }
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged; the command, transaction and connection are disposed by
                // their using blocks on the way out.
                throw;
            }
        }

        /// <summary>
        /// Execute Non Query
        /// This function will return numbers of row affected.
        /// </summary>
        public int ExecuteNonQuery(
            string query,
            string connString,
            List<ParameterModel> sqlParameters = null, bool showMessage = true)
        {
            try
            {
                using (var connection = new NpgsqlConnection(connString))
                {
                    connection.Open();
                    using (NpgsqlCommand command = new NpgsqlCommand(query, connection))
                    {
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.AddWithValue("@" + param.Label, param.Value);
                            }
                        }

                        // Returns the number of rows the statement affected as reported by Npgsql.
                        return command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // With showMessage the error is shown and 0 returned, the same value as a
                // statement that matched no rows; without it the exception is rethrown to the
                // caller.
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
                }
                else
                {
                    throw;
                }
            }
            return 0;
        }

        /// <summary>
        /// Execute a scalar query
        /// </summary>
        public object ExecuteScalar(string query,
            string connString,
            List<ParameterModel> sqlParameters = null)
        {
            try
            {
                using (var connection = new NpgsqlConnection(connString))
                {
                    connection.Open();
                    using (NpgsqlCommand command = new NpgsqlCommand(query, connection))
                    {
                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.AddWithValue("@" + param.Label, param.Value);
                            }
                        }

                        // Returns the first column of the first row, null when there are no rows,
                        // or DBNull.Value for SQL NULL; every exception reaches the caller.
                        return command.ExecuteScalar();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs sql in a Serializable transaction on a fresh connection and commits only when
        /// ExecuteNonQuery succeeds; nothing is returned, so success is shown by the absence of an
        /// exception.
        /// </summary>
        public void ExecuteNonQueryWithTransaction(string sql,
            string connString,
            List<ParameterModel> sqlParameters = null)
        {
            using (var connection = new NpgsqlConnection(connString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction(IsolationLevel.Serializable))
                {
                    using (NpgsqlCommand command = connection.CreateCommand())
                    {
                        // The transaction is associated with the command
                        command.Transaction = transaction;
                        // Change the timeout
                        command.CommandTimeout = 0;
                        command.CommandText = sql;

                        if (sqlParameters != null)
                        {
                            foreach (var param in sqlParameters)
                            {
                                command.Parameters.AddWithValue("@" + param.Label, param.Value);
                            }
                        }

                        // Execute the query
                        try
                        {
                            command.ExecuteNonQuery();

                            // Commits all the changes into database
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            // As in ExecuteQueryWithTransaction, a failure is rolled back and
                            // rethrown, and a failed Rollback throws its own exception instead of
                            // the original.
                            try
                            {
                                // Rollback
                                transaction.Rollback();
                            }
                            // Could not rollback
                            catch (Exception)
                            {
                                throw;
                            }
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the whole fileText as one command, so several semicolon-separated statements
        /// travel together; no explicit transaction is opened around them.
        /// </summary>
        public bool ExecuteScriptFile(string fileText, string connString)
        {
            using (var connection = new NpgsqlConnection(connString))
            {
                try
                {
                    connection.Open();
                    using (NpgsqlCommand command = new NpgsqlCommand(fileText, connection))
                    {
                        command.ExecuteNonQuery();
                        return true;
                    }
                }
                catch
                {
                    // Any failure, whether opening the connection or running any statement, gives
                    // false with no message and no error text, so the caller only learns that the
                    // script did not complete.
                    return false;
                }
            }
        }
        #endregion Public Methods
    }
}
