/*
 * Plain data holders for database administration: a stored database's name, path and size (size
 * kept as a string), a version with a nullable update date, a fixed drive's total and free space
 * as longs, one backup history entry, and a database status.
 */
using System;

namespace GARDANIXDataStructure
{
    public class DatabaseInfo
    {
        public string DBName { get; set; }
        public string DBPath { get; set; }
        public string Size { get; set; }
    }

    public class DatabaseInstanceInfo
    {
        public string DatabaseName { get; set; }
        public string DatabasePath { get; set; }
        public string Size { get; set; }
    }

    public class VersionInfo
    {
        public string version { get; set; }
        public DateTime? updatedDate { get; set; }
    }

    public class FixedDrivesInfo
    {
        public string Name { get; set; }
        public long TotalSize { get; set; }
        public long FreeSpace { get; set; }
    }

    public class BackupHistory
    {
        public string Action { get; set; }
        public string Status { get; set; }
        public string UserName { get; set; }
        public string BackupName { get; set; }
        public DateTime ActionTime { get; set; }
    }
}

namespace GARDANIXDataStructure.Enums
{
    /// <summary>
    /// VALID is 0, so an unset DB_STATUS field reads as VALID.
    /// </summary>
    public enum DB_STATUS
    {
        VALID,
        NOT_EXIT,
        OLD_VERSION,
        MISSION_SERVICE
    }
}
