/*
 * Serves read-only audit data over HTTP under the api/v1/Audit prefix, to authenticated callers
 * only. The repository comes from IRepositoryResolveFactory at construction, and the role check
 * goes through IUtilityWrapper. Both actions check the caller's role first, then pass their
 * parameters unchanged to the audit repository and return its result. Any exception becomes a 404
 * response built from the exception's messages.
 */
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using Microsoft.AspNet.Identity;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelveRio.Controllers
{
    [Authorize]
    [RoutePrefix("api/v1/Audit")]
    public class AuditController : ApiController
    {
        private readonly IAuditRepository _repository;
        private readonly IUtilityWrapper _utilityWrapper;

        /// <summary>
        /// The factory is asked for the audit repository once, here, so each controller instance
        /// keeps that one repository for all its requests.
        /// </summary>
        public AuditController(IRepositoryResolveFactory repository, IUtilityWrapper utilityWrapper)
        {
            _repository = repository.ResolveAuditRepository();
            _utilityWrapper = utilityWrapper;
        }

        #region Audit Logs
        /// <summary>
        /// Every audit log query needs SecurityAdmin at View level. The filters, page and pageSize
        /// (1 and 100 by default) go to the repository unchanged, so how paging and null filters
        /// are handled is decided there.
        /// </summary>
        [Route("GetAuditLogs")]
        [HttpGet]
        public async Task<IHttpActionResult> GetAuditLogs(DateTime? fromDate = null, DateTime? toDate = null,
            string userId = null, string action = null, int page = 1, int pageSize = 100)
        {
            try
            {
                var loginUserId = User.Identity.GetUserId();
                if (!_utilityWrapper.VerifyUserRole(loginUserId, Constants.EQQRole.SecurityAdmin, Constants.EQQPermissionLevel.View))
                {
                    return Unauthorized();
                }

                var entity = await _repository.GetAuditLogs(fromDate, toDate, userId, action, page, pageSize);
                return Ok(entity);
            }
            catch (Exception ex)
            {
                var message = Utility.GetAllMessages(ex);
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, message, ex));
            }
        }

        [Route("GetUserActivity/{userId}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetUserActivity(string userId, DateTime? fromDate = null, DateTime? toDate = null)
        {
            try
            {
                var loginUserId = User.Identity.GetUserId();
                // Callers may always read their own activity; asking for another user's activity
                // needs SecurityAdmin at View level, the same rule as GetAuditLogs.
                if (loginUserId != userId)
                {
                    if (!_utilityWrapper.VerifyUserRole(loginUserId, Constants.EQQRole.SecurityAdmin, Constants.EQQPermissionLevel.View))
                    {
                        return Unauthorized();
                    }
                }

                var entity = await _repository.GetUserActivity(userId, fromDate, toDate);
                return Ok(entity);
            }
            catch (Exception ex)
            {
                var message = Utility.GetAllMessages(ex);
                // Failures, including repository errors, surface as 404 responses, the same as in
                // GetAuditLogs.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, message, ex));
            }
        }
        #endregion
    }
}
