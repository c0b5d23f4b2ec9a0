/*
 * Describes one condition type with a description and a Label. Through tqqconditiondatatype rows
 * it reaches the data types it pairs with, and through tqqsqlviewcondition rows it reaches the
 * view conditions that use it.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqconditiontype")]
    public class tqqconditiontype
    {
        public tqqconditiontype()
        {
            // Both collections start empty so a new instance can be filled without null checks.
            this.tqqconditiondatatypes = new HashSet<tqqconditiondatatype>();
            this.tqqsqlviewconditions = new HashSet<tqqsqlviewcondition>();
        }
    
        [Key]
        public int ConditionTypeId { get; set; }
        public string ConditionTypeDesc { get; set; }
        public string Label { get; set; }
    
        public virtual ICollection<tqqconditiondatatype> tqqconditiondatatypes { get; set; }
    
        public virtual ICollection<tqqsqlviewcondition> tqqsqlviewconditions { get; set; }
    }
}
