using System.Configuration;

namespace GARDANIXUtility
{
    public static class ExportXMLForDebugLog
    {
        /// <summary>
        /// On when Web.config's appSettings has ExportXMLForDebugLog = true.
        /// </summary>
        public static bool IsWriteLog
        {
            get
            {
                bool isWriteLog;
                return bool.TryParse(ConfigurationManager.AppSettings["ExportXMLForDebugLog"], out isWriteLog) && isWriteLog;
            }
        }
    }
}
