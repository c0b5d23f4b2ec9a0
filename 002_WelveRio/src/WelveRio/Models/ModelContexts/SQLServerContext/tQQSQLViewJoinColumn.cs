/*
 * Maps one join between two table instances of a saved view in dbo.tQQSQLViewJoinColumn. Each side
 * has a nullable view-table key and a nullable table-column key, and LeftJoinClause and
 * RightJoinClause are strings next to them. JoinTypeId selects a required tQQJoinType, and
 * SQLViewId ties the join to its view.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLViewJoinColumn", Schema = "dbo")]
    public partial class tQQSQLViewJoinColumn
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int SQLViewJoinColumnId { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public Nullable<int> LeftViewTableId { get; set; }
        public Nullable<int> RightViewTableId { get; set; }
        public int SQLViewId { get; set; }
        public int JoinTypeId { get; set; }
        public Nullable<int> LeftTableColumnId { get; set; }
        public Nullable<int> RightTableColumnId { get; set; }
        public string LeftJoinClause { get; set; }
        public string RightJoinClause { get; set; }
    
        [ForeignKey("JoinTypeId")]
        public virtual tQQJoinType tQQJoinType { get; set; }
        [ForeignKey("SQLViewId")]
        public virtual tQQSQLView tQQSQLView { get; set; }
        /// <summary>
        /// Navigation names follow the key names: tQQSQLViewTable and tQQTableColumn are the left
        /// side, and the names ending in 1 are the right side. For example, RightViewTableId 7
        /// loads the view table with id 7 into tQQSQLViewTable1.
        /// </summary>
        [ForeignKey("LeftViewTableId")]
        public virtual tQQSQLViewTable tQQSQLViewTable { get; set; }
        [ForeignKey("RightViewTableId")]
        public virtual tQQSQLViewTable tQQSQLViewTable1 { get; set; }
        [ForeignKey("LeftTableColumnId")]
        public virtual tQQTableColumn tQQTableColumn { get; set; }
        [ForeignKey("RightTableColumnId")]
        public virtual tQQTableColumn tQQTableColumn1 { get; set; }
    }
}
