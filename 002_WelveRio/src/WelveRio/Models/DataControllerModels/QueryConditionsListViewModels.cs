using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	#region EQQ_SQLQueryConditions

	/// <summary>
	/// Declares no members.
	/// </summary>
	public class QueryConditionListViewModels
	{
	}

	/// <summary>
	/// Used as Query Model Result for retrieving Data.
	/// </summary>
	public class GetQueryConditionsListViewModel
	{
		public int TotalItems { get; set; }
		public int ItemPerPage { get; set; }
		public int CurrentPage { get; set; }
		public List<GetQueryConditionListViewModel> Data { get; set; }

	}



	/// <summary>
	/// Used as Query Model Result for retrieving Data.
	/// </summary>
	public class GetQueryConditionListViewModel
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
		/// <summary>
		/// Present in this view model but not in QueryConditionListBindingModel, so order does not
		/// travel back through that binding model.
		/// </summary>
		public int OrderIndex { get; set; }

		public int? FunctionId { get; set; }
		public bool HasFunction { get; set; }
		/// <summary>
		/// FunctionParamInfos below starts as an empty list, while FunctionArgs stays null until it
		/// is set.
		/// </summary>
		public List<int> FunctionCategoryIds { get; set; }

		// Recursive structure for frontend tree widget (mirrors SELECT Columns pattern)
		public SQLQueryFunctionArgNode FunctionArgs { get; set; } // Root wrapper node

		// LEGACY: Keep for backward compatibility
		public List<FunctionParamQueryBindingModel> FunctionParamInfos { get; set; } = new List<FunctionParamQueryBindingModel>();
	}

	public class UpdateQueryConditionsListViewModel
	{
		public List<GetQueryConditionListViewModel> QueryConditionsList { get; set; }
		public string QueryStatus { get; set; }
	}
	#endregion
}
