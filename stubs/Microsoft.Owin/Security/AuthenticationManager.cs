// Stand-in for Microsoft.Owin.Security.IAuthenticationManager (package Microsoft.Owin).
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; }

        void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities);

        void SignOut(params string[] authenticationTypes);

        void Challenge(params string[] authenticationTypes);
    }

    /// <summary>Keeps in the request's environment what the request asked of the authentication middleware
    /// (sign-in grant, sign-out, challenge). This app runs no middleware that acts on them: its bearer tokens are
    /// issued by the sign-in actions themselves.</summary>
    internal class AuthenticationManager : IAuthenticationManager
    {
        private readonly OwinContext _context;

        public AuthenticationManager(OwinContext context)
        {
            _context = context;
        }

        public ClaimsPrincipal User => _context.User;

        public void SignIn(AuthenticationProperties properties, params ClaimsIdentity[] identities)
        {
            _context.Set("security.SignIn", new ClaimsPrincipal(identities));
            _context.Set("security.SignInProperties", properties ?? new AuthenticationProperties());
        }

        public void SignOut(params string[] authenticationTypes)
        {
            _context.Set("security.SignOut", authenticationTypes);
        }

        public void Challenge(params string[] authenticationTypes)
        {
            _context.Set("security.Challenge", authenticationTypes);
        }
    }
}
