/*
 * Maps a permission name to an int PermissionId and has no navigation properties of its own.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqpermission")]
    public class tqqpermission
    {
        [Key]
        public int PermissionId { get; set; }
        public string Permission { get; set; }
    }
}
