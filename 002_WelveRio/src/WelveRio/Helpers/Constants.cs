using System;
using System.Collections.Generic;
using System.ComponentModel;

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

        // Values are the StatusId rows of tQQStatus; descriptions are their StatusDescription texts.
        public enum Status
        {
            [Description("In Process")] InProcess = 1,
            [Description("All Saved")] AllSaved = 2,
            [Description("Generated")] Generated = 3,
            [Description("Active")] Active = 4,
            [Description("Inactive")] Inactive = 5,
            [Description("Void")] Void = 6
        }

        // Names are the ConditionTypeDesc rows of tQQConditionType (ids in order); descriptions are their Label texts.
        public enum ConditionType
        {
            [Description("Output")] Output = 1,
            [Description("Is Equal To")] IsEqualTo = 2,
            [Description("Is Not Equal To")] IsNotEqualTo = 3,
            [Description("Is Less Than")] IsLessThan = 4,
            [Description("Is Less Than Or Equal To")] IsLessThanOrEqualTo = 5,
            [Description("From To Range")] FromToRange = 8,
            [Description("Begins With")] BeginsWith = 9,
            [Description("Does Not Begin With")] DoesNotBeginWith = 10,
            [Description("Contains")] Contains = 11,
            [Description("Does Not Contain")] DoesNotContain = 12,
            [Description("Ends With")] EndsWith = 13,
            [Description("Does Not End With")] DoesNotEndWith = 14,
            [Description("List Include")] ListInclude = 15,
            [Description("List Exclude")] ListExclude = 16,
            [Description("Is Null Or Not Null")] IsNullOrNotNull = 17
        }

        // Value of a column's GroupingOption (tQQSQLCreatorColumn), stored by name.
        public enum GroupingOption
        {
            NONE,
            WHERE,
            GROUPBY,
            SUM,
            AVG
        }

        // Data type of a new (expression) column, stored by name.
        public enum NewColumnDataType
        {
            Nvarchar,
            Float,
            Datetime,
            Bit
        }

        // FileType of an export request.
        public enum ExportType
        {
            CSV,
            JSON,
            XLSX,
            PRINT,
            TwoLevel
        }

        // A column's CIROption (C is the default; O = output parameter of a function).
        public enum CIROption
        {
            C,
            I,
            R,
            O
        }

        // SQLType of tQQTypeSQL.
        public enum TypeSQL
        {
            Recordset
        }

        // Action written to the audit log.
        public enum AuditAction
        {
            AdminAction,
            QueryModified,
            ViewCreated,
            Unauthorized,
            ForbiddenAccess
        }

        public static class MessageString
        {
            // {0} = role description, {1} = permission level.
            public const string RequiresRoleLevelMessge = "Requires role level '{0} - {1}' for this action.";
            // {0} = what was looked for.
            public const string NotFoundMessage = "{0} is not found.";
            public const string QueryIsInactiveMessage = "Query is not active.";
            public const string ViewToUseIsInActiveMessage = "View To Use is not active.";
        }

        // Seeded rows that users cannot change or delete.
        public static readonly List<string> DefaultQueryType = new List<string> { "Who or What", "Data Audit" };
        public static readonly List<string> DefaultUser = new List<string> { "admin" };
        public static readonly List<string> DefaultJoinType = new List<string> { "INNER JOIN", "LEFT JOIN", "RIGHT JOIN", "FULL JOIN" };

        // Rows per Excel worksheet (the XLSX format's limit).
        public const int MaxRowExcelPerSheet = 1048576;

        public static string GetEnumDescription(this Enum value)
        {
            return Utility.GetEnumDescription(value);
        }
    }
}
