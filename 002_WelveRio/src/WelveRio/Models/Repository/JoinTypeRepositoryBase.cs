using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    // Missing in the first commit; its member is JoinTypeRepositoryPostgreSQL's override.
    public abstract class JoinTypeRepositoryBase : IJoinTypeRepository
    {
        public abstract GetJoinTypesViewModel GetJoinTypes(QueryModel model);
    }
}
