using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The query builder: the public members of ManageQueryRepositoryBase.
    public interface IManageQueryRepository
    {
        BooleanViewModel ActivateQuery(UpdateQueryStatusBindingModel model, string userId);
        CloneCreatedQueryViewModel CloneQuery(CloneCreatedQueryBindingModel model, string userId);
        AddCreatedQueryViewModel CreateBasicInformation(AddCreatedQueryBindingModel model, string userId);
        Task<UseQueryResultViewModel> ExecuteQuery(ParameterModel model, string userId, CancellationToken cancellationToken);
        Task<ExportQueryResultViewModel> ExportQueryResult(ExportQueryResultBindingModel model, string userId, CancellationToken cancellationToken);
        GenerateCreatedQueryViewModel GenerateQuery(GenerateCreatedQueryBindingModel model, string userId);
        QueryViewToUseViewModel GetColumnsOfView(QueryViewToUseBindingModel model, string userId);
        GetCreatedQueryDetailViewModel GetDetailCreatedQuery(int id, CommonEQQRequestModel model, string userId);
        GetQueriesManageViewModel GetManageQueries(QueryModel model, string userId);
        GetUseQueryDetailViewModel GetQueryParameterDetail(int key, string userId);
        BooleanViewModel InactivateQuery(UpdateQueryStatusBindingModel model, string userId);
        BooleanViewModel SaveAllQuery(UpdateQueryStatusBindingModel model, string userId);
        UpdateQueryBasicInformationViewModel UpdateBasicInformation(UpdateCreatedQueryBindingModel model, string userId);
        UpdateQueryColumnsListViewModel UpdateColumnList(UpdateCreatedQueryBindingModel model, string userId);
        UpdateQueryConditionsListViewModel UpdateConditionList(UpdateCreatedQueryBindingModel model, string userId);
        UpdateQueryEpilogueViewModel UpdateEpilogue(UpdateCreatedQueryBindingModel model, string userId);
        UpdateQueryParametersListViewModel UpdateParameterList(UpdateCreatedQueryBindingModel model, string userId);
        BooleanViewModel UpdateQueryStatus(UpdateQueryStatusBindingModel model, string userId);
        BooleanViewModel UpdateQueryType(UpdateQueryTypeBindingModel model, string userId);
        UpdateQuerySortsByListViewModel UpdateSortByList(UpdateCreatedQueryBindingModel model, string userId);
        BooleanViewModel VoidQuery(UpdateQueryStatusBindingModel model, string userId);
        List<string> GetCIROptions(string userId);
        List<string> GetGroupingOptions(bool isCommonGrouping, string userId);
        GroupingOptionsViewModel GetGroupingOptionsForPivot(string userId);
        Dictionary<string, string> GetNewColumnDataType(string userId);
        bool ValidateColumnList(List<QuerySelectedColumnListBindingModel> model);
        bool ValidateConditionList(QueryConditionListBindingModel model);
        bool ValidateSortByList(List<QuerySortByListBindingModel> model, List<QuerySelectedColumnListBindingModel> columnModel);
        string TruncateQueryName(string queryName, int numberOfString);
        string GetTechnicalName(string queryName, string databaseName);
    }
}
