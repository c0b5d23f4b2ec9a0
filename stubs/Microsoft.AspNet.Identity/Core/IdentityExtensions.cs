// Stand-in for Microsoft.AspNet.Identity.IdentityExtensions.GetUserId (package Microsoft.AspNet.Identity.Core).
using System.Security.Claims;
using System.Security.Principal;

namespace Microsoft.AspNet.Identity
{
    public static class IdentityExtensions
    {
        /// <summary>The user id: the identity's NameIdentifier claim, or null.</summary>
        public static string GetUserId(this IIdentity identity)
        {
            return (identity as ClaimsIdentity)?.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        }
    }
}
