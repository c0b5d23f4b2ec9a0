/*
 * Exposes two HTTP endpoints under api/v1/TestParser: a POST that decodes a byte payload as UTF-8
 * script text, hands it to the parser class picked by a database-kind string, and copies that
 * parser's result fields into a response object; and a GET that returns a fixed status object. The
 * POST checks its input in order: model state, non-empty data, non-empty database type, and
 * finally the switch, which rejects unknown kinds. Each parser is built from the script text, and
 * its result is read only after ParseFromScript has been called. Any exception thrown inside the
 * POST becomes a 500 response carrying the combined exception messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Description;
using WelveRio.Models.DataControllerModels;
using WelveRio.Helpers;

namespace WelveRio.Controllers
{
    /// <summary>
    /// Test controller for debugging parsing functions without authentication
    /// </summary>
    [AllowAnonymous]
    [RoutePrefix("api/v1/TestParser")]
    public class TestParserController : ApiController
    {
        /// <summary>
        /// Test parsing a function from database-specific script (MSSQL, MySQL, or PostgreSQL)
        /// </summary>
        /// <param name="model">Model containing DatabaseType and Data as byte[]</param>
        /// <returns>Parsing result with function details</returns>
        [Route("ParseFunction")]
        [HttpPost]
        [ResponseType(typeof(TestParseFunctionResult))]
        public IHttpActionResult ParseFunction(TestParseFunctionModel model)
        {
            try
            {
                if (!ModelState.IsValid)
                    return BadRequest(ModelState);

                // A zero-length array is rejected here along with null, so the UTF-8 decoding
                // below always receives at least one byte.
                if (model.Data == null || model.Data.Length == 0)
                    return BadRequest("Data is required");

                if (string.IsNullOrEmpty(model.DatabaseType))
                    return BadRequest("DatabaseType is required");

                // Convert byte[] to string using UTF8 encoding
                string scriptContent = Encoding.UTF8.GetString(model.Data);

                // These defaults are never returned as they stand, because every path that does
                // not assign them leaves through the default branch.
                bool isValid = false;
                string functionName = null;
                string signature = null;
                List<FunctionArgument> parameters = null;
                List<string> errorMessages = null;
                
                // Parse based on database type
                switch (model.DatabaseType.ToUpper())
                {
                    // Matching ignores case because the input is upper-cased first; for example
                    // "SqlServer" becomes "SQLSERVER" and lands here.
                    case "MSSQL":
                    case "SQLSERVER":
                        MSSQLFunctionParser mssqlParser = new MSSQLFunctionParser(scriptContent);
                        // The parser must run before its result is read; the five fields below are
                        // copied only after this call.
                        mssqlParser.ParseFromScript();
                        isValid = mssqlParser.result.IsValid;
                        functionName = mssqlParser.result.TechnicalImportedFunctionName;
                        signature = mssqlParser.result.FunctionSignature;
                        parameters = mssqlParser.result.FunctionArguments;
                        errorMessages = mssqlParser.result.ErrorMsgs;
                        break;

                    case "MYSQL":
                        MySQLFunctionParser mysqlParser = new MySQLFunctionParser(scriptContent);
                        mysqlParser.ParseFromScript();
                        isValid = mysqlParser.result.IsValid;
                        functionName = mysqlParser.result.TechnicalImportedFunctionName;
                        signature = mysqlParser.result.FunctionSignature;
                        parameters = mysqlParser.result.FunctionArguments;
                        errorMessages = mysqlParser.result.ErrorMsgs;
                        break;

                    // Both "PostgreSQL" and "postgres", in any casing, reach this branch.
                    case "POSTGRESQL":
                    case "POSTGRES":
                        PostgreSQLFunctionParser pgParser = new PostgreSQLFunctionParser(scriptContent);
                        pgParser.ParseFromScript();
                        isValid = pgParser.result.IsValid;
                        functionName = pgParser.result.TechnicalImportedFunctionName;
                        signature = pgParser.result.FunctionSignature;
                        parameters = pgParser.result.FunctionArguments;
                        errorMessages = pgParser.result.ErrorMsgs;
                        break;

                    // The message echoes the database type exactly as the caller sent it, not the
                    // upper-cased form.
                    default:
                        return BadRequest($"Invalid DatabaseType: '{model.DatabaseType}'. Must be MSSQL, MySQL, or PostgreSQL");
                }

                // Build result
                var result = new TestParseFunctionResult
                {
                    IsValid = isValid,
                    FunctionName = functionName,
                    Signature = signature,
                    Parameters = parameters,
                    ParameterCount = parameters?.Count ?? 0,
                    ErrorMessages = errorMessages,
                    DatabaseType = model.DatabaseType
                };

                // A parse that fails still returns 200; failure is reported through IsValid and
                // ErrorMessages, and ParameterCount falls back to 0 when the parser gives no
                // argument list.
                return Ok(result);
            }
            catch (Exception exc)
            {
                // The separator string is placed between the messages of nested inner exceptions,
                // so the whole chain reaches the caller in one text.
                string message = WelveRio.Helpers.Utility.GetAllMessages(exc, "\r\nInnerException:");
                return Content(HttpStatusCode.InternalServerError, new { Message = message });
            }
        }

        /// <summary>
        /// Health check endpoint
        /// </summary>
        [Route("Health")]
        [HttpGet]
        public IHttpActionResult Health()
        {
            // The reply is fixed and creates no parser, so it only confirms that the route
            // answers.
            return Ok(new { Status = "OK", Message = "Parser test endpoint is running" });
        }
    }
}
