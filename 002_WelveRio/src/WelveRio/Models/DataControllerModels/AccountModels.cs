/*
 * Plain data classes that Web API fills from request bodies and serializes into responses. Their
 * annotations drive model validation, whose failures land in ModelState before an action uses the
 * values. Value-type fields that a request omits keep 0 or false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNet.Identity;

namespace WelveRio.Models.DataControllerModels
{
    // Binding and view models of the AccountController actions (sign-in, own profile, users, roles, recovery).

    public class LoginBindingModel
    {
        /// <summary>
        /// [Required] on a string refuses null, empty and whitespace-only values.
        /// </summary>
        [Required]
        public string UserName { get; set; }

        [Required]
        public string Password { get; set; }

        /// <summary>
        /// An int, so a request without DatabaseId binds 0 instead of failing validation.
        /// </summary>
        public int DatabaseId { get; set; }

        public string IPAddress { get; set; }
    }

    // A user's highest level (0 none, 1 View, 2 Use) per role over all the user's roles.
    public class EQQUserRoleLevel
    {
        /// <summary>
        /// Each value is an EQQPermissionLevel number. For example, a user with View in one role
        /// and Use in another has 2 here.
        /// </summary>
        public int ManageQQ { get; set; }
        public int ManageView { get; set; }
        public int SecurityAdmin { get; set; }
        public int SettingsAdmin { get; set; }
        public int UseQQ { get; set; }
        public int UpdateAppData { get; set; }
        public int ManageFunction { get; set; }
    }

    public class LoginResultViewModel
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string OwnName { get; set; }
        public string PhoneNumber { get; set; }
        public string Token { get; set; }
        public string TokenType { get; set; }
        public DateTime Issued { get; set; }
        public string Username { get; set; }
        public DateTime Expires { get; set; }
        public int ExpiresIn { get; set; }
        public double ExpiresTick { get; set; }
        public EQQUserRoleLevel Roles { get; set; }
        public string DisplayName { get; set; }
        public int UsingDatabaseId { get; set; }
        public string UsingServerInstance { get; set; }
        public bool IsDefaultPassword { get; set; }
        public bool IsExpiredPassword { get; set; }
    }

    // The control settings (tQQControl) as the sign-in actions read them: the token lifetime in minutes.
    public class GetSettingControlViewModel
    {
        public int? ExpireTime { get; set; }
    }

    public class RegisterBindingModel
    {
        /// <summary>
        /// [EmailAddress] lets null through, so [Required] is what makes Email mandatory. A
        /// non-null value must still look like an address.
        /// </summary>
        [Required]
        [EmailAddress]
        public string Email { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// Carries only [DataType], which marks the value as a password and adds no validation
        /// rule.
        /// </summary>
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }

        public string OwnName { get; set; }

        public string PhoneNumber { get; set; }
    }

    public class RegisterViewModel
    {
        public string Id { get; set; }
    }

    public class ChangePasswordBindingModel
    {
        [Required]
        [DataType(DataType.Password)]
        public string OldPassword { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string NewPassword { get; set; }

        /// <summary>
        /// [Compare] adds its message whenever the value differs from NewPassword. A missing
        /// confirmation alongside a non-null NewPassword differs too, and fails.
        /// </summary>
        [DataType(DataType.Password)]
        [Compare("NewPassword", ErrorMessage = "The new password and confirmation password do not match.")]
        public string ConfirmPassword { get; set; }
    }

    public class UpdateMyUserBindingModel
    {
        public string OwnName { get; set; }

        [Required]
        [EmailAddress]
        public string Email { get; set; }

        public string PhoneNumber { get; set; }
    }

    // The core of a user as lists and the created user show it.
    public class UserInfoCore
    {
        /// <summary>
        /// Role lists fill only Id and UserName (see NewUserRoleViewModel) and leave the other
        /// three null.
        /// </summary>
        public string Id { get; set; }
        public string UserName { get; set; }
        public string OwnName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class CreateSecurityUserBindingModel
    {
        [Required]
        public string UserName { get; set; }
        public string OwnName { get; set; }
        [Required]
        [EmailAddress]
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// RoleIds and DatabaseIds bind null, not an empty list, when the request omits them.
        /// </summary>
        public List<string> RoleIds { get; set; }
        public List<int> DatabaseIds { get; set; }
        /// <summary>
        /// The new user's password rules. As value types, omitted rules bind 0 or false.
        /// </summary>
        public int RequireLength { get; set; }
        public bool RequireDigit { get; set; }
        public bool RequireLowercase { get; set; }
        public bool RequireUppercase { get; set; }
        public bool RequireNonLetterOrDigit { get; set; }
        public bool ApplyPasswordExpiration { get; set; }
        public int PasswordEffectiveDays { get; set; }
    }

    /// <summary>
    /// Inherits every field and annotation of the create model, so an update must also carry
    /// UserName and a valid Email.
    /// </summary>
    public class UpdateSecurityUserBindingModel : CreateSecurityUserBindingModel
    {
        [Required]
        public string Id { get; set; }
        public bool LockoutEnabled { get; set; }
        public string AdminPassword { get; set; }
        public bool ResetDefaultPassword { get; set; }
    }

    public class UpdateUserPostgreSQLResult
    {
        /// <summary>
        /// Carries two outcomes back from one PostgreSQL update call: an IdentityResult and a
        /// BooleanViewModel.
        /// </summary>
        public IdentityResult PasswordResult { get; set; }
        public BooleanViewModel Result { get; set; }
    }

    public class ResetPasswordDefaultBindingModel
    {
        [Required]
        public string UserId { get; set; }
    }

    public class GetRoleViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class GetRolesViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetRoleViewModel> Data { get; set; }
    }

    public class SendOTPBindingModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }

    public class VerifyOTPBindingModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }

        /// <summary>
        /// Kept as a string, so a code from OTPGenerator such as "012345" keeps its leading zero,
        /// which a number would drop.
        /// </summary>
        [Required]
        public string Otp { get; set; }
    }

    public class ResetPasswordByEmailBindingModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }

        [Required]
        public string UserPassword { get; set; }

        /// <summary>
        /// Has no annotation, so validation does not compare it with UserPassword.
        /// </summary>
        public string ConfirmUserPassword { get; set; }
    }

    public class ResetPasswordByEmailPostgreSQLResult
    {
        public IdentityResult PasswordResult { get; set; }
        public bool Result { get; set; }
    }

    public class GetSecurityOptionsByEmailBindingModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; }
    }
}
