/*
 * Maps a saved SQL view in the public schema: its names, source server, catalog and schema,
 * generated ViewContent, drop and create statements, and audit fields. Its five collections hold
 * the tables, columns, conditions, joins and function relations that make up the view, and each
 * child points back through SQLViewId. StatusId links to an optional tQQStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

// Models for this Context
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    [Table("tQQSQLView", Schema = "public")]
    public class tQQSQLView
    {
        /// <summary>
        /// Seeds every child collection with an empty HashSet so a new view can be filled with
        /// tables, columns, conditions and joins before it is saved.
        /// </summary>
        public tQQSQLView()
        {
            this.tQQSQLViewColumns = new HashSet<tQQSQLViewColumn>();
            this.tQQSQLViewConditions = new HashSet<tQQSQLViewCondition>();
            this.tQQSQLViewJoinColumns = new HashSet<tQQSQLViewJoinColumn>();
            this.tQQSQLViewTables = new HashSet<tQQSQLViewTable>();
            this.tQQSQLFunctionRelations = new HashSet<tQQSQLFunctionRelation>();
        }
    
        [Key]
        public int SQLViewId { get; set; }
        public string SQLName { get; set; }
        public string ViewName { get; set; }
        public string SourceServerName { get; set; }
        public string SQLCatalog { get; set; }
        public string SQLSchema { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public int AppId { get; set; }
        /// <summary>
        /// FnId and StatusId are nullable. Only StatusId has a navigation here, and a null StatusId
        /// leaves tQQStatus null.
        /// </summary>
        public Nullable<int> FnId { get; set; }
        public Nullable<int> StatusId { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public string ViewContent { get; set; }
        public string SourceDatabaseIDs { get; set; }
        public string DropStatement { get; set; }
        public string CreateSegment { get; set; }
        /// <summary>
        /// Nullable bool, so besides true and false a view can have no value recorded here.
        /// </summary>
        public Nullable<bool> IsCreatedView { get; set; }
        public bool IncludeViews { get; set; }
        public bool IsUnionAll { get; set; }
    
        public virtual ICollection<tQQSQLViewColumn> tQQSQLViewColumns { get; set; }
        public virtual ICollection<tQQSQLViewCondition> tQQSQLViewConditions { get; set; }
        public virtual ICollection<tQQSQLViewJoinColumn> tQQSQLViewJoinColumns { get; set; }
        public virtual ICollection<tQQSQLViewTable> tQQSQLViewTables { get; set; }
        public virtual ICollection<tQQSQLFunctionRelation> tQQSQLFunctionRelations { get; set; }
        
        [ForeignKey("StatusId")]
        public virtual tQQStatus tQQStatus { get; set; }
    }

}
