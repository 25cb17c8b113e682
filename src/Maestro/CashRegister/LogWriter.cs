using System;
using System.IO;

namespace Maestro.CashRegister
{
    /// <summary>
    /// Appends time, level and text to the log file beside the program. Levels count up from
    /// ERROR to DEBUG; an entry above maxLogLevel is written only when forced.
    /// </summary>
    public class LogWriter
    {
        public enum LogLevelType
        {
            ERROR = 0,
            WARN = 1,
            INFO = 2,
            Information = INFO,
            DEBUG = 3
        }

        private static readonly LogWriter instance = new LogWriter();
        private static readonly string logFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Maestro.CashRegister.App.log");
        private readonly object fileLock = new object();

        public int maxLogLevel = (int)LogLevelType.INFO;

        public static LogWriter Instance { get { return instance; } }

        public void WriteToLog(string text, LogLevelType level, bool force)
        {
            if ((int)level > maxLogLevel && !force)
                return;

            lock (fileLock)
            {
                File.AppendAllText(logFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + text + Environment.NewLine);
            }
        }
    }
}
