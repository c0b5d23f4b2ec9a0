using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    // A table of a view (controlling or dependent) as the view detail shows it, with the join columns that join it.
    public class GetViewTableListViewModel
    {
        public GetViewTableListViewModel()
        {
            this.JoinColumn = new List<GetViewJoinColumnViewModel>();
        }
        public int SQLViewTableId { get; set; }
        public int TableId { get; set; }
        public string TableName { get; set; }
        public string TableAlias { get; set; }
        public List<GetViewJoinColumnViewModel> JoinColumn { get; set; }
        public List<GetOnClauseRelationshipViewModel> OnClauses { get; set; }
    }
}
