namespace WelveRio.Models.IRepository
{
    // The licence checks the view and query builders make (LicenseHelper's statics, injected).
    public interface ILicenseHelperWrapper
    {
        bool IsExceedActiveView(string database);
        bool IsExceedActiveQuery(string database);
        bool IsAllowingEpilogue();
    }
}
