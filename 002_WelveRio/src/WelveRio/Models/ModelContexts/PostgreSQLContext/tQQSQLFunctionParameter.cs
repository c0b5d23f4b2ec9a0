/*
 * Describes one argument of a SQL function in public.tQQSQLFunctionParameter. Every parameter
 * belongs to exactly one function through the non-nullable FunctionId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLFunctionParameter", Schema = "public")]
    public partial class tQQSQLFunctionParameter
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int ParameterId { get; set; }
        public int FunctionId { get; set; }
        public string ParameterName { get; set; }
        public string ParameterType { get; set; }
        public string DataType { get; set; }
        public bool IsRequired { get; set; }
        public string DefaultValue { get; set; }
        /// <summary>
        /// Position of the argument. The function's collection is an unordered HashSet, so callers
        /// sort by this value: rows with orders 2 and 1 come out as the order-1 row first.
        /// </summary>
        public int ParameterOrder { get; set; }
        public string Description { get; set; }
        public string ValidationRule { get; set; }

        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }
    }
}
