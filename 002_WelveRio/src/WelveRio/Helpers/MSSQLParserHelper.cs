/*
 * Checks that an uploaded view script follows a fixed shape, once for SQL Server and once for
 * MySQL. For SQL Server, MSSQLParserHelper parses the script with ScriptDom, MSSQLVisitor walks
 * the tree counting statement kinds and capturing view names, and MSSQLParserResult turns those
 * counts into ParseError entries alongside the parser's own syntax errors. For MySQL there is no
 * parser: MySQLParserHelper runs regular expressions over the raw text in a fixed order, and each
 * step reads what the previous one stored in MySQLParserResult. Both sides expect one guarded DROP
 * VIEW plus one CREATE VIEW whose name starts with vQQ, and reject DECLARE, INSERT, UPDATE,
 * DELETE, ALTER and extra SELECT statements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace WelveRio.Helpers
{
    public class MSSQLParserHelper
    {

        public string CurrentDatabase { get; set; }
        public List<string> DatabasesInScript = new List<string>();
        /// <summary>
        /// Returns a result that has Visitor set and a non-null ParseErrors list, holding syntax
        /// errors from the parser followed by the rule errors added by ParseErrorFromVisitor.
        /// </summary>
        public MSSQLParserResult ParseImportView(string query)
        {
            // The false argument turns off QUOTED_IDENTIFIER handling, so double-quoted text
            // parses as a string literal rather than as an identifier.
            TSql120Parser parser = new TSql120Parser(false);
            MSSQLParserResult parserResult = new MSSQLParserResult();
            IList<ParseError> parseErrors;

            TSqlFragment fragment = parser.Parse(new StringReader(query), out parseErrors);

            var visitor = new MSSQLVisitor();
            // If no fragment comes back, the visitor never runs and all its counts stay zero, so
            // the rule checks still report the missing CREATE VIEW, IF EXISTS and DROP VIEW
            // segments.
            fragment?.Accept(visitor);

            parserResult.Visitor = visitor;
            // Syntax errors are stored only when present; otherwise ParseErrors stays null until
            // ParseErrorFromVisitor creates an empty list.
            if (parseErrors.Count > 0)
            {
                parserResult.ParseErrors = parseErrors;
            }
            // Must run after Visitor is assigned, because every rule reads its counts and names.
            parserResult.ParseErrorFromVisitor();

            return parserResult;

        }
    }

    public class MSSQLParserResult
    {
        public IList<ParseError> ParseErrors { get; set; }
        public MSSQLVisitor Visitor { get; set; }

        /// <summary>
        /// Appends one error per broken rule without stopping early, so one script can collect
        /// several messages; each uses number 0 and position 0 because the counts carry no
        /// location.
        /// </summary>
        public void ParseErrorFromVisitor()
        {
            if (ParseErrors == null)
            {
                ParseErrors = new List<ParseError>();
            }

            // Exactly one CREATE VIEW is required; zero and two both fail.
            if (this.Visitor.CreateViewCount != 1)
            {
                ParseError CreateViewError = new ParseError(0, 0, 0, 0, "Invalid CREATE VIEW segment. Please make sure you supplied CREATE VIEW segment.");
                ParseErrors.Add(CreateViewError);
            }
            // The name is checked only when a CREATE VIEW supplied one; the prefix test lowercases
            // first, so vQQSales and VQQSALES pass while Sales fails.
            if (!string.IsNullOrEmpty(Visitor.TechnicalImportedViewName) && (!ValidateViewName(Visitor.TechnicalImportedViewName) || !Visitor.TechnicalImportedViewName.ToLower().StartsWith("vqq")))
            {
                ParseError TechinicalViewNameError = new ParseError(0, 0, 0, 0, "Invalid CREATE VIEW segment. Please make sure technical view name starts with vQQ and does not contain invalid characters.");
                ParseErrors.Add(TechinicalViewNameError);
            }
            // The count is the number of tables named views in the FROM of IF EXISTS subqueries:
            // one IF EXISTS (SELECT * FROM sys.views WHERE ...) gives 1, while a second such guard
            // gives 2 and fails.
            if (this.Visitor.IfExistsViewCount != 1)
            {
                ParseError DropViewError = new ParseError(0, 0, 0, 0, "Invalid IF EXISTS segment. Please make sure you wrapped your DROP VIEW statement inside of a valid IF EXISTS segment and IF EXISTS segment only appears once.");
                ParseErrors.Add(DropViewError);
            }
            // Only a DROP VIEW that is the direct THEN branch of an IF EXISTS is counted, so a
            // bare DROP VIEW leaves the count at 0 and fails here.
            if (this.Visitor.DropViewCount != 1)
            {
                ParseError DropViewError = new ParseError(0, 0, 0, 0, "Invalid DROP VIEW segment. Please make sure you specified only one DROP VIEW segment.");
                ParseErrors.Add(DropViewError);
            }
            // Skipped when either name is missing; the comparison is ordinal and case-sensitive,
            // so vQQSales against vqqsales fails.
            if (!string.IsNullOrEmpty(Visitor.TechnicalImportedViewName) && !string.IsNullOrEmpty(Visitor.TechnicalDroppedViewName) && !Visitor.TechnicalImportedViewName.Equals(Visitor.TechnicalDroppedViewName))
            {
                ParseError ViewNameError = new ParseError(0, 0, 0, 0, "Unmatched view name between DROP VIEW segment and CREATE VIEW segment.");
                ParseErrors.Add(ViewNameError);
            }

            // These counts come only from statements the visitor reaches; statements nested inside
            // a CREATE VIEW are not walked, because the visitor's overrides stop descent there.
            if (this.Visitor.DeclareCount > 0)
            {
                ParseError DeclareError = new ParseError(0, 0, 0, 0, "Invalid DECLARE statement. Please make sure you didn't specify any DECLARE statement.");
                ParseErrors.Add(DeclareError);
            }

            if (this.Visitor.DeleteCount > 0)
            {
                ParseError DeleteError = new ParseError(0, 0, 0, 0, "Invalid DELETE statement. Please make sure you didn't specify any DELETE statement.");
                ParseErrors.Add(DeleteError);
            }
            if (this.Visitor.AlterCount > 0)
            {
                ParseError AlterError = new ParseError(0, 0, 0, 0, "Invalid ALTER statement. Please make sure you didn't specify any ALTER statement.");
                ParseErrors.Add(AlterError);
            }
            if (this.Visitor.InsertCount > 0)
            {
                ParseError InsertError = new ParseError(0, 0, 0, 0, "Invalid INSERT statement. Please make sure you didn't specify any INSERT statement.");
                ParseErrors.Add(InsertError);
            }
            // The view's own SELECT is not counted, since the visitor does not descend into CREATE
            // VIEW, and the IF EXISTS subquery is a query expression rather than a
            // SelectStatement; any count above zero therefore means a standalone SELECT.
            if (this.Visitor.SelectCount > 0)
            {
                ParseError SelectError = new ParseError(0, 0, 0, 0, "Invalid SELECT statement. Please make sure you didn't specify any SELECT statement except SELECT statement of view.");
                ParseErrors.Add(SelectError);
            }
            if (this.Visitor.UpdateCount > 0)
            {
                ParseError UpdateError = new ParseError(0, 0, 0, 0, "Invalid UPDATE statement. Please make sure you didn't specify any UPDATE statement inside view.");
                ParseErrors.Add(UpdateError);
            }
        }

        /// <summary>
        /// Returns true when the trimmed name contains nothing the pattern rejects.
        /// </summary>
        public bool ValidateViewName(string name)
        {
            name = name.Trim();
            // Rejects any of < > : \ / ' | ? * [ ], any double quote (the leading dots are
            // optional), or two consecutive characters drawn from newline, carriage return, ? and
            // |; e.g. vQQ Sales passes and vQQ:Sales fails.
            var regex = new System.Text.RegularExpressions.Regex("[<>:\\\\/'|?*\\[\\]]|\\.*\"|[\n?|\r?]{2}"); //"name with invalid chars like < > : " / \ | ? * [2-way] || dot before quote //newline
            var matches = regex.Matches(name);

            if (matches.Count == 0)
            {
                return true;
            }
            else
                return false;
        }
    }

    // Visitor to traverse T-SQL ParseTree
    public class MSSQLVisitor : TSqlFragmentVisitor
    {
        /// <summary>
        /// Counters filled during one traversal; nothing here resets them, so walking a second
        /// script with the same instance adds to the earlier totals.
        /// </summary>
        private int _dropViewCount = 0;
        private int _createViewCount = 0;
        private int _insertCount = 0;
        private int _updateCount = 0;
        private int _deleteCount = 0;
        private int _alterCount = 0;
        private int _declareCount = 0;
        private int _selectCount = 0;
        private int _ifExistsView = 0;

        /// <summary>
        /// Names hold the base identifier without schema or brackets and are overwritten by each
        /// later match, so the last CREATE VIEW or guarded DROP VIEW wins.
        /// </summary>
        private string _technicalImportedViewName;
        private string _technicalDroppedViewName;
        private string _technicalIfExistsViewName;

        public int DropViewCount { get => _dropViewCount;}
        public int CreateViewCount { get => _createViewCount; }
        public int InsertCount { get => _insertCount; }
        public int UpdateCount { get => _updateCount; }
        public int DeleteCount { get => _deleteCount;  }
        public int AlterCount { get => _alterCount; }
        public int DeclareCount { get => _declareCount;  }
        public int SelectCount { get => _selectCount;  }
        public int IfExistsViewCount { get => _ifExistsView; }
        public string TechnicalImportedViewName { get => _technicalImportedViewName; }
        public string TechnicalDroppedViewName { get => _technicalDroppedViewName; }
        public string TechnicalIfExistsViewName { get => _technicalIfExistsViewName;  }

        /// <summary>
        /// Collects equality comparisons met during the walk, such as a WHERE name = ... test
        /// inside an IF EXISTS subquery; comparisons under nodes where descent stops are never
        /// reached.
        /// </summary>
        private List<BooleanComparisonExpression> comparisons = new List<BooleanComparisonExpression>();
        public List<BooleanComparisonExpression> Comparisons
        {
            get { return this.comparisons; }
        }
        public override void Visit(BooleanComparisonExpression e)
        {
            if (e != null && e.ComparisonType == BooleanComparisonType.Equals)
                this.comparisons.Add(e);
        }

        /// <summary>
        /// Calls the empty Visit hook rather than base.ExplicitVisit, so nothing under the DROP
        /// VIEW is walked and no counter changes; the guarded DROP VIEW is counted in the
        /// IfStatement override.
        /// </summary>
        public override void ExplicitVisit(DropViewStatement node)
        {
            base.Visit(node);
        }

        /// <summary>
        /// Like the other overrides that call base.Visit, this stops traversal at the statement,
        /// which is why the view's SELECT body and its comparisons are never visited.
        /// </summary>
        public override void ExplicitVisit(CreateViewStatement node)
        {
            _createViewCount++;
            // BaseIdentifier drops the schema and brackets: CREATE VIEW [dbo].[vQQSales] yields
            // vQQSales.
            _technicalImportedViewName = node.SchemaObjectName.BaseIdentifier.Value;
            base.Visit(node);
        }

        public override void ExplicitVisit(InsertStatement node)
        {
            _insertCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(UpdateStatement node)
        {
            _updateCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(DeleteStatement node)
        {
            _deleteCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(AlterDatabaseStatement node)
        {
            _alterCount++;
            base.Visit(node);
        }

        /// <summary>
        /// AlterCount also covers CREATE OR ALTER for functions, views and procedures, so a CREATE
        /// OR ALTER VIEW script fails here and leaves CreateViewCount at 0.
        /// </summary>
        public override void ExplicitVisit(CreateOrAlterFunctionStatement node)
        {
            _alterCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(CreateOrAlterViewStatement node)
        {
            _alterCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(CreateOrAlterProcedureStatement node)
        {
            _alterCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(AlterLoginStatement node)
        {
            _alterCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(AlterTableStatement node)
        {
            _alterCount++;
            base.Visit(node);
        }

        /// <summary>
        /// Table variables, scalar variables and cursors all count as DECLARE.
        /// </summary>
        public override void ExplicitVisit(DeclareTableVariableStatement node)
        {
            _declareCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(DeclareVariableStatement node)
        {
            _declareCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(DeclareCursorStatement node)
        {
            _declareCount++;
            base.Visit(node);
        }

        public override void ExplicitVisit(SelectStatement node)
        {
            _selectCount++;
            base.Visit(node);
        }

        /// <summary>
        /// Unlike the other overrides, this ends with base.ExplicitVisit, so the predicate and the
        /// THEN statement are traversed as well.
        /// </summary>
        public override void ExplicitVisit(IfStatement node)
        {
            // Exact type checks: IF NOT EXISTS wraps the predicate in a NOT expression and is
            // ignored, as is a subquery built with UNION or extra parentheses.
            if (node.Predicate.GetType() == typeof(ExistsPredicate))
            {
                ExistsPredicate expression = node.Predicate as ExistsPredicate;
                QueryExpression queryExpression = expression.Subquery.QueryExpression;

                if (queryExpression.GetType() == typeof(QuerySpecification))
                {
                    QuerySpecification querySpecification = queryExpression as QuerySpecification;

                    FromClause fromClause = querySpecification.FromClause;
                    foreach (TableReference tbl in fromClause.TableReferences)
                    {
                        if (tbl.GetType() == typeof(NamedTableReference))
                        {
                            NamedTableReference namedTbl = tbl as NamedTableReference;
                            Identifier tableAlias = namedTbl.Alias;
                            SchemaObjectName schemaObjectName = namedTbl.SchemaObject;

                            // Matches on the base name only and ignores case, so sys.views and
                            // INFORMATION_SCHEMA.VIEWS each add one per FROM entry.
                            if (schemaObjectName.BaseIdentifier.Value.ToLower().Equals("views"))
                            {
                                _ifExistsView++;
                            }
                        }
                    }
                }
               
                // The DROP VIEW must be the THEN statement itself; IF EXISTS (...) BEGIN DROP VIEW
                // x END puts a BEGIN...END block there and leaves DropViewCount at 0.
                TSqlStatement childStatement = node.ThenStatement;
                if (childStatement.GetType() == typeof(DropViewStatement))
                {
                    DropViewStatement child = childStatement as DropViewStatement;
                    _dropViewCount++;
                    // Only the first dropped object is read, so DROP VIEW vQQa, vQQb records vQQa.
                    if (child.Objects[0] != null)
                    {
                        _technicalDroppedViewName = child.Objects[0].BaseIdentifier.Value;
                    }
                }
            }
            
            base.ExplicitVisit(node);
        }
    }

    /// <summary>
    /// Checks a MySQL view script with regular expressions over the raw text; construct it with the
    /// script, call ParseFromScript, then read result.
    /// </summary>
    public class MySQLParserHelper
    {
        public MySQLParserHelper(string text)
        {
            this.script = text;
            this.result = new MySQLParserResult();
        }
        public string script { get; set; }
        public MySQLParserResult result { get; set; }

        /// <summary>
        /// Order matters: the CREATE step stores the view name, the DROP step compares against it
        /// and on a match stores the script without its DROP line, and the last step scans only
        /// that remainder.
        /// </summary>
        public void ParseFromScript()
        {
            VisitCreateViewNode();
            VisitDropViewNode();
            VisitOtherStatement();
        }

        private void VisitCreateViewNode()
        {
            // IgnoreCase lets vqq match vQQ; the optional database group lazily takes text up to a
            // dot, and the name runs from vqq to the end of the line. For `shop`.`vQQSales` on its
            // own line, name is `vQQSales`; a name not starting with vqq gives no match.
            var regex = new System.Text.RegularExpressions.Regex("create view (?<database>\\`?.+?[\\w]?\\`?\\.)?(?<name>\\`?vqq.*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase| System.Text.RegularExpressions.RegexOptions.Multiline);
            var match = regex.Matches(this.script);

            // Zero matches fail with the vQQ message, exactly one match extracts the name, and
            // with more than one neither branch runs.
            if (match.Count == 0)
            {
                this.result.IsValid = false;
                this.result.ErrorMsgs.Add("Invalid CREATE VIEW segment. Please make sure technical view name starts with vQQ and does not contain invalid characters.");
            }
            if (match.Count == 1)
            {
                var name = match[0].Groups["name"].Value;
                
                // Strips one leading backtick pair, keeping the text between, and trailing
                // whitespace such as the \r left by CRLF endings: `vQQSales`\r becomes vQQSales.
                string pattern = @"^(\`){1}(.*?)(\`){1}|\s+$";
                name = System.Text.RegularExpressions.Regex.Replace(name, pattern, "$2");

                this.result.TechnicalImportedViewName = name;

                // Only the character rules are applied here; the vqq prefix is already required by
                // the match.
                if (!string.IsNullOrEmpty(result.TechnicalImportedViewName) && !ValidateViewName(result.TechnicalImportedViewName))
                {
                    this.result.IsValid = false;
                    this.result.ErrorMsgs.Add("Invalid CREATE VIEW segment. Please make sure technical view name starts with vQQ and does not contain invalid characters.");
                }
            }
        }

        private void VisitDropViewNode()
        {
            // Requires the phrase drop view if exists; a database prefix is recognized only in
            // backticks, and name takes the rest of that line, semicolon included.
            var regex = new System.Text.RegularExpressions.Regex("drop view if exists (?<database>\\`.+?[\\D]\\`\\.)?(?<name>[\\D|\\w|\\n].*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var match = regex.Matches(this.script);

            if (match.Count == 1)
            {
                string pattern = @"^(\`){1}(.*?)(\`){1}|\s+$";
                var name = match[0].Groups["name"].Value;
                // For DROP VIEW IF EXISTS `shop`.`vQQSales`; the name goes from `vQQSales`; to
                // vQQSales once backticks, trailing whitespace and semicolons are removed; an
                // unquoted shop.vQQSales keeps its prefix and will not match.
                name = System.Text.RegularExpressions.Regex.Replace(name, pattern, "$2");
                name = name.Replace(";", "");
                // Ordinal, case-sensitive comparison with the name stored by VisitCreateViewNode,
                // so that step must run first.
                if (!name.Equals(this.result.TechnicalImportedViewName))
                {
                    this.result.IsValid = false;
                    this.result.ErrorMsgs.Add("Unmatched view name between DROP VIEW segment and CREATE VIEW segment.");
                }
                else
                {
                    // The remainder is recorded only on a match; the text from drop view if exists
                    // to the end of its line is cut out, leaving the CREATE VIEW and anything else
                    // for VisitOtherStatement.
                    this.result.CreateViewStandAlone = regex.Replace(this.script, "");
                }
            }
            else
            {
                // Zero or several DROP VIEW IF EXISTS phrases both fail here.
                this.result.IsValid = false;
                this.result.ErrorMsgs.Add("Invalid DROP VIEW segment. Please make sure you specified only one DROP VIEW segment.");
            }
        }

        private void VisitOtherStatement()
        {
            var regex = new System.Text.RegularExpressions.Regex("^\\s*\\b;\\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);
            // When the DROP step failed, CreateViewStandAlone is null, the split yields one empty
            // piece and no statement checks run.
            string query = string.IsNullOrEmpty(this.result.CreateViewStandAlone) ? string.Empty : this.result.CreateViewStandAlone;
            var queryList = regex.Split(query);

            Regex regex_commentMultiLine = new Regex(@"(?=\/\*)[\w|\D]+?(?>\*\/)",RegexOptions.IgnoreCase);
            Regex regex_commentSingleLine = new Regex(@"(?=\-\-).*", RegexOptions.IgnoreCase);

            var regex_declare = new System.Text.RegularExpressions.Regex(@"\bdeclare\b\s?[\D|\w].*\s?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var regex_select = new System.Text.RegularExpressions.Regex(@"\bselect\b\s?[\D|\w].*\s?");

            // Counts SELECT ... FROM runs that follow AS or a semicolon, which is how the view
            // body and any further top-level query begin; as select a from t; select b from u
            // gives 2 matches.
            var regex_select_2 = new System.Text.RegularExpressions.Regex(@"(?:\bas\b|;)\s*(\bselect\b[^;]+?\bfrom\b[^;]*)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            var regex_drop = new System.Text.RegularExpressions.Regex(@"\bdrop\b .+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var regex_update = new System.Text.RegularExpressions.Regex(@"\bupdate\b .+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var regex_alter = new System.Text.RegularExpressions.Regex(@"\balter\b\s?[\D|\w].*\s?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var regex_insert = new System.Text.RegularExpressions.Regex(@"\binsert\b\s?[\D|\w].*\s?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            var regex_delete = new System.Text.RegularExpressions.Regex(@"\bdelete\b\s?[\D|\w].*\s?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // selectCount accumulates across all pieces, so the limit of one applies to the whole
            // remainder.
            int selectCount = 0;
            foreach (string statement in queryList)
            {
                if (statement.Length > 0)
                {
                    string query2 = statement;
                    var second_match_comment = regex_commentMultiLine.Match(statement);
                    if (second_match_comment.Success)
                    {
                        query2 = regex_commentMultiLine.Replace(statement, "");
                    }

                    second_match_comment = regex_commentSingleLine.Match(query2);
                    if (second_match_comment.Success)
                    {
                        query2 = regex_commentSingleLine.Replace(query2, "");
                    }


                    // DECLARE, ALTER, INSERT and DELETE fail on any whole-word, case-insensitive
                    // occurrence followed by at least one more character, including inside string
                    // literals.
                    var second_match_declare = regex_declare.Match(query2);
                    if (second_match_declare.Success)
                    {
                        this.result.IsValid = false;
                        this.result.ErrorMsgs.Add("Invalid DECLARE statement. Please make sure you didn't specify any DECLARE statement.");
                    }

                    var second_match_select_2 = regex_select_2.Matches(query2);
                    selectCount += second_match_select_2.Count;
                    if (selectCount > 1 ) 
                    {
                        this.result.IsValid = false;
                        this.result.ErrorMsgs.Add("Invalid SELECT statement. Please make sure you didn't specify any SELECT statement except SELECT statement of view.");
                    }


                    // The DROP VIEW line was removed earlier, so any remaining drop followed by a
                    // space is rejected.
                    var second_match_drop = regex_drop.Matches(query2);
                    if (second_match_drop.Count > 0)
                    {
                        this.result.IsValid = false;
                        this.result.ErrorMsgs.Add("Invalid DROP statement. Please make sure you specified only one DROP statement of view.");
                    }

                    var second_match_update = regex_update.Matches(query2);
                    if (second_match_update.Count > 0)
                    {
                        this.result.IsValid = false;
                        this.result.ErrorMsgs.Add("Invalid UPDATE statement. Please make sure you didn't specify any UPDATE statement inside view.");
                    }

                    var second_match_alter = regex_alter.Match(query2);
                    if (second_match_alter.Success)
                    {
                        this.result.IsValid = false;
                        this.result.ErrorMsgs.Add("Invalid ALTER statement. Please make sure you didn't specify any ALTER statement.");
                    }

                    var second_match_insert = regex_insert.Match(query2);
                    if (second_match_insert.Success)
                    {
                        this.result.IsValid = false;
                        this.result.ErrorMsgs.Add("Invalid INSERT statement. Please make sure you didn't specify any INSERT statement.");
                    }

                    var second_match_delete = regex_delete.Match(query2);
                    if (second_match_delete.Success)
                    {
                        this.result.IsValid = false;
                        this.result.ErrorMsgs.Add("Invalid DELETE statement. Please make sure you didn't specify any DELETE statement.");
                    }
                }
            }
        }

        /// <summary>
        /// Same character rules as MSSQLParserResult.ValidateViewName, applied to the trimmed name.
        /// </summary>
        public bool ValidateViewName(string name)
        {
            name = name.Trim();
            var regex = new System.Text.RegularExpressions.Regex("[<>:\\\\/'|?*\\[\\]]|\\.*\"|[\n?|\r?]{2}"); //"name with invalid chars like < > : " / \ | ? * [2-way] || dot before quote //newline
            var matches = regex.Matches(name);

            if (matches.Count == 0)
            {
                return true;
            }
            else
                return false;
        }

    }

    /// <summary>
    /// Collects the outcome of the MySQL checks: messages in the order found, the name taken from
    /// CREATE VIEW, and the script without its DROP line.
    /// </summary>
    public class MySQLParserResult
    {
        public MySQLParserResult()
        {
            ErrorMsgs = new List<string>();
        }
        public List<string> ErrorMsgs { get; set; }
        /// <summary>
        /// Defaults to false and is only ever assigned false by MySQLParserHelper.
        /// </summary>
        public bool IsValid { get; set; }
        public string TechnicalImportedViewName { get; set; }
        public string CreateViewStandAlone { get; set; }
    }
}
