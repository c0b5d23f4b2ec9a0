/*
 * Identity external-login entity with a navigation property back to its owning user.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using System.Web;

namespace WelveRio.Models.ModelContexts.Identity
{
    public class AspNetUserLogin : IdentityUserLogin
    {
        public virtual AspNetUser tQQAspNetUser { get; set; }
    }
}
