/*
 * Paged list, row and update models for a query's parameters. The file also holds a joined row
 * that combines a parameter's execution details with its column definition, and a small model for
 * a column's type info. The two row models represent "required" differently:
 * GetQueryParameterListViewModel uses the ParamRequired string, while the joined model uses a bool
 * IsRequired and adds a ParamTypeLabel.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	#region EQQ_SQLQueryParameters

	public class QueryParameterListViewModels
	{
	}

	/// <summary>
	/// Used as Query Model Result for retrieving Data.
	/// </summary>
	public class GetQueryParametersListViewModel
	{
		public int TotalItems { get; set; }
		public int ItemPerPage { get; set; }
		public int CurrentPage { get; set; }
		/// <summary>
		/// Not initialized; null until a page of rows is assigned.
		/// </summary>
		public List<GetQueryParameterListViewModel> Data { get; set; }

	}

	/// <summary>
	/// Used as Query Model Result for retrieving Data.
	/// </summary>
	public class GetQueryParameterListViewModel
	{
		public int SQLExecId { get; set; }
		public int CreatorSeq { get; set; }
		public string ColumnName { get; set; }
		public string ParamType { get; set; }
		public string ParamRequired { get; set; }
        public string ParamTip { get; set; }
        /// <summary>
        /// MaxEntries and MinRequired are nullable, so either can be absent.
        /// </summary>
        public int? MaxEntries { get; set; }
        public int? MinRequired { get; set; }
        public string IsDataType { get; set; }
        public int? IsMaxChar { get; set; }
        public int? IsPrecision { get; set; }
        public int? IsScale { get; set; }
        public string CreatedBy { get; set; }
		public DateTime DateCreated { get; set; }
		public string ChangedBy { get; set; }
		public DateTime DateLastChanged { get; set; }
		/// <summary>
		/// OrderIndex is stored apart from CreatorSeq, so the two can hold different values.
		/// </summary>
		public int OrderIndex { get; set; }
	}

	/// <summary>
	/// Used as Query Model Result for joining with parameter
	/// </summary>
	public class GetQueryParameterExecListViewModel
	{
		public int SQLExecId { get; set; }
		public int ParamSeq { get; set; }
		public string ParamDataType { get; set; }
		public string ParamLabel { get; set; }
		public string ParamFieldName { get; set; }
		public string RealParamName { get; set; }
		public string ParamTip { get; set; }
		public int CreatorSeq { get; set; }
		public string ColumnName { get; set; }
        public string ParamType { get; set; }
        public string ParamTypeLabel { get; set; }
        public bool IsRequired { get; set; }
        public int? MaxEntries { get; set; }
        public int? MinRequired { get; set; }
        public string IsDataType { get; set; }
        public int? IsMaxChar { get; set; }
        public int? IsPrecision { get; set; }
        /// <summary>
        /// The scale is named ParamScale here, while the other models in this file call it IsScale.
        /// </summary>
        public int? ParamScale { get; set; }
        public string CreatedBy { get; set; }
		public DateTime DateCreated { get; set; }
		public string ChangedBy { get; set; }
		public DateTime DateLastChanged { get; set; }
		public int OrderIndex { get; set; }
	}

	/// <summary>
	/// Sends an edited parameter list back together with a query status string.
	/// </summary>
	public class UpdateQueryParametersListViewModel
	{
		public List<GetQueryParameterListViewModel> QueryParametersList { get; set; }
		public string QueryStatus { get; set; }
	}

	/// <summary>
	/// Carries only a column's type, length, precision and scale; all are nullable except the type
	/// string.
	/// </summary>
	public class GetQueryParameterColumnInfoViewModel
	{
		public string IsDataType { get; set; }
		public int? IsMaxChar { get; set; }
		public int? IsPrecision { get; set; }
		public int? IsScale { get; set; }
	}

	#endregion

}
