/*
 * Maps a query type lookup row with an IsActive flag. It reaches databases both through a direct
 * tQQDatabases collection and through tQQTypeQueryByDatabase link rows, and it also lists the
 * execs of this type. All three collections start empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQTypeQuery", Schema = "public")]
    public class tQQTypeQuery
    {
        public tQQTypeQuery()
        {
            this.tQQSQLExecs = new HashSet<tQQSQLExec>();
            this.tQQDatabases = new HashSet<tQQDatabase>();
            this.tQQTypeQueryByDatabases = new HashSet<tQQTypeQueryByDatabase>();
        }

        [Key]
        public int QuickQueryTypeKey { get; set; }
        public string QuickQueryType { get; set; }
        public bool IsActive { get; set; }

        public virtual ICollection<tQQSQLExec> tQQSQLExecs { get; set; }
        public virtual ICollection<tQQDatabase> tQQDatabases { get; set; }
        public virtual ICollection<tQQTypeQueryByDatabase> tQQTypeQueryByDatabases { get; set; }
    }

}
