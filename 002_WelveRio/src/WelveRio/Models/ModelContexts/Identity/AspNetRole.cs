/*
 * Entity model for an identity role, extending IdentityRole with a string key, holding the
 * user-role rows that point at it and one role template.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.ModelContexts.Identity
{
    public class AspNetRole : IdentityRole<string, AspNetUserRole>
    {
        public AspNetRole()
        {
            tqqaspnetuserroles = new HashSet<AspNetUserRole>();
        }    

        public virtual ICollection<AspNetUserRole> tqqaspnetuserroles { get; set; }
        public virtual AspNetUserRoleTemplate tqqaspnetuserroletemplate { get; set; }
    }
}
