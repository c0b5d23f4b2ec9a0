/*
 * Entity holding the syntax template and content of a SQL function for one database type, linked
 * to its function by FunctionId, so one function can have several rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLFunctionSyntax", Schema = "dbo")]
    public class tQQSQLFunctionSyntax
    {
        [Key]
        public int SyntaxId { get; set; }
        public int FunctionId { get; set; }
        public string DatabaseType { get; set; }
        public string SyntaxTemplate { get; set; }
        public string FunctionContent { get; set; }

        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }
    }
}
