/*
 * Holds password rules under an int Id: a default password, a required length, flags for which
 * character classes are required, and an effective-days count paired with the
 * ApplyPasswordExpiration flag. All of these fields are non-nullable here.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqdefaultpasswordsetting")]
    public class tqqdefaultpasswordsetting
    {
        [Key]
        public int Id { get; set; }
        public string PasswordDefault { get; set; }
        public int RequireLength { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }
        public int PasswordEffectiveDays { get; set; }
        public bool ApplyPasswordExpiration { get; set; }
    }
}
