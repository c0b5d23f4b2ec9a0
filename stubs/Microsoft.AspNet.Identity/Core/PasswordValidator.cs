// Stand-in for Microsoft.AspNet.Identity.PasswordValidator (package Microsoft.AspNet.Identity.Core).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public class PasswordValidator
    {
        public int RequiredLength { get; set; }

        public bool RequireNonLetterOrDigit { get; set; }

        public bool RequireDigit { get; set; }

        public bool RequireLowercase { get; set; }

        public bool RequireUppercase { get; set; }

        public Task<IdentityResult> ValidateAsync(string item)
        {
            // A null password is checked as an empty one here, whereas Identity's validator throws
            // ArgumentNullException.
            var password = item ?? string.Empty;
            var errors = new List<string>();
            if (password.Length < RequiredLength)
                errors.Add(string.Format("Passwords must be at least {0} characters.", RequiredLength));
            if (RequireNonLetterOrDigit && password.All(char.IsLetterOrDigit))
                errors.Add("Passwords must have at least one non letter or digit character.");
            if (RequireDigit && !password.Any(c => c >= '0' && c <= '9'))
                errors.Add("Passwords must have at least one digit ('0'-'9').");
            if (RequireLowercase && !password.Any(c => c >= 'a' && c <= 'z'))
                errors.Add("Passwords must have at least one lowercase ('a'-'z').");
            if (RequireUppercase && !password.Any(c => c >= 'A' && c <= 'Z'))
                errors.Add("Passwords must have at least one uppercase ('A'-'Z').");
            return Task.FromResult(errors.Count == 0 ? IdentityResult.Success : IdentityResult.Failed(errors.ToArray()));
        }
    }
}
