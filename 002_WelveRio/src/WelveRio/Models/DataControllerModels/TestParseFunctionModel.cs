/*
 * Carries a function definition to parse, as raw bytes with its database type, and the parse
 * result: validity, name, signature, arguments, an argument count and error messages.
 */
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    public class TestParseFunctionModel
    {
        public byte[] Data { get; set; }
        public string DatabaseType { get; set; }

    }

    public class TestParseFunctionResult
    {
        public bool IsValid { get; set; }
        public string FunctionName { get; set; }
        public string Signature { get; set; }
        /// <summary>
        /// Neither list is set here, so both stay null until assigned.
        /// </summary>
        public List<FunctionArgument> Parameters { get; set; }
        /// <summary>
        /// Stored apart from Parameters; nothing here keeps it equal to Parameters.Count.
        /// </summary>
        public int ParameterCount { get; set; }
        public List<string> ErrorMessages { get; set; }
        public string DatabaseType { get; set; }
    }
}
