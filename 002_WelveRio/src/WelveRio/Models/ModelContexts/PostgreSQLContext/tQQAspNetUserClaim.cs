/*
 * Maps one claim, a type and value pair, owned by the user whose Id is in UserId. It is keyed by
 * its own int Id rather than by the user and the claim type.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQAspNetUserClaim", Schema = "public")]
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
