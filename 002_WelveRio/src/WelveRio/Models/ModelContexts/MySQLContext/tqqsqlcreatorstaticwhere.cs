/*
 * Holds one fixed filter condition of a tqqsqlexec, keyed by SQLExecId then CreatorSeq. Each row
 * names a column, a ConditionType string and a FromValue and ToValue pair. It also records the
 * ISDataType, max length, precision and scale of that column, and may link to a tqqsqlfunction.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqsqlcreatorstaticwhere")]
    public class tqqsqlcreatorstaticwhere
    {
        [Key]
        [Column(Order = 0)]
        public int SQLExecId { get; set; }
        [Key]
        [Column(Order = 1)]
        public int CreatorSeq { get; set; }
        public string ColumnName { get; set; }
        public string ConditionType { get; set; }
        /// <summary>
        /// Both bounds are stored as strings whatever the column's data type.
        /// </summary>
        public string FromValue { get; set; }
        public string ToValue { get; set; }
        public string ISDataType { get; set; }
        public Nullable<int> ISMaxChar { get; set; }
        public Nullable<int> ISPrecision { get; set; }
        public Nullable<int> ISScale { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        /// <summary>
        /// Nullable foreign key for the tqqsqlfunction navigation; HasFunction is stored on its
        /// own.
        /// </summary>
        public Nullable<int> FunctionId { get; set; }
        public bool HasFunction { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("SQLExecId")]
        public virtual tqqsqlexec tqqsqlexec { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("FunctionId")]
        public virtual tqqsqlfunction tqqsqlfunction { get; set; }
    }
}
