/*
 * Maps one parameter of a function, tied to its owner through FunctionId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.MySQLContext
{
    [Table("tqqsqlfunctionparameter")]
    public class tqqsqlfunctionparameter
    {
        [Key]
        public int ParameterId { get; set; }

        public int FunctionId { get; set; }

        public string ParameterName { get; set; }

        public string ParameterType { get; set; }

        public string DataType { get; set; }

        public bool IsRequired { get; set; }

        public string DefaultValue { get; set; }

        /// <summary>
        /// ParameterOrder is a plain int. Nothing here keeps its values unique or gapless within
        /// one function, so code that needs parameters in order must sort on it.
        /// </summary>
        public int ParameterOrder { get; set; }

        public string Description { get; set; }

        public string ValidationRule { get; set; }

        // Navigation property
        [ForeignKey("FunctionId")]
        public virtual tqqsqlfunction tqqsqlfunction { get; set; }
    }
}
