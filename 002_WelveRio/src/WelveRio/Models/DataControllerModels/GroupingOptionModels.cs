using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
	/// <summary>
	/// Declares no members; GroupingOptionsViewModel carries the data.
	/// </summary>
	public class GroupingOptionViewModels
	{
	}

	/// <summary>
	/// ViewModel for Data Grouping Options
	/// </summary>
	public class GroupingOptionsViewModel
	{
		public List<string> Data { get; set; }
	}
}
