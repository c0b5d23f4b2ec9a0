/*
 * Read side of the audit log: a filtered, paged list and one user's activity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // Reading the audit log (AuditRepositoryBase; PostgreSQL class only).
    public interface IAuditRepository
    {
        /// <summary>
        /// Every filter defaults to null, and paging defaults to page 1 of 100 rows.
        /// </summary>
        Task<GetAuditLogsViewModel> GetAuditLogs(DateTime? fromDate = null, DateTime? toDate = null, string userId = null,
            string action = null, int page = 1, int pageSize = 100);
        /// <summary>
        /// userId has no default here, and the date range stays optional.
        /// </summary>
        Task<List<GetUserActivityViewModel>> GetUserActivity(string userId, DateTime? fromDate = null, DateTime? toDate = null);
    }
}
