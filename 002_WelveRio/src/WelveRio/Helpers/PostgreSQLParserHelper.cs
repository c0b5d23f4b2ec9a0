/*
 * Validates an imported PostgreSQL view script that should hold one DROP VIEW IF EXISTS and one
 * CREATE VIEW for the same quoted public view. ParseFromScript runs three passes in order. The
 * CREATE pass records TechnicalImportedViewName, and the DROP pass compares against it and, on a
 * match, stores the script minus the DROP text in CreateViewStandAlone. The last pass scans only
 * that text for other statement kinds. Each failure sets IsValid to false and appends an
 * ImportViewErrorMessage text; no pass sets IsValid to true.
 */
using WelveRio.Models;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelveRio.Helpers
{
    public class PostgreSQLParserHelper
    {
        public PostgreSQLParserHelper(string text)
        {
            script = text;
            result = new PostgreSQLParserResult();
        }

        public string script { get; set; }
        public PostgreSQLParserResult result { get; set; }

        public void ParseFromScript()
        {
            VisitCreateViewNode();
            VisitDropViewNode();
            VisitOtherStatement();
        }

        /// <summary>
        /// The name must be double-quoted right after public., as in CREATE VIEW public."vQQSales";
        /// an unquoted name gives no match. With two or more matches neither branch runs, so no
        /// name is recorded and the DROP comparison later fails.
        /// </summary>
        private void VisitCreateViewNode()
        {
            Regex rg = new Regex(@"CREATE VIEW\s+(?<schema>\"".+?\""\.)?public\.(?<name>\"".+?\"")", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            MatchCollection matches = rg.Matches(script);
            // Sub-requirement '1.a' failed if gets no segments.
            if (matches.Count == 0)
            {
                result.IsValid = false;
                result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidCreateViewFormat);
            }
            // Get view name value.
            if (matches.Count == 1)
            {
                string technicalViewName = matches[0].Groups["name"].Value;
                // Strips the enclosing quotes ($2 keeps the inner text) or, by the other
                // alternative, trailing whitespace: "vQQSales" becomes vQQSales.
                string pattern = @"^(\""){1}(.*?)(\""){1}|\s+$";
                technicalViewName = Regex.Replace(technicalViewName, pattern, "$2");

                result.TechnicalImportedViewName = technicalViewName;

                // Check view name format.
                if (!string.IsNullOrEmpty(result.TechnicalImportedViewName) && ValidateViewName(result.TechnicalImportedViewName) == false)
                {
                    result.IsValid = false;
                    result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidCreateViewFormat);
                }
            }
        }

        /// <summary>
        /// The name group runs greedily to the end of the line, so public."vQQSales"; gives
        /// "vQQSales"; whose quotes and semicolon are then removed, leaving vQQSales, which must
        /// equal the CREATE name exactly, case included.
        /// </summary>
        private void VisitDropViewNode()
        {
            Regex rg = new Regex(@"DROP VIEW IF EXISTS\s+(?<schema>\""?.+?\""?\.)?public\.(?<name>\""[\D|\w|\""\n].*)", RegexOptions.IgnoreCase);
            MatchCollection matches = rg.Matches(script);
            // Sub-requirement '1.a' failed if gets no or more than one segments.
            if (matches.Count == 1)
            {
                string pattern = @"^(\""){1}(.*?)(\""){1}|\s+$";
                string dropViewName = matches[0].Groups["name"].Value;
                dropViewName = Regex.Replace(dropViewName, pattern, "$2").Replace(";","");
                // Sub-requirement '1.b' failed if view from first segment does not match view name from next segment.
                if (!dropViewName.Equals(result.TechnicalImportedViewName))
                {
                    result.IsValid = false;
                    result.ErrorMsgs.Add(ImportViewErrorMessage.UnmatchedViewName);
                }
                else
                {
                    // Removes the matched DROP text through the end of its line, leaving the
                    // CREATE statement for the statement scan.
                    result.CreateViewStandAlone = rg.Replace(script, "");
                }
            }
            else
            {
                // Zero or several DROP matches both land here, and CreateViewStandAlone then stays
                // null.
                result.IsValid = false;
                result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidDropViewFormat);
            }
        }

        /// <summary>
        /// Runs after the DROP pass and inspects only CreateViewStandAlone. Each segment is cleaned
        /// of comments first, so keywords inside comments are not reported.
        /// </summary>
        private void VisitOtherStatement()
        {
            // Split to script segments by ';'.
            Regex regexSplitter = new Regex(@"^\s*\b;\b",
                  RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // A null text becomes empty, giving a single empty segment that the length check
            // skips.
            string cStandaloneScript = string.IsNullOrEmpty(result.CreateViewStandAlone) ? string.Empty : result.CreateViewStandAlone;
            String[] arrScript = regexSplitter.Split(cStandaloneScript);
            // Regex values.
            Regex removeMCmt = new Regex(@"(?=\/\*)[\w|\D]+?(?>\*\/)", RegexOptions.IgnoreCase); // /*...*/
            Regex removeSCmt = new Regex(@"(?=\-\-).*", RegexOptions.IgnoreCase); // --...
            Regex dclRgx = new Regex(@"\bdeclare\b\s?[\D|\w].*\s?", RegexOptions.IgnoreCase);
            Regex selRgx = new Regex(@"\bselect\b\s?[\D|\w].*\s?");
            // Counts SELECT ... FROM queries that follow AS or a semicolon. The count runs across
            // all segments, so the view's own query, such as AS SELECT a FROM t, is allowed once
            // and any further one is reported.
            Regex verSelRgx = new Regex(@"(?:\bas\b|;)\s*(\bselect\b[^;]+?\bfrom\b[^;]*)", RegexOptions.IgnoreCase); // select query within view
            // Any DROP still present is reported, because the view's own DROP was already removed
            // from the scanned text.
            Regex drpRgx = new Regex(@"\bdrop\b .+", RegexOptions.IgnoreCase);
            Regex udtRgx = new Regex(@"\bupdate\b .+", RegexOptions.IgnoreCase);
            Regex alrtRgx = new Regex(@"\balter\b\s?[\D|\w].*\s?", RegexOptions.IgnoreCase);
            Regex inRgx = new Regex(@"\binsert\b\s?[\D|\w].*\s?", RegexOptions.IgnoreCase);
            Regex delRgx = new Regex(@"\bdelete\b\s?[\D|\w].*\s?", RegexOptions.IgnoreCase);
            // Counters.
            int cntVerSlt = 0;
            foreach (var str in arrScript)
            {
                if (str.Length > 0)
                {
                    string cStr = str;
                    // Remove comments.
                    Match mtCom = removeMCmt.Match(str);
                    if (mtCom.Success)
                    {
                        cStr = removeMCmt.Replace(str, "");
                    }
                    mtCom = removeSCmt.Match(cStr);
                    if (mtCom.Success)
                    {
                        cStr = removeSCmt.Replace(cStr, "");
                    }
                    // DECLAREs
                    mtCom = dclRgx.Match(cStr);
                    if (mtCom.Success)
                    {
                        result.IsValid = false;
                        result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidDeclare);
                    }

                    // SELECT query inside view.
                    MatchCollection mtCollection = verSelRgx.Matches(cStr);
                    cntVerSlt += mtCollection.Count;
                    // The counter never resets, so once the limit is passed each later scanned
                    // segment adds the message again.
                    if (cntVerSlt > 1)
                    {
                        result.IsValid = false;
                        result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidSelect);
                    }
                    // DROPs.
                    mtCollection = drpRgx.Matches(cStr);
                    if (mtCollection.Count > 0)
                    {
                        result.IsValid = false;
                        result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidDrop);
                    }

                    // UPDATEs.
                    mtCollection = udtRgx.Matches(cStr);
                    if (mtCollection.Count > 0)
                    {
                        result.IsValid = false;
                        result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidUpdate);
                    }

                    // ALTERs.
                    mtCom = alrtRgx.Match(cStr);
                    if (mtCom.Success)
                    {
                        result.IsValid = false;
                        result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidAlter);
                    }

                    // INSERTs.
                    mtCom = inRgx.Match(cStr);
                    if (mtCom.Success)
                    {
                        result.IsValid = false;
                        result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidInsert);
                    }

                    // DELETEs.
                    mtCom = delRgx.Match(cStr);
                    if (mtCom.Success)
                    {
                        result.IsValid = false;
                        result.ErrorMsgs.Add(ImportViewErrorMessage.InvalidDelete);
                    }
                }
            }
        }

        /// <summary>
        /// Trims, then rejects any of &lt; &gt; : \ / ' | ? * [ ], any double quote, or two
        /// line-break characters in a row such as CR LF; vQQ_Sales passes, vQQ:Sales fails.
        /// </summary>
        public bool ValidateViewName(string name)
        {
            name = name.Trim();
            Regex stRgx = new Regex(@"[<>:\\/'|?*\[\]]|\.*""|[\n?|\r?]{2}");
            MatchCollection mtCollection = stRgx.Matches(name);
            if (mtCollection.Count == 0)
            {
                return true;
            }
            return false;
        }
    }
}
