namespace WelveRio.Models.IRepository
{
    // Licence checks repositories call through LicenseHelperWrapper (written by the sign-in helper; this file has only the members the Database repositories use).
    public interface ILicenseHelperWrapper
    {
        bool IsExceedDatabase();
    }
}
