/*
 * Binding model for one saved filter condition of a query: the column, condition type, from and to
 * values, the column's type details and an optional function with its parameters. Unlike the
 * condition view model, it has no OrderIndex or FunctionArgs tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	#region EQQ_SQLQueryConditions

	public class QueryConditionListBindingModels
	{
	}
	
	public class QueryConditionListBindingModel
	{
		public int SQLExecId { get; set; }
		public int CreatorSeq { get; set; }
		public string ColumnName { get; set; }
		public string ConditionType { get; set; }
		public string ConditionTypeLabel { get; set; }
		public string FromValue { get; set; }
		public string ToValue { get; set; }
		public string IsDataType { get; set; }
		public int? ISMaxChar { get; set; }
		public int? ISPrecision { get; set; }
		public int? ISScale { get; set; }
		public string CreatedBy { get; set; }
		public DateTime DateCreated { get; set; }
		public string ChangedBy { get; set; }
		public DateTime DateLastChanged { get; set; }

		public int? FunctionId { get; set; }
		public bool HasFunction { get; set; }
		public List<int> FunctionCategoryIds { get; set; }
		/// <summary>
		/// Neither list is initialized, so both are null unless the caller binds them.
		/// </summary>
		public List<FunctionParamQueryBindingModel> FunctionParamInfos { get; set; }
	}

	#endregion
}
