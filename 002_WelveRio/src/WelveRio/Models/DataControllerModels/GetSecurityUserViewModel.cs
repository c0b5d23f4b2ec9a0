/*
 * Shapes for one user's details and for a paged list of users. The detail constructor creates
 * empty option, database and role lists, so these are non-null on a fresh instance. The paged
 * wrapper pairs a page of details with the total count, page size and current page number.
 */
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    public class GetSecurityUserViewModel
    {
        public GetSecurityUserViewModel()
        {
            SecurityOptions = new List<GetSecurityOptionViewModel>();
            Databases = new List<GetDatabaseViewModel>();
            SecurityRoles = new List<GetSecurityRoleViewModel>();
        }

        public string Id { get; set; }
        public string UserName { get; set; }
        public string OwnName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool ApplyPasswordExpiration { get; set; }
        public bool LockoutEnabled { get; set; }


        public List<GetSecurityOptionViewModel> SecurityOptions { get; set; }
        public List<GetDatabaseViewModel> Databases { get; set; }
        public List<GetSecurityRoleViewModel> SecurityRoles { get; set; }
        public bool IsDefault { get; set; }
    }

    public class GetSecurityUsersViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        /// <summary>
        /// Not initialized, unlike the detail lists, so it stays null until assigned.
        /// </summary>
        public List<GetSecurityUserViewModel> Data { get; set; }

    }
}
