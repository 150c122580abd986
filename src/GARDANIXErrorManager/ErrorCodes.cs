// Error codes: each is the key of its message in KICHUBError.
namespace GARDANIXErrorManager
{
    /// <summary>
    /// Each value equals its constant's name, so a GARDANIXException Message can be compared with
    /// these strings directly. These are const fields, so their values are compiled into calling
    /// assemblies, and a change needs those assemblies rebuilt.
    /// </summary>
    public static class ServerError
    {
        public const string NO_DONGLE = "NO_DONGLE";
        public const string SERVER_BUSY = "SERVER_BUSY";
        public const string SERVER_IS_STOPPED = "SERVER_IS_STOPPED";
    }

    public static class LicenseError
    {
        public const string VALID_MODE = "VALID_MODE";
        public const string REACH_MAX_USER = "REACH_MAX_USER";
        public const string PROFILE_ONLY = "PROFILE_ONLY";
        public const string EXISTED_LOCATION_NAME = "EXISTED_LOCATION_NAME";
        public const string LOCATION_ARE_REMOVED = "LOCATION_ARE_REMOVED";
        public const string REACH_MAX_LOCATION = "REACH_MAX_LOCATION";
    }

    public static class DatabaseError
    {
        public const string OLD_DB_VERSION = "OLD_DB_VERSION";
        public const string MISSING_DATABASE_2 = "MISSING_DATABASE_2";
    }

    public static class BackupRestoreError
    {
        public const string RESTORE_ERROR = "RESTORE_ERROR";
        public const string CANT_ACCESS_BACKUP_FOLDER = "CANT_ACCESS_BACKUP_FOLDER";
        public const string NOT_ENOUGH_SPACE = "NOT_ENOUGH_SPACE";
        public const string BACKUP_ERROR = "BACKUP_ERROR";
    }

    public static class LDOError
    {
        /// <summary>
        /// Unlike the other codes, these values carry an LDO_ prefix the constant names lack, so
        /// match on the value, not the name.
        /// </summary>
        public const string SAVE_FAIL = "LDO_SAVE_FAIL";
        public const string NO_SETTING = "LDO_NO_SETTING";
    }

    public static class SearchFilterError
    {
        /// <summary>
        /// The plain and the shared duplicate-name cases are separate codes, so each gets its own
        /// message.
        /// </summary>
        public const string FILTER_NOT_EXIST = "FILTER_NOT_EXIST";
        public const string DUPLICATE_FILTER_NAME = "DUPLICATE_FILTER_NAME";
        public const string DUPLICATE_SHARE_FILTER_NAME = "DUPLICATE_SHARE_FILTER_NAME";
    }
}
