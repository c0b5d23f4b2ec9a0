/*
 * Abstract base that database-specific data type repositories implement to serve
 * ISQLDataTypeRepository.
 */
#region

using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

#endregion

namespace WelveRio.Models.Repository
{
    public abstract class SQLDataTypeRepositoryBase : ISQLDataTypeRepository
    {
        public abstract GetSQLDataTypesViewModel GetDataTypes(QueryModel model);
    }
}
