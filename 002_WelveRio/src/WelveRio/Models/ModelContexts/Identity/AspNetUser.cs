/*
 * Entity model for an application user, extending IdentityUser with string keys and extra profile
 * fields, and building a claims identity through a UserManager for sign-in.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;

namespace WelveRio.Models.ModelContexts.Identity
{
    public class AspNetUser : IdentityUser<string, AspNetUserLogin, AspNetUserRole, AspNetUserClaim>
    {
        public AspNetUser()
        {
            // Each new instance gets a fresh GUID string as its key, so the Id exists before
            // saving; callers loading an existing user overwrite it.
            Id = Guid.NewGuid().ToString();
        }     
        /// <summary>
        /// Delegates to the manager, so the returned identity carries whatever claims the manager
        /// builds for the given authentication type.
        /// </summary>
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<AspNetUser> manager, string authenticationType)
        {
            // Note the authenticationType must match the one defined in CookieAuthenticationOptions.AuthenticationType
            var userIdentity = await manager.CreateIdentityAsync(this, authenticationType);
            return userIdentity;
        }

        public string OwnName { get; set; }

        public string TokenEmailConfirmed { get; set; }
        public int? DatabaseId { get; set; }
        public bool DefaultPassword { get; set; }

       
        public virtual ICollection<AspNetUserClaim> tqqaspnetuserclaims { get; set; }
        public virtual ICollection<AspNetUserLogin> tqqaspnetuserlogins { get; set; }
        public virtual ICollection<AspNetUserRole> tqqaspnetuserroles { get; set; }
    }
}
