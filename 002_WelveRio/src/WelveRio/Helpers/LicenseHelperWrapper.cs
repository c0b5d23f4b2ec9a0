using System.Web;
using WelveRio.Models.IRepository;

namespace WelveRio.Helpers
{
    // Instance front of the request/licence helpers (LicenseHelper's statics), so callers can be given a replacement.
    public class LicenseHelperWrapper : ILicenseHelperWrapper
    {
        // The address of the client of the current request (the first X-Forwarded-For entry when a proxy forwards it).
        public string GetClientIPAddress()
        {
            var request = HttpContext.Current?.Request;
            if (request == null) return null;
            string forwarded = request.Headers["X-Forwarded-For"];
            if (!string.IsNullOrEmpty(forwarded)) return forwarded.Split(',')[0].Trim();
            return request.UserHostAddress;
        }

        // The licence limits (LicenseHelper): true when the licence of this machine does not allow one more.
        public bool IsExceedActiveQuery(string database) => LicenseHelper.IsExceedActiveQuery(database);

        public bool IsExceedActiveView(string database) => LicenseHelper.IsExceedActiveView(database);

        public bool IsExceedDatabase() => LicenseHelper.IsExceedDatabase();

        public bool IsAllowingEpilogue() => LicenseHelper.IsAllowingEpilogue();
    }
}
