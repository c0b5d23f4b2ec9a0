// Stand-in for Microsoft.Owin.Security.AuthenticationTicket / AuthenticationProperties / ISecureDataFormat (package Microsoft.Owin).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Claims;

namespace Microsoft.Owin.Security
{
    public class AuthenticationTicket
    {
        public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
        {
            Identity = identity;
            Properties = properties ?? new AuthenticationProperties();
        }

        public ClaimsIdentity Identity { get; private set; }

        public AuthenticationProperties Properties { get; private set; }
    }

    /// <summary>Ticket properties; issue and expiry times live in the dictionary so they travel with it.</summary>
    public class AuthenticationProperties
    {
        private const string IssuedKey = ".issued";
        private const string ExpiresKey = ".expires";

        public AuthenticationProperties() : this(null) { }

        public AuthenticationProperties(IDictionary<string, string> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public IDictionary<string, string> Dictionary { get; private set; }

        public DateTimeOffset? IssuedUtc
        {
            get { return GetTime(IssuedKey); }
            set { SetTime(IssuedKey, value); }
        }

        public DateTimeOffset? ExpiresUtc
        {
            get { return GetTime(ExpiresKey); }
            set { SetTime(ExpiresKey, value); }
        }

        /// <summary>
        /// Times are kept as round-trip "o" text. The library writes them in "r" (RFC 1123) form,
        /// so a time it wrote reads as null here.
        /// </summary>
        private DateTimeOffset? GetTime(string key)
        {
            string text;
            DateTimeOffset value;
            if (Dictionary.TryGetValue(key, out text) &&
                DateTimeOffset.TryParseExact(text, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value))
                return value;
            return null;
        }

        private void SetTime(string key, DateTimeOffset? value)
        {
            if (value.HasValue) Dictionary[key] = value.Value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
            else Dictionary.Remove(key);
        }
    }

    public interface ISecureDataFormat<TData>
    {
        string Protect(TData data);

        TData Unprotect(string protectedText);
    }
}
