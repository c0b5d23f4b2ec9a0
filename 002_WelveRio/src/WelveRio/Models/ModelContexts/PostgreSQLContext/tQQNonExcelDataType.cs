/*
 * Maps a one-column lookup whose string value is itself the key, so each listed data type can
 * appear only once.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQNonExcelDataType", Schema = "public")]
    public class tQQNonExcelDataType
    {
        [Key]
        public string NonExportableDataType { get; set; }
    }
}
