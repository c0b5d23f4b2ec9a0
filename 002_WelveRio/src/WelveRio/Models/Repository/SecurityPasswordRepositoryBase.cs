/*
 * Defines the shared contract for security-password repositories: derived classes supply the
 * create, delete, read and update operations, while ValidatePassword is implemented here once and
 * checks a candidate password against the rule flags carried by an update model.
 */
using WelveRio.Models.DataControllerModels;
using WelveRio.Models.IRepository;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace WelveRio.Models.Repository
{
	public abstract class SecurityPasswordRepositoryBase : ISecurityPasswordRepository
	{
		public abstract CreateSecurityPasswordViewModel CreateSecurityPassword(CreateSecurityPasswordBindingModel model, string userId);

		public abstract BooleanViewModel DeleteSecurityPassword(int Id, string userId);

		public abstract GetSecurityPasswordViewModel GetDefaultSecurityPassword();

		public abstract GetSecurityPasswordViewModel GetSecurityPassword(int Id, string userId);

		public abstract GetSecurityPasswordsViewModel GetSecurityPasswords(QueryModel model, string userId);

		public abstract BooleanViewModel UpdateSecurityPassword(UpdateSecurityPasswordBindingModel model, string userId);

		/// <summary>
		/// Applies the checks in order (length, digit, lowercase, uppercase, special character) and
		/// returns false at the first one that fails; for example, with RequireLength 8 the
		/// password "abc" fails at once. A null password throws when its Length is read.
		/// </summary>
		public bool ValidatePassword(string newDefaultPassword, UpdateSecurityPasswordBindingModel model)
		{

			if (newDefaultPassword.Length < model.RequireLength)
				return false;

			if (model.RequireDigit && !newDefaultPassword.Any(char.IsDigit))
				return false;

			if (model.RequireLowercase && !newDefaultPassword.Any(char.IsLower))
				return false;

			if (model.RequireUppercase && !newDefaultPassword.Any(char.IsUpper))
				return false;

			// The password passes this check if it has at least one of the characters ! @ $ ? _ or
			// -.
			Regex regex = new Regex("[!@$?_-]+");
			if (model.RequireNonLetterOrDigit && !regex.IsMatch(newDefaultPassword))
			{
				return false;
			}

			return true;
		}
	}
}
