/*
 * Maps an SQL type lookup row, key and name, with the execs of that type in a collection that
 * starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQTypeSQL", Schema = "public")]
    public class tQQTypeSQL
    {
        public tQQTypeSQL()
        {
            this.tQQSQLExecs = new HashSet<tQQSQLExec>();
        }
    
        [Key]
        public int SQLTypeKey { get; set; }
        public string SQLType { get; set; }

        public virtual ICollection<tQQSQLExec> tQQSQLExecs { get; set; }
    }

}
