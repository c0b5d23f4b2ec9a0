/*
 * Holds one row of application settings under ControlId: source server, schema and database names,
 * a folder path for saved SQL objects, numeric limits and audit fields. IsDefault is a plain flag,
 * and no rule here limits how many rows set it.
 */
namespace WelveRio.Models.ModelContexts.MySQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [System.ComponentModel.DataAnnotations.Schema.Table("tqqcontrol")]
    public class tqqcontrol
    {
        [Key]
        public int ControlId { get; set; }
        public bool IsDefault { get; set; }
        public string SourceServerName { get; set; }
        public string SourceSchema { get; set; }
        public string SourceDatabase { get; set; }
        public string SavedSQLObjectsFolderPath { get; set; }
        public int LargeQueryResultThreshhold { get; set; }
        public int ParameterListTypeLimit { get; set; }
        public System.DateTime DateCreated { get; set; }
        public System.DateTime DateLastChanged { get; set; }
        /// <summary>
        /// ExpireTime and LimitRowExcelPerSheet are nullable, unlike the two required int limits
        /// above.
        /// </summary>
        public Nullable<int> ExpireTime { get; set; }
        public string CreatedBy { get; set; }
        public string ChangedBy { get; set; }
        public string InstalledBuildLevel { get; set; }
        public Nullable<int> LimitRowExcelPerSheet { get; set; }
    }
}
