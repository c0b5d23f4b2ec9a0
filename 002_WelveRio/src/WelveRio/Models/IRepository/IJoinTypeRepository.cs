using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of JoinTypeRepositoryBase (written from JoinTypeRepositoryPostgreSQL's override).
    public interface IJoinTypeRepository
    {
        GetJoinTypesViewModel GetJoinTypes(QueryModel model);
    }
}
