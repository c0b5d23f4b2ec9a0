/*
 * Wraps one page of view columns: TotalItems, ItemPerPage and CurrentPage describe the page, and
 * Data holds its entries.
 */
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewColumnListViewModels
    {

    }

    public class GetViewColumnsListViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        /// <summary>
        /// Not set here, so Data stays null until assigned.
        /// </summary>
        public List<GetViewColumnListViewModel> Data { get; set; }
    }
}
