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

        // Two-level export: put the group column in the first data column (ReportHelper.ConvertListDataToXLSX2Level).
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool Enabled2LevelExportGroup
        {
            get { return (bool)this["Enabled2LevelExportGroup"]; }
        }
    }
}
