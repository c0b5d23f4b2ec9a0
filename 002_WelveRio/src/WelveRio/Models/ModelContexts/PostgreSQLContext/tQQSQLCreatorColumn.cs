/*
 * Maps one output column of a tQQSQLExec, keyed by the exec id and a sequence number. It holds the
 * column's source and new names, grouping option, data type details, expression and audit fields,
 * plus an optional tQQSQLFunction reached through the nullable FunctionId.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQSQLCreatorColumn", Schema = "public")]
    public class tQQSQLCreatorColumn
    {
        /// <summary>
        /// Order 0 and 1 make SQLExecId the first part of the composite key and SeqNo the second. A
        /// sequence number can repeat across execs but not within one.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public int SQLExecId { get; set; }
        [Key]
        [Column(Order = 1)]
        public int SeqNo { get; set; }
        public string ExcelColumn { get; set; }
        public string ColumnName { get; set; }
        public string NewColumnName { get; set; }
        public string GroupingOption { get; set; }
        public string ISDataType { get; set; }
        public Nullable<int> ISMaxChar { get; set; }
        public Nullable<bool> DisplayOnOutput { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public string Expression { get; set; }
        public string NewColumnDataType { get; set; }
        public string CIROption { get; set; }
        /// <summary>
        /// Nullable, so a column with no function leaves both this and the navigation below null.
        /// </summary>
        public Nullable<int> FunctionId { get; set; }
        /// <summary>
        /// HasFunction is a separate non-nullable bool, and nothing here keeps it consistent with
        /// whether FunctionId is null.
        /// </summary>
        public bool HasFunction { get; set; }
    
        [ForeignKey("SQLExecId")]
        public virtual tQQSQLExec tQQSQLExec { get; set; }
        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }
    }
}
