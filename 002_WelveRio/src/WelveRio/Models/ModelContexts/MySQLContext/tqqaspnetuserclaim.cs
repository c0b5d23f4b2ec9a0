/*
 * Maps one claim type and value pair held by a user. Id is the int key, and UserId is the string
 * foreign key that the navigation below resolves to tqqaspnetuser.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqaspnetuserclaims")]
    public class tqqaspnetuserclaim
    {
        [Key]
        public int Id { get; set; }
        public string UserId { get; set; }
        public string ClaimType { get; set; }
        public string ClaimValue { get; set; }
    
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("UserId")]
        public virtual tqqaspnetuser tqqaspnetuser { get; set; }
    }
}
