/*
 * Defines the shapes for creating, updating and reading roles, a paged role list, and a create
 * result that holds a string Id. Each shape carries the same seven byte permission fields beside
 * Name. These classes do not limit those values beyond byte's range of 0 to 255. Required on Name,
 * and on Id for updates, makes model validation reject a request that leaves them out.
 */
using Microsoft.AspNet.Identity.EntityFramework;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class SecurityRoleBindingModels
    {

    }

    public class CreateSecurityRoleBindingModel
    {
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Typed as byte, not bool, so values other than 0 and 1 also fit; the same holds for the
        /// other six permission fields.
        /// </summary>
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }
    }

    public class UpdateSecurityRoleBindingModel
    {
        /// <summary>
        /// A string key, matching the Id on GetSecurityRoleViewModel and
        /// CreateSecurityRoleViewModel.
        /// </summary>
        [Required]
        public string Id { get; set; }
        [Required]
        public string Name { get; set; }
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }
    }

    public class SecurityRoleViewModels
    {

    }

    public class GetSecurityRoleViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public byte UseQQ { get; set; }
        public byte ManageQQ { get; set; }
        public byte ManageView { get; set; }
        public byte SettingsAdmin { get; set; }
        public byte SecurityAdmin { get; set; }
        public byte UpdateAppData { get; set; }
        public byte ManageFunction { get; set; }
    }

    public class GetSecurityRolesViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        /// <summary>
        /// Not set here, so Data is null until it is assigned.
        /// </summary>
        public List<GetSecurityRoleViewModel> Data { get; set; }
    }

    public class CreateSecurityRoleViewModel
    {
        public string Id { get; set; }
    }
}
