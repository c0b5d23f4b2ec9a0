/*
 * Stores one set of the seven byte flags per role. RoleID is both the primary key and the foreign
 * key to tqqaspnetrole, so each role has at most one template row.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqaspnetuserroletemplates")]
    public class tqqaspnetuserroletemplate
    {
        [Key]
        public string RoleID { get; set; }
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }
    
        /// <summary>
        /// Because the key is also the foreign key, this class is the dependent side of a
        /// one-to-one link.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("RoleID")]
        public virtual tqqaspnetrole tqqaspnetrole { get; set; }
    }
}
