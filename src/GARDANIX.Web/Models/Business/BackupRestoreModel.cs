/*
 * Makes, lists and deletes zipped database backups. A backup copies the login database through
 * SQLite's online backup into a temporary file, zips it into the folder from GetBackupFolder,
 * records it through BackupDatabaseInfoManager and adds a BackupHistory row. Failures are kept in
 * errorStruct for GetLastError. The backup folder is static and shared by all instances, while the
 * listing uses the folder passed to the constructor, so the two match only when callers pass the
 * same path.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Utility;
using GARDANIXDataBusiness;
using GARDANIXErrorManager;
using Newtonsoft.Json.Linq;

namespace GARDANIX.Web.Models.Business
{
    /// <summary>
    /// Backups of the database: a consistent copy of the SQLite database file, zipped into the backup folder
    /// and listed by BackupDatabaseInfoManager.
    /// </summary>
    public class BackupRestoreModel : IDisposable
    {
        /// <summary>
        /// Shared by all instances in the process; it stays null until SetBackupFolder, and until
        /// then GetBackupFolder falls back to the default.
        /// </summary>
        private static string backupFolder;
        /// <summary>
        /// The folder the info manager is opened on; BackupDatabaseAndZip and DeleteBackupDatabase
        /// use GetBackupFolder for the files instead.
        /// </summary>
        private readonly string folder;
        private BackupDatabaseInfoManager infoManager;
        protected KICHUBError.SimpleErrorStruct errorStruct;

        public BackupRestoreModel(string backupFolder)
        {
            folder = backupFolder;
        }

        /// <summary>The list of backups in the folder, read when first needed.</summary>
        protected BackupDatabaseInfoManager backupDatabaseInfoManager
        {
            // Built on first use and kept, so each instance opens one manager; Dispose releases it
            // only if it was built.
            get { return infoManager ?? (infoManager = new BackupDatabaseInfoManager(folder)); }
        }

        public static string GetDefaultBackupFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory + "/App_Data/Backup/";
        }

        public static string GetBackupFolder()
        {
            return backupFolder ?? GetDefaultBackupFolder();
        }

        public static void SetBackupFolder(string folder)
        {
            KICHUBUtility.CorrectPath(ref folder);
            backupFolder = folder;
        }

        public static bool DriveFreeBytes(string path, out ulong freeBytes)
        {
            // Creates the folder if needed, then reads the free space on its drive; it returns
            // true or throws, and never returns false.
            Directory.CreateDirectory(path);
            freeBytes = (ulong)new DriveInfo(Path.GetFullPath(path)).AvailableFreeSpace;
            return true;
        }

        public KICHUBError.SimpleErrorStruct GetLastError()
        {
            return errorStruct;
        }

        /// <summary>The backups, newest first by the filter's pagination.orderBy field, at most pageSize of them.</summary>
        public IEnumerable<object> GetBackupDatabaseList(string userName, JObject filter, out int totalCounts, out int filteredCounts, out int paginationFilteredCounts, int pageSize)
        {
            var list = GetRawBackupDatabaseList();
            // The sort field is a BackupDatabaseInfo property name taken from the filter; a
            // missing or unknown name leaves the list in the manager's order.
            var orderBy = (string)filter.SelectToken("pagination.orderBy");
            var property = orderBy == null ? null : typeof(BackupDatabaseInfo).GetProperty(orderBy);
            if (property != null)
            {
                // Property values are compared as objects, so the chosen property's type must be
                // comparable for the sort to work.
                list = list.OrderByDescending(b => property.GetValue(b, null)).ToList();
            }
            // Nothing is filtered, so the total and filtered counts are equal and only the first
            // page is returned; e.g. 120 backups with pageSize 50 give 120, 120 and 50.
            totalCounts = filteredCounts = list.Count;
            var page = list.Take(pageSize).ToList();
            paginationFilteredCounts = page.Count;
            return page;
        }

        public List<BackupDatabaseInfo> GetRawBackupDatabaseList()
        {
            return backupDatabaseInfoManager.GetAllBackupDatabase();
        }

        /// <summary>Copies the database (the current one when dbName is empty) into a zip in the backup folder.</summary>
        public bool BackupDatabaseAndZip(string userName, string dbName, ref string fullPath)
        {
            var folder = GetBackupFolder();
            // The time stamp, down to the millisecond, keeps the names of backups made one after
            // another distinct and in time order.
            var backupName = "GardanixDB_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".zip";
            // The snapshot goes to a temporary file with a unique name, which the finally block
            // deletes whatever the outcome.
            var copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sqlite");
            try
            {
                using (var source = new SQLiteConnection(GardanixContext.GetLoginDBConnectionString()))
                using (var destination = new SQLiteConnection("Data Source=" + copy))
                {
                    source.Open();
                    destination.Open();
                    // SQLite's online backup copies all pages (-1) in one step, so the copy is
                    // consistent even while the database is in use.
                    source.BackupDatabase(destination, "main", "main", -1, null, 0);
                }
                Directory.CreateDirectory(folder);
                using (var zip = ZipFile.Open(folder + backupName, ZipArchiveMode.Create))
                {
                    // The entry inside the zip is named dbName.sqlite, or GardanixDB.sqlite when
                    // dbName is null or empty.
                    zip.CreateEntryFromFile(copy, (string.IsNullOrEmpty(dbName) ? "GardanixDB" : dbName) + ".sqlite");
                }
                // The backup is listed only once the zip exists; if listing it or the history
                // insert throws, the zip stays on disk and false is returned.
                backupDatabaseInfoManager.SaveDatabaseBackup(new BackupDatabaseInfo { backupName = backupName, dateCreated = DateTime.Now, userName = userName, dateDeleted = DateTime.Now });
                using (var db = new KICHUBDbContext())
                {
                    db.Database.ExecuteSqlCommand("INSERT INTO BackupHistory (Action, Status, UserName, BackupName, ActionTime) VALUES ('Backup', 'End', @p0, @p1, @p2)", userName, backupName, DateTime.Now);
                }
                fullPath = folder + backupName;
                return true;
            }
            catch (Exception ex)
            {
                // The code and message wait in errorStruct for GetLastError, and fullPath keeps
                // the value it had on entry.
                errorStruct.ErrorCode = BackupRestoreError.BACKUP_ERROR;
                errorStruct.Parameters = new[] { ex.Message };
                return false;
            }
            finally
            {
                // Clearing the pools closes pooled connections so the temporary file can be
                // deleted; File.Delete does nothing if the copy was never made.
                SQLiteConnection.ClearAllPools();
                File.Delete(copy);
            }
        }

        /// <summary>Deletes the backup file named backupName (with or without its extension) and its entry.</summary>
        public void DeleteBackupDatabase(string backupName, string userName)
        {
            // Matches the stored name with or without its extension, e.g. "GardanixDB_x" finds
            // "GardanixDB_x.zip"; an unknown name does nothing.
            var backup = GetRawBackupDatabaseList().FirstOrDefault(b => b.backupName == backupName || Path.GetFileNameWithoutExtension(b.backupName) == backupName);
            if (backup != null)
            {
                File.Delete(GetBackupFolder() + backup.backupName);
                backupDatabaseInfoManager.DeleteDatabaseBackup(backup);
            }
        }

        public void Dispose()
        {
            infoManager?.Dispose();
        }
    }
}
