using System;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Helpers
{
    // The piece of GenerateHelper that reads a query's epilogue (the other pieces are not in the build: nothing routed
    // reaches them). No piece in the repository holds this member; the epilogue format is not documented there either:
    // read here as "Name: value" lines (ApplicationURL, ApplicationURLFallback, PageName, RecordSource, PrimaryKeyName),
    // an epilogue that names an application page or URL being one that opens an application page.
    public partial class GenerateHelper
    {
        public static EpilogueBreakDownViewModel BreakDownEpilogue(string epilogue)
        {
            var result = new EpilogueBreakDownViewModel();
            foreach (var line in (epilogue ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                string name = line.Substring(0, colon).Trim().TrimStart('-').Trim(), value = line.Substring(colon + 1).Trim();
                switch (name.ToLowerInvariant())
                {
                    case "applicationurl": result.ApplicationURL = value; break;
                    case "applicationurlfallback": result.ApplicationURLFallback = value; break;
                    case "pagename": result.PageName = value; break;
                    case "recordsource": result.RecordSource = value; break;
                    case "primarykeyname": result.PrimaryKeyName = value; break;
                }
            }
            result.IsOpenApplicationPage = !string.IsNullOrEmpty(result.PageName) || !string.IsNullOrEmpty(result.ApplicationURL);
            return result;
        }
    }
}
