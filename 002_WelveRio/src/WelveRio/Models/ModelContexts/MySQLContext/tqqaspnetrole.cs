/*
 * Maps a role row with a string Id and a Name. It links to the role's user-role rows and to at
 * most one role template that shares its key.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqaspnetroles")]
    public class tqqaspnetrole
    {
        public tqqaspnetrole()
        {
            // Starts the collection empty so a new role can take user-role rows without a null
            // check.
            this.tqqaspnetuserroles = new HashSet<tqqaspnetuserrole>();
        }
    
        [Key]
        public string Id { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<tqqaspnetuserrole> tqqaspnetuserroles { get; set; }
        public virtual tqqaspnetuserroletemplate tqqaspnetuserroletemplate { get; set; }
    }
}
