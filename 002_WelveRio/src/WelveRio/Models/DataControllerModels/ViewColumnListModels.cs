/*
 * Describes one selected column of a view: its view, table and column ids, column name, new name
 * and table alias, an optional custom column or expression, a display flag, the data type as text,
 * audit fields, and optional function data with category ids and parameter details.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewColumnListBindingModels
    {

    }

    public class ViewColumnListBindingModel
    {
        public int SQLViewId { get; set; }
        public int SQLViewColumnId { get; set; }
        public string ExcelColumn { get; set; }
        public int SQLViewTableId { get; set; }
        /// <summary>
        /// Model validation rejects a new column name longer than 128 characters.
        /// </summary>
        [MaxLength(128)]
        public string NewColumnName { get; set; }
        public string ColumnName { get; set; }
        public string TableAlias { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public DateTime DateLastChanged { get; set; }
        public bool DisplayOnOutput { get; set; }
        public int TableColumnId { get; set; }
        public string CustomColumn { get; set; }
        public string Expression { get; set; }
        public string IsDataType { get; set; }
        /// <summary>
        /// Nullable, and HasFunction is a separate flag; nothing here keeps the two in step.
        /// </summary>
        public int? FunctionId { get; set; }
        public bool HasFunction { get; set; }
        /// <summary>
        /// Neither list is set here, so both can be null.
        /// </summary>
        public List<int> FunctionCategoryIds { get; set; }
        public List<FunctionParamViewBindingModel> FunctionParamInfos { get; set; }
    }
}
