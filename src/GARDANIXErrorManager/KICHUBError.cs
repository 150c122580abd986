/*
 * Converts caught exceptions into error codes and those codes into user-facing text. Both
 * GetErrorString overloads first write the exception to one log file, then return a code: the
 * exception's message when it equals a key of ErrorMessages, otherwise UNKNOWN_ERROR.
 * GetErrorMessage looks that code up in the same static table and fills its {0} placeholders from
 * the parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GARDANIXDataStructure;
using GARDANIXFileIO.Log;

namespace GARDANIXErrorManager
{
    /// <summary>
    /// Turns exceptions into error codes (logging them) and error codes into messages.
    /// </summary>
    public class KICHUBError
    {
        /// <summary>
        /// This is both a code and a table key, so the fallback from ToErrorCode always finds a
        /// message in GetErrorMessage.
        /// </summary>
        private const string UNKNOWN_ERROR = "UNKNOWN_ERROR";

        /// <summary>
        /// This path is computed once, relative to the application base directory; LogFile creates
        /// the Log folder if it is missing.
        /// </summary>
        private static readonly string ErrorLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "KICHUBError.log");

        /// <summary>
        /// Keys must be distinct: the collection initializer calls Add, which throws on a duplicate
        /// and would make the type initializer fail.
        /// </summary>
        private static readonly Dictionary<string, string> ErrorMessages = new Dictionary<string, string>
        {
            { UNKNOWN_ERROR, "An unexpected error occurred on the server. Its details are in the server's error log." },
            { ServerError.NO_DONGLE, "No GARDANIX licence dongle was found on the server." },
            { ServerError.SERVER_BUSY, "The server is busy with a maintenance task (database creation, backup or restore). Try again when it has finished." },
            { ServerError.SERVER_IS_STOPPED, "The server has no upload request for this computer: it was stopped or restarted after the request was sent." },
            { LicenseError.VALID_MODE, "This function is not included in the licence mode of the dongle." },
            { LicenseError.REACH_MAX_USER, "The maximum number of users allowed by the licence are already signed in." },
            { LicenseError.PROFILE_ONLY, "The licence covers profiles only; this function needs the automatic system licence." },
            { LicenseError.EXISTED_LOCATION_NAME, "A location with this computer name is already registered." },
            { LicenseError.LOCATION_ARE_REMOVED, "This location has been removed from the licensed locations." },
            { LicenseError.REACH_MAX_LOCATION, "The maximum number of locations allowed by the licence has been reached." },
            { DatabaseError.OLD_DB_VERSION, "The database has an old version and must be upgraded." },
            { DatabaseError.MISSING_DATABASE_2, "The database is missing or cannot be reached." },
            { BackupRestoreError.RESTORE_ERROR, "The last database restore did not finish.{0}Restore the database again." },
            { BackupRestoreError.CANT_ACCESS_BACKUP_FOLDER, "The server cannot access the backup folder." },
            { BackupRestoreError.NOT_ENOUGH_SPACE, "There is not enough free disk space for the backup." },
            { BackupRestoreError.BACKUP_ERROR, "The database backup failed: {0}" },
            { LDOError.SAVE_FAIL, "The LDO setting could not be saved." },
            { LDOError.NO_SETTING, "This oven has no LDO setting: its live data is not output." },
            { SearchFilterError.FILTER_NOT_EXIST, "The search filter does not exist." },
            { SearchFilterError.DUPLICATE_FILTER_NAME, "A search filter with this name already exists." },
            { SearchFilterError.DUPLICATE_SHARE_FILTER_NAME, "A shared search filter with this share name already exists." }
        };

        public struct SimpleErrorStruct
        {
            public string ErrorCode { get; set; }
            public string[] Parameters { get; set; }
        }

        /// <summary>
        /// Logs the exception with where it was caught and returns its error code.
        /// </summary>
        public string GetErrorString(string prefixLog, Exception ex, string ns, string typeName, string methodName)
        {
            // The exception is formatted through its ToString, so the line carries its type,
            // message and stack trace after the caller's namespace, type and method, e.g.
            // "Svc.Upload.Send: System.IO.IOException: ...".
            LogFile.WriteLog(string.Format("{0}{1}.{2}.{3}: {4}", prefixLog, ns, typeName, methodName, ex), ErrorLogPath);
            return ToErrorCode(ex);
        }

        /// <summary>
        /// Logs the exception and returns its error code: its message when that is a known code.
        /// </summary>
        public string GetErrorString(string prefixLog, GARDANIXException ex)
        {
            LogFile.WriteLog(prefixLog + ex, ErrorLogPath);
            return ToErrorCode(ex);
        }

        /// <summary>
        /// The message of the error code, with {0}-style parameters filled in.
        /// </summary>
        public string GetErrorMessage(string errorCode, string[] parameters)
        {
            string message;
            // The null test comes first because the dictionary throws on a null key; a null or
            // unknown code gets the generic text with the code shown.
            if (errorCode == null || !ErrorMessages.TryGetValue(errorCode, out message))
            {
                return string.Format("An error occurred on the server (error code: {0}).", errorCode);
            }
            // A string[] binds as string.Format's params array, so element 0 fills {0}:
            // BACKUP_ERROR with ["disk full"] gives "The database backup failed: disk full". Too
            // few elements makes Format throw; null parameters leave any {0} as is.
            return parameters == null ? message : string.Format(message, parameters);
        }

        private static string ToErrorCode(Exception ex)
        {
            // An exception keeps its Message as its code only when that text is exactly a table
            // key; any other message becomes UNKNOWN_ERROR. The null checks keep ContainsKey from
            // throwing.
            return ex != null && ex.Message != null && ErrorMessages.ContainsKey(ex.Message) ? ex.Message : UNKNOWN_ERROR;
        }
    }
}
