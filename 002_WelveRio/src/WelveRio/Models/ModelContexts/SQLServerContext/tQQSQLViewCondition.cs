/*
 * Maps one filter on a saved view in dbo.tQQSQLViewCondition. A filter is a required condition
 * type applied to a table column, with FromValue and ToValue strings or a CustomCondition text,
 * and optionally a SQL function.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLViewCondition", Schema = "dbo")]
    public partial class tQQSQLViewCondition
    {
        /// <summary>
        /// SQLViewId and ConditionTypeId are the only required keys. The view table, table column
        /// and function keys are nullable.
        /// </summary>
        public int SQLViewId { get; set; }
        [System.ComponentModel.DataAnnotations.Key]
        public int SQLViewConditionId { get; set; }
        public Nullable<int> SQLViewTableId { get; set; }
        /// <summary>
        /// Both values are strings whatever the data type of the filtered column, and
        /// NewColumnDataType is a string as well.
        /// </summary>
        public string FromValue { get; set; }
        public string ToValue { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public Nullable<int> TableColumnId { get; set; }
        public int ConditionTypeId { get; set; }
        public string CustomCondition { get; set; }
        public string NewColumnDataType { get; set; }
    
        [ForeignKey("ConditionTypeId")]
        public virtual tQQConditionType tQQConditionType { get; set; }
        [ForeignKey("SQLViewId")]
        public virtual tQQSQLView tQQSQLView { get; set; }
        [ForeignKey("SQLViewTableId")]
        public virtual tQQSQLViewTable tQQSQLViewTable { get; set; }
        [ForeignKey("TableColumnId")]
        public virtual tQQTableColumn tQQTableColumn { get; set; }
        public int? FunctionId { get; set; }
        /// <summary>
        /// HasFunction is stored in its own column, separate from the nullable FunctionId.
        /// </summary>
        public bool HasFunction { get; set; }
        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }
    }
}
