/*
 * Data shapes for audit-log results, with no behaviour of their own. GetAuditLogsViewModel wraps
 * one page of GetAuditLogViewModel rows together with paging numbers. GetUserActivityViewModel
 * pairs an action's count and latest time with a list of GetRecentActivitiesViewModel entries.
 */
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    /// <summary>
    /// Declares no members. The other classes in this file carry the data.
    /// </summary>
    public class AuditLogViewModels
    {

    }

    public class GetAuditLogsViewModel
    {
        /// <summary>
        /// TotalItems, ItemPerPage and CurrentPage are set apart from Data. Nothing here checks
        /// that the size of Data agrees with them.
        /// </summary>
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetAuditLogViewModel> Data { get; set; }
    }

    public class GetAuditLogViewModel
    {
        public long AuditId { get; set; }
        public string UserId { get; set; }
        public string Action { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string Details { get; set; }
        public string IPAddress { get; set; }
        public string UserAgent { get; set; }
        /// <summary>
        /// Nullable, so an audit entry can be stored with no database id.
        /// </summary>
        public int? DatabaseId { get; set; }
        public DateTime Timestamp { get; set; }
        public string SessionId { get; set; }
    }

    public class GetUserActivityViewModel
    {
        public string Action { get; set; }
        public int Count { get; set; }
        public DateTime LastActivity { get; set; }
        public string UserId { get; set; }
        public List<GetRecentActivitiesViewModel> RecentActivities { get; set; }
    }

    public class GetRecentActivitiesViewModel
    {
        public string EntityId { get; set; }
        public string EntityType { get; set; }
        public string Details { get; set; }
        public DateTime Timestamp { get; set; }
        public string IPAddress { get; set; }
    }
}
