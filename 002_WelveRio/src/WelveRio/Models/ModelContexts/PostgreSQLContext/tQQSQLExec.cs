/*
 * Maps a saved query definition. It is the parent that creator column, param, sort and static
 * where rows, and exec param rows, point to through SQLExecId. It stores naming and source
 * location, the statement split into separate text segments, pivot settings and Excel export
 * settings. Three foreign keys tie it to tQQStatus, which is optional, and to tQQTypeSQL and
 * tQQTypeQuery, which are required because their keys are non-nullable ints.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQSQLExec", Schema = "public")]
    public class tQQSQLExec
    {
        public tQQSQLExec()
        {
            // The six child collections start as empty sets, so a new definition can gather its
            // columns, params and sorts before its key exists.
            this.tQQSQLCreatorColumns = new HashSet<tQQSQLCreatorColumn>();
            this.tQQSQLCreatorParams = new HashSet<tQQSQLCreatorParam>();
            this.tQQSQLCreatorSortBies = new HashSet<tQQSQLCreatorSortBy>();
            this.tQQSQLCreatorStaticWheres = new HashSet<tQQSQLCreatorStaticWhere>();
            this.tQQSQLExecParams = new HashSet<tQQSQLExecParam>();
            this.tQQSQLFunctionRelations = new HashSet<tQQSQLFunctionRelation>();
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
        /// QuickQueryTypeKey and SQLTypeKey are non-nullable and both carry foreign keys below, so
        /// every row needs a matching tQQTypeQuery and tQQTypeSQL.
        /// </summary>
        public int QuickQueryTypeKey { get; set; }
        public int SQLTypeKey { get; set; }
        public int AppId { get; set; }
        /// <summary>
        /// FnId has no navigation or ForeignKey attribute here, so it is a plain nullable number.
        /// StatusId, next to it, is the optional key for tQQStatus.
        /// </summary>
        public Nullable<int> FnId { get; set; }
        public Nullable<int> StatusId { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        public bool HasGrouping { get; set; }
        /// <summary>
        /// Each segment of the statement is its own text column. Nothing in this class joins them
        /// or checks that they agree with one another.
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
        /// HasPivot is nullable, so null, false and true are three distinct stored states. The six
        /// Pivot strings after it are stored whether or not it is true.
        /// </summary>
        public Nullable<bool> HasPivot { get; set; }
        public string PivotListAggregateOption { get; set; }
        public string PivotListAggregateField { get; set; }
        public string PivotListForField { get; set; }
        public string PivotResultDataOption { get; set; }
        public string PivotResultDataFields { get; set; }
        public string PivotExpressionBlock { get; set; }
        /// <summary>
        /// The export fields follow. FirstDataColumn is nullable, so an unset value is null rather
        /// than zero.
        /// </summary>
        public Nullable<bool> TwoLevelExport { get; set; }
        public string CollectionId { get; set; }
        public string ExcelTemplateToUse { get; set; }
        public string WorksheetToPopulate { get; set; }
        public Nullable<int> FirstDataColumn { get; set; }
    
        public virtual ICollection<tQQSQLCreatorColumn> tQQSQLCreatorColumns { get; set; }
        public virtual ICollection<tQQSQLCreatorParam> tQQSQLCreatorParams { get; set; }
        public virtual ICollection<tQQSQLCreatorSortBy> tQQSQLCreatorSortBies { get; set; }
        public virtual ICollection<tQQSQLCreatorStaticWhere> tQQSQLCreatorStaticWheres { get; set; }
        public virtual ICollection<tQQSQLExecParam> tQQSQLExecParams { get; set; }
        public virtual ICollection<tQQSQLFunctionRelation> tQQSQLFunctionRelations { get; set; }
        
        /// <summary>
        /// Optional because StatusId is nullable, so a definition with no status leaves this
        /// navigation null.
        /// </summary>
        [ForeignKey("StatusId")]
        public virtual tQQStatus tQQStatus { get; set; }
        [ForeignKey("SQLTypeKey")]
        public virtual tQQTypeSQL tQQTypeSQL { get; set; }
        [ForeignKey("QuickQueryTypeKey")]
        public virtual tQQTypeQuery tQQTypeQuery { get; set; }
    }
}
