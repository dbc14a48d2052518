using System;
using System.IO;

namespace MediaController.Utils
{
    public enum LogLevel
    {
        Critical,
        Error
    }

    /// <summary>
    /// Appends exceptions to MediaController.log in the user's local application data folder.
    /// </summary>
    public class FileLogger
    {
        private static readonly FileLogger _instance = new FileLogger();
        private readonly object _lock = new object();
        private readonly string _logFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MediaController", "MediaController.log");

        public static FileLogger Instance { get { return _instance; } }

        private FileLogger() { }

        /// <summary>
        /// Writes one entry; a failure to write is swallowed so that logging never throws.
        /// </summary>
        public void Log(LogLevel level, Exception exception)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_logFile));
                    File.AppendAllText(_logFile, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, level, exception, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
    }
}
