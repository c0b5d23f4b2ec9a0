/*
 * Maps a condition type in dbo.tQQConditionType, with a description and a label, to the data types
 * it pairs with through tQQConditionDataType and to the view conditions that use it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQConditionType", Schema = "dbo")]
    public partial class tQQConditionType
    {
        public tQQConditionType()
        {
            // Both collections start empty so new related rows can be added before any load.
            tQQConditionDataTypes = new HashSet<tQQConditionDataType>();
            tQQSQLViewConditions = new HashSet<tQQSQLViewCondition>();
        }
        [Key]
        public int ConditionTypeId { get; set; }
        public string ConditionTypeDesc { get; set; }
        public string Label { get; set; }

        //navigation properties
        public virtual ICollection<tQQConditionDataType> tQQConditionDataTypes { get; set; }
        public virtual ICollection<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
    }
}
