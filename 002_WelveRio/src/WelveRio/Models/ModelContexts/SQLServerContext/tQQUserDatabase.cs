/*
 * Links one user to one database through the surrogate key UserDatabaseId. Because the key is not
 * the user-database pair itself, the same pair can be stored under several ids.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQUserDatabase", Schema = "dbo")]
    public partial class tQQUserDatabase
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int UserDatabaseId { get; set; }
        public int DatabaseId { get; set; }
        public string UserId { get; set; }
    
        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
    }
}
