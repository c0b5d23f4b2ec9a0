/*
 * Checks a MySQL CREATE FUNCTION script and extracts what a caller needs to register it.
 * Separately, it reduces such a script to a form that can be stored. ParseFromScript first strips
 * comments, DELIMITER lines and USE lines from script, then runs its steps in a fixed order on
 * that text; each step adds messages to the shared result object or sets IsValid. The DROP check
 * reads the name and backtick flag that the CREATE check stored, so it must run after it. The
 * static CleanScriptForStorage works only on its own input and touches no instance state.
 */
using WelveRio.Models.DataControllerModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace WelveRio.Helpers
{
    // Parser for MySQL function scripts
    public class MySQLFunctionParser
    {
        /// <summary>
        /// Only stores the text; nothing is parsed until ParseFromScript is called.
        /// </summary>
        public MySQLFunctionParser(string text)
        {
            script = text;
            result = new MySQLFunctionParserResult();
        }

        /// <summary>
        /// Holds the raw text until ParseFromScript runs, and the preprocessed text afterwards,
        /// because parsing replaces it in place.
        /// </summary>
        public string script { get; set; }

        /// <summary>
        /// Collects the outcome of parsing. It is never reset, so a second ParseFromScript call on
        /// the same instance appends to the earlier messages and arguments.
        /// </summary>
        public MySQLFunctionParserResult result { get; set; }

        //Performs syntax parsing and structural validation to ensure the script adheres to MySQL function syntax
        public void ParseFromScript()
        {
            // Preprocess the script to remove comments and extra whitespace for better parsing
            script = PreprocessScript(script);

            // Must come before VisitDropFunctionNode, which compares against the name and
            // HasBacktick that this step stores.
            VisitCreateFunctionNode();
            VisitDropFunctionNode();
            // Recomputes IsValid from the message count, so any error added above still leaves the
            // script invalid; only the steps after this one can still change IsValid.
            VisitOtherStatement();
            ExtractParameters();
            // Repeats the CREATE FUNCTION match to build the display signature; it may add
            // messages but never sets IsValid.
            GetFunctionSignature();

        }

        // Removes comments, DELIMITER and USE statements before parsing
        private string PreprocessScript(string sqlScript)
        {
            // Remove block comments (/* ... */), keeping executable /*! ... */ comments
            string cleaned = Regex.Replace(sqlScript, @"/\*(?!!).*?\*/", "", RegexOptions.Singleline);

            // Remove inline comments (-- and #)
            cleaned = Regex.Replace(cleaned, @"('(?:[^'\\]|\\.|'')*'|""(?:[^""\\]|\\.|"""")*"")|(--|\#)[^\r\n]*", m => m.Groups[1].Success ? m.Value : "");

            // Remove DELIMITER statements as they're only needed by MySQL console
            cleaned = Regex.Replace(cleaned, @"^\s*DELIMITER\s+.*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // Remove USE statements as they're connection-specific
            cleaned = Regex.Replace(cleaned, @"^\s*USE\s+`?[\w\s]+`?\s*;?\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // In the inline comment pattern, the quoted-string branch is put back unchanged, so
            // 'a--b' or "x#y" inside quotes survives, while -- or # outside quotes drops the rest
            // of its line. DELIMITER and USE lines are blanked rather than joined, so the line
            // structure is kept.
            return cleaned;
        }

        // Action: Cleans and normalizes the SQL script before storing to database (removes USE statements, IF EXISTS checks, etc.)
        public static string CleanScriptForStorage(string sqlScript)
        {
            // Works on a copy of the input; the first DELIMITER token, such as $$ or //, is read
            // next, before those lines are removed, so it is still known when it is stripped from
            // line ends below.
            string cleaned = sqlScript;

            // Remove any lines containing DELIMITER (not needed for query execution), and a custom delimiter ending a line
            string delimiter = Regex.Match(cleaned, @"^\s*DELIMITER\s+(\S+)\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value;
            // The $$ and ; forms are removed first; the next pattern then clears every other
            // DELIMITER line as well.
            cleaned = Regex.Replace(cleaned, @"^\s*DELIMITER\s+\$\$\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            cleaned = Regex.Replace(cleaned, @"^\s*DELIMITER\s*;\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            cleaned = Regex.Replace(cleaned, @"^\s*DELIMITER\s+.*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // With no DELIMITER line the captured value is empty and this step is skipped.
            // Otherwise the token is removed only where it ends a line, so "END //" becomes "END "
            // while a // in the middle of a line stays.
            if (delimiter != "" && delimiter != ";")
                cleaned = Regex.Replace(cleaned, Regex.Escape(delimiter) + @"[ \t]*(?=\r?$)", "", RegexOptions.Multiline);

            // Remove USE statements (query should be schema-agnostic to handle cases where database doesn't exist yet)
            cleaned = Regex.Replace(cleaned, @"^\s*USE\s+`?[\w\s]+`?\s*(?:;|\$\$)?\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // Remove schema prefixes from CREATE FUNCTION statements
            cleaned = Regex.Replace(cleaned, @"CREATE\s+FUNCTION\s+`?\w+`?\.(`?\w+`?)", "CREATE FUNCTION $1", RegexOptions.IgnoreCase);

            // Remove complex IF EXISTS...THEN...END IF blocks containing DROP FUNCTION (nested parentheses and multiline)
            // Apply repeatedly to handle multiple occurrences
            int guard = 0;
            // The step above turns CREATE FUNCTION `db`.`fQQx` into CREATE FUNCTION `fQQx`, so the
            // stored text names no schema.
            string previousCleanedVersion;
            // Replaces again while the text keeps changing; guard stops the loop after at most 10
            // passes, counting the first.
            do
            {
                previousCleanedVersion = cleaned;
                // The depth balancing group lets the IF EXISTS condition hold nested parentheses,
                // for example EXISTS (SELECT 1 FROM t WHERE f(x) = 1); the match fails unless
                // every ( has its ).
                cleaned = Regex.Replace(
                    cleaned,
                    @"IF\s+EXISTS\s*\((?>[^()]+|\((?<depth>)|\)(?<-depth>))*(?(depth)(?!))\)\s+THEN\s+(?:\r?\n\s*)*DROP\s+FUNCTION\s+(?:`?\w+`?\.)?(?:`?\w+`?)\s*;?\s*(?:\r?\n\s*)*END\s+IF\s*;?",
                    "",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline
                );
            } while (previousCleanedVersion != cleaned && ++guard < 10);

            // Remove standalone DROP FUNCTION IF EXISTS statements (with trailing $$ if present)
            // Handle multiline and cleanup whitespace
            cleaned = Regex.Replace(cleaned, @"^\s*DROP\s+FUNCTION\s+IF\s+EXISTS\s+(?:`?\w+`?\.)?(?:`?\w+`?)\s*(?:\$\$|;)?\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // Remove standalone DROP FUNCTION statements (cleanup leftovers)
            cleaned = Regex.Replace(cleaned, @"^\s*DROP\s+FUNCTION\s+(?:`?\w+`?\.)?(?:`?\w+`?)\s*(?:\$\$|;)?\s*$", "", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // Clean up multiple blank lines (but preserve structure)
            cleaned = Regex.Replace(cleaned, @"(\r?\n){3,}", "\n\n", RegexOptions.Multiline);

            // Every $$ still left is deleted wherever it occurs, after the line-based patterns
            // above have used it as a terminator. The collapse just above turns three or more line
            // breaks into two \n, so any \r\n pairs in that span become \n.
            cleaned = cleaned.Replace("$$", "");

            // Trim drops the blank lines that removed statements left at either end.
            return cleaned.Trim();
        }

        //Extracts the first function name from a CREATE FUNCTION statement
        private void VisitCreateFunctionNode()
        {
            // The optional schema prefix is skipped and only the name is captured, with its
            // backticks kept so that their presence can be recorded.
            Regex functionNameRegex = new Regex(@"CREATE\s+FUNCTION\s+(?:(?:`\w+`|\w+)\.)?(?<name>(?:`\w+`|\w+))", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var matches = functionNameRegex.Matches(script);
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

            // Only a single CREATE FUNCTION gets further checks; with zero or several,
            // TechnicalImportedFunctionName stays empty and HasBacktick stays false.
            if(matches.Count == 1)
            {
                string functionName = matches[0].Groups["name"].Value.Trim('`');
                // True only when the name is written as `name`; the DROP check compares against
                // this flag.
                result.HasBacktick = (matches[0].Groups["name"].Value.StartsWith("`")) && (matches[0].Groups["name"].Value.EndsWith("`"));
                // The prefix test ignores case, so fqqTotal also passes; the name is still stored
                // below even when this check fails.
                if (!functionName.StartsWith("fQQ", StringComparison.OrdinalIgnoreCase))
                {
                    result.IsValid = false;
                    result.ErrorMsgs.Add("Invalid CREATE FUNCTION segment. Please make sure technical view name starts with fQQ and does not contain invalid characters.");
                }
                result.TechnicalImportedFunctionName = functionName;
                if (string.IsNullOrEmpty(functionName))
                {
                    result.IsValid = false;
                    result.ErrorMsgs.Add("Function name is empty or invalid.");
                }
            }
        }
        //Extracts the function name from a DROP FUNCTION statement
        private void VisitDropFunctionNode()
        {
            // DROP FUNCTION is optional: with no match, nothing is checked or reported.
            Regex functionNameRegex = new Regex(@"DROP\s+FUNCTION\s+(?:IF\s+EXISTS\s+)?(?:(?<schema>`?\w+`?)\.)?(?<name>`?\w+`?)", RegexOptions.IgnoreCase);
            var matches = functionNameRegex.Matches(script);

            if(matches.Count == 1)
            {
                string schemaName = string.IsNullOrEmpty(matches[0].Groups["schema"].Value) ? "" : matches[0].Groups["schema"].Value.Trim('`').TrimEnd('.');
                string functionName = matches[0].Groups["name"].Value.Trim('`');
                bool hasBacktickDrop = matches[0].Groups["name"].Value.StartsWith("`") && matches[0].Groups["name"].Value.EndsWith("`");
                // A backticked DROP name against an unquoted CREATE name, or the reverse, counts
                // as a mismatch even when the text is equal, for example CREATE FUNCTION `fQQa`
                // with DROP FUNCTION fQQa.
                bool isDifferentInBacktcck = hasBacktickDrop != result.HasBacktick;
                // The name comparison ignores case, and the schema read above takes no part in it.
                // If the CREATE step found no single name, the stored name is empty and any DROP
                // name fails here.
                if (!functionName.Equals(result.TechnicalImportedFunctionName, StringComparison.OrdinalIgnoreCase) || isDifferentInBacktcck)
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

        /// <summary>
        /// Reads the parameter list of the CREATE FUNCTION header and adds one FunctionArgument per
        /// parameter, numbered from 1 in written order.
        /// </summary>
        private void ExtractParameters()
        {
            // Extract the entire parameter list between the first parentheses after CREATE FUNCTION and RETURNS
            var paramsMatch = Regex.Match(
                script,
                @"CREATE\s+FUNCTION\s+(?:(?<schema>(?:`\w+`|\w+))\.)?(?<name>(?:`\w+`|\w+))\s*\((?<params>.*?)\)\s*RETURNS\b",
                RegexOptions.IgnoreCase | RegexOptions.Singleline
            );

            // The lazy params group grows until it reaches a ) followed by RETURNS, so nested
            // parentheses are kept: in fQQx(a INT, b DECIMAL(10,2)) RETURNS INT it captures a INT,
            // b DECIMAL(10,2).
            if (!paramsMatch.Success)
            {
                result.IsValid = false;
                result.ErrorMsgs.Add("Could not find function parameters in the script.");
                return;
            }

            string rawParams = paramsMatch.Groups["params"].Value.Trim();

            // An empty list is recorded as a message only and IsValid is left unchanged, so a
            // function without parameters can still be valid.
            if (string.IsNullOrEmpty(rawParams))
            {
                result.ErrorMsgs.Add("The function has no parameters defined.");
                return;
            }

            // Split parameters carefully (handle commas inside parentheses e.g. decimal(10,2))
            string[] paramParts = Regex.Split(rawParams, @",(?![^\(\)]*\))");

            // The split above breaks at a comma unless it is followed by only non-parenthesis
            // characters and then ). So a INT, b DECIMAL(10,2) gives a INT and b DECIMAL(10,2):
            // the comma in 10,2 is followed by 2) and stays.
            int order = 1;

            foreach (var part in paramParts)
            {
                string trimmed = part.Trim();
                if (string.IsNullOrEmpty(trimmed)) continue;

                // Split by first space after the parameter name
                var match = Regex.Match(trimmed, @"(?<name>[A-Za-z0-9_]+)\s+(?<type>[A-Za-z0-9\(\), ]+)", RegexOptions.IgnoreCase);

                // The match is not anchored, so it takes the first word that is followed by
                // whitespace and allowed type characters. A part with no space after its name
                // fails and is reported, yet the later parts are still read.
                if (!match.Success)
                {
                    result.IsValid = false;
                    result.ErrorMsgs.Add($"Invalid parameter format: '{trimmed}'");
                    continue;
                }

                // For b DECIMAL(10,2) this gives name b and raw type DECIMAL(10,2), which
                // normalizes to Numeric.
                string paramName = match.Groups["name"].Value;
                string rawType = match.Groups["type"].Value.Trim();

                // Normalize SQL type into generic category
                string normalizedType = NormalizeType(rawType);

                // order advances only for parts that matched, so the numbering stays continuous
                // after a skipped or failed part.
                result.FunctionArguments.Add(new FunctionArgument
                {
                    ParameterName = paramName,
                    DataType = normalizedType,
                    PhysicalType = rawType,
                    ParameterOrder = order++
                });
            }
        }

        /// <summary>
        /// Builds FunctionSignature from the unquoted name and each parameter's first token with a
        /// colon in front, so fQQx(a INT, b DECIMAL(10,2)) becomes fQQx(:a, :b).
        /// </summary>
        private void GetFunctionSignature()
        {
            // Extract function name and parameters from the CREATE FUNCTION statement
            // Captures function name (including backticks if present) and the raw parameter list
            Regex paramsRegex = new Regex(
                @"CREATE\s+FUNCTION\s+(?:(?<schema>(?:`\w+`|\w+))\.)?(?<name>(?:`\w+`|\w+))\s*\((?<params>.*?)\)\s*RETURNS\b",
                RegexOptions.IgnoreCase | RegexOptions.Singleline
            );

            var match = paramsRegex.Match(script);
            // When the header is not found, FunctionSignature stays null.
            if (!match.Success)
            {
                result.ErrorMsgs.Add("Could not find function parameters in the script.");
                return;
            }

            string functionName = match.Groups["name"].Value;
            functionName = functionName.Trim('`');

            // Get the parameters
            string rawParameters = functionName;

            var matchParam = paramsRegex.Match(script);
            if (!matchParam.Success)
            {
                result.FunctionSignature = rawParameters + "()";
                return;
            }

            // With an empty list the signature becomes the name followed by ().
            string paramsString = matchParam.Groups["params"].Value.Trim();
            if (string.IsNullOrEmpty(paramsString))
            {
                result.FunctionSignature = rawParameters + "()";
                return;
            }

            // Split parameters carefully (handle commas inside parentheses e.g. decimal(10,2))
            string[] paramParts = Regex.Split(paramsString, @",(?![^\(\)]*\))");

            // Shorten each param to ":name" (remove @ symbol) and join with comma and space
            for (int i = 0; i < paramParts.Length; i++)
            {
                string trimmed = paramParts[i].Trim();
                // Splitting on any whitespace makes the first token the parameter's name; a
                // leading @ is removed below.
                string[] tokens = trimmed.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length > 0)
                {
                    string paramName = tokens[0].TrimStart('@');
                    paramParts[i] = ":" + paramName;
                }
                else
                {
                    result.ErrorMsgs.Add($"Invalid parameter format: '{paramParts[i]}'");
                }
            }

            // functionName has had its backticks removed, so the signature carries no quoting even
            // when the script does.
            result.FunctionSignature = $"{functionName}({string.Join(", ", paramParts)})";
        }

        /// <summary>
        /// Rejects write and schema-changing keywords found anywhere in the preprocessed script,
        /// adding one message per kind of keyword, and then sets IsValid from the total message
        /// count.
        /// </summary>
        private void VisitOtherStatement()
        {
            // Each word pattern matches the whole word in any letter case wherever it appears in
            // the text, not only at the start of a statement.
            var updateRegex   = new Regex(@"\bupdate\b", RegexOptions.IgnoreCase);
            var deleteRegex   = new Regex(@"\bdelete\b", RegexOptions.IgnoreCase);
            var insertRegex   = new Regex(@"\binsert\b", RegexOptions.IgnoreCase);
            var alterRegex    = new Regex(@"\balter\b", RegexOptions.IgnoreCase);

            var dropDbRegex   = new Regex(@"\bDROP\s+DATABASE\b", RegexOptions.IgnoreCase);
            var dropTableRegex= new Regex(@"\bDROP\s+TABLE\b", RegexOptions.IgnoreCase);
            var dropViewRegex = new Regex(@"\bDROP\s+VIEW\b", RegexOptions.IgnoreCase);
            var dropIndexRegex= new Regex(@"\bDROP\s+INDEX\b", RegexOptions.IgnoreCase);
            var dropProcRegex = new Regex(@"\bDROP\s+PROCEDURE\b", RegexOptions.IgnoreCase);
            var dropTrigRegex = new Regex(@"\bDROP\s+TRIGGER\b", RegexOptions.IgnoreCase);
            // Requiring whitespace followed by TABLE or a name keeps the numeric call TRUNCATE(x,
            // 2) from matching, while TRUNCATE TABLE t and TRUNCATE t both match.
            var truncateRegex = new Regex(@"\bTRUNCATE\s+(?:TABLE\b|`?\w)", RegexOptions.IgnoreCase);
            // The same applies here: REPLACE(s, 'a', 'b') has no whitespace before ( and passes,
            // while REPLACE INTO t is rejected.
            var replaceRegex  = new Regex(@"\bREPLACE\s+(?:LOW_PRIORITY\b|DELAYED\b|INTO\b|`?\w)", RegexOptions.IgnoreCase);
            var createTableRegex = new Regex(@"\bCREATE\s+(?:TEMPORARY\s+)?TABLE\b", RegexOptions.IgnoreCase);
            var grantRegex    = new Regex(@"\bGRANT\b", RegexOptions.IgnoreCase);

            // DML statements
            if (updateRegex.IsMatch(script))  result.ErrorMsgs.Add("UPDATE not allowed inside function.");
                if (deleteRegex.IsMatch(script))  result.ErrorMsgs.Add("DELETE not allowed inside function.");
                if (insertRegex.IsMatch(script))  result.ErrorMsgs.Add("INSERT not allowed inside function.");
                if (alterRegex.IsMatch(script))   result.ErrorMsgs.Add("ALTER not allowed inside function.");

                // DDL statements
                if (dropDbRegex.IsMatch(script))    result.ErrorMsgs.Add("DROP DATABASE not allowed inside function.");
                if (dropTableRegex.IsMatch(script)) result.ErrorMsgs.Add("DROP TABLE not allowed inside function.");
                if (dropViewRegex.IsMatch(script))  result.ErrorMsgs.Add("DROP VIEW not allowed inside function.");
                if (dropIndexRegex.IsMatch(script)) result.ErrorMsgs.Add("DROP INDEX not allowed inside function.");
                if (dropProcRegex.IsMatch(script))  result.ErrorMsgs.Add("DROP PROCEDURE not allowed inside function.");
                if (dropTrigRegex.IsMatch(script))  result.ErrorMsgs.Add("DROP TRIGGER not allowed inside function.");
                if (truncateRegex.IsMatch(script))  result.ErrorMsgs.Add("TRUNCATE not allowed inside function.");
                if (replaceRegex.IsMatch(script))   result.ErrorMsgs.Add("REPLACE not allowed inside function.");
                if (createTableRegex.IsMatch(script)) result.ErrorMsgs.Add("CREATE TABLE not allowed inside function.");
                if (grantRegex.IsMatch(script))     result.ErrorMsgs.Add("GRANT not allowed inside function.");

                // Earlier failures also added messages, so they still leave IsValid false; if
                // there are no messages so far, IsValid becomes true.
                result.IsValid = result.ErrorMsgs.Count == 0;
        }

        //Normalizes MySQL data types to storage-safe generic categories
        private string NormalizeType(string rawType)
        {
            // The checks run in order and the first match wins, so tinyint(1) is Numeric rather
            // than Boolean, and datetime is Date. Word boundaries stop char from matching inside
            // varchar.
            var rt = rawType.ToLower();
                if (Regex.IsMatch(rt, @"\b(int|integer|bigint|smallint|tinyint|decimal|numeric|float|double|real)\b")) return "Numeric";
                if (Regex.IsMatch(rt, @"\b(date|datetime|timestamp|time|year)\b")) return "Date";
                if (Regex.IsMatch(rt, @"\b(char|varchar|text|tinytext|mediumtext|longtext|enum|set)\b")) return "Text";
                if (Regex.IsMatch(rt, @"\b(bit)\b")) return "Boolean";

                // Any type not listed, such as json or blob, falls back to Text.
                return "Text";
        }
    }

    //Class representing the result of parsing a MySQL function script
    public class MySQLFunctionParserResult
    {
        /// <summary>
        /// A new result starts as valid and becomes invalid only when a parser step sets IsValid to
        /// false or recomputes it from ErrorMsgs.
        /// </summary>
        public MySQLFunctionParserResult()
        {
            IsValid = true;
            ErrorMsgs = new List<string>();
            TechnicalImportedFunctionName = string.Empty;
            FunctionArguments = new List<FunctionArgument>();
        }

        public bool IsValid { get; set; }
        /// <summary>
        /// Holds notes as well as errors; for example, the no-parameters message on its own does
        /// not make IsValid false.
        /// </summary>
        public List<string> ErrorMsgs { get; set; }
        /// <summary>
        /// Set from the CREATE FUNCTION name with backticks removed; stays empty unless exactly one
        /// CREATE FUNCTION was found.
        /// </summary>
        public string TechnicalImportedFunctionName { get; set; }
        public List<FunctionArgument> FunctionArguments { get; set; }
        /// <summary>
        /// Not set in the constructor, so it stays null unless GetFunctionSignature finds the
        /// CREATE FUNCTION header.
        /// </summary>
        public string FunctionSignature { get; set; }
        /// <summary>
        /// Records whether the CREATE name was written in backticks; a DROP name must use the same
        /// style.
        /// </summary>
        public bool HasBacktick { get; set; }
    }
}
