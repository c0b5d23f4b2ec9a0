namespace WelveRio.Models.IRepository
{
    // Implemented by SettingQueryTypeRepositoryBase; no caller in the build goes through its members.
    public interface ISettingQueryTypeRepository
    {
    }
}
