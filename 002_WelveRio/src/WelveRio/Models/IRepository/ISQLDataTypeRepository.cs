namespace WelveRio.Models.IRepository
{
    // Implemented by SQLDataTypeRepositoryBase; no caller in the build goes through its members.
    public interface ISQLDataTypeRepository
    {
    }
}
