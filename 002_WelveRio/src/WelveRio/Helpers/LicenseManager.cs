/*
 * Loads this installation's licence text, checks it (present, signed, not expired) and compares
 * each limited feature's number in the licence with a count taken from the system database. Each
 * IsExceed call validates the licence again and opens a fresh entity context for its count, chosen
 * by the shared static ConnectionSQLModel.DBSystem. A licence must be loaded through one of the
 * Load methods before any check can pass.
 */
using System;
using System.IO;
using System.Linq;
using Portable.Licensing;
using WelveRio.Models.ModelContexts.MySQLContext;
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using WelveRio.Models.ModelContexts.SQLServerContext;

namespace WelveRio.Helpers
{
    // The licence of this installation (License/License.lic under the site folder, as LicenseRepository stores it),
    // its signature check and the limits of its product features ("eqq-active-user", "eqq-database", ...)
    // against the usage in the system database.
    public class LicenseManager
    {
        // The product's public key (base64 SubjectPublicKeyInfo, ECDSA P-256) is not in the repository:
        // with none, no licence verifies and every limit counts as exceeded.
        private const string PublicKey = "";

        /// <summary>
        /// This is null until a load succeeds and is reset to null when a load fails.
        /// </summary>
        public License EQQLicense { get; private set; }

        public bool IsOnVirtualMachine { get; private set; }

        public bool LoadLicenseFromMachine()
        {
            string licensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License", "License.lic");
            // A missing file fails without an exception. The text is only parsed here;
            // verification happens in ValidateLicense.
            return File.Exists(licensePath) && LoadLicenseFromText(File.ReadAllText(licensePath));
        }

        public bool LoadLicenseFromText(string data)
        {
            try
            {
                // Any parse error is caught and reported as false rather than thrown.
                EQQLicense = License.Load(data);
                return true;
            }
            catch (Exception)
            {
                EQQLicense = null;
                return false;
            }
        }

        public LicenceValidationResult ValidateLicense(bool doValidate)
        {
            // DoValidate is only copied into the result; the checks run either way.
            var result = new LicenceValidationResult { DoValidate = doValidate };
            // Checks stop at the first failure: a missing licence, then the signature, then the
            // expiry, compared in UTC.
            if (EQQLicense == null)
                result.Error = string.Format("{0} is not found.", "License");
            else if (!EQQLicense.VerifySignature(PublicKey))
                result.Error = "License signature is not valid.";
            else if (EQQLicense.Expiration < DateTime.UtcNow)
                result.Error = "License is expired.";
            else
                result.IsValid = true;
            return result;
        }

        /// <summary>
        /// Usage is counted as 1, so a limit of 1 is already exceeded and the licence needs 2 or
        /// more to pass.
        /// </summary>
        public bool IsExceedServer() => IsExceed("eqq-server", () => 1);

        public bool IsExceedDatabase() => IsExceed("eqq-database", () => Count(
            db => db.tQQDatabases.Count(d => d.IsActive), db => db.tqqdatabases.Count(d => d.IsActive), db => db.tQQDatabases.Count(d => d.IsActive)));

        /// <summary>
        /// Users without lockout enabled count as active.
        /// </summary>
        public bool IsExceedActiveUser() => IsExceed("eqq-active-user", () =>
        {
            using (var db = new IdentityEQQDbContext())
                return db.Users.Count(u => !u.LockoutEnabled);
        });

        /// <summary>
        /// Queries and views are counted per client database, by SQLCatalog.
        /// </summary>
        public bool IsExceedActiveQuery(string database) => IsExceed("eqq-active-query", () => Count(
            db => db.tQQSQLExecs.Count(e => e.SQLCatalog == database), db => db.tqqsqlexecs.Count(e => e.SQLCatalog == database), db => db.tQQSQLExecs.Count(e => e.SQLCatalog == database)));

        public bool IsExceedActiveView(string database) => IsExceed("eqq-active-view", () => Count(
            db => db.tQQSQLViews.Count(e => e.SQLCatalog == database), db => db.tqqsqlviews.Count(e => e.SQLCatalog == database), db => db.tQQSQLViews.Count(e => e.SQLCatalog == database)));

        // Exceeded unless a valid licence allows one more than the current usage.
        private bool IsExceed(string feature, Func<int> currentUsage)
        {
            if (!ValidateLicense(true).IsValid) return true;
            int limit;
            // A missing or non-numeric feature value counts as exceeded.
            if (!int.TryParse(EQQLicense.ProductFeatures.Get(feature), out limit)) return true;
            // Usage equal to the limit counts as exceeded: with a limit of 5, usage 4 allows one
            // more and usage 5 does not.
            return currentUsage() >= limit;
        }

        private static int Count(Func<SQLServerEQQueryEntities, int> sqlServer, Func<MySQLEQQueryEntities, int> mySQL, Func<PostgreSQLEQQueryEntities, int> postgreSQL)
        {
            // MySQL and PostgreSQL are matched explicitly, and any other value uses the SQL Server
            // context. The context is disposed as soon as the delegate returns, so the delegate
            // must finish its query inside.
            switch (ConnectionSQLModel.DBSystem)
            {
                case Constants.DBSystemName.MySQL:
                    using (var db = new MySQLEQQueryEntities()) return mySQL(db);
                case Constants.DBSystemName.PostgreSQL:
                    using (var db = new PostgreSQLEQQueryEntities()) return postgreSQL(db);
                default:
                    using (var db = new SQLServerEQQueryEntities()) return sqlServer(db);
            }
        }
    }
}
