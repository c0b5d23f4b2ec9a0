namespace WelveRio.Helpers
{
    public static class Constants
    {
        // Value of the setting SystemDatabaseServerType: which server holds the system database.
        public enum DBSystemName
        {
            MSSQL,
            MySQL,
            PostgreSQL
        }

        // Each name is a role column of the user-role table (tQQAspNetUserRoles): Utility.VerifyUserRole filters on it by name.
        public enum EQQRole
        {
            UseQQ,
            ManageQQ,
            ManageView,
            SettingsAdmin,
            SecurityAdmin,
            UpdateAppData,
            ManageFunction
        }

        // Level stored in a role column (0 = no right); a higher level includes the lower ones.
        public enum EQQPermissionLevel
        {
            View = 1,
            Use = 2
        }
    }
}
