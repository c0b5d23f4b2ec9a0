/*
 * Reads and updates the SQL Server default password settings rows. Each method opens a fresh
 * context from the injected factory and disposes it on return. Entities are mapped to view models
 * with AutoMapper after the rows are loaded. The paged read builds its ordering and filters as
 * Dynamic LINQ strings, orders by GetOrderExpression or by Id, and counts before paging. The
 * update checks that the row exists and that the submitted default password meets the submitted
 * rules before saving the whole entity.
 */
using AutoMapper;
using WelveRio.Helpers;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.SQLServerContext;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Text.RegularExpressions;

namespace WelveRio.RepositoryHelpers
{
    public class SecurityPasswordRepositoryMSSQLHelper : ISecurityPasswordRepositoryMSSQLHelper
    {
        private readonly ISQLServerEQQDbContext _sQLServerEQQDbContext;

        public SecurityPasswordRepositoryMSSQLHelper(ISQLServerEQQDbContext sQLServerEQQDbContext)
        {
            _sQLServerEQQDbContext = sQLServerEQQDbContext;
        }

        public GetSecurityPasswordsViewModel GetAllSecurityPasswordsMSSQL()
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // AsEnumerable pulls every row into memory first because the AutoMapper call
                // inside Select cannot be translated into SQL. The result is reported as a single
                // page holding all items.
                List<GetSecurityPasswordViewModel> passwordSettings = context.tQQDefaultPasswordSettings.AsEnumerable()
                        .Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f)).ToList();

                return new GetSecurityPasswordsViewModel
                {
                    Data = passwordSettings,
                    ItemPerPage = passwordSettings.Count,
                    TotalItems = passwordSettings.Count,
                    CurrentPage = 1
                };
            }
        }

        public GetSecurityPasswordViewModel GetSecurityPasswordMSSQL(int Id, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                // An unknown Id throws a plain Exception rather than returning null.
                var securityPassword = context.tQQDefaultPasswordSettings.Where(s => s.Id == Id).FirstOrDefault();

                if (securityPassword == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "tQQDefaultPasswordSettings"));
                }

                GetSecurityPasswordViewModel result = Mapper.Map<GetSecurityPasswordViewModel>(securityPassword);
                return result;
            }
        }

        public GetSecurityPasswordsViewModel GetSecurityPasswordsMSSQL(QueryModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                var securityPasswords = context.tQQDefaultPasswordSettings.AsQueryable();

                // A non-null Order sorts by a Dynamic LINQ string from GetOrderExpression, which
                // throws ArgumentException for an unknown field or direction; otherwise rows are
                // sorted by Id. Some order is always applied because Entity Framework requires an
                // ordered query before Skip.
                if (model.Order != null)
                {
                    securityPasswords = securityPasswords.OrderBy(GetOrderExpression(Convert.ToString(model.Order.FieldName), Convert.ToString(model.Order.Type)));
                }
                else
                {
                    securityPasswords = securityPasswords.OrderBy(s => s.Id);
                }

                // Apply filter
                if (model.Filters != null && model.Filters.Count > 0)
                {
                    var lstFilterQuery = new List<string>();
                    foreach (var modelFilter in model.Filters)
                    {
                        // Filters with a null or empty FilterValue are skipped. Each remaining
                        // filter becomes a Dynamic LINQ condition string, and all of them are
                        // joined with AND, so a row must satisfy every filter.
                        if (!String.IsNullOrEmpty(modelFilter.FilterValue))
                        {
                            var filterQuery = Utility.GetWhereConditionString(typeof(tQQDefaultPasswordSetting), modelFilter.FieldName, modelFilter.FilterValue, null);
                            lstFilterQuery.Add(filterQuery);
                        }
                    }

                    if (lstFilterQuery.Count > 0)
                    {
                        if (lstFilterQuery.Count > 1)
                        {
                            String completeWhereFilter = String.Join(" AND ", lstFilterQuery);
                            securityPasswords = securityPasswords.Where(completeWhereFilter);
                        }
                        else
                        {
                            securityPasswords = securityPasswords.Where(lstFilterQuery[0]);
                        }
                    }
                }

                // The total is counted after filtering but before paging, so it reflects all
                // matching rows, not just this page.
                var totalItems = securityPasswords.Count();

                // Page is 1-based: Page 3 with Count 10 skips 20 rows and takes rows 21 to 30.
                securityPasswords = securityPasswords.Skip((model.Page - 1) * model.Count).Take(model.Count);

                List<GetSecurityPasswordViewModel> passwordSettings = securityPasswords.AsEnumerable()
                        .Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f)).ToList();

                return new GetSecurityPasswordsViewModel
                {
                    Data = passwordSettings,
                    ItemPerPage = model.Count,
                    TotalItems = totalItems,
                    CurrentPage = model.Page
                };
            }
        }

        public BooleanViewModel UpdateSecurityPasswordMSSQL(UpdateSecurityPasswordBindingModel model, string userId)
        {
            using (var context = _sQLServerEQQDbContext.Create())
            {
                var updatedObj = Mapper.Map<tQQDefaultPasswordSetting>(model);

                // AsNoTracking keeps this existence check from tracking a second instance with the
                // same key, which would make the later Attach of updatedObj fail.
                var securityPassword = context.tQQDefaultPasswordSettings.AsNoTracking().Where(s => s.Id == updatedObj.Id).FirstOrDefault();

                if (securityPassword == null)
                {
                    throw new Exception(String.Format("{0} is not found.", "tQQDefaultPasswordSettings"));
                }

                bool validate = ValidatePassword(model.PasswordDefault, model);
                if (!validate)
                {
                    throw new Exception("Can't update Default Password Setting.");
                }

                // When expiration is off, PasswordEffectiveDays is stored as -1 whatever value was
                // submitted.
                if (model.ApplyPasswordExpiration)
                {
                    updatedObj.PasswordEffectiveDays = model.PasswordEffectiveDays;
                }
                else
                {
                    updatedObj.PasswordEffectiveDays = -1;
                }

                context.tQQDefaultPasswordSettings.Attach(updatedObj);
                // Marking the attached entity Modified makes SaveChanges update all its columns.
                // The result is true when at least one row was written.
                context.Entry(updatedObj).State = EntityState.Modified;
                bool result = context.SaveChanges() > 0;

                return new BooleanViewModel(result);
            }
        }

        /// <summary>
        /// Builds a Dynamic LINQ ordering string after matching the field case-insensitively
        /// against the entity's public properties, and returns the property's declared name. For
        /// example, fieldName " id " with type "Desc" gives "Id Desc", and an empty type gives just
        /// "Id". Only asc, ascending, desc or descending, in any letter case, are accepted as a
        /// direction, so no other text reaches the query.
        /// </summary>
        private static string GetOrderExpression(string fieldName, string type)
        {
            PropertyInfo property = typeof(tQQDefaultPasswordSetting).GetProperty((fieldName ?? String.Empty).Trim(),
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                throw new ArgumentException(String.Format("'{0}' is not a sortable field.", fieldName));
            }

            string direction = (type ?? String.Empty).Trim();
            if (direction.Length == 0)
            {
                return property.Name;
            }

            string[] directions = { "asc", "ascending", "desc", "descending" };
            if (!directions.Contains(direction, StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException(String.Format("'{0}' is not a valid sort direction.", type));
            }

            return property.Name + " " + direction;
        }

        /// <summary>
        /// Checks the new default password against the rule values submitted in the same model, not
        /// the stored ones. Any failed rule returns false, which the update turns into an
        /// exception.
        /// </summary>
        private bool ValidatePassword(string newDefaultPassword, UpdateSecurityPasswordBindingModel model)
        {
            if (newDefaultPassword.Length < model.RequireLength)
                return false;

            if (model.RequireDigit && !newDefaultPassword.Any(char.IsDigit))
                return false;

            if (model.RequireLowercase && !newDefaultPassword.Any(char.IsLower))
                return false;

            if (model.RequireUppercase && !newDefaultPassword.Any(char.IsUpper))
                return false;

            // Only the six characters ! @ $ ? _ - count as non-letter-or-digit, so with that rule
            // on "Abc#123" fails while "Abc_123" passes.
            Regex nonLetterOrDigitPattern = new Regex("[!@$?_-]+");
            if (model.RequireNonLetterOrDigit && !nonLetterOrDigitPattern.IsMatch(newDefaultPassword))
            {
                return false;
            }

            return true;
        }
    }
}
