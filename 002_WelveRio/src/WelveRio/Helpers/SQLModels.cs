/*
 * Holds small model types; DBSystem reads the configured server type from application settings and
 * parses it into DBSystemName on every access.
 */
using System;
using System.Web;
using static WelveRio.Helpers.Constants;

namespace WelveRio.Helpers
{
    public class SQLModels
    {
    }

    public class ConnectionSQLModel
    {
        public static DBSystemName DBSystem
        {
            get
            {
                string value = WelveRio.Properties.Settings.Default.SystemDatabaseServerType;
                // Enum.Parse is case-sensitive here and throws for a value that names no member.
                return (DBSystemName)Enum.Parse(typeof(DBSystemName), value);
            }
        }

    }

    public class QueryExtraSettings
    {
        public bool ResultOptionEnabled { get; set; }
        public string DefaultExportFormat { get; set; }
    }
}
