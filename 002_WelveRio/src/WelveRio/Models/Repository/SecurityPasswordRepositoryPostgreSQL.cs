/*
 * Serves the default password settings from PostgreSQL. Create and delete throw
 * NotSupportedException. Reads and updates first check the caller with Utility.VerifyUserRole:
 * reads need SecurityAdmin at View level, and updates need it at Use level. After that check, they
 * pass the work to a helper object. The private helpers in the region each open their own
 * PostgreSQLEQQueryEntities context for one call. They map rows to view models with AutoMapper and
 * use dynamic LINQ strings for sorting and filtering.
 */
using AutoMapper;
using WelveRio.Helpers;
using static WelveRio.Helpers.Constants;
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepositoryHelpers;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.RepositoryHelpers;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;

namespace WelveRio.Models.Repository
{
	public class SecurityPasswordRepositoryPostgreSQL : SecurityPasswordRepositoryBase
	{
		/// <summary>
		/// Built once for each repository instance, so every call on that instance goes through the
		/// same helper and the same context.
		/// </summary>
		private readonly ISecurityPasswordRepositoryPostgreSQLHelper _securityPasswordHelper = new SecurityPasswordRepositoryPostgreSQLHelper(new PostgreSQLEQQDbContext());

		public override CreateSecurityPasswordViewModel CreateSecurityPassword(CreateSecurityPasswordBindingModel model, string userId)
		{
			throw new NotSupportedException();
		}

		public override BooleanViewModel DeleteSecurityPassword(int Id, string userId)
		{
			throw new NotSupportedException();
		}

		public override GetSecurityPasswordViewModel GetDefaultSecurityPassword()
		{
			try
			{
				// Returns the first mapped row of the full settings list. If the helper returns no
				// list the result is null, and an empty list also gives null through
				// FirstOrDefault.
				var securityPasswordForSearchUser = _securityPasswordHelper.GetAllSecurityPasswordsPostgreSQL();

				if (securityPasswordForSearchUser != null)

					return _securityPasswordHelper.GetAllSecurityPasswordsPostgreSQL().Data.FirstOrDefault();

				return null;
			}
			catch (Exception)
			{
				// A bare throw rethrows the exception and keeps its original stack trace.
				throw;
			}
		}

		public override GetSecurityPasswordViewModel GetSecurityPassword(int Id, string userId)
		{
			try
			{
				// A caller without this role and level gets a plain Exception whose message names
				// the role description and the level.
				EQQRole role = EQQRole.SecurityAdmin;
				EQQPermissionLevel level = EQQPermissionLevel.View;
				bool isUserAllwoedToAccess = Utility.VerifyUserRole(userId, role, level);
				if (!isUserAllwoedToAccess)
				{
					string needRoleError = $"Requires role level '{Utility.GetEnumDescription(role)} - {level.ToString()}' for this action.";
					throw new Exception(needRoleError);
				}

				return _securityPasswordHelper.GetSecurityPasswordPostgreSQL(Id, userId);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public override GetSecurityPasswordsViewModel GetSecurityPasswords(QueryModel model, string userId)
		{
			try
			{
				EQQRole role = EQQRole.SecurityAdmin;
				EQQPermissionLevel level = EQQPermissionLevel.View;
				bool isUserAllwoedToAccess = Utility.VerifyUserRole(userId, role, level);
				if (!isUserAllwoedToAccess)
				{
					string needRoleError = $"Requires role level '{Utility.GetEnumDescription(role)} - {level.ToString()}' for this action.";
					throw new Exception(needRoleError);
				}

				// GetAll returns every row as one page, so paging, ordering and filters in the
				// model are not applied.
				if (model.GetAll)
				{
					return _securityPasswordHelper.GetAllSecurityPasswordsPostgreSQL();
				}

				return _securityPasswordHelper.GetSecurityPasswordsPostgreSQL(model, userId);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public override BooleanViewModel UpdateSecurityPassword(UpdateSecurityPasswordBindingModel model, string userId)
		{
			try
			{
				EQQRole role = EQQRole.SecurityAdmin;
				// Changing the settings needs the Use level, while reading only needs View.
				EQQPermissionLevel level = EQQPermissionLevel.Use;
				bool isUserAllwoedToAccess = Utility.VerifyUserRole(userId, role, level);
				if (!isUserAllwoedToAccess)
				{
					string needRoleError = $"Requires role level '{Utility.GetEnumDescription(role)} - {level.ToString()}' for this action.";
					throw new Exception(needRoleError);
				}

				return _securityPasswordHelper.UpdateSecurityPasswordPostgreSQL(model, userId);
			}
			catch (Exception)
			{
				throw;
			}
		}

		#region Helpers Method
		private GetSecurityPasswordsViewModel GetAllSecurityPasswordsPostgreSQL()
		{
			using (var dbContext = new PostgreSQLEQQueryEntities())
			{
				// AsEnumerable loads the rows into memory before Mapper.Map runs, because the
				// mapping can't be turned into SQL. ItemPerPage and TotalItems both equal the row
				// count, so 3 rows make one page of 3.
				var securityPasswordQuery = dbContext.tQQDefaultPasswordSettings.AsEnumerable().Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f)).ToList();

				return new GetSecurityPasswordsViewModel()
				{
					Data = securityPasswordQuery,
					ItemPerPage = securityPasswordQuery.Count,
					TotalItems = securityPasswordQuery.Count,
					CurrentPage = 1
				};
			}
		}

		private BooleanViewModel UpdateSecurityPasswordPostgreSQL(UpdateSecurityPasswordBindingModel model, string userId)
		{
			using (var dbContext = new PostgreSQLEQQueryEntities())
			{
				// The model is mapped to a new entity that is attached rather than loaded, so the
				// saved row takes the mapped values from the model.
				var updatedObj = Mapper.Map<tQQDefaultPasswordSetting>(model);

				var pwdSettings = dbContext.tQQDefaultPasswordSettings
						.Where(s => s.Id == updatedObj.Id);

				// The row must exist, so a missing Id throws before anything is attached.
				if (!pwdSettings.Any())
				{
					throw new Exception($"{nameof(dbContext.tQQDefaultPasswordSettings)} is not found.");
				}

				// This call resolves to the private ValidatePassword of this class and checks the
				// model's own default password against the rule flags in that same model.
				var isValid = ValidatePassword(model.PasswordDefault, model);
				if(!isValid)
				{
					throw new Exception("Can't update Default Password Setting.");
				}

				if(model.ApplyPasswordExpiration)
				{
					updatedObj.PasswordEffectiveDays = model.PasswordEffectiveDays;
				}
				else
				{
					// -1 is stored as PasswordEffectiveDays when expiration is turned off.
					updatedObj.PasswordEffectiveDays = -1;
				}

				dbContext.tQQDefaultPasswordSettings.Attach(updatedObj);
				// Marking the entity Modified makes SaveChanges write an UPDATE. SaveChanges
				// returns the number of affected rows, so the result is true when at least one row
				// changed.
				dbContext.Entry(updatedObj).State = EntityState.Modified;
				var result = dbContext.SaveChanges() > 0;
				return new BooleanViewModel(result);
			}
		}

		private GetSecurityPasswordsViewModel GetSecurityPasswordsPostgreSQL(QueryModel model, string userId)
		{
			using (var dbContext = new PostgreSQLEQQueryEntities())
			{
				var result = dbContext.tQQDefaultPasswordSettings
								.AsQueryable();

				// The dynamic order string is used only when IsValidOrder accepts both the field
				// and the direction; otherwise rows are ordered by Id. LINQ to Entities needs an
				// ordering in place before Skip can run.
				if (model.Order != null && IsValidOrder(model.Order.FieldName, $"{model.Order.Type}"))
				{
					result = result.OrderBy($"{model.Order.FieldName} {model.Order.Type}");
				}
				else
				{
					result = result.OrderBy(s => s.Id);
				}

				int total = 0;
				List<GetSecurityPasswordViewModel> tblSecurityPasswords = null;

				if (model.Filters != null && model.Filters.Count > 0)
				{
					List<string> scriptFilter = new List<string>();

					foreach (var filterByCol in model.Filters)
					{
						// Filters with empty values are skipped. Each remaining filter becomes a
						// where string built from the entity type, the field name and the value.
						if (!string.IsNullOrEmpty(filterByCol.FilterValue))
						{
							var where = Utility.GetWhereConditionString(typeof(tQQDefaultPasswordSetting), filterByCol.FieldName, filterByCol.FilterValue);
							scriptFilter.Add(where);
						}
					}

					if (scriptFilter.Count > 0)
					{
						// Two or more conditions are joined with AND into one expression, and a
						// single condition is applied as it is.
						if (scriptFilter.Count > 1)
						{
							var strWhere = string.Join(" AND ", scriptFilter);
							result = result.Where(strWhere);
						}
						else
						{
							result = result.Where(scriptFilter[0]);
						}
					}
				}

				// The total is counted after filtering and before paging, so it covers every
				// matching row and not just the current page.
				total = result.Count();

				// Page numbers start at 1: with Page 3 and Count 10, the first 20 rows are skipped
				// and the next 10 are taken.
				result = result.Skip((model.Page - 1) * model.Count)
								.Take(model.Count);

				tblSecurityPasswords = result.AsEnumerable().Select(f => Mapper.Map<GetSecurityPasswordViewModel>(f)).ToList();

				return new GetSecurityPasswordsViewModel()
				{
					Data = tblSecurityPasswords,
					ItemPerPage = model.Count,
					TotalItems = total,
					CurrentPage = model.Page
				};
			}
		}
		private GetSecurityPasswordViewModel GetSecurityPasswordPostgreSQL(int Id, string userId)
		{
			using (var dbContext = new PostgreSQLEQQueryEntities())
			{
				var securityPasswordSingle = dbContext.tQQDefaultPasswordSettings.FirstOrDefault(s => s.Id == Id);
				// An unknown Id throws instead of returning null.
				if (securityPasswordSingle == null)
				{
					throw new Exception($"{nameof(dbContext.tQQDefaultPasswordSettings)} is not found.");
				}

				var queryResult = Mapper.Map<GetSecurityPasswordViewModel>(securityPasswordSingle);

				return queryResult;
			}
		}

		private static bool IsValidOrder(string fieldName, string direction)
		{
			// The field name is matched against the public instance properties of the entity,
			// ignoring case, so "id" matches Id.
			if (string.IsNullOrEmpty(fieldName) || typeof(tQQDefaultPasswordSetting).GetProperty(fieldName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) == null)
				return false;

			string[] directions = { "asc", "ascending", "desc", "descending" };
			// A blank direction is accepted. Otherwise the direction is trimmed and lowercased,
			// then it must be one of four words, so " DESC " passes.
			return string.IsNullOrWhiteSpace(direction) || directions.Contains(direction.Trim().ToLowerInvariant());
		}

		/// <summary>
		/// Runs the same ordered checks as the base method, and this class's own update calls this
		/// copy.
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

			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[!@$?_-]+");
			if (model.RequireNonLetterOrDigit && !regex.IsMatch(newDefaultPassword))
			{
				return false;
			}

			return true;
		}

		#endregion

	}
}
