/*
 * Maps a lookup of SQL data type names with a category and an ExcelOK switch. tQQConditionDataType
 * rows link each type to condition types.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQSQLDataType", Schema = "public")]
    public class tQQSQLDataType
    {
        public tQQSQLDataType()
        {
            // Starts empty rather than null, so links can be added to a new instance.
            this.tQQConditionDataTypes = new HashSet<tQQConditionDataType>();
        }
    
        [Key]
        public int DataTypeId { get; set; }
        public string DataType { get; set; }
        public string Category { get; set; }
        public bool ExcelOK { get; set; }
    
        public virtual ICollection<tQQConditionDataType> tQQConditionDataTypes { get; set; }
    }
}
