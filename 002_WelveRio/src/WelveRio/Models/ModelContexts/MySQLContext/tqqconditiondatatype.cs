/*
 * Links a tqqsqldatatype to a tqqconditiontype and gives each pairing its own int key,
 * ConditionDataTypeId. Both foreign keys are non-nullable ints, so every row needs both ends.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqconditiondatatype")]
    public class tqqconditiondatatype
    {
        [Key]
        public int ConditionDataTypeId { get; set; }
        public int DataTypeId { get; set; }
        public int ConditionTypeId { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("ConditionTypeId")]
        public virtual tqqconditiontype tqqconditiontype { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("DataTypeId")]
        public virtual tqqsqldatatype tqqsqldatatype { get; set; }
    }
}
