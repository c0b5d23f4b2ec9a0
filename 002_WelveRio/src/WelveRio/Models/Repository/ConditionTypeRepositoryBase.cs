/*
 * Abstract base for IConditionTypeRepository that leaves all three queries, each taking a
 * QueryModel and returning GetConditionTypesViewModel, to a database-specific subclass.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public abstract class ConditionTypeRepositoryBase : IConditionTypeRepository
    {
        public abstract GetConditionTypesViewModel GetConditionTypes(QueryModel model);
        public abstract GetConditionTypesViewModel GetConditionTypesByDataType(QueryModel model);
        public abstract GetConditionTypesViewModel GetForListTypes(QueryModel model);
    }
}
