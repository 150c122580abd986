/*
 * Manages automatic backup on top of the backup/restore model. It reads and saves the auto-backup
 * setting through one process-wide cached AutoBackupSetting backed by an ini file under the
 * application's Log folder, and it starts or stops the global backup thread according to that
 * setting. It also checks folder access and free disk space before a backup. Failures are kept
 * newest first in a JSON error log under the application base directory, which callers read with
 * GetLastAutoBackupError and clear entry by entry with AcknowledgeAutoBackupError. Each error-log
 * call reloads the whole file, and the add and acknowledge calls rewrite it, so no error list is
 * held between calls.
 */
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Utility;
using GARDANIXDataStructure;
using GARDANIXErrorManager;
using GARDANIXFileIO.Helper;
using GARDANIXFileIO.INI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;

namespace GARDANIX.Web.Models.Business
{
    public class AutoBackupRestoreModel : BackupRestoreModel
    {
        public AutoBackupRestoreModel(string backupFolder)
            : base(backupFolder)
        {
        }

        /// <summary>
        /// Process-wide cache shared by every instance; null until the first GetAutoBackupSetting
        /// or SetAutoBackupSetting call creates it from the ini file.
        /// </summary>
        private static AutoBackupSetting SystemAutoBackupSetting;
        /// <summary>
        /// Relative to the AppDomain base directory; holds the whole error list as one JSON array.
        /// </summary>
        private const string AutoBackupErrorStoreFile = @"/Log/AutoBackupError.log";
        private const string AutoBackupIniPath = @"\Log\KICHUB.setting";
        /// <summary>
        /// Gigabytes kept back on the backup drive: CheckSpaceForBackup subtracts this from the
        /// drive's total size before comparing it with free space.
        /// </summary>
        public const int DRIVE_SIZE_FOR_OTHER = 50;
        /// <summary>
        /// Gigabytes assumed for the next backup when no earlier backup is recorded.
        /// </summary>
        public const int DRIVE_SIZE_FOR_FIRST_BACKUP = 20;

        public void StartAutoBackupThread()
        {
            // The base class's backup folder is set before the IsUse check, so the folder follows
            // the setting even when auto backup is off.
            var autoBackupSetting = GetAutoBackupSetting();
            BackupRestoreModel.SetBackupFolder(autoBackupSetting.BackupFolder);
            if (autoBackupSetting.IsUse)
            {
                AutoBackupJob autoBackupJob = new AutoBackupJob();
                if (autoBackupSetting != null)
                {
                    autoBackupJob.StartAutoBackupThread(autoBackupSetting);
                }
            }
            else
            {
                // Auto backup is disabled, so any thread already running from an earlier start is
                // stopped.
                StopAutoBackupThread();
            }
        }

        public void StopAutoBackupThread()
        {
            AutoBackupJob.StopGlobalAutoBackupThread();
        }

        public void StartAutoBackupJob()
        {
            var autoBackupSetting = GetAutoBackupSetting();
            if (autoBackupSetting != null && autoBackupSetting.IsUse)
            {
                // Turns the seven day flags into a DayOfWeek array; for example, the Monday and
                // Friday flags give {Monday, Friday}. Hour and minute are taken from the UTC time
                // of day.
                List<DayOfWeek> dayOfWeekList = new List<DayOfWeek>();
                if (autoBackupSetting.DaysOfWeek.Sunday)
                {
                    dayOfWeekList.Add(DayOfWeek.Sunday);
                }
                if (autoBackupSetting.DaysOfWeek.Monday)
                {
                    dayOfWeekList.Add(DayOfWeek.Monday);
                }
                if (autoBackupSetting.DaysOfWeek.Tuesday)
                {
                    dayOfWeekList.Add(DayOfWeek.Tuesday);
                }
                if (autoBackupSetting.DaysOfWeek.Wednesday)
                {
                    dayOfWeekList.Add(DayOfWeek.Wednesday);
                }
                if (autoBackupSetting.DaysOfWeek.Thursday)
                {
                    dayOfWeekList.Add(DayOfWeek.Thursday);
                }
                if (autoBackupSetting.DaysOfWeek.Friday)
                {
                    dayOfWeekList.Add(DayOfWeek.Friday);
                }
                if (autoBackupSetting.DaysOfWeek.Saturday)
                {
                    dayOfWeekList.Add(DayOfWeek.Saturday);
                }
                CreateAutoBackupJob(dayOfWeekList.ToArray(), autoBackupSetting.TimeOfDayUtc.Hour, autoBackupSetting.TimeOfDayUtc.Minute);
            }
        }

        private void CreateAutoBackupJob(DayOfWeek[] dayOfWeekArr, int hour, int minute)
        {
        }

        private List<AutoBackupError> LoadAutoBackupErrorList()
        {
            // A missing or empty file gives an empty list rather than null.
            string data = string.Empty;
            string filePath = AppDomain.CurrentDomain.BaseDirectory + AutoBackupErrorStoreFile;
            if (File.Exists(filePath))
            {
                data = File.ReadAllText(filePath);
            }
            List<AutoBackupError> autoBackupErrorList;
            if (string.IsNullOrEmpty(data))
            {
                autoBackupErrorList = new List<AutoBackupError>();
            }
            else
            {
                autoBackupErrorList = JsonConvert.DeserializeObject<List<AutoBackupError>>(data);
            }
            return autoBackupErrorList;
        }

        private void SaveAutoBackupErrorList(List<AutoBackupError> autoBackupErrorList)
        {
            string data = JsonConvert.SerializeObject(autoBackupErrorList);
            string filePath = AppDomain.CurrentDomain.BaseDirectory + AutoBackupErrorStoreFile;
            FileInfo file = new FileInfo(filePath);
            // Creates the Log folder on the first save so that WriteAllText does not fail on a
            // missing directory.
            if (!Directory.Exists(file.Directory.FullName))
            {
                Directory.CreateDirectory(file.Directory.FullName);
            }
            File.WriteAllText(filePath, data);
        }

        /// <summary>
        /// Add Auto Backup Error
        /// Error will be acknowledged by GUID
        /// </summary>
        public void AddAutoBackupError(AutoBackupError autoBackupError)
        {
            List<AutoBackupError> autoBackupErrorList = LoadAutoBackupErrorList();
            // Inserting at index 0 keeps the newest error first, which GetLastAutoBackupError
            // relies on.
            autoBackupErrorList.Insert(0, autoBackupError);
            SaveAutoBackupErrorList(autoBackupErrorList);
        }

        /// <summary>
        /// get last error from log
        /// this function will not remove asked message from log
        /// </summary>
        public AutoBackupError GetLastAutoBackupError()
        {
            // Returns the most recently added error, or null when the log is empty or missing; the
            // entry stays in the file.
            return LoadAutoBackupErrorList().FirstOrDefault();
        }

        /// <summary>
        /// remove asked message from log
        /// The message will be removed by GUID
        /// </summary>
        public void AcknowledgeAutoBackupError(AutoBackupError autoBackupError)
        {
            List<AutoBackupError> autoBackupErrorList = LoadAutoBackupErrorList();
            // Matches only on GUID, so the caller may pass a different instance with the same
            // GUID. If nothing matches, Remove(null) removes nothing and the file is rewritten
            // unchanged.
            AutoBackupError deletedAutoBackupError = autoBackupErrorList.FirstOrDefault((a) => a.GUID.CompareTo(autoBackupError.GUID) == 0);
            autoBackupErrorList.Remove(deletedAutoBackupError);
            SaveAutoBackupErrorList(autoBackupErrorList);
        }

        #region Auto backup Sys setting
        private static void CreateSystemAutoBackupSetting()
        {
            // Binds the setting to the ini file path; no values are read until LoadSetting is
            // called.
            SystemAutoBackupSetting = new AutoBackupSetting(new IniFile(AppDomain.CurrentDomain.BaseDirectory + AutoBackupIniPath));
        }

        public AutoBackupSetting GetAutoBackupSetting()
        {
            try
            {
                // Only the first call builds the cache by creating defaults, loading the file and
                // saving it back. Later calls return the cached object without rereading the file,
                // so edits made directly to the ini file are not seen by them.
                if (SystemAutoBackupSetting == null)
                {
                    //Step1 : Create system default
                    CreateSystemAutoBackupSetting();

                    //step2 : load from file
                    //Ignore error if can not load (file is not exist etc)
                    SystemAutoBackupSetting.LoadSetting();

                    //step3 : save to create file
                    SystemAutoBackupSetting.SaveSetting();
                }
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped in GARDANIXException, so callers handle one
                // exception type.
                throw new GARDANIXException(ex);
            }

            return SystemAutoBackupSetting;
        }

        public void SetAutoBackupSetting(AutoBackupSetting autoBackupSetting)
        {
            try
            {
                // Creating the default first guarantees an ini file object exists to carry over to
                // the new setting.
                if (SystemAutoBackupSetting == null)
                {
                    //Step1 : Create system default
                    CreateSystemAutoBackupSetting();
                }

                //step1 : keep ini content (path of ini file)
                IniFile iniFile = SystemAutoBackupSetting.autoBackupIni;

                //step2 : set new content
                SystemAutoBackupSetting = autoBackupSetting;
                // The caller's object becomes the cached instance and takes over the previous ini
                // file object, so SaveSetting writes to the same path. Later changes the caller
                // makes to that object also change the cache.
                SystemAutoBackupSetting.autoBackupIni = iniFile;

                //step3 : save to create file
                SystemAutoBackupSetting.SaveSetting();
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
        }

        /// <summary>
        /// Check folder accessable
        /// Folder can access by current service account
        /// </summary>
        public static bool CheckFolderAccessable(AutoBackupSetting autoBackupSetting, ref string errorCode)
        {
            // On success errorCode is reset to an empty string; on failure it is set to
            // CANT_ACCESS_BACKUP_FOLDER. The returned flag matches in both cases.
            bool isSuccess = KICHUBUtility.CheckFolderAccessable(autoBackupSetting.BackupFolder);

            if (!isSuccess)
            {
                errorCode = BackupRestoreError.CANT_ACCESS_BACKUP_FOLDER;
                return isSuccess;
            }

            errorCode = "";
            return isSuccess;
        }

        /// <summary>
        /// Check space for backup
        /// </summary>
        public static bool CheckSpaceForBackup(BackupRestoreModel backupRestoreModel, AutoBackupSetting autoBackupSetting, ref string errorCode)
        {
            var path = autoBackupSetting.BackupFolder;
            var dd = new DriveInfo(path);
            // d is built from the root name of the drive holding the backup folder, so the sizes
            // below are for the whole drive.
            var d = new DriveInfo(dd.Name);
            // Usable capacity in GiB after reserving DRIVE_SIZE_FOR_OTHER; for example, a 500 GiB
            // drive gives 450.
            double allDriveSpace = (d.TotalSize) / 1024.0 / 1024.0 / 1024.0 - DRIVE_SIZE_FOR_OTHER;
            ulong freeBytesAvailableD;
            BackupRestoreModel.DriveFreeBytes(path, out freeBytesAvailableD);

            double freeSpaceD = (double)(freeBytesAvailableD) / 1024.0 / 1024.0 / 1024.0;
            // Takes the smaller of actual free space and usable capacity. With 450 usable and 100
            // free, freeSpace is 100. On a 40 GiB drive, usable capacity is -10, so the else
            // branch reports NOT_ENOUGH_SPACE.
            double freeSpace = Math.Min(freeSpaceD, allDriveSpace);
            bool IsEnoughSpace = true;

            if (freeSpace > 0)
            {
                string filter = "{\"pagination\":{\"orderBy\":\"dateCreated\"}}";
                JObject jfilter = JObject.Parse(filter);

                //get database
                int totalcounts = 0, filteredCounts = 0, paginationFilteredCounts = 0;
                // Only the first entry of the list, requested with an order by dateCreated, is
                // used as the reference backup; the out counts are not used.
                object dbHistory = backupRestoreModel.GetBackupDatabaseList("", jfilter, out totalcounts, out filteredCounts, out paginationFilteredCounts, DRIVE_SIZE_FOR_OTHER).FirstOrDefault();

                BackupDatabaseInfo lastbackupDatabaseInfo = null;
                if (dbHistory != null)
                {
                    // Round-trips through JObject to turn the returned object into a
                    // BackupDatabaseInfo.
                    lastbackupDatabaseInfo = JObject.FromObject(dbHistory).ToObject<BackupDatabaseInfo>();
                }


                double lastBackupSize;
                if (lastbackupDatabaseInfo == null)
                {
                    lastBackupSize = DRIVE_SIZE_FOR_FIRST_BACKUP;
                }
                else
                {
                    var lastBackupFilePath = BackupRestoreModel.GetBackupFolder() + lastbackupDatabaseInfo.backupName;
                    // Size of that backup file in GiB plus a 10% margin; for example, a 10 GiB
                    // file needs 11 GiB.
                    lastBackupSize = (new FileInfo(lastBackupFilePath).Length + 0.0) / 1024.0 / 1024.0 / 1024.0 * 110 / 100;
                }

                // Clamps the result at zero. For example, 100 free minus 11 leaves 89 and passes,
                // while 15 free with no earlier backup (20 needed) leaves 0 and fails.
                freeSpace = Math.Max(freeSpace - lastBackupSize, 0);
                if (freeSpace <= 0)
                {
                    IsEnoughSpace = false;
                    errorCode = BackupRestoreError.NOT_ENOUGH_SPACE;
                }
            }
            else
            {
                IsEnoughSpace = false;
                errorCode = BackupRestoreError.NOT_ENOUGH_SPACE;
            }

            // errorCode is written only on failure, so on success it keeps whatever value the
            // caller passed in.
            return IsEnoughSpace;
        }
        #endregion
    }
}
