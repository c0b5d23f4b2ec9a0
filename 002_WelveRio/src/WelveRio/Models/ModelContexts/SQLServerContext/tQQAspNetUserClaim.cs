/*
 * Maps one claim, a type and value pair, in dbo.tQQAspNetUserClaims to its owning user through
 * UserId; the separate int Id key lets a user hold repeated claims.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQAspNetUserClaims", Schema = "dbo")]
    public class tQQAspNetUserClaim
    {
        [Key]
        public int Id { get; set; }
        public string UserId { get; set; }
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }

        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
    }
}
