// Stand-in for Microsoft.AspNet.Identity.IdentityResult, IdentityMessage and DefaultAuthenticationTypes (package Microsoft.AspNet.Identity.Core).
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AspNet.Identity
{
    public class IdentityResult
    {
        private static readonly IdentityResult SuccessResult = new IdentityResult(true);

        public IdentityResult(params string[] errors) : this((IEnumerable<string>)errors) { }

        public IdentityResult(IEnumerable<string> errors)
        {
            Errors = (errors ?? Enumerable.Empty<string>()).ToList();
            Succeeded = false;
        }

        protected IdentityResult(bool success)
        {
            Succeeded = success;
            Errors = new string[0];
        }

        public bool Succeeded { get; private set; }

        public IEnumerable<string> Errors { get; private set; }

        public static IdentityResult Success => SuccessResult;

        public static IdentityResult Failed(params string[] errors) => new IdentityResult(errors);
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
