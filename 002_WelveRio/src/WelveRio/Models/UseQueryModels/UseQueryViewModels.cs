/*
 * Response shapes for running saved queries: paged query lists, a query's detail with parameters
 * and export settings, raw results, exported file data, and Excel export settings.
 * TwoLevelExportInfo extends ExcelExportInfo with a collection id and inherits its column list.
 */
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    public class UseQueryViewModels
    {
    }

    public class GetUseQueriesViewModel
    {
        public int TotalItems { get; set; }

        public int ItemPerPage { get; set; }

        public int CurrentPage { get; set; }
        public List<GetUseQueryViewModel> Data { get; set; }
    }

    public class GetUseQueryViewModel
    {
        public int SQLExecId { get; set; }
        public string SQLName { get; set; }
        public string ProcName { get; set; }
        public string QueryType { get; set; }
        public int QuickQueryTypeKey { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
    }

    public class GetUseQueryDetailViewModel
    {
        public int SQLExecId { get; set; }
        public string SQLName { get; set; }
        public string ProcName { get; set; }
        public string QueryType { get; set; }
        public int QuickQueryTypeKey { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public string ViewStatus { get; set; }
        /// <summary>
        /// Nullable, so null is a third state apart from true and false. ExcelTemplateToUseExist
        /// below works the same way, unlike the plain bool in ExcelExportInfo.
        /// </summary>
        public bool? TwoLevelExport { get; set; }
        public bool HasUploadedTemplate { get; set; }
        public bool? ExcelTemplateToUseExist { get; set; }
        public List<GetQueryParameterViewModel> Params { get; set; }
        public EpilogueBreakDownViewModel EpilogueBreakDown { get; set; }
        public bool ResultOptionEnabled { get; set; }
        public string DefaultExportFormat { get; set; }
    }

    public class UseQueryResultViewModel
    {
        public int TotalItems { get; set; }
        /// <summary>
        /// Rows are string-keyed dictionaries, so any result shape fits without a fixed class.
        /// TotalItems is set separately, and nothing ties it to Data.Count.
        /// </summary>
        public List<Dictionary<string, object>> Data { get; set; }
    }

    public class ExportQueryResultViewModel
    {
        public string FileData { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
    }

    /// <summary>
    /// Combines the result fields and the export fields so one response can carry both the rows and
    /// the file.
    /// </summary>
    public class ExecuteQueryAndExportViewModel
    {
        public int TotalItems { get; set; }
        public List<Dictionary<string, object>> Data { get; set; }
        public string FileData { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
    }

    public class ExcelExportInfo
    {
        /// <summary>
        /// ColumnList starts empty. Since TwoLevelExportInfo has no constructor of its own, its
        /// instances get the same empty list.
        /// </summary>
        public ExcelExportInfo()
        {
            this.ColumnList = new List<TwoLevelExportColumnInfo>();
        }
        public int SQLExecId { get; set; }
        public string ExcelTemplateToUse { get; set; }
        public bool ExcelTemplateToUseExist { get; set; }
        public string WorksheetToPopulate { get; set; }
        /// <summary>
        /// Nullable, so a missing first column is null rather than 0.
        /// </summary>
        public int? FirstDataColumn { get; set; }
        public List<TwoLevelExportColumnInfo> ColumnList { get; set; }
    }

    public class TwoLevelExportInfo : ExcelExportInfo
    {
        public string CollectionId { get; set; }
    }

    public class TwoLevelExportColumnInfo
    {
        public string ExcelColumn { get; set; }
        public string OutputColumnName { get; set; }
        public string CIROption { get; set; }
    }
}
