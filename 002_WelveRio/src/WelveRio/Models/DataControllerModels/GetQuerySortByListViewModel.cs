/*
 * Describes one sort entry of a query: the column, its sort type, its place in OrderIndex, and who
 * created and last changed it, and when.
 */
using System;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class GetQuerySortByListViewModel
    {
        public int SQLExecId { get; set; }
        public int CreatorSeq { get; set; }
        public string ColumnName { get; set; }
        public string SortType { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public DateTime DateLastChanged { get; set; }
        public int OrderIndex { get; set; }
    }
}
