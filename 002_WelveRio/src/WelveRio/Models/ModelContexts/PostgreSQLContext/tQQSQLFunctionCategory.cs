/*
 * Maps a named function category in public.tQQSQLFunctionCategory, with creation and modification
 * columns. Functions reach a category through tQQSQLFunctionCatTag rows. The constructor starts
 * that collection as an empty HashSet, so tags can be added to a new category before it is saved.
 * ModifiedDate is nullable, so an unedited category can leave it empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLFunctionCategory", Schema = "public")]
    public partial class tQQSQLFunctionCategory
    {
        public tQQSQLFunctionCategory()
        {
            this.tQQSQLFunctionCatTags = new HashSet<tQQSQLFunctionCatTag>();
        }

        [System.ComponentModel.DataAnnotations.Key]
        public int FunctionCategoryId { get; set; }
        public string FunctionCategory { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }

        public virtual ICollection<tQQSQLFunctionCatTag> tQQSQLFunctionCatTags { get; set; }
    }
}
