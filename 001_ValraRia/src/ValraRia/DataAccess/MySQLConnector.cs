/*
 * Wraps one MySqlConnection to run stored procedures, queries, non-queries, scalars and SQL
 * scripts, optionally showing errors in a message box tied to a given window. Each query or
 * procedure method starts with OpenConnection, which closes and reopens the shared connection if
 * it is not already closed. Some methods close the connection in finally and turn errors into a
 * message plus a 0 or null result. Others rethrow and leave the connection as it is, and the next
 * OpenConnection resets it anyway. The two transaction methods run one command under a
 * serializable transaction, committing on success and rolling back before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using ValraRia.Helpers;
using Helpers = ValraRia.Helpers;
using ValraRia.Properties;
using Constants = ValraRia.Constants;

namespace ValraRia.DataAccess
{
    class MySQLConnector
    {
        /// <summary>
        /// The single connection that every method opens and closes; it is created in the
        /// constructors and never replaced.
        /// </summary>
        private MySqlConnection connection;
        /// <summary>
        /// Owner window and UI style passed to Helper.ShowMessage; they keep their defaults, null
        /// and false, when the one-argument constructor is used.
        /// </summary>
        private IWin32Window window;
        private bool isMetroUI;

        //Constructor
        public MySQLConnector(string connectionString)
        {
            // Only builds the connection object; nothing is opened until a method calls
            // OpenConnection.
            connection = new MySqlConnection(connectionString);
        }

        public MySQLConnector(string connectionString, IWin32Window myWindow, bool myIsMetroUI)
        {
            connection = new MySqlConnection(connectionString);
            window = myWindow;
            isMetroUI = myIsMetroUI;
        }

        /// <summary>
        /// On success the connection is left open. On failure the E001 message is shown only when
        /// showMessage is true, and false is returned.
        /// </summary>
        public bool CheckConnection(bool showMessage = true)
        {
            if (OpenConnection())
            {
                return true;
            }

            if (showMessage)
            {
                Helper.ShowMessage(String.Format(Resources.E001_TestConnectionFail, Constants.DBSystemName.MySQL.ToString()), Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
            }

            return false;
        }

        /// <summary>
        /// Swallows MySqlException and reports false, but every caller in this class ignores the
        /// result.
        /// </summary>
        private bool CloseConnection()
        {
            try
            {
                connection.Close();
                return true;
            }
            catch (MySqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens and then closes the connection as a connectivity test. Unlike CheckConnection, it
        /// always shows the error message on failure and does not leave the connection open.
        /// </summary>
        public bool CloseConnectionString()
        {
            if (OpenConnection())
            {
                CloseConnection();
                return true;
            }
            else
            {
                Helper.ShowMessage(String.Format(Resources.E001_TestConnectionFail, Constants.DBSystemName.MySQL.ToString()), Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                return false;
            }
        }

        /// <summary>
        /// Any state other than Closed, such as Open or Broken, is closed and opened again, so each
        /// caller starts from a fresh open connection. Only MySqlException becomes false; other
        /// exceptions from Open reach the caller.
        /// </summary>
        private bool OpenConnection()
        {
            try
            {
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

            catch (MySqlException)
            {
                return false;
            }
        }

        //Execute procedure with no parameter & return 'true' if success
        public bool ExecuteProcedureNoParameter(string procedure)
        {
            try
            {
                // Returns false only when the connection cannot be opened. Errors from the
                // procedure are rethrown, and the connection is left open in both cases.
                if (OpenConnection() == true)
                {
                    using (var cmd = new MySqlCommand(procedure, connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.ExecuteNonQuery();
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

        //Execute procedure with parameter & return the output value if success
        public int ExecuteProcedure(Helpers.ProcedureModel store, bool showMessage = true)
        {
            // Returns the procedure's @returnVal output as an int. It returns 0 when that output
            // is null or DBNull, when the connection cannot be opened, or when a MySqlException is
            // caught. Exceptions of other types propagate after finally closes the connection.
            try
            {
                if (OpenConnection())
                {
                    using (var cmd = new MySqlCommand(store.Name, connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        foreach (var item in store.Params)
                        {
                            // Each label gets an @ prefix, and a null value is sent as
                            // DBNull.Value with the parameter marked nullable. For example, Label
                            // "id" with Value null becomes @id = DBNull.
                            cmd.Parameters.AddWithValue("@" + item.Label, item.Value == null ? DBNull.Value : item.Value);

                            if (item.Value == null)
                                cmd.Parameters["@" + item.Label].IsNullable = true;
                        }

                        // Added after the caller's parameters as an Int32 output named @returnVal,
                        // which the procedure is expected to set; it is read after
                        // ExecuteNonQuery.
                        var returnValue = new MySqlParameter("@returnVal", MySqlDbType.Int32) { Direction = ParameterDirection.Output };
                        cmd.Parameters.Add(returnValue);

                        cmd.ExecuteNonQuery();
                        var val = returnValue.Value;
                        return val == null || val is DBNull ? 0 : (int)val;
                    }
                }

            }
            catch (MySqlException ex)
            {

                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                }
            }
            finally
            {
                // Runs on every path, including the return inside using, because finally executes
                // after the return value has been computed.
                if (connection != null && connection.State != ConnectionState.Closed)
                {
                    CloseConnection();
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs a stored procedure and turns each result row into a DynamicDictionary keyed by
        /// column name. Returns null both when there are no rows and when the connection cannot be
        /// opened, never an empty list. The connection is not closed here.
        /// </summary>
        public List<object> ExecuteProcedures(Helpers.ProcedureModel store)
        {
            var results = new List<object>();
            try
            {
                if (OpenConnection())
                {
                    using (var cmd = new MySqlCommand(store.Name, connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        foreach (var param in store.Params)
                        {
                            // Unlike ExecuteProcedure, null values are added as given, without
                            // conversion to DBNull.
                            cmd.Parameters.AddWithValue("@" + param.Label, param.Value);
                        }

                        using (MySqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            // Column names are read once from the reader. A result with two
                            // columns of the same name makes Dictionary.Add throw
                            // ArgumentException on the first row.
                            var colNames = Enumerable.Range(0, dataReader.FieldCount).Select(dataReader.GetName).ToList();

                            while (dataReader.Read())
                            {
                                var dataResult = new Dictionary<string, object>();
                                foreach (var colName in colNames)
                                {
                                    dataResult.Add(colName, dataReader.GetValue(dataReader.GetOrdinal(colName)));
                                }

                                var rowValue = GetDynamicObject(dataResult);

                                results.Add(rowValue);
                            }
                        }

                        if (results.Count > 0)
                        {
                            return results;
                        }

                        return null;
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
        /// Wraps one row's name-to-value dictionary in a DynamicDictionary typed as dynamic.
        /// </summary>
        public static dynamic GetDynamicObject(Dictionary<string, object> properties, bool showMessage = true)
        {
            return new DynamicDictionary(properties);
        }

        //Execute select query & return datatable if success
        public DataTable ExecuteQuery(string query, List<Helpers.ParameterModel> sqlParameters = null, bool showMessage = true)
        {
            // Fills a DataTable from the query, binding each parameter as @Label. Any exception is
            // caught, shown when showMessage is true and otherwise dropped, and null is returned.
            // Null also means the connection could not be opened, and finally closes the
            // connection on all paths.
            try
            {
                if (OpenConnection())
                {
                    using (MySqlCommand new_cmd = new MySqlCommand(query, connection))
                    {
                        if (sqlParameters != null)
                        {
                            foreach (var item in sqlParameters)
                            {
                                new_cmd.Parameters.AddWithValue("@" + item.Label, item.Value);
                            }
                        }

                        var dt_rows = new DataTable();

                        var new_adapter = new MySqlDataAdapter(new_cmd);
                        new_adapter.Fill(dt_rows);
                        return dt_rows;
                    }
                }
            }
            catch (Exception ex)
            {
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                }
            }
            finally
            {
                if (connection != null && connection.State != ConnectionState.Closed)
                {
                    CloseConnection();
                }
            }

            return null;
        }

        //Execute select query & return datatable if success with transaction lock
        public DataTable ExecuteQueryWithTransaction(string query, List<Helpers.ParameterModel> sqlParameters = null)
        {
            try
            {
                if (OpenConnection())
                {
                    var cmd = connection.CreateCommand();
                    // The transaction begins right after opening and before parameters are added,
                    // so the whole fill runs inside one serializable transaction.
                    var trans = connection.BeginTransaction(IsolationLevel.Serializable);
                    cmd.Connection = connection;
                    cmd.Transaction = trans;
                    cmd.CommandTimeout = 0;  //เวลาหมดอายุ (0-ไม่จำกัดเวลา)
                    try
                    {
                        if (sqlParameters != null)
                        {
                            foreach (var item in sqlParameters)
                            {
                                cmd.Parameters.AddWithValue("@" + item.Label, item.Value);
                            }
                        }

                        cmd.CommandText = query;

                        var dt_rows = new DataTable();

                        var new_adapter = new MySqlDataAdapter(cmd);
                        // Fill runs before Commit; if it throws, the catch below rolls back and
                        // rethrows.
                        new_adapter.Fill(dt_rows);

                        //Commit transaction
                        trans.Commit();

                        //Return datatable
                        return dt_rows;
                    }
                    catch (Exception)
                    {
                        //Rollback transaction- exception if there is any problem
                        try
                        {
                            // If Rollback itself throws, that exception reaches the caller instead
                            // of the original one.
                            trans.Rollback();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        throw;
                    }
                }
                // Returned only when the connection could not be opened; this method does not
                // close the connection on any path.
                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        //Execute non query & return affect rows no. if success
        public int ExecuteNonQuery(string query, List<Helpers.ParameterModel> sqlParameters = null, bool showMessage = true)
        {
            // Returns the affected-row count. With showMessage true, an exception is shown and 0
            // is returned; with showMessage false, it is rethrown. A failed open also gives 0, so
            // a 0 alone does not show whether the command ran.
            try
            {
                if (OpenConnection())
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, connection))
                    {
                        if (sqlParameters != null)
                        {
                            foreach (var item in sqlParameters)
                            {
                                cmd.Parameters.AddWithValue("@" + item.Label, item.Value);
                            }
                        }

                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                if (connection != null && connection.State != ConnectionState.Closed)
                {
                    CloseConnection();
                }
            }
            return 0;
        }

        //Execute ExecuteScalar
        public object ExecuteScalar(string query, List<Helpers.ParameterModel> sqlParameters = null)
        {
            // Returns the first column of the first row. It returns null when the query yields no
            // rows or the connection cannot be opened. Exceptions are rethrown, and the connection
            // stays open.
            try
            {
                if (OpenConnection())
                {
                    using (MySqlCommand cmd = new MySqlCommand(query, connection))
                    {
                        if (sqlParameters != null)
                        {
                            foreach (var item in sqlParameters)
                            {
                                cmd.Parameters.AddWithValue("@" + item.Label, item.Value);
                            }
                        }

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

        //Execute non query with transaction lock
        public void ExecuteNonQueryWithTransaction(string sql, List<Helpers.ParameterModel> sqlParameters = null)
        {
            // There is no outer try: when opening fails with a MySqlException, the method returns
            // without doing anything, while errors from the command propagate after the rollback.
            if (OpenConnection())
            {
                var cmd = connection.CreateCommand();
                var trans = connection.BeginTransaction(IsolationLevel.Serializable);
                cmd.Connection = connection;
                cmd.Transaction = trans;
                cmd.CommandTimeout = 0;  //เวลาหมดอายุ (0-ไม่จำกัดเวลา)
                try
                {
                    if (sqlParameters != null)
                    {
                        foreach (var item in sqlParameters)
                        {
                            cmd.Parameters.AddWithValue("@" + item.Label, item.Value);
                        }
                    }

                    cmd.CommandText = sql;
                    // Commit is reached only when ExecuteNonQuery succeeds, and the affected-row
                    // count is discarded.
                    cmd.ExecuteNonQuery();
                    trans.Commit();  //Commit transaction
                }
                catch (Exception)
                {
                    //Rollback transaction- exception if there is any problem
                    try
                    {
                        // A failing Rollback surfaces its own exception instead of the command's
                        // exception.
                        trans.Rollback();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    throw;
                }
            }
        }

        //Execute script file (file's text)
        public bool ExecuteScriptFile(string fileText)
        {
            // MySqlScript splits the text into statements on its delimiter and executes them in
            // order. Returns false only when the connection cannot be opened; errors are rethrown.
            try
            {
                if (OpenConnection())
                {
                    var myScript = new MySqlScript(connection, fileText);
                    myScript.Execute();  //Execute the file command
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
