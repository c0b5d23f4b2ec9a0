using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of SettingQueryTypeRepositoryBase.
    public interface ISettingQueryTypeRepository
    {
        BooleanViewModel AssignQueryType(AssignQueryTypeBindingModel model, string userId);
        CreateSettingQueryTypeViewModel CreateSettingQueryType(CreateSettingQueryTypeBindingModel model, string userId);
        BooleanViewModel DeleteSettingQueryType(int Id, string userId);
        GetSettingQueryTypeViewModel GetSettingQueryType(int Id, string userId);
        GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabase(CommonEQQRequestModel model);
        GetSettingQueryTypesViewModel GetSettingQueryTypes(QueryModel model, string userId);
        BooleanViewModel UnassignQueryType(UnAssignQueryTypeBindingModel model, string userId);
        BooleanViewModel UpdateSettingQueryType(UpdateSettingQueryTypeBindingModel model, string userId);
    }
}
