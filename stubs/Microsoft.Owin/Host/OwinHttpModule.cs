// Stand-in for Microsoft.Owin.Host.SystemWeb (OwinHttpModule, GetOwinContext extensions) and Microsoft.Owin.OwinStartupAttribute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Http;
using Microsoft.Owin;
using Microsoft.Owin.Builder;
using Owin;

namespace Microsoft.Owin
{
    /// <summary>Names the class whose Configuration(IAppBuilder) method sets up the app.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class OwinStartupAttribute : Attribute
    {
        /// <summary>
        /// Only a type can be given in this stub. The library's attribute also has constructors
        /// that take a friendly name and a method name.
        /// </summary>
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }
}

namespace Microsoft.Owin.Host.SystemWeb
{
    /// <summary>ASP.NET module: runs the app's Startup once, gives each request its OWIN context, turns the
    /// Active middleware's identity (a bearer token) into HttpContext.User, and ends the context with the request.
    /// Web.config: &lt;add name="Owin" type="Microsoft.Owin.Host.SystemWeb.OwinHttpModule, Microsoft.Owin" /&gt;.</summary>
    public class OwinHttpModule : IHttpModule
    {
        private const string ContextKey = "owin.Context";
        private static readonly object Gate = new object();
        private static AppBuilder _app;

        public void Init(HttpApplication application)
        {
            EnsureStarted();
            application.AuthenticateRequest += (sender, e) =>
                GetContext(new HttpContextWrapper(((HttpApplication)sender).Context)).AuthenticateActive();
            application.EndRequest += (sender, e) =>
            {
                var items = ((HttpApplication)sender).Context.Items;
                (items[ContextKey] as OwinContext)?.Dispose();
                items.Remove(ContextKey);
            };
        }

        public void Dispose() { }

        /// <summary>Runs Configuration(IAppBuilder) of the [assembly: OwinStartup] class once per AppDomain.</summary>
        public static IAppBuilder EnsureStarted() => App;

        internal static AppBuilder App
        {
            get
            {
                lock (Gate)
                {
                    if (_app == null)
                    {
                        var startupType = FindStartupType();
                        var configuration = startupType.GetMethod("Configuration", new[] { typeof(IAppBuilder) })
                            ?? throw new InvalidOperationException(startupType.FullName + " has no Configuration(IAppBuilder) method.");
                        var app = new AppBuilder();
                        configuration.Invoke(configuration.IsStatic ? null : Activator.CreateInstance(startupType), new object[] { app });
                        _app = app;
                    }
                    return _app;
                }
            }
        }

        /// <summary>
        /// Only the OwinStartup attribute is searched here, and the first one found is used. The
        /// Katana host also honours the owin:appStartup setting and falls back to a class named
        /// Startup.
        /// </summary>
        private static Type FindStartupType()
        {
            IEnumerable<Assembly> assemblies = HostingEnvironment.IsHosted
                ? BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                : AppDomain.CurrentDomain.GetAssemblies();
            var attribute = assemblies.Select(a => a.GetCustomAttribute<OwinStartupAttribute>()).FirstOrDefault(a => a != null);
            if (attribute == null)
                throw new InvalidOperationException("No assembly carries [assembly: OwinStartup(typeof(...))].");
            return attribute.StartupType;
        }

        internal static OwinContext GetContext(HttpContextBase http)
        {
            var context = http.Items[ContextKey] as OwinContext;
            if (context == null)
            {
                context = new OwinContext(App, name => http.Request.Headers[name], () => http.User,
                    principal => { http.User = principal; Thread.CurrentPrincipal = principal; });
                http.Items[ContextKey] = context;
            }
            return context;
        }

        /// <summary>Context of a Web API request: the ASP.NET one when web-hosted, else one kept on the message.</summary>
        internal static OwinContext GetContext(HttpRequestMessage request)
        {
            object value;
            if (request.Properties.TryGetValue("MS_HttpContext", out value) && value is HttpContextBase http)
                return GetContext(http);
            if (request.Properties.TryGetValue(ContextKey, out value))
                return (OwinContext)value;
            var context = new OwinContext(App,
                name => request.Headers.TryGetValues(name, out var values) ? string.Join(",", values) : null,
                () => request.GetRequestContext()?.Principal,
                principal =>
                {
                    var requestContext = request.GetRequestContext();
                    if (requestContext != null) requestContext.Principal = principal;
                    Thread.CurrentPrincipal = principal;
                });
            request.Properties[ContextKey] = context;
            request.RegisterForDispose(context);
            return context;
        }
    }
}

namespace System.Web
{
    public static class HttpContextExtensions
    {
        /// <summary>
        /// A request without a context gets a new one here. The Katana extension instead throws
        /// InvalidOperationException when the request has no OWIN environment.
        /// </summary>
        public static IOwinContext GetOwinContext(this HttpRequest request) =>
            Microsoft.Owin.Host.SystemWeb.OwinHttpModule.GetContext(request.RequestContext.HttpContext);
    }
}

namespace System.Net.Http
{
    public static class OwinHttpRequestMessageExtensions
    {
        public static IOwinContext GetOwinContext(this HttpRequestMessage request) =>
            Microsoft.Owin.Host.SystemWeb.OwinHttpModule.GetContext(request);
    }
}
