using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepositoryPostgreSQL : ManageQueryRepositoryBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exportQueryResult">Instance of export query result</param>
        /// <param name="postgreSQLEQQDbContext">Instance of PostgreSQL EQQ database context</param>
        /// <param name="utilityWrapper">Instance of utility wrapper</param>
        /// <param name="executor">Instance of query executor</param>
        /// <param name="licenseHelperWrapper">Instance of license helper wrapper</param>
        /// <param name="postgreSQLHelper">Instance of PostgreSQL helper</param>
        /// <param name="segmentGeneratorPostgreSQL">Instance of segment generator PostgreSQL</param>
        public ManageQueryRepositoryPostgreSQL(ExportQueryResultContext exportQueryResult, IPostgreSQLEQQDbContext postgreSQLEQQDbContext, IUtilityWrapper utilityWrapper, IQueryExecutor executor, ILicenseHelperWrapper licenseHelperWrapper, IManageQueryRepositoryPostgreSQLHelper postgreSQLHelper, ISegmentGeneratorPostgreSQL segmentGeneratorPostgreSQL)
        {
            // Dependencies are stored as given. A null argument is not rejected here and fails
            // only when that dependency is first used.
            _exportQueryResult = exportQueryResult;
            _postgreSQLEQQDbContext = postgreSQLEQQDbContext;
            _utilityWrapper = utilityWrapper;
            _executor = executor;
            _licenseHelperWrapper = licenseHelperWrapper;
            _postgreSQLHelper = postgreSQLHelper;
            _segmentGeneratorPostgreSQL = segmentGeneratorPostgreSQL;
        }

        #region Properties
        private ExportQueryResultContext _exportQueryResult;

        /// <summary>
        /// Read Only EQQDBContext using PostgreSQL
        /// </summary>
        private readonly IPostgreSQLEQQDbContext _postgreSQLEQQDbContext;

        /// <summary>
        /// Read Only Utility Wrapper
        /// </summary>
        private readonly IUtilityWrapper _utilityWrapper;

        /// <summary>
        /// Provides an instance of query executor repository.
        /// </summary>
        private readonly IQueryExecutor _executor;

        /// <summary>
        /// Provides an instance of license hlper wrapper repository.
        /// </summary>
        private readonly ILicenseHelperWrapper _licenseHelperWrapper;

        /// <summary>
        /// Provides an instance of PostgreSQL helper repository.
        /// </summary>
        private readonly IManageQueryRepositoryPostgreSQLHelper _postgreSQLHelper;

        /// <summary>
        /// Provides an instance of segment generator PostgreSQL repository.
        /// </summary>
        private readonly ISegmentGeneratorPostgreSQL _segmentGeneratorPostgreSQL;
        #endregion Properties

        /// <summary>
        /// Performs an operation that activates the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateQueryStatusBindingModel"/></param>
        /// <param name="userId">The user Id who make an action.</param>
        /// <returns>An instance of <see cref="BooleanViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override BooleanViewModel ActivateQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                // Every operation in this class checks the ManageQQ role. Only the permission
                // level changes: Use for operations that change a query or run it, View for the
                // three read-only lookups. Keep the role and level pair the same when the body is
                // copied into a new method.
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                // The role check must stay ahead of the PostgreSQL call, so a refused user causes
                // no database read or write at all.
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    // The level part comes from the enum member name via ToString(). For this pair
                    // the message reads "Requires role level '<role description> - Use' for this
                    // action."
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    // A plain Exception is thrown. Callers cannot tell a role refusal from any
                    // other failure by its type, only by its message text.
                    throw new Exception(exceptionMessage);
                }
                #endregion

                // Reached only after VerifyUserRole returned true for this userId.
                return ActivateQueryPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                // "throw;" rethrows with the original stack trace. Role refusals and failures from
                // the PostgreSQL call reach the caller unchanged, and the same holds for every
                // method below.
                throw;
            }
        }

        /// <summary>
        /// Performs an operation that clones the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="CloneCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who make an action.</param>
        /// <returns>An instance of <see cref="CloneCreatedQueryViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override CloneCreatedQueryViewModel CloneQuery(CloneCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return CloneQueryPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that creates basic information of the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="AddCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who make an action.</param>
        /// <returns>An instance of <see cref="AddCreatedQueryViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override AddCreatedQueryViewModel CreateBasicInformation(AddCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return CreateBasicInformationPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that executes the select query.
        /// </summary>
        /// <param name="model">The instance of <see cref="ParameterModel"/>.</param>
        /// <param name="userId">The user Id who make the action.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>An instance of <see cref="UseQueryResultViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override async Task<UseQueryResultViewModel> ExecuteQuery(ParameterModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                // This check also guards ExportQueryResult, which calls this method rather than
                // checking the role itself.
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                // Awaited inside the try, so faults and OperationCanceledException from the async
                // call pass through the same rethrow as the role refusal.
                return await ExecuteQueryPostgreSQL(model, userId, cancellationToken);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that exports the data in the result.
        /// </summary>
        /// <param name="model">The instance of <see cref="ExportQueryResultBindingModel"/>.</param>
        /// <param name="userId">The user Id who export result from a query.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>An instance of <see cref="ExportQueryResultViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        /// <exception cref="NotSupportedException">The file type is not supported.</exception>
        public override async Task<ExportQueryResultViewModel> ExportQueryResult(ExportQueryResultBindingModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                #region Execute query and get the result
                // Export has no role check of its own. It relies on going through the public
                // ExecuteQuery, whose ManageQQ - Use check then also guards export. Calling
                // ExecuteQueryPostgreSQL directly here would remove the only check on this path.
                var getQueryResultModel = new ParameterModel
                {
                    CommandName = model.CommandName,
                    DatabaseId = model.DatabaseId,
                    Parameters = model.EQQParameters,
                    Id = model.Id
                };
                // The query always runs before FileType is examined. An unsupported file type is
                // therefore reported only after a full execution. A user without the role gets the
                // role message rather than NotSupportedException.
                var queryData = await ExecuteQuery(getQueryResultModel, userId, cancellationToken);
                #endregion

                #region CSV Export
                // FileType is compared with ordinal, case-sensitive string equality against the
                // enum member names. For example, "CSV" matches but "csv" or " CSV" does not. A
                // null FileType matches none of the three branches and ends in
                // NotSupportedException.
                if (model.FileType == Constants.ExportType.CSV.ToString())
                {
                    // CSV export is synchronous and gets no cancellation token. Cancellation is
                    // only observed during query execution above.
                    return _exportQueryResult.ExportQueryResultCSV(model, queryData);
                }
                #endregion

                #region XLXS Export
                if (model.FileType == Constants.ExportType.XLSX.ToString())
                {
                    // XLSX is the only export that receives userId and the only one awaited.
                    return await _exportQueryResult.ExportQueryResultXLSX(model, queryData, userId, cancellationToken);
                }
                #endregion

                #region JSON Export
                if (model.FileType == Constants.ExportType.JSON.ToString())
                {
                    // JSON export receives the token but returns synchronously.
                    return _exportQueryResult.ExportQueryResultJSON(model, queryData, cancellationToken);
                }
                #endregion

                // Reached only when no branch above returned. New export types need their own
                // branch before this line.
                throw new NotSupportedException("The file type is not supported.");
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that generates the query and same the query to the database.
        /// </summary>
        /// <param name="model">The instance of <see cref="GenerateCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who generates the query.</param>
        /// <returns>An instance of <see cref="GenerateCreatedQueryViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override GenerateCreatedQueryViewModel GenerateQuery(GenerateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return GenerateQueryPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that gets columns list of a view.
        /// </summary>
        /// <param name="model">The instance of <see cref="QueryViewToUseBindingModel"/>.</param>
        /// <param name="userId">The user Id who get the columns.</param>
        /// <returns>An instance of <see cref="QueryViewToUseViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override QueryViewToUseViewModel GetColumnsOfView(QueryViewToUseBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                // View rather than Use. GetColumnsOfView, GetDetailCreatedQuery and
                // GetManageQueries are the only operations here that accept View; every other
                // method demands Use.
                var targetPermissionLevel = Constants.EQQPermissionLevel.View;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return GetColumnsOfViewPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Get information detail of a created query.
        /// </summary>
        /// <param name="id">The unique Id of the view</param>
        /// <param name="model">The instance of <see cref="CommonEQQRequestModel"/></param>
        /// <param name="userId">The user Id who get the detail.</param>
        /// <returns>An instance of <see cref="GetCreatedQueryDetailViewModel"/></returns>
        /// <exception cref="Exception">Exception message.</exception>
        public override GetCreatedQueryDetailViewModel GetDetailCreatedQuery(int id, CommonEQQRequestModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                // View level, as for the other read-only lookups.
                var targetPermissionLevel = Constants.EQQPermissionLevel.View;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return GetDetailCreatedQueryPostgreSQL(id, model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Get history of queries that user have created.
        /// </summary>
        /// <param name="model">The instance of <see cref="QueryModel"/>.</param>
        /// <param name="userId">The user Id who get the information.</param>
        /// <returns>An instance of <see cref="GetQueriesManageViewModel"/></returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override GetQueriesManageViewModel GetManageQueries(QueryModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                // View level, as for the other read-only lookups.
                var targetPermissionLevel = Constants.EQQPermissionLevel.View;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return GetManageQueriesPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that gets the detail of a query.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="userId">The user Id.</param>
        /// <returns>An instance of <see cref="GetUseQueryDetailViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override GetUseQueryDetailViewModel GetQueryParameterDetail(int key, string userId)
        {
            try
            {
                #region Authorization
                // Requires Use, not View, although this method returns detail and changes nothing.
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return GetQueryParameterDetailPostgreSQL(key, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that inactivates the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateQueryStatusBindingModel"/></param>
        /// <param name="userId">The user Id who make an action.</param>
        /// <returns>An instance of <see cref="BooleanViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override BooleanViewModel InactivateQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return InactivateQueryPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that saves all changes of the created query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateQueryStatusBindingModel"/>.</param>
        /// <param name="userId">The user Id who save changes.</param>
        /// <returns>An instance of <see cref="BooleanViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override BooleanViewModel SaveAllQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return SaveAllQueryPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that updates basic information of the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who update the basic information.</param>
        /// <returns>An instance of <see cref="UpdateQueryBasicInformationViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override UpdateQueryBasicInformationViewModel UpdateBasicInformation(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return UpdateBasicInformationPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that updates a column list of the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who update the column.</param>
        /// <returns>An instance of <see cref="UpdateQueryColumnsListViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override UpdateQueryColumnsListViewModel UpdateColumnList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return UpdateColumnListPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that updates a condition list of the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who update the column.</param>
        /// <returns>An instance of <see cref="UpdateQueryConditionsListViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override UpdateQueryConditionsListViewModel UpdateConditionList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return UpdateConditionListPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that updates epilogue of the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who update the epilogue.</param>
        /// <returns>An instance of <see cref="UpdateQueryEpilogueViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override UpdateQueryEpilogueViewModel UpdateEpilogue(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                // The license is checked only after the role check passes. A user lacking the role
                // sees the role message even when the license also forbids epilogues. No other
                // operation in this class consults the license.
                var isAllowingEpilogue = _licenseHelperWrapper.IsAllowingEpilogue();

                if (!isAllowingEpilogue)
                {
                    // Same plain Exception type as the role refusal, so the two cases differ only
                    // in message.
                    throw new Exception("Epilogue feature is not allowed in current license.");
                }
                #endregion

                // Reached only when both the role and license checks passed.
                return UpdateEpiloguePostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that updates paramter list of the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who update the column.</param>
        /// <returns>An instance of <see cref="UpdateQueryParametersListViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override UpdateQueryParametersListViewModel UpdateParameterList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return UpdateParameterListPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an update query status.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateQueryStatusBindingModel"/>.</param>
        /// <param name="userId">The user Id who make an action.</param>
        /// <returns>An instance of <see cref="BooleanViewModel"/></returns>
        /// <exception cref="Exception">exception message</exception>
        public override BooleanViewModel UpdateQueryStatus(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                // Same permission as ActivateQuery, InactivateQuery and VoidQuery, which take the
                // same binding model.
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return UpdateQueryStatusPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that updates query type.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateQueryTypeBindingModel"/>.</param>
        /// <param name="userId">The user Id who make an action.</param>
        /// <returns>An instance of <see cref="BooleanViewModel"/></returns>
        /// <exception cref="Exception">exception message</exception>
        public override BooleanViewModel UpdateQueryType(UpdateQueryTypeBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                // Changing the query type needs the same ManageQQ - Use level as the other edits.
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return UpdateQueryTypePostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that updates a sort list of the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateCreatedQueryBindingModel"/>.</param>
        /// <param name="userId">The user Id who update the column.</param>
        /// <returns>An instance of <see cref="UpdateQuerySortsByListViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override UpdateQuerySortsByListViewModel UpdateSortByList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return UpdateSortByListPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Performs an operation that voids the query.
        /// </summary>
        /// <param name="model">The instance of <see cref="UpdateQueryStatusBindingModel"/></param>
        /// <param name="userId">The user Id who make an action.</param>
        /// <returns>An instance of <see cref="BooleanViewModel"/>.</returns>
        /// <exception cref="Exception">Exception Message.</exception>
        public override BooleanViewModel VoidQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                #region Authorization
                var targetRole = Constants.EQQRole.ManageQQ;
                // Voiding is gated at Use, the same level as activate and inactivate.
                var targetPermissionLevel = Constants.EQQPermissionLevel.Use;
                var checkInRole = _utilityWrapper.VerifyUserRole(userId, targetRole, targetPermissionLevel);

                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }
                #endregion

                return VoidQueryPostgreSQL(model, userId);
            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
