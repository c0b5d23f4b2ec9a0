namespace WelveRio.Models.IRepository
{
    // Implemented by SecurityPasswordRepositoryBase; nothing in the build calls through it.
    public interface ISecurityPasswordRepository
    {
    }
}
