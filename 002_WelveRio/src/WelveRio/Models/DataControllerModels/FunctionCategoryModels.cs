using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    /// <summary>
    /// Used as Query Model Result for retrieving Function Category List
    /// </summary>
    public class GetFunctionCategoryListViewModel
    {
        /// <summary>
        /// FunctionCount and UsedByFunctions are separate fields; nothing here keeps the count
        /// equal to the list length.
        /// </summary>
        public int FunctionCategoryId { get; set; }
        public string FunctionCategory { get; set; }
        public int FunctionCount { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        public bool CanDelete { get; set; }
        /// <summary>
        /// Starts as an empty list, so a category used by no function carries an empty list rather
        /// than null unless something assigns null.
        /// </summary>
        public List<FunctionCategoryUsedFunctionViewModel> UsedByFunctions { get; set; } = new List<FunctionCategoryUsedFunctionViewModel>();
    }

    /// <summary>
    /// Minimal metadata for dependency warning.
    /// </summary>
    public class FunctionCategoryUsedFunctionViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Used as Query Model Result for retrieving Function Categories Data
    /// </summary>
    public class GetFunctionCategoriesViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetFunctionCategoryListViewModel> Data { get; set; }
    }

    /// <summary>
    /// Used as Query Model Result for retrieving Function Category Detail
    /// </summary>
    public class GetFunctionCategoryDetailViewModel
    {
        public int FunctionCategoryId { get; set; }
        public string FunctionCategory { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Starts empty, so a category with no functions yields an empty list.
        /// </summary>
        public List<FunctionCategoryFunctionViewModel> Functions { get; set; } = new List<FunctionCategoryFunctionViewModel>();
    }

    /// <summary>
    /// Function information for category detail view
    /// </summary>
    public class FunctionCategoryFunctionViewModel
    {
        public int FunctionId { get; set; }
        public string FunctionName { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
        public string DatabaseTypes { get; set; } // Comma-separated list: from ImportedDatabasesOfFunctions
    }

    /// <summary>
    /// Binding Model for creating a new Function Category
    /// </summary>
    public class CreateFunctionCategoryBindingModel
    {
        /// <summary>
        /// Both attributes apply. Required already rejects null, empty and whitespace-only names by
        /// default, and StringLength caps the name at 100 characters.
        /// </summary>
        [Required(ErrorMessage = "Function category name is required")]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "Function category name must be between 1 and 100 characters")]
        public string FunctionCategory { get; set; }
    }

    /// <summary>
    /// Binding Model for updating an existing Function Category
    /// </summary>
    public class UpdateFunctionCategoryBindingModel
    {
        [Required(ErrorMessage = "Function category ID is required")]
        public int FunctionCategoryId { get; set; }

        /// <summary>
        /// Same name rules as CreateFunctionCategoryBindingModel; keep the two in step so create
        /// and update accept the same names.
        /// </summary>
        [Required(ErrorMessage = "Function category name is required")]
        [StringLength(100, MinimumLength = 1, ErrorMessage = "Function category name must be between 1 and 100 characters")]
        public string FunctionCategory { get; set; }
    }

    /// <summary>
    /// Result view model for creating a Function Category
    /// </summary>
    public class CreateFunctionCategoryResultViewModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Nullable, so a result can carry no category id.
        /// </summary>
        public int? FunctionCategoryId { get; set; }
        public GetFunctionCategoryDetailViewModel CategoryDetail { get; set; }
    }

    /// <summary>
    /// Result view model for updating a Function Category
    /// </summary>
    public class UpdateFunctionCategoryResultViewModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public GetFunctionCategoryDetailViewModel CategoryDetail { get; set; }
    }

    /// <summary>
    /// Result view model for deleting a Function Category
    /// </summary>
    public class DeleteFunctionCategoryResultViewModel
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int DeletedCategoryId { get; set; }
    }

    /// <summary>
    /// Result view model for checking if a Function Category can be deleted
    /// </summary>
    public class CanDeleteCategoryResultViewModel
    {
        public bool CanDelete { get; set; }
        public string Reason { get; set; }
        public int FunctionCount { get; set; }
        /// <summary>
        /// Unlike GetFunctionCategoryListViewModel.UsedByFunctions, this holds plain strings rather
        /// than objects. It starts empty.
        /// </summary>
        public List<string> UsedByFunctions { get; set; } = new List<string>();
    }
}
