/*
 * Shapes a view's test output, each row a dictionary of string keys to values with a total count,
 * and an exported file as text with its name and type.
 */
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewResultViewModels
    {
    }

    public class ViewResultViewModel
    {
        public string ViewName { get; set; }
        public List<Dictionary<string, object>> Data { get; set; }
        public int TotalItems { get; set; }
    }

    public class ExportTestViewResultViewModel
    {
        /// <summary>
        /// Held as a string rather than as a byte array.
        /// </summary>
        public string FileData { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
    }
}
