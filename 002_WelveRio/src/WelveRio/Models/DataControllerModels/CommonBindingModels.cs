/*
 * Request-body shapes made only of auto-properties with no validation attributes: object names to
 * sync, query and view ids with a database id, and source and target database ids with an
 * overwrite flag.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class CommonBindingModels
    {
    }

    public class SyncSFObjectBindingModel
    {
        public List<string> ObjectNames { get; set; }
    }

    public class ExportViewsAndQueriesBindingModel
    {
        public List<int> QueryIds { get; set; }
        public List<int> ViewIds { get; set; }
        public int DatabaseId { get; set; } 
    }

    public class CloneDataFromDBToDBBindingModel
    {
        public int SourceDatabaseId { get; set; }
        public int TargetDatabaseId { get; set; }
        public bool Overwrite { get; set; }
    }
}
