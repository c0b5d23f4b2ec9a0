/*
 * Declares an abstract base for ISystemOverviewRepository that implements nothing itself: a
 * subclass must supply each of the three overview methods, which take a request model and a user
 * id.
 */
using WelveRio.Models;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System.Linq.Dynamic.Core;
using System.Web;

namespace WelveRio.Models.Repository
{
    public abstract class SystemOverviewRepositoryBase : ISystemOverviewRepository
    {
        public abstract GetQueryOverviewViewModel GetQueryOverview(CommonEQQRequestModel model, string userId);

        public abstract GetSystemOverviewViewModel GetSystemOverview(CommonEQQRequestModel model, string userId);

        public abstract GetViewOverviewViewModel GetViewOverview(CommonEQQRequestModel model, string userId);
    }
}
