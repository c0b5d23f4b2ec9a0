/*
 * Request and response shapes for defining the joins of a created view: the columns of one table,
 * foreign-key ON-clause candidates, and the saved table list together with the whole view state
 * sent back after an update. ItemIndex and TableIndex appear on both a request and its response,
 * so the caller can match each answer to the row that asked for it.
 */
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    // Columns of a table offered when defining a join (ON clause) of a created view (pQQGetTableInformation / fQQGetTableInformation).
    public class GetColumnForTableDefineOnClauseBindingModel
    {
        public int DatabaseId { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Marks whether the table sits on the right side of the join being defined; the response
        /// has the same shape for either side.
        /// </summary>
        public bool IsRightTable { get; set; }
        public int ItemIndex { get; set; }
    }

    public class GetColumnForTableDefineOnClauseViewModel
    {
        public int TableColumnId { get; set; }
        public string ColumnName { get; set; }
        public string DataType { get; set; }
    }

    public class GetColumnsForTableDefineOnClauseViewModel
    {
        public List<GetColumnForTableDefineOnClauseViewModel> Columns { get; set; }
        /// <summary>
        /// ItemIndex comes back alongside the column list, tying the list to the item that asked
        /// for it.
        /// </summary>
        public int ItemIndex { get; set; }
    }

    // Join (ON clause) candidates between a table and the tables already in the view, from foreign keys (pQQSearchingFKRelationShip).
    public class GetOnClauseBindingModel
    {
        public int DatabaseId { get; set; }
        public string TargetTable { get; set; }
        public string TargetAlias { get; set; }
        /// <summary>
        /// These are plain strings, not lists, so every table already in the view travels in one
        /// value, with its aliases in one more.
        /// </summary>
        public string RelatingTables { get; set; }
        public string RelatingAliases { get; set; }
        public int TableIndex { get; set; }
    }

    public class GetOnClauseRelationshipViewModel
    {
        /// <summary>
        /// OnClause holds the whole condition as text, and the four fields below hold its two sides
        /// separately.
        /// </summary>
        public string OnClause { get; set; }
        public string LeftTableAlias { get; set; }
        public string LeftColumnName { get; set; }
        public string RightTableAlias { get; set; }
        public string RightColumnName { get; set; }
    }

    public class GetOnClauseRelationshipsViewModel
    {
        public List<GetOnClauseRelationshipViewModel> OnClauses { get; set; }
        public int TableIndex { get; set; }
    }

    // The tables of a created view as saved and returned by UpdateTableList.
    public class ViewTableListBindingModel
    {
        public int SQLViewTableId { get; set; }
        public int TableId { get; set; }
        public string TableName { get; set; }
        public string TableAlias { get; set; }
        /// <summary>
        /// Starts as an empty list, so a table with no joins reads as empty, not null.
        /// </summary>
        public List<ViewJoinColumnBindingModel> JoinColumn { get; set; } = new List<ViewJoinColumnBindingModel>();
    }

    /// <summary>
    /// Every list starts empty and never null, so a caller can enumerate any part of the view's
    /// state without checks; ViewStatus is plain text.
    /// </summary>
    public class UpdateViewTablesListViewModel
    {
        public List<GetViewTableListViewModel> ViewControllingTableList { get; set; } = new List<GetViewTableListViewModel>();
        public List<GetViewTableListViewModel> ViewDependentTableList { get; set; } = new List<GetViewTableListViewModel>();
        public List<GetViewSelectedTableListViewModel> ViewSelectedTablesList { get; set; } = new List<GetViewSelectedTableListViewModel>();
        public List<GetViewColumnListViewModel> ViewSelectedColumnsList { get; set; } = new List<GetViewColumnListViewModel>();
        public List<GetViewConditionListViewModel> ViewConditionsList { get; set; } = new List<GetViewConditionListViewModel>();
        public string ViewStatus { get; set; }
    }
}
