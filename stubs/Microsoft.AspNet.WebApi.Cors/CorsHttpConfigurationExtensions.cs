// Stand-in for config.EnableCors() (package Microsoft.AspNet.WebApi.Cors, System.Web.Http.Cors.dll).
namespace System.Web.Http.Cors
{
    /// <summary>CORS in Web API answers cross-origin requests only by the policies that controllers or actions
    /// declare ([EnableCors]). This app declares none, so enabling CORS marks the configuration as CORS-enabled and
    /// leaves every request and response as it is: cross-origin callers get no Access-Control-Allow-* headers.</summary>
    public static class CorsHttpConfigurationExtensions
    {
        private const string CorsEnabledKey = "MS_CorsEnabledKey";

        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
            if (httpConfiguration == null) throw new ArgumentNullException(nameof(httpConfiguration));
            httpConfiguration.Properties[CorsEnabledKey] = true;
        }
    }
}
