namespace CoreLibrary.Log
{
    /// <summary>
    /// Error level
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Info (Normal)
        /// </summary>
        Info=0,
        
        /// <summary>
        /// Normal (Info)
        /// </summary>
        Normal,

        /// <summary>
        /// Warning
        /// </summary>
        Warning,
        
        /// <summary>
        /// Error
        /// </summary>
        Error
    }

    /// <summary>
    /// LogLevel extensions.
    /// </summary>
    public static class LogLevelExtensions
    {
        /// <summary>
        /// Converts LogLevel to string.
        /// </summary>
        /// <param name="me">LogLevel value.</param>
        /// <returns>string value.</returns>
        public static string ToFriendlyString(this LogLevel me)
        {
            // Info and Normal both give "info", and any value outside the enum falls back to
            // "info".
            switch (me)
            {
                case LogLevel.Info:
                    return "info";
                case LogLevel.Normal:
                    return "info";
                case LogLevel.Warning:
                    return "warn";
                case LogLevel.Error:
                    return "error";
                default:
                    return "info";
            }
        }

        /// <summary>
        /// Converts LogLevel to int.
        /// </summary>
        /// <param name="me">LogLevel value.</param>
        /// <returns>int value.</returns>
        public static int ToFriendlyInt(this LogLevel me)
        {
            // Same grouping as ToFriendlyString: 0 for Info and Normal, 1 for Warning, 2 for
            // Error; these differ from the enum's own values, where Error is 3.
            switch (me)
            {
                case LogLevel.Info:
                    return 0;
                case LogLevel.Normal:
                    return 0;
                case LogLevel.Warning:
                    return 1;
                case LogLevel.Error:
                    return 2;
                default:
                    return 0;
            }
        }
    }
}
