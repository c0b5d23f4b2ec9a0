using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using ValraRia.Properties;
using System.Text.RegularExpressions;

namespace ValraRia.DataAccess
{
    public class SQLServerConnector
    {
        private SqlConnection connection;
        private IWin32Window window;
        private bool isMetroUI;

        #region Constructor
        /// <summary>
        /// The connection stays null with this constructor and the next one, so every method that
        /// opens the connection needs a connector built from a connection string.
        /// </summary>
        public SQLServerConnector()
        {
        }

        public SQLServerConnector(IWin32Window myWindow, bool myIsMetroUI)
        {
            this.window = myWindow;
            this.isMetroUI = myIsMetroUI;
        }

        /// <summary>
        /// Constructor of SQLServerConnector
        /// </summary>
        /// <param name="connectionString">SQL connection string</param>
        public SQLServerConnector(string connectionString)
        {
            this.connection = new SqlConnection(connectionString);
        }

        /// <summary>
        /// Constructor of SQLServerConnector
        /// </summary>
        /// <param name="connectionString">SQL connection string</param>
        public SQLServerConnector(string connectionString, IWin32Window myWindow, bool myIsMetroUI)
        {
            this.connection = new SqlConnection(connectionString);
            this.window = myWindow;
            this.isMetroUI = myIsMetroUI;
        }
        #endregion

        #region Privates
        /// <summary>
        /// Open connection of connection string
        /// </summary>
        /// <returns>True if successfully</returns>
        private bool OpenConnection()
        {
            try
            {
                // A connection in any non-Closed state is closed and reopened, so each execute
                // method starts from a fresh open.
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
            catch (SqlException)
            {
                // Only SqlException becomes false. Other exceptions from Open reach the caller.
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
            catch (SqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Check Connection string to server
        /// </summary>
        /// <returns>True when the connection opens</returns>
        public bool CheckConnectionString(bool showMessage = true)
        {
            if (this.OpenConnection())
            {
                return true;
            }

            if (showMessage)
            {
                Helper.ShowMessage(String.Format(Resources.E001_TestConnectionFail, "MSSQL"), ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
            }
            
            return false;
        }

        /// <summary>
        /// Close connection of connection string
        /// </summary>
        /// <returns>True if successfully</returns>
        public bool CloseConnectionString()
        {
            // The connection is opened and then closed, which tests connectivity without leaving
            // it open. The failure dialog ignores any showMessage choice.
            if (this.OpenConnection())
            {
                this.CloseConnection();
                return true;
            }
            else
            {
                Helper.ShowMessage(String.Format(Resources.E001_TestConnectionFail, "MSSQL"), ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
            }
            return false;
        }
        #endregion

        #region Execute Methods

        /// <summary>
        /// Execute the SqlCommand with a result value
        /// </summary>
        /// <param name="resultData">A DataTable from sql query result</param>
        /// <param name="query">The string value as a Query value</param>
        /// <param name="sqlCommand">The SqlCommand value which will be executed</param>
        /// <returns>True if query was executed successfully</returns>
        public bool ExecuteReader(ref DataTable resultData, string query, SqlCommand sqlCommand)
        {
            bool executeStatus = false;
            try
            {
                if (this.OpenConnection())
                {
                    // The caller builds the command, including CommandType and parameters. This
                    // method only attaches the connection and sets the text, so for a stored
                    // procedure, query is the procedure name.
                    sqlCommand.Connection = this.connection;
                    sqlCommand.CommandText = query;
                    SqlDataReader dataReader = sqlCommand.ExecuteReader();
                    // resultData is replaced only on success. On failure, the caller's table is
                    // left as it was, so callers that pass an empty table see zero rows.
                    resultData = new DataTable();
                    resultData.Load(dataReader);
                    executeStatus = true;
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is reported here. Other exceptions propagate after finally
                // closes the connection.
                Helper.ShowMessage(ex.Message, ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
            }
            finally
            {
                if (this.connection != null && this.connection.State != ConnectionState.Closed)
                {
                    this.CloseConnection();
                }
            }
            return executeStatus;
        }

        /// <summary>
        /// Execute the SqlCommand without any result value
        /// </summary>
        /// <param name="query">The string value as a Query value</param>
        /// <param name="sqlCommand">The SqlCommand value which will be executed</param>
        /// <returns>True if query was executed successfully</returns>
        public bool ExecuteNonQuery(string query, SqlCommand sqlCommand, bool showMessage = true)
        {
            bool executeStatus = false;
            try
            {
                if (this.OpenConnection())
                {
                    sqlCommand.Connection = this.connection;
                    sqlCommand.CommandText = query;
                    sqlCommand.ExecuteNonQuery();
                    executeStatus = true;
                }
            }
            catch (SqlException ex)
            {
                // With showMessage false, a SqlException is swallowed and reported only through
                // the false return.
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
            return executeStatus;
        }

        /// <summary>
        /// Execute the SqlCommand which executes the query 
        /// and returns the first column of the first row in the result set returned by the query. 
        /// Extra columns or rows are ignored.
        /// </summary>
        /// <param name="query">The string value as a Query value</param>
        /// <param name="sqlCommand">The SqlCommand value which will be executed</param>
        /// <returns>The result value</returns>
        public object ExecuteScalar(string query, SqlCommand sqlCommand)
        {
            object result = null;
            try
            {
                if (this.OpenConnection())
                {
                    sqlCommand.Connection = this.connection;
                    sqlCommand.CommandText = query;
                    result = sqlCommand.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                Helper.ShowMessage(ex.Message, ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
            }
            finally
            {
                if (this.connection != null && this.connection.State != ConnectionState.Closed)
                {
                    this.CloseConnection();
                }
            }
            return result;
        }

        /// <summary>
        /// Execute a SqlCommand. There are "GO" command.
        /// </summary>
        /// <param name="query">The string value as a Query value</param>
        /// <returns>True if query was executed successfully</returns>
        public bool ExecuteNonQueryWithGoCommand(string query, bool showMessage = true)
        {
            // A line holding GO splits the script, with the newline after it optional and case
            // ignored. For example, "A\r\nGO\r\nB" yields "A" and "B". A GO on the very first line
            // has no preceding newline and does not split.
            Regex regex = new Regex("\\r{0,1}\\nGO\\r{0,1}\\n{0,1}",
                                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
            bool executeStatus = true;
            string[] queryArray = regex.Split(query);
            try
            {
                executeStatus = this.OpenConnection();
                if (executeStatus)
                {
                    // The batches run in order with no transaction, so a failure stops the later
                    // batches while the earlier ones stay applied.
                    for (int i = 0; i < queryArray.Length; i++)
                    {
                        // A trailing GO leaves an empty last element, which is skipped. Segments
                        // holding only whitespace are still sent.
                        if (queryArray[i] != String.Empty)
                        {
                            using (SqlCommand sqlCommand = new SqlCommand(queryArray[i], this.connection))
                            {
                                sqlCommand.ExecuteNonQuery();
                                sqlCommand.Dispose();
                            }
                        }

                    }
                }
            }
            catch (SqlException ex)
            {
                executeStatus = false;
                if (showMessage)
                {
                    Helper.ShowMessage(ex.Message, ValraRia.Properties.Resources.Title_Common, MessageBoxButtons.OK, MessageBoxIcon.Error, window, isMetroUI);
                }
                else
                {
                    // With showMessage false, the SqlException is rethrown to the caller instead
                    // of becoming false.
                    throw;
                }
            }
            return executeStatus;
        }
        #endregion
    }
}
