/*
 * Declares the setting query type operations a repository must offer (create, fetch one or many,
 * fetch by database, update, delete, assign and unassign) and leaves every body to subclasses, so
 * the class holds no state and sets no call order.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using System.Web.Routing;

namespace WelveRio.Models.Repository
{
    /// <summary>
    /// A non-abstract subclass must override all eight members before it can be created.
    /// </summary>
    public abstract class SettingQueryTypeRepositoryBase : ISettingQueryTypeRepository
    {
        public abstract BooleanViewModel AssignQueryType(AssignQueryTypeBindingModel model, string userId);
        public abstract CreateSettingQueryTypeViewModel CreateSettingQueryType(CreateSettingQueryTypeBindingModel model, string userId);
        public abstract BooleanViewModel DeleteSettingQueryType(int Id, string userId);
        public abstract GetSettingQueryTypeViewModel GetSettingQueryType(int Id, string userId);
        /// <summary>
        /// This is the only member that takes no user id argument.
        /// </summary>
        public abstract GetSettingQueryTypesViewModel GetSettingQueryTypeByDatabase(CommonEQQRequestModel model);
        public abstract GetSettingQueryTypesViewModel GetSettingQueryTypes(QueryModel model, string userId);
        public abstract BooleanViewModel UnassignQueryType(UnAssignQueryTypeBindingModel model, string userId);
        public abstract BooleanViewModel UpdateSettingQueryType(UpdateSettingQueryTypeBindingModel model, string userId);
    }
}
