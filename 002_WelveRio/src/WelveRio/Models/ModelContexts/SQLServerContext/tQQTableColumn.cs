/*
 * Maps one column of a catalogued table in dbo.tQQTableColumn. The type details are held in
 * ISDataType and three nullable ints, so details that do not apply can be left empty. Every column
 * belongs to one tQQTable through the required TableId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQTableColumn", Schema = "dbo")]
    public partial class tQQTableColumn
    {
        /// <summary>
        /// Saved views can use a column as an output column, as a condition column or on either
        /// side of a join. The constructor starts all four collections as empty HashSets, so none
        /// of them is null on a new object.
        /// </summary>
        public tQQTableColumn()
        {
            this.tQQSQLViewColumns = new HashSet<tQQSQLViewColumn>();
            this.tQQSQLViewConditions = new HashSet<tQQSQLViewCondition>();
            this.tQQSQLViewJoinColumns = new HashSet<tQQSQLViewJoinColumn>();
            this.tQQSQLViewJoinColumns1 = new HashSet<tQQSQLViewJoinColumn>();
        }
    
        [System.ComponentModel.DataAnnotations.Key]
        public int TableColumnId { get; set; }
        public int TableId { get; set; }
        public string ColumnName { get; set; }
        public string ISDataType { get; set; }
        public Nullable<int> ISMaxChar { get; set; }
        public Nullable<int> ISPrecision { get; set; }
        public Nullable<int> ISScale { get; set; }
    
        public virtual ICollection<tQQSQLViewColumn> tQQSQLViewColumns { get; set; }
        public virtual ICollection<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
        /// <summary>
        /// There are two join collections because a join row refers to a table column once for each
        /// side.
        /// </summary>
        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns { get; set; }
        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns1 { get; set; }
        [ForeignKey("TableId")]
        public virtual tQQTable tQQTable { get; set; }
    }
}
