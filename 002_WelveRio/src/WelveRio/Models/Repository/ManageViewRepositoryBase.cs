/*
 * Provides the shared base for the view-management repositories: an abstract class that implements
 * IManageViewRepository and leaves every view operation (listing, creating, importing, cloning,
 * testing, exporting and status changes) abstract for a database-specific subclass. It also keeps
 * a few engine-neutral helpers that hold no state and do not depend on each other. They shorten or
 * build view names, check a column list and a condition before a view is saved, and pull the
 * SELECT body out of a CREATE VIEW script. The two validators either return true or throw an
 * Exception whose message names the offending field.
 */
using System;
using System.Data.SqlTypes;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Spreadsheet;
using WelveRio.Helpers;
using DocumentFormat.OpenXml;
using System.Text.RegularExpressions;

namespace WelveRio.Models.Repository
{
    public abstract class ManageViewRepositoryBase : IManageViewRepository
    {
        #region Function Common
        /// <summary>
        /// Drops the last numberOfString + 1 characters, so one character beyond the count is also
        /// cut. For example, "Sales_DB" with numberOfString 2 gives Substring(0, 8 - 2 - 1) =
        /// "Sales", which also removes the underscore. A viewName shorter than numberOfString + 1
        /// makes the length negative, and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        public string TruncateViewName(string viewName, int numberOfString)
        {
            return viewName.Substring(0, viewName.Length - numberOfString - 1);
        }

        /// <summary>
        /// Builds vQQ_ + view name + _ + database name with spaces turned into underscores, so
        /// "Sales Report" on "Main DB" becomes "vQQ_Sales_Report_Main_DB". Only spaces are
        /// replaced; every other character passes through unchanged.
        /// </summary>
        public string GetTechnicalName(string viewName, string databaseName)
        {
            return "vQQ_" + viewName.Replace(' ', '_') + "_" + databaseName.Replace(' ', '_');
        }

        /// <summary>
        /// Compares every ordered pair of distinct rows, lower-casing names and treating null as
        /// empty, so matching ignores case. A pair only clashes when both rows have DisplayOnOutput
        /// set. It never returns false: a clash throws, and so does a list with no displayed row,
        /// including an empty list.
        /// </summary>
        public bool ValidateColumnList(List<ViewColumnListBindingModel> model)
        {//validate Duplicate output column
         //duplicate column mean
         //case 1: ColumName + NewColName duplicate
         //case 2: ColumName same NewColName such as: ColumName= ''; NewColName '' and NewColName = ColumName
         //case 3: NewColName same ColumName such as: ColumName= '' NewColName ''

            bool isHavingOutputColumn = true;
            // j and i are list positions, used so that a row is never compared with itself.
            // isHavingOutputColumn stays true until the first displayed row clears it.
            int j = 0;
            foreach (var itemJ in model)
            {
                if (itemJ.DisplayOnOutput)
                    isHavingOutputColumn = false;
                int i = 0;
                string colName_j_tmp = string.IsNullOrEmpty(itemJ.ColumnName) ? "" : itemJ.ColumnName.ToLower();
                string newColName_j_tmp = string.IsNullOrEmpty(itemJ.NewColumnName) ? "" : itemJ.NewColumnName.ToLower();
                foreach (var itemI in model)
                {
                    if (j != i)
                    {
                        string colName_i_tmp = string.IsNullOrEmpty(itemI.ColumnName) ? "" : itemI.ColumnName.ToLower();
                        string newColName_i_tmp = string.IsNullOrEmpty(itemI.NewColumnName) ? "" : itemI.NewColumnName.ToLower();

                        if (colName_j_tmp.Equals(colName_i_tmp))
                        {
                            if (newColName_j_tmp.Equals(newColName_i_tmp))
                            {
                                if (itemJ.DisplayOnOutput && itemI.DisplayOnOutput)
                                {
                                    throw new Exception($"View output field {(string.IsNullOrEmpty(itemI.ColumnName) ? itemI.NewColumnName : itemI.ColumnName)} is specified more than once. See Excel column: {itemI.ExcelColumn}");
                                }

                            }
                        }

                        // Catches a rename that lands on another row's unrenamed source name. Row
                        // A has Column "Id" and no new name, row B has Column "Code" and
                        // NewColumnName "ID", and both are displayed. When j is B and i is A, "id"
                        // equals "id", so this throws, naming Id and A's Excel column.
                        if (newColName_j_tmp.Equals(colName_i_tmp))
                        {
                            if (string.IsNullOrEmpty(newColName_i_tmp) && itemJ.DisplayOnOutput && itemI.DisplayOnOutput)
                            {
                                throw new Exception($"View output field {itemI.ColumnName} is specified more than once. See Excel column: {itemI.ExcelColumn}");
                            }
                        }


                        // Only reached when row j has a new name; it catches two rows sharing a
                        // new name, or the rename-onto-source case again. The message quotes j's
                        // new name with i's Excel column.
                        if (!string.IsNullOrEmpty(newColName_j_tmp))
                        {
                            if (newColName_j_tmp.Equals(newColName_i_tmp) || (newColName_j_tmp.Equals(colName_i_tmp) && string.IsNullOrEmpty(newColName_i_tmp)))
                            {
                                if (itemJ.DisplayOnOutput && itemI.DisplayOnOutput)
                                {
                                    throw new Exception($"View output field {itemJ.NewColumnName} is specified more than once. See Excel column: {itemI.ExcelColumn}");
                                }
                            }

                        }
                    }
                    i++;
                }
                j++;
            }

            // Checked after the pair loop, so a duplicate is reported ahead of a missing displayed
            // column.
            if (isHavingOutputColumn)
                throw new Exception("There is no column has display on output checked in column list. Please edit your view and try again.");

            return true;
        }
        /// <summary>
        /// Accepts the condition only when FromValue is non-empty. The message names the column, or
        /// CustomCondition when no column is set.
        /// </summary>
        public bool ValidateConditionList(ViewConditionListBindingModel model)
        {

            var conditionName = string.IsNullOrEmpty(model.ColumnName) ? model.CustomCondition : model.ColumnName;

            if (string.IsNullOrEmpty(model.FromValue))
            {
                throw new Exception($"You must supply value for the selection {conditionName}. Your work cannot be saved or processed without it.");
            }

            return true;
        }

        /// <summary>
        /// The case-insensitive pattern starts the capture after the earliest AS following CREATE
        /// VIEW that lets the rest match. The capture must contain SELECT and ends lazily before
        /// the first ;, the first -- comment, or the end of the text. For example, "CREATE VIEW v
        /// AS\r\nSELECT a FROM t;" yields "SELECT a FROM t" after Trim. Text that does not match
        /// returns an empty string.
        /// </summary>
        public string ExtractSelectQuery(string sql)
        {
            string pattern = @"(?i)CREATE\s+VIEW[\s\S]+?\s+AS\s+([\s\S]+?SELECT[\s\S]+?)(?=\s*;|\s*--|\s*$)";
            Match match = Regex.Match(sql, pattern);
            if (match.Success)
            {
                return match.Groups[1].Value.Trim();
            }

            return string.Empty;
        }

        #endregion Function Common

        #region Abstract Method

        /// <summary>
        /// Each operation receives the caller's userId. A concrete engine class such as
        /// ManageViewRepositoryMSSQL must supply all of them.
        /// </summary>
        public abstract BooleanViewModel ActivateView(UpdateViewStatusBindingModel model, string userId);

        public abstract CloneCreatedViewViewModel CloneView(CloneCreatedViewBindingModel model, string userId);

        public abstract AddCreatedViewViewModel CreateBasicInformation(AddCreatedViewBindingModel model, string userId);

        public abstract CreateImportedViewViewModel CreateImportedView(ImportViewBindingModel model, string userId);
        public abstract DefineClauseDataTypeColumnViewModel CheckDefineClauseDataType(DefineClauseDataTypeColumnsBindingModel model, string userId);
        public abstract Task<ExportTestViewResultViewModel> ExportTestViewResult(ExportTestViewResultBindingModel model, string userId, CancellationToken cancellationToken);

        public abstract GenerateCreatedViewViewModel GenerateView(GenerateCreatedViewBindingModel model, string userId);
        public abstract GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClause(GetColumnForTableDefineOnClauseBindingModel model, string userId);

        public abstract GetCreatedViewDetailViewModel GetDetailCreatedView(int id, CommonEQQRequestModel model, string userId);

        public abstract GetImportedViewDetailViewModel GetDetailImportedView(int id, CommonEQQRequestModel model, string userId);
        public abstract ImportedViewInfoViewModel GetImportViewInfoFromUploadFile(ImportViewBindingModel model, string userId);

        public abstract GetViewsManageViewModel GetManageViews(QueryModel model, string userId);

        public abstract GetOnClauseRelationshipsViewModel GetOnClausesForTable(GetOnClauseBindingModel model, string userId);

        public abstract GetViewsToUseViewModel GetViewsToUse(CommonEQQRequestModel model, int sqlExecId, string userId);

        public abstract BooleanViewModel InactivateView(UpdateViewStatusBindingModel model, string userId);

        public abstract BooleanViewModel SaveAllView(UpdateViewStatusBindingModel model, string userId);

        public abstract Task<ViewResultViewModel> TestView(TestViewBindingModel model, string userId, CancellationToken cancellationToken);

        public abstract UpdateBasicInformationViewModel UpdateBasicInformation(UpdateCreatedViewBindingModel model, string userId);

        public abstract UpdateViewColumnsListViewModel UpdateColumnList(UpdateCreatedViewBindingModel model, string userId);

        public abstract UpdateViewConditionsListViewModel UpdateConditionList(UpdateCreatedViewBindingModel model, string userId);

        public abstract UpdateImportedViewViewModel UpdateImportedView(ImportViewBindingModel model, string userId);

        public abstract UpdateViewTablesListViewModel UpdateTableList(UpdateCreatedViewBindingModel model, string userId);

        public abstract BooleanViewModel UpdateViewStatus(UpdateViewStatusBindingModel model, string userId);

        public abstract BooleanViewModel VoidView(UpdateViewStatusBindingModel model, string userId);

        #endregion
    }
}
