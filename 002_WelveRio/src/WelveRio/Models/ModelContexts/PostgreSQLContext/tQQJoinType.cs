/*
 * Maps a lookup of join types by id and description, which tQQSQLViewJoinColumn rows refer to.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQJoinType", Schema = "public")]
    public class tQQJoinType
    {
        public tQQJoinType()
        {
            // Starts empty rather than null, so a new join type can take join-column rows at once.
            this.tQQSQLViewJoinColumns = new HashSet<tQQSQLViewJoinColumn>();
        }
    
        [Key]
        public int JoinTypeId { get; set; }
        public string JoinTypeDescription { get; set; }
    
        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns { get; set; }
    }
}
