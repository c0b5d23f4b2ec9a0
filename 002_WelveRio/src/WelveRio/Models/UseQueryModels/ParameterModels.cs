/*
 * Describes a command to run with its parameters. Each parameter value travels as a string, with
 * its type name given in DataType.
 */
using System.Collections.Generic;

namespace WelveRio.Models.DataControllerModels
{
    public class ParameterModels
    {
    }

    public class ParameterModel
    {
        /// <summary>
        /// Parameters starts empty so callers can add to it without a null check.
        /// </summary>
        public ParameterModel()
        {
            this.Parameters = new List<EQQParameter>();
        }
        public string CommandName { get; set; }
        public List<EQQParameter> Parameters { get; set; }
        public int DatabaseId { get; set; }
        public int Id { get; set; }
    }

    public class EQQParameter
    {
        public string ParameterName { get; set; }
        public string Value { get; set; }
        public string DataType { get; set; }
    }

    public class EQQParameters
    {
        public List<EQQParameter> Items { get; set; }
    }
}
