/*
 * Maps an external login link for a user. The three key columns together identify a row, so one
 * user can hold several provider logins.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQAspNetUserLogin", Schema = "public")]
    public class tQQAspNetUserLogin
    {
        /// <summary>
        /// Column Order fixes each part's place in the composite key: LoginProvider first, then
        /// ProviderKey, then UserId.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string LoginProvider { get; set; }
        [Key]
        [Column(Order = 1)]
        public string ProviderKey { get; set; }
        [Key]
        [Column(Order = 2)]
        public string UserId { get; set; }
    
        [ForeignKey("UserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
    }
}
