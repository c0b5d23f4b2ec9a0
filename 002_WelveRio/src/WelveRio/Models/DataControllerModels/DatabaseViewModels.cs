/*
 * Request and response shapes for registering source databases. The create, update and delete
 * bodies carry connection details under DataAnnotations [Required] checks, and the list models
 * return databases and server instances.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using WelveRio.Helpers;

namespace WelveRio.Models.DataControllerModels
{
    public class DatabaseBindingModels 
    {

    }
    public class CreateDatabaseBindingModel
    {
        [Required]
        public string ServerInstance { get; set; }
        [Required]
        public string Database { get; set; }
        public string Schema { get; set; }
        public bool IsActive { get; set; }
        [Required]
        public string SQLServerUser { get; set; }
        [Required]
        public string SQLServerPassword { get; set; }
        /// <summary>
        /// Create takes the related server as a name, while update and delete take UsingDatabaseId
        /// as a number.
        /// </summary>
        public string UsingServerInstance { get; set; }
    }

    public class UpdateDatabaseBindingModel
    {
        /// <summary>
        /// Because int cannot be null, [Required] is met by any value here, 0 included; the same
        /// applies to DeleteDatabaseBindingModel.DatabaseId.
        /// </summary>
        [Required]
        public int DatabaseId { get; set; }
        [Required]
        public string ServerInstance { get; set; }
        [Required]
        public string Database { get; set; }
        public string Schema { get; set; }
        public bool IsActive { get; set; }
        [Required]
        public string SQLServerUser { get; set; }
        [Required]
        public string SQLServerPassword { get; set; }
        public int UsingDatabaseId { get; set; }
    }

    public class DeleteDatabaseBindingModel
    {
        [Required]
        public int DatabaseId { get; set; }
        [Required]
        public string ServerInstance { get; set; }
        [Required]
        public string Database { get; set; }
        /// <summary>
        /// Schema is required for delete but optional in the create and update models.
        /// </summary>
        [Required]
        public string Schema { get; set; }
        public bool IsActive { get; set; }
        [Required]
        public string SQLServerUser { get; set; }
        [Required]
        public string SQLServerPassword { get; set; }
        public int UsingDatabaseId { get; set; }
    }

    public class DatabaseViewModels
    {

    }
    public class GetDatabasesViewModel
    {
        public int TotalItems { get; set; }

        public int ItemPerPage { get; set; }

        public int CurrentPage { get; set; }
        public List<GetDatabaseViewModel> Data { get; set; }
    }
    public class GetDatabaseViewModel
    {
        public int DatabaseId { get; set; }
        public string ServerInstance { get; set; }
        public string Database { get; set; }
        public string Schema { get; set; }
        public bool IsActive { get; set; }
        public string SQLServerUser { get; set; }
        public string SQLServerPassword { get; set; }
        /// <summary>
        /// Computed on each read from the shared ConnectionSQLModel.DBSystem, not stored per row,
        /// so every database in a list reports the same server type at any moment.
        /// </summary>
        public string ServerType { get { return ConnectionSQLModel.DBSystem.ToString(); } }
    }
    public class CreateDatabaseViewModel
    {
        public int DatabaseId { get; set; }
    }
    public class GetServerInstancesViewModel
    {

        public List<GetServerInstanceViewModel> Data { get; set; }

    }
    public class GetServerInstanceViewModel
    {
        public string ServerInstance { get; set; }
    }
}
