/*
 * Entity for one SQL function definition stored in dbo.tQQSQLFunction, holding its metadata and
 * audit fields and acting as parent of parameters, per-database syntax rows, relations, category
 * tags and several view and creator records. Parameter, syntax, relation and tag rows point back
 * through their FunctionId foreign key. The virtual collections let Entity Framework fill them on
 * access when lazy loading is enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelveRio.Models.ModelContexts.SQLServerContext
{
    [Table("tQQSQLFunction", Schema = "dbo")]
    public class tQQSQLFunction
    {
        /// <summary>
        /// Every child collection starts as an empty set, so children can be added to a new
        /// function before saving and no collection is null unless a caller replaces it.
        /// </summary>
        public tQQSQLFunction()
        {
            tQQSQLFunctionRelations = new HashSet<tQQSQLFunctionRelation>();
            tQQSQLFunctionParameters = new HashSet<tQQSQLFunctionParameter>();
            tQQSQLFunctionSyntaxs = new HashSet<tQQSQLFunctionSyntax>();
            tQQSQLViewColumns = new HashSet<tQQSQLViewColumn>();
            tQQSQLCreatorColumns = new HashSet<tQQSQLCreatorColumn>();
            tQQSQLViewConditions = new HashSet<tQQSQLViewCondition>();
            tQQSQLCreatorStaticWheres = new HashSet<tQQSQLCreatorStaticWhere>();
            tQQSQLFunctionCatTags = new HashSet<tQQSQLFunctionCatTag>();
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
        /// ModifiedDate is nullable, unlike CreatedDate, so a row that was never modified can store
        /// null here.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }

        public virtual ICollection<tQQSQLFunctionRelation> tQQSQLFunctionRelations { get; set; }
        public virtual ICollection<tQQSQLFunctionParameter> tQQSQLFunctionParameters { get; set; }
        public virtual ICollection<tQQSQLFunctionSyntax> tQQSQLFunctionSyntaxs { get; set; }
        public virtual ICollection<tQQSQLViewColumn> tQQSQLViewColumns { get; set; }
        public virtual ICollection<tQQSQLCreatorColumn> tQQSQLCreatorColumns { get; set; }
        public virtual ICollection<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
        public virtual ICollection<tQQSQLCreatorStaticWhere> tQQSQLCreatorStaticWheres { get; set; }
        public virtual ICollection<tQQSQLFunctionCatTag> tQQSQLFunctionCatTags { get; set; }
    }
}
