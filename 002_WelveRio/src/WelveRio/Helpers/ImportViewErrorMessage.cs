/*
 * Fixed user-facing messages that PostgreSQLParserHelper adds to its result's ErrorMsgs when an
 * imported view script breaks a rule; each constant is plain text with no placeholders, so callers
 * can compare messages directly.
 */
namespace WelveRio.Helpers
{
    /// <summary>
    /// Define default import views error messages.
    /// </summary>
    public class ImportViewErrorMessage
    {
        /// <summary>
        /// Shared by two failures: no quoted CREATE VIEW public name was found, or a found name was
        /// rejected by ValidateViewName.
        /// </summary>
        public const string InvalidCreateViewFormat = "Invalid CREATE VIEW segment. Please make sure technical view name starts with vQQ and does not contain invalid characters.";

        public const string UnmatchedViewName = "Unmatched view name between DROP VIEW segment and CREATE VIEW segment.";

        /// <summary>
        /// Reported when the script holds zero DROP VIEW IF EXISTS matches as well as when it holds
        /// several.
        /// </summary>
        public const string InvalidDropViewFormat = "Invalid DROP VIEW segment. Please make sure you specified only one DROP VIEW segment.";

        public const string InvalidDeclare = "Invalid DECLARE statement. Please make sure you didn't specify any DECLARE statement.";

        public const string InvalidSelect = "Invalid SELECT statement. Please make sure you didn't specify any SELECT statement except SELECT statement of view.";

        public const string InvalidDrop = "Invalid DROP statement. Please make sure you specified only one DROP statement of view.";

        public const string InvalidUpdate = "Invalid UPDATE statement. Please make sure you didn't specify any UPDATE statement inside view.";

        public const string InvalidAlter = "Invalid ALTER statement. Please make sure you didn't specify any ALTER statement.";

        public const string InvalidInsert = "Invalid INSERT statement. Please make sure you didn't specify any INSERT statement.";

        public const string InvalidDelete = "Invalid DELETE statement. Please make sure you didn't specify any DELETE statement.";
    }
}
