/*
 * Sets up the Web API pipeline at startup. Unity builds controllers, handlers and filters. Four
 * message handlers run around every request, and only bearer tokens authenticate callers.
 * Attribute routes are mapped first, then conventional v1 routes that pick the action name from
 * the HTTP verb. JSON output uses camel case, and a global handler takes unhandled exceptions.
 */
using System;
using System.Web;
using System.Web.Http;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json.Serialization;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Cors;
using WelveRio.ExceptionHandling;
using System.Net.Http.Headers;
using WelveRio.Helpers;
using Unity.WebApi;
using Unity;
using System.Web.Http.Routing;
using System.Net.Http;

namespace WelveRio
{
    public class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.EnableCors();

            // The same container serves as the dependency resolver and resolves the audit handler
            // and filter below, so their constructor dependencies come from Unity registrations.
            IUnityContainer container = UnityWebActivator.UnityContainer;
            config.DependencyResolver = new UnityDependencyResolver(container);

            // Handlers run in the order they are added for the incoming request and in reverse
            // order for the response, so SaveRequestHandler sees each request first and its
            // response last.
            config.MessageHandlers.Add(new SaveRequestHandler());
            config.MessageHandlers.Add(new TokenValidationHandler());
            config.MessageHandlers.Add(new LanguageMessageHandler());
            config.MessageHandlers.Add(container.Resolve<Filters.ForbiddenAuditHandler>());

            // Web API configuration and services

            // Configure Web API to use only bearer token authentication.
            config.SuppressDefaultHostAuthentication();
            // SuppressDefaultHostAuthentication discards whatever principal the host set. This
            // filter then authenticates again using only the OAuth bearer authentication type.
            config.Filters.Add(new HostAuthenticationFilter(OAuthDefaults.AuthenticationType));
            config.Filters.Add(container.Resolve<Filters.AuditAuthorizationFilter>());

            // Web API routes
            config.MapHttpAttributeRoutes();

            // A POST with no id segment, such as POST api/v1/SomeController, defaults to the
            // Insert action on that controller.
            config.Routes.MapHttpRoute(
                name: "PostAction",
                routeTemplate: "api/v1/{controller}",
                defaults: new
                {
                    Action = "Insert",
                },
                constraints: new
                {
                    httpMethod = new HttpMethodConstraint(new HttpMethod("POST"))
                }
            );

            // A POST with one extra segment goes to Query, and that segment is passed as the id
            // route value.
            config.Routes.MapHttpRoute(
                name: "QueryPostAction",
                routeTemplate: "api/v1/{controller}/{id}",
                defaults: new
                {
                    Action = "Query",
                },
                constraints: new
                {
                    httpMethod = new HttpMethodConstraint(new HttpMethod("POST"))
                }
            );

            // The id constraint is matched case-insensitively and rejects any segment that begins
            // with CreateFunctionCategory, UpdateFunctionCategory or DeleteFunctionCategory. For
            // example, "updatefunctioncategory" fails the lookahead, while "42" passes.
            config.Routes.MapHttpRoute(
                name: "QueryPostActionEntity", //SELECT all
                routeTemplate: "api/v1/{controller}/{id}",
                defaults: new
                {
                    Action = "Query",
                },
                constraints: new
                {
                    id = @"(?i)(?!CreateFunctionCategory)(?!UpdateFunctionCategory)(?!DeleteFunctionCategory).*",
                    httpMethod = new HttpMethodConstraint(new HttpMethod("POST"))
                }
            );

            // PUT and DELETE use the same template as the POST query routes. The method constraint
            // alone decides between Update, Delete and Query.
            config.Routes.MapHttpRoute(
                name: "PutAction",
                routeTemplate: "api/v1/{controller}/{id}",
                defaults: new
                {
                    Action = "Update",
                },
                constraints: new
                {
                    httpMethod = new HttpMethodConstraint(new HttpMethod("PUT"))
                }
            );

            config.Routes.MapHttpRoute(
                name: "DELETEAction",
                routeTemplate: "api/v1/{controller}/{id}",
                defaults: new
                {

                    Action = "Delete"
                },
                constraints: new
                {
                    httpMethod = new HttpMethodConstraint(new HttpMethod("DELETE"))
                }
            );

            // A literal path for a GET request. None of the conventional routes above accept GET,
            // so a GET sent to this path falls through to this route.
            config.Routes.MapHttpRoute(
                     name: "GetCurrentUserInfoAction",
                     routeTemplate: "api/v1/ManageRoleUsers/GetCurrentUserInfo",
                     defaults: new
                     {
                         Action = "GetCurrentUserInfo",
                         controller = "ManageRoleUsers"
                     },
                     constraints: new
                     {
                         httpMethod = new HttpMethodConstraint(new HttpMethod("GET"))
                     }
            );

            // Changes only the serialized JSON names, for example FunctionCategoryId becomes
            // functionCategoryId. Property names inside strings built by hand are unaffected.
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            config.Services.Replace(typeof(IExceptionHandler), new GlobalExceptionHandler());
        }
    }
}
