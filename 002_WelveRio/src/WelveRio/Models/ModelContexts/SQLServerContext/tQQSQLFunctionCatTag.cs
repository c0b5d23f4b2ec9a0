/*
 * Join entity in dbo.tQQSQLFunctionCatTag linking one SQL function to one category, giving a
 * many-to-many between them; each row has its own Id key and two foreign keys.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLFunctionCatTag", Schema = "dbo")]
    public class tQQSQLFunctionCatTag
    {
        [Key]
        public int Id { get; set; }
        public int FunctionId { get; set; }
        public int FunctionCategoryId { get; set; }

        // Navigation properties
        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }

        [ForeignKey("FunctionCategoryId")]
        public virtual tQQSQLFunctionCategory tQQSQLFunctionCategory { get; set; }
    }
}
