/*
 * Maps one use of a table inside a saved view, in dbo.tQQSQLViewTable. The same tQQTable can
 * therefore appear more than once in a view, under different TableAlias values. Columns,
 * conditions and joins refer to this row by its SQLViewTableId, and the constructor starts their
 * four collections as empty HashSets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLViewTable", Schema = "dbo")]
    public partial class tQQSQLViewTable
    {
        public tQQSQLViewTable()
        {
            this.tQQSQLViewColumns = new HashSet<tQQSQLViewColumn>();
            this.tQQSQLViewConditions = new HashSet<tQQSQLViewCondition>();
            this.tQQSQLViewJoinColumns = new HashSet<tQQSQLViewJoinColumn>();
            this.tQQSQLViewJoinColumns1 = new HashSet<tQQSQLViewJoinColumn>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public int SQLViewTableId { get; set; }
        public int SQLViewId { get; set; }
        public string TableAlias { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public int TableId { get; set; }
        /// <summary>
        /// IsControllingTable is a nullable flag and OrderIndex is a required int. Neither is
        /// forced to be unique within a view by this mapping.
        /// </summary>
        public Nullable<bool> IsControllingTable { get; set; }
        public int OrderIndex { get; set; }
    
        [ForeignKey("SQLViewId")]
        public virtual tQQSQLView tQQSQLView { get; set; }
        public virtual ICollection<tQQSQLViewColumn> tQQSQLViewColumns { get; set; }
        public virtual ICollection<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
        /// <summary>
        /// There are two join collections because a join row references view tables twice, once for
        /// each side. tQQSQLViewJoinColumns1 is the second of those references.
        /// </summary>
        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns { get; set; }
        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns1 { get; set; }
        [ForeignKey("TableId")]
        public virtual tQQTable tQQTable { get; set; }
    }
}
