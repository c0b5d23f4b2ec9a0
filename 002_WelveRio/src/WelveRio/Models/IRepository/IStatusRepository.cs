using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of StatusRepositoryBase.
    public interface IStatusRepository
    {
        GetStatusViewsModel GetStatuses();
    }
}
