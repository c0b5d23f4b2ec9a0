/*
 * Maps a reusable SQL function definition in public.tQQSQLFunction. It is the parent of its
 * parameters, its per-database syntax rows, its category tags and the relations that attach it to
 * views and execs. The constructor gives every child collection an empty HashSet, so children can
 * be added to a new function before it is saved, with no null checks. ModifiedDate is nullable, so
 * a row that was never edited can leave it empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLFunction", Schema = "public")]
    public partial class tQQSQLFunction
    {
        public tQQSQLFunction()
        {
            this.tQQSQLFunctionRelations = new HashSet<tQQSQLFunctionRelation>();
            this.tQQSQLFunctionParameters = new HashSet<tQQSQLFunctionParameter>();
            this.tQQSQLFunctionSyntaxs = new HashSet<tQQSQLFunctionSyntax>();
            this.tQQSQLViewColumns = new HashSet<tQQSQLViewColumn>();
            this.tQQSQLCreatorColumns = new HashSet<tQQSQLCreatorColumn>();
            this.tQQSQLViewConditions = new HashSet<tQQSQLViewCondition>();
            this.tQQSQLCreatorStaticWheres = new HashSet<tQQSQLCreatorStaticWhere>();
            this.tQQSQLFunctionCatTags = new HashSet<tQQSQLFunctionCatTag>();
        }

        [System.ComponentModel.DataAnnotations.Key]
        public int FunctionId { get; set; }
        public string FunctionName { get; set; }
        public string WrapperTemplate { get; set; }
        public bool IsScalar { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// This is one plain string. Each database-specific form of the call is a
        /// tQQSQLFunctionSyntax row with its own DatabaseType.
        /// </summary>
        public string DatabaseTypes { get; set; }
        public bool IsActive { get; set; }
        public string RequiresRole { get; set; }
        public string SQLCatalog { get; set; }
        public string SQLSchema { get; set; }
        public System.DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Parameters, syntax rows and relations each point back through a non-nullable FunctionId,
        /// so they cannot exist without this function.
        /// </summary>
        public virtual ICollection<tQQSQLFunctionRelation> tQQSQLFunctionRelations { get; set; }
        public virtual ICollection<tQQSQLFunctionParameter> tQQSQLFunctionParameters { get; set; }
        public virtual ICollection<tQQSQLFunctionSyntax> tQQSQLFunctionSyntaxs { get; set; }

        /// <summary>
        /// View columns and view conditions reach this function through a nullable FunctionId.
        /// These collections therefore hold only the rows that actually use this function.
        /// </summary>
        public virtual ICollection<tQQSQLViewColumn> tQQSQLViewColumns { get; set; }
        public virtual ICollection<tQQSQLCreatorColumn> tQQSQLCreatorColumns { get; set; }
        public virtual ICollection<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
        public virtual ICollection<tQQSQLCreatorStaticWhere> tQQSQLCreatorStaticWheres { get; set; }
        /// <summary>
        /// These are join rows to categories, so one function can carry several categories and one
        /// category can cover several functions.
        /// </summary>
        public virtual ICollection<tQQSQLFunctionCatTag> tQQSQLFunctionCatTags { get; set; }
    }
}
