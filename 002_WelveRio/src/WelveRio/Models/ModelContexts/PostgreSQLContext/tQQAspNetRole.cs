/*
 * Maps a role row in the public schema, with its user-role links and an optional one-to-one
 * tQQAspNetUserRoleTemplate that uses the role's Id as its own key.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQAspNetRole", Schema = "public")]
    public class tQQAspNetRole
    {
        public tQQAspNetRole()
        {
            // Starts as an empty set rather than null, so user-role links can be added to a new
            // role before it is saved.
            this.tQQAspNetUserRoles = new HashSet<tQQAspNetUserRole>();
        }
    
        [Key]
        public string Id { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<tQQAspNetUserRole> tQQAspNetUserRoles { get; set; }
        public virtual tQQAspNetUserRoleTemplate tQQAspNetUserRoleTemplate { get; set; }
    }
}
