using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of SystemOverviewRepositoryBase.
    public interface ISystemOverviewRepository
    {
        GetQueryOverviewViewModel GetQueryOverview(CommonEQQRequestModel model, string userId);
        GetSystemOverviewViewModel GetSystemOverview(CommonEQQRequestModel model, string userId);
        GetViewOverviewViewModel GetViewOverview(CommonEQQRequestModel model, string userId);
    }
}
