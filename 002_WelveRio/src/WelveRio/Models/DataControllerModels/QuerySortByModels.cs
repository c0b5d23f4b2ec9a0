/*
 * Binding model for one sort entry of a query, naming the column and sort type, plus a paged list
 * model for sort rows.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	#region EQQ_SQLQuerySortBy

	public class QuerySortByListBindingModels
	{
	}
	
	public class QuerySortByListBindingModel
	{
		public int SQLExecId { get; set; }
		public int CreatorSeq { get; set; }
		public string ColumnName { get; set; }
		/// <summary>
		/// SortType is a free string; this class does not restrict its values.
		/// </summary>
		public string SortType { get; set; }
		public string CreatedBy { get; set; }
		public DateTime DateCreated { get; set; }
		public string ChangedBy { get; set; }
		public DateTime DateLastChanged { get; set; }
	}
	
	public class QuerySortByListViewModels
	{
	}

	/// <summary>
	/// Used as Query Model Result for retrieving Data.
	/// </summary>
	public class GetQuerySortsByListViewModel
	{
		public int TotalItems { get; set; }
		public int ItemPerPage { get; set; }
		public int CurrentPage { get; set; }
		/// <summary>
		/// Not initialized; null until a page of rows is assigned.
		/// </summary>
		public List<GetQuerySortByListViewModel> Data { get; set; }
	}

	#endregion
}
