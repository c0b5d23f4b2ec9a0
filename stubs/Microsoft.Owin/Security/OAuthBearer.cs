// Stand-in for Microsoft.Owin.Security.OAuth bearer authentication (package Microsoft.Owin.Security.OAuth).
using System;
using System.Security.Claims;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthBearerAuthenticationOptions
    {
        /// <summary>
        /// Read-only here. In the library's options, AuthenticationType, AccessTokenFormat and the
        /// Active or Passive mode can all be set; the hook below is always Active.
        /// </summary>
        public string AuthenticationType { get; } = OAuthDefaults.AuthenticationType;

        /// <summary>Signs and reads access tokens.</summary>
        public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; } = new SignedTicketFormat();
    }

    /// <summary>Reads "Authorization: Bearer &lt;token&gt;" and turns a valid token into its identity.</summary>
    internal class OAuthBearerHook : OwinRequestHook
    {
        private readonly OAuthBearerAuthenticationOptions _options;

        public OAuthBearerHook(OAuthBearerAuthenticationOptions options)
        {
            _options = options;
        }

        public override string AuthenticationType => _options.AuthenticationType;

        public override bool Active => true;

        public override ClaimsIdentity Authenticate(OwinContext context)
        {
            var header = context.GetRequestHeader("Authorization");
            if (string.IsNullOrEmpty(header) || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            var ticket = _options.AccessTokenFormat.Unprotect(header.Substring(7).Trim());
            if (ticket?.Identity == null) return null;
            return new ClaimsIdentity(ticket.Identity.Claims, _options.AuthenticationType,
                ticket.Identity.NameClaimType, ticket.Identity.RoleClaimType);
        }
    }
}

namespace Owin
{
    public static class OAuthBearerAuthenticationExtensions
    {
        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
        {
            return app.Use(new OAuthBearerHook(options));
        }
    }
}
