// Stand-in for the registration that MySql.Data.EntityFramework (MySqlEFConfiguration) and EntityFramework6.Npgsql
// give an EF6 app: provider services and ADO.NET factories for "MySql.Data.MySqlClient" and "Npgsql".
// The app names it in its entityFramework config section: codeConfigurationType="EntityFramework6.Providers.StandInDbConfiguration, EntityFramework6.Providers".
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using MySql.Data.MySqlClient;
using Npgsql;

namespace EntityFramework6.Providers
{
    public class StandInDbConfiguration : DbConfiguration
    {
        public StandInDbConfiguration()
        {
            SetProviderFactory(MySqlProviderServices.ProviderInvariantName, MySqlClientFactory.Instance);
            SetProviderServices(MySqlProviderServices.ProviderInvariantName, MySqlProviderServices.Instance);
            SetProviderFactory(NpgsqlProviderServices.ProviderInvariantName, NpgsqlFactory.Instance);
            SetProviderServices(NpgsqlProviderServices.ProviderInvariantName, NpgsqlProviderServices.Instance);
            SetProviderServices(SqlProviderServices.ProviderInvariantName, SqlProviderServices.Instance);
        }
    }
}
