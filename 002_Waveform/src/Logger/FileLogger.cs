using System;
using System.IO;

namespace Logger.Loggers
{
    /// <summary>
    /// Appends log entries, one line each, to the log file beside the library.
    /// </summary>
    public class FileLogger
    {
        private static readonly object FileLock = new object();

        public string LogFilePath { get; set; } = Path.Combine(AppContext.BaseDirectory, "HDF5RWLibrary.log");

        public void Write(string message, LogType type)
        {
            lock (FileLock)
            {
                File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }
    }
}
