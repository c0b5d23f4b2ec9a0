using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Owin;

[assembly: OwinStartup(typeof(WelveRio.Startup))]

namespace WelveRio
{
    // OWIN start-up: bearer token authentication, which WebApiConfig makes Web API's only authentication
    // (HostAuthenticationFilter(OAuthDefaults.AuthenticationType)). Sign-in issues tokens with OAuthBearerOptions.AccessTokenFormat.
    public partial class Startup
    {
        public static OAuthBearerAuthenticationOptions OAuthBearerOptions { get; private set; }

        public void Configuration(IAppBuilder app)
        {
            OAuthBearerOptions = new OAuthBearerAuthenticationOptions();
            app.UseOAuthBearerAuthentication(OAuthBearerOptions);
            // sign-in: the request's user manager and the object maps
            app.CreatePerOwinContext(ApplicationUserManager.Create);
            AutoMapperConfig.Initialize();
        }
    }
}
