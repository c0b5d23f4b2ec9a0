/*
 * Maps a link row that pairs a tQQConditionType with a tQQSQLDataType, each through its own int
 * foreign key, under a separate surrogate key.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQConditionDataType", Schema = "public")]
    public class tQQConditionDataType
    {
        [Key]
        public int ConditionDataTypeId { get; set; }
        /// <summary>
        /// Both foreign keys are non-nullable ints, so every row must name a data type and a
        /// condition type.
        /// </summary>
        public int DataTypeId { get; set; }
        public int ConditionTypeId { get; set; }
    
        [ForeignKey("ConditionTypeId")]
        public virtual tQQConditionType tQQConditionType { get; set; }
        [ForeignKey("DataTypeId")]
        public virtual tQQSQLDataType tQQSQLDataType { get; set; }
    }
}
