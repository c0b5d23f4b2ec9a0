using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	/// <summary>
	/// Declares no members.
	/// </summary>
	public class PermissionViewModels
	{}

	/// <summary>
	/// Used as Query Model Result for retrieving permission table record.
	/// </summary>
	public class GetPermissionViewModel
	{
		public int PermissionId { get; set; }
		public string Permission { get; set; }

	}

	/// <summary>
	/// Used as Query Model Result for retrieving EQQ Permission Data
	/// </summary>
	public class GetPermissionsViewModel
	{
		/// <summary>
		/// Same paging shape as the other list results here: total count, page size, current page
		/// and one page of rows.
		/// </summary>
		public int TotalItems { get; set; }
		public int ItemPerPage { get; set; }
		public int CurrentPage { get; set; }
		public List<GetPermissionViewModel> Data { get; set; }

	}

}
