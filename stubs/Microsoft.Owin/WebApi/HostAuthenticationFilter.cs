// Stand-in for System.Web.Http.HostAuthenticationFilter and SuppressDefaultHostAuthentication (package Microsoft.AspNet.WebApi.Owin).
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using Microsoft.Owin.Host.SystemWeb;

namespace System.Web.Http
{
    /// <summary>Authentication filter: the request's principal becomes the identity that the app's middleware of
    /// one authentication type finds in the request (e.g. a valid bearer token); otherwise it stays as it is.</summary>
    public class HostAuthenticationFilter : IAuthenticationFilter
    {
        private readonly string _authenticationType;

        public HostAuthenticationFilter(string authenticationType)
        {
            _authenticationType = authenticationType ?? throw new ArgumentNullException(nameof(authenticationType));
        }

        public bool AllowMultiple => true;

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            var identity = OwinHttpModule.GetContext(context.Request).AuthenticateType(_authenticationType);
            if (identity != null)
                context.Principal = new ClaimsPrincipal(identity);
            return Task.FromResult(0);
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken) => Task.FromResult(0);
    }

    public static class HostAuthenticationExtensions
    {
        /// <summary>Makes Web API ignore the principal the host set (cookie, Windows or Active middleware),
        /// so only authentication filters decide who the caller is.</summary>
        public static void SuppressDefaultHostAuthentication(this HttpConfiguration configuration)
        {
            configuration.MessageHandlers.Insert(0, new SuppressHostPrincipalHandler());
        }

        private class SuppressHostPrincipalHandler : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var anonymous = new ClaimsPrincipal(new ClaimsIdentity());
                var requestContext = request.GetRequestContext();
                if (requestContext != null) requestContext.Principal = anonymous;
                Thread.CurrentPrincipal = anonymous;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
