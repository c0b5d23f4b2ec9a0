/*
 * Web API authorization filter that audits requests whose principal is missing or not
 * authenticated. For those requests it collects the user id, the controller type and action name,
 * the client IP and the user agent, then queues an audit entry on the thread pool without waiting
 * for it. It never rejects a request itself, and the base class authorization runs afterward in
 * every case.
 */
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using log4net;
using Microsoft.AspNet.Identity;
using System;
using System.Threading;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace WelveRio.Filters
{
    /// <summary>
    /// Logs access attempts by unauthenticated users.
    /// </summary>
    public class AuditAuthorizationFilter : AuthorizationFilterAttribute
    {
        private readonly IAuditLoggerService _auditService;
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;
        private readonly ILog _log;

        public AuditAuthorizationFilter(
            IAuditLoggerService auditService,
            ILicenseHelperWrapper licenseHelperWrapper)
        {
            _auditService = auditService;
            _licenseHelperWrapper = licenseHelperWrapper;
            _log = LogManager.GetLogger(typeof(AuditAuthorizationFilter));
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // If the user is NOT authenticated
            if (!(actionContext.RequestContext.Principal?.Identity?.IsAuthenticated ?? false))
            {
                // Every value is read here, on the request thread, because HttpContext.Current
                // belongs to the request and is not available inside the thread-pool callback
                // below.
                string userId = HttpContext.Current?.User?.Identity?.GetUserId();
                // Together with the action name this forms the logged path, e.g. controller type
                // A.B.OrdersController with action Get gives "A.B.OrdersController.Get".
                string controller = actionContext.ControllerContext.ControllerDescriptor.ControllerType.FullName;
                string action = actionContext.ActionDescriptor.ActionName;
                string ip = _licenseHelperWrapper.GetClientIPAddress();
                var userAgent = HttpContext.Current?.Request.UserAgent;

                // fire-and-forget audit log
                ThreadPool.QueueUserWorkItem(async _ =>
                {
                    // Nothing awaits this queued work, so a failure in the log call is caught here
                    // and written to log4net.
                    try
                    {
                        await _auditService.LogAsync(
                            userId,
                            Constants.AuditAction.Unauthorized,
                            "Controller",
                            null,
                            new { Unauthorized = false, UserAgent = userAgent, Path = string.Format("{0}.{1}", controller, action) },
                            ip);
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Failed to log unauthorized access", ex);
                    }
                });
            }

            // This runs for authenticated and unauthenticated requests alike, so the audit never
            // changes the authorization outcome.
            base.OnAuthorization(actionContext);
        }
    }
}
