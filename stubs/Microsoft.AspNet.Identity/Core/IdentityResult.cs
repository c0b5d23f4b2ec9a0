// Stand-in for Microsoft.AspNet.Identity.IdentityResult, IdentityMessage and DefaultAuthenticationTypes (package Microsoft.AspNet.Identity.Core).
using System.Collections.Generic;

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        private IdentityResult(bool succeeded, string[] errors)
        {
            Succeeded = succeeded;
            Errors = errors;
        }

        public bool Succeeded { get; }

        public IEnumerable<string> Errors { get; }

        public static IdentityResult Success { get; } = new IdentityResult(true, new string[0]);

        /// <summary>
        /// A null errors array stays null here, whereas Identity substitutes a default error
        /// message.
        /// </summary>
        public static IdentityResult Failed(params string[] errors) => new IdentityResult(false, errors);
    }

    public class IdentityMessage
    {
        public virtual string Destination { get; set; }

        public virtual string Subject { get; set; }

        public virtual string Body { get; set; }
    }

    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";

        public const string ExternalCookie = "ExternalCookie";
    }
}
