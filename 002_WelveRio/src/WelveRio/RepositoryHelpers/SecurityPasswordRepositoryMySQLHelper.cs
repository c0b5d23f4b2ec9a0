/*
 * Reads and updates default password setting rows through a MySQL context, mapping entities to and
 * from view models with AutoMapper's static Mapper. Each public method creates its own context
 * from the injected factory and disposes it before returning, so no state is shared between calls.
 * The paged query first orders rows, by a reflection-checked field or else by Id. It then applies
 * Dynamic LINQ filter strings joined with AND, counts the result, and only then skips and takes
 * one page. An update first checks that the row exists and validates the default password against
 * rules carried in the same model. It then stores -1 days when expiration is off and attaches the
 * mapped entity as Modified before saving.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.MySQLContext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq.Dynamic.Core;

namespace WelveRio.RepositoryHelpers
{
    public class SecurityPasswordRepositoryMySQLHelper : ISecurityPasswordRepositoryMySQLHelper
    {
        /// <summary>
        /// Factory only; every method calls Create and wraps the context in using, so each call
        /// gets a fresh context.
        /// </summary>
        private readonly IMySQLEQQDbContext _mySQLEQQDbContext;

        public SecurityPasswordRepositoryMySQLHelper(IMySQLEQQDbContext mySQLEQQDbContext)
        {
            _mySQLEQQDbContext = mySQLEQQDbContext;
        }

        public GetSecurityPasswordsViewModel GetAllSecurityPasswordsMySQL()
        {
            using (var context = _mySQLEQQDbContext.Create())
            {

                // AsEnumerable makes the AutoMapper projection run in memory on loaded entities,
                // not in the SQL query.
                var securitypasswords = context.tqqdefaultpasswordsettings
                    .AsEnumerable()
                    .Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f))
                    .ToList();

                // No paging is applied here, so page size and total are both the row count,
                // presented as a single page.
                return new GetSecurityPasswordsViewModel()
                {
                    Data = securitypasswords,
                    ItemPerPage = securitypasswords.Count,
                    TotalItems = securitypasswords.Count,
                    CurrentPage = 1
                };
            }
        }

        public GetSecurityPasswordViewModel GetSecurityPasswordMySQL(int Id, string userId)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                var ApplicationUser = context.tqqdefaultpasswordsettings.Where(s => s.Id == Id).FirstOrDefault();

                // A missing Id throws a plain Exception instead of returning null.
                if (ApplicationUser == null)
                {
                    throw new Exception("tQQDefaultPasswordSettings is not found.");
                }
                var model = Mapper.Map<GetSecurityPasswordViewModel>(ApplicationUser);
                return model;
            }
        }

        public GetSecurityPasswordsViewModel GetSecurityPasswordsMySQL(QueryModel model, string userId)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                IQueryable<tqqdefaultpasswordsetting> SecurityPasswordsIQ = context.tqqdefaultpasswordsettings.AsQueryable();

                // An order is always applied because Entity Framework needs an ordered query
                // before Skip; falling back to Id keeps page contents stable between requests.
                if (model.Order != null)
                {
                    // BuildOrdering has already checked the field and direction, so only a real
                    // property name and a known direction reach the Dynamic LINQ string.
                    SecurityPasswordsIQ = SecurityPasswordsIQ.OrderBy(BuildOrdering(model.Order.FieldName, model.Order.Type));
                }
                else
                {
                    SecurityPasswordsIQ = SecurityPasswordsIQ.OrderBy(s => s.Id);
                }

                if (model.Filters != null && model.Filters.Count > 0)
                {
                    List<string> whereConditionStrList = new List<string>();
                    foreach (var filter in model.Filters)
                    {
                        // Filters with a null or empty value are dropped; if all are dropped, no
                        // Where is added and every row is counted.
                        if (!string.IsNullOrEmpty(filter.FilterValue))
                        {
                            var whereCondition = Utility.GetWhereConditionString(typeof(tqqdefaultpasswordsetting), filter.FieldName, filter.FilterValue);
                            whereConditionStrList.Add(whereCondition);
                        }
                    }
                    if (whereConditionStrList.Count > 0)
                    {
                        if (whereConditionStrList.Count > 1)
                        {
                            // Conditions are combined with AND, so two filters "A" and "B" become
                            // "A AND B" and a row must satisfy both.
                            var whereConditionStr = string.Join(" AND ", whereConditionStrList);
                            SecurityPasswordsIQ = SecurityPasswordsIQ.Where(whereConditionStr);
                        }
                        else
                        {
                            SecurityPasswordsIQ = SecurityPasswordsIQ.Where(whereConditionStrList[0]);
                        }
                    }
                }
                // Counted after filtering but before Skip/Take, so TotalItems is the number of
                // matching rows across all pages.
                int count = SecurityPasswordsIQ.Count();

                // Page is treated as 1-based: Page 3 with Count 10 skips 20 rows and takes rows 21
                // to 30.
                SecurityPasswordsIQ = SecurityPasswordsIQ
                                        .Skip((model.Page - 1) * model.Count)
                                        .Take(model.Count);


                var securitypasswords = SecurityPasswordsIQ
                    .AsEnumerable()
                    .Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f))
                    .ToList();

                return new GetSecurityPasswordsViewModel()
                {
                    Data = securitypasswords,
                    ItemPerPage = model.Count,
                    TotalItems = count,
                    CurrentPage = model.Page
                };
            }
        }

        public BooleanViewModel UpdateSecurityPasswordMySQL(UpdateSecurityPasswordBindingModel model, string userId)
        {
            using (var context = _mySQLEQQDbContext.Create())
            {
                var updatedObj = Mapper.Map<tqqdefaultpasswordsetting>(model);
                // Any() only asks the database whether the row exists and loads no entity, so the
                // later Attach of a second object with the same key does not collide with a
                // tracked one.
                var ApplicationUsers = context.tqqdefaultpasswordsettings.Where(s => s.Id == updatedObj.Id);
                if (!ApplicationUsers.Any())
                {
                    throw new Exception("tQQDefaultPasswordSettings is not found.");
                }
                // The password rules come from the same binding model that is being saved, so the
                // new default password is checked against the new settings.
                bool isValidatePassword = ValidatePassword(model.PasswordDefault, model);
                if (isValidatePassword == false)
                {
                    throw new Exception("Can't update Default Password Setting.");
                }
                if (model.ApplyPasswordExpiration)
                {
                    updatedObj.PasswordEffectiveDays = model.PasswordEffectiveDays;
                }
                else
                {
                    // -1 is stored as the number of days whenever expiration is switched off,
                    // whatever PasswordEffectiveDays the caller sent.
                    updatedObj.PasswordEffectiveDays = -1;
                }

                context.tqqdefaultpasswordsettings.Attach(updatedObj);
                // Marking the attached entity Modified makes SaveChanges write every mapped column
                // of the row from the binding model's values.
                context.Entry(updatedObj).State = System.Data.Entity.EntityState.Modified;

                // True when at least one row was reported as affected.
                bool bRet = context.SaveChanges() > 0;
                return new BooleanViewModel(bRet);
            }
        }

        private static string BuildOrdering(string fieldName, string type)
        {
            // The lookup ignores case and trims spaces, and the returned property.Name uses the
            // declared casing: " id " with "DESC" yields "Id DESC".
            var property = typeof(tqqdefaultpasswordsetting).GetProperty((fieldName ?? string.Empty).Trim(),
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new Exception("Invalid order field.");
            }
            var direction = (type ?? string.Empty).Trim();
            if (direction.Length == 0)
            {
                // With no direction, the bare property name is returned and Dynamic LINQ sorts
                // ascending.
                return property.Name;
            }
            // Any other direction text is rejected so that nothing beyond a known keyword is
            // appended to the ordering string.
            if (!direction.Equals("asc", StringComparison.OrdinalIgnoreCase)
                && !direction.Equals("desc", StringComparison.OrdinalIgnoreCase)
                && !direction.Equals("ascending", StringComparison.OrdinalIgnoreCase)
                && !direction.Equals("descending", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Invalid order type.");
            }
            return property.Name + " " + direction;
        }

        public bool ValidatePassword(string newDefaultPassword, UpdateSecurityPasswordBindingModel model)
        {
            // Checks run in order and stop at the first failure; "abc1" with RequireLength 6 fails
            // here. A null password throws at Length.
            if (newDefaultPassword.Length < model.RequireLength) return false;
            if (model.RequireDigit && !newDefaultPassword.Any(char.IsDigit)) return false;
            if (model.RequireLowercase && !newDefaultPassword.Any(char.IsLower)) return false;
            if (model.RequireUppercase && !newDefaultPassword.Any(char.IsUpper)) return false;

            // Only the symbols ! @ $ ? _ - count; a password whose only symbol is '#' fails when
            // RequireNonLetterOrDigit is set. One match anywhere is enough.
            Regex r = new Regex("[!@$?_-]+");
            if (model.RequireNonLetterOrDigit)
            {
                if (!r.IsMatch(newDefaultPassword))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
