/*
 * Outcome of PostgreSQLParserHelper. Only ErrorMsgs is initialised, so IsValid starts false and
 * both name texts start null.
 */
using System.Collections.Generic;

namespace WelveRio.Helpers
{
    public class PostgreSQLParserResult
    {
        public PostgreSQLParserResult()
        {
            ErrorMsgs = new List<string>();
        }

        public List<string> ErrorMsgs { get; set; }
        public bool IsValid { get; set; }
        public string TechnicalImportedViewName { get; set; }
        public string CreateViewStandAlone { get; set; }
    }
}
