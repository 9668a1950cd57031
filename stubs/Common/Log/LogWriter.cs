// A small working replacement for the outside library's log.
using System;
using com.garvilin.Common.IO;

namespace com.garvilin.Common.Log
{
    /// <summary>
    /// Appends timestamped lines to a log file in the write path.
    /// </summary>
    public class LogWriter
    {
        public enum LogLevel
        {
            ERROR,
        }

        public static LogWriter Instance { get; } = new LogWriter();

        private readonly object _lock = new object();

        public void Out(string message, LogLevel level)
        {
            lock (_lock)
            {
                System.IO.File.AppendAllText(System.IO.Path.Combine(PathManager.GetWritePath(), "WTEditor.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + Environment.NewLine);
            }
        }
    }
}
