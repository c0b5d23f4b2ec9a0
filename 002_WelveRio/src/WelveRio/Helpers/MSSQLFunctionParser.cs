/*
 * Checks a T-SQL script that should define a single function, and extracts the function's name,
 * typed parameters and a call signature into one result object. ParseFromScript first strips
 * comments and whole-line SET ON/OFF, GO and USE statements. It then runs the checks in a fixed
 * order; each reads the same preprocessed script and writes into the shared result. The CREATE
 * check records the name that the DROP check compares against, the statement scan recomputes
 * IsValid from the error count, and the last two steps list the parameters and build the
 * signature. CleanScriptForStorage is a separate static path: it keeps comments but strips batch
 * lines and DROP FUNCTION guards.
 */
using WelveRio.Models.DataControllerModels;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelveRio.Helpers
{
    public class MSSQLFunctionParser
    {
        /// <summary>
        /// The result is created once here and never reset, so each call to ParseFromScript appends
        /// to the same ErrorMsgs and FunctionArguments lists; use one parser per script.
        /// </summary>
        public MSSQLFunctionParser(string text)
        {
            script = text;
            result = new MSSQLFunctionParserResult();
        }
        /// <summary>
        /// ParseFromScript replaces this with its preprocessed form, so afterwards it no longer
        /// holds the caller's comments or the SET, GO and USE lines.
        /// </summary>
        public string script { get; set; }
        public MSSQLFunctionParserResult result { get; set; }

        /// <summary>
        /// Order matters: VisitDropFunctionNode reads the TechnicalImportedFunctionName written by
        /// VisitCreateFunctionNode. VisitOtherStatement then sets IsValid from whether any message
        /// exists so far, so messages from the two later steps only affect IsValid where those
        /// steps set it themselves.
        /// </summary>
        public void ParseFromScript()
        {
            script = PreprocessScript(script);

            VisitCreateFunctionNode();
            VisitDropFunctionNode();
            VisitOtherStatement();
            ExtractParameters();
            GetFunctionSignature();
        }

        private string PreprocessScript(string sqlScript)
        {
            // Đầu tiên, loại bỏ các comment
            // Remove multi-line comments
            string preprocessed = Regex.Replace(sqlScript, @"/\*.*?\*/", "", RegexOptions.Singleline);

            // Group 1 consumes a whole quoted literal, with '' escapes, before the -- branch can
            // start inside it; literals are put back unchanged and only bare line comments are
            // dropped, so 'a--b' survives while x -- note loses its -- note.
            preprocessed = Regex.Replace(preprocessed, @"('(?:[^']|'')*')|--[^\r\n]*", m => m.Groups[1].Success ? m.Value : "");

            // Loại bỏ các câu lệnh SET riêng lẻ (ANSI_NULLS, QUOTED_IDENTIFIER, v.v.)
            preprocessed = Regex.Replace(
                preprocessed,
                @"^\s*SET\s+\w+\s+(ON|OFF)\s*$",
                "",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Loại bỏ các câu lệnh GO
            preprocessed = Regex.Replace(preprocessed, @"^\s*GO\s*$", "", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Loại bỏ các câu lệnh USE
            preprocessed = Regex.Replace(
                preprocessed,
                @"^\s*USE\s+\[?[\w ]+\]?\s*$",
                "",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);

            return preprocessed;
        }

        /// <summary>
        /// Unlike PreprocessScript this keeps comments; it removes whole-line SET ... ON/OFF, GO
        /// and USE statements, then DROP FUNCTION guards, then squeezes blank lines and trims.
        /// </summary>
        public static string CleanScriptForStorage(string sqlScript)
        {
            string cleanedScript = sqlScript;

            // Loại bỏ các câu lệnh SET
            cleanedScript = Regex.Replace(
                cleanedScript,
                @"^\s*SET\s+\w+\s+(ON|OFF)\s*$",
                "",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Loại bỏ các câu lệnh GO
            cleanedScript = Regex.Replace(cleanedScript, @"^\s*GO\s*$", "", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Loại bỏ các câu lệnh USE
            cleanedScript = Regex.Replace(
                cleanedScript,
                @"^\s*USE\s+\[?[\w ]+\]?\s*$",
                "",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Loại bỏ các câu lệnh DROP FUNCTION IF EXISTS (thường xuất hiện trước CREATE FUNCTION)
            int iterations = 0;
            bool changed;
            // Each Regex.Replace pass removes every non-overlapping guard it finds; the loop
            // repeats while a pass changed the text, capped at 10 passes so it always ends.
            do
            {
                string previous = cleanedScript;
                // The balancing groups push on each ( and pop on each ), and (?(depth)(?!))
                // rejects an unbalanced match, so the condition may hold nested calls. In IF
                // EXISTS (SELECT 1 FROM sys.objects WHERE object_id = OBJECT_ID(N'x')) DROP
                // FUNCTION dbo.x, the match runs to the second closing parenthesis, then takes the
                // DROP clause and an optional GO.
                cleanedScript = Regex.Replace(
                   cleanedScript,
                   @"IF\s+EXISTS\s*\((?>[^()]+|\((?<depth>)|\)(?<-depth>))*(?(depth)(?!))\)\s*(?:\r?\n\s*)*DROP\s+FUNCTION\s+(?:\[?\w+\]?\.)?(?:\[?\w+\]?)\s*(?:\r?\n\s*)?(?:GO\s*)?",
                   "",
                   RegexOptions.IgnoreCase | RegexOptions.Singleline);

                iterations++;
                changed = (previous != cleanedScript) && iterations < 10;
            } while (changed);

            // Loại bỏ bất kỳ DROP FUNCTION IF EXISTS lẻ nào còn sót lại mà không có khối BEGIN...END đi kèm.
            cleanedScript = Regex.Replace(
                cleanedScript,
                @"^\s*DROP\s+FUNCTION\s+IF\s+EXISTS\s+(?:\[?\w+\]?\.)?(?:\[?\w+\]?)\s*$",
                "",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Fallback cho bất kỳ DROP FUNCTION nào còn sót lại một mình trên một dòng.
            cleanedScript = Regex.Replace(
                cleanedScript,
                @"^\s*DROP\s+FUNCTION\s+(?:\[?\w+\]?\.)?(?:\[?\w+\]?)\s*$",
                "",
                RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Loại bỏ nhiều dòng trống bằng cách thay thế 3 dòng trống trở lên thành 2 dòng trống
            cleanedScript = Regex.Replace(cleanedScript, @"(\r?\n){3,}", "\n\n", RegexOptions.Multiline);

            // Đảm bảo không có khoảng trắng thừa ở đầu và cuối
            return cleanedScript.Trim();
        }

        /// <summary>
        /// Requires exactly one CREATE FUNCTION header; zero or several add an error, and
        /// TechnicalImportedFunctionName is not assigned by this call.
        /// </summary>
        private void VisitCreateFunctionNode()
        {
            Regex rg = new Regex(@"CREATE\s+FUNCTION\s+(?:(?<schema>(?:\[\w+\]|\w+))[.])?(?<name>(?:\[\w+\]|\w+))"
                                , RegexOptions.IgnoreCase | RegexOptions.Multiline);
            MatchCollection matches = rg.Matches(script);

            // Sub-requirement '1.a' failed if gets no segments.
            if (matches.Count == 0)
            {
                result.IsValid = false;
                result.ErrorMsgs.Add("Invalid CREATE FUNCTION format.");
            }
            else if (matches.Count > 1)
            {
                result.IsValid = false;
                result.ErrorMsgs.Add("Multiple CREATE FUNCTION statements found.");
            }
            // Get function name value.
            if (matches.Count == 1)
            {
                // Example: CREATE FUNCTION [dbo].[fQQSales] captures schema [dbo] and name
                // [fQQSales], while a bare CREATE FUNCTION fQQSales takes dbo as the schema.
                string schemaName = string.IsNullOrEmpty(matches[0].Groups["schema"].Value) ? "dbo" : matches[0].Groups["schema"].Value.TrimEnd('.');
                string functionName = matches[0].Groups["name"].Value;
                // The replacement drops one leading [ and one trailing ], so [fQQSales] becomes
                // fQQSales.
                string pattern = @"^\[?(.*?)\]?$"; // Cập nhật pattern để loại bỏ cả dấu ngoặc đơn sau dấu [ và trước dấu ]
                functionName = Regex.Replace(functionName, pattern, "$1");
                schemaName = Regex.Replace(schemaName, pattern, "$1");

                // Check function name format.
                if (!functionName.StartsWith("fQQ", StringComparison.OrdinalIgnoreCase))
                {
                    result.IsValid = false;
                    result.ErrorMsgs.Add("Invalid CREATE FUNCTION segment. Please make sure technical view name starts with fQQ and does not contain invalid characters.");
                }

                // The name is stored even when the prefix check fails, so VisitDropFunctionNode
                // still has a name to compare; that check ignores case, so FQQSales passes and
                // Sales does not.
                result.TechnicalImportedFunctionName = functionName;
                if (string.IsNullOrEmpty(functionName))
                {
                    result.IsValid = false;
                    result.ErrorMsgs.Add("Function name is empty or invalid.");
                }
            }
        }

        /// <summary>
        /// IF EXISTS sits inside the required group, so only DROP FUNCTION IF EXISTS forms are
        /// matched here; a plain DROP FUNCTION x is ignored, and having no DROP at all is accepted.
        /// </summary>
        private void VisitDropFunctionNode()
        {
            Regex rg = new Regex(@"DROP\s+FUNCTION\s+(IF\s+EXISTS\s+(?:(?<schema>\[?\w+\]?)[.])?(?<name>\[?\w+\]?))", RegexOptions.IgnoreCase);
            MatchCollection matches = rg.Matches(script);

            if (matches.Count == 1)
            {
                string schemaName = string.IsNullOrEmpty(matches[0].Groups["schema"].Value) ? "dbo" : matches[0].Groups["schema"].Value.TrimEnd('.');
                // The comparison ignores case and the schema, so DROP FUNCTION IF EXISTS
                // [other].[FQQSALES] matches CREATE FUNCTION dbo.fQQSales.
                string functionName = matches[0].Groups["name"].Value;
                // The unescaped closing ] is read by .NET as a literal, so brackets are stripped
                // the same way as in VisitCreateFunctionNode.
                string pattern = @"^\[?(.*?)]?$";
                functionName = Regex.Replace(functionName, pattern, "$1");
                schemaName = Regex.Replace(schemaName, pattern, "$1");
                // Sub-requirement '1.b' failed if function from first segment does not match function name from next segment.
                if (!functionName.Equals(result.TechnicalImportedFunctionName, StringComparison.OrdinalIgnoreCase))
                {
                    result.IsValid = false;
                    result.ErrorMsgs.Add("DROP FUNCTION name does not match CREATE FUNCTION name.");
                }
            }
            else if (matches.Count > 1)
            {
                result.IsValid = false;
                result.ErrorMsgs.Add("Multiple DROP FUNCTION statements found.");
            }
        }

        private void ExtractParameters()
        {
            // Using regex to capture full function header until "RETURNS"
            Match match = Regex.Match(script, @"create\s+function\s+(?:(?<schema>(?:\[\w+\]|\w+))\.)?(?<name>(?:\[\w+\]|\w+))\s*\((?<params>.*?)\)\s*returns\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            if (!match.Success)
            {
                result.IsValid = false;
                result.ErrorMsgs.Add("Could not find function parameters in the script.");
            }
            else
            {
                string paramList = match.Groups["params"].Value.Trim();

                // An empty list only adds a message; IsValid is left as it was.
                if (string.IsNullOrEmpty(paramList))
                {
                    result.ErrorMsgs.Add("The function has no parameters defined.");
                }
                else
                {
                    // Split parameters while considering potential nested parentheses
                    string[] rawParams = Regex.Split(paramList, @",(?![^\(\)]*\))");

                    // The split skips a comma whose following text reaches a ) before any (, that
                    // is, a comma inside a type's parentheses: in @a int, @b decimal(10,2) only
                    // the first comma splits. The order counter starts at 1 and advances only for
                    // parameters that match.
                    int order = 1;
                    foreach (string rawParam in rawParams)
                    {
                        string paramTrimmed = rawParam.Trim();
                        if (string.IsNullOrEmpty(paramTrimmed))
                        {
                            continue;
                        }

                        // The match is unanchored, and the type stops at the first character other
                        // than a letter, digit, parenthesis, comma or space. So @a int = 0 gives
                        // name a and type int once trimmed, and @b decimal(10,2) gives
                        // decimal(10,2).
                        Match paramMatch = Regex.Match(paramTrimmed, @"@(?<name>[A-Za-z0-9_]+)\s+(?<type>[A-Za-z0-9\(\), ]+)", RegexOptions.IgnoreCase);
                        if (!paramMatch.Success)
                        {
                            result.IsValid = false;
                            result.ErrorMsgs.Add($"Invalid parameter format: '{paramTrimmed}'");
                        }
                        else
                        {
                            string rawType = paramMatch.Groups["type"].Value.Trim();
                            string normalizedType = NormalizeType(rawType);

                            // DataType holds the category from NormalizeType while PhysicalType
                            // keeps the declared text, e.g. Numeric and decimal(10,2).
                            result.FunctionArguments.Add(new FunctionArgument()
                            {
                                ParameterName = paramMatch.Groups["name"].Value,
                                DataType = normalizedType,
                                PhysicalType = rawType,
                                ParameterOrder = order
                            });
                            order++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same header pattern as ExtractParameters on the same script, so it succeeds or
        /// fails with it; a failure here adds a message but leaves IsValid alone.
        /// </summary>
        private void GetFunctionSignature()
        {
            Regex rg = new Regex(@"create\s+function\s+(?:(?<schema>(?:\[\w+\]|\w+))\.)?(?<name>(?:\[\w+\]|\w+))\s*\((?<params>.*?)\)\s*returns\b"
                                , RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match nameMatch = rg.Match(script);
            if (!nameMatch.Success)
            {
                result.ErrorMsgs.Add("Could not find function parameters in the script.");
            }
            else
            {
                // Only the bare name is used, without schema or brackets.
                string name = nameMatch.Groups["name"].Value.Trim('[', ']');
                var functionName = name;

                Match parameterListMatch = rg.Match(script);
                if (!parameterListMatch.Success)
                {
                    result.FunctionSignature = $"{functionName}()";
                    return;
                }

                string parameters = parameterListMatch.Groups["params"].Value.Trim();
                if (string.IsNullOrEmpty(parameters))
                {
                    result.FunctionSignature = $"{functionName}()";
                    return;
                }

                // Uses the same nested-parenthesis split rule as ExtractParameters, and also
                // absorbs whitespace around each comma.
                var paramList = Regex.Split(parameters, @"\s*,(?![^\(\)]*\))\s*");
                for (var i = 0; i < paramList.Length; i++)
                {
                    // Each piece becomes its first whitespace-separated token without the leading
                    // @, prefixed with a colon, so fQQSales with @a int, @b decimal(10,2) gives
                    // fQQSales(:a, :b).
                    var trimmedParam = paramList[i].Trim();
                    var paramParts = trimmedParam.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (paramParts.Length > 0)
                    {
                        var paramName = paramParts[0].TrimStart('@');
                        paramList[i] = ":" + paramName;
                    }
                    else
                    {
                        // Only an empty piece, such as one after a trailing comma, reaches here,
                        // and it stays unchanged in the joined signature.
                        result.ErrorMsgs.Add($"Invalid parameter format: '{paramList[i]}'");
                    }
                }

                result.FunctionSignature = $"{name}({string.Join(", ", paramList)})";
            }
        }

        private void VisitOtherStatement()
        {
            // Valid DML usage (no variable allowed)
            Regex insertRgx = new Regex(@"\bINSERT\s+(?:INTO\s+)?(?![@#])(?:\[?\w+\]?\.)?\[?\w+\]?\s*(?:\(|VALUES|SELECT)", RegexOptions.IgnoreCase);
            Regex updateRgx = new Regex(@"\bUPDATE\s+(?![@#])(?:\[?\w+\]?\.)?\[?\w+\]?\s+SET\b", RegexOptions.IgnoreCase);
            // Without Multiline, $ matches only at the end of the script or before a final
            // newline, so a DELETE without WHERE is reported only when it ends the script.
            Regex deleteRgx = new Regex(@"\bDELETE\s+(?:FROM\s+)?(?![@#])(?:\[?\w+\]?\.)?\[?\w+\]?\s*(?:WHERE|$)", RegexOptions.IgnoreCase);

            // Specific DDL usage (targeting schema objects, NOT variables)
            Regex alterRgx = new Regex(@"\bALTER\s+(?:TABLE|DATABASE|VIEW|PROCEDURE|FUNCTION|SCHEMA|INDEX)\b", RegexOptions.IgnoreCase);
            Regex dropDatabaseRgx = new Regex(@"\bDROP\s+DATABASE\b", RegexOptions.IgnoreCase);
            Regex dropTableRgx = new Regex(@"\bDROP\s+TABLE\s+(?![@#])(?:\[?\w+\]?\.)?\[?\w+\]?", RegexOptions.IgnoreCase);
            Regex dropViewRgx = new Regex(@"\bDROP\s+VIEW\b", RegexOptions.IgnoreCase);
            Regex dropIndexRgx = new Regex(@"\bDROP\s+INDEX\b", RegexOptions.IgnoreCase);
            Regex dropProcedureRgx = new Regex(@"\bDROP\s+PROCEDURE\b", RegexOptions.IgnoreCase);
            Regex dropTriggerRgx = new Regex(@"\bDROP\s+TRIGGER\b", RegexOptions.IgnoreCase);
            Regex dropSchemaRgx = new Regex(@"\bDROP\s+SCHEMA\b", RegexOptions.IgnoreCase);

            // Execution checks
            if (updateRgx.IsMatch(script)) result.ErrorMsgs.Add("UPDATE not allowed inside function.");
            if (deleteRgx.IsMatch(script)) result.ErrorMsgs.Add("DELETE not allowed inside function.");
            if (insertRgx.IsMatch(script)) result.ErrorMsgs.Add("INSERT not allowed inside function.");

            if (alterRgx.IsMatch(script)) result.ErrorMsgs.Add("ALTER not allowed inside function.");
            if (dropDatabaseRgx.IsMatch(script)) result.ErrorMsgs.Add("DROP DATABASE not allowed inside function.");
            if (dropTableRgx.IsMatch(script)) result.ErrorMsgs.Add("DROP TABLE not allowed inside function.");
            if (dropViewRgx.IsMatch(script)) result.ErrorMsgs.Add("DROP VIEW not allowed inside function.");
            if (dropIndexRgx.IsMatch(script)) result.ErrorMsgs.Add("DROP INDEX not allowed inside function.");
            if (dropProcedureRgx.IsMatch(script)) result.ErrorMsgs.Add("DROP PROCEDURE not allowed inside function.");
            if (dropTriggerRgx.IsMatch(script)) result.ErrorMsgs.Add("DROP TRIGGER not allowed inside function.");
            if (dropSchemaRgx.IsMatch(script)) result.ErrorMsgs.Add("DROP SCHEMA not allowed inside function.");

            // Recomputed from every message recorded so far, including those from the CREATE and
            // DROP checks, which pair each false IsValid with a message, so their failures carry
            // through.
            result.IsValid = result.ErrorMsgs.Count == 0;
        }

        /// <summary>
        /// After lowercasing, the categories are tried in order and the first word-bounded match
        /// wins. decimal(10,2) gives Numeric, datetime2 gives Date, nvarchar(max) gives Text and
        /// bit gives Boolean; anything unmatched, such as uniqueidentifier, falls back to Text.
        /// </summary>
        private string NormalizeType(string rawType)
        {
            string lower = rawType.ToLower();

            if (Regex.IsMatch(lower, @"\b(int|bigint|smallint|tinyint|decimal|numeric|money|smallmoney|float|real)\b"))
                return "Numeric";
            if (Regex.IsMatch(lower, @"\b(date|datetime|datetime2|smalldatetime|time)\b"))
                return "Date";
            if (Regex.IsMatch(lower, @"\b(char|nchar|varchar|nvarchar|text|ntext)\b"))
                return "Text";
            if (Regex.IsMatch(lower, @"\b(bool|bit|boolean)\b"))
                return "Boolean";

            return "Text"; // fallback default
        }
    }
}
