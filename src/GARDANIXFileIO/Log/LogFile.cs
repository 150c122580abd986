/*
 * Appends timestamped lines to log files, with one static lock serializing writes across the
 * process.
 */
using System;
using System.IO;

namespace GARDANIXFileIO.Log
{
    public static class LogFile
    {
        private static readonly object LogLock = new object();

        /// <summary>
        /// Appends one timestamped line to the file, creating its folder if needed.
        /// </summary>
        public static void WriteLog(string message, string fullFilePath)
        {
            string path = FileIOPath.Normalize(fullFilePath);
            // The stamp is local time taken before the lock, so lines from threads that wait on it
            // can land slightly out of stamp order.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine;

            lock (LogLock)
            {
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.AppendAllText(path, line);
            }
        }
    }
}
