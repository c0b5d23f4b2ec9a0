using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    // The base of JoinTypeRepositoryPostgreSQL: the member it overrides.
    public abstract class JoinTypeRepositoryBase : IJoinTypeRepository
    {
        public abstract GetJoinTypesViewModel GetJoinTypes(QueryModel model);
    }
}
