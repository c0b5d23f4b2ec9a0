/*
 * Maps a status lookup row. The class name tQQStatu differs from the table name tQQStatus, and the
 * Table attribute keeps the two paired. Execs and views that carry this StatusId fill the two
 * collections.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQStatus", Schema = "dbo")]
    public partial class tQQStatu
    {
        public tQQStatu()
        {
            this.tQQSQLExecs = new HashSet<tQQSQLExec>();
            this.tQQSQLViews = new HashSet<tQQSQLView>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public int StatusId { get; set; }
        public string StatusDescription { get; set; }
    
        public virtual ICollection<tQQSQLExec> tQQSQLExecs { get; set; }
        public virtual ICollection<tQQSQLView> tQQSQLViews { get; set; }
    }
}
