/*
 * Maps an SQL type lookup in dbo.tQQTypeSQL, keyed by SQLTypeKey. Execs of that type fill
 * tQQSQLExecs, which the constructor starts as an empty HashSet.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQTypeSQL", Schema = "dbo")]
    public partial class tQQTypeSQL
    {
        public tQQTypeSQL()
        {
            this.tQQSQLExecs = new HashSet<tQQSQLExec>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public int SQLTypeKey { get; set; }
        public string SQLType { get; set; }
    
        public virtual ICollection<tQQSQLExec> tQQSQLExecs { get; set; }
    }
}
