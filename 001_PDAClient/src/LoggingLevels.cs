namespace PDAClient
{
    /// <summary>
    /// Log levels of the exception handler; cast to int for WriteLog.
    /// </summary>
    public enum ExceptException { Error = 1, Verbose = 4 };

    /// <summary>
    /// Log levels of the printing code, passed to WriteLog as they are.
    /// </summary>
    public static class LogP
    {
        public const int Normal = 2;
        public const int Warning = 2;
        public const int Info = 3;
        public const int Detail = 3;
        public const int Debug = 4;
    }

    /// <summary>
    /// Log levels of the main database code, passed to WriteLog as they are.
    /// </summary>
    public static class LoggingLevel
    {
        public const int Info = 3;
        public const int Verbose = 4;
    }
}
