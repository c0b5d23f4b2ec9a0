// Stand-in for Microsoft.Owin.Security.Cookies.CookieAuthenticationDefaults (package Microsoft.Owin.Security.Cookies).
namespace Microsoft.Owin.Security.Cookies
{
    public static class CookieAuthenticationDefaults
    {
        public const string AuthenticationType = "Cookies";
    }
}
