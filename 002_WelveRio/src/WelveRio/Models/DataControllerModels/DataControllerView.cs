/*
 * Plain data carriers for building and editing SQL views: column, condition, join and table rows,
 * paged list wrappers, and detail records for created and imported views. It also holds the small
 * result objects returned after an update, clone or script generation. Most types hold only
 * auto-properties. The logic sits in GetViewJoinColumnViewModel.OnClause, which assembles a join's
 * equality text, and in GetCreatedViewDetailViewModel.ObjectWrapperCharacter, which asks Utility
 * for the identifier wrappers on every read. Detail models create their child lists in their
 * constructors so callers can add items at once; lists left out of a constructor stay null until
 * assigned.
 */
using System;
using System.Collections.Generic;
using WelveRio.Helpers;

namespace WelveRio.Models.DataControllerModels
{
    /// <summary>
    /// One selected output column of a view. FunctionId is nullable and HasFunction is a separate
    /// flag, and nothing in this class keeps the two in step. FunctionParamInfos starts as an empty
    /// list, but FunctionCategoryIds and FunctionArgs stay null until set.
    /// </summary>
    public class GetViewColumnListViewModel
    {
        public int SQLViewId { get; set; }
        public int SQLViewColumnId { get; set; }
        public string ExcelColumn { get; set; }
        public int SQLViewTableId { get; set; }
        public string NewColumnName { get; set; }
        public string ColumnName { get; set; }
        public string TableAlias { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Non-nullable, so an unset date is DateTime.MinValue rather than null; the same holds for
        /// DateLastChanged and the other DateTime properties in this file.
        /// </summary>
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public bool DisplayOnOutput { get; set; }
        public int TableColumnId { get; set; }
        public string CustomColumn { get; set; }
        public string Expression { get; set; }
        public string IsDataType { get; set; }
        public int? FunctionId { get; set; }
        public bool HasFunction { get; set; }
        public List<int> FunctionCategoryIds { get; set; }
        public SQLViewFunctionArgNode FunctionArgs { get; set; }
        public List<FunctionParamViewBindingModel> FunctionParamInfos { get; set; } = new List<FunctionParamViewBindingModel>();
    }

    /// <summary>
    /// Result after saving a view's column list: the saved columns together with the view's status
    /// text.
    /// </summary>
    public class UpdateViewColumnsListViewModel
    {
        public List<GetViewColumnListViewModel> ViewSelectedColumnsList { get; set; }
        public string ViewStatus { get; set; }
    }

    /// <summary>
    /// Has no members; the condition list types follow it.
    /// </summary>
    public class ViewConditionListViewModels
    {

    }

    /// <summary>
    /// Paging numbers sit beside the rows in Data, and nothing here checks that Data.Count agrees
    /// with ItemPerPage or TotalItems. The other list wrappers in these files use the same shape.
    /// </summary>
    public class GetViewConditionsListViewModel
    {
        public int TotalItems { get; set; }

        public int ItemPerPage { get; set; }

        public int CurrentPage { get; set; }
        public List<GetViewConditionListViewModel> Data { get; set; }
    }

    /// <summary>
    /// One filter condition of a view, with FromValue and ToValue kept as text whatever the column
    /// type. As with the column model, FunctionParamInfos starts empty while FunctionCategoryIds
    /// and FunctionArgs start null.
    /// </summary>
    public class GetViewConditionListViewModel
    {
        public int SQLViewId { get; set; }
        public int SQLViewConditionId { get; set; }
        public int SQLViewTableId { get; set; }
        public string FromValue { get; set; }
        public string ToValue { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public int TableColumnId { get; set; }
        public int ConditionTypeId { get; set; }
        public string CustomCondition { get; set; }
        public string NewColumnDataType { get; set; }
        public string ColumnName { get; set; }
        public string ConditionType { get; set; }
        public string ConditionTypeDesc { get; set; }
        public string IsDataType { get; set; }
        public string TableAlias { get; set; }
        public int? FunctionId { get; set; }
        public bool HasFunction { get; set; }
        public List<int> FunctionCategoryIds { get; set; }
        public SQLViewFunctionArgNode FunctionArgs { get; set; }
        public List<FunctionParamViewBindingModel> FunctionParamInfos { get; set; } = new List<FunctionParamViewBindingModel>();
    }

    public class UpdateViewConditionsListViewModel
    {
        public List<GetViewConditionListViewModel> ViewConditionsList { get; set; }
        public string ViewStatus { get; set; }
    }

    public class ViewDatabaseTableListViewModels
    {

    }

    public class GetViewDatabaseTablesListViewModel
    {
        public int TotalItems { get; set; }

        public int ItemPerPage { get; set; }

        public int CurrentPage { get; set; }
        public List<GetViewDatabaseTableListViewModel> Data { get; set; }
    }

    /// <summary>
    /// Table and Type are both free text; no set of allowed Type values is fixed here.
    /// </summary>
    public class GetViewDatabaseTableListViewModel
    {
        public string Table { get; set; }
        public string Type { get; set; }
    }

    public class ViewJoinColumnViewModels
    {

    }

    public class GetViewJoinColumnsViewModel
    {
        public int TotalItems { get; set; }

        public int ItemPerPage { get; set; }

        public int CurrentPage { get; set; }
        public List<GetViewJoinColumnViewModel> Data { get; set; }
    }

    /// <summary>
    /// One join between two tables of a view. Each side is given by its view table id, column id,
    /// alias, table and column names, plus optional clause text.
    /// </summary>
    public class GetViewJoinColumnViewModel
    {
        public int SQLViewJoinColumnId { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public DateTime DateLastChanged { get; set; }
        public int LeftViewTableId { get; set; }
        public int RightViewTableId { get; set; }
        public int SQLViewId { get; set; }
        public int JoinTypeId { get; set; }
        public string JoinType { get; set; }
        public int LeftTableColumnId { get; set; }
        public int RightTableColumnId { get; set; }
        public string LeftJoinClause { get; set; }
        public string RightJoinClause { get; set; }
        public string LeftTableAlias { get; set; }
        public string RightTableAlias { get; set; }
        public string LeftTableName { get; set; }
        public string RightTableName { get; set; }
        public string LeftColumnName { get; set; }
        public string RightColumnName { get; set; }
        /// <summary>
        /// Has no setter and is computed on each read. It uses the stored clause text only when
        /// both sides have it; if either is null or empty, it builds a bracketed alias.column pair
        /// for each side. Example: aliases a and b with columns Id and AId give [a].[Id]=[b].[AId].
        /// With LeftJoinClause x.Id and RightJoinClause y.AId, it gives x.Id=y.AId. The square
        /// brackets are written here and do not come from ObjectWrapperCharacter.
        /// </summary>
        public string OnClause
        {
            get
            {
                if (string.IsNullOrEmpty(LeftJoinClause) || string.IsNullOrEmpty(RightJoinClause))
                    return $"[{LeftTableAlias}].[{LeftColumnName}]=[{RightTableAlias}].[{RightColumnName}]";
                else
                    return $"{LeftJoinClause}={RightJoinClause}";
            }
        }
    }

    /// <summary>
    /// FailedItemIndex defaults to 0, which is also the first item's index, so read IsSuccess
    /// before relying on it.
    /// </summary>
    public class DefineClauseDataTypeColumnViewModel
    {
        public bool IsSuccess { get; set; }

        public int FailedItemIndex { get; set; }
    }

    public class ViewManageViewModels
    {

    }

    public class GetViewsManageViewModel
    {
        public int TotalItems { get; set; }

        public int ItemPerPage { get; set; }

        public int CurrentPage { get; set; }
        public List<GetViewManageViewModel> Data { get; set; }
    }

    public class GetViewManageViewModel
    {
        public int SQLViewId { get; set; }
        public string SQLName { get; set; }
        public string ViewName { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public string ViewType { get; set; }
        public int StatusId { get; set; }
        public string Status { get; set; }
        public bool IsCreatedView { get; set; }
        public bool IsUnionAll { get; set; }
        public string SQLCatalog { get; set; }
        /// <summary>
        /// The setter is internal, so only code in the same assembly can assign this list.
        /// </summary>
        public List<GetQueryViewColumnViewModel> ViewColumnsList { get; internal set; }
    }

    /// <summary>
    /// Full detail of a view built from tables, columns and conditions. The constructor gives every
    /// list property an empty list, so a fresh instance exposes no null list unless a caller
    /// assigns one.
    /// </summary>
    public class GetCreatedViewDetailViewModel
    {
        public GetCreatedViewDetailViewModel()
        {
            this.DatabaseTablesList = new List<GetViewDatabaseTableListViewModel>();
            this.ViewControllingTableList = new List<GetViewTableListViewModel>();
            this.ViewDependentTableList = new List<GetViewTableListViewModel>();
            this.ViewSelectedTablesList = new List<GetViewSelectedTableListViewModel>();
            this.ViewSelectedColumnsList = new List<GetViewColumnListViewModel>();
            this.ViewConditionsList = new List<GetViewConditionListViewModel>();
            this.QueryUsingViewList = new List<GetQueryUsingViewViewModel>();
        }
        public int SQLViewId { get; set; }
        public string SQLName { get; set; }
        public string ViewName { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public string ViewType { get; set; }
        public int StatusId { get; set; }
        public string Status { get; set; }
        public bool IsCreatedView { get; set; }
        public string ViewContent { get; set; }
        public string SQLCatalog { get; set; }
        public string CreatedBy { get; set; }
        public string ChangedBy { get; set; }
        public string SourceServerName { get; set; }
        public string SQLSchema { get; set; }
        public int AppId { get; set; }
        public int? FnId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateLastChanged { get; set; }
        public string SourceDatabaseIDs { get; set; }
        public string DropStatement { get; set; }
        public string CreateSegment { get; set; }
        public bool IncludeViews { get; set; }
        public bool IsUnionAll { get; set; }
        public List<GetViewDatabaseTableListViewModel> DatabaseTablesList { get; set; }
        public List<GetViewTableListViewModel> ViewControllingTableList { get; set; }
        public List<GetViewTableListViewModel> ViewDependentTableList { get; set; }
        public List<GetViewSelectedTableListViewModel> ViewSelectedTablesList { get; set; }
        public List<GetViewColumnListViewModel> ViewSelectedColumnsList { get; set; }
        public List<GetViewConditionListViewModel> ViewConditionsList { get; set; }
        public List<GetQueryUsingViewViewModel> QueryUsingViewList { get; set; }

        /// <summary>
        /// Has no setter and no backing field. Each read calls Utility.GetObjectWrapperChar()
        /// again, so the value follows what that helper returns at the time, not anything stored on
        /// the view.
        /// </summary>
        public GetObjectWrapperCharacter ObjectWrapperCharacter { get 
            {
                return Utility.GetObjectWrapperChar();
            } }
    }

    public class AddCreatedViewViewModel
    {
        public int SQLViewId { get; set; }
    }

    public class CloneCreatedViewViewModel
    {
        public int SQLViewId { get; set; }
    }

    public class GenerateCreatedViewViewModel
    {
        public string Script { get; set; }
        public bool IsSuccess { get; set; }
    }

    public class UpdateBasicInformationViewModel
    {
        public bool IsSuccess { get; set; }
        public string ViewStatus { get; set; }
    }

    /// <summary>
    /// Shares the header fields of GetCreatedViewDetailViewModel but has none of its table, column
    /// or condition lists, nor IncludeViews. Only QueryUsingViewList is created in the constructor.
    /// </summary>
    public class GetImportedViewDetailViewModel
    {
        public GetImportedViewDetailViewModel()
        {
            this.QueryUsingViewList = new List<GetQueryUsingViewViewModel>();
        }
        public int SQLViewId { get; set; }
        public string SQLName { get; set; }
        public string ViewName { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public string ViewType { get; set; }
        public int StatusId { get; set; }
        public string Status { get; set; }
        public bool IsCreatedView { get; set; }
        public string ViewContent { get; set; }
        public string SQLCatalog { get; set; }
        public string CreatedBy { get; set; }
        public string ChangedBy { get; set; }
        public string SourceServerName { get; set; }
        public string SQLSchema { get; set; }
        public int AppId { get; set; }
        public int? FnId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateLastChanged { get; set; }
        public string SourceDatabaseIDs { get; set; }
        public string DropStatement { get; set; }
        public string CreateSegment { get; set; }
        public bool IsUnionAll { get; set; }
        public List<GetQueryUsingViewViewModel> QueryUsingViewList { get; set; }
    }


    /// <summary>
    /// Returned after saving an imported view: the success flag, the new status text and the saved
    /// content.
    /// </summary>
    public class UpdateImportedViewViewModel
    {
        public bool IsSuccess { get; set; }
        public string ViewStatus { get; set; }
        public string ViewContent { get; set; }
    }

    public class CreateImportedViewViewModel
    {
        public int SQLViewId { get; set; }
    }

    public class ImportedViewInfoViewModel
    {
        public string ViewName { get; set; }
        public string SQLName { get; set; }
    }

    /// <summary>
    /// One entry in the list of views offered for use, with the status given both as an id and as
    /// text.
    /// </summary>
    public class ViewToUseViewModel
    {
        public int SQLViewId { get; set; }
        public string ViewName { get; set; }
        public string SQLName { get; set; }
        public string ViewStatus { get; set; }
        public int StatusId { get; set; }
    }

    public class GetViewsToUseViewModel
    {
        public List<ViewToUseViewModel> Data { get; set; }
    }

    /// <summary>
    /// A query that uses a given view, listed on the view detail so its status shows beside its id.
    /// </summary>
    public class GetQueryUsingViewViewModel
    {
        public string SQLName { get; set; }
        public int SQLExecId { get; set; }
        public int StatusId { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Holds the left and right wrapper strings for object names, together with the database system
    /// they belong to. The only constructor takes all three, so no instance starts with them unset,
    /// though the setters allow later change.
    /// </summary>
    public class GetObjectWrapperCharacter
    {
        public GetObjectWrapperCharacter(string leftWrapper, string rightWrapper, Constants.DBSystemName dBSystemName)
        {
            this.LeftWrapper = leftWrapper;
            this.RightWrapper = rightWrapper;
            this.DBSystemName = dBSystemName;
        }
        public string LeftWrapper { get; set; }
        public string RightWrapper { get; set; }
        public Constants.DBSystemName DBSystemName { get; set; }
    }
}
