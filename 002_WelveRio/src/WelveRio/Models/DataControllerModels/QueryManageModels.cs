/*
 * Binding models for managing a built query: changing its status or type, adding it, saving its
 * full definition, choosing its source view, cloning it and generating it. The small models
 * identify a query by DatabaseId and SQLExecId. UpdateCreatedQueryBindingModel carries the whole
 * definition at once: header fields, the SQL text split into named segments, pivot and Excel
 * export settings, and five child lists for view columns, selected columns, conditions, parameters
 * and sort order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class QueryManageBindingModels
    {
    }


    /// <summary>
    /// NewStatusId is the status to set on the query named by DatabaseId and SQLExecId.
    /// </summary>
    public class UpdateQueryStatusBindingModel
    {
        public int DatabaseId { get; set; }
        public int SQLExecId { get; set; }
        public int NewStatusId { get; set; }
    }

    public class UpdateQueryTypeBindingModel
    {
        public int DatabaseId { get; set; }
        public int SQLExecId { get; set; }
        public int NewQueryTypeKey { get; set; }
    }

    /// <summary>
    /// Header fields for adding a query; no column, condition or parameter lists are included here.
    /// </summary>
    public class AddCreatedQueryBindingModel
    {
        public int DatabaseId { get; set; }
        public int SQLExecId { get; set; }
        public string SQLName { get; set; }
        public string ProcName { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public string FromObjectName { get; set; }
        public int QuickQueryTypeKey { get; set; }
    }

    public class UpdateCreatedQueryBindingModel
    {
        /// <summary>
        /// Creates all five child lists empty, so a new instance never starts with a null list. An
        /// explicit null from a caller can still replace any of them.
        /// </summary>
        public UpdateCreatedQueryBindingModel()
        {
            ViewColumnsList = new List<GetQueryViewColumnViewModel>();
            QuerySelectedColumnsList = new List<QuerySelectedColumnListBindingModel>();
            QueryConditionsList = new List<QueryConditionListBindingModel>();
            QueryParametersList = new List<QueryParameterListBindingModel>();
            QuerySortsByList = new List<QuerySortByListBindingModel>();
        }

        public int SQLExecId { get; set; }
        public int DatabaseId { get; set; }
        /// <summary>
        /// MaxLength(128) fails validation when the string is longer than 128 characters; null
        /// passes.
        /// </summary>
        [MaxLength(128)]
        public string SQLName { get; set; }
        [MaxLength(128)]
        public string ProcName { get; set; }
        public string SourceServerName { get; set; }
        public string SQLCatalog { get; set; }
        public string SQLSchema { get; set; }
        public string FromObjectName { get; set; }
        /// <summary>
        /// Comment and tip allow up to 1000 characters each under the same rule.
        /// </summary>
        [MaxLength(1000)]
        public string SQLComment { get; set; }
        [MaxLength(1000)]
        public string SQLTip { get; set; }
        public int QuickQueryTypeKey { get; set; }
        public int SQLTypeKey { get; set; }
        public int AppId { get; set; }
        public int? FnId { get; set; }
        public int? StatusId { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public DateTime DateLastChanged { get; set; }
        public bool HasGrouping { get; set; }
        /// <summary>
        /// The procedure's SQL text is held as separate segments, from the drop statement through
        /// the epilogue, rather than as one string.
        /// </summary>
        public string DropStatement { get; set; }
        public string CreateSegment { get; set; }
        public string ParameterSegment { get; set; }
        public string AsBeginInitializeSegment { get; set; }
        public string ProcessParams { get; set; }
        public string SelectStatement { get; set; }
        public string StaticWhere { get; set; }
        public string DynamicWhere { get; set; }
        public string SortBy { get; set; }
        public string ProcEnd { get; set; }
        public string Epilogue { get; set; }
        public string QueryStatus { get; set; }
        /// <summary>
        /// HasPivot is nullable, so null is distinct from false; the pivot fields after it are
        /// plain strings.
        /// </summary>
        public bool? HasPivot { get; set; }
        public string PivotListAggregateOption { get; set; }
        public string PivotListAggregateField { get; set; }
        public string PivotListForField { get; set; }
        public string PivotResultDataOption { get; set; }
        public string PivotResultDataFields { get; set; }
        public string PivotExpressionBlock { get; set; }
        public bool? TwoLevelExport { get; set; }
        public string CollectionId { get; set; }
        public string ExcelTemplateToUse { get; set; }
        /// <summary>
        /// Holds the template file's raw bytes, separate from the ExcelTemplateToUse string.
        /// </summary>
        public byte[] ExcelTemplateToUseBase64 { get; set; }
        public string WorksheetToPopulate { get; set; }
        public int? FirstDataColumn { get; set; }
        public bool? HasFormattedTemplate { get; set; }
        public bool ResultOptionEnabled { get; set; }
        public string DefaultExportFormat { get; set; }

        public List<GetQueryViewColumnViewModel> ViewColumnsList { get; set; }
        public List<QuerySelectedColumnListBindingModel> QuerySelectedColumnsList { get; set; }
        public List<QueryConditionListBindingModel> QueryConditionsList { get; set; }
        public List<QueryParameterListBindingModel> QueryParametersList { get; set; }
        public List<QuerySortByListBindingModel> QuerySortsByList { get; set; }
    }

    /// <summary>
    /// Identifies a source object by name within a database.
    /// </summary>
    public class QueryViewToUseBindingModel
    {
        public int DatabaseId { get; set; }
        public string FromObjectName { get; set; }
    }

    /// <summary>
    /// Clone and generate each need only the database and the query's SQLExecId.
    /// </summary>
    public class CloneCreatedQueryBindingModel
    {
        public int DatabaseId { get; set; }
        public int SQLExecId { get; set; }
    }

    public class GenerateCreatedQueryBindingModel
    {
        public int DatabaseId { get; set; }
        public int SQLExecId { get; set; }
    }

}
