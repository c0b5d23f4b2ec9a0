/*
 * Maps a row of default password rules: a default password, a required length, four
 * character-class switches, and an expiry period with its own on/off flag.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQDefaultPasswordSetting", Schema = "public")]
    public class tQQDefaultPasswordSetting
    {
        [Key]
        public int Id { get; set; }
        public string PasswordDefault { get; set; }
        public int RequireLength { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }
        /// <summary>
        /// Non-nullable, unlike tQQSecurityOption.PasswordEffectiveDays, so this row always holds a
        /// number of days.
        /// </summary>
        public int PasswordEffectiveDays { get; set; }
        public bool ApplyPasswordExpiration { get; set; }
    }
}
