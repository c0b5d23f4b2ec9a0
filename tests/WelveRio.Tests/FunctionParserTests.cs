/*
 * Checks the rules the function parsers apply to CREATE FUNCTION scripts in three dialects. Each
 * test builds a parser on the script text, calls ParseFromScript and then reads parser.result:
 * validity, error messages, name, signature and argument types. In the signature, each parameter
 * name gets a colon prefix, and SQL types become broad kinds such as Numeric, Date and Text.
 * Invalid scripts report every error found, not only the first.
 * MySQLFunctionParser.CleanScriptForStorage is checked on its own for the text it stores.
 */
using System.Linq;
using WelveRio.Helpers;
using Xunit;

namespace WelveRio.Tests
{
    // The parse rules the job rests on, per dialect.
    public class FunctionParserTests
    {
        [Fact]
        public void MSSQL_ValidFunction_GivesNameArgumentsAndSignature()
        {
            var parser = new MSSQLFunctionParser(
                "SET ANSI_NULLS ON\nGO\nCREATE FUNCTION dbo.fQQNetPrice (@Price DECIMAL(10,2), @OrderDate DATETIME)\n" +
                "RETURNS DECIMAL(10,2)\nAS\nBEGIN\n    RETURN @Price;\nEND\nGO");
            parser.ParseFromScript();

            // On failure, the assertion message lists the parser's errors.
            Assert.True(parser.result.IsValid, string.Join("; ", parser.result.ErrorMsgs));
            Assert.Equal("fQQNetPrice", parser.result.TechnicalImportedFunctionName);
            Assert.Equal("fQQNetPrice(:Price, :OrderDate)", parser.result.FunctionSignature);
            // The comma inside DECIMAL(10,2) does not split a parameter, so two arguments are
            // expected. DECIMAL maps to Numeric and DATETIME to Date.
            Assert.Equal(new[] { "Numeric", "Date" }, parser.result.FunctionArguments.Select(a => a.DataType));
        }

        [Fact]
        public void MSSQL_UseWithoutBracketsBeforeAHeaderWhoseParametersStartOnTheNextLine_KeepsTheHeader()
        {
            // USE without square brackets, followed by a parameter list that starts on the line
            // after the name.
            var parser = new MSSQLFunctionParser("USE EQQDemo\nGO\nCREATE FUNCTION fQQNetPrice\n(@Price DECIMAL(10,2))\nRETURNS DECIMAL(10,2)\nAS\nBEGIN\n    RETURN @Price;\nEND");
            parser.ParseFromScript();

            Assert.True(parser.result.IsValid, string.Join("; ", parser.result.ErrorMsgs));
            Assert.Equal("fQQNetPrice", parser.result.TechnicalImportedFunctionName);
        }

        [Fact]
        public void MySQL_ValidFunctionWithDelimiterAndDrop_GivesNameAndArguments()
        {
            // A custom $$ delimiter, plus a DROP of the same backticked name.
            var parser = new MySQLFunctionParser(
                "DELIMITER $$\nDROP FUNCTION IF EXISTS `fQQNetPrice`$$\n" +
                "CREATE FUNCTION `fQQNetPrice`(price DECIMAL(10,2), label VARCHAR(20)) RETURNS DECIMAL(10,2)\n" +
                "DETERMINISTIC\nBEGIN\n  RETURN price;\nEND$$\nDELIMITER ;");
            parser.ParseFromScript();

            Assert.True(parser.result.IsValid, string.Join("; ", parser.result.ErrorMsgs));
            // The flag is set because the name was written in backticks.
            Assert.True(parser.result.HasBacktick);
            Assert.Equal("fQQNetPrice(:price, :label)", parser.result.FunctionSignature);
            // VARCHAR(20) maps to Text.
            Assert.Equal(new[] { "Numeric", "Text" }, parser.result.FunctionArguments.Select(a => a.DataType));
        }

        [Fact]
        public void MySQL_StoredScript_LeavesOutACustomDelimiterAndAUseInsideTheDelimiterBlock()
        {
            // The body uses CRLF line ends and must come back exactly as written.
            const string body = "CREATE FUNCTION fQQOne() RETURNS INT\r\nDETERMINISTIC\r\nBEGIN\r\n  RETURN 1;\r\nEND";
            // The DELIMITER lines and the " //" after END are removed.
            Assert.Equal(body, MySQLFunctionParser.CleanScriptForStorage("DELIMITER //\r\n" + body + " //\r\nDELIMITER ;"));
            // A USE inside the delimiter block is removed along with its $$.
            Assert.Equal(body, MySQLFunctionParser.CleanScriptForStorage("DELIMITER $$\r\nUSE `eqqdemo`$$\r\n" + body + "$$\r\nDELIMITER ;"));
        }

        [Fact]
        public void MySQL_UnreadableParameter_IsAnError()
        {
            // A backticked parameter name is rejected, and the error quotes the whole parameter
            // text. The unquoted qty INT raises no error.
            var parser = new MySQLFunctionParser("CREATE FUNCTION fQQa(`price` DECIMAL(10,2), qty INT) RETURNS INT\nDETERMINISTIC\nRETURN qty;");
            parser.ParseFromScript();

            Assert.False(parser.result.IsValid);
            Assert.Contains("Invalid parameter format: '`price` DECIMAL(10,2)'", parser.result.ErrorMsgs);
        }

        [Fact]
        public void MySQL_DropOfAnotherFunction_IsAnError()
        {
            // DROP names fQQOther while CREATE names fQQNetPrice.
            var parser = new MySQLFunctionParser(
                "DROP FUNCTION IF EXISTS fQQOther;\nCREATE FUNCTION fQQNetPrice(price INT) RETURNS INT RETURN price;");
            parser.ParseFromScript();

            Assert.False(parser.result.IsValid);
            Assert.Contains("DROP FUNCTION name does not match CREATE FUNCTION name.", parser.result.ErrorMsgs);
        }

        [Fact]
        public void PostgreSQL_QuotedNameAndArgumentModes_KeepCaseAndSkipOutArguments()
        {
            // The quoted name keeps its case. IN is stripped, the OUT parameter is left out and
            // the default "= now()" is ignored.
            var parser = new PostgreSQLFunctionParser(
                "DROP FUNCTION IF EXISTS \"fQQTotal\"(integer);\n" +
                "CREATE FUNCTION \"fQQTotal\"(IN \"OrderId\" integer, OUT total double precision, since timestamp without time zone = now())\n" +
                "AS $body$ SELECT 1.0 $body$ LANGUAGE sql;");
            parser.ParseFromScript();

            Assert.True(parser.result.IsValid, string.Join("; ", parser.result.ErrorMsgs));
            Assert.True(parser.result.HasQuotes);
            Assert.Equal("fQQTotal", parser.result.TechnicalImportedFunctionName);
            // Two of the three parameters remain: OrderId and since.
            Assert.Equal("fQQTotal(:OrderId, :since)", parser.result.FunctionSignature);
            // integer maps to Numeric and timestamp without time zone to Date; the OUT parameter's
            // type is absent.
            Assert.Equal(new[] { "Numeric", "Date" }, parser.result.FunctionArguments.Select(a => a.DataType));
        }

        [Fact]
        public void PostgreSQL_BodyWithoutLanguageAndWithUpdate_IsInvalidWithEachError()
        {
            // The script has no LANGUAGE clause and contains an UPDATE in its body.
            var parser = new PostgreSQLFunctionParser(
                "CREATE FUNCTION fqq_touch(id integer) RETURNS integer AS $$\n" +
                "BEGIN UPDATE orders SET touched = now() WHERE order_id = id; RETURN id; END; $$;");
            parser.ParseFromScript();

            Assert.False(parser.result.IsValid);
            Assert.Contains("LANGUAGE clause is missing.", parser.result.ErrorMsgs);
            // Both errors are present, so the parser keeps checking after the first one.
            Assert.Contains("UPDATE not allowed inside function.", parser.result.ErrorMsgs);
        }

        [Fact]
        public void PostgreSQL_UnclosedBodyAndUnnamedArgument_AreErrors()
        {
            // $$ opens the body but never closes it, and the only parameter is a bare type with no
            // name.
            var parser = new PostgreSQLFunctionParser(
                "CREATE FUNCTION fqq_half(integer) RETURNS integer LANGUAGE sql AS $$ SELECT $1 / 2;");
            parser.ParseFromScript();

            Assert.False(parser.result.IsValid);
            Assert.Contains("Function body is not closed with $$.", parser.result.ErrorMsgs);
            Assert.Contains("Invalid parameter format: 'integer'", parser.result.ErrorMsgs);
        }
    }
}
