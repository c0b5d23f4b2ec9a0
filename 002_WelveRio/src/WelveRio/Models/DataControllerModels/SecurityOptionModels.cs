/*
 * Describes one user's password security settings, linked by AspNetUserId: expiry state, effective
 * days, length and character-class rules, a change-request flag, and the times of creation and
 * last change.
 */
using System;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class SecurityOptionViewModels
    {

    }

    public class GetSecurityOptionViewModel
    {
        public int Id { get; set; }
        public string AspNetUserId { get; set; }
        public bool IsPasswordExpired { get; set; }
        /// <summary>
        /// Nullable, unlike the bool rules, which default to false when not set; RequiredLength
        /// below works the same way.
        /// </summary>
        public int? PasswordEffectiveDays { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public int? RequiredLength { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireLowerCase { get; set; }
        public bool RequireUpperCase { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequestChangePassword { get; set; }
    }
}
