/*
 * Holds one sort entry of a tqqsqlexec, keyed by SQLExecId then CreatorSeq, so CreatorSeq numbers
 * the entries within one exec. Each entry names a column and a SortType string, plus audit fields.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqsqlcreatorsortby")]
    public class tqqsqlcreatorsortby
    {
        [Key]
        [Column(Order = 0)]
        public int SQLExecId { get; set; }
        [Key]
        [Column(Order = 1)]
        public int CreatorSeq { get; set; }
        public string ColumnName { get; set; }
        public string SortType { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }

        /// <summary>
        /// Uses the short ForeignKey name brought in by the Schema using directive.
        /// </summary>
        [ForeignKey("SQLExecId")]
        public virtual tqqsqlexec tqqsqlexec { get; set; }
    }
}
