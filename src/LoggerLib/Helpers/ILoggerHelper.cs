namespace LoggerLib.Helpers
{
    /// <summary>
    /// Log of errors and vote results.
    /// </summary>
    public interface ILoggerHelper
    {
        void logErrorToFile(Exception ex, string message);
        void logInfoToFile(string message);
    }
}
