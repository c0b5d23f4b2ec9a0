using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of ConditionTypeRepositoryBase.
    public interface IConditionTypeRepository
    {
        GetConditionTypesViewModel GetConditionTypes(QueryModel model);
        GetConditionTypesViewModel GetConditionTypesByDataType(QueryModel model);
        GetConditionTypesViewModel GetForListTypes(QueryModel model);
    }
}
