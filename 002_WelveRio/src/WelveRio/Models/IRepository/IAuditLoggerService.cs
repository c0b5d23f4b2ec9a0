/*
 * Contract of the audit writer, with one method for each kind of audited event. Each method takes
 * the acting user and the client IP address.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // Writes audit rows (tQQAuditLog) for sign-ins, administrative changes, query runs and view/function access.
    public interface IAuditLoggerService
    {
        /// <summary>
        /// The general form: action is an enum, and details may be any object.
        /// </summary>
        Task LogAsync(string userId, Constants.AuditAction action, string entityType, string entityId, object details, string ipAddress);
        Task LogAdminActionAsync(string userId, string action, string detailsJson, string ipAddress);
        Task LogLoginAsync(string userId, bool success, string ipAddress, string userAgent);
        /// <summary>
        /// queryId may be null. The row count and the parameters used travel with the name.
        /// </summary>
        Task LogQueryExecutionAsync(string userId, int? queryId, string queryName, int rowCount, string ipAddress, List<EQQParameter> parameters);
        Task LogViewAccessAsync(string userId, int viewId, string viewName, string ipAddress);
    }
}
