/*
 * Exposes the query-management operations for SQL Server queries. Each public override except
 * ExportQueryResult first asks the utility wrapper whether the user holds the ManageQQ role at
 * View or Use level. If not, it throws with the required role and level in the message; otherwise
 * it hands off to a matching private MSSQL method. UpdateEpilogue adds a license check, while
 * ExportQueryResult gets its role check through ExecuteQuery before passing rows to the export
 * helper. The Commons region holds parameter validation, clone naming and a forwarder for
 * parameter correction, and the helpers that touch the store create and dispose their own context
 * from the injected factory.
 */
using ClosedXML.Excel;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.SQLServerContext;
using log4net;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryMSSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Export helper used only by ExportQueryResult; unlike the other dependencies it is not
        /// readonly.
        /// </summary>
        private ExportQueryResultContext _exportQueryResult;
        /// <summary>
        /// Context factory: the methods here call Create inside a using block, so no context
        /// outlives a single call.
        /// </summary>
        private readonly IRepository.ISQLServerEQQDbContext _sQLServerEQQDbContext;
        private readonly IRepository.IUtilityWrapper _utilityWrapper;
        /// <summary>
        /// Runs raw SQL and maps the rows. GenerateQueryMSSQL uses it to read INFORMATION_SCHEMA
        /// column metadata and passes it on to the segment generator.
        /// </summary>
        private readonly IQueryExecutor _executor;
        /// <summary>
        /// Consulted only by UpdateEpilogue, to see whether the license allows epilogues.
        /// </summary>
        private readonly IRepository.ILicenseHelperWrapper _licenseHelperWrapper;
        private readonly ISegmentGeneratorMSSQL _segmentGeneratorMSSQL;

        /// <summary>
        /// Stores the injected collaborators as given, with no null checks, so a null dependency
        /// only surfaces when a method first uses it.
        /// </summary>
        public ManageQueryRepositoryMSSQL(
            ExportQueryResultContext exportQueryResult,
            IRepository.ISQLServerEQQDbContext sQLServerEQQDbContext,
            IRepository.IUtilityWrapper utilityWrapper,
            IQueryExecutor executor,
            IRepository.ILicenseHelperWrapper licenseHelperWrapper,
            ISegmentGeneratorMSSQL segmentGeneratorMSSQL)
        {
            _exportQueryResult = exportQueryResult;
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
            _utilityWrapper = utilityWrapper;
            _executor = executor;
            _licenseHelperWrapper = licenseHelperWrapper;
            _segmentGeneratorMSSQL = segmentGeneratorMSSQL;
        }

        /// <summary>
        /// Reads the query list at View level. The catch block rethrows with a bare throw, which
        /// keeps the original exception and stack trace, so callers see the delegate's exception
        /// unchanged; every override here follows this pattern.
        /// </summary>
        public override GetQueriesManageViewModel GetManageQueries(QueryModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.View;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    // The message joins the enum description of the role with the permission
                    // level's name, for example the ManageQQ description followed by " - View".
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return GetManageQueriesMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the detail of one created query by id, and also needs only View level.
        /// </summary>
        public override GetCreatedQueryDetailViewModel GetDetailCreatedQuery(int id, CommonEQQRequestModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.View;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return GetDetailCreatedQueryMSSQL(id, model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Status changes require Use level rather than View.
        /// </summary>
        public override BooleanViewModel UpdateQueryStatus(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return UpdateQueryStatusMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Changing the query type requires Use level.
        /// </summary>
        public override BooleanViewModel UpdateQueryType(UpdateQueryTypeBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return UpdateQueryTypeMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creating a query's basic information requires Use level.
        /// </summary>
        public override AddCreatedQueryViewModel CreateBasicInformation(AddCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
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
        /// This method and the next four updaters take the same UpdateCreatedQueryBindingModel,
        /// require Use level, and differ only in the private method they call.
        /// </summary>
        public override UpdateQueryBasicInformationViewModel UpdateBasicInformation(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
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
        /// GenerateQueryMSSQL can also correct parameters outside this path, through
        /// CorrectParameterList.
        /// </summary>
        public override UpdateQueryParametersListViewModel UpdateParameterList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return UpdateParameterListMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override UpdateQueryColumnsListViewModel UpdateColumnList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return UpdateColumnListMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override UpdateQueryConditionsListViewModel UpdateConditionList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return UpdateConditionListMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override UpdateQuerySortsByListViewModel UpdateSortByList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return UpdateSortByListMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The role check runs before the license check, so a user without the role gets the role
        /// message even when epilogues are not licensed. Both checks must pass before
        /// UpdateEpilogueMSSQL runs.
        /// </summary>
        public override UpdateQueryEpilogueViewModel UpdateEpilogue(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                bool allowEpilogue = _licenseHelperWrapper.IsAllowingEpilogue();
                // The license flag is read on every call, so a license change applies to the next
                // request.
                if (!allowEpilogue) { throw new Exception("Epilogue feature is not allowed in current license."); }
                return UpdateEpilogueMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// View level is enough to read a view's columns.
        /// </summary>
        public override QueryViewToUseViewModel GetColumnsOfView(QueryViewToUseBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.View;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return GetColumnsOfViewMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Saving the whole query uses the status binding model and requires Use level.
        /// </summary>
        public override BooleanViewModel SaveAllQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return SaveAllQueryMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Activate, inactivate and void each require Use level and differ only in the private
        /// method they call.
        /// </summary>
        public override BooleanViewModel ActivateQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return ActivateQueryMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override BooleanViewModel InactivateQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return InactivateQueryMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override BooleanViewModel VoidQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return VoidQueryMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Cloning requires Use level.
        /// </summary>
        public override CloneCreatedQueryViewModel CloneQuery(CloneCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return CloneQueryMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Use level is needed because GenerateQueryMSSQL saves the generated statements and writes
        /// a script file.
        /// </summary>
        public override GenerateCreatedQueryViewModel GenerateQuery(GenerateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return GenerateQueryMSSQL(model, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reading parameter detail here requires Use level, not View.
        /// </summary>
        public override GetUseQueryDetailViewModel GetQueryParameterDetail(int key, string userId)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return GetQueryParameterDetailMSSQL(key, userId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The role check runs before the first await. Because the method is async, a refused user
        /// gets the exception through the returned task, and no query runs.
        /// </summary>
        public override async Task<UseQueryResultViewModel> ExecuteQuery(ParameterModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                Constants.EQQRole targetRole = Constants.EQQRole.ManageQQ;
                Constants.EQQPermissionLevel targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                bool checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    string exceptionMessage = $"Requires role level '{Utility.GetEnumDescription(targetRole)} - {targetPermissionLevel.ToString()}' for this action.";
                    throw new Exception(exceptionMessage);
                }

                return await ExecuteQueryMSSQL(model, userId, cancellationToken);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// This method has no role check of its own; the check happens inside ExecuteQuery, which
        /// it calls first.
        /// </summary>
        public override async Task<ExportQueryResultViewModel> ExportQueryResult(ExportQueryResultBindingModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                // Copies the command, database, EQQParameters and id from the request into the
                // model that ExecuteQuery expects.
                ParameterModel getQueryResultModel = new ParameterModel
                {
                    CommandName = model.CommandName,
                    DatabaseId = model.DatabaseId,
                    Parameters = model.EQQParameters,
                    Id = model.Id
                };
                // The query runs before the file type is examined, so an unsupported type throws
                // NotSupportedException only after the rows have been fetched.
                UseQueryResultViewModel queryData = await ExecuteQuery(getQueryResultModel, userId, cancellationToken);
                // FileType must exactly match the enum name. The string comparison is ordinal and
                // case-sensitive, so "csv" falls through to NotSupportedException.
                if (model.FileType == Constants.ExportType.CSV.ToString())
                {
                    return _exportQueryResult.ExportQueryResultCSV(model, queryData);
                }
                else if (model.FileType == Constants.ExportType.XLSX.ToString())
                {
                    // Only the XLSX export is awaited, and only it receives the user id.
                    return await _exportQueryResult.ExportQueryResultXLSX(model, queryData, userId, cancellationToken);
                }
                else if (model.FileType == Constants.ExportType.JSON.ToString())
                {
                    return _exportQueryResult.ExportQueryResultJSON(model, queryData, cancellationToken);
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region Commons
        /// <summary>
        /// Returns true or throws; it never returns false. Every parameter needs a ParamType.
        /// ListInclude and ListExclude parameters also need MaxEntries and MinRequired, with
        /// MinRequired ≤ MaxEntries ≤ the control limit, and a data type free of any non-Excel
        /// type; for example, a limit of 50 with MinRequired 2 and MaxEntries 60 fails on the
        /// limit.
        /// </summary>
        private bool ValidateParameterList(List<QueryParameterListBindingModel> model)
        {
            try
            {
                int maximumValue = 0;
                List<string> invalidDataTypes = new List<string>();
                using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
                {
                    // Both lookups run in a short-lived context that is disposed before the loop.
                    // With no control row, FirstOrDefault yields 0, so any list parameter with
                    // MaxEntries above 0 fails.
                    maximumValue = context.tQQControls.Select(a => a.ParameterListTypeLimit).FirstOrDefault();
                    invalidDataTypes = context.tQQSQLDataTypes.Where(a => a.ExcelOK == false).Select(a => a.DataType).ToList();
                }
                foreach (QueryParameterListBindingModel queryParam in model)
                {
                    string parameterName = queryParam.ColumnName;
                    // A null or empty ParamType is rejected for every parameter, whether or not it
                    // is a list type.
                    if (String.IsNullOrEmpty(queryParam.ParamType))
                    {
                        throw new Exception($"You must supply value for the selection {parameterName}. Your work cannot be saved or processed without it.");
                    }

                    if (queryParam.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListInclude)) ||
                        queryParam.ParamType.Equals(Utility.GetEnumDescription(Constants.ConditionType.ListExclude)))
                    {
                        if (!queryParam.MaxEntries.HasValue) { throw new Exception($"Maximum entries of parameter {parameterName} cannot be empty."); }
                        if (!queryParam.MinRequired.HasValue) { throw new Exception($"Minimum required of parameter {parameterName} cannot be empty."); }
                        // The checks run in order, so a missing MaxEntries is reported before a
                        // missing MinRequired, and both before the range checks.
                        if (queryParam.MaxEntries.Value < queryParam.MinRequired.Value) { throw new Exception($"Maximum entries value of parameter {parameterName} cannot less than Minimum required value."); }
                        if (queryParam.MaxEntries.Value > maximumValue) { throw new Exception($"You specified Max entries of {queryParam.MaxEntries} for {parameterName} list. The maximum you can specify is {maximumValue}."); }
                        // This is a substring test: IsDataType fails if any non-Excel type name
                        // appears anywhere inside it.
                        if (invalidDataTypes.Any(queryParam.IsDataType.Contains)) { throw new Exception($"{parameterName} contain(s) a type of data that cannot be exported to Excel. Please remove this column from your parameter list."); }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// The length budget is 128 characters minus the procName length, the 8-character
        /// "_Cloned_" keyword and the 5-character suffix. With a 120-character procName the result
        /// is 128 − 133 = −5, so queryName is passed to TruncateQueryName with 5; a result of
        /// exactly 0 passes 0.
        /// </summary>
        private string GetCloneQueryName(string queryName, string procName)
        {
            const int maxLength = 128;
            int lengthToUse = maxLength;
            const int maxQuery = 100;
            const string cloneKeywords = "_Cloned_";
            const int cloneSuffixLength = 5;
            int currentLength = lengthToUse - (procName.Length + cloneKeywords.Length + cloneSuffixLength);
            if (currentLength <= 0)
            {
                queryName = TruncateQueryName(queryName, -currentLength);
            }

            List<string> queryNames = new List<string>();
            using (SQLServerEQQueryEntities context = _sQLServerEQQDbContext.Create())
            {
                // All view names are loaded once and candidates are checked in memory with
                // List.Contains, which compares case-sensitively.
                queryNames = context.tQQSQLViews.Select(a => a.ViewName).ToList();
            }

            // Up to 100 candidates are tried, each made of queryName plus the output of
            // Utility.CreateRandomString for the suffix length and keyword. The first unused
            // candidate is returned, and 100 collisions end in an exception.
            for (int i = 0; i < maxQuery; i++)
            {
                string newQueryName = queryName + Utility.CreateRandomString(cloneSuffixLength, cloneKeywords);
                if (queryNames.Contains(newQueryName))
                {
                    continue;
                }
                else
                {
                    return newQueryName;
                }
            }

            throw new Exception("Unable to clone the view.");
        }

        /// <summary>
        /// Forwards to CorrectParameterListMSSQL; GenerateQueryMSSQL calls it when a creator
        /// parameter has no matching exec parameter.
        /// </summary>
        private bool CorrectParameterList(UpdateCreatedQueryBindingModel model, string userId)
        {
            return CorrectParameterListMSSQL(model, userId);
        }
        #endregion
    }
}
