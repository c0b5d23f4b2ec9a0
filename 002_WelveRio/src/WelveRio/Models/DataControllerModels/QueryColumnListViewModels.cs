/*
 * Paged list and row models for a query's selected output columns, plus the update payload that
 * returns the edited rows with a query status. A row can carry a function through FunctionId and
 * HasFunction. Its arguments appear both as a FunctionArgs tree and as the flat FunctionParamInfos
 * list.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	#region EQQ_SQLQuerySelectedColumns


	/// <summary>
	/// Used as Query Model Result for retrieving Data.
	/// </summary>
	public class GetQueryColumnsListViewModel
	{
		public int TotalItems { get; set; }
		public int ItemPerPage { get; set; }
		public int CurrentPage { get; set; }
		/// <summary>
		/// Not initialized, so Data is null until a page of rows is assigned.
		/// </summary>
		public List<GetQuerySelectedColumnListViewModel> Data { get; set; }
	}



	public class GetQuerySelectedColumnListViewModel
	{
		public int SQLExecId { get; set; }
		public int SeqNo { get; set; }
		public string ExcelColumn { get; set; }
		public string ColumnName { get; set; }
		public string NewColumnName { get; set; }
		public string GroupingOption { get; set; }
		public string IsDataType { get; set; }
		/// <summary>
		/// Nullable, so a column with no maximum character length carries null.
		/// </summary>
		public int? ISMaxChar { get; set; }
		public bool DisplayOnOutput { get; set; }
		public string CreatedBy { get; set; }
		public DateTime DateCreated { get; set; }
		public string ChangedBy { get; set; }
		public DateTime DateLastChanged { get; set; }
		public string Expression { get; set; }
		public string NewColumnDataType { get; set; }
		public string CIROption { get; set; }
		public int? FunctionId { get; set; }
		public bool HasFunction { get; set; }
		public List<int> FunctionCategoryIds { get; set; }

		// Recursive structure for frontend tree widget
		public SQLQueryFunctionArgNode FunctionArgs { get; set; } // Root wrapper node

		/// <summary>
		/// Only this list starts empty; FunctionCategoryIds and FunctionArgs stay null until
		/// assigned.
		/// </summary>
		public List<FunctionParamQueryBindingModel> FunctionParamInfos { get; set; } = new List<FunctionParamQueryBindingModel>();
	}

	public class UpdateQueryColumnsListViewModel
	{
		public List<GetQuerySelectedColumnListViewModel> QuerySelectedColumnsList { get; set; }
		public string QueryStatus { get; set; }
	}
	#endregion
}
