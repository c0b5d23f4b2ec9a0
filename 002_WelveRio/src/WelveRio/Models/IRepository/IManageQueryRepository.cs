using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The query builder: the members of ManageQueryRepositoryBase that its callers use.
    public interface IManageQueryRepository
    {
        GenerateCreatedQueryViewModel GenerateQuery(GenerateCreatedQueryBindingModel model, string userId);
        GetCreatedQueryDetailViewModel GetDetailCreatedQuery(int id, CommonEQQRequestModel model, string userId);
    }
}
