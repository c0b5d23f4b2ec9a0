/*
 * Joins one SQL function to one category, which gives a many-to-many link between tQQSQLFunction
 * and tQQSQLFunctionCategory through the surrogate Id. Both keys are non-nullable ints, so every
 * tag names exactly one function and one category.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLFunctionCatTag", Schema = "public")]
    public partial class tQQSQLFunctionCatTag
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int Id { get; set; }
        public int FunctionId { get; set; }
        public int FunctionCategoryId { get; set; }

        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }

        [ForeignKey("FunctionCategoryId")]
        public virtual tQQSQLFunctionCategory tQQSQLFunctionCategory { get; set; }
    }
}
