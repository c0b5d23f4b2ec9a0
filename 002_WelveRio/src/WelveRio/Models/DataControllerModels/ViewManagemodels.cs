/*
 * Defines the requests for managing a view: updating a created view with its full definition,
 * changing its status, and adding, cloning, generating, importing or unioning views.
 * UpdateCreatedViewBindingModel is the fullest. Besides names, comments, type, status and audit
 * data, it carries the table, column and condition lists built from the other binding models in
 * this namespace. Add and union requests list their chosen views as SelectedViewsUnionAll entries,
 * each with its own columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelveRio.Models.DataControllerModels
{
    public class ViewManageBindingModels
    {

    }

    public class UpdateCreatedViewBindingModel
    {
        public UpdateCreatedViewBindingModel()
        {
            // Sets all six lists to empty, so code that reads them can loop over them without a
            // null check.
            this.DatabaseTablesList = new List<GetViewDatabaseTableListViewModel>();
            this.ViewControllingTableList = new List<ViewTableListBindingModel>();
            this.ViewDependentTableList = new List<ViewTableListBindingModel>();
            this.ViewSelectedTablesList = new List<GetViewSelectedTableListViewModel>();
            this.ViewSelectedColumnsList = new List<ViewColumnListBindingModel>();
            this.ViewConditionsList = new List<ViewConditionListBindingModel>();
            

        }
        public int DatabaseId { get; set; }
        public int SQLViewId { get; set; }
        /// <summary>
        /// MaxLength of 128 here and on ViewName, and of 1000 on SQLComment and SQLTip, makes model
        /// validation reject longer text. AddCreatedViewBindingModel puts no such limits on the
        /// same fields.
        /// </summary>
        [MaxLength(128)]
        public string SQLName { get; set; }
        [MaxLength(128)]
        public string ViewName { get; set; }

        [MaxLength(1000)]
        public string SQLComment { get; set; }
        [MaxLength(1000)]
        public string SQLTip { get; set; }
        public string ViewType { get; set; }
        /// <summary>
        /// StatusId and the Status text are both carried; nothing here keeps them consistent.
        /// </summary>
        public int StatusId { get; set; }
        public string Status { get; set; }
        public bool IsCreatedView { get; set; }
        public string ViewContent { get; set; }
        public string SQLCatalog { get; set; }
        public string CreatedBy { get; set; }
        public string ChangedBy { get; set; }
        public string SourceServerName { get; set; }
        public string SQLSchema { get; set; }
        public int AppId { get; set; }
        public int? FnId { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateLastChanged { get; set; }
        /// <summary>
        /// Holds the source database ids in one string, not a list.
        /// </summary>
        public string SourceDatabaseIDs { get; set; }
        public string DropStatement { get; set; }
        public string CreateSegment { get; set; }
        public List<GetViewDatabaseTableListViewModel> DatabaseTablesList { get; set; }


        public List<ViewTableListBindingModel> ViewControllingTableList { get; set; }

        public List<ViewTableListBindingModel> ViewDependentTableList { get; set; }

        public List<GetViewSelectedTableListViewModel> ViewSelectedTablesList { get; set; }
        public List<ViewColumnListBindingModel> ViewSelectedColumnsList { get; set; }

        public List<ViewConditionListBindingModel> ViewConditionsList { get; set; }
        /// <summary>
        /// On AddCreatedViewBindingModel this is spelled InCludeViews; the two names differ only in
        /// letter case.
        /// </summary>
        public bool IncludeViews { get; set; }
        public bool IsUnionAll { get; set; }
    }

    /// <summary>
    /// Names a view by its database id and view id, and gives the status id to move it to.
    /// </summary>
    public class UpdateViewStatusBindingModel
    {
        public int DatabaseId { get; set; }
        public int SQLViewId { get; set; }

        public int NewStatusId { get; set; }
    }

    public class AddCreatedViewBindingModel
    {
        /// <summary>
        /// Sets nothing up, so ViewsUnionAll stays null unless it is sent.
        /// </summary>
        public AddCreatedViewBindingModel() { }

        public int DatabaseId { get; set; }
        public int SQLViewId { get; set; }
        public string SQLName { get; set; }
        public string ViewName { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public string ViewType { get; set; }
        public int StatusId { get; set; }
        public bool IsCreatedView { get; set; }
        public bool InCludeViews { get; set; }
        public bool IsUnionAll { get; set; }
        /// <summary>
        /// Carried apart from IsUnionAll; nothing here ties the two together.
        /// </summary>
        public string UnionType { get; set; }
        public List<SelectedViewsUnionAll> ViewsUnionAll { get; set; }

    }

    /// <summary>
    /// Clone and generate requests each carry only a database id and a view id.
    /// </summary>
    public class CloneCreatedViewBindingModel
    {
        public int DatabaseId { get; set; }
        public int SQLViewId { get; set; }
    }
    public class GenerateCreatedViewBindingModel
    {
        public int DatabaseId { get; set; }
        public int SQLViewId { get; set; }
    }
    /// <summary>
    /// Import request: raw file bytes in Data, the view id, the database to use, and a description,
    /// tip and name for the view.
    /// </summary>
    public class ImportViewBindingModel
    {
        public Byte[] Data { get; set; }

        /// <summary>
        /// Spelled SqlViewId here, against SQLViewId on the other models.
        /// </summary>
        public int SqlViewId { get; set; }

        public int UsingDatabaseId { get; set; }

        public string ViewDescr { get; set; }
        public string ViewTip { get; set; }
        public string ViewName { get; set; }
    }
    /// <summary>
    /// One view chosen for a union, with its naming, type and status fields and its columns as
    /// GetQueryViewColumnViewModel entries.
    /// </summary>
    public class SelectedViewsUnionAll
    {
        public int SQLViewId { get; set; }
        public string SQLName { get; set; }
        public string ViewName { get; set; }
        public string SQLComment { get; set; }
        public string SQLTip { get; set; }
        public string ViewType { get; set; }
        public int StatusId { get; set; }
        public string Status { get; set; }
        public bool IsCreatedView { get; set; }
        public bool IsUnionAll { get; set; }
        public string SQLCatalog { get; set; }
        public List<GetQueryViewColumnViewModel> ViewColumnsList { get; set; }
    }

    /// <summary>
    /// Pairs a general view id with the list of views to union.
    /// </summary>
    public class UnionAllAnyViewBindingModel
    {
        public int ViewIdGeneral { get; set; }
        public List<SelectedViewsUnionAll> ViewsUnionAll { get; set; }
    }

}
