/*
 * Defines the shape for updating a user's role assignment, the read shape for an assignment, and a
 * paged list of them. The update names the user and the role by string id, both Required, and
 * carries the seven byte permission fields also found on the role models. The read shape nests the
 * user as UserInfoCore and the role as GetSecurityRoleViewModel, so permission values appear on
 * the assignment and also inside tQQAspNetRole.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class UserRoleBindingModels
    {

    }

    public class UpdateUserRoleBindingModel
    {
        [Required]
        public string UserId { get; set; }
        [Required]
        public string RoleId { get; set; }
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }
    }

    public class UserRoleViewModels
    {

    }
    public class GetUserRoleViewModel
    {
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }
        /// <summary>
        /// Neither nested object is set here, so both stay null until assigned.
        /// </summary>
        public UserInfoCore tQQAspNetUser { get; set; }
        public GetSecurityRoleViewModel tQQAspNetRole { get; set; }
        public bool IsDefault { get; set; }
    }

    public class GetUserRolesViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetUserRoleViewModel> Data { get; set; }
    }
}
