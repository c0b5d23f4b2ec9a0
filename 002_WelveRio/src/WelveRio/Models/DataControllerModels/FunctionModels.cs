/*
 * Data-transfer classes for SQL functions: editing an imported function, scanning a database for
 * existing functions, bulk import, creating categories and checking deletes. They hold no logic.
 * FunctionArgument is shared by the edit model, each scanned function and each bulk-import item,
 * so one argument shape travels from scan to import to edit. None of the list properties is
 * initialized, so each list is null until a caller assigns it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
	/// <summary>
	/// Carries one imported function for loading or saving: IsSuccess and FunctionStatus report the
	/// outcome alongside its content, categories, arguments and the views and queries that use it.
	/// </summary>
	public class UpdateImportedFunctionModel
	{
		public bool IsSuccess { get; set; }
		public string FunctionStatus { get; set; }
		public string FunctionContent { get; set; }
		public int FunctionId { get; set; }		
		public string FunctionName { get; set; }
		public List<GetFunctionCategoryModel> Categories { get; set; } 
		public bool IsActive { get; set; }
		public string FunctionDescr { get; set; }
		public string CreatedBy { get; set; }
		public string ModifiedBy { get; set; }
		/// <summary>
		/// Both dates are nullable, so a missing creation or modification time is null rather than
		/// DateTime.MinValue.
		/// </summary>
		public DateTime? DateCreated { get; set; }
		public DateTime? ModifiedDate { get; set; }
		public List<FunctionArgument> FunctionArguments { get; set; }
		public List<FunctionUsageModel> UsedInViews { get; set; }
		public List<FunctionUsageModel> UsedInQueries { get; set; }
	}

	public class FunctionArgument
	{
		public string ParameterName { get; set; }
		public string DataType { get; set; }
		public string PhysicalType { get; set; }
		public int ParameterOrder { get; set; }
		public string ParameterType { get; set; }
		public bool IsRequired { get; set; }
	}

	public class FunctionParamImportedBindingModel
	{
		public string ParamName { get; set; }

		/// <summary>
		/// Column / Global / Literal
		/// </summary>
		public string ParameterType { get; set; }

		public bool IsRequired { get; set; }
	}

	public class CreateImportedFunctionModel
	{
		public int FunctionId { get; set; }
	}

	public class CreateFunctionCategoryRequest
	{
		public string FunctionCategory { get; set; }
	}

	public class CreateFunctionCategoryResponse
	{
		public int FunctionCategoryId { get; set; }
		public string FunctionCategory { get; set; }
	}

	public class DeleteFunctionResponseModel
	{
		public bool IsSuccess { get; set; }
		public string Message { get; set; }
		public bool CanDelete { get; set; }
		public int UsageCount { get; set; }
	}

	/// <summary>
	/// One function found by a scan. IsSelected and IsGlobalScope start true, so each new entry is
	/// checked and global until the user clears either flag. SelectedDatabaseId stays null unless
	/// set.
	/// </summary>
	public class ScannedFunctionModel
	{
		public string FunctionName { get; set; }
		public string Schema { get; set; }
		public string Catalog { get; set; }
		public int ParameterCount { get; set; }
		public string ReturnType { get; set; }
		public string Definition { get; set; }
		public List<FunctionArgument> Parameters { get; set; }

		/// <summary>
		/// When importing a database-scoped function, Identifies which database the function is scanned from.
		/// </summary>
		public int? SelectedDatabaseId { get; set; }

		/// <summary>
		/// UI Flag: Tracks if this specific function is checked by the user.
		/// </summary>
		public bool IsSelected { get; set; } = true;

		/// <summary>
		/// To allow user to toggle when importing the function.
		/// </summary>
		public bool IsGlobalScope { get; set; } = true;
	}

	public class ScanExistingFunctionsResponseModel
	{
		public List<ScannedFunctionModel> DiscoveredFunctions { get; set; }
		/// <summary>
		/// TotalDiscovered and AlreadyImported are set apart from DiscoveredFunctions, so nothing
		/// here ties TotalDiscovered to the list's count.
		/// </summary>
		public int TotalDiscovered { get; set; }
		public int AlreadyImported { get; set; }
	}

	public class BulkImportFunctionsRequest
	{
		public List<BulkImportFunctionItem> Functions { get; set; }
	}

	public class BulkImportFunctionItem
	{
		public string FunctionName { get; set; }
		public string FunctionContent { get; set; }
		public string FunctionDescr { get; set; }
		/// <summary>
		/// Scope is given by IsGlobalFunction and, separately, by the nullable UsingDatabaseId.
		/// </summary>
		public bool IsGlobalFunction { get; set; }
		public int? UsingDatabaseId { get; set; }
		public List<FunctionArgument> FunctionArguments { get; set; }
	}

	public class BulkImportFunctionsResponseModel
	{
		public int SuccessCount { get; set; }
		public int FailedCount { get; set; }
		public List<string> FailedFunctions { get; set; }
		public List<string> ErrorMessages { get; set; }
	}
}
