/*
 * Maps an external login for a user, keyed by LoginProvider, ProviderKey and UserId together.
 * UserId also links the row to tqqaspnetuser.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqaspnetuserlogins")]
    public class tqqaspnetuserlogin
    {
        /// <summary>
        /// Column Order fixes each part's position in the composite key as 0, 1 and 2.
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

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("UserId")]
        public virtual tqqaspnetuser tqqaspnetuser { get; set; }
    }
}
