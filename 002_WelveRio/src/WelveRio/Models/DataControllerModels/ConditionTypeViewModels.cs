/*
 * Data shapes for condition types. GetConditionTypeViewModel holds one type's id, description and
 * label, and GetConditionTypesViewModel wraps a list of them with total, page-size and
 * current-page numbers.
 */
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ConditionTypeViewModels
    {
    }

    public class GetConditionTypeViewModel
    {
        public int ConditionTypeId { get; set; }
        public string ConditionTypeDesc { get; set; }
        public string Label { get; set; }


    }

    public class GetConditionTypesViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetConditionTypeViewModel> Data { get; set; }
    }

}
