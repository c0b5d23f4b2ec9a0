/*
 * Maps one row per role holding the same seven short columns as tQQAspNetUserRole, but keyed by
 * the role alone.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQAspNetUserRoleTemplate", Schema = "public")]
    public class tQQAspNetUserRoleTemplate
    {
        /// <summary>
        /// Serves as both primary key and foreign key to tQQAspNetRole, which makes this a
        /// one-to-one with the role. The capital D differs from RoleId on tQQAspNetUserRole.
        /// </summary>
        [Key]
        public string RoleID { get; set; }
        public short UseQQ { get; set; }
        public short ManageQQ { get; set; }
        public short ManageView { get; set; }
        public short SettingsAdmin { get; set; }
        public short SecurityAdmin { get; set; }
        public short UpdateAppData { get; set; }
        public short ManageFunction { get; set; }
    
        [ForeignKey("RoleID")]
        public virtual tQQAspNetRole tQQAspNetRole { get; set; }
    }
}
