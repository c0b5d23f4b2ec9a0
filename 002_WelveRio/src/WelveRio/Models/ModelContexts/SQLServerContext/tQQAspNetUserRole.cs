/*
 * Maps the link between a user and a role in dbo.tQQAspNetUserRoles and stores, for that pairing,
 * seven byte-valued permission settings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQAspNetUserRoles", Schema = "dbo")]
    public partial class tQQAspNetUserRole
    {
        /// <summary>
        /// Composite key (UserId, RoleId), ordered by Column Order, so a user holds a given role at
        /// most once.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string UserId { get; set; }

        [Key]
        [Column(Order = 1)]
        public string RoleId { get; set; }
        /// <summary>
        /// Each byte holds 0 to 255; the same seven fields appear on tQQAspNetUserRoleTemplate.
        /// </summary>
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }

        [ForeignKey("RoleId")]
        public virtual tQQAspNetRole tQQAspNetRole { get; set; }

        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
    }
}
