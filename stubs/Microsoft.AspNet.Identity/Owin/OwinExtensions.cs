// Stand-in for Microsoft.AspNet.Identity.Owin (GetUserManager, CreatePerOwinContext) (package Microsoft.AspNet.Identity.Owin).
using System;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;

namespace Microsoft.AspNet.Identity.Owin
{
    public static class OwinContextExtensions
    {
        internal static string KeyFor<T>() => "AspNet.Identity.Owin:" + typeof(T).AssemblyQualifiedName;

        /// <summary>The request's instance registered with app.CreatePerOwinContext&lt;TManager&gt;.</summary>
        public static TManager GetUserManager<TManager>(this IOwinContext context) => context.Get<TManager>(KeyFor<TManager>());
    }

    /// <summary>Creates one T per request at its start; the host disposes it at the request's end.</summary>
    internal class PerContextFactoryHook<T> : OwinRequestHook where T : class
    {
        private readonly Func<T> _create;

        public PerContextFactoryHook(Func<T> create)
        {
            _create = create;
        }

        public override void BeginRequest(OwinContext context) => context.Set(OwinContextExtensions.KeyFor<T>(), _create());
    }
}

namespace Owin
{
    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class, IDisposable
        {
            if (createCallback == null) throw new ArgumentNullException(nameof(createCallback));
            return app.Use(new PerContextFactoryHook<T>(createCallback));
        }
    }
}
