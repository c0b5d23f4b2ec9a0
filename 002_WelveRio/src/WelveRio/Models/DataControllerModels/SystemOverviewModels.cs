/*
 * Holds count figures for views and queries. GetSystemOverviewViewModel carries both sets in one
 * object. GetViewOverviewViewModel and GetQueryOverviewViewModel each carry one half, with the
 * same property names and types, so values map across field by field. Each set has a total, counts
 * by state (in process, saved, generated, active, inactive, void), an active count without
 * EQQDemo, and an active limit.
 */
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class SystemOverviewViewModels
    {

    }
    public class GetSystemOverviewViewModel
    {
        /// <summary>
        /// These classes enforce no relation among the counts, so TotalViews is not derived from
        /// the state counts.
        /// </summary>
        public int TotalViews { get; set; }
        public int TotalActiveViewsWithoutEQQDemo { get; set; }
        public int TotalInProcessViews { get; set; }
        public int TotalSavedViews { get; set; }
        public int TotalGeneratedViews { get; set; }
        public int TotalActiveViews { get; set; }
        public int TotalInactiveViews { get; set; }
        public int TotalVoidViews { get; set; }
        /// <summary>
        /// Stored beside TotalActiveViews; nothing here compares the two.
        /// </summary>
        public int ActiveViewLimit { get; set; }
        public int TotalQueries { get; set; }
        public int TotalActiveQueriesWithoutEQQDemo { get; set; }
        public int TotalInProcessQueries { get; set; }
        public int TotalSavedQueries { get; set; }
        public int TotalGeneratedQueries { get; set; }
        public int TotalActiveQueries { get; set; }
        public int TotalInactiveQueries { get; set; }
        public int TotalVoidQueries { get; set; }
        /// <summary>
        /// Stored beside TotalActiveQueries; nothing here compares the two.
        /// </summary>
        public int ActiveQueryLimit { get; set; }
    }

    /// <summary>
    /// Has the same names and types as the view half of GetSystemOverviewViewModel.
    /// </summary>
    public class GetViewOverviewViewModel
    {
        public int TotalViews { get; set; }
        public int TotalActiveViewsWithoutEQQDemo { get; set; }
        public int TotalInProcessViews { get; set; }
        public int TotalSavedViews { get; set; }
        public int TotalGeneratedViews { get; set; }
        public int TotalActiveViews { get; set; }
        public int TotalInactiveViews { get; set; }
        public int TotalVoidViews { get; set; }
        public int ActiveViewLimit { get; set; }
    }

    /// <summary>
    /// Has the same names and types as the query half of GetSystemOverviewViewModel.
    /// </summary>
    public class GetQueryOverviewViewModel
    {
        public int TotalQueries { get; set; }
        public int TotalActiveQueriesWithoutEQQDemo { get; set; }
        public int TotalInProcessQueries { get; set; }
        public int TotalSavedQueries { get; set; }
        public int TotalGeneratedQueries { get; set; }
        public int TotalActiveQueries { get; set; }
        public int TotalInactiveQueries { get; set; }
        public int TotalVoidQueries { get; set; }
        public int ActiveQueryLimit { get; set; }
    }
}
