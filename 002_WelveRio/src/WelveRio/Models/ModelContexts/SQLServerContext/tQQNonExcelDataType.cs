/*
 * Maps rows of dbo.tQQNonExcelDataType, each a data type name that is its own key, so a name
 * appears once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQNonExcelDataType", Schema = "dbo")]
    public partial class tQQNonExcelDataType
    {
        [Key]
        public string NonExportableDataType { get; set; }
    }
}
