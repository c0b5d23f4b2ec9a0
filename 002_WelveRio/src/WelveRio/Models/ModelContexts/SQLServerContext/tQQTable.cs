/*
 * Maps a table catalogued for one database in dbo.tQQTable, with a required DatabaseId. Its
 * columns, and every use of it in saved views, hang off it through the two collections. The
 * constructor starts both collections as empty HashSets.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQTable", Schema = "dbo")]
    public partial class tQQTable
    {
        public tQQTable()
        {
            this.tQQSQLViewTables = new HashSet<tQQSQLViewTable>();
            this.tQQTableColumns = new HashSet<tQQTableColumn>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public int TableId { get; set; }
        public string TableName { get; set; }
        public int DatabaseId { get; set; }
    
        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
        public virtual ICollection<tQQSQLViewTable> tQQSQLViewTables { get; set; }
        public virtual ICollection<tQQTableColumn> tQQTableColumns { get; set; }
    }
}
