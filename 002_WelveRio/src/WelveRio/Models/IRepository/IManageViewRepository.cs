using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The view builder: the public members of ManageViewRepositoryBase.
    public interface IManageViewRepository
    {
        string TruncateViewName(string viewName, int numberOfString);
        string GetTechnicalName(string viewName, string databaseName);
        bool ValidateColumnList(List<ViewColumnListBindingModel> model);
        bool ValidateConditionList(ViewConditionListBindingModel model);
        string ExtractSelectQuery(string sql);
        BooleanViewModel ActivateView(UpdateViewStatusBindingModel model, string userId);
        CloneCreatedViewViewModel CloneView(CloneCreatedViewBindingModel model, string userId);
        AddCreatedViewViewModel CreateBasicInformation(AddCreatedViewBindingModel model, string userId);
        CreateImportedViewViewModel CreateImportedView(ImportViewBindingModel model, string userId);
        DefineClauseDataTypeColumnViewModel CheckDefineClauseDataType(DefineClauseDataTypeColumnsBindingModel model, string userId);
        Task<ExportTestViewResultViewModel> ExportTestViewResult(ExportTestViewResultBindingModel model, string userId, CancellationToken cancellationToken);
        GenerateCreatedViewViewModel GenerateView(GenerateCreatedViewBindingModel model, string userId);
        GetColumnsForTableDefineOnClauseViewModel GetColumnsForTableDefineClause(GetColumnForTableDefineOnClauseBindingModel model, string userId);
        GetCreatedViewDetailViewModel GetDetailCreatedView(int id, CommonEQQRequestModel model, string userId);
        GetImportedViewDetailViewModel GetDetailImportedView(int id, CommonEQQRequestModel model, string userId);
        ImportedViewInfoViewModel GetImportViewInfoFromUploadFile(ImportViewBindingModel model, string userId);
        GetViewsManageViewModel GetManageViews(QueryModel model, string userId);
        GetOnClauseRelationshipsViewModel GetOnClausesForTable(GetOnClauseBindingModel model, string userId);
        GetViewsToUseViewModel GetViewsToUse(CommonEQQRequestModel model, int sqlExecId, string userId);
        BooleanViewModel InactivateView(UpdateViewStatusBindingModel model, string userId);
        BooleanViewModel SaveAllView(UpdateViewStatusBindingModel model, string userId);
        Task<ViewResultViewModel> TestView(TestViewBindingModel model, string userId, CancellationToken cancellationToken);
        UpdateBasicInformationViewModel UpdateBasicInformation(UpdateCreatedViewBindingModel model, string userId);
        UpdateViewColumnsListViewModel UpdateColumnList(UpdateCreatedViewBindingModel model, string userId);
        UpdateViewConditionsListViewModel UpdateConditionList(UpdateCreatedViewBindingModel model, string userId);
        UpdateImportedViewViewModel UpdateImportedView(ImportViewBindingModel model, string userId);
        UpdateViewTablesListViewModel UpdateTableList(UpdateCreatedViewBindingModel model, string userId);
        BooleanViewModel UpdateViewStatus(UpdateViewStatusBindingModel model, string userId);
        BooleanViewModel VoidView(UpdateViewStatusBindingModel model, string userId);
    }
}
