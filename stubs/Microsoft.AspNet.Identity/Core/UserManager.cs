// Stand-in for Microsoft.AspNet.Identity.UserManager<TUser> and its sync extensions (package Microsoft.AspNet.Identity.Core).
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    /// <summary>User operations over a store whose user ids are strings. The store must also keep password hashes,
    /// security stamps and look users up by e-mail.</summary>
    public class UserManager<TUser> : IDisposable where TUser : class, IUser<string>
    {
        private const string SecurityStampClaimType = "AspNet.Identity.SecurityStamp";
        private const string ResetPasswordPurpose = "ResetPassword";
        /// <summary>How long a password reset token stays valid.</summary>
        private static readonly TimeSpan TokenLifespan = TimeSpan.FromDays(1);

        public UserManager(IUserStore<TUser, string> store)
        {
            Store = store ?? throw new ArgumentNullException(nameof(store));
        }

        private IUserStore<TUser, string> Store { get; }

        public PasswordHasher PasswordHasher { get; } = new PasswordHasher();

        public PasswordValidator PasswordValidator { get; set; } = new PasswordValidator { RequiredLength = 6 };

        private IUserPasswordStore<TUser, string> PasswordStore => Require<IUserPasswordStore<TUser, string>>();

        private IUserSecurityStampStore<TUser, string> StampStore => Require<IUserSecurityStampStore<TUser, string>>();

        private T Require<T>() where T : class =>
            Store as T ?? throw new NotSupportedException("The user store does not implement " + typeof(T).Name + ".");

        public Task<TUser> FindByNameAsync(string userName) => Store.FindByNameAsync(userName);

        public TUser FindById(string userId) => RunSync(() => Store.FindByIdAsync(userId));

        public TUser FindByName(string userName) => RunSync(() => Store.FindByNameAsync(userName));

        public TUser FindByEmail(string email) => RunSync(() => Require<IUserEmailStore<TUser, string>>().FindByEmailAsync(email));

        public IdentityResult UpdateSecurityStamp(string userId) => RunSync(() => UpdateSecurityStampAsync(userId));

        /// <summary>Checks the user name is given and free and the password passes the validator, then stores the user
        /// with the password's hash and a new security stamp.</summary>
        public async Task<IdentityResult> CreateAsync(TUser user, string password)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            // Only an empty or duplicate name is rejected here. Identity's default user validator
            // also refuses names that contain anything other than letters and digits.
            if (string.IsNullOrWhiteSpace(user.UserName))
                return IdentityResult.Failed("Name cannot be null or empty.");
            if (await Store.FindByNameAsync(user.UserName).ConfigureAwait(false) != null)
                return IdentityResult.Failed(string.Format("Name {0} is already taken.", user.UserName));
            var result = await SetPasswordAsync(user, password).ConfigureAwait(false);
            if (!result.Succeeded) return result;
            await Store.CreateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        public async Task<IdentityResult> ChangePasswordAsync(string userId, string currentPassword, string newPassword)
        {
            var user = await FindUserAsync(userId).ConfigureAwait(false);
            var hash = await PasswordStore.GetPasswordHashAsync(user).ConfigureAwait(false);
            if (hash == null || PasswordHasher.VerifyHashedPassword(hash, currentPassword) == PasswordVerificationResult.Failed)
                return IdentityResult.Failed("Incorrect password.");
            return await UpdatePasswordAsync(user, newPassword).ConfigureAwait(false);
        }

        private async Task<IdentityResult> UpdateSecurityStampAsync(string userId)
        {
            var user = await FindUserAsync(userId).ConfigureAwait(false);
            await StampStore.SetSecurityStampAsync(user, NewSecurityStamp()).ConfigureAwait(false);
            await Store.UpdateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        /// <summary>A token bound to the user's id and current security stamp, valid for a day.</summary>
        public async Task<string> GeneratePasswordResetTokenAsync(string userId)
        {
            // Tokens always come from UserTokens here, and no provider has to be set. Identity's
            // UserManager throws NotSupportedException unless a UserTokenProvider has been
            // assigned.
            var user = await FindUserAsync(userId).ConfigureAwait(false);
            var stamp = await StampStore.GetSecurityStampAsync(user).ConfigureAwait(false);
            return UserTokens.Create(ResetPasswordPurpose, user.Id, stamp, DateTimeOffset.UtcNow.Add(TokenLifespan));
        }

        /// <summary>Sets a new password when the token is valid for this user's current stamp and not expired;
        /// the stamp then changes, so the token cannot be used again.</summary>
        public async Task<IdentityResult> ResetPasswordAsync(string userId, string token, string newPassword)
        {
            var user = await FindUserAsync(userId).ConfigureAwait(false);
            var stamp = await StampStore.GetSecurityStampAsync(user).ConfigureAwait(false);
            if (!UserTokens.Validate(token, ResetPasswordPurpose, user.Id, stamp, DateTimeOffset.UtcNow))
                return IdentityResult.Failed("Invalid token.");
            return await UpdatePasswordAsync(user, newPassword).ConfigureAwait(false);
        }

        /// <summary>Identity of the given authentication type with the user's id, name and security stamp claims.</summary>
        public async Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id, ClaimValueTypes.String));
            identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName, ClaimValueTypes.String));
            // StampStore throws NotSupportedException when the store keeps no stamps, whereas
            // Identity just leaves the stamp claim out. No role or identity-provider claims are
            // added here, unlike Identity's claims factory.
            var stamp = await StampStore.GetSecurityStampAsync(user).ConfigureAwait(false);
            if (stamp != null) identity.AddClaim(new Claim(SecurityStampClaimType, stamp));
            return identity;
        }

        private async Task<IdentityResult> UpdatePasswordAsync(TUser user, string newPassword)
        {
            var result = await SetPasswordAsync(user, newPassword).ConfigureAwait(false);
            if (!result.Succeeded) return result;
            await Store.UpdateAsync(user).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        private async Task<IdentityResult> SetPasswordAsync(TUser user, string password)
        {
            var result = await PasswordValidator.ValidateAsync(password).ConfigureAwait(false);
            if (!result.Succeeded) return result;
            await PasswordStore.SetPasswordHashAsync(user, PasswordHasher.HashPassword(password)).ConfigureAwait(false);
            await StampStore.SetSecurityStampAsync(user, NewSecurityStamp()).ConfigureAwait(false);
            return IdentityResult.Success;
        }

        private async Task<TUser> FindUserAsync(string userId)
        {
            return await Store.FindByIdAsync(userId).ConfigureAwait(false)
                ?? throw new InvalidOperationException(string.Format("UserId not found: {0}.", userId));
        }

        private static string NewSecurityStamp() => Guid.NewGuid().ToString();

        private static T RunSync<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();

        public void Dispose() => Store.Dispose();
    }
}
