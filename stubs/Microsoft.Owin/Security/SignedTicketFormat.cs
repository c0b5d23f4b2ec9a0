// Stand-in for the access-token format of Microsoft.Owin.Security (TicketDataFormat over data protection): own compact signed format.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Owin.Infrastructure;

namespace Microsoft.Owin.Security
{
    /// <summary>Ticket as text: base64url(claims, properties) "." base64url(HMAC-SHA256 of it).
    /// Unprotect gives null for a malformed, forged or expired ticket.
    /// The key is appSettings "owin:AccessTokenKey" (base64, at least 32 bytes); without it a random key per process.</summary>
    public class SignedTicketFormat : ISecureDataFormat<AuthenticationTicket>
    {
        private const byte FormatVersion = 1;
        private static readonly Lazy<byte[]> ConfiguredKey = new Lazy<byte[]>(ReadKey);
        private readonly byte[] _key = ConfiguredKey.Value;

        public string Protect(AuthenticationTicket data)
        {
            byte[] payload;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                var identity = data.Identity;
                writer.Write(FormatVersion);
                WriteText(writer, identity.AuthenticationType);
                WriteText(writer, identity.NameClaimType);
                WriteText(writer, identity.RoleClaimType);
                var claims = identity.Claims.ToList();
                writer.Write(claims.Count);
                foreach (var claim in claims)
                {
                    WriteText(writer, claim.Type);
                    WriteText(writer, claim.Value);
                    WriteText(writer, claim.ValueType);
                    WriteText(writer, claim.Issuer);
                }
                writer.Write(data.Properties.Dictionary.Count);
                foreach (var pair in data.Properties.Dictionary)
                {
                    WriteText(writer, pair.Key);
                    WriteText(writer, pair.Value);
                }
                writer.Flush();
                payload = stream.ToArray();
            }
            // Anyone who base64url-decodes the first part can read the claims. The library's
            // TicketDataFormat passes the ticket through a data protector, which encrypts as well
            // as signs.
            return Base64Url(payload) + "." + Base64Url(Sign(payload));
        }

        public AuthenticationTicket Unprotect(string protectedText)
        {
            if (string.IsNullOrEmpty(protectedText)) return null;
            var parts = protectedText.Split('.');
            if (parts.Length != 2) return null;
            byte[] payload, signature;
            try
            {
                payload = FromBase64Url(parts[0]);
                signature = FromBase64Url(parts[1]);
            }
            catch (FormatException)
            {
                return null;
            }
            if (!FixedTimeEquals(Sign(payload), signature)) return null;

            AuthenticationTicket ticket;
            using (var reader = new BinaryReader(new MemoryStream(payload), Encoding.UTF8))
            {
                if (reader.ReadByte() != FormatVersion) return null;
                var identity = new ClaimsIdentity(ReadText(reader), ReadText(reader), ReadText(reader));
                for (int i = reader.ReadInt32(); i > 0; i--)
                {
                    string type = ReadText(reader), value = ReadText(reader), valueType = ReadText(reader), issuer = ReadText(reader);
                    identity.AddClaim(new Claim(type, value, valueType, issuer));
                }
                var properties = new AuthenticationProperties();
                for (int i = reader.ReadInt32(); i > 0; i--)
                    properties.Dictionary[ReadText(reader)] = ReadText(reader);
                ticket = new AuthenticationTicket(identity, properties);
            }
            var expires = ticket.Properties.ExpiresUtc;
            // This stub checks expiry inside the format. In the library,
            // TicketDataFormat.Unprotect does not look at expiry, and the bearer handler rejects
            // an expired ticket.
            if (expires.HasValue && expires.Value <= new SystemClock().UtcNow) return null;
            return ticket;
        }

        private byte[] Sign(byte[] payload)
        {
            using (var hmac = new HMACSHA256(_key))
                return hmac.ComputeHash(payload);
        }

        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            if (a.Length != b.Length) return false;
            int diff = 0;
            for (int i = 0; i < a.Length; i++) diff |= a[i] ^ b[i];
            return diff == 0;
        }

        private static void WriteText(BinaryWriter writer, string text)
        {
            writer.Write(text != null);
            if (text != null) writer.Write(text);
        }

        private static string ReadText(BinaryReader reader) => reader.ReadBoolean() ? reader.ReadString() : null;

        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] FromBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text + new string('=', (4 - text.Length % 4) % 4));
        }

        private static byte[] ReadKey()
        {
            var configured = ConfigurationManager.AppSettings["owin:AccessTokenKey"];
            if (!string.IsNullOrEmpty(configured))
            {
                var configuredKey = Convert.FromBase64String(configured);
                if (configuredKey.Length < 32) throw new ArgumentException("The signing key owin:AccessTokenKey must have at least 32 bytes.");
                return configuredKey;
            }
            // Without the setting, each process gets its own random key, so another process
            // rejects tokens this one issued. The library's default protector derives its keys
            // from the machine key instead.
            var key = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
            return key;
        }
    }
}
