/*
 * Two small carriers: a view id paired with one column name, and a view's display and SQL names.
 */
using WelveRio.Helpers;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewModel
    {
        public int SQLViewId { get; set; }
        public string ColumnName { get; set; }
    }

    public class UnionAllAnyViewModel
    {
        public string ViewName { get; set; }
        public string SQLName { get; set; }
    }
}
