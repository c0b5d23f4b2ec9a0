/*
 * Lists data type names one per row. The string itself is the key, so each name can appear only
 * once.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqnonexceldatatype")]
    public class tqqnonexceldatatype
    {
        [Key]
        public string NonExportableDataType { get; set; }
    }
}
