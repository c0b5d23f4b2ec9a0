/*
 * Describes one filter condition on a view: the view, table, column and condition type ids, a from
 * and to value, an optional custom condition, the column name, alias and type text, audit fields,
 * and optional function data.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewConditionListBindingModels
    {

    }

    public class ViewConditionListBindingModel
    {
        public int SQLViewId { get; set; }
        public int SQLViewConditionId { get; set; }
        public int SQLViewTableId { get; set; }
        /// <summary>
        /// Both bounds are held as strings, whatever the column's type.
        /// </summary>
        public string FromValue { get; set; }
        public string ToValue { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public DateTime DateLastChanged { get; set; }
        public int TableColumnId { get; set; }
        /// <summary>
        /// ConditionTypeId and the ConditionType text are both carried; nothing here keeps them
        /// consistent.
        /// </summary>
        public int ConditionTypeId { get; set; }
        public string CustomCondition { get; set; }
        public string NewColumnDataType { get; set; }
        public string ColumnName { get; set; }
        public string ConditionType { get; set; }
        public string IsDataType { get; set; }
        public string TableAlias { get; set; }
        /// <summary>
        /// Nullable, and separate from HasFunction; the two lists below are not set here and may be
        /// null.
        /// </summary>
        public int? FunctionId { get;set; }
        public bool HasFunction { get; set; }
        public List<int> FunctionCategoryIds { get; set; }
        public List<FunctionParamViewBindingModel> FunctionParamInfos { get; set; }
    }
}
