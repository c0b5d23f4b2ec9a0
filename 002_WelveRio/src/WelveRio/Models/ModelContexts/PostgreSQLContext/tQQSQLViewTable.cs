/*
 * Maps one source table placed in a view, with its alias, OrderIndex and IsControllingTable flag.
 * It links the view (SQLViewId) to a catalogued tQQTable (TableId). Both ids are non-null, so a
 * view table needs both a view and a table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLViewTable", Schema = "public")]
    public class tQQSQLViewTable
    {
        /// <summary>
        /// Seeds the collections so columns, conditions and joins can be attached before saving.
        /// </summary>
        public tQQSQLViewTable()
        {
            this.tQQSQLViewColumns = new HashSet<tQQSQLViewColumn>();
            this.tQQSQLViewConditions = new HashSet<tQQSQLViewCondition>();
            this.tQQSQLViewJoinColumns = new HashSet<tQQSQLViewJoinColumn>();
            this.tQQSQLViewJoinColumn1 = new HashSet<tQQSQLViewJoinColumn>();
        }

        [Key]
        public int SQLViewTableId { get; set; }
        public int SQLViewId { get; set; }
        public string TableAlias { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public int TableId { get; set; }
        public Nullable<bool> IsControllingTable { get; set; }
        public int OrderIndex { get; set; }
    
        public virtual ICollection<tQQSQLViewColumn> tQQSQLViewColumns { get; set; }
        public virtual ICollection<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
        /// <summary>
        /// A join row references a view table on its left and right sides, hence the two join
        /// collections. These attributes do not state which collection pairs with which side.
        /// </summary>
        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns { get; set; }
        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumn1 { get; set; }

        [ForeignKey("SQLViewId")]
        public virtual tQQSQLView tQQSQLView { get; set; }

        [ForeignKey("TableId")]
        public virtual tQQTable tQQTable { get; set; }

    }

}
