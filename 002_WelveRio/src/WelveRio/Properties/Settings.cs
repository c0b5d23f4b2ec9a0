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
    }
}
