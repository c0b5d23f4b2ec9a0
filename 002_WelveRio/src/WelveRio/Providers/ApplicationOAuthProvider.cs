using System.Collections.Generic;
using Microsoft.Owin.Security;

namespace WelveRio.Providers
{
    // The sign-in actions issue the bearer token themselves (AccountController.Login); this gives the ticket's properties.
    public static class ApplicationOAuthProvider
    {
        public static AuthenticationProperties CreateProperties(string userName)
        {
            IDictionary<string, string> data = new Dictionary<string, string>
            {
                { "userName", userName }
            };
            return new AuthenticationProperties(data);
        }
    }
}
