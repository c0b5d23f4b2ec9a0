/*
 * Maps a pairing row in dbo.tQQConditionDataType that links one condition type to one SQL data
 * type under its own int key, forming a many-to-many link between tQQConditionType and
 * tQQSQLDataType.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQConditionDataType", Schema = "dbo")]
    public class tQQConditionDataType
    {
        [Key]
        public int ConditionDataTypeId { get; set; }
        public int DataTypeId { get; set; }
        public int ConditionTypeId { get; set; }

        //navigation properties
        [ForeignKey("ConditionTypeId")]
        public virtual tQQConditionType tQQConditionType { get; set; }

        [ForeignKey("DataTypeId")]
        public virtual tQQSQLDataType tQQSQLDataType { get; set; }
    }
}
