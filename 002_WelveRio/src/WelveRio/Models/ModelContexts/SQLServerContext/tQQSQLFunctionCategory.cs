/*
 * Entity for a SQL function category in dbo.tQQSQLFunctionCategory with audit fields; its tag
 * collection lists the join rows that attach functions to the category.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLFunctionCategory", Schema = "dbo")]
    public class tQQSQLFunctionCategory
    {
        /// <summary>
        /// Starting with an empty set keeps the tag collection non-null for newly created
        /// categories.
        /// </summary>
        public tQQSQLFunctionCategory()
        {
            tQQSQLFunctionCatTags = new HashSet<tQQSQLFunctionCatTag>();
        }

        [Key]
        public int FunctionCategoryId { get; set; }
        public string FunctionCategory { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }

        // Navigation property for tags using this category
        public virtual ICollection<tQQSQLFunctionCatTag> tQQSQLFunctionCatTags { get; set; }
    }
}
