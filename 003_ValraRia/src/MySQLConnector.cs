/*
 * Wraps one MySqlConnection and runs stored procedures, parameterized queries, scalar and
 * non-query statements, transactional statements and whole scripts through it. Every execute
 * method first calls OpenConnection, which closes an already open connection and opens it again,
 * so each call starts on a freshly opened connection. Each ParameterModel Label gets an "@" prefix
 * before it is bound. Errors are handled differently per method: some show the message through
 * Helper.ShowMessage with the stored window and isMetroUI, some rethrow, and the methods with a
 * finally block close the connection before returning.
 */
using ValraRia.Helpers;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ValraRia.Properties;

namespace ValraRia.DataAccess
{
    /// <summary>
    /// Class Connector
    /// </summary>
    class MySQLConnector
    {
        /// <summary>
        /// Single connection shared by every method of the instance; OpenConnection resets it at
        /// the start of each call, so calls on one instance reuse the same object one after
        /// another.
        /// </summary>
        private MySqlConnection connection;
        /// <summary>
        /// Owner window and style flag are only passed on to Helper.ShowMessage; with the
        /// one-argument constructor they stay null and false.
        /// </summary>
        private IWin32Window window;
        private bool isMetroUI;

        /// <summary>
        /// Constructor of the class Connector
        /// </summary>
        /// <param name="connectionString">MySQL connection string</param>
        public MySQLConnector(string connectionString)
        {
            this.connection = new MySqlConnection(connectionString);
        }

        /// <summary>
        /// Stores the window and flag used for error messages; the connection is created here but
        /// not opened until a method needs it.
        /// </summary>
        public MySQLConnector(string connectionString, IWin32Window myWindow, bool myIsMetroUI)
        {
            this.connection = new MySqlConnection(connectionString);
            this.window = myWindow;
            this.isMetroUI = myIsMetroUI;
        }

        /// <summary>
        /// Check Connection string to server
        /// </summary>
        /// <returns>True when the connection opens</returns>
        public bool CheckConnection(bool showMessage = true)
        {
            // A successful check leaves the connection open; the next execute call closes and
            // reopens it through OpenConnection.
            if (this.OpenConnection())
            {
                return true;
            }
            else
            {
                // With showMessage false, a failed open is reported only by the false result.
                if (showMessage)
                {
                    Helper.ShowMessage(String.Format(Resources.E001_TestConnectionFail, "MySQL"), ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                }
                return false;
            }
        }

        /// <summary>
        /// Close connection of connection string
        /// </summary>
        /// <returns>True if successfully</returns>
        private bool CloseConnection()
        {
            try
            {
                this.connection.Close();
                return true;
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Close connection of connection string
        /// </summary>
        /// <returns>True if successfully</returns>
        public bool CloseConnectionString()
        {
            // Succeeds only if the connection can be opened, then closes it again, so the method
            // works as a reachability test. The failure message here is shown without any flag to
            // suppress it, and the result of the close itself is ignored.
            if (this.OpenConnection())
            {
                this.CloseConnection();
                return true;
            }
            else
            {
                Helper.ShowMessage(String.Format(Resources.E001_TestConnectionFail, "MySQL"), ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                return false;
            }
        }

        /// <summary>
        /// Open database connection
        /// </summary>
        /// <returns>True when the connection opens</returns>
        private bool OpenConnection()
        {
            try
            {
                // Any state other than Closed is reset by closing first, so Open is never called
                // on a connection that is already open. Only MySqlException is turned into false;
                // other exception types reach the caller.
                if (this.connection.State == ConnectionState.Closed)
                {
                    this.connection.Open();
                    return true;
                }
                else
                {
                    this.connection.Close();
                    this.connection.Open();
                    return true;
                }
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Execute the procedure without any parameter.
        /// </summary>
        /// <param name="procedure">Procedure's name</param>
        /// <returns>True if successfully</returns>
        public bool ExecuteProcedureNoParameter(String procedure)
        {
            try
            {
                // A failed open returns false without running the procedure; an exception from the
                // command is rethrown unchanged by the catch below.
                if (this.OpenConnection() == true)
                {
                    using (MySqlCommand command = new MySqlCommand(procedure, this.connection))
                    {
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
        /// Execute the procedure
        /// </summary>
        /// <param name="store">Stored procedure to be executed</param>
        /// <returns>Execute result</returns>
        public Int32 ExecuteProcedure(ProcedureModel store, bool showMessage = true)
        {
            try
            {
                if (this.OpenConnection() == true)
                {
                    using (MySqlCommand command = new MySqlCommand(store.Name, this.connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // Each ParameterModel becomes a named parameter. For example, Label
                        // "userId" with a null Value is bound as "@userId" with DBNull.Value and
                        // marked nullable, while a non-null value is bound as given.
                        foreach (ParameterModel item in store.Params)
                        {
                            command.Parameters.AddWithValue("@" + item.Label, item.Value == null ? DBNull.Value : item.Value);
                            if (item.Value == null)
                            {
                                command.Parameters["@" + item.Label].IsNullable = true;
                            }
                        }
                        // The result is read from an Int32 output parameter named @returnVal,
                        // which is appended after the caller's parameters.
                        MySqlParameter returnParameter = new MySqlParameter("@returnVal", MySqlDbType.Int32);
                        returnParameter.Direction = ParameterDirection.Output;
                        command.Parameters.Add(returnParameter);
                        command.ExecuteNonQuery();
                        // A null or DBNull output maps to 0; any other value is unboxed directly
                        // as int.
                        return (returnParameter.Value == null || returnParameter.Value == DBNull.Value) ? 0 : (int)returnParameter.Value;
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is handled here. It is shown when showMessage is true, and
                // the method then falls through to return 0. A 0 result can therefore mean a
                // procedure that returned 0, a failed open, or a database error. Other exception
                // types propagate after finally runs.
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                }
            }
            finally
            {
                // Runs on every path, including the return inside the using block, so the
                // connection is closed after each call.
                if (this.connection != null && this.connection.State != ConnectionState.Closed)
                {
                    this.CloseConnection();
                }
            }
            return 0;
        }

        /// <summary>
        /// Execute the store
        /// </summary>
        /// <param name="store">The Store instance</param>
        /// <returns>Result of query execution</returns>
        public List<object> ExecuteProcedures(ProcedureModel store)
        {
            List<object> list = new List<object>();
            try
            {
                if (this.OpenConnection() == true)
                {
                    using (MySqlCommand command = new MySqlCommand(store.Name, this.connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        foreach (var item in store.Params)
                        {
                            // Values are bound exactly as given, unlike ExecuteProcedure, which
                            // converts null to DBNull.
                            command.Parameters.AddWithValue("@" + item.Label, item.Value);
                        }
                        using (var dataReader = command.ExecuteReader())
                        {
                            // Column names are read once; each row then becomes a dictionary keyed
                            // by those names. A result with two columns of the same name makes
                            // Dictionary.Add throw ArgumentException.
                            var fields = Enumerable.Range(0, dataReader.FieldCount).Select(dataReader.GetName).ToList();
                            while (dataReader.Read())
                            {
                                var result = new Dictionary<string, Object>();
                                fields.ForEach(field => result.Add(field, (dataReader.GetValue(dataReader.GetOrdinal(field)))));
                                list.Add(GetDynamicObject(result));
                            }
                        }

                        // A result with no rows yields null rather than an empty list, so callers
                        // must check for null before iterating.
                        return (list.Count > 0) ? list : null;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Convert dictionary to dynamic object
        /// </summary>
        /// <param name="properties">Dictionary instance</param>
        /// <returns>A dynamic object</returns>
        public static dynamic GetDynamicObject(Dictionary<string, object> properties, bool showMessage = true)
        {
            // The row dictionary is wrapped in DynamicDictionary and returned as dynamic, so
            // member access on each row is bound at run time.
            return new DynamicDictionary(properties);
        }

        /// <summary>
        /// Execute query
        /// </summary>
        /// <param name="query">Query to be executed</param>
        /// <param name="sqlParameters">SQL Parameter List</param>
        /// <returns>Result of query execution</returns>
        public DataTable ExecuteQuery(string query, List<ParameterModel> sqlParameters = null, bool showMessage = true)
        {
            try
            {
                // If the open fails, control skips to finally and the method returns null.
                if (this.OpenConnection() == true)
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, this.connection))
                    {
                        if (sqlParameters != null)
                        {
                            foreach (ParameterModel parameter in sqlParameters)
                            {
                                cmd.Parameters.AddWithValue("@" + parameter.Label, parameter.Value);
                            }
                        }
                        DataTable dTable = new DataTable();
                        // Fill reads every row of the result into the new table. On an exception
                        // of any type the table is discarded, the message is shown if showMessage
                        // is true, and null is returned.
                        new MySqlDataAdapter(cmd).Fill(dTable);
                        return dTable;
                    }
                }
            }
            catch (Exception ex)
            {
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                }
            }
            finally
            {
                if (this.connection != null && this.connection.State != ConnectionState.Closed)
                {
                    this.CloseConnection();
                }
            }
            return null;
        }

        /// <summary>
        /// Execute query with transaction
        /// </summary>
        /// <param name="query">Query to be executed</param>
        /// <param name="sqlParameters">SQL Parameter List</param>
        /// <returns>Result of query execution</returns>
        public DataTable ExecuteQueryWithTransaction(string query, List<ParameterModel> sqlParameters = null)
        {
            try
            {
                if (this.OpenConnection() == true)
                {
                    MySqlCommand cmd = this.connection.CreateCommand();
                    // The command is bound to a Serializable transaction, the strictest isolation
                    // level, so Fill runs inside it and nothing is kept until Commit.
                    MySqlTransaction myTrans = connection.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Connection = connection;
                    cmd.Transaction = myTrans;
                    // A CommandTimeout of 0 removes the time limit, so long-running queries are
                    // not cut off.
                    cmd.CommandTimeout = 0;
                    try
                    {
                        if (sqlParameters != null)
                        {
                            foreach (ParameterModel parameter in sqlParameters)
                            {
                                cmd.Parameters.AddWithValue("@" + parameter.Label, parameter.Value);
                            }
                        }
                        cmd.CommandText = query;
                        DataTable dTable = new DataTable();
                        new MySqlDataAdapter(cmd).Fill(dTable);
                        // Commit runs only after Fill completes. Any failure before it triggers
                        // Rollback and rethrows the original exception; if Rollback itself throws,
                        // that exception replaces the original.
                        myTrans.Commit();
                        return dTable;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            myTrans.Rollback();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        throw;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Execute a query without any value returned
        /// </summary>
        /// <param name="query">Query to be executed</param>
        /// <param name="sqlParameters">SQL Parameter List</param>
        /// <returns>Result of query execution</returns>
        public int ExecuteNonQuery(string query, List<ParameterModel> sqlParameters = null, bool showMessage = true)
        {
            try
            {                
                if (this.OpenConnection() == true)
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, this.connection))
                    {
                        if (sqlParameters != null)
                        {
                            foreach (ParameterModel parameter in sqlParameters)
                            {
                                cmd.Parameters.AddWithValue("@" + parameter.Label, parameter.Value);
                            }
                        }
                        // Returns the row count reported by MySQL for the statement.
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // With showMessage true the error is shown and 0 returned. With false it is
                // rethrown, and the finally block still closes the connection first.
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                }
                else
                {
                    throw;
                }                
            }
            finally
            {
                if (this.connection != null && this.connection.State != ConnectionState.Closed)
                {
                    this.CloseConnection();
                }
            }
            return 0;
        }

        /// <summary>
        /// Execute a query and return the first column of its first row
        /// </summary>
        /// <param name="query">Query to be executed</param>
        /// <param name="sqlParameters">SQL Parameter List</param>
        /// <returns>Result of query execution</returns>
        public object ExecuteScalar(string query, List<ParameterModel> sqlParameters = null)
        {
            try
            {
                if (this.OpenConnection() == true)
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, this.connection))
                    {
                        if (sqlParameters != null)
                        {
                            foreach (ParameterModel parameter in sqlParameters)
                            {
                                cmd.Parameters.AddWithValue("@" + parameter.Label, parameter.Value);
                            }
                        }
                        // ExecuteScalar gives the first column of the first row, or null when
                        // there are no rows; a failed open also returns null.
                        return cmd.ExecuteScalar();
                    }
                }
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Execute script with transaction
        /// </summary>
        /// <param name="sql">SQL Query</param>
        /// <param name="sqlParameters">SQL Parameter List. Default is null</param>
        public void ExecuteNonQueryWithTransaction(string sql, List<ParameterModel> sqlParameters = null)
        {
            // If the connection cannot be opened nothing runs and nothing is reported, since the
            // method returns void.
            if (this.OpenConnection() == true)
            {
                //Get Command
                MySqlCommand cmd = this.connection.CreateCommand();

                MySqlTransaction myTrans = connection.BeginTransaction(IsolationLevel.Serializable);

                cmd.Connection = connection;
                cmd.Transaction = myTrans;
                cmd.CommandTimeout = 0;
                try
                {
                    if (sqlParameters != null)
                    {
                        foreach (ParameterModel parameter in sqlParameters)
                        {
                            cmd.Parameters.AddWithValue("@" + parameter.Label, parameter.Value);
                        }
                    }
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                    //ok, so it ran, now finish
                    myTrans.Commit();
                }
                catch (Exception)
                {
                    // Failures reach the caller only as exceptions: after a rollback the original
                    // exception is rethrown, or the rollback's own exception if it fails.
                    try
                    {
                        myTrans.Rollback();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Execute a query without any value returned
        /// </summary>
        /// <param name="fileText">Script file value</param>
        public bool ExecuteScriptFile(string fileText)
        {
            try
            {
                if (this.OpenConnection() == true)
                {
                    // MySqlScript splits the text into statements on its delimiter and executes
                    // them in order, so a whole script file runs in one call; a failed open
                    // returns false.
                    var sr = new MySqlScript(connection, fileText);
                    sr.Execute();
                    return true;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return false;
        }
    }
}
