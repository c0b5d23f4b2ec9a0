/*
 * One query parameter as submitted, carrying its entered Value as a string. It matches the view
 * version except that it has Value and lacks the ParamType fields.
 */
namespace WelveRio.Models.DataControllerModels
{
    public class QueryParameterBindingModels
    {
    }

    public class GetQueryParameterBindingModel
    {
        public int ParamSeq { get; set; }
        public string ParamLabel { get; set; }
        public string RealParamName { get; set; }
        public string ParamTip { get; set; }
        public bool IsRequired { get; set; }
        public string ParamDataType { get; set; }
        public string Value { get; set; }
    }
}
