/*
 * Exposes read, create, update and delete endpoints for function categories on attribute routes.
 * Each action hands route or body data to a repository, in most cases together with the signed-in
 * user's id, and returns the repository's result as 200 OK. Create, update and delete then write
 * an admin audit entry holding a JSON summary and the client IP address. Every action catches any
 * exception, joins its message with those of its inner exceptions, and rethrows it as a 404
 * response.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using System.Web.Http.Description;
using WelveRio.ActionResults;
using Microsoft.AspNet.Identity;

using AutoMapper;
using WelveRio.Models.DataControllerModels;
using WelveRio.Helpers;
using WelveRio.Models.IRepository;
using Newtonsoft.Json;

namespace WelveRio.Controllers
{
    /// <summary>
    /// The prefix joins with each action's Route, for example
    /// api/v1/ManageFunctionCategory/GetFunctionCategories. Authorize rejects unauthenticated
    /// callers before any action runs.
    /// </summary>
    [RoutePrefix("api/v1/ManageFunctionCategory")]
    [Authorize]
    public class ManageFunctionCategoryController : ApiController
    {
        private readonly IManageFunctionCategoryRepository _repository;
        private readonly IAuditLoggerService _auditService;
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;

        /// <summary>
        /// The repository is obtained through the factory instead of being injected directly. The
        /// Unity resolver configured in WebApiConfig supplies all three arguments.
        /// </summary>
        public ManageFunctionCategoryController(IRepositoryResolveFactory repositoryFactory, IAuditLoggerService auditService,
            ILicenseHelperWrapper licenseHelperWrapper)
        {
            _repository = repositoryFactory.ResolveManageFunctionCategoryRepository();
            _auditService = auditService;
            _licenseHelperWrapper = licenseHelperWrapper;
        }


        [Route("GetFunctionCategories")]
        [HttpGet]
        [ResponseType(typeof (GetFunctionCategoriesViewModel))]
        public async Task<IHttpActionResult> GetFunctionCategories()
        {
            try
            {
                // The query model is built from the System.Web HttpContext rather than the Web API
                // Request, so this action depends on running under the System.Web host.
                var queryModel =
                    Utility.GetQueryModel(HttpContext.Current.Request);

                // GetUserId reads the user id claim from the bearer-token identity. The repository
                // receives it together with the query model.
                var userId = User.Identity.GetUserId();
                var returnEntity = await _repository.GetFunctionCategoriesAsync(queryModel, userId);
                return Ok(returnEntity);
            }
            catch (Exception ex)
            {
                // Each message, including those of inner exceptions, is joined with an
                // "InnerException:" separator, giving the client the whole chain as one string.
                var exmessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                // Every failure becomes a 404, whatever its cause. Web API converts an
                // HttpResponseException directly into that response.
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, exmessage, ex));
            }
        }

        /// <summary>
        /// Because of the int constraint, a segment such as "abc" does not match this route, so the
        /// action is never invoked.
        /// </summary>
        [Route("GetFunctionCategory/{categoryId:int}")]
        [HttpGet]
        [ResponseType(typeof(GetFunctionCategoryDetailViewModel))]
        public async Task<IHttpActionResult> GetFunctionCategory(int categoryId)
        {
            try
            {

                var returnEntity = await _repository.GetFunctionCategoryAsync(categoryId);
                return Ok(returnEntity);
            }
            catch (Exception ex)
            {
                var exmessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, exmessage, ex));
            }
        }

        [Route("CreateFunctionCategory")]
        [HttpPost]
        [ResponseType(typeof(CreateFunctionCategoryResultViewModel))]
        public async Task<IHttpActionResult> CreateFunctionCategory([FromBody] CreateFunctionCategoryBindingModel model)
        {
            try
            {
                // An invalid body returns 400 before the repository or the audit log is touched.
                // This is a normal return, not part of the exception path.
                if (!ModelState.IsValid)
                    return BadRequest(ModelState);

                var userId = User.Identity.GetUserId();
                var returnEntity = await _repository.CreateFunctionCategoryAsync(model, userId);
                // The audit entry is written only after the repository call has succeeded. If
                // logging throws, the category already exists but the caller still gets a 404. The
                // summary serializes as {"function_category": ...}, using the anonymous type's own
                // names.
                await _auditService.LogAdminActionAsync(userId, "CreateFunctionCategory",
                    JsonConvert.SerializeObject(new { function_category = model.FunctionCategory }),
                    _licenseHelperWrapper.GetClientIPAddress());

                return Ok(returnEntity);
            }
            catch (Exception ex)
            {
                var exmessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, exmessage, ex));
            }
        }

        /// <summary>
        /// PUT carries the category id in the body, not in the URL. The audit summary records both
        /// the id and the new value.
        /// </summary>
        [Route("UpdateFunctionCategory")]
        [HttpPut]
        [ResponseType(typeof(BooleanViewModel))]
        public async Task<IHttpActionResult> UpdateFunctionCategory([FromBody] UpdateFunctionCategoryBindingModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest(ModelState);

                var userId = User.Identity.GetUserId();
                var returnEntity = await _repository.UpdateFunctionCategoryAsync(model, userId);
                await _auditService.LogAdminActionAsync(userId, "UpdateFunctionCategory",
                    JsonConvert.SerializeObject(new { function_category_id = model.FunctionCategoryId, function_category = model.FunctionCategory }),
                    _licenseHelperWrapper.GetClientIPAddress());

                return Ok(returnEntity);
            }
            catch (Exception ex)
            {
                var exmessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, exmessage, ex));
            }
        }

        /// <summary>
        /// The id comes from the route. The audit summary records only that id, because no body is
        /// read.
        /// </summary>
        [Route("DeleteFunctionCategory/{categoryId:int}")]
        [HttpDelete]
        [ResponseType(typeof(BooleanViewModel))]
        public async Task<IHttpActionResult> DeleteFunctionCategory(int categoryId)
        {
            try
            {
                var userId = User.Identity.GetUserId();
                // The returned value is passed on unchanged, so any "not deleted" outcome the
                // repository reports still goes out as 200 OK.
                var returnEntity = await _repository.DeleteFunctionCategoryAsync(categoryId, userId);
                await _auditService.LogAdminActionAsync(userId, "DeleteFunctionCategory",
                    JsonConvert.SerializeObject(new { function_category_id = categoryId }),
                    _licenseHelperWrapper.GetClientIPAddress());

                return Ok(returnEntity);
            }
            catch (Exception ex)
            {
                var exmessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, exmessage, ex));
            }
        }

        /// <summary>
        /// A read-only check: no user id is passed and no audit entry is written. Callers can query
        /// it before calling DeleteFunctionCategory.
        /// </summary>
        [Route("CanDeleteCategory/{categoryId:int}")]
        [HttpGet]
        [ResponseType(typeof(BooleanViewModel))]
        public async Task<IHttpActionResult> CanDeleteCategory(int categoryId)
        {
            try
            {

                var returnEntity = await _repository.CanDeleteCategoryAsync(categoryId);
                return Ok(returnEntity);
            }
            catch (Exception ex)
            {
                var exmessage = Utility.GetAllMessages(ex, "\r\nInnerException:");
                throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.NotFound, exmessage, ex));
            }
        }
    }
}
