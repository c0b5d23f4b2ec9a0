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
    }
}
