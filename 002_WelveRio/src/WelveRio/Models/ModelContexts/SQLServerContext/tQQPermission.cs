/*
 * Maps a permission name with its int key in dbo.tQQPermission; it has no navigation properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQPermission", Schema = "dbo")]
    public partial class tQQPermission
    {
        [Key]
        public int PermissionId { get; set; }
        public string Permission { get; set; }
    }
}
