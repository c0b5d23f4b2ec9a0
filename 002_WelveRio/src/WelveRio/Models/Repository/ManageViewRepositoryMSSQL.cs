/*
 * Repository methods for managing SQL Server query views, with a permission check in front of each
 * operation. Each public override first asks _utilityWrapper.VerifyUserRole whether the user holds
 * a role at a required permission level. On success it hands the same arguments to a matching
 * method with the MSSQL suffix, declared in another part of this partial class. On failure it
 * throws a plain Exception whose message names the role's description and the level. TestView and
 * ExportTestViewResult have no check of their own; both go through the private GetTestViewResult.
 * ExportTestViewResult then turns the returned rows into a base64-encoded CSV, XLSX or JSON file.
 */
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public partial class ManageViewRepositoryMSSQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Factory for the Entity Framework context; Create() is called inside a using block so
        /// each context is disposed after one short read.
        /// </summary>
        private readonly ISQLServerEQQDbContext _sQLServerEQQDbContext;
        /// <summary>
        /// Every role check in this part of the class goes through this wrapper, so its
        /// VerifyUserRole result alone decides whether an operation runs.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;
        private readonly IQueryExecutor _executor;
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;

        /// <summary>
        /// Stores the injected dependencies as given, with no null checks. A null utility wrapper
        /// would only surface as a NullReferenceException on the first role check.
        /// </summary>
        public ManageViewRepositoryMSSQL(ISQLServerEQQDbContext sQLServerEQQDbContext, IUtilityWrapper utilityWrapper, IQueryExecutor executor, ILicenseHelperWrapper licenseHelperWrapper)
        {
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
            _utilityWrapper = utilityWrapper;
            _executor = executor;
            _licenseHelperWrapper = licenseHelperWrapper;
        }

        /// <summary>
        /// Lists views. Only the View permission level of the ManageView role is needed, the same
        /// as the two detail lookups below, because these methods only read.
        /// </summary>
        public override GetViewsManageViewModel GetManageViews(QueryModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.View;
                // VerifyUserRole gets the user id, the role and the minimum level. A false result
                // stops the call before any repository work is done.
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    // With ManageView and View the text reads "Requires role level '<role
                    // description> - View' for this action.". The role part comes from the enum's
                    // description attribute, while the level part is the plain enum name from
                    // ToString().
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetManageViewsMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the detail of a view built in the designer for the given id, behind the same
        /// read-only ManageView/View check.
        /// </summary>
        public override GetCreatedViewDetailViewModel GetDetailCreatedView(int id, CommonEQQRequestModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.View;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetDetailCreatedViewMSSQL(id, model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the detail of a view that was imported rather than built, keyed by id, behind
        /// the read-only ManageView/View check.
        /// </summary>
        public override GetImportedViewDetailViewModel GetDetailImportedView(int id, CommonEQQRequestModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.View;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetDetailImportedViewMSSQL(id, model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up ON-clause relationships for a table while a view is being designed. Unlike the
        /// listing methods, this asks for the Use level, as do the editing operations below.
        /// </summary>
        public override GetOnClauseRelationshipsViewModel GetOnClausesForTable(GetOnClauseBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetOnClausesForTableMSSQL(model, userId);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches a table's columns for defining a join clause. It needs the ManageView role at
        /// Use level.
        /// </summary>
        public override GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClause(GetColumnForTableDefineOnClauseBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetColumnsForTableDefineClauseMSSQL(model, userId);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// First step of building a created view: saves its basic information. It needs the Use
        /// level.
        /// </summary>
        public override AddCreatedViewViewModel CreateBasicInformation(AddCreatedViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return CreateBasicInformationMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Updates the basic information of an existing created view. It shares its binding model
        /// type with UpdateTableList, UpdateColumnList and UpdateConditionList.
        /// </summary>
        public override UpdateBasicInformationViewModel UpdateBasicInformation(UpdateCreatedViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return UpdateBasicInformationMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the list of tables in a created view. It is gated at ManageView/Use, like the
        /// other edit steps.
        /// </summary>
        public override UpdateViewTablesListViewModel UpdateTableList(UpdateCreatedViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return UpdateTableListMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the column list of a created view. The role check here is identical to the one
        /// for the table and condition lists.
        /// </summary>
        public override UpdateViewColumnsListViewModel UpdateColumnList(UpdateCreatedViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return UpdateColumnListMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the condition list of a created view. It is gated at ManageView/Use.
        /// </summary>
        public override UpdateViewConditionsListViewModel UpdateConditionList(UpdateCreatedViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return UpdateConditionListMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves the whole view in one call. It takes an UpdateViewStatusBindingModel, the same
        /// model type as the activate, inactivate, void and status methods.
        /// </summary>
        public override BooleanViewModel SaveAllView(UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return SaveAllViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Marks a view as active. The role check is the same Use-level check used for all status
        /// changes here.
        /// </summary>
        public override BooleanViewModel ActivateView(UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return ActivateViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Marks a view as inactive. It requires ManageView at Use level.
        /// </summary>
        public override BooleanViewModel InactivateView(UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return InactivateViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Voids a view. It is gated at ManageView/Use like the other status transitions.
        /// </summary>
        public override BooleanViewModel VoidView(UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return VoidViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies an existing created view. It requires ManageView/Use, so a user with only View
        /// rights can list views but not clone them.
        /// </summary>
        public override CloneCreatedViewViewModel CloneView(CloneCreatedViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return CloneViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Shared path for running a view on trial. Both TestView and ExportTestViewResult reach
        /// the database only through here, so the ManageView/Use check applies to both.
        /// formatDateTime defaults to null and is passed on unchanged.
        /// </summary>
        private async Task<ViewResultViewModel> GetTestViewResult(TestViewBindingModel model, string userId, CancellationToken cancellationToken, string formatDateTime = null)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                // Awaits the MSSQL query with the caller's cancellation token, so cancelling the
                // request can stop the trial run.
                ViewResultViewModel rs = await GetTestViewResultMSSQL(model, userId, cancellationToken, formatDateTime);

                return rs;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the view and returns rows for display. It passes a fixed date-time format, which
        /// GetTestViewResult forwards to the MSSQL method.
        /// </summary>
        public override async Task<ViewResultViewModel> TestView(TestViewBindingModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                // Month first with a 24-hour clock, so a value of 5 Mar 2021 at 2:07:09 PM renders
                // as 03/05/2021 14:07:09.
                string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";
                ViewResultViewModel rs = await GetTestViewResult(model, userId, cancellationToken, dateTimeFormat);

                return rs;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override async Task<ExportTestViewResultViewModel> ExportTestViewResult(ExportTestViewResultBindingModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                // Only the fields that test execution needs are copied from the export model;
                // FileType stays behind to choose the output format below.
                TestViewBindingModel getTestViewResultModel = new TestViewBindingModel
                {
                    CommandName = model.CommandName,
                    DatabaseId = model.DatabaseId,
                    EQQParameters = model.EQQParameters,
                    Id = model.Id
                };
                // No format argument is given here, so formatDateTime is null for the query. Each
                // export branch applies its own date format when converting the rows.
                ViewResultViewModel testViewData = await GetTestViewResult(getTestViewResultModel, userId, cancellationToken);


                // Plain string equality with the enum member name, so it is case-sensitive: "CSV"
                // matches and "csv" falls through to the NotImplementedException at the end.
                if (model.FileType == ExportType.CSV.ToString())
                {
                    string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";
                    // Converts the row list to CSV text using the 24-hour month-first format.
                    string csvString = ReportHelper.ConvertListDataToCSV(testViewData.Data, dateTimeFormat);

                    // A null or empty CSV string is treated as "no data" and raised as an error
                    // instead of returning an empty file.
                    if (String.IsNullOrEmpty(csvString))
                    {
                        throw new Exception("View result is empty!");
                    }

                    ExportTestViewResultViewModel rs = new ExportTestViewResultViewModel();
                    // The text is encoded as UTF-8 and then base64, so the file travels as a plain
                    // string property of the view model.
                    rs.FileData = Convert.ToBase64String(Encoding.UTF8.GetBytes(csvString));
                    rs.FileType = "text/csv";
                    // The file name is the view's name plus the extension.
                    rs.FileName = testViewData.ViewName + ".csv";

                    return rs;
                }
                else if (model.FileType == ExportType.XLSX.ToString())
                {
                    // The per-sheet row limit starts from the constant and is replaced by the
                    // database setting when that setting is non-null.
                    int limitRowExcelPerSheet = Constants.MaxRowExcelPerSheet;
                    ExcelExportInfo excelExportInfo = new ExcelExportInfo();
                    excelExportInfo.WorksheetToPopulate = testViewData.ViewName;
                    // Reads the setting from the first tQQControls row. The row must exist:
                    // FirstOrDefault returns null on an empty table, and reading
                    // LimitRowExcelPerSheet from null throws.
                    using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
                    {
                        tQQControl qqControl = context.tQQControls.FirstOrDefault();
                        if (qqControl.LimitRowExcelPerSheet != null)
                            limitRowExcelPerSheet = qqControl.LimitRowExcelPerSheet.Value;
                    }
                    
                    // This is an Excel number format, not a .NET one. Excel reads the first "mm"
                    // as month and the "mm" after "hh" as minutes, and "hh" with no AM/PM shows a
                    // 24-hour clock.
                    string dateTimeFormatExcel = "mm/dd/yyyy hh:mm:ss";
                    // Builds an EPPlus ExcelPackage whose worksheet takes the view's name. Rows
                    // are split across sheets by limitRowExcelPerSheet, and the cancellation token
                    // is passed in.
                    OfficeOpenXml.ExcelPackage pkg = ReportHelper.ConvertListDataToXLSXEPPlus(testViewData.Data, excelExportInfo, limitRowExcelPerSheet, cancellationToken, dateTimeFormatExcel);

                    ExportTestViewResultViewModel rs = new ExportTestViewResultViewModel();
                    // GetAsByteArray serializes the workbook. The package is disposed only after
                    // its bytes are base64-encoded.
                    rs.FileData = Convert.ToBase64String(pkg.GetAsByteArray());
                    pkg.Dispose();
                    // Standard MIME type for .xlsx workbooks, with a charset suffix appended.
                    rs.FileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;charset=utf-8";
                    rs.FileName = testViewData.ViewName + ".xlsx";

                    return rs;
                }
                else if (model.FileType == ExportType.JSON.ToString())
                {
                    string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";
                    // Unlike CSV, the JSON conversion also receives TotalItems and the
                    // cancellation token along with the rows and the date format.
                    string jsonString = ReportHelper.ConvertListDataToJSON(testViewData.Data, testViewData.TotalItems, cancellationToken, dateTimeFormat);

                    // As with CSV, a null or empty JSON string is raised as an empty-result error.
                    if (String.IsNullOrEmpty(jsonString))
                    {
                        throw new Exception("View result is empty!");
                    }

                    ExportTestViewResultViewModel rs = new ExportTestViewResultViewModel();
                    // UTF-8 then base64, the same encoding as the CSV branch, but labelled as
                    // application/json.
                    rs.FileData = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
                    rs.FileType = "application/json";
                    rs.FileName = testViewData.ViewName + ".json";

                    return rs;
                }
                else
                {
                    // Any FileType other than the CSV, XLSX and JSON names ends here.
                    throw new NotImplementedException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Generates the view from its saved definition. It requires ManageView at Use level.
        /// </summary>
        public override GenerateCreatedViewViewModel GenerateView(GenerateCreatedViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GenerateViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets a view's status through the general status model. It is gated at ManageView/Use.
        /// </summary>
        public override BooleanViewModel UpdateViewStatus(UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return UpdateViewStatusMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks the data types of the columns chosen for a join clause. It needs the Use level
        /// like the other designer steps.
        /// </summary>
        public override DefineClauseDataTypeColumnViewModel CheckDefineClauseDataType(DefineClauseDataTypeColumnsBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return CheckDefineClauseDataTypeMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a view from an import. It takes the same ImportViewBindingModel as
        /// UpdateImportedView and GetImportViewInfoFromUploadFile.
        /// </summary>
        public override CreateImportedViewViewModel CreateImportedView(ImportViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return CreateImportedViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Updates an imported view from the import model. It requires ManageView/Use.
        /// </summary>
        public override UpdateImportedViewViewModel UpdateImportedView(ImportViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return UpdateImportedViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads view information out of an uploaded file before creating or updating an imported
        /// view. It is gated at ManageView/Use.
        /// </summary>
        public override ImportedViewInfoViewModel GetImportViewInfoFromUploadFile(ImportViewBindingModel model, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageView;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetImportViewInfoFromUploadFileMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The only method here checked against ManageQQ instead of ManageView, at View level.
        /// Users who manage queries can list the views they may use without holding ManageView.
        /// sqlExecId is passed straight through.
        /// </summary>
        public override GetViewsToUseViewModel GetViewsToUse(CommonEQQRequestModel model, int sqlExecId, string userId)
        {
            try
            {
                EQQRole targetRole = EQQRole.ManageQQ;
                EQQPermissionLevel targetPermissionLevel = EQQPermissionLevel.View;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = String.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                return GetViewsToUseMSSQL(model, sqlExecId, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
