using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Helpers
{
    // Validates the bearer token a request carries. A request without a token goes on as anonymous
    // (actions decide with [Authorize]/[AllowAnonymous]); a token the token format cannot read
    // (malformed, forged or expired) is answered 401; a valid one goes on to the bearer authentication.
    public class TokenValidationHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var authorization = request.Headers.Authorization;
            if (authorization == null || !string.Equals(authorization.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase))
            {
                return base.SendAsync(request, cancellationToken);
            }

            var ticket = string.IsNullOrWhiteSpace(authorization.Parameter)
                ? null
                : Startup.OAuthBearerOptions?.AccessTokenFormat.Unprotect(authorization.Parameter);
            if (ticket == null)
            {
                return Task.FromResult(request.CreateErrorResponse(HttpStatusCode.Unauthorized, "The access token is invalid or has expired."));
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
