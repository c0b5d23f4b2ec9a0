// Stand-in for Microsoft.AspNet.Identity.EntityFramework.UserStore (package Microsoft.AspNet.Identity.EntityFramework).
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity.EntityFramework
{
    /// <summary>Users kept in the DbContext's set of TUser (the context maps TUser to its table).</summary>
    public class UserStore<TUser, TRole, TKey, TUserLogin, TUserRole, TUserClaim> :
        IUserPasswordStore<TUser, TKey>, IUserSecurityStampStore<TUser, TKey>, IUserEmailStore<TUser, TKey>
        where TUser : IdentityUser<TKey, TUserLogin, TUserRole, TUserClaim>
        where TRole : IdentityRole<TKey, TUserRole>
        where TKey : IEquatable<TKey>
        where TUserLogin : IdentityUserLogin<TKey>, new()
        where TUserRole : IdentityUserRole<TKey>, new()
        where TUserClaim : IdentityUserClaim<TKey>, new()
    {
        public UserStore(DbContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
        }

        private DbContext Context { get; set; }

        /// <summary>When true, disposing the store disposes the context.</summary>
        public bool DisposeContext { get; set; }

        private DbSet<TUser> Users => Context.Set<TUser>();

        public virtual async Task CreateAsync(TUser user)
        {
            Users.Add(user ?? throw new ArgumentNullException(nameof(user)));
            await Context.SaveChangesAsync().ConfigureAwait(false);
        }

        public virtual async Task UpdateAsync(TUser user)
        {
            if (user == null) throw new ArgumentNullException(nameof(user));
            var entry = Context.Entry(user);
            if (entry.State == EntityState.Detached) entry.State = EntityState.Modified;
            await Context.SaveChangesAsync().ConfigureAwait(false);
        }

        public virtual Task<TUser> FindByIdAsync(TKey userId) => Users.FindAsync(userId);

        public virtual Task<TUser> FindByNameAsync(string userName)
        {
            var upper = userName?.ToUpper();
            return Users.FirstOrDefaultAsync(u => u.UserName.ToUpper() == upper);
        }

        public virtual Task<TUser> FindByEmailAsync(string email)
        {
            var upper = email?.ToUpper();
            return Users.FirstOrDefaultAsync(u => u.Email.ToUpper() == upper);
        }

        /// <summary>
        /// A null user fails here with NullReferenceException. The library's store throws
        /// ArgumentNullException instead, and the same holds for the other getters and setters
        /// below.
        /// </summary>
        public virtual Task SetPasswordHashAsync(TUser user, string passwordHash)
        {
            user.PasswordHash = passwordHash;
            return Task.FromResult(0);
        }

        public virtual Task<string> GetPasswordHashAsync(TUser user) => Task.FromResult(user.PasswordHash);

        public virtual Task SetSecurityStampAsync(TUser user, string stamp)
        {
            user.SecurityStamp = stamp;
            return Task.FromResult(0);
        }

        public virtual Task<string> GetSecurityStampAsync(TUser user) => Task.FromResult(user.SecurityStamp);

        /// <summary>
        /// After Dispose, any later call that reaches the context fails with NullReferenceException
        /// in this stub. The library's store throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            if (DisposeContext) Context?.Dispose();
            Context = null;
        }
    }
}
