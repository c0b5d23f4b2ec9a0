/*
 * Maps a per-role set of the same seven byte permission settings that tQQAspNetUserRole stores per
 * user, kept in dbo.tQQAspNetUserRoleTemplates.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQAspNetUserRoleTemplates", Schema = "dbo")]
    public partial class tQQAspNetUserRoleTemplate
    {
        /// <summary>
        /// RoleID is both the key and the foreign key to the role, which makes the link one to one.
        /// </summary>
        [Key]
        public string RoleID { get; set; }
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }

        [ForeignKey("RoleID")]
        public virtual tQQAspNetRole tQQAspNetRole { get; set; }
    }
}
