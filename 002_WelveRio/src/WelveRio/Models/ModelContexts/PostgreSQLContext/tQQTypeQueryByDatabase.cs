/*
 * Links a database to a query type with a composite key of both ids, so each pair can be stored
 * only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQTypeQueryByDatabase", Schema = "public")]
    public class tQQTypeQueryByDatabase
    {
        /// <summary>
        /// Column Order sets the key order to DatabaseId first, then QuickQueryTypeKey. Key lookups
        /// take the values in that order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public int DatabaseId { get; set; }

        [Key]
        [Column(Order = 1)]
        public int QuickQueryTypeKey { get; set; }

        // Navigation properties
        [ForeignKey("DatabaseId")]
        public virtual tQQDatabase tQQDatabase { get; set; }

        [ForeignKey("QuickQueryTypeKey")]
        public virtual tQQTypeQuery tQQTypeQuery { get; set; }
    }

}
