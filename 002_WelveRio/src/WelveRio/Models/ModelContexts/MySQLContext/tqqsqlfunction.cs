/*
 * Maps one stored SQL function definition: its name, wrapper template, scalar flag, database
 * types, required role, catalog and schema, plus audit fields. The eight collections link it to
 * its parameters, per-database syntax, relations and category tags, and to the view columns, view
 * conditions, creator columns and static wheres that refer to it. Loading these navigation
 * properties therefore reaches every row tied to the function.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace WelveRio.Models.ModelContexts.MySQLContext
{
    [Table("tqqsqlfunction")]
    public class tqqsqlfunction
    {
        /// <summary>
        /// Seeds each collection with an empty HashSet so code can add children to a new, unsaved
        /// function without null checks. A set also ignores a second add of the same instance.
        /// </summary>
        public tqqsqlfunction()
        {
            this.tqqsqlfunctionrelations = new HashSet<tqqsqlfunctionrelation>();
            this.tqqsqlfunctionparameters = new HashSet<tqqsqlfunctionparameter>();
            this.tqqsqlfunctionsyntaxs = new HashSet<tqqsqlfunctionsyntax>();
            this.tqqsqlviewcolumns = new HashSet<tqqsqlviewcolumn>();
            this.tqqsqlcreatorcolumns = new HashSet<tqqsqlcreatorcolumn>();
            this.tqqsqlviewconditions = new HashSet<tqqsqlviewcondition>();
            this.tqqsqlcreatorstaticwheres = new HashSet<tqqsqlcreatorstaticwhere>();
            this.tqqsqlfunctioncattags = new HashSet<tqqsqlfunctioncattag>();
        }

        [Key]
        public int FunctionId { get; set; }

        public string FunctionName { get; set; }

        public string WrapperTemplate { get; set; }

        public bool IsScalar { get; set; }

        public string Description { get; set; }

        public string DatabaseTypes { get; set; }

        public bool IsActive { get; set; }

        public string RequiresRole { get; set; }

        public string SQLCatalog { get; set; }

        public string SQLSchema { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// Nullable, unlike CreatedDate, so a row can exist with no modification recorded.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }

        public string ModifiedBy { get; set; }

        // Navigation properties
        public virtual ICollection<tqqsqlfunctionrelation> tqqsqlfunctionrelations { get; set; }
        public virtual ICollection<tqqsqlfunctionparameter> tqqsqlfunctionparameters { get; set; }
        public virtual ICollection<tqqsqlfunctionsyntax> tqqsqlfunctionsyntaxs { get; set; }
        public virtual ICollection<tqqsqlviewcolumn> tqqsqlviewcolumns { get; set; }
        public virtual ICollection<tqqsqlcreatorcolumn> tqqsqlcreatorcolumns { get; set; }
        public virtual ICollection<tqqsqlviewcondition> tqqsqlviewconditions { get; set; }
        public virtual ICollection<tqqsqlcreatorstaticwhere> tqqsqlcreatorstaticwheres { get; set; }
        public virtual ICollection<tqqsqlfunctioncattag> tqqsqlfunctioncattags { get; set; }
    }
}
