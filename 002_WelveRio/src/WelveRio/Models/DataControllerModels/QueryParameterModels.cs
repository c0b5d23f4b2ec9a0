/*
 * Binding model for saving one query parameter, keyed by SQLExecId and CreatorSeq. It holds the
 * parameter's column, input type, required setting, tip, entry limits and the column's data type
 * details.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    #region EQQ_SQLQueryParameters

    public class QueryParameterListBindingModels
    {
    }

    public class QueryParameterListBindingModel
    {
        public int SQLExecId { get; set; }
        public int CreatorSeq { get; set; }
        public string ColumnName { get; set; }
        public string ParamType { get; set; }       // radio, checkbox
        /// <summary>
        /// Required is sent as a string, not a bool.
        /// </summary>
        public string ParamRequired { get; set; }
        public string ParamTip { get; set; }
        /// <summary>
        /// MaxEntries, MinRequired and the type size fields are nullable, so each may be left
        /// unset.
        /// </summary>
        public int? MaxEntries { get; set; }
        public int? MinRequired { get; set; }
        public string IsDataType { get; set; }
        public int? ISMaxChar { get; set; }
        public int? ISPrecision { get; set; }
        public int? ISScale { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string ChangedBy { get; set; }
        public DateTime DateLastChanged { get; set; }
    }
    #endregion
}
