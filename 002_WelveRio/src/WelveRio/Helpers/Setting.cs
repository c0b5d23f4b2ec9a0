/*
 * Holds one named setting whose data type and value are kept as text.
 */
using System.Web;

namespace WelveRio.Helpers
{
    public class Setting
    {
        public string Name { get; set; }
        public string DataType { get; set; }
        public string Value { get; set; }
    }
}
