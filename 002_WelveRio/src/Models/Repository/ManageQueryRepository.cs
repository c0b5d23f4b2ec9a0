/*
 * Guards each query-management operation with a role check, then routes it to the code for the
 * configured database. Each public method asks Utility.VerifyUserRole whether the caller holds the
 * ManageQQ role at the View or Use level. When the check fails it throws a plain Exception with a
 * formatted message. Otherwise it calls the MSSQL- or MySQL-suffixed method of the same name,
 * chosen by ConnectionSQLModel.DBSystem, which is read on every call. If DBSystem matches neither
 * value the method returns null instead of throwing. UpdateEpilogue adds a license check between
 * the role check and the dispatch, and ExecuteQuery is the one asynchronous entry point.
 */
using WelveRio.Helpers;
using WelveRio.Helpers.Constants;
using WelveRio.Models.DataControllerModels;
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Threading;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public partial class ManageQueryRepository : IManageQueryRepository
    {
        /// <summary>
        /// Returns the managed queries that match the filter in model. Only the View level is
        /// demanded. The model and userId are handed unchanged to the chosen backend.
        /// </summary>
        public GetQueriesManageViewModel GetManageQueries(QueryModel model, string userId)
        {
            try
            {
                // The role and level sit in locals because the same pair feeds both the check and
                // the error message below, so editing one place keeps the two in step.
                var targetRole = EQQRole.ManageQQ;
                // View is requested only by GetManageQueries, GetDetailCreatedQuery and
                // GetColumnsOfView; every other method in this class requests Use.
                var targetPermissionLevel = EQQPermissionLevel.View;
                // The check runs before any database code, so a caller without the role never
                // reaches either backend method.
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    // The first placeholder takes the role's description text from
                    // GetEnumDescription and the second takes the level's member name from
                    // ToString. The message therefore reads "Requires role level '<description> -
                    // View' for this action."
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    // A plain Exception is thrown, so callers can tell a permission failure from a
                    // database failure only by its message text.
                    throw new Exception(exceptionMessage);
                }

                // MSSQL is tested first and MySQL second; each is an equality test, so at most one
                // branch runs for any DBSystem value.
                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    // The MSSQL variant receives exactly the arguments the caller passed, with no
                    // mapping in between.
                    return GetManageQueriesMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return GetManageQueriesMySQL(model, userId);
                }
                // This is reached only when DBSystem is neither MSSQL nor MySQL. Callers get null
                // rather than an error and must check for it.
                return null;
            }
            catch (Exception e)
            {
                // The bare throw rethrows the original exception with its stack trace intact, so
                // the outcome is as if there were no try block; e is not read.
                throw;
            }
        }

        /// <summary>
        /// Loads the detail of the created query whose identifier is id, with model passed along
        /// untouched. Like the list read, it needs only the View level.
        /// </summary>
        public GetCreatedQueryDetailViewModel GetDetailCreatedQuery(int id, CommonEQQRequestModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.View;
                // This is the same ManageQQ/View gate as GetManageQueries, so anyone allowed to
                // list queries is also allowed to open one.
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return GetDetailCreatedQueryMSSQL(id, model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return GetDetailCreatedQueryMySQL(id, model, userId);
                }
                // As in every dispatcher here, an unrecognised DBSystem yields null, not an
                // exception.
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Changes the status of the query described by model. It demands the Use level, so a
        /// caller with only View is refused with a message ending in "- Use' for this action."
        /// </summary>
        public BooleanViewModel UpdateQueryStatus(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                // Nothing is written for a refused caller, because neither backend method is
                // reached until the role check has passed.
                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return UpdateQueryStatusMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return UpdateQueryStatusMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Changes the type of a query. The gate and routing match UpdateQueryStatus; only the
        /// binding model and the backend pair differ.
        /// </summary>
        public BooleanViewModel UpdateQueryType(UpdateQueryTypeBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return UpdateQueryTypeMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return UpdateQueryTypeMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a new query from the basic information in model and returns the backend's view
        /// model for it. Like the other writes, it needs the Use level.
        /// </summary>
        public AddCreatedQueryViewModel CreateBasicInformation(AddCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }


                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return CreateBasicInformationMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return CreateBasicInformationMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Updates the basic information of an existing query. This method and the five after it
        /// (parameters, columns, conditions, sort order and epilogue) all take
        /// UpdateCreatedQueryBindingModel. Each passes it to its own backend pair and returns a
        /// section-specific view model.
        /// </summary>
        public UpdateQueryBasicInformationViewModel UpdateBasicInformation(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return UpdateBasicInformationMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return UpdateBasicInformationMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends model to the parameter-list backend pair. Its return type,
        /// UpdateQueryParametersListViewModel, is what sets it apart from the sibling section
        /// updates.
        /// </summary>
        public UpdateQueryParametersListViewModel UpdateParameterList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return UpdateParameterListMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return UpdateParameterListMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// This is the column-list counterpart of UpdateParameterList, with the same Use-level gate
        /// and routing.
        /// </summary>
        public UpdateQueryColumnsListViewModel UpdateColumnList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return UpdateColumnListMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return UpdateColumnListMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// This is the condition-list counterpart of the section updates, gated and routed the same
        /// way.
        /// </summary>
        public UpdateQueryConditionsListViewModel UpdateConditionList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }


                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return UpdateConditionListMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return UpdateConditionListMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// This is the sort-order counterpart. The model is forwarded as received, with no checks
        /// of its own in this method.
        /// </summary>
        public UpdateQuerySortsByListViewModel UpdateSortByList(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return UpdateSortByListMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return UpdateSortByListMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Updates the epilogue section. This is the only method here with a second gate: after the
        /// role check it asks LicenseHelper.IsAllowingEpilogue and refuses when that returns false.
        /// </summary>
        public UpdateQueryEpilogueViewModel UpdateEpilogue(UpdateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                // The license check follows the role check, so a caller without the role gets the
                // role message even when the license would also refuse. It comes before the
                // dispatch, so neither backend runs when the license refuses.
                var isAllowingEpilogue = LicenseHelper.IsAllowingEpilogue();
                if (!isAllowingEpilogue)
                {
                    // Like the role failure, this is a plain Exception that can be told apart only
                    // by its message.
                    throw new Exception("Epilogue feature is not allowed in current license.");
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return UpdateEpilogueMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return UpdateEpilogueMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Returns column information for the view described in model. Although it takes a binding
        /// model, it asks only for the View level, like the two earlier reads.
        /// </summary>
        public QueryViewToUseViewModel GetColumnsOfView(QueryViewToUseBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.View;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return GetColumnsOfViewMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return GetColumnsOfViewMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Saves the whole query identified in model. It takes the same
        /// UpdateQueryStatusBindingModel as UpdateQueryStatus and the three status methods after
        /// it.
        /// </summary>
        public BooleanViewModel SaveAllQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return SaveAllQueryMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return SaveAllQueryMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Activates the query in model. ActivateQuery, InactivateQuery and VoidQuery differ only
        /// in the backend pair they call, and each is gated at ManageQQ/Use.
        /// </summary>
        public BooleanViewModel ActivateQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return ActivateQueryMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return ActivateQueryMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// This is the inactivation counterpart of ActivateQuery, with an identical gate and
        /// routing.
        /// </summary>
        public BooleanViewModel InactivateQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return InactivateQueryMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return InactivateQueryMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Voids the query in model. Beyond the role test, this method makes no further check
        /// before calling the backend.
        /// </summary>
        public BooleanViewModel VoidQuery(UpdateQueryStatusBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return VoidQueryMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return VoidQueryMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Copies an existing query as described by CloneCreatedQueryBindingModel and returns the
        /// backend's result for the copy. It needs the Use level, as CreateBasicInformation does.
        /// </summary>
        public CloneCreatedQueryViewModel CloneQuery(CloneCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return CloneQueryMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return CloneQueryMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Generates a query from model through the backend pair. It is gated like the other
        /// Use-level operations, so nothing is generated for a refused caller.
        /// </summary>
        public GenerateCreatedQueryViewModel GenerateQuery(GenerateCreatedQueryBindingModel model, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return GenerateQueryMSSQL(model, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return GenerateQueryMySQL(model, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Fetches the parameter detail of the query identified by key. Unlike GetManageQueries and
        /// GetDetailCreatedQuery, it demands the Use level, so a caller with only View is refused
        /// here.
        /// </summary>
        public GetUseQueryDetailViewModel GetQueryParameterDetail(int key, string userId)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    return GetQueryParameterDetailMSSQL(key, userId);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return GetQueryParameterDetailMySQL(key, userId);
                }
                return null;
            }
            catch (Exception e)
            {
                throw;
            }
        }
        /// <summary>
        /// Runs a query with the parameter values in model and returns its result asynchronously.
        /// The role check runs synchronously before the first await. Because the method is async,
        /// any exception thrown there is stored in the returned Task and surfaces when the caller
        /// awaits it, not at the call itself.
        /// </summary>
        public async Task<UseQueryResultViewModel> ExecuteQuery(ParameterModel model, string userId, CancellationToken cancellationToken)
        {
            try
            {
                var targetRole = EQQRole.ManageQQ;
                var targetPermissionLevel = EQQPermissionLevel.Use;
                // The cancellation token is not consulted during the role check; it is only handed
                // on to the backend.
                var checkInRole = Utility.VerifyUserRole(userId, targetRole, targetPermissionLevel);
                if (!checkInRole)
                {
                    var exceptionMessage = string.Format("Requires role level '{0} - {1}' for this action.", Utility.GetEnumDescription(targetRole), targetPermissionLevel.ToString());
                    throw new Exception(exceptionMessage);
                }

                if (ConnectionSQLModel.DBSystem == DBSystemName.MSSQL)
                {
                    // Awaiting here, rather than returning the backend's task directly, routes the
                    // backend's exceptions through this method's catch and its Task.
                    return await ExecuteQueryMSSQL(model, userId, cancellationToken);
                }
                else if (ConnectionSQLModel.DBSystem == DBSystemName.MySQL)
                {
                    return await ExecuteQueryMySQL(model, userId, cancellationToken);
                }
                // In an async method this null becomes the result of a completed Task, so callers
                // receive a finished task whose value is null, not a null task.
                return null;
            }
            catch (Exception e)
            {
                // Rethrowing inside an async method faults the returned Task with the original
                // exception, so awaiting callers see it unchanged.
                throw;
            }
        }
    }
}
