using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The view builder: the members of ManageViewRepositoryBase that its callers use.
    public interface IManageViewRepository
    {
        GenerateCreatedViewViewModel GenerateView(GenerateCreatedViewBindingModel model, string userId);
        GetCreatedViewDetailViewModel GetDetailCreatedView(int id, CommonEQQRequestModel model, string userId);
        GetImportedViewDetailViewModel GetDetailImportedView(int id, CommonEQQRequestModel model, string userId);
    }
}
