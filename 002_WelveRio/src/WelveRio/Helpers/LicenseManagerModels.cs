/*
 * Defines plain property holders for licence validation results, licence status and machine
 * details, plus a small factory that creates PostgreSQL query entity contexts; none of these types
 * share state or depend on one another.
 */
using WelveRio.Models.ModelContexts.PostgreSQLContext;
using Portable.Licensing;
using System.Web;
using WelveRio.Models;
using WelveRio.Properties;
using WelveRio.Models.IRepository;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity;

namespace WelveRio.Helpers
{
    public class LicenseManagerModels
    {
    }

    /// <summary>
    /// DoValidate and IsValid are independent flags with no logic linking them here, so callers
    /// decide how to combine them.
    /// </summary>
    public class LicenceValidationResult
    {
        public bool DoValidate { get; set; }
        public bool IsValid { get; set; }
        public string Error { get; set; }
    }

    public class LicenseStatus
    {
        public LicenseStatus()
        {
            // Every new status is pre-filled with the purchase link from application settings, so
            // callers need not set it.
            this.BuyLicenceURL = Properties.Settings.Default.BuyLicenseURL;
        }
        public bool IsValid { get; set; }
        public bool IsExisted { get; set; }
        public bool IsOnVirtualMachine { get; set; }
        public string ExpiredDate { get; set; }
        public string Id { get; set; }
        public string LicenceType { get; set; }
        public string LicenseError { get; set; }
        public string BuyLicenceURL { get; set; }
        public bool IsWarningExpiredDate { get; set; }
        public int RemainingDays { get; set; }
        public bool IsUpdated { get; set; }
    }

    public class MachineInfo
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Data { get; set; }
    }


    public class PostgreSQLEQQDbContext : IPostgreSQLEQQDbContext
    {
        /// <summary>
        /// Each call builds a fresh entities instance rather than reusing one.
        /// </summary>
        public PostgreSQLEQQueryEntities Create()
        {
            return new PostgreSQLEQQueryEntities();
        }
    }
}
