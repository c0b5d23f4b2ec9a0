/*
 * Runs SQL Server commands over one SqlConnection held in the connector, and reports SQL errors
 * through Helper.ShowMessage with the parent window and isMetroUI flag given at construction.
 * Every public method goes through OpenConnection, which closes any connection that is not closed
 * and opens it again, so each call starts on a freshly opened connection. ExecuteReader,
 * ExecuteNonQuery and ExecuteScalar attach the caller's SqlCommand to that connection, set its
 * text, run it and close the connection in a finally block. ExecuteNonQueryWithGoCommand instead
 * splits a script on GO lines and runs each piece as its own command on the same open connection.
 */
using ValraRia.Facades;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ValraRia.DataAccess
{
    /// <summary>
    /// Connection for MS SQL Server
    /// </summary>
    public class SQLServerConnector
    {
        #region Private Declaration
        /// <summary>
        /// 
        /// MS SQL connection object
        /// </summary>
        private SqlConnection connection;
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
        public SQLServerConnector()
        {
        }

        /// <summary>
        /// 
        /// Public Constructor
        /// </summary>
        /// <param name="myWindow">Parent Form</param>
        public SQLServerConnector(IWin32Window myWindow, bool myIsMetroUI)
        {
            // This overload leaves connection null, and OpenConnection dereferences it, so the
            // check and execute methods need an instance built with a connection string.
            window = myWindow;
            isMetroUI = myIsMetroUI;
        }

        /// <summary>
        /// 
        /// Public Constructor
        /// </summary>
        /// <param name="connectionString">SQL Connection string</param>
        public SQLServerConnector(string connectionString)
        {
            // Only the connection object is created, still closed; window stays null and isMetroUI
            // false, so messages from this instance are passed a null window.
            connection = new SqlConnection(connectionString);
        }

        /// <summary>
        /// 
        /// Public Constructor
        /// </summary>
        /// <param name="connectionString">SQL Connection string</param>
        /// <param name="myWindow">Parent Form</param>
        public SQLServerConnector(string connectionString, IWin32Window myWindow, bool myIsMetroUI)
        {
            connection = new SqlConnection(connectionString);
            window = myWindow;
            isMetroUI = myIsMetroUI;
        }

        /// <summary>
        /// 
        /// Open Connection
        /// </summary>
        private bool OpenConnection()
        {
            try
            {
                // Closed is the only state opened directly; any other state, such as Open or
                // Broken, is closed first, because Open on a SqlConnection that is not closed
                // throws InvalidOperationException.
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
            catch (SqlException)
            {
                // Only SqlException is turned into false; any other exception thrown by Close or
                // Open reaches the caller.
                return false;
            }
        }

        /// <summary>
        /// 
        /// Close Connection
        /// </summary>
        private bool CloseConnection()
        {
            try
            {
                connection.Close();
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
        }
        #region Check Connection String

        /// <summary>
        /// 
        /// Check Connection String
        /// </summary>
        public bool CheckConnectionString(bool showMessage = true)
        {
            // On success the connection is left open; CloseConnectionString or the next call
            // through OpenConnection closes it.
            if (OpenConnection())
            {
                return true;
            }
            else
            {
                // With showMessage false the caller can probe quietly and act on the false result
                // itself.
                if (showMessage)
                {
                    Helper.ShowMessage(string.Format(Properties.Resources.E001_TestConnectionFail, "MSSQL"), Properties.Resources.Title_Common, MessageBoxButtons.OK,
                       MessageBoxIcon.Stop, window, isMetroUI);
                }
                return false;
            }
        }

        /// <summary>
        /// 
        /// Close Connection String
        /// </summary>
        public bool CloseConnectionString()
        {
            // Closing goes through a fresh open, so this doubles as a connection test: an
            // unreachable server gives false and a message that cannot be suppressed.
            if (OpenConnection())
            {
                // The result of CloseConnection is ignored; true reports only that the open
                // succeeded.
                this.CloseConnection();
                return true;
            }
            else
            {
                Helper.ShowMessage(string.Format(Properties.Resources.E001_TestConnectionFail, "MSSQL"), Properties.Resources.Title_Common, MessageBoxButtons.OK,
                    MessageBoxIcon.Stop, window, isMetroUI);
                return false;
            }
        }
        #endregion Check Connection Setting
        /// <summary>
        /// Query a reader with SqlCommand object
        /// </summary>
        /// <param name="resultData">Load data table</param>
        /// <param name="query">Query senternce</param>
        /// <param name="sqlCommand">SqlCommand object</param>
        public bool ExecuteReader(ref DataTable resultData, string query, SqlCommand sqlCommand)
        {
            bool result = false;
            try
            {
                // When OpenConnection returns false, no message is shown and result stays false;
                // only a SqlException thrown while executing reaches the catch.
                if (OpenConnection())
                {
                    // The caller's command is pointed at this connector's connection and its text
                    // replaced by query, so parameters already added to sqlCommand are kept while
                    // its earlier CommandText is overwritten.
                    sqlCommand.Connection = connection;
                    sqlCommand.CommandText = query;
                    SqlDataReader reader = sqlCommand.ExecuteReader();
                    // resultData is replaced only here; when the open fails or the query throws,
                    // the caller's table is left as it was and false is returned.
                    resultData = new DataTable();
                    resultData.Load(reader);
                    result = true;
                }
            }
            catch (SqlException ex)
            {
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common,
                   MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
            }
            finally
            {
                // Runs on success and on failure, including exceptions other than SqlException
                // that escape the catch, so the connection does not stay open between calls.
                if (connection != null && connection.State != ConnectionState.Closed)
                {
                    CloseConnection();
                }
            }
            return result;
        }

        /// <summary>
        /// Execute Non-query with SqlCommand object
        /// </summary>
        /// <param name="query">Query sentence</param>
        /// <param name="sqlCommand">SqlCommand object</param>
        public bool ExecuteNonQuery(string query, SqlCommand sqlCommand, bool showMessage = true)
        {
            bool result = false;
            try
            {
                if (OpenConnection())
                {
                    sqlCommand.Connection = connection;
                    sqlCommand.CommandText = query;
                    // The affected-row count is discarded; true means only that the statement ran
                    // without a SqlException.
                    sqlCommand.ExecuteNonQuery();
                    result = true;
                }
            }
            catch (SqlException ex)
            {
                if (showMessage == true)
                {
                    Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common,
                        MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
                }
            }
            finally
            {
                if (connection != null && connection.State != ConnectionState.Closed)
                {
                    CloseConnection();
                }
            }
            return result;
        }

        /// <summary>
        /// 
        /// Execute Scalar
        /// </summary>
        /// <param name="query">Query sentence</param>
        /// <param name="sqlCommand">SqlCommand object</param>
        public object ExecuteScalar(string query, SqlCommand sqlCommand)
        {
            object result = null;
            try
            {
                if (OpenConnection())
                {
                    sqlCommand.Connection = connection;
                    sqlCommand.CommandText = query;
                    // ExecuteScalar yields the first column of the first row, null when no row
                    // comes back, or DBNull.Value when that cell is SQL NULL.
                    result = sqlCommand.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                // This catches every exception type, so a null result can mean no row, a failed
                // open, or an error already shown.
                Helper.ShowMessage(ex.Message, Properties.Resources.Title_Common,
                    MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
            }
            finally
            {
                if (connection != null && connection.State != ConnectionState.Closed)
                {
                    CloseConnection();
                }
            }
            return result;
        }

        /// <summary>
        /// 
        /// Execute a query split into statements by GO lines
        /// </summary>
        /// <param name="query">Query sentence</param>
        public bool ExecuteNonQueryWithGoCommand(string query, bool showMessage = true)
        {
            // Splits on a newline, GO in any letter case, then optional carriage return and
            // newline. Example: "CREATE TABLE a(x int)\r\nGO\r\nINSERT a VALUES(1)\r\nGO\r\n"
            // yields "CREATE TABLE a(x int)", "INSERT a VALUES(1)" and an empty string. A GO on
            // the script's first line has no newline before it and is not split off.
            Regex regex = new Regex("\\r{0,1}\\nGO\\r{0,1}\\n{0,1}",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            bool result = false;
            string[] sqlStatements = regex.Split(query);
            try
            {
                // The connection opened here is not closed by this method; the next OpenConnection
                // call closes and reopens it.
                if (OpenConnection())
                {
                    for (int i = 0; i < sqlStatements.Length; i++)
                    {
                        // Empty pieces, such as the one after a trailing GO, are skipped; pieces
                        // holding only whitespace are still sent.
                        if (sqlStatements[i] != string.Empty)
                        {
                            // Each piece runs as its own command, in script order and with no
                            // transaction, so statements before a failing one stay applied.
                            using (SqlCommand sqlCommand = new SqlCommand(sqlStatements[i], connection))
                            {
                                sqlCommand.ExecuteNonQuery();

                                sqlCommand.Dispose();
                            }
                        }
                    }
                    // Set only after the loop, so true means every non-empty piece ran.
                    result = true;
                }
            }
            catch (SqlException sEx)
            {
                result = false;
                if (showMessage == true)
                {

                    Helper.ShowMessage(sEx.Message, Properties.Resources.Title_Common,
                       MessageBoxButtons.OK, MessageBoxIcon.Stop, window, isMetroUI);
                }
                else
                {
                    // With showMessage false the SqlException is rethrown instead of being turned
                    // into false, leaving the caller to handle it.
                    throw;
                }
            }
            return result;
        }
        #endregion Public Methods
    }
}
