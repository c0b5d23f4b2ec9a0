// Stand-in for Microsoft.Owin.IOwinContext / OwinContext (package Microsoft.Owin).
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.Owin.Builder;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
    /// <summary>
    /// This stub declares only Authentication and Get. The library's interface also has Request,
    /// Response, Environment, Set and TraceOutput.
    /// </summary>
    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }

        T Get<T>(string key);
    }

    /// <summary>One request's context: its environment, its authentication manager and the way to read the
    /// request's headers and to reach the host's user.</summary>
    public class OwinContext : IOwinContext, IDisposable
    {
        private readonly Func<string, string> _requestHeader;
        private readonly Func<IPrincipal> _getUser;
        private readonly Action<IPrincipal> _setUser;

        internal OwinContext(AppBuilder app, Func<string, string> requestHeader, Func<IPrincipal> getUser, Action<IPrincipal> setUser)
        {
            App = app;
            _requestHeader = requestHeader;
            _getUser = getUser;
            _setUser = setUser;
            Authentication = new AuthenticationManager(this);
            if (App != null)
                foreach (var hook in App.Hooks)
                    hook.BeginRequest(this);
        }

        internal AppBuilder App { get; }

        private readonly Dictionary<string, object> _environment = new Dictionary<string, object>(StringComparer.Ordinal);

        public IAuthenticationManager Authentication { get; }

        internal string GetRequestHeader(string name) => _requestHeader(name);

        internal ClaimsPrincipal User
        {
            get
            {
                var user = _getUser();
                if (user == null) return new ClaimsPrincipal(new ClaimsIdentity());
                return user as ClaimsPrincipal ?? new ClaimsPrincipal(user);
            }
            set { _setUser(value); }
        }

        public T Get<T>(string key)
        {
            object value;
            return _environment.TryGetValue(key, out value) ? (T)value : default(T);
        }

        public void Set<T>(string key, T value)
        {
            _environment[key] = value;
        }

        /// <summary>Identity of the given authentication type found in this request by the app's middleware, or null.</summary>
        internal ClaimsIdentity AuthenticateType(string authenticationType)
        {
            if (App == null) return null;
            foreach (var hook in App.Hooks)
            {
                if (!string.Equals(hook.AuthenticationType, authenticationType, StringComparison.Ordinal)) continue;
                var identity = hook.Authenticate(this);
                if (identity != null) return identity;
            }
            return null;
        }

        /// <summary>Runs the Active authentication middleware and gives the identity found to the host's user.</summary>
        internal void AuthenticateActive()
        {
            if (App == null) return;
            foreach (var hook in App.Hooks)
            {
                if (!hook.Active) continue;
                var identity = hook.Authenticate(this);
                if (identity != null)
                {
                    User = new ClaimsPrincipal(identity);
                    return;
                }
            }
        }

        /// <summary>Ends the request: disposes the per-request objects.</summary>
        public void Dispose()
        {
            // The library's OwinContext has no Dispose. Here it disposes each disposable value
            // kept in the environment, including objects made per request by CreatePerOwinContext,
            // and then empties the environment.
            foreach (var value in _environment.Values)
                (value as IDisposable)?.Dispose();
            _environment.Clear();
        }
    }
}
