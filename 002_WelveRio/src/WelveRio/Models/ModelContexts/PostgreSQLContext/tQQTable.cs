/*
 * Maps a catalogued table in a database: its name, description and IsActive flag. It links to its
 * tQQDatabase by the non-null DatabaseId. Its collections list the table's columns and the view
 * tables that use it, and both are empty on a new instance.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQTable", Schema = "public")]
    public class tQQTable
    {
        public tQQTable()
        {
            this.tQQSQLViewTables = new HashSet<tQQSQLViewTable>();
            this.tQQTableColumns = new HashSet<tQQTableColumn>();
        }
    
        [Key]
        public int TableId { get; set; }
        public int DatabaseId { get; set; }
        public string TableName { get; set; }
        public string TableDescription { get; set; }
        public bool IsActive { get; set; }
    
        public virtual ICollection<tQQSQLViewTable> tQQSQLViewTables { get; set; }
        public virtual ICollection<tQQTableColumn> tQQTableColumns { get; set; }

        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
    }

}
