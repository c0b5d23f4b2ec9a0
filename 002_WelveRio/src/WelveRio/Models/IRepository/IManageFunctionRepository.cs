/*
 * Synchronous contract over imported SQL functions. It covers built-in lists, import from an
 * uploaded file, detail, update, status, usage and deletion, and it can scan functions that
 * already exist and import them in bulk.
 */
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // Imported SQL functions (ManageFunctionRepositoryBase; PostgreSQL class only).
    public interface IManageFunctionRepository
    {
        GetFunctionsModel GetBuiltInFunctions(QueryModel model);
        GetFunctionCategoriesModel GetFunctionCategories(QueryModel model);
        /// <summary>
        /// Returns the function information read from the upload as its own model, separate from
        /// the creation call below.
        /// </summary>
        ImportedFunctionInfoModel GetImportFunctionInfoFromUploadFile(ImportFunctionBindingModel model, string userId);
        /// <summary>
        /// executeScript is the only optional argument and defaults to true.
        /// </summary>
        CreateImportedFunctionModel CreateImportedFunction(ImportFunctionBindingModel model, string userId, bool executeScript = true);
        GetImportedFunctionDetailModel GetDetailImportedFunction(int id, CommonEQQRequestModel model, string userId);
        UpdateImportedFunctionModel UpdateImportedFunction(ImportFunctionBindingModel model, string userId);
        CreateFunctionCategoryResponse AddFunctionCategory(CreateFunctionCategoryRequest model);
        /// <summary>
        /// Answers with a bare bool and carries no message.
        /// </summary>
        bool UpdateFunctionStatus(ImportFunctionBindingModel model);
        FunctionUsageResponseModel GetFunctionUsage(int functionId);
        DeleteFunctionResponseModel DeleteImportedFunction(int functionId, string userId);
        ScanExistingFunctionsResponseModel ScanExistingFunctions(CommonEQQRequestModel model);
        /// <summary>
        /// The bulk import takes its own request type, not the scan's response model.
        /// </summary>
        BulkImportFunctionsResponseModel BulkImportExistingFunctions(BulkImportFunctionsRequest request, string userId);
    }
}
