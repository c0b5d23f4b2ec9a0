/*
 * Maps the link between one user and one role, keyed by that pair. It carries seven short
 * (smallint) columns for the link, whose names match those on tQQAspNetUserRoleTemplate, which is
 * keyed by role alone.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQAspNetUserRole", Schema = "public")]
    public class tQQAspNetUserRole
    {
        /// <summary>
        /// Order 0 and 1 make UserId the first part of the composite key and RoleId the second.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string UserId { get; set; }
        [Key]
        [Column(Order = 1)]
        public string RoleId { get; set; }
        /// <summary>
        /// Stored as short, not bool, and the code puts no limit on which numbers go in.
        /// </summary>
        public short UseQQ { get; set; }
        public short ManageQQ { get; set; }
        public short ManageView { get; set; }
        public short SettingsAdmin { get; set; }
        public short SecurityAdmin { get; set; }
        public short UpdateAppData { get; set; }
        public short ManageFunction { get; set; }
    
        [ForeignKey("RoleId")]
        public virtual tQQAspNetRole tQQAspNetRole { get; set; }
        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
    }
}
