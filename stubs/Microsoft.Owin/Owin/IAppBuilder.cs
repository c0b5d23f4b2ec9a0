// Stand-in for Owin.IAppBuilder (package Owin) and Microsoft.Owin.Builder.AppBuilder (package Microsoft.Owin).
using System;
using System.Collections.Generic;
using Microsoft.Owin;
using Owin;

namespace Owin
{
    /// <summary>What a Startup class configures. Middleware here are <see cref="OwinRequestHook"/> objects.</summary>
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object middleware, params object[] args);
    }
}

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        internal readonly List<OwinRequestHook> Hooks = new List<OwinRequestHook>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var hook = middleware as OwinRequestHook;
            if (hook == null)
                throw new NotSupportedException("Only OwinRequestHook middleware is supported by this host.");
            Hooks.Add(hook);
            return this;
        }
    }
}
