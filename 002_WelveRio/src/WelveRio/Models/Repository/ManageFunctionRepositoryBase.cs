/*
 * Declares the function-management repository contract as an abstract base for storage-specific
 * implementations. It covers built-in functions and categories, importing, updating and deleting
 * imported functions, usage lookup, and scanning and bulk-importing existing functions.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Every member is abstract, so a concrete subclass must implement all twelve methods of
    /// IManageFunctionRepository.
    /// </summary>
    public abstract class ManageFunctionRepositoryBase : IManageFunctionRepository
    {
        public abstract GetFunctionsModel GetBuiltInFunctions(QueryModel model);
        public abstract GetFunctionCategoriesModel GetFunctionCategories(QueryModel model);
        public abstract ImportedFunctionInfoModel GetImportFunctionInfoFromUploadFile(ImportFunctionBindingModel model, string userId);
        /// <summary>
        /// A call made through this base type uses true for executeScript, whatever default an
        /// override declares.
        /// </summary>
        public abstract CreateImportedFunctionModel CreateImportedFunction(ImportFunctionBindingModel model, string userId, bool executeScript = true);
        public abstract GetImportedFunctionDetailModel GetDetailImportedFunction(int id, CommonEQQRequestModel model, string userId);
        public abstract UpdateImportedFunctionModel UpdateImportedFunction(ImportFunctionBindingModel model, string userId);
        public abstract CreateFunctionCategoryResponse AddFunctionCategory(CreateFunctionCategoryRequest model);
        public abstract bool UpdateFunctionStatus(ImportFunctionBindingModel model);
        public abstract FunctionUsageResponseModel GetFunctionUsage(int functionId);
        public abstract DeleteFunctionResponseModel DeleteImportedFunction(int functionId, string userId);

        public abstract ScanExistingFunctionsResponseModel ScanExistingFunctions(CommonEQQRequestModel model);
        public abstract BulkImportFunctionsResponseModel BulkImportExistingFunctions(BulkImportFunctionsRequest request, string userId);
    }
}
