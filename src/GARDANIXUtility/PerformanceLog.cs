using System.Configuration;

namespace GARDANIXUtility
{
    public static class PerformanceLog
    {
        /// <summary>
        /// On when Web.config's appSettings has PerformanceLog = true.
        /// </summary>
        public static bool IsWriteLog
        {
            get
            {
                bool isWriteLog;
                return bool.TryParse(ConfigurationManager.AppSettings["PerformanceLog"], out isWriteLog) && isWriteLog;
            }
        }
    }
}
