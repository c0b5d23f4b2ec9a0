// Stand-in for Owin.IAppBuilder (package Owin) and Microsoft.Owin.Builder.AppBuilder (package Microsoft.Owin).
using System.Collections.Generic;
using Microsoft.Owin;
using Owin;

namespace Owin
{
    /// <summary>What a Startup class configures. Middleware here are <see cref="OwinRequestHook"/> objects.</summary>
    public interface IAppBuilder
    {
        /// <summary>
        /// Takes only an OwinRequestHook, unlike Owin's IAppBuilder, whose Use takes any middleware
        /// object plus arguments.
        /// </summary>
        IAppBuilder Use(OwinRequestHook middleware);
    }
}

namespace Microsoft.Owin.Builder
{
    public class AppBuilder : IAppBuilder
    {
        internal readonly List<OwinRequestHook> Hooks = new List<OwinRequestHook>();

        public IAppBuilder Use(OwinRequestHook middleware)
        {
            Hooks.Add(middleware);
            return this;
        }
    }
}
