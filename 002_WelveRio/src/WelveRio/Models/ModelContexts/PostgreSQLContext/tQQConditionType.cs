/*
 * Maps a lookup of condition types with a description and a label. tQQConditionDataType rows link
 * each type to data types, and tQQSQLViewCondition rows refer to it.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQConditionType", Schema = "public")]
    public class tQQConditionType
    {
        /// <summary>
        /// Both collections start as empty sets, so a new instance can take child rows without a
        /// null check.
        /// </summary>
        public tQQConditionType()
        {
            this.tQQConditionDataTypes = new HashSet<tQQConditionDataType>();
            this.tQQSQLViewConditions = new HashSet<tQQSQLViewCondition>();
        }
    
        [Key]
        public int ConditionTypeId { get; set; }
        public string ConditionTypeDesc { get; set; }
        public string Label { get; set; }
    
        public virtual ICollection<tQQConditionDataType> tQQConditionDataTypes { get; set; }
        public virtual ICollection<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
    }
}
