/*
 * Request bodies for running a saved query. One holds the query header and its parameter list; the
 * other asks for results exported to a file type, with parameters and an optional Excel template.
 */
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    public class UseQueryBindingModels
    {
    }

    public class GetUseQueryDetailBindingModel
    {
        public int SQLExecId { get; set; }
        public string SQLName { get; set; }
        public string ProcName { get; set; }
        public string QueryType { get; set; }
        public int QuickQueryTypeKey { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public List<GetQueryParameterBindingModel> Params { get; set; }
    }

    public class ExportQueryResultBindingModel
    {
        /// <summary>
        /// EQQParameters starts empty, whereas Params in the detail model stays null until set.
        /// </summary>
        public ExportQueryResultBindingModel()
        {
            this.EQQParameters = new List<EQQParameter>();
        }
        public string FileType { get; set; }
        public string CommandName { get; set; }
        public List<EQQParameter> EQQParameters { get; set; }
        public int DatabaseId { get; set; }
        public int Id { get; set; }
        public string ExcelTemplateToUse { get; set; }
        /// <summary>
        /// A byte array, which common JSON serializers read and write as a base64 string.
        /// </summary>
        public byte[] ExcelTemplateToUseBase64 { get; set; }
        public string SQLName { get; set; }
    }
}
