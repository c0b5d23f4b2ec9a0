/*
 * Joins one function to one category through the FunctionId and FunctionCategoryId foreign keys
 * named by the attributes below. The key is the separate Id, so this class alone does not stop the
 * same pair from being stored twice.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.MySQLContext
{
    [Table("tqqsqlfunctioncattag")]
    public class tqqsqlfunctioncattag
    {
        [Key]
        public int Id { get; set; }

        public int FunctionId { get; set; }

        public int FunctionCategoryId { get; set; }

        // Navigation properties
        [ForeignKey("FunctionId")]
        public virtual tqqsqlfunction tqqsqlfunction { get; set; }

        [ForeignKey("FunctionCategoryId")]
        public virtual tqqsqlfunctioncategory tqqsqlfunctioncategory { get; set; }
    }
}
