using System.Configuration;

namespace WelveRio.Properties
{
    // Application settings, read from the applicationSettings/WelveRio.Properties.Settings section of Web.config.
    public sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        // MSSQL, MySQL or PostgreSQL (Constants.DBSystemName).
        [ApplicationScopedSetting]
        [DefaultSettingValue("PostgreSQL")]
        public string SystemDatabaseServerType
        {
            get { return (string)this["SystemDatabaseServerType"]; }
        }

        // Most rows a JSON/chart query answers at once (JsonBuilderRepository*).
        [ApplicationScopedSetting]
        [DefaultSettingValue("1000")]
        public int QueryJSONMaxBatchSize
        {
            get { return (int)this["QueryJSONMaxBatchSize"]; }
        }

        // Where a user buys a licence (shown with the licence status).
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string BuyLicenseURL
        {
            get { return (string)this["BuyLicenseURL"]; }
        }

        // Folder of the EQQControl files (the installer's default location); passed to the certificate step of a new database.
        [ApplicationScopedSetting]
        [DefaultSettingValue("C:/EQQControl/")]
        public string EQQControlFolder
        {
            get { return (string)this["EQQControlFolder"]; }
        }

        // sign-in: minutes a bearer token lives when tQQControl.ExpireTime is not set.
        [ApplicationScopedSetting]
        [DefaultSettingValue("60")]
        public int DefaultExpireTime
        {
            get { return (int)this["DefaultExpireTime"]; }
        }

        // The mail web API EmailService posts each mail to.
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://utils.example/AcmeUtilsAPI/api/Email/SendEmail")]
        public string EmailApiUrl
        {
            get { return (string)this["EmailApiUrl"]; }
        }

        // Days before the licence's expiry from which the licence status warns.
        [ApplicationScopedSetting]
        [DefaultSettingValue("30")]
        public int DayBeforeExpireLicense
        {
            get { return (int)this["DayBeforeExpireLicense"]; }
        }

        // Two-level export: put the group column in the first data column (ReportHelper.ConvertListDataToXLSX2Level).
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool Enabled2LevelExportGroup
        {
            get { return (bool)this["Enabled2LevelExportGroup"]; }
        }
    }
}
