/*
 * Reports and administers the KICHUB schema inside the application's SQLite file. The
 * DatabaseVersion table is the marker: if it is absent the schema counts as not there, and its
 * last row by rowid holds the installed version, which is compared as a number against
 * CURRENT_DATABASE_VERSION. Creation runs the embedded script, then appends a version row when the
 * last one differs. Deletion drops the tables that the script declares, in reverse order. Status
 * and version reads first check sqlite_master through TableExists, so they also work on an empty
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GARDANIXDataStructure;
using GARDANIXDataStructure.Enums;

namespace GARDANIXDataBusiness.BusinessLogic
{
    /// <summary>
    /// Administration of the KICHUB database. On SQLite the database is the tables of KICHUB.sql in the
    /// application's database file: creating it runs the script, deleting it drops those tables.
    /// </summary>
    public class GARDANIXDatabaseManagers : IDisposable
    {
        /// <summary>
        /// Kept as four-digit text: GetDBStatus parses it, so "0034" counts as 34, while
        /// CreateOrUpgradeDatabase writes and compares the string exactly.
        /// </summary>
        public const string CURRENT_DATABASE_VERSION = "0034";

        protected readonly KICHUBDbContext db = new KICHUBDbContext();

        public virtual void Dispose()
        {
            db.Dispose();
        }

        public DB_STATUS GetDBStatus()
        {
            if (!TableExists("DatabaseVersion"))
            {
                return DB_STATUS.NOT_EXIT;
            }
            // A stored "0033" against "0034" gives 33 < 34, so OLD_VERSION; an equal or higher
            // version gives VALID. An empty table reads as the fallback "0", so OLD_VERSION. A
            // non-numeric stored version makes int.Parse throw.
            return int.Parse(GetCurrentDatabaseVersion().version) < int.Parse(CURRENT_DATABASE_VERSION) ? DB_STATUS.OLD_VERSION : DB_STATUS.VALID;
        }

        /// <summary>Creates the missing KICHUB tables and records the current version.</summary>
        public void CreateOrUpgradeDatabase()
        {
            db.Database.ExecuteSqlCommand(KICHUBDbContext.SchemaScript());
            // Compares the exact string of the last row, so a rerun at the same version adds no
            // second row; any other last value, including the "0" fallback, gets a new row
            // appended rather than updated.
            if (GetCurrentDatabaseVersion().version != CURRENT_DATABASE_VERSION)
            {
                db.Database.ExecuteSqlCommand("INSERT INTO DatabaseVersion (version, updatedDate) VALUES (@p0, @p1)", CURRENT_DATABASE_VERSION, DateTime.Now);
            }
        }

        public VersionInfo GetCurrentDatabaseVersion()
        {
            // The last row by rowid is taken as current; with no table or no rows the "0"
            // placeholder makes callers see the oldest possible version.
            return GetAllDatabaseVersion().LastOrDefault() ?? new VersionInfo { version = "0" };
        }

        public List<VersionInfo> GetAllDatabaseVersion()
        {
            // Guarded because selecting from a missing table fails in SQLite; ordering by rowid
            // puts the rows appended by CreateOrUpgradeDatabase in insertion order.
            return TableExists("DatabaseVersion")
                ? db.Database.SqlQuery<VersionInfo>("SELECT version, updatedDate FROM DatabaseVersion ORDER BY rowid").ToList()
                : new List<VersionInfo>();
        }

        public BackupHistory GetLastBackupRestoreAction()
        {
            // Newest entry by Id; null both when the table is missing and when it has no rows.
            return TableExists("BackupHistory")
                ? db.Database.SqlQuery<BackupHistory>("SELECT Action, Status, UserName, BackupName, ActionTime FROM BackupHistory ORDER BY Id DESC LIMIT 1").FirstOrDefault()
                : null;
        }

        /// <summary>The database file that holds the KICHUB data.</summary>
        public List<DatabaseInfo> GetAllDatabase()
        {
            var path = new SQLiteConnectionStringBuilder(db.Database.Connection.ConnectionString).DataSource;
            // Expands the |DataDirectory| macro to the AppDomain's DataDirectory, or to the base
            // directory when that is unset, plus a separator, e.g. "|DataDirectory|app.db" becomes
            // "<base>\app.db".
            path = path.Replace("|DataDirectory|", (AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory) + Path.DirectorySeparatorChar);
            var file = new FileInfo(path);
            var list = new List<DatabaseInfo>();
            // Empty unless the file exists and already holds the schema, so the list has at most
            // one entry.
            if (file.Exists && TableExists("DatabaseVersion"))
            {
                // Size in MB with two decimals: 3,145,728 bytes / 1,048,576 gives "3.00 MB".
                // DBName is the file name without extension, which DeleteDatabase matches.
                list.Add(new DatabaseInfo { DBName = Path.GetFileNameWithoutExtension(file.Name), DBPath = file.FullName, Size = string.Format("{0:0.00} MB", file.Length / 1048576.0) });
            }
            return list;
        }

        public IEnumerable<DatabaseInstanceInfo> GetAllDatabaseInstance()
        {
            return GetAllDatabase().Select(d => new DatabaseInstanceInfo { DatabaseName = d.DBName, DatabasePath = d.DBPath, Size = d.Size });
        }

        public List<FixedDrivesInfo> GetFixedDrives()
        {
            // Only ready fixed drives are listed, since TotalSize and AvailableFreeSpace throw on
            // a drive that is not ready.
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .Select(d => new FixedDrivesInfo { Name = d.Name, TotalSize = d.TotalSize, FreeSpace = d.AvailableFreeSpace }).ToList();
        }

        public void DeleteDatabase(string databaseName)
        {
            // Any name other than the one file reported, or a file without the schema, leaves
            // everything untouched.
            if (GetAllDatabase().Any(d => d.DBName == databaseName))
            {
                DeleteAllO2Database();
            }
        }

        /// <summary>Drops every KICHUB table, the newest first.</summary>
        public void DeleteAllO2Database()
        {
            // Table names are captured in their order in the script and reversed, so the last
            // declared table is dropped first.
            var tables = Regex.Matches(KICHUBDbContext.SchemaScript(), @"CREATE TABLE IF NOT EXISTS (\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Reverse();
            foreach (var table in tables)
            {
                // Only \w characters can reach this statement; IF EXISTS lets a rerun or a partly
                // created schema pass without error.
                db.Database.ExecuteSqlCommand("DROP TABLE IF EXISTS " + table);
            }
        }

        public void DeleteAllO2DatabaseCurrent()
        {
            DeleteAllO2Database();
        }

        public void DeleteDBInstance(DatabaseInstanceInfo database, out string message)
        {
            DeleteDatabase(database.DatabaseName);
            message = "";
        }

        /// <summary>SQLite has no server to stop: the pooled connections are closed, which releases the database file.</summary>
        public void StopServer()
        {
            SQLiteConnection.ClearAllPools();
        }

        private bool TableExists(string table)
        {
            // SQLite returns COUNT(*) as a 64-bit integer, hence long.
            return db.Database.SqlQuery<long>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @p0", table).First() > 0;
        }
    }
}
