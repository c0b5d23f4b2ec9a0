/*
 * Entity holding byte flag values for one role, keyed by role ID, with a navigation link back to
 * that role and one more flag than a user-role row.
 */
using System.Web;

namespace WelveRio.Models.ModelContexts.Identity
{
    public class AspNetUserRoleTemplate
    {
        public string RoleID { get; set; }
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }

        public virtual AspNetRole tQQAspNetRole { get; set; }
    }
}
