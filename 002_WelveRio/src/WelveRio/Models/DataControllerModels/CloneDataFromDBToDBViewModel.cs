/*
 * Plain data types that report a database-to-database clone: an overall success flag that starts
 * false, a log string, and separate view and query lists of source, target and integer status.
 */
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    public class CloneDataFromRDBMSToRDBMSViewMode
    {
        public bool IsSucess { get; set; } = false;
        public string Log { get; set; }

        public List<CloneResultItem>  Views { get; set; }
        public List<CloneResultItem> Queries { get; set; }

    }
    public class CloneResultItem
    {
        public string Source { get; set; }
        public string Target { get; set; }
        public int Status { get; set; }
    }
}
