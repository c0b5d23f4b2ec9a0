/*
 * Permission-checking layer for managing views on the MySQL store: each public method, directly or
 * through GetTestViewResult, calls VerifyUserRole for the ManageView role (ManageQQ in
 * GetViewsToUse) before handing the same arguments to its MySQL-suffixed counterpart in this
 * partial class. A failed check throws a plain Exception and the counterpart is not called.
 * Read-only listing and detail calls ask for View level, and the calls that change, test or
 * generate views ask for Use level. ExportTestViewResult adds one more step: it reruns the test
 * query and encodes the rows as a Base64 CSV, XLSX or JSON file.
 */
using System.Data.Entity;
using System.Linq;
using WelveRio.Models.IRepository;
using WelveRio.Models.ModelContexts.MySQLContext;

namespace WelveRio.Models.Repository
{
    using System;
    using WelveRio.Helpers;

    public partial class ManageViewRepositoryMySQL : ManageViewRepositoryBase
    {
        /// <summary>
        /// Context factory; each Create() call yields a context the caller must dispose, as the
        /// using block in ExportTestViewResult does.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;
        /// <summary>
        /// Source of the role check every public method runs before any data access; its boolean
        /// result alone decides whether the call continues.
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;
        private readonly IRepositoryHelpers.IQueryExecutor _executor;
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;

        /// <summary>
        /// Stores the four injected dependencies as given, with no null checks, so a null argument
        /// only surfaces when a method first uses that dependency.
        /// </summary>
        public ManageViewRepositoryMySQL(IMySQLEQQDbContext mySQLEQQDbContext, IUtilityWrapper utilityWrapper, IRepositoryHelpers.IQueryExecutor executor, ILicenseHelperWrapper licenseHelperWrapper)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
            _executor = executor;
            _licenseHelperWrapper = licenseHelperWrapper;
        }

        /// <summary>
        /// Lists views after a ManageView check at View level, the lower bar shared with the two
        /// detail readers; the query model and userId reach GetManageViewsMySQL unchanged.
        /// </summary>
        public override DataControllerModels.GetViewsManageViewModel GetManageViews(DataControllerModels.QueryModel model, string userId)
        {
            try
            {
                // The role and level are locals rather than literals so the same values feed both
                // the check and the error message, keeping the two in step.
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.View;
                // VerifyUserRole returns a bool rather than throwing, so the denial branch below
                // is the only thing that stops an unauthorised caller.
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    // GetEnumDescription gives the role's display text and ToString gives the
                    // level's enum name, so the message reads "Requires role level '<role
                    // description> - View' for this action.".
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                // Reached only when the check passed; the MySQL method's result is returned as is,
                // with no mapping here.
                return GetManageViewsMySQL(model, userId);
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so the denial Exception and
                // any failure from the MySQL call reach the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Loads one created view by id after a View-level check; id, model and userId go to
        /// GetDetailCreatedViewMySQL untouched, so any range or existence rule for id lives there.
        /// </summary>
        public override DataControllerModels.GetCreatedViewDetailViewModel GetDetailCreatedView(int id, DataControllerModels.CommonEQQRequestModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.View;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return GetDetailCreatedViewMySQL(id, model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same View-level gate as the created-view detail, but it returns the imported-view model
        /// from GetDetailImportedViewMySQL.
        /// </summary>
        public override DataControllerModels.GetImportedViewDetailViewModel GetDetailImportedView(int id, DataControllerModels.CommonEQQRequestModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.View;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return GetDetailImportedViewMySQL(id, model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetching ON-clause relationships for a table needs Use rather than View level, so a user
        /// with only View level for ManageView is refused here even though they can list views.
        /// </summary>
        public override DataControllerModels.GetOnClauseRelationshipsViewModel GetOnClausesForTable(DataControllerModels.GetOnClauseBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return GetOnClausesForTableMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Column lookup for defining an ON clause; same Use-level gate as GetOnClausesForTable,
        /// then the binding model passes straight through.
        /// </summary>
        public override DataControllerModels.GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClause(DataControllerModels.GetColumnForTableDefineOnClauseBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return GetColumnsForTableDefineClauseMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// First step of building a created view: after the Use-level check, the binding model goes
        /// to CreateBasicInformationMySQL, which produces the returned AddCreatedViewViewModel.
        /// </summary>
        public override DataControllerModels.AddCreatedViewViewModel CreateBasicInformation(DataControllerModels.AddCreatedViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return CreateBasicInformationMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Updates the basic information of a created view and shares the
        /// UpdateCreatedViewBindingModel type with the table, column and condition updates that
        /// follow.
        /// </summary>
        public override DataControllerModels.UpdateBasicInformationViewModel UpdateBasicInformation(DataControllerModels.UpdateCreatedViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return UpdateBasicInformationMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the table list of a created view with the same binding model type; it has the
        /// same gate as the other update methods.
        /// </summary>
        public override DataControllerModels.UpdateViewTablesListViewModel UpdateTableList(DataControllerModels.UpdateCreatedViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return UpdateTableListMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Column-list update; the checks and the pass-through match UpdateTableList, and only the
        /// delegated MySQL method differs.
        /// </summary>
        public override DataControllerModels.UpdateViewColumnsListViewModel UpdateColumnList(DataControllerModels.UpdateCreatedViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return UpdateColumnListMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Condition-list update; the last of the four updates that take
        /// UpdateCreatedViewBindingModel.
        /// </summary>
        public override DataControllerModels.UpdateViewConditionsListViewModel UpdateConditionList(DataControllerModels.UpdateCreatedViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return UpdateConditionListMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Saves the whole view through SaveAllViewMySQL and reports the outcome in a
        /// BooleanViewModel; it shares UpdateViewStatusBindingModel with the status-changing
        /// methods below.
        /// </summary>
        public override DataControllerModels.BooleanViewModel SaveAllView(DataControllerModels.UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return SaveAllViewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Activation shares the status binding model and BooleanViewModel result with SaveAllView,
        /// InactivateView, VoidView and UpdateViewStatus.
        /// </summary>
        public override DataControllerModels.BooleanViewModel ActivateView(DataControllerModels.UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return ActivateViewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inactivation uses the same gate as ActivateView; a denied user gets an Exception, not a
        /// false BooleanViewModel.
        /// </summary>
        public override DataControllerModels.BooleanViewModel InactivateView(DataControllerModels.UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return InactivateViewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Voiding follows the same pattern; a role denial throws before VoidViewMySQL runs, so
        /// nothing is changed.
        /// </summary>
        public override DataControllerModels.BooleanViewModel VoidView(DataControllerModels.UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return VoidViewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Cloning a created view; after the Use-level check, CloneViewMySQL gets the clone binding
        /// model and the userId.
        /// </summary>
        public override DataControllerModels.CloneCreatedViewViewModel CloneView(DataControllerModels.CloneCreatedViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return CloneViewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Shared by TestView and ExportTestViewResult so that both run the same Use-level check
        /// before the test query. formatDateTime defaults to null when a caller leaves it out, as
        /// the export path does.
        /// </summary>
        private async System.Threading.Tasks.Task<DataControllerModels.ViewResultViewModel> GetTestViewResult(DataControllerModels.TestViewBindingModel model, string userId, System.Threading.CancellationToken cancellationToken, string formatDateTime = null)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                // Awaited inside the try so that faults from the async query reach the catch and
                // are rethrown; the cancellation token and format go on unchanged.
                return await this.GetTestViewResultMySQL(model, userId, cancellationToken, formatDateTime);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs a view's test query for display; all permission checking happens inside
        /// GetTestViewResult, not here.
        /// </summary>
        public override async System.Threading.Tasks.Task<DataControllerModels.ViewResultViewModel> TestView(DataControllerModels.TestViewBindingModel model, string userId, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // .NET custom format with MM for month and HH for the 24-hour clock;
                // GetTestViewResultMySQL receives it to format date-time values.
                string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";

                // Awaiting gives the result to the caller only after the query finishes;
                // cancelling the token is passed down to GetTestViewResultMySQL.
                var rs = await this.GetTestViewResult(model, userId, cancellationToken, dateTimeFormat);
                return rs;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reruns the test query and packs the rows into a downloadable file; the requested
        /// FileType picks the encoder, and FileData always holds Base64 text.
        /// </summary>
        public override async System.Threading.Tasks.Task<DataControllerModels.ExportTestViewResultViewModel> ExportTestViewResult(DataControllerModels.ExportTestViewResultBindingModel model, string userId, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // Only CommandName, DatabaseId, EQQParameters and Id are copied; FileType is not
                // part of the query and is read from the original model afterwards.
                var getTestViewResultModel = new DataControllerModels.TestViewBindingModel()
                {
                    CommandName = model.CommandName,
                    DatabaseId = model.DatabaseId,
                    EQQParameters = model.EQQParameters,
                    Id = model.Id
                };

                // No date format is passed, so formatDateTime is null for the query. The role
                // check and the full query run before FileType is checked, so an unsupported type
                // still costs one query before it fails.
                var testViewData = await this.GetTestViewResult(getTestViewResultModel, userId, cancellationToken);
                // Plain string equality against the enum name is ordinal and case-sensitive, so
                // "CSV" matches but "csv" falls through to the final throw.
                if (model.FileType == Constants.ExportType.CSV.ToString())
                {
                    string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";
                    //convert data to csv string
                    var csvString = ReportHelper.ConvertListDataToCSV(testViewData.Data, dateTimeFormat);
                    // An empty CSV string counts as a failure and throws, so an empty file is
                    // never returned on this branch.
                    if (string.IsNullOrEmpty(csvString))
                    {
                        throw new Exception("View result is empty!");
                    }
                    // The CSV text becomes UTF-8 bytes and then Base64, so "a,b" turns into
                    // "YSxi". The file name is the view name plus ".csv", so a view named Sales
                    // gives "Sales.csv".
                    var returnResult = new DataControllerModels.ExportTestViewResultViewModel()
                    {
                        FileData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(csvString)),
                        FileType = "text/csv",
                        FileName = $"{testViewData.ViewName}.csv",
                    };
                    return returnResult;
                }
                else if (model.FileType == Constants.ExportType.XLSX.ToString())
                {
                    // Compile-time default for rows per worksheet, kept only if the control table
                    // gives no value.
                    int limitRowExcelPerSheet = Constants.MaxRowExcelPerSheet;
                    // The worksheet is named after the view; the converter receives this info
                    // object together with the data.
                    var excelExportInfo = new DataControllerModels.ExcelExportInfo();
                    excelExportInfo.WorksheetToPopulate = testViewData.ViewName;
                    // The context is opened only to read the row limit and is disposed before the
                    // workbook is built, so no connection is held during the export.
                    using (var context = _mySQLEQQDbContext.Create())
                    {
                        // Only the first control row is read. If the table is empty or its
                        // LimitRowExcelPerSheet is null, the default stays; if it holds 50000,
                        // each sheet is limited to 50000 rows.
                        var tQQControl = context.tqqcontrols.FirstOrDefault();
                        if (tQQControl != null && tQQControl.LimitRowExcelPerSheet.HasValue)
                            limitRowExcelPerSheet = tQQControl.LimitRowExcelPerSheet.Value;
                    }

                    // This string is passed to the XLSX converter as written and differs from the
                    // one used by the CSV and JSON branches.
                    string dateTimeFormat = "mm/dd/yyyy hh:mm:ss";
                    // Unlike the CSV branch, this converter receives the cancellation token, so a
                    // long workbook build can observe cancellation.
                    OfficeOpenXml.ExcelPackage pkg = ReportHelper.ConvertListDataToXLSXEPPlus(testViewData.Data, excelExportInfo, limitRowExcelPerSheet, cancellationToken, dateTimeFormat);
                    // GetAsByteArray produces the workbook bytes before the Base64 encoding; the
                    // MIME type marks the file as an Open XML spreadsheet.
                    var returnResult = new DataControllerModels.ExportTestViewResultViewModel()
                    {
                        FileData = Convert.ToBase64String(pkg.GetAsByteArray()),
                        FileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet;charset=utf-8",
                        FileName = $"{testViewData.ViewName}.xlsx",
                    };
                    // Dispose comes after GetAsByteArray because the bytes must be read while the
                    // package is still open; the return value holds only the Base64 string.
                    pkg.Dispose();
                    return returnResult;
                }
                else if (model.FileType == Constants.ExportType.JSON.ToString())
                {
                    // Same .NET format as the CSV branch, with month and 24-hour clock in upper
                    // case.
                    string dateTimeFormat = "MM/dd/yyyy HH:mm:ss";
                    //convert data to json string
                    var jsonString = ReportHelper.ConvertListDataToJSON(testViewData.Data, testViewData.TotalItems, cancellationToken, dateTimeFormat);
                    // As with CSV, an empty JSON string throws instead of producing an empty file;
                    // ConvertListDataToJSON also receives TotalItems and the cancellation token.
                    if (string.IsNullOrEmpty(jsonString))
                    {
                        throw new Exception("View result is empty!");
                    }
                    // UTF-8 then Base64, like the CSV branch, with the view name plus ".json" as
                    // the file name.
                    var returnResult = new DataControllerModels.ExportTestViewResultViewModel()
                    {
                        FileData = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(jsonString)),
                        FileType = "application/json",
                        FileName = $"{testViewData.ViewName}.json",
                    };
                    return returnResult;
                }

                // Reached for any FileType other than the three exact enum names, for example
                // "PDF" or a lower-case "xlsx".
                throw new NotImplementedException();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Generating a created view needs the Use-level check before GenerateViewMySQL receives
        /// the binding model.
        /// </summary>
        public override DataControllerModels.GenerateCreatedViewViewModel GenerateView(DataControllerModels.GenerateCreatedViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return GenerateViewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// General status update; it takes the same binding model as the named status methods
        /// above, and its delegate decides what changes.
        /// </summary>
        public override DataControllerModels.BooleanViewModel UpdateViewStatus(DataControllerModels.UpdateViewStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return UpdateViewStatusMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks ON-clause column data types after the Use-level gate; the column binding model
        /// goes to CheckDefineClauseDataTypeMySQL unchanged.
        /// </summary>
        public override DataControllerModels.DefineClauseDataTypeColumnViewModel CheckDefineClauseDataType(DataControllerModels.DefineClauseDataTypeColumnsBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return CheckDefineClauseDataTypeMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates an imported view; it shares ImportViewBindingModel with UpdateImportedView and
        /// GetImportViewInfoFromUploadFile.
        /// </summary>
        public override DataControllerModels.CreateImportedViewViewModel CreateImportedView(DataControllerModels.ImportViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return CreateImportedViewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Updates an imported view from the same import binding model, behind the same Use-level
        /// check as CreateImportedView.
        /// </summary>
        public override DataControllerModels.UpdateImportedViewViewModel UpdateImportedView(DataControllerModels.ImportViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return UpdateImportedViewMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads view information from an upload file and also needs Use level, although it only
        /// returns an info model.
        /// </summary>
        public override DataControllerModels.ImportedViewInfoViewModel GetImportViewInfoFromUploadFile(DataControllerModels.ImportViewBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageView;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return GetImportViewInfoFromUploadFileMySQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The one method gated by ManageQQ instead of ManageView, so a user with only ManageView
        /// rights is refused here; sqlExecId goes to GetViewsToUseMySQL as given.
        /// </summary>
        public override DataControllerModels.GetViewsToUseViewModel GetViewsToUse(DataControllerModels.CommonEQQRequestModel model, int sqlExecId, string userId)
        {
            try
            {
                // View level on ManageQQ is enough, matching the read-only nature of a list of
                // views to use.
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.View;
                var checkInRole = this._utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = $"Requires role level '{targetRole.GetEnumDescription()} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }
                return GetViewsToUseMySQL(model, sqlExecId, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
