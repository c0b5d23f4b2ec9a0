/*
 * Pairs an empty class with a column description that gives the column's name, data type text,
 * table and table column id.
 */
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class QueryViewColumnViewModels
    {

    }

    public class GetQueryViewColumnViewModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Holds the data type as text, not as a bool.
        /// </summary>
        public string IsDataType { get; set; }
        public string ColumnName { get; set; }
        public string Table { get; set; }
        public int TableColumnID { get; set; }
    }
}
