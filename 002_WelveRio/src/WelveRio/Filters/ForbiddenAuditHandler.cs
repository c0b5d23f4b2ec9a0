/*
 * Message handler that lets the rest of the Web API pipeline produce a response first. Only when
 * that response is 403 Forbidden does it write an audit entry with the user id, client IP, user
 * agent and request path. The audit call is awaited before the response is returned, so its time
 * adds to the request. Any failure while auditing is logged and swallowed, and the original
 * response is returned unchanged.
 */
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using log4net;
using Microsoft.AspNet.Identity;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace WelveRio.Filters
{
    /// <summary>
    /// Audits every 403 response passing through the message pipeline.
    /// </summary>
    public class ForbiddenAuditHandler : DelegatingHandler
    {
        private readonly IAuditLoggerService _auditService;
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;
        private static readonly ILog _log = LogManager.GetLogger(typeof(ForbiddenAuditHandler));

        public ForbiddenAuditHandler(IAuditLoggerService auditService, ILicenseHelperWrapper licenseHelperWrapper)
        {
            _auditService = auditService;
            _licenseHelperWrapper = licenseHelperWrapper;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);

            // Only the final status code is checked, so a 403 is audited whichever controller or
            // filter produced it.
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                try
                {
                    string userId = HttpContext.Current?.User?.Identity?.GetUserId();
                    string ip = _licenseHelperWrapper.GetClientIPAddress();
                    string userAgent = HttpContext.Current.Request.UserAgent;
                    // AbsolutePath drops the query string, so "/api/items?id=5" is logged as
                    // "/api/items".
                    string path = request.RequestUri?.AbsolutePath;

                    await _auditService.LogAsync(
                        userId,
                        Constants.AuditAction.ForbiddenAccess,
                        "Controller",
                        null,
                        new { Unauthorized = false, UserAgent = userAgent, Path = path },
                        ip);
                }
                catch (Exception ex)
                {
                    _log.Error("403 logging failed", ex);
                }
            }

            return response;
        }
    }
}
