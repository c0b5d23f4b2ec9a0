using System.Collections.Generic;

namespace WelveRio.Models.IRepositoryHelpers
{
    // PostgreSQL function metadata and parameter typing for running saved queries (ManageQueryRepositoryPostgreSQLHelper).
    public interface IManageQueryRepositoryPostgreSQLHelper
    {
        List<string> GetFunctionParameters(string functionName);
        Dictionary<string, object> GetNpgsqlDbTypeAndValue(string dataType, string value);
    }
}
