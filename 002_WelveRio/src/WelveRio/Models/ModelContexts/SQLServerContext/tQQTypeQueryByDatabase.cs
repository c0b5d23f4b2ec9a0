/*
 * Joins databases to query types, with no surrogate id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQTypeQueryByDatabase", Schema = "dbo")]
    public partial class tQQTypeQueryByDatabase
    {
        /// <summary>
        /// The key is the pair (DatabaseId, QuickQueryTypeKey) in that order, so a database lists
        /// each query type at most once. Find(3, 1) looks up database 3 with query type 1.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key, Column(Order = 0)]
        public int DatabaseId { get; set; }
        [System.ComponentModel.DataAnnotations.Key, Column(Order = 1)]
        public int QuickQueryTypeKey { get; set; }
    
        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }
        [ForeignKey("QuickQueryTypeKey")]
        public virtual tQQTypeQuery tQQTypeQuery { get; set; }
    }
}
