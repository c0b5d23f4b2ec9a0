using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class JoinTypeViewModels
    {

    }
    public class GetJoinTypesViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetJoinTypeViewModel> Data { get; set; }
    }
    public class GetJoinTypeViewModel
    {

        public int JoinTypeId { get; set; }
        public string JoinTypeDescription { get; set; }
        /// <summary>
        /// IsDefault is set per item, and nothing here limits how many items in a list set it.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
