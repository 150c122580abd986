/*
 * Tests automatic backup of the shared test database from start to finish. A schedule saved
 * through AutoBackupRestoreModel is read back from the settings file. The model's background
 * thread then writes a zip that restores to a working database, and direct AutoBackupJob runs
 * rotate old zips. A fresh model lists the backups that are on disk. A second test points the job
 * at a folder that cannot be created and follows the recorded error until it is acknowledged.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Utility;
using GARDANIXFileIO.INI;
using Xunit;

namespace GARDANIX.Web.Tests
{
    /// <summary>
    /// Runs in the Database collection, so it shares one seeded temporary database with the other
    /// classes there; rows and settings left by one test are visible to the next.
    /// </summary>
    [Collection("Database")]
    public class AutoBackupTests
    {
        private static string NewFolder()
        {
            // Gives a unique name on each call. The trailing slash matters, since the saved
            // BackupFolder is compared with this exact string.
            return Path.Combine(Path.GetTempPath(), "gardanix-backup-" + Guid.NewGuid().ToString("N")) + "/";
        }

        private static AutoBackupSetting Schedule(string folder, DateTime time)
        {
            var setting = new AutoBackupSetting { IsUse = true, TimeOfDay = time, MaxNumberOfKeepBackup = 2, BackupFolder = folder };
            // Sets the DaysOfWeek property named after the weekday of the run time to true. For
            // example, a run on a Tuesday sets Tuesday, so the schedule fires that same day.
            typeof(MyDaysOfWeek).GetProperty(time.DayOfWeek.ToString()).SetValue(setting.DaysOfWeek, true);
            return setting;
        }

        [Fact]
        public void ScheduledRunWritesABackupThatRestoresTheDataAndOnlyTheNewestAreKept()
        {
            var folder = NewFolder();
            using (var model = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
            {
                model.SetAutoBackupSetting(Schedule(folder, DateTime.Now.AddSeconds(2)));
                var saved = new AutoBackupSetting(new IniFile(AppDomain.CurrentDomain.BaseDirectory + "/Log/KICHUB.setting"));
                saved.LoadSetting();
                Assert.Equal(folder, saved.BackupFolder);
                Assert.Equal(2, saved.MaxNumberOfKeepBackup);

                model.StartAutoBackupThread();
                // Polls every 250 ms while the background thread reaches the time set two seconds
                // ahead and writes its zip.
                for (var i = 0; i < 40 && !Directory.Exists(folder) || !Directory.GetFiles(folder, "*.zip").Any(); i++)
                {
                    Thread.Sleep(250);
                }
                model.StopAutoBackupThread();

                var backup = Directory.GetFiles(folder, "*.zip").Single();
                var restored = Path.Combine(folder, "restored.sqlite");
                ZipFile.OpenRead(backup).Entries.Single().ExtractToFile(restored);
                using (var connection = new SQLiteConnection("Data Source=" + restored))
                {
                    connection.Open();
                    var command = connection.CreateCommand();
                    command.CommandText = "SELECT UserName FROM AspNetUsers WHERE UserName = 'admin'";
                    Assert.Equal("admin", command.ExecuteScalar());
                }
                SQLiteConnection.ClearAllPools();

                // At most two backups are kept, so these two runs make three zips; the scheduled
                // one, the oldest, is deleted and two remain.
                new AutoBackupJob().Execute();
                new AutoBackupJob().Execute();
                Assert.Equal(2, Directory.GetFiles(folder, "*.zip").Length);
                Assert.False(File.Exists(backup));

                // The test expects a count that is not a number to load as 5.
                new IniFile(AppDomain.CurrentDomain.BaseDirectory + "/Log/KICHUB.setting").IniWriteValue("AutoBackup", "MaxNumberOfKeepBackup", "many");
                saved.LoadSetting();
                Assert.Equal(5, saved.MaxNumberOfKeepBackup);
            }
            using (var model = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
            {
                Assert.Equal(Directory.GetFiles(folder, "*.zip").Select(Path.GetFileName).OrderBy(n => n), model.GetRawBackupDatabaseList().Select(b => b.backupName).OrderBy(n => n));
            }
        }

        [Fact]
        public void RunIntoAnUnwritableFolderRecordsAnErrorUntilAcknowledged()
        {
            // GetTempFileName creates a file, so no folder can be created beneath its path.
            var blocker = Path.GetTempFileName();
            using (var model = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
            {
                // A time an hour in the past and IsUse off keep the thread from running the job
                // itself, so the Execute call below is the only run.
                var setting = Schedule(blocker + "/backups/", DateTime.Now.AddHours(-1));
                setting.IsUse = false;
                model.SetAutoBackupSetting(setting);
                model.StartAutoBackupThread();

                new AutoBackupJob().Execute();
                var error = model.GetLastAutoBackupError();
                Assert.Equal(GARDANIXErrorManager.BackupRestoreError.CANT_ACCESS_BACKUP_FOLDER, error.ErrorCode);
                Assert.Equal("The server cannot access the backup folder.", error.Message);

                model.AcknowledgeAutoBackupError(error);
                // The ?. lets the check pass whether no error is left or a different one is.
                Assert.NotEqual(error.GUID, model.GetLastAutoBackupError()?.GUID);
            }
        }
    }
}
