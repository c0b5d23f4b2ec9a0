/*
 * Defines a paged list of a view's selected tables. Each table has an optional view table id, a
 * name, an alias and its columns. Each column has an id, data type text, a name, a table and a
 * table column id.
 */
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewSelectedTableListViewModels
    {

    }

    public class GetViewSelectedTablesListViewModel
    {
        public GetViewSelectedTablesListViewModel()
        {
            // Data starts empty, so a page with no tables holds an empty list; the nested Columns
            // list gets no such start and can be null.
            this.Data = new List<GetViewSelectedTableListViewModel>();
        }
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetViewSelectedTableListViewModel> Data { get; set; }
    }
    public class GetViewSelectedTableListViewModel
    {
        /// <summary>
        /// Nullable, so a table entry may have no view table id.
        /// </summary>
        public int? SQLViewTableId { get; set; }
        public string Table { get; set; }
        public string TableAlias { get; set; }
        public List<GetViewSelectedTableColumnListViewModel> Columns { get; set; }
    }

    /// <summary>
    /// Has the same fields as GetQueryViewColumnViewModel but is a separate type.
    /// </summary>
    public class GetViewSelectedTableColumnListViewModel
    {
        public int Id { get; set; }
        public string IsDataType{ get; set; }
        public string ColumnName { get; set; }
        public string Table { get; set; }
        public int TableColumnID { get; set; }
    }
}
