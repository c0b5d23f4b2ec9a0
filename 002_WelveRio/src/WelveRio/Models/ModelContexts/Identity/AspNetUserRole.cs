/*
 * Identity user-role link entity that adds five byte-valued flag columns per assignment, plus
 * navigation properties to the role and to the user.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using System.Web;

namespace WelveRio.Models.ModelContexts.Identity
{
    public class AspNetUserRole : IdentityUserRole
    {
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public virtual AspNetRole tQQAspNetRole { get; set; }
        public virtual AspNetUser tQQAspNetUser { get; set; }
    }
}
