using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using WelveRio.Helpers;
using WelveRio.Models.ModelContexts.Identity;

namespace WelveRio
{
    // The user manager of the sign-in actions: ASP.NET Identity over the user table of the system database.
    public class ApplicationUserManager : UserManager<AspNetUser>
    {
        public ApplicationUserManager(IUserStore<AspNetUser, string> store) : base(store)
        {
        }

        // One per request (Startup: app.CreatePerOwinContext).
        public static ApplicationUserManager Create()
        {
            return new ApplicationUserManager(new UserStore<AspNetUser, AspNetRole, string, AspNetUserLogin, AspNetUserRole, AspNetUserClaim>(new IdentityEQQDbContext()) { DisposeContext = true });
        }
    }

    // Identity's view of the system database: AspNetUser over tQQAspNetUsers (SQL Server), public."tQQAspNetUser"
    // (PostgreSQL) or tqqaspnetusers (MySQL), on the server chosen by ConnectionSQLModel.DBSystem.
    public class IdentityEQQDbContext : DbContext, IDbModelCacheKeyProvider
    {
        public IdentityEQQDbContext() : base("name=" + ConnectionName)
        {
        }

        private static string ConnectionName
        {
            get
            {
                switch (ConnectionSQLModel.DBSystem)
                {
                    case Constants.DBSystemName.MySQL: return "MySQLEQQueryEntities";
                    case Constants.DBSystemName.PostgreSQL: return "PostgreSQLEQQueryEntities";
                    default: return "SQLServerEQQueryEntities";
                }
            }
        }

        // One model per DB system (table names differ).
        public string CacheKey
        {
            get { return ConnectionSQLModel.DBSystem.ToString(); }
        }

        public DbSet<AspNetUser> Users { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var user = modelBuilder.Entity<AspNetUser>();
            user.HasKey(u => u.Id);
            // The user's roles, claims and logins are read by the system-database contexts, not here.
            user.Ignore(u => u.Roles).Ignore(u => u.Claims).Ignore(u => u.Logins)
                .Ignore(u => u.tqqaspnetuserroles).Ignore(u => u.tqqaspnetuserclaims).Ignore(u => u.tqqaspnetuserlogins);
            switch (ConnectionSQLModel.DBSystem)
            {
                case Constants.DBSystemName.MySQL: user.ToTable("tqqaspnetusers"); break;
                case Constants.DBSystemName.PostgreSQL: user.ToTable("tQQAspNetUser", "public"); break;
                default: user.ToTable("tQQAspNetUsers", "dbo"); break;
            }
        }
    }
}
