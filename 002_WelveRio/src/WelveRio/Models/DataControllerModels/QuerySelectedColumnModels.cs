/*
 * Binding model for saving one selected output column of a query: source and renamed column names,
 * grouping, data type, display flag, an expression and an optional function with its category ids
 * and parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    #region EQQ_SQLQuerySelectedColumns

    public class QuerySelectedColumnListBindingModels
    {
    }

    public class QuerySelectedColumnListBindingModel
    {
        public int SQLExecId { get; set; }
        public int SeqNo { get; set; }
        public string ExcelColumn { get; set; }
        /// <summary>
        /// MaxLength limits both names to 128 characters; null passes that check.
        /// </summary>
        [MaxLength(128)]
        public string ColumnName { get; set; }
        [MaxLength(128)]
        public string NewColumnName { get; set; }
        public string GroupingOption { get; set; }
        public string IsDataType { get; set; }
        /// <summary>
        /// Nullable, so a missing maximum length is given as null.
        /// </summary>
        public int? ISMaxChar { get; set; }
        public bool DisplayOnOutput { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public DateTime DateLastChanged { get; set; }
        public string Expression { get; set; }
        public string NewColumnDataType { get; set; }
        public string CIROption { get; set; }
        public int? FunctionId { get; set; }
        public bool HasFunction { get; set; }
        /// <summary>
        /// Neither list is initialized, so both are null unless bound.
        /// </summary>
        public List<int> FunctionCategoryIds { get; set; }
        public List<FunctionParamQueryBindingModel> FunctionParamInfos { get; set; }
    }

    public class QuerySelectedColumnListViewModels
    {
    }
    #endregion
}
