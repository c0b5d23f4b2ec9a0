/*
 * Defines the contract for security-role operations: create, read one, list, update and delete,
 * each taking the calling userId alongside its input. It also supplies a static helper that sorts
 * a role query, either by a caller-chosen property of the view model or by Id when the request
 * cannot be honoured.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;

namespace WelveRio.Models.Repository
{
    public abstract class SecurityRoleRepositoryBase : ISecurityRoleRepository
    {
        public abstract CreateSecurityRoleViewModel CreateSecurityRole(CreateSecurityRoleBindingModel model, string userId);
        public abstract BooleanViewModel DeleteSecurityRole(string Id, string userId);
        public abstract GetSecurityRoleViewModel GetSecurityRole(string Id, string userId);
        public abstract GetSecurityRolesViewModel GetSecurityRoles(QueryModel model, string userId);
        public abstract BooleanViewModel UpdateSecurityRole(UpdateSecurityRoleBindingModel model, string userId);

        // The roles sorted by a property of GetSecurityRoleViewModel, asc or desc, as the query asks; else by Id.
        protected static IQueryable<GetSecurityRoleViewModel> OrderRoles(IQueryable<GetSecurityRoleViewModel> roles, OrderModel order)
        {
            if (order != null)
            {
                var orderFieldName = Convert.ToString(order.FieldName);
                // The lookup trims the name and ignores case, so " name " resolves to the Name
                // property; a blank or unknown name leaves orderProperty null, which falls through
                // to the Id sort.
                var orderProperty = string.IsNullOrWhiteSpace(orderFieldName) ? null : typeof(GetSecurityRoleViewModel).GetProperty(orderFieldName.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                var orderType = (Convert.ToString(order.Type) ?? string.Empty).Trim().ToLowerInvariant();
                // Only these five direction words are accepted, compared after trimming and
                // lower-casing, so "DESC" passes as "desc" while a word such as "up" falls through
                // to the Id sort.
                bool validOrderType = orderType == "" || orderType == "asc" || orderType == "ascending" || orderType == "desc" || orderType == "descending";
                if (orderProperty != null && validOrderType)
                {
                    // The reflected property's own name is used, not the raw input, so the dynamic
                    // string holds only a real property name and a listed direction word; an empty
                    // direction gives "Name ", which sorts ascending.
                    return roles.OrderBy(orderProperty.Name + " " + orderType);
                }
            }
            return roles.OrderBy(s => s.Id);
        }
    }
}
