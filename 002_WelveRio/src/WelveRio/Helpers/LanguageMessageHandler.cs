/*
 * Normalizes each request's Accept-Language header to one supported culture and applies that
 * culture to the current thread before the request continues down the handler pipeline. SendAsync
 * first tries an exact match, then a match on the first two letters, and otherwise falls back to
 * en-US. Whichever step wins calls SetCulture, which rewrites the header and sets both the
 * thread's culture and its UI culture.
 */
using WelveRio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Helpers
{
    public class LanguageMessageHandler : DelegatingHandler
    {
        private readonly List<string> _supportedLanguages = new List<string>
        {
            "vi-VN",
            "ja-JP",
            "en-US"
        };

        private const string _langviVN = "vi-VN";
        private const string _langjaJP = "ja-JP";
        private const string _langenUS = "en-US";


        /// <summary>
        /// Header entries are checked in the order they appear, and quality values are not
        /// consulted. The comparison is exact and case-sensitive, so "en-us" fails here and is
        /// caught by the prefix pass instead.
        /// </summary>
        private bool SetHeaderIfAcceptLanguageMatchesSupportedLanguage(HttpRequestMessage request)
        {
            foreach (var language in request.Headers.AcceptLanguage)
            {
                if (_supportedLanguages.Contains(language.Value))
                {
                    this.SetCulture(request, language.Value);
                    return true;
                }
            }

            return false;
        }

        private bool SetHeaderIfGlobalAcceptLanguageMatchesSupportedLanguage(HttpRequestMessage request)
        {
            foreach (var language in request.Headers.AcceptLanguage)
            {
                // Entries shorter than two characters, such as "*", have no language prefix to
                // compare and are skipped.
                if (language.Value.Length < 2)
                {
                    continue;
                }

                var globalLang = language.Value.Substring(0, 2);
                if (this._supportedLanguages.Any(t => t.StartsWith(globalLang)))
                {
                    // The first supported culture that starts with the same two letters wins, so
                    // "en-GB" becomes "en-US" and a bare "ja" becomes "ja-JP".
                    this.SetCulture(request, this._supportedLanguages.FirstOrDefault(i => i.StartsWith(globalLang)));
                    return true;
                }
            }

            return false;
        }

        private void SetCulture(HttpRequestMessage request, string lang)
        {
            // Clearing first leaves exactly one Accept-Language value, so later handlers and
            // controllers see only the chosen culture.
            request.Headers.AcceptLanguage.Clear();
            request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(lang));
            Thread.CurrentThread.CurrentCulture =
                new System.Globalization.CultureInfo(lang);
            Thread.CurrentThread.CurrentUICulture =
                new System.Globalization.CultureInfo(lang);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            if (SetHeaderIfAcceptLanguageMatchesSupportedLanguage(request) == false)
            {
                if (this.SetHeaderIfGlobalAcceptLanguageMatchesSupportedLanguage(request) == false)
                {
                    this.SetCulture(request, _langenUS);
                }
            }

            var response = await base.SendAsync(request, cancellationToken);
            return response;
        }
    }
}
