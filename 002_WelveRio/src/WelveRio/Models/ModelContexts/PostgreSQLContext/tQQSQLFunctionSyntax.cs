/*
 * Holds one database-specific form of a SQL function. A function can therefore carry a different
 * SyntaxTemplate and FunctionContent for each DatabaseType it supports, each as its own row tied
 * by FunctionId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLFunctionSyntax", Schema = "public")]
    public partial class tQQSQLFunctionSyntax
    {
        [System.ComponentModel.DataAnnotations.Key]
        public int SyntaxId { get; set; }
        public int FunctionId { get; set; }
        public string DatabaseType { get; set; }
        public string SyntaxTemplate { get; set; }
        public string FunctionContent { get; set; }

        [ForeignKey("FunctionId")]
        public virtual tQQSQLFunction tQQSQLFunction { get; set; }
    }
}
