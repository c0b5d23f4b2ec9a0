using System.Collections.Generic;

namespace WelveRio.Models.IRepositoryHelpers
{
    // PostgreSQL helpers of the query builder (ManageQueryRepositoryPostgreSQLHelper).
    public interface IManageQueryRepositoryPostgreSQLHelper
    {
        List<string> GetFunctionParameters(string functionName);
        Dictionary<string, object> GetNpgsqlDbTypeAndValue(string dataType, string value);
    }
}
