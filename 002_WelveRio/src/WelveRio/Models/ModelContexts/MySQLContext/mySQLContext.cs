/*
 * Entity classes that Entity Framework maps to tables through [Table], [Key] and [ForeignKey]. A
 * tqqsqlview owns its source tables, output columns, conditions and join columns, and each child
 * row holds SQLViewId back to its view. Where set, a child's SQLViewTableId and TableColumnId
 * point into tqqsqlviewtable and tqqtablecolumn. tqqtable and tqqtablecolumn describe source
 * tables and their columns per database. Every class with collection navigations fills them in its
 * constructor with empty HashSets. The rest are lookups and link rows for statuses, query types,
 * SQL types and user-to-database access.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    using System.Collections.Generic;
    
    
    [Table("tqqsqlview")]
    public class tqqsqlview
    {
        /// <summary>
        /// Empty sets let code Add children to a new view before it is saved, instead of hitting a
        /// null collection.
        /// </summary>
        public tqqsqlview()
        {
            this.tqqsqlviewcolumns = new HashSet<tqqsqlviewcolumn>();
            this.tqqsqlviewconditions = new HashSet<tqqsqlviewcondition>();
            this.tqqsqlviewjoincolumns = new HashSet<tqqsqlviewjoincolumn>();
            this.tqqsqlviewtables = new HashSet<tqqsqlviewtable>();
            this.tqqsqlfunctionrelations = new HashSet<tqqsqlfunctionrelation>();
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
        public Nullable<bool> IsCreatedView { get; set; }
        public bool IncludeViews { get; set; }
        public bool IsUnionAll { get; set; }

        /// <summary>
        /// The attribute names StatusId as the key behind this navigation. Because StatusId is
        /// nullable, a view may have no status.
        /// </summary>
        [ForeignKey("StatusId")]
        public virtual tqqstatu tqqstatu { get; set; }
        /// <summary>
        /// Virtual collection and reference navigations let Entity Framework override them in
        /// proxies, for lazy loading when that is enabled on the context.
        /// </summary>
        public virtual ICollection<tqqsqlviewcolumn> tqqsqlviewcolumns { get; set; }
        public virtual ICollection<tqqsqlviewcondition> tqqsqlviewconditions { get; set; }
        public virtual ICollection<tqqsqlviewjoincolumn> tqqsqlviewjoincolumns { get; set; }
        public virtual ICollection<tqqsqlviewtable> tqqsqlviewtables { get; set; }
        public virtual ICollection<tqqsqlfunctionrelation> tqqsqlfunctionrelations { get; set; }
    }
    
    [Table("tqqsqlviewcolumn")]
    public class tqqsqlviewcolumn
    {
        /// <summary>
        /// Non-nullable, so every output column row must belong to a view.
        /// </summary>
        public int SQLViewId { get; set; }
        [Key]
        public int SQLViewColumnId { get; set; }
        public string ExcelColumn { get; set; }
        /// <summary>
        /// Both this and TableColumnId are nullable, so a column row can exist without a source
        /// table or column.
        /// </summary>
        public Nullable<int> SQLViewTableId { get; set; }
        public string NewColumnName { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public Nullable<bool> DisplayOnOutput { get; set; }
        public Nullable<int> TableColumnId { get; set; }
        public string CustomColumn { get; set; }
        public string Expression { get; set; }
        public Nullable<int> FunctionId { get; set; }
        /// <summary>
        /// Stored apart from FunctionId. Code that sets or clears one must update the other itself.
        /// </summary>
        public bool HasFunction { get; set; }

        [ForeignKey("SQLViewId")]
        public virtual tqqsqlview tqqsqlview { get; set; }
        [ForeignKey("SQLViewTableId")]
        public virtual tqqsqlviewtable tqqsqlviewtable { get; set; }
        [ForeignKey("TableColumnId")]
        public virtual tqqtablecolumn tqqtablecolumn { get; set; }
        [ForeignKey("FunctionId")]
        public virtual tqqsqlfunction tqqsqlfunction { get; set; }
    }
    
    [Table("tqqsqlviewcondition")]
    public class tqqsqlviewcondition
    {
        public int SQLViewId { get; set; }
        [Key]
        public int SQLViewConditionId { get; set; }
        public Nullable<int> SQLViewTableId { get; set; }
        public string FromValue { get; set; }
        public string ToValue { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public Nullable<int> TableColumnId { get; set; }
        /// <summary>
        /// Non-nullable, so each condition must reference a tqqconditiontype row, while its table,
        /// column and function links stay optional.
        /// </summary>
        public int ConditionTypeId { get; set; }
        public string CustomCondition { get; set; }
        public string NewColumnDataType { get; set; }
        public Nullable<int> FunctionId { get; set; }
        public bool HasFunction { get; set; }
    
        [ForeignKey("ConditionTypeId")]
        public virtual tqqconditiontype tqqconditiontype { get; set; }
        [ForeignKey("SQLViewId")]
        public virtual tqqsqlview tqqsqlview { get; set; }
        [ForeignKey("SQLViewTableId")]
        public virtual tqqsqlviewtable tqqsqlviewtable { get; set; }
        [ForeignKey("TableColumnId")]
        public virtual tqqtablecolumn tqqtablecolumn { get; set; }
        [ForeignKey("FunctionId")]
        public virtual tqqsqlfunction tqqsqlfunction { get; set; }
    }
    
    /// <summary>
    /// One join between two tables of the same view, with a Left and a Right side, each a nullable
    /// view-table id plus a nullable column id. The navigations without a suffix follow the left
    /// keys, and those ending in 1 follow the right keys. For example, LeftViewTableId 4 resolves
    /// through tqqsqlviewtable, while RightViewTableId 7 resolves through tqqsqlviewtable1.
    /// </summary>
    [Table("tqqsqlviewjoincolumn")]
    public class tqqsqlviewjoincolumn
    {
        [Key]
        public int SQLViewJoinColumnId { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public Nullable<int> LeftViewTableId { get; set; }
        public Nullable<int> RightViewTableId { get; set; }
        public int SQLViewId { get; set; }
        /// <summary>
        /// Non-nullable, so each join must name a tqqjointype row.
        /// </summary>
        public int JoinTypeId { get; set; }
        public Nullable<int> LeftTableColumnId { get; set; }
        public Nullable<int> RightTableColumnId { get; set; }
        public string LeftJoinClause { get; set; }
        public string RightJoinClause { get; set; }

        [ForeignKey("JoinTypeId")]
        public virtual tqqjointype tqqjointype { get; set; }
        [ForeignKey("SQLViewId")]
        public virtual tqqsqlview tqqsqlview { get; set; }
        /// <summary>
        /// Each [ForeignKey] pins one navigation to one key. Both sides target the same entity
        /// types, so the scalar names are what tell Entity Framework which key pairs with which
        /// navigation.
        /// </summary>
        [ForeignKey("LeftViewTableId")]
        public virtual tqqsqlviewtable tqqsqlviewtable { get; set; }
        [ForeignKey("RightViewTableId")]
        public virtual tqqsqlviewtable tqqsqlviewtable1 { get; set; }
        [ForeignKey("LeftTableColumnId")]
        public virtual tqqtablecolumn tqqtablecolumn { get; set; }
        [ForeignKey("RightTableColumnId")]
        public virtual tqqtablecolumn tqqtablecolumn1 { get; set; }
    }
    
    [Table("tqqsqlviewtable")]
    public class tqqsqlviewtable
    {
        /// <summary>
        /// Two join-column sets are created because a view table can appear on either side of a
        /// join.
        /// </summary>
        public tqqsqlviewtable()
        {
            this.tqqsqlviewcolumns = new HashSet<tqqsqlviewcolumn>();
            this.tqqsqlviewconditions = new HashSet<tqqsqlviewcondition>();
            this.tqqsqlviewjoincolumns = new HashSet<tqqsqlviewjoincolumn>();
            this.tqqsqlviewjoincolumns1 = new HashSet<tqqsqlviewjoincolumn>();
        }
    
        [Key]
        public int SQLViewTableId { get; set; }
        public int SQLViewId { get; set; }
        public string TableAlias { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        /// <summary>
        /// Non-nullable, so each view table must point at a tqqtable row.
        /// </summary>
        public int TableId { get; set; }
        public Nullable<bool> IsControllingTable { get; set; }
        /// <summary>
        /// A plain int with no constraint here, so nothing in this class stops two tables of one
        /// view from sharing an index.
        /// </summary>
        public int OrderIndex { get; set; }

        [ForeignKey("SQLViewId")]
        public virtual tqqsqlview tqqsqlview { get; set; }
        public virtual ICollection<tqqsqlviewcolumn> tqqsqlviewcolumns { get; set; }
        public virtual ICollection<tqqsqlviewcondition> tqqsqlviewconditions { get; set; }
        public virtual ICollection<tqqsqlviewjoincolumn> tqqsqlviewjoincolumns { get; set; }
        public virtual ICollection<tqqsqlviewjoincolumn> tqqsqlviewjoincolumns1 { get; set; }
        [ForeignKey("TableId")]
        public virtual tqqtable tqqtable { get; set; }
    }
    
    /// <summary>
    /// The class is named tqqstatu, but this attribute maps it to the table tqqstatus. Renaming the
    /// class alone would not change the table it reads.
    /// </summary>
    [Table("tqqstatus")]
    public class tqqstatu
    {
        public tqqstatu()
        {
            this.tqqsqlexecs = new HashSet<tqqsqlexec>();
            this.tqqsqlviews = new HashSet<tqqsqlview>();
        }
    
        [Key]
        public int StatusId { get; set; }
        public string StatusDescription { get; set; }
    
        public virtual ICollection<tqqsqlexec> tqqsqlexecs { get; set; }
        public virtual ICollection<tqqsqlview> tqqsqlviews { get; set; }
    }

    [Table("tqqtable")]
    public class tqqtable
    {
        public tqqtable()
        {
            this.tqqsqlviewtables = new HashSet<tqqsqlviewtable>();
            this.tqqtablecolumns = new HashSet<tqqtablecolumn>();
        }
    
        [Key]
        public int TableId { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Non-nullable, so every table row belongs to one tqqdatabase through the foreign key
        /// below.
        /// </summary>
        public int DatabaseId { get; set; }
    
        [ForeignKey("DatabaseId")]
        public virtual tqqdatabase tqqdatabase { get; set; }
        public virtual ICollection<tqqsqlviewtable> tqqsqlviewtables { get; set; }
        public virtual ICollection<tqqtablecolumn> tqqtablecolumns { get; set; }
    }
    
    [Table("tqqtablecolumn")]
    public class tqqtablecolumn
    {
        public tqqtablecolumn()
        {
            this.tqqsqlviewcolumns = new HashSet<tqqsqlviewcolumn>();
            this.tqqsqlviewconditions = new HashSet<tqqsqlviewcondition>();
            this.tqqsqlviewjoincolumns = new HashSet<tqqsqlviewjoincolumn>();
            this.tqqsqlviewjoincolumns1 = new HashSet<tqqsqlviewjoincolumn>();
        }
    
        [Key]
        public int TableColumnId { get; set; }
        public int TableId { get; set; }
        public string ColumnName { get; set; }
        /// <summary>
        /// Data-type facts for the column. The length, precision and scale fields after it are
        /// nullable, so readers must handle them being absent.
        /// </summary>
        public string ISDataType { get; set; }
        public Nullable<int> ISMaxChar { get; set; }
        public Nullable<int> ISPrecision { get; set; }
        public Nullable<int> ISScale { get; set; }

        public virtual ICollection<tqqsqlviewcolumn> tqqsqlviewcolumns { get; set; }
        public virtual ICollection<tqqsqlviewcondition> tqqsqlviewconditions { get; set; }
        public virtual ICollection<tqqsqlviewjoincolumn> tqqsqlviewjoincolumns { get; set; }
        public virtual ICollection<tqqsqlviewjoincolumn> tqqsqlviewjoincolumns1 { get; set; }
        [ForeignKey("TableId")]
        public virtual tqqtable tqqtable { get; set; }
    }

    [Table("tqqtypequery")]
    public class tqqtypequery
    {
        public tqqtypequery()
        {
            this.tqqsqlexecs = new HashSet<tqqsqlexec>();
            this.tqqdatabases = new HashSet<tqqdatabase>();
            this.tqqtypequerybydatabases = new HashSet<tqqtypequerybydatabase>();
        }
    
        [Key]
        public int QuickQueryTypeKey { get; set; }
        public string QuickQueryType { get; set; }
        /// <summary>
        /// A non-nullable flag, so every query type is stored as either active or inactive.
        /// </summary>
        public bool IsActive { get; set; }
    
        public virtual ICollection<tqqsqlexec> tqqsqlexecs { get; set; }
        public virtual ICollection<tqqdatabase> tqqdatabases { get; set; }
        public virtual ICollection<tqqtypequerybydatabase> tqqtypequerybydatabases { get; set; }
    }

    /// <summary>
    /// Link row between a database and a query type. The two [Key] properties form a composite key,
    /// so each pair can appear at most once. For example, database 3 with query type 5 can be
    /// stored a single time.
    /// </summary>
    [Table("tqqtypequerybydatabase")]
    public class tqqtypequerybydatabase
    {
        /// <summary>
        /// Entity Framework needs Column(Order) to know the position of each part of a composite
        /// key: DatabaseId first, QuickQueryTypeKey second.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public int DatabaseId { get; set; }
        [Key]
        [Column(Order = 1)]
        public int QuickQueryTypeKey { get; set; }
    
        [ForeignKey("DatabaseId")]
        public virtual tqqdatabase tqqdatabase { get; set; }
        [ForeignKey("QuickQueryTypeKey")]
        public virtual tqqtypequery tqqtypequery { get; set; }
    }

    [Table("tqqtypesql")]
    public class tqqtypesql
    {
        public tqqtypesql()
        {
            this.tqqsqlexecs = new HashSet<tqqsqlexec>();
        }
    
        [Key]
        public int SQLTypeKey { get; set; }
        public string SQLType { get; set; }
    
        public virtual ICollection<tqqsqlexec> tqqsqlexecs { get; set; }
    }

    /// <summary>
    /// Grants a user access to a database. Its key is the separate UserDatabaseId, so unlike
    /// tqqtypequerybydatabase, nothing in the key stops the same UserId and DatabaseId pair from
    /// being stored twice.
    /// </summary>
    [Table("tqquserdatabase")]
    public class tqquserdatabase
    {
        [Key]
        public int UserDatabaseId { get; set; }
        public int DatabaseId { get; set; }
        public string UserId { get; set; }
    
        /// <summary>
        /// UserId is a string key into tqqaspnetuser, while DatabaseId below is an int key into
        /// tqqdatabase.
        /// </summary>
        [ForeignKey("UserId")]
        public virtual tqqaspnetuser tqqaspnetuser { get; set; }
        [ForeignKey("DatabaseId")]
        public virtual tqqdatabase tqqdatabase { get; set; }
    }
}
