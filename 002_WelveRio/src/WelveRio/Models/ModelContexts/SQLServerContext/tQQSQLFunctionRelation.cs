/*
 * Entity in dbo.tQQSQLFunctionRelation that attaches a SQL function to another query element, with
 * an order index, JSON arguments and notes; FunctionId is required while every target key is
 * nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLFunctionRelation", Schema = "dbo")]
    public class tQQSQLFunctionRelation
    {
        [Key]
        public int RelationId { get; set; }
        public int FunctionId { get; set; }
        /// <summary>
        /// Only the view and exec keys have navigation properties; the condition and column IDs are
        /// stored as bare integers with no mapped relationship in this class.
        /// </summary>
        public int? SQLViewId { get; set; }
        public int? SQLExecId { get; set; }
        public int? SQLViewConditionId { get; set; }
        public int? SQLQueryConditionId { get; set; }
        public int? SQLViewColumnId { get; set; }
        public int? QueryColumnId { get; set; }
        public string RelationType { get; set; }
        public string ArgsJson { get; set; }
        public int OrderIndex { get; set; }
        public string Notes { get; set; }
        public string ApplyFunctionTo { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }

        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }

        [ForeignKey("SQLViewId")]
        public virtual tQQSQLView tQQSQLView { get; set; }

        [ForeignKey("SQLExecId")]
        public virtual tQQSQLExec tQQSQLExec { get; set; }
    }
}
