/*
 * Shapes for listing, reading and updating saved queries. The paged list wraps summary rows. The
 * detail model carries the query's identity, audit fields, script segments, pivot and export
 * settings, and six child lists that its constructor creates empty. Two detail members are
 * computed on each read instead of being stored: the template flag, from the template name, and
 * the wrapper character, from a helper. The smaller types return success flags with a status, a
 * query id, a view's column list or a generated script.
 */
using System;
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    public class QueryManageViewModels
    {
    }

    public class GetQueriesManageViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        /// <summary>
        /// Not initialized, so it stays null until assigned, unlike the child lists of the detail
        /// model.
        /// </summary>
        public List<GetQueryManageViewModel> Data { get; set; }

    }

    public class GetQueryManageViewModel
    {
        public int SQLExecId { get; set; }

        public string SQLName { get; set; }

        public string ProcName { get; set; }

        public string FromObjectName { get; set; }

        public string QueryType { get; set; }

        public int QuickQueryTypeKey { get; set; }

        public int StatusId { get; set; }

        public string QueryStatus { get; set; }

        public string ViewStatus { get; set; }

        public int SQLViewId { get; set; }

        /// <summary>
        /// Set independently of SQLViewId. Nothing here ties the two together.
        /// </summary>
        public bool IsCreatedView { get; set; }

        public string SQLTip { get; set; }
    }

    public class AddCreatedQueryViewModel 
    {
        public int SQLExecId { get; set; }
    }

    public class GetCreatedQueryDetailViewModel   
    {
        /// <summary>
        /// All six child lists start empty, so code can add to them or iterate them without null
        /// checks. EpilogueBreakDown is not created here.
        /// </summary>
        public GetCreatedQueryDetailViewModel()
        {
            ViewColumnsList = new List<GetQueryViewColumnViewModel>();
            QuerySelectedColumnsList = new List<GetQuerySelectedColumnListViewModel>();
            QueryConditionsList = new List<GetQueryConditionListViewModel>();
            QueryParametersList = new List<GetQueryParameterListViewModel>();
            QuerySortsByList = new List<GetQuerySortByListViewModel>();
            QueryParametersExecList = new List<GetQueryParameterExecListViewModel>();
        }

        public int SQLExecId { get; set; }

        public string SQLName { get; set; }

        public string ProcName { get; set; }

        public string SourceServerName { get; set; }

        public string SQLCatalog { get; set; }

        public string SQLSchema { get; set; }

        public string FromObjectName { get; set; }

        public int SQLViewId { get; set; }

        public bool IsCreatedView { get; set; }

        public string SQLComment { get; set; }

        public string SQLTip { get; set; }

        public int QuickQueryTypeKey { get; set; }

        public int SQLTypeKey { get; set; }

        public int AppId { get; set; }

        /// <summary>
        /// Nullable, so a missing value stays null instead of becoming 0.
        /// </summary>
        public int? FnId { get; set; }

        public int? StatusId { get; set; }

        public string CreatedBy { get; set; }

        public DateTime DateCreated { get; set; }

        public string ChangedBy { get; set; }

        public DateTime DateLastChanged { get; set; }

        public bool HasGrouping { get; set; }

        /// <summary>
        /// DropStatement through Epilogue are separate strings held as given. Nothing in this class
        /// joins them into a script.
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

        public string ViewStatus { get; set; }

        /// <summary>
        /// Nullable bool with three states: true, false, or null when not set.
        /// </summary>
        public bool? HasPivot { get; set; }

        public string PivotListAggregateOption { get; set; }

        public string PivotListAggregateField { get; set; }

        public string PivotListForField { get; set; }

        public string PivotResultDataOption { get; set; }

        public string PivotResultDataFields { get; set; }

        public string PivotExpressionBlock { get; set; }

        /// <summary>
        /// Nullable like HasPivot, so null is distinct from false.
        /// </summary>
        public bool? TwoLevelExport { get; set; }

        public string CollectionId { get; set; }

        public string ExcelTemplateToUse { get; set; }

        public string WorksheetToPopulate { get; set; }

        /// <summary>
        /// Null means no column was given. It does not default to 0.
        /// </summary>
        public int? FirstDataColumn { get; set; }

        /// <summary>
        /// Derived only from ExcelTemplateToUse: null or "" gives false, and any other string, even
        /// " ", gives true. The empty setter discards assigned values, so a bound value of true
        /// cannot override an empty template name.
        /// </summary>
        public bool HasFormattedTemplate { 
            get {
                return string.IsNullOrEmpty(ExcelTemplateToUse) ? false : true;
            }
            set {}
        }
        public bool ResultOptionEnabled { get; set; }

        public string DefaultExportFormat { get; set; }

        public List<GetQueryViewColumnViewModel> ViewColumnsList { get; set; }

        public List<GetQuerySelectedColumnListViewModel> QuerySelectedColumnsList { get; set; }

        public List<GetQueryConditionListViewModel> QueryConditionsList { get; set; }

        public List<GetQueryParameterListViewModel> QueryParametersList { get; set; }

        public List<GetQuerySortByListViewModel> QuerySortsByList { get; set; }

        public List<GetQueryParameterExecListViewModel> QueryParametersExecList { get; set; }

        /// <summary>
        /// Has no setter and is fetched from Helpers.Utility.GetObjectWrapperChar() on every read,
        /// so it is never stored on the instance.
        /// </summary>
        public GetObjectWrapperCharacter ObjectWrapperCharacter { 
            get
            {
                return Helpers.Utility.GetObjectWrapperChar();
            }
        }

        /// <summary>
        /// Left null by the constructor until assigned.
        /// </summary>
        public EpilogueBreakDownViewModel EpilogueBreakDown { get; set; }
    }

    public class UpdateQueryBasicInformationViewModel 
    {
        public bool IsSuccess { get; set; }
        public string QueryStatus { get; set; }
    }

    /// <summary>
    /// Has the same members as UpdateQueryBasicInformationViewModel but is a separate type.
    /// </summary>
    public class UpdateQueryEpilogueViewModel   
    {
        public bool IsSuccess { get; set; }
        public string QueryStatus { get; set; }
    }

    public class QueryViewToUseViewModel 
    {
        public List<GetQueryViewColumnViewModel> ViewColumnsList { get; set; }
    }

    public class CloneCreatedQueryViewModel 
    {
        public int SQLExecId { get; set; }
    }

    public class GenerateCreatedQueryViewModel 
    {
        /// <summary>
        /// The generated text, returned together with IsSuccess.
        /// </summary>
        public string Script { get; set; }

        public bool IsSuccess { get; set; }
    }

    public class EpilogueBreakDownViewModel 
    {
        public bool IsOpenApplicationPage { get; set; }
        /// <summary>
        /// The URL and its fallback each carry a separate validity flag. Neither flag is computed
        /// from its URL here.
        /// </summary>
        public string ApplicationURL { get; set; }
        public bool IsValidApplicationURL { get; set; }
        public string ApplicationURLFallback { get; set; }
        public bool IsValidApplicationURLFallback { get; set; }
        public string PageName { get; set; }
        public string RecordSource { get; set; }
        public string PrimaryKeyName { get; set; }        
    }
}
