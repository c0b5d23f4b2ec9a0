/*
 * Identity claim entity with a navigation property back to its owning user.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using System.Web;

namespace WelveRio.Models.ModelContexts.Identity
{
    public class AspNetUserClaim : IdentityUserClaim
    {
        public virtual AspNetUser tqqaspnetuser { get; set; }
    }
}
