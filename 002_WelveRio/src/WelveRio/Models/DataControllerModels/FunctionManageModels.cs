/*
 * Data shapes for managing SQL functions and binding their arguments. GetFunctionModel describes
 * one function with its categories, parameter list, wrapper template and return type, and paged
 * wrappers carry lists of functions and categories. Argument binding comes in two parallel
 * families. The view side ties each argument to a view table id, column and alias. The query side
 * ties it to an exec id and sequence number. Import and detail models carry a function's raw
 * content, arguments and the views and queries that use it.
 */
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Collections.Generic;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    /// <summary>
    /// Declares no members. The other classes in this file carry the data.
    /// </summary>
    public class FunctionManageModels
    {

    }

    public class GetFunctionsModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetFunctionModel> Data { get; set; }
    }

    public class FunctionParameter
    {
        public string DataType { get; set; }
        public string ParameterType { get; set; }

        public string ParameterName { get; set; }

        public bool IsRequired { get; set; }
    }

    public class GetFunctionModel
    {
        public int FunctionId { get; set; }

        /// <summary>
        /// Categories and FunctionCategoryIds are two separate lists. Nothing here keeps them the
        /// same length or in matching order.
        /// </summary>
        public List<string> Categories {  get; set; }
        public List<int> FunctionCategoryIds { get; set; }

        public string FunctionName { get; set; }

        public string DatabaseTypes { get; set; }

        public List<FunctionParameter> ParameterTypes { get; set; }
        public string WrapperTemplate { get; set; }

        public bool IsScalar { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }
        public string ReturnType { get; set; }

        public string Scope { get; set; }





    }

    public class SQLViewFunctionArgNode
    {
        public string Name { get; set; }

        public string SyntaxTemplate { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new node accepts Add calls without a null check. The
        /// setter can still replace it with null.
        /// </summary>
        public List<ParameterViewInfoFunction> Args { get; set; } = new List<ParameterViewInfoFunction>();
    }

    public class ParameterViewInfoFunction
    {
        public int SQLViewTableId { get; set; }
        public int TableColumnID { get; set; }
        public string ColumnName { get; set; }
        public string TableAlias { get; set; }
        public string DataType { get; set; }

        public string ParameterName { get; set; }

        public string ParameterType { get; set; }

        public int ParameterOrder { get; set; }
        /// <summary>
        /// Typed object, so it holds a value of any type. Value types are boxed and must be cast
        /// back when read.
        /// </summary>
        public object ConstantValue { get; set; }

        public bool IsRequired { get; set; }
        public string ApplyFunctionTo { get; set; }//custom | column
    }


    public class GetFunctionCategoriesModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetFunctionCategoryModel> Data { get; set; }
    }

    public class GetFunctionCategoryModel
    {
        public int FunctionCategoryId { get; set; }
        public string FunctionCategory { get; set; }
    }

    /// <summary>
    /// Mirrors ParameterViewInfoFunction, but names the parameter ParamName, holds the type as the
    /// string IsDataType and has no ApplyFunctionTo. Copying between the two must map these by
    /// hand.
    /// </summary>
    public class FunctionParamViewBindingModel
    {
        public int SQLViewTableId { get; set; }
        public int TableColumnID { get; set; }
        public string ParamName { get; set; }
        public string ColumnName { get; set; }
        public string TableAlias { get; set; }

        public string IsDataType { get; set; }
        public int ParameterOrder { get; set; }
        public string ParameterType { get; set; }
        public object ConstantValue { get; set; }

        public bool IsRequired { get; set; }
    }


    public class SQLQueryFunctionArgNode
    {
        public string Name { get; set; }

        public string SyntaxTemplate { get; set; }
        /// <summary>
        /// Starts as an empty list for the same reason as the view-side node, so arguments can be
        /// added at once.
        /// </summary>
        public List<ParameterQueryInfoFunction> Args { get; set; } = new List<ParameterQueryInfoFunction>();
    }

    public class ParameterQueryInfoFunction
    {

        public int SQLExecId { get; set; }
        public int SeqNo { get; set; }
        public string ColumnName { get; set; }
        public string DataType { get; set; }

        public string ParameterName { get; set; }

        public string ParameterType { get; set; }

        public int ParameterOrder { get; set; }
        public object ConstantValue { get; set; }

        public bool IsRequired { get; set; }
    }

    /// <summary>
    /// Query-side twin of FunctionParamViewBindingModel. It keys each argument by SQLExecId and
    /// SeqNo instead of view table, column id and alias.
    /// </summary>
    public class FunctionParamQueryBindingModel
    {
        public int SQLExecId { get; set; }
        public int SeqNo { get; set; }
        public string ParamName { get; set; }
        public string ColumnName { get; set; }

        public string IsDataType { get; set; }
        public int ParameterOrder { get; set; }
        public string ParameterType { get; set; }
        public object ConstantValue { get; set; }
        public bool IsRequired { get; set; }
    }

    public class SQLViewFunctionArgBindingModel
    {
        /// <summary>
        /// Nullable, so a binding request can arrive with no function chosen. Readers must check
        /// HasValue before use.
        /// </summary>
        public int? FunctionId { get; set; }
        public List<FunctionParamViewBindingModel> FunctionParamInfos { get; set; }

    }

    public class SQLQueryFunctionArgBindingModel
    {
        public int? FunctionId { get; set; }
        public List<FunctionParamQueryBindingModel> FunctionParamInfos { get; set; }
    }

    public class FunctionReturnTypeResult
    {
        public string FunctionName { get; set; }
        public string ReturnType { get; set; }
    }

    public class ImportFunctionBindingModel
    {
        /// <summary>
        /// Raw bytes of the imported content, kept apart from the descriptive fields that follow.
        /// </summary>
        public byte[] Data { get; set; }
        public int FunctionId { get; set; }
        public int UsingDatabaseId { get; set; }
        public string FunctionDescr { get; set; }
        public bool IsGlobalFunction { get; set; }
        public string FunctionName { get; set; }
        public List<int> FunctionCategoryIds { get; set; }
        public string DatabaseTypes { get; set; }
        public bool IsActive { get; set; }
        public List<FunctionParamImportedBindingModel> FunctionParamInfos { get; set; }
    }

    public class ImportedFunctionInfoModel
    {
        public string FunctionName { get; set; }
        public string FunctionContent { get; set; }
        public string FunctionDescr { get; set; }
        public List<FunctionArgument> FunctionArguments { get; set; }
        /// <summary>
        /// HasWarning and WarningMessage are set independently. A reader should test the flag
        /// rather than the message.
        /// </summary>
        public bool HasWarning { get; set; }

        public string WarningMessage { get; set; }
    }

    public class GetImportedFunctionDetailModel
    {
        public int FunctionId { get; set; }
        public string FunctionName { get; set; }
        public List<GetFunctionCategoryModel> Categories { get; set; }
        public bool IsActive { get; set; }
        public string FunctionContent { get; set; }
        public string FunctionDescr { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public List<FunctionArgument> FunctionArguments { get; set; }
        public List<FunctionUsageModel> UsedInViews { get; set; }
        public List<FunctionUsageModel> UsedInQueries { get; set; }

        /// <summary>
        /// Together with SQLCatalog and SQLSchema, this tells where the function lives. Whether
        /// those two apply for a global function is up to the code that fills them.
        /// </summary>
        public bool IsGlobalFunction { get; set; }
        public string SQLCatalog { get; set; }
        public string SQLSchema { get; set; }
    }

    public class FunctionUsageModel
    {
        public int Id { get; set; } // View Id or Query Id
        public string Name { get; set; } // View Name or Query Name
        public string UsageType { get; set; } // "View", "Query", "Both", or "Global"
        public DateTime? CreatedDate { get; set; }
        public string CreatedBy { get; set; }
    }

    public class FunctionUsageResponseModel
    {
        public int FunctionId { get; set; }
        public string FunctionName { get; set; }
        public List<FunctionUsageModel> UsedInViews { get; set; }
        public List<FunctionUsageModel> UsedInQueries { get; set; }
        /// <summary>
        /// A stored number, not computed from UsedInViews and UsedInQueries. The code that fills
        /// this model must keep it in step with the two lists.
        /// </summary>
        public int TotalUsageCount { get; set; }
    }
}
