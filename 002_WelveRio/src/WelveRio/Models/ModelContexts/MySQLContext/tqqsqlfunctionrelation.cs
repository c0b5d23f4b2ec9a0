/*
 * Records that a function is applied somewhere, with ArgsJson arguments, an OrderIndex, a
 * RelationType and an ApplyFunctionTo target. FunctionId is required, while the six target ids are
 * nullable, so one row can point at a view, an exec, a condition or a column.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.MySQLContext
{
    [Table("tqqsqlfunctionrelation")]
    public class tqqsqlfunctionrelation
    {
        [Key]
        public int RelationId { get; set; }

        public int FunctionId { get; set; }

        public Nullable<int> SQLViewId { get; set; }

        public Nullable<int> SQLExecId { get; set; }

        /// <summary>
        /// These four ids have no navigation property in this class, so loading them yields only
        /// the number, not the related row.
        /// </summary>
        public Nullable<int> SQLViewConditionId { get; set; }

        public Nullable<int> SQLQueryConditionId { get; set; }

        public Nullable<int> SQLViewColumnId { get; set; }

        public Nullable<int> QueryColumnId { get; set; }

        public string RelationType { get; set; }

        public string ArgsJson { get; set; }

        public int OrderIndex { get; set; }

        public string Notes { get; set; }

        public string ApplyFunctionTo { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        // Navigation properties
        [ForeignKey("FunctionId")]
        public virtual tqqsqlfunction tqqsqlfunction { get; set; }

        [ForeignKey("SQLViewId")]
        public virtual tqqsqlview tqqsqlview { get; set; }

        [ForeignKey("SQLExecId")]
        public virtual tqqsqlexec tqqsqlexec { get; set; }
    }
}
