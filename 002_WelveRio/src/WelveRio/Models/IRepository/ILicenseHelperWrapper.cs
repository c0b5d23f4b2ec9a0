namespace WelveRio.Models.IRepository
{
    // Licence and request helpers the controllers call (LicenseHelperWrapper).
    public interface ILicenseHelperWrapper
    {
        string GetClientIPAddress();
    }
}
