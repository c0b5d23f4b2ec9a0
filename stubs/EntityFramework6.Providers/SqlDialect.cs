// Stand-in for the SQL generators of MySql.Data.EntityFramework and EntityFramework6.Npgsql: turns the T-SQL that
// EF's own SqlProviderServices writes into MySQL/MariaDB or PostgreSQL text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EntityFramework6.Providers
{
    /// <summary>
    /// Splits the T-SQL into tokens, keeping whitespace as tokens of its own, then runs a fixed
    /// series of passes over that one list, and prints it back with bracketed names and string
    /// literals quoted in the dialect's own way. Any construct that no pass recognises is printed
    /// back as it came, apart from that quoting. The MySQL and Npgsql providers do not work from
    /// T-SQL text at all: each builds its SQL directly from EF's command trees.
    /// </summary>
    internal enum TokenKind { Space, Word, Ident, Str, Num, Param, Sym }

    internal sealed class Token
    {
        public TokenKind Kind;
        public string Text;
        public Token(TokenKind kind, string text) { Kind = kind; Text = text; }
        public bool Is(string word) => (Kind == TokenKind.Word || Kind == TokenKind.Sym) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Rewrites T-SQL from the SQL Server generator (manifest "2012") into another dialect.</summary>
    internal abstract class SqlDialect
    {
        protected abstract string QuoteIdentifier(string name);
        protected abstract string MapType(string name, string args);
        protected abstract string MapFunction(string name);
        protected virtual string StringLiteral(string value) => "'" + value.Replace("'", "''") + "'";
        /// <summary>Text for OFFSET/LIMIT; offset or limit may be null.</summary>
        protected abstract string LimitClause(string limit, string offset);
        /// <summary>Trailing "SELECT cols FROM t WHERE @@ROWCOUNT > 0 AND ..." of an insert/update.</summary>
        protected abstract void RewriteReadBack(List<Token> tokens, int selectIndex);
        /// <summary>OUTER/CROSS APPLY (x) AS a: PostgreSQL has LATERAL joins; MariaDB has none, so it stays and fails there.</summary>
        protected virtual void RewriteApply(List<Token> tokens) { }
        /// <summary>PostgreSQL only: a boolean column compared with 1/0.</summary>
        protected virtual void RewriteBooleanComparisons(List<Token> tokens, ISet<string> booleanColumns, ISet<string> otherColumns) { }

        public string Rewrite(string tsql, ISet<string> booleanColumns, ISet<string> otherColumns)
        {
            var tokens = Tokenize(tsql);
            RemoveDefaultSchema(tokens);
            RewriteDml(tokens);
            RewritePaging(tokens);
            RewriteTop(tokens);
            RewriteCasts(tokens);
            RewriteFunctions(tokens);
            RewriteApply(tokens);
            RewriteBooleanComparisons(tokens, booleanColumns, otherColumns);
            var sb = new StringBuilder(tsql.Length + 16);
            foreach (var t in tokens)
            {
                if (t.Kind == TokenKind.Ident) sb.Append(QuoteIdentifier(t.Text));
                else if (t.Kind == TokenKind.Str) sb.Append(StringLiteral(t.Text));
                else sb.Append(t.Text);
            }
            return sb.ToString();
        }

        // ---- tokens ----

        private static List<Token> Tokenize(string s)
        {
            var list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    list.Add(new Token(TokenKind.Space, s.Substring(start, i - start)));
                }
                else if (c == '[')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == ']') { if (i + 1 < s.Length && s[i + 1] == ']') { sb.Append(']'); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    list.Add(new Token(TokenKind.Ident, sb.ToString()));
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < s.Length && s[i + 1] == '\''))
                {
                    if (c != '\'') i++;
                    var sb = new StringBuilder();
                    i++;
                    while (i < s.Length)
                    {
                        if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    list.Add(new Token(TokenKind.Str, sb.ToString()));
                }
                else if (c == '@' && i + 1 < s.Length && s[i + 1] == '@')
                {
                    i += 2;
                    while (i < s.Length && IsWordChar(s[i])) i++;
                    list.Add(new Token(TokenKind.Word, s.Substring(start, i - start)));
                }
                else if (c == '@')
                {
                    i++;
                    while (i < s.Length && IsWordChar(s[i])) i++;
                    list.Add(new Token(TokenKind.Param, s.Substring(start, i - start)));
                }
                else if (char.IsDigit(c))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    list.Add(new Token(TokenKind.Num, s.Substring(start, i - start)));
                }
                else if (IsWordChar(c))
                {
                    while (i < s.Length && IsWordChar(s[i])) i++;
                    list.Add(new Token(TokenKind.Word, s.Substring(start, i - start)));
                }
                else
                {
                    i++;
                    if (i < s.Length && ((c == '<' && (s[i] == '>' || s[i] == '=')) || ((c == '>' || c == '!') && s[i] == '='))) i++;
                    list.Add(new Token(TokenKind.Sym, s.Substring(start, i - start)));
                }
            }
            return list;
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';

        /// <summary>Index of the next non-space token at or after i, or tokens.Count.</summary>
        protected static int Next(List<Token> t, int i)
        {
            while (i < t.Count && t[i].Kind == TokenKind.Space) i++;
            return i;
        }

        protected static bool At(List<Token> t, int i, string word) => i < t.Count && t[i].Is(word);

        /// <summary>Index of the ")" that closes the "(" at open.</summary>
        protected static int Close(List<Token> t, int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")") && --depth == 0) return i;
            }
            return t.Count - 1;
        }

        /// <summary>End (exclusive) of the query level that holds index i: its closing ")" or the end of the text.</summary>
        private static int ScopeEnd(List<Token> t, int i)
        {
            int depth = 0;
            for (; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")") && --depth < 0) return i;
            }
            return t.Count;
        }

        protected static string Text(List<Token> t, int from, int to) =>
            string.Concat(t.Skip(from).Take(to - from).Select(x => x.Kind == TokenKind.Str ? "'" + x.Text + "'" : x.Text)).Trim();

        protected static List<Token> Raw(string text) => new List<Token> { new Token(TokenKind.Sym, text) };

        // ---- passes ----

        /// <summary>Tables the model left without a schema come out as [dbo].[t]: the connection's own database/search path is meant.</summary>
        private static void RemoveDefaultSchema(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind == TokenKind.Ident && t[i].Text == "dbo" && At(t, i + 1, ".") && i + 2 < t.Count && t[i + 2].Kind == TokenKind.Ident)
                    t.RemoveRange(i, 2);
            }
        }

        /// <summary>INSERT t → INSERT INTO t, DELETE t → DELETE FROM t, and the read-back of generated keys.</summary>
        private void RewriteDml(List<Token> t)
        {
            int first = Next(t, 0);
            if (first >= t.Count) return;
            bool insert = t[first].Is("INSERT"), update = t[first].Is("UPDATE");
            if (insert || t[first].Is("DELETE"))
            {
                int target = Next(t, first + 1);
                if (target < t.Count && t[target].Kind == TokenKind.Ident)
                    t.Insert(first + 1, new Token(TokenKind.Word, insert ? " INTO" : " FROM"));
            }
            if (!insert && !update) return;
            int depth = 0;
            for (int i = first + 1; i < t.Count; i++)
            {
                if (t[i].Is("(")) depth++;
                else if (t[i].Is(")")) depth--;
                else if (depth == 0 && t[i].Is("SELECT")) { RewriteReadBack(t, i); return; }
            }
        }

        /// <summary>ORDER BY row_number() OVER (ORDER BY x) OFFSET a ROWS [FETCH NEXT b ROWS ONLY] → ORDER BY x LIMIT/OFFSET.</summary>
        private void RewritePaging(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Is("row_number"))
                {
                    int open = Next(t, i + 1), close = open < t.Count ? Next(t, open + 1) : t.Count;
                    int over = Next(t, close + 1), paren = Next(t, over + 1), order = Next(t, paren + 1), by = Next(t, order + 1);
                    int before = i - 1;
                    while (before >= 0 && t[before].Kind == TokenKind.Space) before--;
                    if (before > 0 && t[before].Is("BY") && At(t, over, "OVER") && At(t, order, "ORDER") && At(t, by, "BY"))
                    {
                        int end = Close(t, paren);
                        t.RemoveAt(end);
                        t.RemoveRange(i, by + 1 - i);
                    }
                }
                else if (t[i].Is("OFFSET"))
                {
                    int offsetStart = i + 1, rows = offsetStart;
                    while (rows < t.Count && !t[rows].Is("ROWS") && !t[rows].Is("ROW")) rows++;
                    if (rows >= t.Count) continue;
                    string offset = Text(t, offsetStart, rows), limit = null;
                    int end = rows + 1, fetch = Next(t, end);
                    if (At(t, fetch, "FETCH"))
                    {
                        int limitStart = Next(t, fetch + 1) + 1, limitEnd = limitStart;
                        while (limitEnd < t.Count && !t[limitEnd].Is("ROWS") && !t[limitEnd].Is("ROW")) limitEnd++;
                        limit = Text(t, limitStart, limitEnd);
                        end = Next(t, limitEnd + 1) + 1; // past ONLY
                    }
                    t.RemoveRange(i, end - i);
                    t.InsertRange(i, Raw(LimitClause(limit, offset)));
                }
            }
        }

        /// <summary>SELECT [DISTINCT] TOP (n) ... → SELECT [DISTINCT] ... LIMIT n at the end of the same query level.</summary>
        private void RewriteTop(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("SELECT")) continue;
                int top = Next(t, i + 1);
                if (At(t, top, "DISTINCT")) top = Next(t, top + 1);
                if (!At(t, top, "TOP")) continue;
                int open = Next(t, top + 1);
                if (!At(t, open, "(")) continue;
                int close = Close(t, open);
                string limit = Text(t, open + 1, close);
                t.RemoveRange(top, close + 1 - top);
                int end = ScopeEnd(t, top);
                t.InsertRange(end, Raw(" " + LimitClause(limit, null) + " "));
            }
        }

        /// <summary>CAST(x AS sqlservertype) → the dialect's type.</summary>
        private void RewriteCasts(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("CAST")) continue;
                int open = Next(t, i + 1);
                if (!At(t, open, "(")) continue;
                int close = Close(t, open), depth = 0, asAt = -1;
                for (int j = open + 1; j < close; j++)
                {
                    if (t[j].Is("(")) depth++;
                    else if (t[j].Is(")")) depth--;
                    else if (depth == 0 && t[j].Is("AS")) asAt = j;
                }
                int name = Next(t, asAt + 1);
                if (asAt < 0 || name >= close) continue;
                string args = null;
                int argOpen = Next(t, name + 1);
                if (argOpen < close && t[argOpen].Is("(")) args = Text(t, argOpen + 1, Close(t, argOpen));
                string mapped = MapType(t[name].Text.ToLowerInvariant(), args);
                t.RemoveRange(name, close - name);
                t.InsertRange(name, Raw(mapped));
            }
        }

        /// <summary>SQL Server functions the LINQ translation uses that the dialect names otherwise.</summary>
        private void RewriteFunctions(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind != TokenKind.Word || !At(t, Next(t, i + 1), "(")) continue;
                int open = Next(t, i + 1);
                string name = t[i].Text.ToUpperInvariant();
                string mapped = name == "DATEPART" ? "EXTRACT" : MapFunction(name);
                if (mapped == null) continue;
                t.RemoveRange(i + 1, open - i - 1); // MySQL wants no space before "(" of a built-in
                open = i + 1;
                if (name == "DATEPART" || mapped == "POSITION")
                {
                    // DATEPART(unit, x) → EXTRACT(unit FROM x); CHARINDEX(a, b) → POSITION(a IN b)
                    int comma = open + 1, depth = 0;
                    for (; comma < t.Count; comma++)
                    {
                        if (t[comma].Is("(")) depth++;
                        else if (t[comma].Is(")")) depth--;
                        else if (depth == 0 && t[comma].Is(",")) break;
                    }
                    if (comma >= t.Count) continue;
                    t[comma] = new Token(TokenKind.Word, name == "DATEPART" ? " FROM" : " IN");
                    t[i] = new Token(TokenKind.Word, mapped);
                    int unit = Next(t, open + 1);
                    if (name == "DATEPART") t[unit] = new Token(TokenKind.Word, DatePart(t[unit].Text));
                    continue;
                }
                int close = Close(t, open);
                if (Next(t, open + 1) == close)
                {
                    // a call without arguments is replaced as a whole, e.g. SysDateTime() → NOW(6)
                    t.RemoveRange(i, close + 1 - i);
                    t.Insert(i, new Token(TokenKind.Sym, mapped));
                }
                else t[i] = new Token(TokenKind.Word, mapped);
            }
        }

        private static string DatePart(string unit)
        {
            switch (unit.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "YEAR";
                case "month": case "mm": case "m": return "MONTH";
                case "day": case "dd": case "d": return "DAY";
                case "hour": case "hh": return "HOUR";
                case "minute": case "mi": case "n": return "MINUTE";
                case "second": case "ss": case "s": return "SECOND";
                default: return unit.ToUpperInvariant();
            }
        }
    }

    internal sealed class MySqlDialect : SqlDialect
    {
        public static readonly MySqlDialect Instance = new MySqlDialect();

        protected override string QuoteIdentifier(string name) => "`" + name.Replace("`", "``") + "`";

        // MySQL reads a backslash in a literal as an escape; T-SQL does not.
        protected override string StringLiteral(string value) => base.StringLiteral(value.Replace("\\", "\\\\"));

        protected override string LimitClause(string limit, string offset) =>
            offset == null ? "LIMIT " + limit : "LIMIT " + (limit ?? "18446744073709551615") + " OFFSET " + offset;

        protected override void RewriteReadBack(List<Token> t, int select)
        {
            t.Insert(select, new Token(TokenKind.Sym, ";\n"));
            for (int i = select; i < t.Count; i++)
            {
                if (t[i].Is("@@ROWCOUNT")) t[i] = new Token(TokenKind.Word, "ROW_COUNT()");
                else if (t[i].Is("scope_identity") && At(t, Next(t, i + 1), "("))
                    t[i] = new Token(TokenKind.Word, "LAST_INSERT_ID");
            }
        }

        protected override string MapType(string name, string args)
        {
            switch (name)
            {
                case "bit": case "tinyint": return "UNSIGNED";
                case "int": case "bigint": case "smallint": return "SIGNED";
                case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "xml":
                    return args == null || args == "max" ? "CHAR" : "CHAR(" + args + ")";
                case "uniqueidentifier": return "CHAR(36)";
                case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset": return "DATETIME(6)";
                case "float": case "real": return "DOUBLE";
                case "money": case "smallmoney": return "DECIMAL(19,4)";
                case "decimal": case "numeric": return args == null ? "DECIMAL" : "DECIMAL(" + args + ")";
                case "varbinary": case "binary": case "image": case "rowversion": case "timestamp": return "BINARY";
                default: return args == null ? name.ToUpperInvariant() : name.ToUpperInvariant() + "(" + args + ")";
            }
        }

        protected override string MapFunction(string name)
        {
            switch (name)
            {
                case "LEN": return "CHAR_LENGTH";
                case "CHARINDEX": return "LOCATE"; // same argument order (needle, haystack)
                case "SYSDATETIME": case "GETDATE": return "NOW(6)";
                case "SYSUTCDATETIME": case "GETUTCDATE": return "UTC_TIMESTAMP(6)";
                case "NEWID": return "UUID()";
                default: return null;
            }
        }
    }

    internal sealed class PostgreSqlDialect : SqlDialect
    {
        public static readonly PostgreSqlDialect Instance = new PostgreSqlDialect();

        protected override string QuoteIdentifier(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        protected override string LimitClause(string limit, string offset) =>
            (limit == null ? "" : "LIMIT " + limit) + (offset == null ? "" : (limit == null ? "" : " ") + "OFFSET " + offset);

        /// <summary>INSERT/UPDATE ... SELECT cols FROM t WHERE @@ROWCOUNT > 0 AND key → INSERT/UPDATE ... RETURNING cols.</summary>
        protected override void RewriteReadBack(List<Token> t, int select)
        {
            int from = select;
            while (from < t.Count && !t[from].Is("FROM")) from++;
            var columns = t.GetRange(select + 1, from - select - 1);
            t.RemoveRange(select, t.Count - select);
            t.Add(new Token(TokenKind.Word, "RETURNING"));
            t.AddRange(columns);
        }

        protected override void RewriteApply(List<Token> t)
        {
            for (int i = 0; i < t.Count; i++)
            {
                int apply = Next(t, i + 1), open = Next(t, apply + 1);
                if (!(t[i].Is("OUTER") || t[i].Is("CROSS")) || !At(t, apply, "APPLY") || !At(t, open, "(")) continue;
                bool outer = t[i].Is("OUTER");
                int close = Close(t, open), asWord = Next(t, close + 1), alias = Next(t, asWord + 1);
                if (outer && At(t, asWord, "AS") && alias < t.Count) t.Insert(alias + 1, new Token(TokenKind.Word, " ON TRUE"));
                t.RemoveRange(i, apply + 1 - i);
                t.Insert(i, new Token(TokenKind.Word, outer ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL"));
            }
        }

        protected override string MapType(string name, string args)
        {
            switch (name)
            {
                case "bit": return "boolean";
                case "tinyint": return "smallint";
                case "nvarchar": case "varchar": case "nchar": case "char":
                    return args == null || args == "max" ? "text" : "varchar(" + args + ")";
                case "ntext": case "text": case "xml": return "text";
                case "uniqueidentifier": return "uuid";
                case "datetime": case "datetime2": case "smalldatetime": return "timestamp";
                case "datetimeoffset": return "timestamptz";
                case "float": return "double precision";
                case "money": case "smallmoney": return "numeric(19,4)";
                case "varbinary": case "binary": case "image": case "rowversion": case "timestamp": return "bytea";
                default: return args == null ? name : name + "(" + args + ")";
            }
        }

        protected override string MapFunction(string name)
        {
            switch (name)
            {
                case "LEN": return "LENGTH";
                case "CHARINDEX": return "POSITION";
                case "SYSDATETIME": case "GETDATE": return "LOCALTIMESTAMP";
                case "SYSUTCDATETIME": case "GETUTCDATE": return "(now() AT TIME ZONE 'utc')";
                case "NEWID": return "gen_random_uuid()";
                default: return null;
            }
        }

        /// <summary>
        /// T-SQL writes a boolean column test as "col = 1"; PostgreSQL has no boolean = integer. A column the model
        /// stores as bit gets TRUE/FALSE; if the same column name is an integer elsewhere in the model, it is compared as integer.
        /// </summary>
        protected override void RewriteBooleanComparisons(List<Token> t, ISet<string> booleanColumns, ISet<string> otherColumns)
        {
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind != TokenKind.Sym || (t[i].Text != "=" && t[i].Text != "<>")) continue;
                int left = i - 1;
                while (left >= 0 && t[left].Kind == TokenKind.Space) left--;
                int right = Next(t, i + 1);
                if (left < 0 || right >= t.Count) continue;
                // "0 = (CASE WHEN .. THEN cast(1 as boolean) ELSE cast(0 as boolean) END)": the null test of a nullable parameter
                if (t[left].Kind == TokenKind.Num && (t[left].Text == "0" || t[left].Text == "1") && At(t, right, "(") && At(t, Next(t, right + 1), "CASE")
                    && t.GetRange(right, Close(t, right) - right).Any(x => x.Is("boolean")))
                {
                    t[left] = new Token(TokenKind.Word, t[left].Text == "1" ? "TRUE" : "FALSE");
                    continue;
                }
                if (booleanColumns == null || booleanColumns.Count == 0) continue;
                int number, first, last; // the column reference spans first..last (alias.column)
                if (t[left].Kind == TokenKind.Ident && t[right].Kind == TokenKind.Num)
                {
                    number = right; last = left; first = left;
                    while (first >= 2 && t[first - 1].Is(".") && t[first - 2].Kind == TokenKind.Ident) first -= 2;
                }
                else if (t[right].Kind == TokenKind.Ident && t[left].Kind == TokenKind.Num)
                {
                    number = left; first = right; last = right;
                    while (At(t, last + 1, ".") && last + 2 < t.Count && t[last + 2].Kind == TokenKind.Ident) last += 2;
                }
                else continue;
                // A column is matched by its bare name alone, whichever table or alias holds it,
                // because the T-SQL text carries no types. The Npgsql provider needs no such
                // lookup, since it takes each column's type from EF's command tree.
                if ((t[number].Text != "1" && t[number].Text != "0") || !booleanColumns.Contains(t[last].Text)) continue;
                if (otherColumns != null && otherColumns.Contains(t[last].Text))
                {
                    t.Insert(last + 1, new Token(TokenKind.Sym, " AS int)"));
                    t.Insert(first, new Token(TokenKind.Sym, "CAST("));
                    i += 2;
                }
                else t[number] = new Token(TokenKind.Word, t[number].Text == "1" ? "TRUE" : "FALSE");
            }
        }
    }
}
