/*
 * Abstract base for the function category repository interface that declares every operation
 * listed here as abstract, so a concrete subclass must supply each query, create, update, delete
 * and check.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public abstract class ManageFunctionCategoryRepositoryBase : IManageFunctionCategoryRepository
    {
        public abstract Task<GetFunctionCategoriesViewModel> GetFunctionCategoriesAsync(QueryModel model, string userId);
        public abstract Task<GetFunctionCategoryDetailViewModel> GetFunctionCategoryAsync(int categoryId);
        public abstract Task<CreateFunctionCategoryResultViewModel> CreateFunctionCategoryAsync(CreateFunctionCategoryBindingModel model, string userId);
        public abstract Task<UpdateFunctionCategoryResultViewModel> UpdateFunctionCategoryAsync(UpdateFunctionCategoryBindingModel model, string userId);
        public abstract Task<DeleteFunctionCategoryResultViewModel> DeleteFunctionCategoryAsync(int categoryId, string userId);
        public abstract Task<CanDeleteCategoryResultViewModel> CanDeleteCategoryAsync(int categoryId);
        /// <summary>
        /// The optional excludeCategoryId defaults to null, so callers may omit it; C# binds
        /// default values by the static type, so calls made through this base get null even if an
        /// override declares another default.
        /// </summary>
        public abstract Task<bool> CategoryNameExistsAsync(string categoryName, int? excludeCategoryId = null);
    }
}
