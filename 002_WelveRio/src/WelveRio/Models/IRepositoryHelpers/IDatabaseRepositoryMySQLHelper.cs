/*
 * Three MySQL-side steps: checking a connection-string entry, running a certificate script against
 * a target database, and granting permissions. Each step reports only true or false.
 */
using System.Configuration;

namespace WelveRio.Models.IRepositoryHelpers
{
    // The public members of DatabaseRepositoryMySQLHelper.
    public interface IDatabaseRepositoryMySQLHelper
    {
        /// <summary>
        /// Server, schema, credentials, target database and path are all passed as separate
        /// strings.
        /// </summary>
        bool ExecuteCertificate(string server, string schema, string database, string userid, string password, string spCertificate, string targetDatabase, string path);
        bool CheckConnectionStringSettings(ConnectionStringSettings connectionStringSettings);
        bool GrantPermissionToMySQLDatabase(string server, string port, string database, string userid, string password);
    }
}
