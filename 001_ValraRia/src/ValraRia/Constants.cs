namespace ValraRia
{
    public static class Constants
    {
        /// <summary>Database systems the installer can set up; the name is written to WelveRio's SystemDatabaseServerType.</summary>
        public enum DBSystemName
        {
            MSSQL,
            MySQL,
            PostgreSQL
        }

        public enum InstallMode
        {
            Install = 0,
            Upgrade = 1
        }

        public enum MenuTab
        {
            EQQConfiguration = 0
        }
    }
}
