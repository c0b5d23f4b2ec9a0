/*
 * Defines the shapes for creating, updating and reading query type settings, for assigning a query
 * type to a database and removing that assignment, and for a paged list of query types. Each query
 * type is keyed by the int QuickQueryTypeKey. The read shape also lists its linked databases in
 * tQQDatabases.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class SettingQueryTypeBindingModels
    {

    }
    public class CreateSettingQueryTypeBindingModel
    {
        public string QuickQueryType { get; set; }
        public bool IsActive { get; set; }
    }

    public class UpdateSettingQueryTypeBindingModel
    {
        public int QuickQueryTypeKey { get; set; }
        public string QuickQueryType { get; set; }
        public bool IsActive { get; set; }
    }
    public class AssignQueryTypeBindingModel
    {
        /// <summary>
        /// Because int cannot be null, Required always passes here, and an omitted key arrives as
        /// 0; the same holds for DatabaseId and for the unassign model.
        /// </summary>
        [Required]
        public int QuickQueryTypeKey { get; set; }

        [Required]
        public int DatabaseId { get; set; }
    }
    public class UnAssignQueryTypeBindingModel
    {
        [Required]
        public int QuickQueryTypeKey { get; set; }

        [Required]
        public int DatabaseId { get; set; }
    }

    public class SettingQueryTypeViewModels
    {

    }
    public class GetSettingQueryTypeViewModel
    {
        public GetSettingQueryTypeViewModel()
        {
            // Starts empty, so a query type with no linked databases holds an empty list rather
            // than null.
            this.tQQDatabases = new List<GetDatabaseViewModel>();
        }
        public int QuickQueryTypeKey { get; set; }
        public string QuickQueryType { get; set; }
        public bool IsActive { get; set; }
        public bool IsDefault { get; set; }
        public List<GetDatabaseViewModel> tQQDatabases { get; set; }
    }

    public class GetSettingQueryTypesViewModel
    {
        public int TotalItems { get; set; }
        public int ItemPerPage { get; set; }
        public int CurrentPage { get; set; }
        public List<GetSettingQueryTypeViewModel> Data { get; set; }
    }
    public class CreateSettingQueryTypeViewModel
    {
        /// <summary>
        /// Carries only the key of the query type that was created.
        /// </summary>
        public int QuickQueryTypeKey { get; set; }
    }
}
