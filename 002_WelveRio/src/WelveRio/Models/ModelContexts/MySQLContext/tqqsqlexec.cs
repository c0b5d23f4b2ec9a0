/*
 * Describes one saved SQL definition under SQLExecId. It is the parent of the per-definition child
 * rows: creator columns, creator params, sort entries, static where conditions and exec params,
 * each keyed by SQLExecId plus a sequence number, as well as function relations. It stores the SQL
 * text in separate segments, from DropStatement through Epilogue, plus pivot and Excel export
 * settings. Three references are declared: a required query type through QuickQueryTypeKey, a
 * required SQL type through SQLTypeKey, and an optional tqqstatu through StatusId.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqsqlexec")]
    public class tqqsqlexec
    {
        public tqqsqlexec()
        {
            // The constructor starts all six collections empty so a new definition can take child
            // rows without null checks.
            this.tqqsqlcreatorcolumns = new HashSet<tqqsqlcreatorcolumn>();
            this.tqqsqlcreatorparams = new HashSet<tqqsqlcreatorparam>();
            this.tqqsqlcreatorsortbies = new HashSet<tqqsqlcreatorsortby>();
            this.tqqsqlcreatorstaticwheres = new HashSet<tqqsqlcreatorstaticwhere>();
            this.tqqsqlexecparams = new HashSet<tqqsqlexecparam>();
            this.tqqsqlfunctionrelations = new HashSet<tqqsqlfunctionrelation>();
        }
    
        [Key]
        public int SQLExecId { get; set; }
        public string SQLName { get; set; }
        public string ProcName { get; set; }
        public string SourceServerName { get; set; }
        public string SQLCatalog { get; set; }
        public string SQLSchema { get; set; }
        public string FromObjectName { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        /// <summary>
        /// Both are non-nullable ints used as foreign keys below, so every row carries a
        /// tqqtypequery key and a tqqtypesql key.
        /// </summary>
        public int QuickQueryTypeKey { get; set; }
        public int SQLTypeKey { get; set; }
        public int AppId { get; set; }
        /// <summary>
        /// AppId and FnId have no navigation in this class; among these keys, only StatusId is tied
        /// to an entity, tqqstatu.
        /// </summary>
        public Nullable<int> FnId { get; set; }
        public Nullable<int> StatusId { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public bool HasGrouping { get; set; }
        /// <summary>
        /// Each segment is a separate text column; this class does not join them or check their
        /// order.
        /// </summary>
        public string DropStatement { get; set; }
        public string CreateSegment { get; set; }
        public string ParameterSegment { get; set; }
        public string AsBeginInitializeSegment { get; set; }
        public string ProcessParams { get; set; }
        public string SelectStatement { get; set; }
        public string StaticWhere { get; set; }
        public string DynamicWhere { get; set; }
        public string SortBy { get; set; }
        public string ProcEnd { get; set; }
        public string Epilogue { get; set; }
        /// <summary>
        /// Nullable, so null, false and true are three distinct stored states.
        /// </summary>
        public Nullable<bool> HasPivot { get; set; }
        public string PivotListAggregateOption { get; set; }
        public string PivotListAggregateField { get; set; }
        public string PivotListForField { get; set; }
        public string PivotResultDataOption { get; set; }
        public string PivotResultDataFields { get; set; }
        public string PivotExpressionBlock { get; set; }
        public Nullable<bool> TwoLevelExport { get; set; }
        public string CollectionId { get; set; }
        /// <summary>
        /// The Excel template and worksheet are plain strings, and FirstDataColumn may be null.
        /// </summary>
        public string ExcelTemplateToUse { get; set; }
        public string WorksheetToPopulate { get; set; }
        public Nullable<int> FirstDataColumn { get; set; }
    
        public virtual ICollection<tqqsqlcreatorcolumn> tqqsqlcreatorcolumns { get; set; }
    
        public virtual ICollection<tqqsqlcreatorparam> tqqsqlcreatorparams { get; set; }

        public virtual ICollection<tqqsqlcreatorsortby> tqqsqlcreatorsortbies { get; set; }

        public virtual ICollection<tqqsqlcreatorstaticwhere> tqqsqlcreatorstaticwheres { get; set; }
    
        public virtual ICollection<tqqsqlfunctionrelation> tqqsqlfunctionrelations { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("StatusId")]
        public virtual tqqstatu tqqstatu { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("QuickQueryTypeKey")]
        public virtual tqqtypequery tqqtypequery { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("SQLTypeKey")]
        public virtual tqqtypesql tqqtypesql { get; set; }
    
        public virtual ICollection<tqqsqlexecparam> tqqsqlexecparams { get; set; }
    }
}
