/*
 * Maps a join type, an int key with a description, in dbo.tQQJoinType, and lists the view join
 * column rows that use it; the constructor starts that list empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQJoinType", Schema = "dbo")]
    public partial class tQQJoinType
    {
        public tQQJoinType()
        {
            this.tQQSQLViewJoinColumns = new HashSet<tQQSQLViewJoinColumn>();
        }

        [Key]
        public int JoinTypeId { get; set; }
        public string JoinTypeDescription { get; set; }

        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns { get; set; }
    }
}
