/*
 * Attaches a SQL function to a place where it is applied. Each possible target has its own
 * nullable id: a view, an exec, a view or query condition, or a view or query column.
 * RelationType, ApplyFunctionTo and ArgsJson are free strings that describe how the function is
 * applied. OrderIndex ranks several relations against each other. Only FunctionId is required, so
 * a row may name none of the targets.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLFunctionRelation", Schema = "public")]
    public partial class tQQSQLFunctionRelation
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int RelationId { get; set; }
        public int FunctionId { get; set; }
        public Nullable<int> SQLViewId { get; set; }
        public Nullable<int> SQLExecId { get; set; }
        public Nullable<int> SQLViewConditionId { get; set; }
        public Nullable<int> SQLQueryConditionId { get; set; }
        public Nullable<int> SQLViewColumnId { get; set; }
        public Nullable<int> QueryColumnId { get; set; }
        public string RelationType { get; set; }
        public string ArgsJson { get; set; }
        public int OrderIndex { get; set; }
        public string Notes { get; set; }
        public string ApplyFunctionTo { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }

        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }

        /// <summary>
        /// Of the six target ids, only SQLViewId and SQLExecId have navigation properties. The
        /// others are plain nullable ints with no mapped relationship.
        /// </summary>
        [ForeignKey("SQLViewId")]
        public virtual tQQSQLView tQQSQLView { get; set; }

        [ForeignKey("SQLExecId")]
        public virtual tQQSQLExec tQQSQLExec { get; set; }
    }
}
