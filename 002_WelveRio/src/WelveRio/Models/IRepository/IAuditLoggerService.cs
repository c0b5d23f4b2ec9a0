using System.Collections.Generic;
using System.Threading.Tasks;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // Writes audit rows (tQQAuditLog / tqqauditlog) for the controllers and handlers.
    public interface IAuditLoggerService
    {
        Task LogAdminActionAsync(string userId, string action, string detailsJson, string ip);
        Task LogAsync(string userId, Constants.AuditAction action, string entityType, string entityId, object details, string ip);
        Task LogLoginAsync(string userId, bool ok, string ip, string userAgent);
        Task LogQueryExecutionAsync(string userId, int? queryId, string name, int rows, string ip, List<EQQParameter> parameters);
        Task LogViewAccessAsync(string userId, int id, string name, string ip);
    }
}
