/*
 * Export result with a success flag that starts false, a Base64 string, and file data, type and
 * name settable only within this assembly.
 */
namespace WelveRio.Models.DataControllerModels
{
    public class ExportViewsAndQueriesViewModel
    {
        public bool IsSucess { get; set; } = false;
        public string ExportBase64 { get; set; }
        public object FileData { get; internal set; }
        public string FileType { get; internal set; }
        public string FileName { get; internal set; }
    }
}
