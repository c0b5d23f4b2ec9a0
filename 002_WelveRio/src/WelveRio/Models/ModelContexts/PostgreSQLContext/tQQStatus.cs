/*
 * Maps a status lookup row, a key and its description, together with the execs and views that
 * reference it. Both collections start empty so a status can be used before saving.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQStatus", Schema = "public")]
    public class tQQStatus
    {
        public tQQStatus()
        {
            this.tQQSQLExecs = new HashSet<tQQSQLExec>();
            this.tQQSQLViews = new HashSet<tQQSQLView>();
        }

        [Key]
        public int StatusId { get; set; }
        public string StatusDescription { get; set; }

        public virtual ICollection<tQQSQLExec> tQQSQLExecs { get; set; }
        public virtual ICollection<tQQSQLView> tQQSQLViews { get; set; }

    }

}
