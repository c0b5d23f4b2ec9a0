/*
 * Abstract base through which database-specific status repositories implement IStatusRepository.
 */
#region

using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

#endregion

namespace WelveRio.Models.Repository
{
    public abstract class StatusRepositoryBase : IStatusRepository
    {
        public abstract GetStatusViewsModel GetStatuses();
    }
}
