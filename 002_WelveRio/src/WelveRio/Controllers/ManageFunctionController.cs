/*
 * Web API controller for managing functions: listing built-in functions and their categories,
 * reading a function from an uploaded file, creating, reading, updating and deleting imported
 * functions, and scanning and bulk-importing functions that already exist in the database. Every
 * action hands its work to one repository, resolved from the factory in the constructor, and
 * several actions then write an audit entry with the caller's user id and client IP address. The
 * audit call always runs after the repository call, so a failed repository call logs nothing, and
 * a failed audit call turns a completed change into an error response. Every action catches any
 * exception, joins the exception chain into one message, and rethrows it as an
 * HttpResponseException.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Security;
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using Microsoft.AspNet.Identity;

namespace WelveRio.Controllers
{
    /// <summary>
    /// Applies to every action, so a request without an authenticated user is rejected before any
    /// action runs, and each User.Identity.GetUserId call has an identity to read.
    /// </summary>
    [System.Web.Http.Authorize]
    [RoutePrefix("api/v1/ManageFunction")]
    public class ManageFunctionController : ApiController
    {
        /// <summary>
        /// Resolved once in the constructor and then shared by all actions of this controller
        /// instance.
        /// </summary>
        readonly IManageFunctionRepository _repository;
        readonly IAuditLoggerService _auditService;
        readonly ILicenseHelperWrapper _licenseHelperWrapper;

        /// <summary>
        /// The factory is only used here to obtain the function repository and is not kept.
        /// </summary>
        public ManageFunctionController(IRepositoryResolveFactory repository, IAuditLoggerService auditService, ILicenseHelperWrapper licenseHelperWrapper)
        {
            _repository = repository.ResolveManageFunctionRepository();
            _auditService = auditService;
            _licenseHelperWrapper = licenseHelperWrapper;
        }

        /// <summary>
        /// The URL comes from the route attribute, so this endpoint is reached as
        /// GetBuiltInFunctions even though the method is named GetImportedFunctions.
        /// </summary>
        [Route("GetBuiltInFunctions"), HttpGet]
        [ResponseType(typeof(GetFunctionsModel))]
        public IHttpActionResult GetImportedFunctions()
        {
            try
            {
                // The query model is read from System.Web's HttpContext.Current rather than from a
                // bound parameter, so this action needs that context to be present.
                var queryModel = Utility.GetQueryModel(System.Web.HttpContext.Current.Request);
                var result = _repository.GetBuiltInFunctions(queryModel);

                return Ok(result);
            }
            catch (Exception exp)
            {
                // Joins the outer exception message with each inner one, using the given separator
                // between them, so the client sees the whole chain in one string.
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                // Any failure, such as a database error, is reported as 404 NotFound, with the
                // original exception attached to the error response.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("GetFunctionCategories"), HttpGet]
        [ResponseType(typeof(GetFunctionCategoriesModel))]
        public IHttpActionResult GetFunctionCategories()
        {
            try
            {
                var queryModel = Utility.GetQueryModel(System.Web.HttpContext.Current.Request);
                var result = _repository.GetFunctionCategories(queryModel);

                return Ok(result);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("GetImportFunctionInfoFromUploadFile"), HttpPost]
        [ResponseType(typeof(ImportedFunctionInfoModel))]
        public async Task<IHttpActionResult> GetImportFunctionInfoFromUploadFile(ImportFunctionBindingModel model)
        {
            try
            {
                // An invalid model is returned as a 400 result rather than thrown, so it skips the
                // repository, the audit log and the catch block.
                if (!ModelState.IsValid)
                    return BadRequest(ModelState);

                var userId = User.Identity.GetUserId();
                // The audit call below reads result.FunctionName, so a null result would throw
                // there and be reported through the catch as a 404.
                var result = _repository.GetImportFunctionInfoFromUploadFile(model, userId);

                // Log function file view
                await _auditService.LogViewAccessAsync(userId, model.FunctionId, result.FunctionName, _licenseHelperWrapper.GetClientIPAddress());

                return Ok(result);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("CreateImportedFunction"), HttpPost]
        [ResponseType(typeof(CreateImportedFunctionModel))]
        public async Task<IHttpActionResult> CreateImportedFunction(ImportFunctionBindingModel model)
        {
            try
            {
                // As in the other POST actions, validation runs before the user id is read or the
                // repository is called.
                if (!ModelState.IsValid)
                    return BadRequest(ModelState);

                string login_id = User.Identity.GetUserId();

                var result = _repository.CreateImportedFunction(model, login_id, true);

                // The audit entity id comes from the repository result, because the new function's
                // id exists only after creation; the name comes from the request model.
                await _auditService.LogAsync(login_id, Constants.AuditAction.ViewCreated, "Function", result.FunctionId.ToString(), model.FunctionName, _licenseHelperWrapper.GetClientIPAddress());

                return Ok(result);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("GetDetailImportedFunction/{key}"), HttpGet]
        [ResponseType(typeof(GetImportedFunctionDetailModel))]
        public async Task<IHttpActionResult> GetDetailImportedView(int key)
        {
            try
            {
                string login_id = User.Identity.GetUserId();
                // Builds its request model with GetCommonEQQModel, not the GetQueryModel helper
                // used by the list endpoints, and passes it to the repository together with the
                // key and the user id.
                var commonRequestModel = Utility.GetCommonEQQModel(System.Web.HttpContext.Current.Request);
                var result = _repository.GetDetailImportedFunction(key, commonRequestModel, login_id);

                // Log function file view
                await _auditService.LogViewAccessAsync(login_id, key, result.FunctionName, _licenseHelperWrapper.GetClientIPAddress());

                return this.Ok(result);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(this.Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("UpdateImportedFunction"), HttpPost]
        [ResponseType(typeof(UpdateImportedFunctionModel))]
        public async Task<IHttpActionResult> UpdateImportedView(ImportFunctionBindingModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest(ModelState);

                string login_id = this.User.Identity.GetUserId();

                // The repository receives the user id, but the audit entry below uses the
                // FunctionId from the request model, not from the update result.
                var result = _repository.UpdateImportedFunction(model, login_id);

                await _auditService.LogAsync(login_id, Constants.AuditAction.QueryModified, "Function", model.FunctionId.ToString(), model.FunctionName, _licenseHelperWrapper.GetClientIPAddress());

                return this.Ok(result);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("AddFunctionCategory"), HttpPost]
        [ResponseType(typeof(GetFunctionsModel))]
        public IHttpActionResult AddFunctionCategory(CreateFunctionCategoryRequest model)
        {
            try
            {
                // This action has no ModelState check and no audit entry, so the repository
                // receives the bound model as it is; Web API binds a missing body as null.
                var response = _repository.AddFunctionCategory(model);

                return Ok(response);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("GetFunctionUsage/{functionId}"), HttpGet]
        [ResponseType(typeof(FunctionUsageResponseModel))]
        public IHttpActionResult GetFunctionUsage(int functionId)
        {
            try
            {
                // The id comes only from the route; no user id is passed, and the usage lookup is
                // not audited.
                var response = _repository.GetFunctionUsage(functionId);

                return Ok(response);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("UpdateFunctionStatus"), HttpPost]
        [ResponseType(typeof(bool))]
        public IHttpActionResult UpdateFunctionStatus(ImportFunctionBindingModel model)
        {
            try
            {
                // The repository result is returned as is, declared as a bool; this status change
                // is not validated or audited here.
                var response = _repository.UpdateFunctionStatus(model);

                return Ok(response);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, errorMsg, exp));
            }
        }

        [Route("DeleteImportedFunction/{functionId}"), HttpDelete]
        [ResponseType(typeof(DeleteFunctionResponseModel))]
        public IHttpActionResult DeleteImportedFunction(int functionId)
        {
            try
            {
                var userId = User.Identity.GetUserId();
                // The user id is passed to the repository so it can act for that user; no audit
                // entry is written for deletes.
                var response = _repository.DeleteImportedFunction(functionId, userId);

                return Ok(response);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                // Unlike the read and update actions, delete, scan and bulk import report failures
                // as 500 InternalServerError.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, errorMsg, exp));
            }
        }

        [Route("ScanExistingFunctions"), HttpGet]
        [ResponseType(typeof(ScanExistingFunctionsResponseModel))]
        public IHttpActionResult ScanExistingFunctions()
        {
            try
            {
                var request = Utility.GetCommonEQQModel(System.Web.HttpContext.Current.Request);
                // Reads its request model from the current request in the same way as the detail
                // action, then returns the scan result without auditing it.
                var response = _repository.ScanExistingFunctions(request);

                return Ok(response);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, errorMsg, exp));
            }
        }

        [Route("BulkImportExistingFunctions"), HttpPost]
        [ResponseType(typeof(BulkImportFunctionsResponseModel))]
        public async Task<IHttpActionResult> BulkImportExistingFunctions([FromBody] BulkImportFunctionsRequest request)
        {
            try
            {
                var userId = User.Identity.GetUserId();
                // The request is bound from the body with no ModelState check, so the repository
                // must handle a null or empty request.
                var response = _repository.BulkImportExistingFunctions(request, userId);

                // SuccessCount is written both as the audit entity id and inside the message; for
                // example, 12 imported functions give entity id "12" and the message "Bulk
                // imported 12 existing functions from database".
                await _auditService.LogAsync(userId, Constants.AuditAction.AdminAction, "Function", response.SuccessCount.ToString(), $"Bulk imported {response.SuccessCount} existing functions from database", _licenseHelperWrapper.GetClientIPAddress());

                return Ok(response);
            }
            catch (Exception exp)
            {
                var errorMsg = Utility.GetAllMessages(exp, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, errorMsg, exp));
            }
        }

    }
}
