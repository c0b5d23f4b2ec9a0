/*
 * Maps per-user password settings for the tQQAspNetUser named in AspNetUserId. It holds an expired
 * flag, an effective period, length and character-class rules, a change request and the password's
 * creation date, along with created and modified times.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQSecurityOption", Schema = "public")]
    public class tQQSecurityOption
    {
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// The row is keyed by its own Id, not by the user, so the mapping allows several rows for
        /// one user. This matches the tQQSecurityOptions collection on tQQAspNetUser.
        /// </summary>
        public string AspNetUserId { get; set; }
        public bool IsPasswordExpired { get; set; }
        public Nullable<int> PasswordEffectiveDays { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public System.DateTime LastModifiedDate { get; set; }
        /// <summary>
        /// The rule columns are nullable, unlike the matching ones in tQQDefaultPasswordSetting, so
        /// null can mark a rule left unset. The name is RequiredLength here and RequireLength
        /// there.
        /// </summary>
        public Nullable<int> RequiredLength { get; set; }
        public Nullable<bool> RequireDigit { get; set; }
        public Nullable<bool> RequireLowerCase { get; set; }
        public Nullable<bool> RequireUpperCase { get; set; }
        public Nullable<bool> RequireNonLetterOrDigit { get; set; }
        public Nullable<bool> RequestChangePassword { get; set; }
        public Nullable<System.DateTime> PasswordCreatedDate { get; set; }
    
        [ForeignKey("AspNetUserId")]
        public virtual tQQAspNetUser tQQAspNetUser { get; set; }
    }
}
