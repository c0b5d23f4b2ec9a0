using WelveRio.Models.DataControllerModels;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WelveRio.Helpers
{
    // Parser for PostgreSQL function scripts:
    // CREATE [OR REPLACE] FUNCTION [schema.]name ([argmode] [argname] argtype [DEFAULT expr], ...) RETURNS type
    //     LANGUAGE lang AS $tag$ body $tag$ (or AS 'body', or a SQL-standard RETURN / BEGIN ATOMIC body)
    public class PostgreSQLFunctionParser
    {
        /// <summary>
        /// A quoted name may hold any character except a double quote, so "fQQ sales" is one name.
        /// An unquoted name stops at the first non-word character.
        /// </summary>
        private const string NamePattern = @"(?:""[^""]+""|\w+)";
        private static readonly Regex CreateFunctionRegex = new Regex(
            @"CREATE\s+(?:OR\s+REPLACE\s+)?FUNCTION\s+(?:(?<schema>" + NamePattern + @")\s*\.\s*)?(?<name>" + NamePattern + @")",
            RegexOptions.IgnoreCase);

        public PostgreSQLFunctionParser(string text)
        {
            script = text;
            result = new PostgreSQLFunctionParserResult();
        }

        public string script { get; set; }

        public PostgreSQLFunctionParserResult result { get; set; }

        // Performs syntax parsing and structural validation to ensure the script adheres to PostgreSQL function syntax
        public void ParseFromScript()
        {
            // Every later step reads the cleaned script, so a commented-out CREATE FUNCTION or
            // DROP statement is neither counted nor compared.
            script = PreprocessScript(script);

            // Order matters: the DROP check compares against the name and HasQuotes set by the
            // CREATE check, and the signature is built from the arguments collected just before
            // it.
            VisitCreateFunctionNode();
            VisitDropFunctionNode();
            VisitFunctionBody();
            VisitOtherStatement();
            ExtractParameters();
            GetFunctionSignature();

            // No check stops the others; validity is decided only from the collected messages.
            result.IsValid = result.ErrorMsgs.Count == 0;
        }

        // Removes comments and psql meta-commands (\connect, \set, ...) before parsing
        private string PreprocessScript(string sqlScript)
        {
            string cleaned = Regex.Replace(sqlScript, @"/\*.*?\*/", "", RegexOptions.Singleline);
            // String literals are matched first and kept, so "--" inside 'a--b' is not taken for a
            // comment. A doubled '' stays inside the literal.
            cleaned = Regex.Replace(cleaned, @"('(?:[^']|'')*')|--[^\r\n]*", m => m.Groups[1].Success ? m.Value : "");
            cleaned = Regex.Replace(cleaned, @"^\s*\\\w+.*$", "", RegexOptions.Multiline);
            return cleaned;
        }

        // Cleans the script before storing it: removes psql meta-commands, session SET statements,
        // DROP FUNCTION statements and OWNER changes, so that only the CREATE FUNCTION statement remains.
        public static string CleanScriptForStorage(string sqlScript)
        {
            string cleaned = sqlScript;

            // psql meta-commands (\connect db, \set ...) only work in the psql console
            cleaned = Regex.Replace(cleaned, @"^\s*\\\w+.*$", "", RegexOptions.Multiline);

            // Session settings written by pg_dump (SET search_path = ..., SELECT pg_catalog.set_config(...))
            cleaned = Regex.Replace(cleaned, @"^\s*SET\s+\w+(?:\.\w+)?\s*(?:=|TO)\s*[^;\r\n]*;\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            cleaned = Regex.Replace(cleaned, @"^\s*SELECT\s+pg_catalog\.set_config\s*\([^;]*\)\s*;\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // DROP FUNCTION [IF EXISTS] [schema.]name [(argtypes)] [CASCADE | RESTRICT];
            cleaned = Regex.Replace(cleaned,
                @"^\s*DROP\s+FUNCTION\s+(?:IF\s+EXISTS\s+)?(?:" + NamePattern + @"\s*\.\s*)?" + NamePattern + @"\s*(?:\([^;]*\))?\s*(?:CASCADE|RESTRICT)?\s*;\s*$",
                "", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // ALTER FUNCTION ... OWNER TO ...;
            cleaned = Regex.Replace(cleaned, @"^\s*ALTER\s+FUNCTION\s+[^;]*\s+OWNER\s+TO\s+[^;]*;\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // Removed lines leave runs of line breaks. Three or more collapse to one blank line,
            // so "\r\n\r\n\r\n" becomes "\n\n".
            cleaned = Regex.Replace(cleaned, @"(\r?\n){3,}", "\n\n", RegexOptions.Multiline);

            return cleaned.Trim();
        }

        // Extracts the function name from the CREATE [OR REPLACE] FUNCTION statement
        private void VisitCreateFunctionNode()
        {
            MatchCollection matches = CreateFunctionRegex.Matches(script);
            if (matches.Count == 0)
            {
                result.ErrorMsgs.Add("Invalid CREATE FUNCTION format.");
                return;
            }
            // With two or more CREATE statements no name is recorded, so the DROP check and the
            // signature have no name to work with.
            if (matches.Count > 1)
            {
                result.ErrorMsgs.Add("Multiple CREATE FUNCTION statements found.");
                return;
            }

            string rawName = matches[0].Groups["name"].Value;
            // Kept because "fQQa" and fQQa are different names once PostgreSQL folds unquoted
            // names to lower case.
            result.HasQuotes = rawName.StartsWith("\"") && rawName.EndsWith("\"");
            string functionName = rawName.Trim('"');
            // The prefix is checked case-insensitively on the name without quotes. The name is
            // still recorded on failure so the later checks can run.
            if (!functionName.StartsWith("fQQ", StringComparison.OrdinalIgnoreCase))
            {
                result.ErrorMsgs.Add("Invalid CREATE FUNCTION segment. Please make sure technical view name starts with fQQ and does not contain invalid characters.");
            }
            result.TechnicalImportedFunctionName = functionName;
        }

        // A DROP FUNCTION statement in the script must drop the function the script creates
        private void VisitDropFunctionNode()
        {
            Regex dropRegex = new Regex(@"DROP\s+FUNCTION\s+(?:IF\s+EXISTS\s+)?(?:" + NamePattern + @"\s*\.\s*)?(?<name>" + NamePattern + @")", RegexOptions.IgnoreCase);
            MatchCollection matches = dropRegex.Matches(script);

            // A script without DROP FUNCTION is accepted; only a single DROP is compared.
            if (matches.Count == 1)
            {
                string rawName = matches[0].Groups["name"].Value;
                bool dropHasQuotes = rawName.StartsWith("\"") && rawName.EndsWith("\"");
                // Names compare ignoring case, but quoting must agree: DROP FUNCTION "fQQa"
                // against CREATE FUNCTION fQQa is reported as a mismatch.
                if (!rawName.Trim('"').Equals(result.TechnicalImportedFunctionName, StringComparison.OrdinalIgnoreCase) || dropHasQuotes != result.HasQuotes)
                {
                    result.ErrorMsgs.Add("DROP FUNCTION name does not match CREATE FUNCTION name.");
                }
            }
            else if (matches.Count > 1)
            {
                result.ErrorMsgs.Add("Multiple DROP FUNCTION statements found.");
            }
        }

        // Checks the clauses after the argument list: RETURNS (which may be left out only when OUT or INOUT
        // arguments give the result), the body (AS $tag$ ... $tag$, AS '...', or a SQL-standard RETURN / BEGIN ATOMIC
        // body) and, for a quoted body, the LANGUAGE clause.
        private void VisitFunctionBody()
        {
            string parameters = GetParameterList(out int headerEnd);
            // A missing argument list is reported once, by ExtractParameters.
            if (parameters == null) return;
            // The tail starts just after the closing parenthesis, so RETURNS must come directly
            // after the argument list.
            string tail = script.Substring(headerEnd);

            // A mode counts only at the start of the list or right after a comma, as in "a int,
            // OUT total numeric".
            bool hasOutArguments = Regex.IsMatch(parameters, @"(?:^|,)\s*(?:OUT|INOUT)\s", RegexOptions.IgnoreCase);
            if (!hasOutArguments && !Regex.IsMatch(tail, @"^\s*RETURNS\b", RegexOptions.IgnoreCase))
            {
                result.ErrorMsgs.Add("RETURNS clause is missing.");
            }

            // Quoted forms are tried before a bare AS, so a bare AS means an unquoted body.
            // RETURN\b does not match inside RETURNS.
            Match body = Regex.Match(tail, @"\b(?:AS\s+(?:(?<dollar>\$(?:[A-Za-z_]\w*)?\$)|(?<quote>'))|(?<plainAs>AS)\b|(?<standard>RETURN|BEGIN\s+ATOMIC)\b)", RegexOptions.IgnoreCase);
            string outside;
            if (!body.Success)
            {
                result.ErrorMsgs.Add("Function body is missing (AS $$ ... $$).");
                return;
            }
            if (body.Groups["dollar"].Success)
            {
                string quote = body.Groups["dollar"].Value;
                // The closing tag must repeat the opening one exactly ($body$ ... $body$), hence
                // the ordinal search starting after the opening tag.
                int bodyEnd = tail.IndexOf(quote, body.Index + body.Length, StringComparison.Ordinal);
                if (bodyEnd < 0)
                {
                    result.ErrorMsgs.Add($"Function body is not closed with {quote}.");
                    return;
                }
                // LANGUAGE may stand before AS or after the body, so both sides are searched while
                // the body itself is left out.
                outside = tail.Substring(0, body.Index) + " " + tail.Substring(bodyEnd + quote.Length);
            }
            else if (body.Groups["quote"].Success)
            {
                // Position of the opening quote, which is the last character of the match.
                int quoteStart = body.Index + body.Length - 1;
                Match quoted = Regex.Match(tail.Substring(quoteStart), @"^'(?:[^']|'')*'");
                if (!quoted.Success)
                {
                    result.ErrorMsgs.Add("Function body is not closed with '.");
                    return;
                }
                outside = tail.Substring(0, body.Index) + " " + tail.Substring(quoteStart + quoted.Length);
            }
            else if (body.Groups["plainAs"].Success)
            {
                result.ErrorMsgs.Add("Function body must be quoted: AS $$ ... $$.");
                return;
            }
            else
            {
                // SQL-standard body: the language is SQL and needs no LANGUAGE clause
                return;
            }

            // Accepts both LANGUAGE plpgsql and LANGUAGE 'plpgsql'.
            if (!Regex.IsMatch(outside, @"\bLANGUAGE\s+(?:\w+|'\w+')", RegexOptions.IgnoreCase))
            {
                result.ErrorMsgs.Add("LANGUAGE clause is missing.");
            }
        }

        // Reads the argument list: [IN | OUT | INOUT | VARIADIC] name type [DEFAULT expr | = expr]
        private void ExtractParameters()
        {
            string rawParams = GetParameterList(out _);
            if (rawParams == null)
            {
                result.ErrorMsgs.Add("Could not find function parameters in the script.");
                return;
            }
            // A function with an empty argument list is rejected.
            if (string.IsNullOrWhiteSpace(rawParams))
            {
                result.ErrorMsgs.Add("The function has no parameters defined.");
                return;
            }

            int order = 1;
            foreach (string part in SplitTopLevel(rawParams))
            {
                string trimmed = part.Trim();
                // Skips empty pieces, such as one left by a trailing comma.
                if (string.IsNullOrEmpty(trimmed)) continue;

                Match mode = Regex.Match(trimmed, @"^(?<mode>IN|OUT|INOUT|VARIADIC)\s+", RegexOptions.IgnoreCase);
                string declaration = mode.Success ? trimmed.Substring(mode.Length) : trimmed;
                // OUT arguments are results, not inputs of a call
                if (mode.Success && mode.Groups["mode"].Value.Equals("OUT", StringComparison.OrdinalIgnoreCase)) continue;

                // Drops the default: "p int DEFAULT 5" and "p int = 5" both become "p int".
                declaration = Regex.Replace(declaration, @"(?:\s+DEFAULT\b|\s*=).*$", "", RegexOptions.IgnoreCase | RegexOptions.Singleline).Trim();
                // The type may contain spaces, dots, brackets and %, as in "numeric(10,2)",
                // "int[]" or "t.col%TYPE".
                Match match = Regex.Match(declaration, @"^(?<name>""[^""]+""|[A-Za-z_]\w*)\s+(?<type>[A-Za-z_][\w\s\.\(\),\[\]""%]*)$", RegexOptions.Singleline);
                // Without this check, "double precision" would match as a parameter named double
                // of type precision.
                if (!match.Success || IsTypeOnly(declaration))
                {
                    result.ErrorMsgs.Add($"Invalid parameter format: '{trimmed}'");
                    continue;
                }

                // Collapses inner whitespace: "character   varying(20)" becomes "character
                // varying(20)".
                string rawType = Regex.Replace(match.Groups["type"].Value.Trim(), @"\s+", " ");
                result.FunctionArguments.Add(new FunctionArgument
                {
                    ParameterName = match.Groups["name"].Value.Trim('"'),
                    DataType = NormalizeType(rawType),
                    PhysicalType = rawType,
                    ParameterOrder = order++
                });
            }
        }

        // Signature used to call the function: name(:param1, :param2)
        private void GetFunctionSignature()
        {
            if (GetParameterList(out _) == null)
            {
                return;
            }

            var placeholders = new List<string>();
            foreach (FunctionArgument argument in result.FunctionArguments)
            {
                placeholders.Add(":" + argument.ParameterName);
            }
            // For example, fQQsales with p_from and p_to gives "fQQsales(:p_from, :p_to)".
            result.FunctionSignature = $"{result.TechnicalImportedFunctionName}({string.Join(", ", placeholders)})";
        }

        private void VisitOtherStatement()
        {
            // Checked against the whole script, body included. DROP FUNCTION is not listed here
            // because VisitDropFunctionNode checks it. An ALTER FUNCTION ... OWNER TO line is
            // reported here, since only CleanScriptForStorage removes it.
            var forbidden = new Dictionary<string, string>
            {
                { @"\bUPDATE\s+(?:ONLY\s+)?[\w\.""]+\s+(?:(?:AS\s+)?\w+\s+)?SET\b", "UPDATE" },
                { @"\bDELETE\s+FROM\b", "DELETE" },
                { @"\bINSERT\s+INTO\b", "INSERT" },
                { @"\bALTER\s+(?:TABLE|DATABASE|VIEW|FUNCTION|PROCEDURE|SCHEMA|INDEX|SEQUENCE)\b", "ALTER" },
                { @"\bDROP\s+DATABASE\b", "DROP DATABASE" },
                { @"\bDROP\s+TABLE\b", "DROP TABLE" },
                { @"\bDROP\s+VIEW\b", "DROP VIEW" },
                { @"\bDROP\s+INDEX\b", "DROP INDEX" },
                { @"\bDROP\s+PROCEDURE\b", "DROP PROCEDURE" },
                { @"\bDROP\s+TRIGGER\b", "DROP TRIGGER" },
                { @"\bDROP\s+SCHEMA\b", "DROP SCHEMA" }
            };
            foreach (var rule in forbidden)
            {
                // Each rule adds at most one message, however often its statement appears.
                if (Regex.IsMatch(script, rule.Key, RegexOptions.IgnoreCase))
                    result.ErrorMsgs.Add($"{rule.Value} not allowed inside function.");
            }
        }

        // The text between the parentheses that follow the function name (null when there are none)
        // and the position just after the closing parenthesis
        private string GetParameterList(out int end)
        {
            end = -1;
            Match create = CreateFunctionRegex.Match(script);
            if (!create.Success) return null;
            int open = create.Index + create.Length;
            while (open < script.Length && char.IsWhiteSpace(script[open])) open++;
            if (open >= script.Length || script[open] != '(') return null;

            // Depth counts nested parentheses such as numeric(10,2), so the list ends only at the
            // parenthesis matching the one after the name.
            int depth = 0;
            for (int i = open; i < script.Length; i++)
            {
                if (script[i] == '(') depth++;
                else if (script[i] == ')' && --depth == 0)
                {
                    end = i + 1;
                    return script.Substring(open + 1, i - open - 1).Trim();
                }
            }
            // Unbalanced parentheses give null, the same as a missing list.
            return null;
        }

        // Splits on commas outside parentheses and quotes (numeric(10,2), DEFAULT 'a,b')
        private static List<string> SplitTopLevel(string text)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            // '\0' means outside quotes. A doubled '' leaves and re-enters the quote at once, so
            // 'a''b' stays one piece.
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            // The last piece is always added, so a list without commas gives one piece.
            parts.Add(current.ToString());
            return parts;
        }

        // An argument without a name (only a type such as "double precision" or "character varying(20)")
        private static bool IsTypeOnly(string declaration)
        {
            return Regex.IsMatch(declaration,
                @"^(?:double\s+precision|character\s+varying|bit\s+varying|(?:timestamp|time)\s+with(?:out)?\s+time\s+zone)\b",
                RegexOptions.IgnoreCase);
        }

        // Normalizes PostgreSQL data types to storage-safe generic categories
        private string NormalizeType(string rawType)
        {
            string rt = rawType.ToLower();
            // Order matters. "bit" and "bit varying" become Boolean before the numeric check, and
            // "double precision" becomes Numeric through "double". "integer[]" still matches
            // because "[" is a word boundary. Types matching nothing, such as json, become Text.
            if (Regex.IsMatch(rt, @"\b(bool|boolean|bit)\b")) return "Boolean";
            if (Regex.IsMatch(rt, @"\b(int|integer|int2|int4|int8|smallint|bigint|decimal|numeric|real|float4|float8|double|money|serial|bigserial|smallserial)\b")) return "Numeric";
            if (Regex.IsMatch(rt, @"\b(date|timestamp|timestamptz|time|timetz|interval)\b")) return "Date";
            if (Regex.IsMatch(rt, @"\b(char|character|varchar|bpchar|text|citext|uuid)\b")) return "Text";

            return "Text";
        }
    }

    // Result of parsing a PostgreSQL function script: the members every dialect's result has, and HasQuotes
    public class PostgreSQLFunctionParserResult : MSSQLFunctionParserResult
    {
        // True when the name was written in double quotes (case kept); otherwise PostgreSQL folds it to lower case
        public bool HasQuotes { get; set; }
    }
}
