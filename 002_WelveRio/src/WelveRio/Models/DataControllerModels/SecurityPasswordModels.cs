/*
 * Defines the shapes for creating, updating and reading password policy records, a paged list of
 * them, and a create result that holds only an Id. The create, update and read shapes share the
 * same policy fields: a default password, a length, four character-class flags, effective days and
 * an expiration switch. Update and read add an Id. Unlike GetSecurityOptionViewModel,
 * RequireLength and PasswordEffectiveDays are plain ints here, so an unset value is 0 rather than
 * null.
 */
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class SecurityPasswordBindingModels
    {

    }
    public class CreateSecurityPasswordBindingModel
    {
        public string PasswordDefault { get; set; }
        public int RequireLength { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }
        public int PasswordEffectiveDays { get; set; }
        public bool ApplyPasswordExpiration { get; set; }
    }
    /// <summary>
    /// Id picks the record to change; if it is not sent it stays 0.
    /// </summary>
    public class UpdateSecurityPasswordBindingModel
    {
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

    public class SecurityPasswordViewModels
    {

    }
    public class GetSecurityPasswordViewModel
    {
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
    public class GetSecurityPasswordsViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        /// <summary>
        /// Not set here, so Data is null until a caller assigns it.
        /// </summary>
        public List<GetSecurityPasswordViewModel> Data { get; set; }
    }
    /// <summary>
    /// Carries only the key of the record that was created.
    /// </summary>
    public class CreateSecurityPasswordViewModel
    {
        public int Id { get; set; }
    }
}
