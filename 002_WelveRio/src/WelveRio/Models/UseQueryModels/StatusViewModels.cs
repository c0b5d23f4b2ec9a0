/*
 * Paged list of statuses, each an id with its description, in the same TotalItems, ItemPerPage,
 * CurrentPage and Data shape as the other list wrappers.
 */
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    public class StatusViewModels
    {
    }

    public class GetStatusViewsModel
    {
        public int TotalItems { get; set; }

        public int ItemPerPage { get; set; }

        public int CurrentPage { get; set; }
        public List<GetStatusViewModel> Data { get; set; }
    }

    public class GetStatusViewModel
    {
        public int StatusId { get; set; }
        public string StatusDescription { get; set; }
    }
}
