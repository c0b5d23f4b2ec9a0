/*
 * Outcome of MSSQLFunctionParser: it starts valid with an empty name and empty lists, and
 * FunctionSignature stays null until a header match sets it.
 */
using WelveRio.Models.DataControllerModels;
using System.Collections.Generic;

namespace WelveRio.Helpers
{
    public class MSSQLFunctionParserResult
    {
        public MSSQLFunctionParserResult() 
        {
            IsValid = true;
            ErrorMsgs = new List<string>();
            TechnicalImportedFunctionName = string.Empty;
            FunctionArguments = new List<FunctionArgument>();
        }
        /// <summary>
        /// Can be true while ErrorMsgs holds notices such as a missing parameter list.
        /// </summary>
        public bool IsValid { get; set; }
        public List<string> ErrorMsgs { get; set; }
        public string TechnicalImportedFunctionName { get; set; }
        public List<FunctionArgument> FunctionArguments { get; set; }
        public string FunctionSignature { get; set; } 
    }
}
