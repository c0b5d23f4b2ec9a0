/*
 * Joins a user to a role with a composite key of UserId then RoleId. Each pairing carries seven
 * byte-valued flags. Both key parts are also foreign keys, one to the user and one to the role.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqaspnetuserroles")]
    public class tqqaspnetuserrole
    {
        [Key]
        [Column(Order = 0)]
        public string UserId { get; set; }
        [Key]
        [Column(Order = 1)]
        public string RoleId { get; set; }
        /// <summary>
        /// These flags are byte columns, not bool. The same seven names appear on
        /// tqqaspnetuserroletemplate, but nothing here copies values from it.
        /// </summary>
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }
    
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("RoleId")]
        public virtual tqqaspnetrole tqqaspnetrole { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("UserId")]
        public virtual tqqaspnetuser tqqaspnetuser { get; set; }
    }
}
