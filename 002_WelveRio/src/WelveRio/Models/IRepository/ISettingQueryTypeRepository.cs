namespace WelveRio.Models.IRepository
{
    // Implemented by SettingQueryTypeRepositoryBase; nothing in the build calls through it.
    public interface ISettingQueryTypeRepository
    {
    }
}
