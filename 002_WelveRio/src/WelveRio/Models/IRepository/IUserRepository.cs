using System.Collections.Generic;
using WelveRio.Models.ModelContexts.Identity;

namespace WelveRio.Models.IRepository
{
    // The public members of UserRepository.
    public interface IUserRepository
    {
        AspNetUser GetUserByName(string name);
        AspNetUser GetUserById(string userId);
        IList<string> GetRolesOfUser(string userId);
        bool IsInRole(string userId, string roleName);
    }
}
