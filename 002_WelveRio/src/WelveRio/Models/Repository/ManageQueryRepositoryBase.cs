/*
 * Base repository for managing stored queries: concrete subclasses implement the query lifecycle
 * (create, clone, update sections, change status, run, export), while this class supplies shared
 * helpers. The option-list helpers read the Constants enums and, except for GetCIROptions, first
 * check that the caller holds the ManageQQ role at Use level, throwing a plain Exception when not.
 * The validators walk the binding models that callers pass in, compare names case-insensitively,
 * and signal failure by throwing an Exception whose message is meant for the user; on success they
 * return true. The naming helpers only transform strings and hold no state.
 */
using Constants = WelveRio.Helpers.Constants;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// Collection of functions for Manage Queries.
    /// </summary>
    public abstract class ManageQueryRepositoryBase : IManageQueryRepository
    {
        /// <summary>
        /// Every member from here to VoidQuery is abstract, so subclasses decide storage and rules;
        /// each receives the caller's userId alongside its binding model or key.
        /// </summary>
        public abstract BooleanViewModel ActivateQuery(UpdateQueryStatusBindingModel model, string userId);
        public abstract CloneCreatedQueryViewModel CloneQuery(CloneCreatedQueryBindingModel model, string userId);
        public abstract AddCreatedQueryViewModel CreateBasicInformation(AddCreatedQueryBindingModel model, string userId);
        public abstract Task<UseQueryResultViewModel> ExecuteQuery(ParameterModel model, string userId, CancellationToken cancellationToken);
        public abstract Task<ExportQueryResultViewModel> ExportQueryResult(ExportQueryResultBindingModel model, string userId, CancellationToken cancellationToken);
        public abstract GenerateCreatedQueryViewModel GenerateQuery(GenerateCreatedQueryBindingModel model, string userId);
        public abstract QueryViewToUseViewModel GetColumnsOfView(QueryViewToUseBindingModel model, string userId);
        public abstract GetCreatedQueryDetailViewModel GetDetailCreatedQuery(int id, CommonEQQRequestModel model, string userId);
        public abstract GetQueriesManageViewModel GetManageQueries(QueryModel model, string userId);
        public abstract GetUseQueryDetailViewModel GetQueryParameterDetail(int key, string userId);
        public abstract BooleanViewModel InactivateQuery(UpdateQueryStatusBindingModel model, string userId);
        public abstract BooleanViewModel SaveAllQuery(UpdateQueryStatusBindingModel model, string userId);
        public abstract UpdateQueryBasicInformationViewModel UpdateBasicInformation(UpdateCreatedQueryBindingModel model, string userId);
        public abstract UpdateQueryColumnsListViewModel UpdateColumnList(UpdateCreatedQueryBindingModel model, string userId);
        public abstract UpdateQueryConditionsListViewModel UpdateConditionList(UpdateCreatedQueryBindingModel model, string userId);
        public abstract UpdateQueryEpilogueViewModel UpdateEpilogue(UpdateCreatedQueryBindingModel model, string userId);
        public abstract UpdateQueryParametersListViewModel UpdateParameterList(UpdateCreatedQueryBindingModel model, string userId);
        public abstract BooleanViewModel UpdateQueryStatus(UpdateQueryStatusBindingModel model, string userId);
        public abstract BooleanViewModel UpdateQueryType(UpdateQueryTypeBindingModel model, string userId);
        public abstract UpdateQuerySortsByListViewModel UpdateSortByList(UpdateCreatedQueryBindingModel model, string userId);
        public abstract BooleanViewModel VoidQuery(UpdateQueryStatusBindingModel model, string userId);

        /// <summary>
        /// No role check is made and userId is not read; the result is the member names of
        /// CIROption in declaration order, not their descriptions.
        /// </summary>
        public List<string> GetCIROptions(string userId)
        {
            // Enum.GetNames yields one string per named member, so an enum value with two names
            // appears twice.
            List<string> enums = Enum.GetNames(typeof(Constants.CIROption)).ToList();
            return enums;
        }

        /// <summary>
        /// Get grouping options based on user's role
        /// </summary>
        /// <param name="isCommonGrouping"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<string> GetGroupingOptions(bool isCommonGrouping, string userId)
        {
            try
            {
                var role = Constants.EQQRole.ManageQQ;
                var level = Constants.EQQPermissionLevel.Use;
                // Same gate as GetGroupingOptionsForPivot and GetNewColumnDataType: a failed check
                // throws before any option is built.
                bool hasAccess = Helpers.Utility.VerifyUserRole(userId, role, level);
                if (!hasAccess)
                {
                    string message = String.Format("Requires role level '{0} - {1}' for this action.", Helpers.Utility.GetEnumDescription(role), level.ToString());
                    throw new Exception(message);
                }

                List<string> result;
                // Both branches return descriptions, but they filter at different points: the
                // common branch filters after the description lookup, the other before it.
                if (isCommonGrouping)
                {
                    // Because Select runs first, the Where compares each description to the name
                    // "NONE", so NONE is dropped only when its description text is exactly that
                    // name.
                    result = Enum.GetValues(typeof(Constants.GroupingOption)).Cast<Constants.GroupingOption>().Select(v => Helpers.Utility.GetEnumDescription(v)).Where(a => !a.ToString().Equals(Constants.GroupingOption.NONE.ToString())).ToList();
                }
                else
                {
                    // Here values are filtered by enum name, removing WHERE and GROUPBY and
                    // keeping NONE, then mapped to descriptions.
                    result = Enum.GetValues(typeof(Constants.GroupingOption)).Cast<Constants.GroupingOption>().Where(a => !a.ToString().Equals(Constants.GroupingOption.WHERE.ToString()) && !a.ToString().Equals(Constants.GroupingOption.GROUPBY.ToString())).Select(v => Helpers.Utility.GetEnumDescription(v)).ToList();
                }
                return result;
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its stack trace intact, so callers
                // see the role-check message unchanged.
                throw;
            }
        }

        /// <summary>
        /// Get grouping options for pivot based on user's role
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public GroupingOptionsViewModel GetGroupingOptionsForPivot(string userId)
        {
            try
            {
                var role = Constants.EQQRole.ManageQQ;
                var level = Constants.EQQPermissionLevel.Use;
                bool hasAccess = Helpers.Utility.VerifyUserRole(userId, role, level);
                if (!hasAccess)
                {
                    string message = String.Format("Requires role level '{0} - {1}' for this action.", Helpers.Utility.GetEnumDescription(role), level.ToString());
                    throw new Exception(message);
                }

                // Pivot options exclude WHERE, GROUPBY and NONE by enum name before mapping to
                // descriptions, so the result is a subset of the non-common list above.
                List<string> result = Enum.GetValues(typeof(Constants.GroupingOption)).Cast<Constants.GroupingOption>().Where(a => !a.ToString().Equals(Constants.GroupingOption.WHERE.ToString()) && !a.ToString().Equals(Constants.GroupingOption.GROUPBY.ToString()) && !a.ToString().Equals(Constants.GroupingOption.NONE.ToString())).Select(v => Helpers.Utility.GetEnumDescription(v)).ToList();

                GroupingOptionsViewModel resultVM = new GroupingOptionsViewModel();
                resultVM.Data = result;
                return resultVM;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Dictionary<string, string> GetNewColumnDataType(string userId)
        {
            try
            {
                var role = Constants.EQQRole.ManageQQ;
                var level = Constants.EQQPermissionLevel.Use;
                bool hasAccess = Helpers.Utility.VerifyUserRole(userId, role, level);
                if (!hasAccess)
                {
                    string message = String.Format("Requires role level '{0} - {1}' for this action.", Helpers.Utility.GetEnumDescription(role), level.ToString());
                    throw new Exception(message);
                }

                // Keys are the enum member names and values their descriptions; ToDictionary
                // throws if two values produce the same name.
                Dictionary<string, string> result = Enum.GetValues(typeof(Constants.NewColumnDataType)).Cast<Constants.NewColumnDataType>().ToDictionary(a => a.ToString(), a => Helpers.Utility.GetEnumDescription(a));
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Pairs every row with every other row (O(n squared)) and throws on the first displayed
        /// output name clash; an empty list reaches the final check and throws because nothing is
        /// displayed.
        /// </summary>
        public bool ValidateColumnList(List<QuerySelectedColumnListBindingModel> model)
        {
            // Starts true and flips to false once any row has DisplayOnOutput, so true at the end
            // means no row would appear in the output.
            bool isAnyColumnCheckedDisplayOnOutput = true;
            int rowNow = 0;
            foreach (var modelNow in model)
            {
                if (modelNow.DisplayOnOutput)
                {
                    isAnyColumnCheckedDisplayOnOutput = false;
                }

                int row = 0;
                // Null or empty names become "" and the rest are lowercased, so "Price" and
                // "price" count as the same name.
                string columnNameNow = string.IsNullOrEmpty(modelNow.ColumnName) ? "" : modelNow.ColumnName.ToLower();
                string newColumnNameNow = string.IsNullOrEmpty(modelNow.NewColumnName) ? "" : modelNow.NewColumnName.ToLower();

                foreach (var model2 in model)
                {
                    // Index-based skip so a row is not compared with itself; duplicates elsewhere
                    // in the list are still compared.
                    if (rowNow == row)
                    {
                        row++;
                        continue;
                    }

                    string columnName2 = string.IsNullOrEmpty(model2.ColumnName) ? "" : model2.ColumnName.ToLower();
                    string newColumnName2 = string.IsNullOrEmpty(model2.NewColumnName) ? "" : model2.NewColumnName.ToLower();                   

                    // First check: same source column and same alias (including both empty) on two
                    // displayed rows, e.g. two rows "Price" with no alias.
                    if (columnNameNow.Equals(columnName2))
                    {
                        //Column name in the selcted list should not exists more than once. Newname/aliases must be unique.
                        if (newColumnNameNow.Equals(newColumnName2))
                        {
                            //both but not all
                            if (modelNow.DisplayOnOutput && model2.DisplayOnOutput)
                            {
                                throw new Exception(String.Format("View output field {0} is specified more than once. See Excel column: {1}", String.IsNullOrEmpty(model2.ColumnName) ? model2.NewColumnName : model2.ColumnName, model2.ExcelColumn));
                            }
                        }
                    }

                    // Second check: this row's alias equals another row's source column that has
                    // no alias, e.g. row A "Cost" aliased "price" and row B "Price" unaliased,
                    // both displayed.
                    if (newColumnNameNow.Equals(columnName2))
                    {
                        //if new name is not empty, column name is not render in output. Cannot check for duplicate.
                        if (string.IsNullOrEmpty(newColumnName2) && modelNow.DisplayOnOutput && model2.DisplayOnOutput)
                        {
                            throw new Exception(String.Format("View output field {0} is specified more than once. See Excel column: {1}", model2.ColumnName, model2.ExcelColumn));
                        }
                    }

                    // Third check applies only to aliased rows: the alias collides with another
                    // alias or with an unaliased column name; e.g. "Cost" as "total" and "Amount"
                    // as "total" fails here.
                    if (!string.IsNullOrEmpty(newColumnNameNow))
                    {
                        if (newColumnNameNow.Equals(newColumnName2) || (newColumnNameNow.Equals(columnName2) && string.IsNullOrEmpty(newColumnName2)))
                        {
                            //both but not all
                            if (modelNow.DisplayOnOutput && model2.DisplayOnOutput)
                            {
                                throw new Exception(String.Format("View output field {0} is specified more than once. See Excel column: {1}", modelNow.NewColumnName, model2.ExcelColumn));
                            }
                        }
                    }                   

                    row++;
                }
                rowNow++;
            }

            // Runs after all pairs pass, so a name clash is reported before the missing-output
            // error.
            if (isAnyColumnCheckedDisplayOnOutput)
            {
                throw new Exception("There is no column has display on output checked in column list. Please edit your view and try again.");
            }

            return true;
        }

        /// <summary>
        /// Only FromValue is required; a null or empty value throws with the condition's ColumnName
        /// in the message.
        /// </summary>
        public bool ValidateConditionList(QueryConditionListBindingModel model)
        {
            string column = model.ColumnName;
            if (String.IsNullOrEmpty(model.FromValue))
            {
                throw new Exception(String.Format("You must supply value for the selection {0}. Your work cannot be saved or processed without it.", column));
            }
            return true;
        }

        /// <summary>
        /// Each sort entry must match a column-list row by source name or alias (case-insensitive)
        /// that is not grouped as WHERE, and every such match must be displayed; an empty sort list
        /// returns true.
        /// </summary>
        public bool ValidateSortByList(List<QuerySortByListBindingModel> model, List<QuerySelectedColumnListBindingModel> columnModel)
        {
            int row = 0;
            foreach (var modelNow in model)
            {
                int rowNow = 0;
                int count = 0;
                string orderNow = string.IsNullOrEmpty(modelNow.ColumnName) ? "" : modelNow.ColumnName.ToLower();
                foreach (var model2 in model)
                {
                    if (row == rowNow)
                    {
                        rowNow++;
                        continue;
                    }

                    string order2 = string.IsNullOrEmpty(model2.ColumnName) ? "" : model2.ColumnName.ToLower();

                    if (orderNow.Equals(order2))
                    {
                        count++;
                    }

                    rowNow++;
                }

                bool exists = false;
                foreach (var columnModelNow in columnModel)
                {
                    string groupingOption = string.IsNullOrEmpty(columnModelNow.GroupingOption) ? "" : columnModelNow.GroupingOption;
                    string newColumnName = string.IsNullOrEmpty(columnModelNow.NewColumnName) ? "" : columnModelNow.NewColumnName.ToLower();
                    string columnName = string.IsNullOrEmpty(columnModelNow.ColumnName) ? "" : columnModelNow.ColumnName.ToLower();

                    // The grouping option is compared with the literal "WHERE" without
                    // lowercasing, so only that exact text excludes a row from matching.
                    if ((columnName.Equals(orderNow) || newColumnName.Equals(orderNow)) && !(groupingOption.Equals("WHERE")))
                    {
                        exists = true;
                        // Checked per matching row, so if one match is displayed and another is
                        // not, the hidden one still causes the throw.
                        if (!columnModelNow.DisplayOnOutput)
                        {
                            throw new Exception(String.Format("Invalid order column {0}. This order column must have Display On Output attribute checked in Column List.", orderNow));
                        }
                    }
                }

                // No matching row at all gives the "must be selected" error, reported with the
                // lowercased name.
                if (!exists)
                {
                    throw new Exception(String.Format("Invalid order column {0}. This order column must be selected in Column List.", orderNow));
                }

                row++;
            }
            return true;
        }

        /// <summary>
        /// Drops numberOfString + 1 trailing characters, e.g. "Report_2" with 1 gives length 8 - 1
        /// - 1 = 6, "Report"; Substring throws ArgumentOutOfRangeException when numberOfString + 1
        /// exceeds the length.
        /// </summary>
        public string TruncateQueryName(string queryName, int numberOfString)
        {
            string name = queryName.Substring(0, queryName.Length - numberOfString - 1);
            return name;
        }

        /// <summary>
        /// Builds "pQQ_" + query name + "_" + database name with spaces turned into underscores,
        /// e.g. "Sales Report" and "Main DB" give "pQQ_Sales_Report_Main_DB"; other characters pass
        /// through unchanged.
        /// </summary>
        public string GetTechnicalName(string queryName, string databaseName)
        {
            string tempName = "pQQ_" + queryName.Replace(' ', '_') + "_" + databaseName.Replace(' ', '_');
            return tempName;
        }
    }
}
