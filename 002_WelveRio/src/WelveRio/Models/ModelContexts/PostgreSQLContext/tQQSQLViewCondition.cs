/*
 * Maps one filter condition of a view: a condition type, From and To values or a CustomCondition,
 * and an optional view table, source column and function. ConditionTypeId is a non-null int, so
 * every condition must reference a tQQConditionType.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLViewCondition", Schema = "public")]
    public class tQQSQLViewCondition
    {
        public int SQLViewId { get; set; }

        [Key]
        public int SQLViewConditionId { get; set; }
        /// <summary>
        /// SQLViewTableId and TableColumnId are nullable, so a condition may have no view table or
        /// source column, and their navigations then stay null.
        /// </summary>
        public Nullable<int> SQLViewTableId { get; set; }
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

        // Function SQLBuilder Properties
        public Nullable<int> FunctionId { get; set; }
        public bool HasFunction { get; set; }

        [ForeignKey("ConditionTypeId")]
        public virtual tQQConditionType tQQConditionType { get; set; }

        [ForeignKey("SQLViewId")]
        public virtual tQQSQLView tQQSQLView { get; set; }

        [ForeignKey("SQLViewTableId")]
        public virtual tQQSQLViewTable tQQSQLViewTable { get; set; }

        [ForeignKey("TableColumnId")]
        public virtual tQQTableColumn tQQTableColumn { get; set; }

        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }

    }

}
