/*
 * Wraps a list of query sort entries for a bulk update, along with a query status string.
 */
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class UpdateQuerySortsByListViewModel
    {
        public List<GetQuerySortByListViewModel> QuerySortsByList { get; set; }
        public string QueryStatus { get; set; }
    }
}
