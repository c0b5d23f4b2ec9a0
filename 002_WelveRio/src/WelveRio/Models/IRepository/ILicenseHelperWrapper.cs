namespace WelveRio.Models.IRepository
{
    // The request/licence helpers repositories and controllers call through LicenseHelperWrapper (injected so they can be replaced).
    public interface ILicenseHelperWrapper
    {
        string GetClientIPAddress();
        bool IsExceedActiveQuery(string database);
        bool IsExceedActiveView(string database);
        bool IsExceedDatabase();
        bool IsAllowingEpilogue();
    }
}
