/*
 * Abstract base for audit-log reads: paged logs filtered by optional date range, user and action
 * (page 1, pageSize 100 by default), and one user's activity.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public abstract class AuditRepositoryBase : IAuditRepository
    {
        public abstract Task<GetAuditLogsViewModel> GetAuditLogs(DateTime? fromDate = null, DateTime? toDate = null, string userId = null,
            string action = null, int page = 1, int pageSize = 100);
        public abstract Task<List<GetUserActivityViewModel>> GetUserActivity(string userId, DateTime? fromDate = null, DateTime? toDate = null);
    }
}
