// Stand-in for Microsoft.Owin.Security.IAuthenticationManager (package Microsoft.Owin).
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; set; }

        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);

        void SignOut(params string[] authenticationTypes);

        void Challenge(params string[] authenticationTypes);
    }

    /// <summary>Keeps what the request asked of the authentication middleware (sign-in grant, sign-out, challenge);
    /// the middleware of the matching type acts on it when the request ends.</summary>
    internal class AuthenticationManager : IAuthenticationManager
    {
        private readonly OwinContext _context;

        public AuthenticationManager(OwinContext context)
        {
            _context = context;
        }

        public ClaimsPrincipal User
        {
            get { return _context.User; }
            set { _context.User = value; }
        }

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            var grant = new ClaimsPrincipal(identities);
            _context.Set("security.SignIn", grant);
            _context.Set("security.SignInProperties", properties ?? new AuthenticationProperties());
            var revoked = _context.Get<string[]>("security.SignOut");
            if (revoked != null)
                _context.Set("security.SignOut", revoked.Where(t => identities.All(i => i.AuthenticationType != t)).ToArray());
        }

        public void SignOut(params string[] authenticationTypes)
        {
            var revoked = new List<string>(_context.Get<string[]>("security.SignOut") ?? new string[0]);
            revoked.AddRange(authenticationTypes);
            _context.Set("security.SignOut", revoked.Distinct().ToArray());
            var grant = _context.Get<ClaimsPrincipal>("security.SignIn");
            if (grant != null)
                _context.Set("security.SignIn", new ClaimsPrincipal(grant.Identities.Where(i => !revoked.Contains(i.AuthenticationType))));
        }

        public void Challenge(params string[] authenticationTypes)
        {
            _context.Set("security.Challenge", authenticationTypes);
        }
    }
}
