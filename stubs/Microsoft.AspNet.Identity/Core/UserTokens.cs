// Stand-in for the password-reset token provider of Microsoft.AspNet.Identity (DataProtectorTokenProvider): own HMAC token.
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.AspNet.Identity
{
    /// <summary>Token = base64url(expiry ticks | HMAC-SHA256(purpose, user id, security stamp, expiry)).
    /// Key: appSettings "identity:TokenKey" (base64); without it a random key per process.</summary>
    internal static class UserTokens
    {
        /// <summary>
        /// Without the setting, the key is drawn once per process, so tokens made before a restart
        /// or by another process fail Validate. The library's provider instead protects its tokens
        /// with the IDataProtector it is given.
        /// </summary>
        private static readonly Lazy<byte[]> Key = new Lazy<byte[]>(() =>
        {
            var configured = ConfigurationManager.AppSettings["identity:TokenKey"];
            if (!string.IsNullOrEmpty(configured)) return Convert.FromBase64String(configured);
            var key = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
            return key;
        });

        public static string Create(string purpose, string userId, string stamp, DateTimeOffset expires)
        {
            var expiry = BitConverter.GetBytes(expires.UtcTicks);
            var mac = Mac(purpose, userId, stamp, expires.UtcTicks);
            var token = new byte[expiry.Length + mac.Length];
            Buffer.BlockCopy(expiry, 0, token, 0, expiry.Length);
            Buffer.BlockCopy(mac, 0, token, expiry.Length, mac.Length);
            return Convert.ToBase64String(token).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static bool Validate(string token, string purpose, string userId, string stamp, DateTimeOffset now)
        {
            if (string.IsNullOrEmpty(token)) return false;
            byte[] data;
            try
            {
                var text = token.Replace('-', '+').Replace('_', '/');
                data = Convert.FromBase64String(text + new string('=', (4 - text.Length % 4) % 4));
            }
            catch (FormatException)
            {
                return false;
            }
            if (data.Length != 8 + 32) return false;
            long expiresTicks = BitConverter.ToInt64(data, 0);
            if (expiresTicks <= now.UtcTicks) return false;
            var expected = Mac(purpose, userId, stamp, expiresTicks);
            int diff = 0;
            for (int i = 0; i < expected.Length; i++) diff |= expected[i] ^ data[8 + i];
            return diff == 0;
        }

        private static byte[] Mac(string purpose, string userId, string stamp, long expiresTicks)
        {
            var text = string.Join("\n", purpose, userId, stamp ?? string.Empty, expiresTicks.ToString());
            using (var hmac = new HMACSHA256(Key.Value))
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }
}
