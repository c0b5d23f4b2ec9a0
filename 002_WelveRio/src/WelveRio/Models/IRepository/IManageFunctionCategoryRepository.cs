/*
 * Async contract for listing, reading, creating, updating and deleting function categories, with a
 * separate check on whether one can be deleted.
 */
using System.Threading.Tasks;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // Function categories (ManageFunctionCategoryRepositoryBase and its MSSQL/MySQL/PostgreSQL classes).
    public interface IManageFunctionCategoryRepository
    {
        /// <summary>
        /// Listing takes a QueryModel and the user, while reading one needs only the id.
        /// </summary>
        Task<GetFunctionCategoriesViewModel> GetFunctionCategoriesAsync(QueryModel model, string userId);
        Task<GetFunctionCategoryDetailViewModel> GetFunctionCategoryAsync(int categoryId);
        Task<CreateFunctionCategoryResultViewModel> CreateFunctionCategoryAsync(CreateFunctionCategoryBindingModel model, string userId);
        Task<UpdateFunctionCategoryResultViewModel> UpdateFunctionCategoryAsync(UpdateFunctionCategoryBindingModel model, string userId);
        Task<DeleteFunctionCategoryResultViewModel> DeleteFunctionCategoryAsync(int categoryId, string userId);
        /// <summary>
        /// Answers whether a category can be deleted as a call of its own, so a caller can check
        /// before DeleteFunctionCategoryAsync.
        /// </summary>
        Task<CanDeleteCategoryResultViewModel> CanDeleteCategoryAsync(int categoryId);
    }
}
