/*
 * Holds one function's SyntaxTemplate and FunctionContent for a given DatabaseType, so one
 * function can carry a different form for each database.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.MySQLContext
{
    [Table("tqqsqlfunctionsyntax")]
    public class tqqsqlfunctionsyntax
    {
        [Key]
        public int SyntaxId { get; set; }

        public int FunctionId { get; set; }

        public string DatabaseType { get; set; }

        public string SyntaxTemplate { get; set; }

        public string FunctionContent { get; set; }

        // Navigation property
        [ForeignKey("FunctionId")]
        public virtual tqqsqlfunction tqqsqlfunction { get; set; }
    }
}
