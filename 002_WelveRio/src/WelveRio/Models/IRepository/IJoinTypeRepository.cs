namespace WelveRio.Models.IRepository
{
    // Implemented by JoinTypeRepositoryBase; no caller in the build goes through its members.
    public interface IJoinTypeRepository
    {
    }
}
