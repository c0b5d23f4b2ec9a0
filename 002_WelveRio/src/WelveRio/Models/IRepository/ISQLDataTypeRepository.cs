using WelveRio.Models.DataControllerModels;

namespace WelveRio.Models.IRepository
{
    // The public members of SQLDataTypeRepositoryBase.
    public interface ISQLDataTypeRepository
    {
        GetSQLDataTypesViewModel GetDataTypes(QueryModel model);
    }
}
