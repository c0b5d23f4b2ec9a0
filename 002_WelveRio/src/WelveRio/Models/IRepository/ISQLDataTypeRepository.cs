namespace WelveRio.Models.IRepository
{
    // Implemented by SQLDataTypeRepositoryBase; nothing in the build calls through it.
    public interface ISQLDataTypeRepository
    {
    }
}
