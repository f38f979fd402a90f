namespace LoggerLib.Helpers
{
    /// <summary>
    /// Appends a timestamped line to the log file; votes log from worker threads, so writing is
    /// locked.
    /// </summary>
    public class LoggerHelper : ILoggerHelper
    {
        private readonly object _lock = new object();
        private readonly string _path;

        public LoggerHelper(string path)
        {
            _path = path;
        }

        public void logErrorToFile(Exception ex, string message)
        {
            writeLine($"ERROR {message}: {ex.Message}");
        }

        public void logInfoToFile(string message)
        {
            writeLine($"INFO {message}");
        }

        private void writeLine(string line)
        {
            lock (_lock)
            {
                File.AppendAllText(_path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
            }
        }
    }
}
