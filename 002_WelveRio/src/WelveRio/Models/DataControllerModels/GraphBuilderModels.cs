/*
 * Request and response shapes for running a named query for graphing. The request names the query,
 * its parameters, database and query type. The response returns rows as column-name-to-value
 * dictionaries with paging indexes.
 */
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class GraphBuilderRequestModel
    {
        public string QueryName { get; set; }
        public List<EQQParameter> Parameters { get; set; }
        public int DatabaseId { get; set; }
        public QueryType TypeSupported { get; set; }
    }

    public class JSONReponseViewModel
    {
        public List<Dictionary<string, object>> Items { get; set; }
        public string QueryMoreCode { get; set; }
        public int? NextRowIndex { get; set; }
        public int CurrentRowIndex { get; set; }
        public int? TotalItems { get; set; }
        public int RowSize { get; set; }
    }
}
