/*
 * PostgreSQL counterpart of the MySQL helper, with the same three true-or-false steps: checking
 * connection settings, running a certificate script, and granting permissions.
 */
using System.Configuration;

namespace WelveRio.Models.IRepositoryHelpers
{
    // The public members of DatabaseRepositoryPostgreSQLHelper.
    public interface IDatabaseRepositoryPostgreSQLHelper
    {
        bool CheckConnectionStringSettings(ConnectionStringSettings connectionStringSettings);
        bool ExecuteCertificate(string server, string schema, string database, string userid, string password, string spCertificate, string targetDatabase, string path);
        /// <summary>
        /// Takes the port as a string, alongside the server and credentials.
        /// </summary>
        bool GrantPermissionToPostgreSQLDatabase(string server, string port, string database, string userid, string password);
    }
}
