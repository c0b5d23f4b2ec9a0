namespace WelveRio.Models.IRepository
{
    // Implemented by ConditionTypeRepositoryBase; nothing in the build calls through it.
    public interface IConditionTypeRepository
    {
    }
}
