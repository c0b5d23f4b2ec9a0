/*
 * Links a user to a database by tying UserId to tQQAspNetUser and DatabaseId to tQQDatabase. The
 * key is the separate UserDatabaseId, so this class alone allows the same pair to be stored twice.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQUserDatabase", Schema = "public")]
    public class tQQUserDatabase
    {
        [Key]
        public int UserDatabaseId { get; set; }
        public int DatabaseId { get; set; }
        public string UserId { get; set; }

        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }

        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
    }

}
