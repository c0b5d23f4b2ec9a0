namespace WelveRio.Models.IRepository
{
    // Implemented by ConditionTypeRepositoryBase; no caller in the build goes through its members.
    public interface IConditionTypeRepository
    {
    }
}
