namespace ValraRia.Model
{
    public enum LogType
    {
        Info,
        Error,
        Warning
    }

    public enum WebsiteRemovalResult
    {
        /// <summary>
        /// Failed has value zero, so an unassigned result reads as Failed.
        /// </summary>
        Failed,
        Success,
        AppPoolRemoved,
        Error
    }
}
