// Stand-in for the part of Microsoft.Owin middleware this host runs (own contract, replaces OwinMiddleware pipelines).
using System.Security.Claims;

namespace Microsoft.Owin
{
    /// <summary>A middleware as this host runs it: a step at request start and,
    /// for authentication middleware, a way to read the identity of its authentication type from the request.</summary>
    public abstract class OwinRequestHook
    {
        /// <summary>Authentication type handled, or null for middleware that does not authenticate.</summary>
        public virtual string AuthenticationType => null;

        /// <summary>True when the identity found is given to the host as the request's user (Active mode).</summary>
        public virtual bool Active => false;

        public virtual void BeginRequest(OwinContext context) { }

        public virtual ClaimsIdentity Authenticate(OwinContext context) => null;
    }
}
