/*
 * Maps a query type in dbo.tQQTypeQuery, keyed by QuickQueryTypeKey, with an IsActive flag.
 * Databases link to query types through tQQTypeQueryByDatabase rows, and tQQDatabases is a
 * separate direct collection. The constructor starts all three collections as empty HashSets, so
 * they are never null on a new object.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQTypeQuery", Schema = "dbo")]
    public partial class tQQTypeQuery
    {
        public tQQTypeQuery()
        {
            this.tQQSQLExecs = new HashSet<tQQSQLExec>();
            this.tQQDatabases = new HashSet<tQQDatabase>();
            this.tQQTypeQueryByDatabases = new HashSet<tQQTypeQueryByDatabase>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public int QuickQueryTypeKey { get; set; }
        public string QuickQueryType { get; set; }
        public bool IsActive { get; set; }
    
        public virtual ICollection<tQQSQLExec> tQQSQLExecs { get; set; }
        public virtual ICollection<tQQDatabase> tQQDatabases { get; set; }
        public virtual ICollection<tQQTypeQueryByDatabase> tQQTypeQueryByDatabases { get; set; }
    }
}
