/*
 * Maps one runtime parameter of a tQQSQLExec, keyed by the exec id and ParamSeq. It holds the
 * parameter's label, field and real names, type, required flag, entry limits and data type size
 * details. It also holds a CreatorSeq, the same name as the second key part of tQQSQLCreatorParam.
 */
namespace WelveRio.Models.ModelContexts.PostgreSQLContext
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("tQQSQLExecParam", Schema = "public")]
    public class tQQSQLExecParam
    {
        [Key]
        [Column(Order = 0)]
        public int SQLExecId { get; set; }
        [Key]
        [Column(Order = 1)]
        public int ParamSeq { get; set; }
        public string ParamDataType { get; set; }
        public string ParamLabel { get; set; }
        public string ParamFieldName { get; set; }
        public string RealParamName { get; set; }
        public string ParamTip { get; set; }
        /// <summary>
        /// CreatorSeq is a plain int with no foreign key here, so any link to a creator param row
        /// is by value only.
        /// </summary>
        public int CreatorSeq { get; set; }
        public string ColumnName { get; set; }
        public string ParamType { get; set; }
        /// <summary>
        /// A bool, unlike the string ParamRequired on tQQSQLCreatorParam.
        /// </summary>
        public bool IsRequired { get; set; }
        public Nullable<int> MaxEntries { get; set; }
        public Nullable<int> MinRequired { get; set; }
        public string IsDataType { get; set; }
        public Nullable<int> IsMaxChar { get; set; }
        public Nullable<int> IsPrecision { get; set; }
        /// <summary>
        /// Named ParamScale where tQQSQLCreatorParam uses ISScale. The Is prefixes here also differ
        /// in case from the IS prefixes there.
        /// </summary>
        public Nullable<int> ParamScale { get; set; }
        public string CreatedBy { get; set; }
        public System.DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public System.DateTime DateLastChanged { get; set; }
    
        [ForeignKey("SQLExecId")]
        public virtual tQQSQLExec tQQSQLExec { get; set; }
    }
}
