/*
 * Maps one named function category. Its tag collection is the category side of the many-to-many
 * link that tqqsqlfunctioncattag rows form with tqqsqlfunction.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace WelveRio.Models.ModelContexts.MySQLContext
{
    [Table("tqqsqlfunctioncategory")]
    public class tqqsqlfunctioncategory
    {
        /// <summary>
        /// Starts with an empty tag set so tags can be added before the category is saved.
        /// </summary>
        public tqqsqlfunctioncategory()
        {
            this.tqqsqlfunctioncattags = new HashSet<tqqsqlfunctioncattag>();
        }

        [Key]
        public int FunctionCategoryId { get; set; }

        public string FunctionCategory { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }

        // Navigation property
        public virtual ICollection<tqqsqlfunctioncattag> tqqsqlfunctioncattags { get; set; }
    }
}
