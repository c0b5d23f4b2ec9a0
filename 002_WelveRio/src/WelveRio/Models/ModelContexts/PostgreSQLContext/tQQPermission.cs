/*
 * Maps a plain lookup of permission names under int keys, with no links to other entities.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQPermission", Schema = "public")]
    public class tQQPermission
    {
        [Key]
        public int PermissionId { get; set; }
        public string Permission { get; set; }
    }
}
