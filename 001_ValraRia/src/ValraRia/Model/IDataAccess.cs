using ValraRia.DataAccess;

namespace ValraRia.Model
{
    /// <summary>
    /// Creates data access objects owned by the installer form.
    /// </summary>
    public interface IDataAccess
    {
        PostgreSQLDataAccess CreatePostgreSQLDataAccess(string connectionString, bool isMetroUI);
    }
}
