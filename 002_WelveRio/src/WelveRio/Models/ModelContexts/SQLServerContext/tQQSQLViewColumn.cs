/*
 * Maps one output column of a saved view in dbo.tQQSQLViewColumn. The column can come from a
 * catalogued table column, from CustomColumn text or from an Expression. It can be renamed through
 * NewColumnName and can pass through a SQL function.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLViewColumn", Schema = "dbo")]
    public partial class tQQSQLViewColumn
    {
        /// <summary>
        /// Only SQLViewId is required. The view table, table column and function keys are nullable,
        /// so a column needs nothing but its view.
        /// </summary>
        public int SQLViewId { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public int SQLViewColumnId { get; set; }
        public string ExcelColumn { get; set; }
        public Nullable<int> SQLViewTableId { get; set; }
        public string NewColumnName { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        /// <summary>
        /// DisplayOnOutput is nullable, so a column can be left with no display setting at all.
        /// </summary>
        public Nullable<bool> DisplayOnOutput { get; set; }
        public Nullable<int> TableColumnId { get; set; }
        public string CustomColumn { get; set; }
    
        [ForeignKey("SQLViewId")]
        public virtual tQQSQLView tQQSQLView { get; set; }
        [ForeignKey("SQLViewTableId")]
        public virtual tQQSQLViewTable tQQSQLViewTable { get; set; }
        [ForeignKey("TableColumnId")]
        public virtual tQQTableColumn tQQTableColumn { get; set; }
        public string Expression { get; set; }
        public int? FunctionId { get; set; }
        /// <summary>
        /// HasFunction is stored in its own column, separate from the nullable FunctionId.
        /// </summary>
        public bool HasFunction { get; set; }

        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }
    }
}
