using System;
using System.IO;
using GARDANIXFileIO.Log;

namespace GARDANIXUtility
{
    public static class LogManager
    {
        private static readonly string PerformanceLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "Performance.log");
        private static readonly string ServerBusyLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "ServerBusy.log");

        /// <summary>
        /// Timing lines; callers write them when PerformanceLog.IsWriteLog is on.
        /// </summary>
        public static void WritePerformanceLog(string text)
        {
            LogFile.WriteLog(text, PerformanceLogPath);
        }

        /// <summary>
        /// Begin/end markers of the tasks that keep the server busy.
        /// </summary>
        public static void WriteServerBusyLog(string text)
        {
            LogFile.WriteLog(text, ServerBusyLogPath);
        }
    }
}
