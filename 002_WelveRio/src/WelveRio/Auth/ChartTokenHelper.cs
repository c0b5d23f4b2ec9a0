/*
 * Turns a ChartConfig into a signed text token and back. Encoding serializes to UTF-8 JSON and
 * appends the HMAC of those exact bytes. Decoding splits at the dot, decodes both halves and
 * recomputes the HMAC over the decoded payload. It deserializes only when the two HMACs match.
 * Both directions share one lazily built key per process.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Auth
{
    // Chart tokens: the chart's configuration as JSON, signed with HMAC-SHA256 ("<payload>.<signature>", both base64url),
    // so a token cannot be changed (e.g. to another query or a later expiry) without being refused.
    // The key is the appSetting ChartTokenKey (base64) when set, else one drawn when the application starts.
    public static class ChartTokenHelper
    {
        /// <summary>
        /// Built once, on first use. A configured value that is not base64 throws FormatException,
        /// and Lazy rethrows it on every later use. A drawn key changes on each restart, so tokens
        /// from before the restart then fail.
        /// </summary>
        private static readonly Lazy<byte[]> Key = new Lazy<byte[]>(() =>
        {
            var configured = ConfigurationManager.AppSettings["ChartTokenKey"];
            if (!string.IsNullOrEmpty(configured))
                return Convert.FromBase64String(configured);
            var key = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(key);
            return key;
        });

        public static string EncodeChartConfig(ChartConfig config)
        {
            var payload = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(config));
            return ToBase64Url(payload) + "." + ToBase64Url(Sign(payload));
        }

        public static ChartConfig DecodeChartConfig(string token)
        {
            // A null token counts as empty. Anything other than exactly two parts, such as
            // "a.b.c", leaves payload null and is refused.
            var parts = (token ?? string.Empty).Split('.');
            byte[] payload = parts.Length == 2 ? FromBase64Url(parts[0]) : null;
            byte[] signature = parts.Length == 2 ? FromBase64Url(parts[1]) : null;
            byte[] expected = payload == null ? null : Sign(payload);
            // compared in constant time
            if (signature == null || expected == null || signature.Length != expected.Length
                || expected.Zip(signature, (x, y) => x ^ y).Aggregate(0, (all, d) => all | d) != 0)
            {
                throw new FormatException("The chart token is not valid.");
            }
            return JsonConvert.DeserializeObject<ChartConfig>(Encoding.UTF8.GetString(payload));
        }

        private static byte[] Sign(byte[] payload)
        {
            using (var hmac = new HMACSHA256(Key.Value))
                return hmac.ComputeHash(payload);
        }

        private static string ToBase64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            if (text.Any(c => !(char.IsLetterOrDigit(c) || c == '-' || c == '_'))) return null;
            // Restores the padding from the length. Three characters such as "-_8" get one "=" and
            // give "+/8=", and two get two. A length of 1 mod 4 gets three, fails to decode and
            // returns null.
            var padded = text.Replace('-', '+').Replace('_', '/') + new string('=', (4 - text.Length % 4) % 4);
            try { return Convert.FromBase64String(padded); }
            catch (FormatException) { return null; }
        }
    }
}
