using System.Collections.Generic;
using WelveRio.Helpers;

namespace WelveRio.Models.IRepository
{
    // The Utility members repositories call through UtilityWrapper (injected so they can be replaced).
    public interface IUtilityWrapper
    {
        bool VerifyUserRole(string userId, Constants.EQQRole role, Constants.EQQPermissionLevel level);
        List<string> VerifyForeignKeys(List<KeyWithTwoValuesPair> listForeignKeys);
    }
}
