/*
 * Runs a scheduled database backup on a background thread and holds the schedule it follows.
 * StartAutoBackupThread replaces any running job with this one, fills the weekday list from the
 * day flags and hands the job to DoWork. DoWork polls about every 500 ms and asks IsTimeToExecute
 * whether the clock is in the few seconds after the scheduled time on an enabled day; if so it
 * calls Execute and then waits out a 15-second pause. Execute checks the folder and free space,
 * makes a zipped backup, deletes the oldest backups beyond the kept count and records any error
 * code. AutoBackupSetting loads and saves the schedule in an INI section and carries JSON names
 * for the same values. The shared state is the static current job and its IsStop flag, which every
 * wait loop checks.
 */
using GARDANIXErrorManager;
using GARDANIXFileIO.INI;
using GARDANIX.Web.Models.Business;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;


namespace GARDANIX.Web.Utility
{
    public class AutoBackupJob
    {
        public const string AUTO_BACKUP_LOG = "\\Log\\autoBackup.log";

        /// <summary>
        /// Pause after each run; it must exceed the 5000 ms trigger window in IsTimeToExecute, so
        /// one scheduled time cannot fire twice.
        /// </summary>
        private const int MIN_ACTION_TIME = 15 * 1000; // 15 seconds

        protected static KICHUBError gardanixErrorManager = KICHUBUtility.GARDANIXErrorManager;

        #region Global AutoBackup
        /// <summary>
        /// The one job whose thread is meant to run; a new start stops this one first.
        /// </summary>
        private static AutoBackupJob GlobalAutoBackupJob = null;

        /// <summary>
        /// Polled by DoWork and MySleepToThisTime; setting it ends the worker within about 500 ms
        /// while the worker is waiting, not while Execute is running.
        /// </summary>
        public bool IsStop { get; set; }

        public AutoBackupSetting Setting { get; set; }

        public static void StopGlobalAutoBackupThread()
        {
            if (GlobalAutoBackupJob != null)
            {
                GlobalAutoBackupJob.IsStop = true;
                // Gives the worker, which checks IsStop at least every 500 ms while waiting, time
                // to see the flag before the reference is dropped.
                Thread.Sleep(1000);
                GlobalAutoBackupJob = null;
            }
        }

        /// <summary>
        /// Order matters: the old job is stopped before this one is registered, and IsStop and
        /// DayOfWeekList are ready before the thread starts reading them.
        /// </summary>
        public void StartAutoBackupThread(AutoBackupSetting setting)
        {
            StopGlobalAutoBackupThread();
            GlobalAutoBackupJob = this;
            Setting = setting;
            var thread = new Thread(new ParameterizedThreadStart(DoWork));
            IsStop = false;
            // IsTimeToExecute reads DayOfWeekList, so it must be rebuilt here from the DaysOfWeek
            // flags, or edited flags would have no effect.
            if (Setting != null)
                Setting.GenerateDaysOfWeekData();
            // DoWork is static, so the job is passed as the thread argument.
            thread.Start(this);
        }


        private void MySleep(int sleepTime)
        {
            DateTime wakeupTime = DateTime.Now.AddMilliseconds(sleepTime);
            MySleepToThisTime(wakeupTime);
        }

        /// <summary>
        /// Waits until a wall-clock time in slices of at most 500 ms, returning early once IsStop
        /// is set.
        /// </summary>
        private void MySleepToThisTime(DateTime timeToWakeUp)
        {
            int testSleepTime;
            double remainingTime = 0;
            while (((remainingTime = timeToWakeUp.Subtract(DateTime.Now).TotalMilliseconds) > 0) && !IsStop)
            {
                // The cast truncates, so with 0.4 ms left the slice is 0 and the loop re-reads the
                // clock without sleeping.
                testSleepTime = Math.Min(500, (int)remainingTime);
                if (testSleepTime > 0)
                {
                    Thread.Sleep(testSleepTime);
                }
            }
        }

        /// <summary>
        /// Main loop of the worker thread; it runs until IsStop is set, then writes a stop line to
        /// the log.
        /// </summary>
        public static void DoWork(object data)
        {
            GARDANIXFileIO.Log.LogFile.WriteLog("Start auto backup thread", AppDomain.CurrentDomain.BaseDirectory + AUTO_BACKUP_LOG);
            AutoBackupJob job = data as AutoBackupJob;
            int onLoop = 0;
            while (!job.IsStop)
            {
                if (job.IsTimeToExecute())
                {
                    job.Execute();
                    DateTime wakeupTime = DateTime.Now.AddMilliseconds(MIN_ACTION_TIME);
                    // The pause starts when Execute returns, so the trigger window has always
                    // passed before the next check.
                    job.MySleepToThisTime(wakeupTime);
                }
                else
                    Thread.Sleep(500);
                // Writes a heartbeat on every 101st pass (onLoop counts 0 to 100); when idle at
                // 500 ms a pass, that is about every 50 seconds.
                if(onLoop == 100)
                {
                    GARDANIXFileIO.Log.LogFile.WriteLog("Auto backup thread is running", AppDomain.CurrentDomain.BaseDirectory + AUTO_BACKUP_LOG);
                    onLoop = 0;
                }
                else
                {
                    onLoop++;
                }
            }
            GARDANIXFileIO.Log.LogFile.WriteLog("Stop auto backup thread", AppDomain.CurrentDomain.BaseDirectory + AUTO_BACKUP_LOG);
        }

        /// <summary>
        /// True only on an enabled weekday within the first 5000 ms (MIN_ACTION_TIME / 3) after
        /// today's scheduled time. Only the hour, minute and second of TimeOfDay are used. With
        /// 02:00:00 set, a check at 02:00:03 gives 3000 and runs; a check at 02:00:06 gives 6000
        /// and does not. The 500 ms polling lands inside the window.
        /// </summary>
        private bool IsTimeToExecute()
        {
            var result = false;
            DateTime now = DateTime.Now;
            if (Setting.DayOfWeekList.Contains(now.DayOfWeek))
            {
                DateTime scheduleTime = new DateTime(now.Year, now.Month, now.Day, Setting.TimeOfDay.Hour
                    , Setting.TimeOfDay.Minute, Setting.TimeOfDay.Second);
                double distance = now.Subtract(scheduleTime).TotalMilliseconds;
                if (distance >= 0 && distance <= MIN_ACTION_TIME / 3)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Each step runs only if the one before it passed, and each check writes its failure into
        /// backupErrorCode by ref. A non-empty code at the end is stored as an unconfirmed error
        /// and logged.
        /// </summary>
        public void Execute()
        {
            GARDANIXFileIO.Log.LogFile.WriteLog("Do backup now!!!", AppDomain.CurrentDomain.BaseDirectory + AUTO_BACKUP_LOG);
            var backupErrorCode = string.Empty;
            using (var backupRestoreModel = new AutoBackupRestoreModel(BackupRestoreModel.GetBackupFolder()))
            {
                try
                {
                    // Folder, space and retention use the setting read fresh from the model, not
                    // this job's Setting.
                    var autoBackupSetting = backupRestoreModel.GetAutoBackupSetting();
                    var checkAccess = AutoBackupRestoreModel.CheckFolderAccessable(autoBackupSetting, ref backupErrorCode);
                    GARDANIXFileIO.Log.LogFile.WriteLog("Valid Folder: "+ checkAccess.ToString(), AppDomain.CurrentDomain.BaseDirectory + AUTO_BACKUP_LOG);
                    if (checkAccess)
                    {
                        var isFreeSpaceValid = AutoBackupRestoreModel.CheckSpaceForBackup(backupRestoreModel,
                            autoBackupSetting, ref backupErrorCode);
                        GARDANIXFileIO.Log.LogFile.WriteLog("Valid Space: " + isFreeSpaceValid.ToString(), AppDomain.CurrentDomain.BaseDirectory + AUTO_BACKUP_LOG);
                        if (isFreeSpaceValid)
                        {
                            var dbName = string.Empty;
                            var autoBackupFullPath = string.Empty;
                            if (backupRestoreModel.BackupDatabaseAndZip("admin", dbName, ref autoBackupFullPath))
                            {
                                // Sorted oldest first, so the loop below removes the oldest ones.
                                var backupDbList = backupRestoreModel.GetRawBackupDatabaseList()
                                    .OrderBy(b => b.dateCreated).ToList();
                                var numberOfBackupList = backupDbList.Count;
                                var maxNumberOfKeepBackup = autoBackupSetting.MaxNumberOfKeepBackup;
                                // Deletes count minus limit backups; with 7 backups and a limit of
                                // 5, the two oldest go. If the limit is at or above the count,
                                // nothing is deleted.
                                for (int i = 0, toBeDelete = numberOfBackupList - maxNumberOfKeepBackup; i < toBeDelete; i++)
                                {
                                    var deleteBackupName = Path.GetFileNameWithoutExtension(backupDbList[i].backupName);
                                    backupRestoreModel.DeleteBackupDatabase(deleteBackupName, "admin");
                                }
                            }
                            else
                                backupErrorCode = backupRestoreModel.GetLastError().ErrorCode;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception's message and stack trace are stored as the error code, so a
                    // failed run is still recorded below.
                    backupErrorCode = $"{ex.Message}\r\n{ex.StackTrace}";
                }

                // Runs inside the using block, because the error is stored through the model
                // before it is disposed.
                if (!string.IsNullOrEmpty(backupErrorCode))
                {
                    backupRestoreModel.AddAutoBackupError(new AutoBackupError
                    {
                        EventTime = DateTime.Now,
                        ErrorCode = backupErrorCode,
                        Message = gardanixErrorManager.GetErrorMessage(backupErrorCode, null),
                        Status = (int)DBBusinessConstants.AUTO_BACKUP_STATUS.NOT_CONFIRM,
                        UserName = "admin",
                    });
                }
            }
            if (string.IsNullOrEmpty(backupErrorCode))
                GARDANIXFileIO.Log.LogFile.WriteLog("AutoBackup Ok", AppDomain.CurrentDomain.BaseDirectory + AUTO_BACKUP_LOG);
            else
                GARDANIXFileIO.Log.LogFile.WriteLog($"AutoBackup Error: {backupErrorCode}", AppDomain.CurrentDomain.BaseDirectory + AUTO_BACKUP_LOG);
        }
        #endregion
    }

    /// <summary>
    /// The schedule and folder options for auto backup. LoadSetting and SaveSetting map it to the
    /// INI "AutoBackup" section, and the JsonProperty names map it to JSON.
    /// </summary>
    public class AutoBackupSetting
    {
        /// <summary>
        /// Format of TimeOfDayString ("HH:mm:ss"); the INI file uses TimeFormat ("HHmmss").
        /// </summary>
        private const string TIME_OF_DAY_FORMAT = "HH:mm:ss";
        public GARDANIXFileIO.INI.IniFile autoBackupIni { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "isUse")]
        public bool IsUse { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "daysOfWeek")]
        public MyDaysOfWeek DaysOfWeek { get; set; }
        /// <summary>
        /// Built from DaysOfWeek by GenerateDaysOfWeekData; the scheduler reads this list, not the
        /// flags.
        /// </summary>
        public List<DayOfWeek> DayOfWeekList { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "timeOfDay")]
        public DateTime TimeOfDay { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "timeOfDayString")]
        public string TimeOfDayString { get; set; }
        public DateTime TimeOfDayUtc
        {
            get { return TimeOfDay.ToUniversalTime(); }
        }
        [Newtonsoft.Json.JsonProperty(PropertyName = "maxNumberOfKeepBackup")]
        public int MaxNumberOfKeepBackup { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "isUseDefaultBackupFolder")]
        public bool IsUseDefaultBackupFolder { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "backupFolder")]
        public string BackupFolder { get; set; }

        private readonly string AutoBackupSection = "AutoBackup";
        private readonly string TimeFormat = "HHmmss";

        public AutoBackupSetting()
        {
            autoBackupIni = null;
            DaysOfWeek = new MyDaysOfWeek();
            DayOfWeekList = new List<DayOfWeek>();
        }

        public AutoBackupSetting(IniFile autoBackupIni)
        {
            this.autoBackupIni = autoBackupIni;
            DaysOfWeek = new MyDaysOfWeek();
            DayOfWeekList = new List<DayOfWeek>();
        }

        /// <summary>
        /// Copies a setting. DayOfWeekList gets a new list, but DaysOfWeek is the same object, so
        /// changing a flag on one copy changes the other.
        /// </summary>
        public AutoBackupSetting(AutoBackupSetting setting)
        {
            this.autoBackupIni = setting.autoBackupIni;
            IsUse = setting.IsUse;
            this.DaysOfWeek = setting.DaysOfWeek;
            DayOfWeekList = new List<DayOfWeek>();
            if (setting.DayOfWeekList != null)
                DayOfWeekList.AddRange(setting.DayOfWeekList);
            this.TimeOfDay = setting.TimeOfDay;
            this.TimeOfDayString = setting.TimeOfDayString;
            this.MaxNumberOfKeepBackup = setting.MaxNumberOfKeepBackup;
            IsUseDefaultBackupFolder = setting.IsUseDefaultBackupFolder;
            BackupFolder = setting.BackupFolder;
        }

        public void GenerateDaysOfWeekData()
        {
            DayOfWeekList = new List<DayOfWeek>();
            if (DaysOfWeek.Sunday)
                DayOfWeekList.Add(DayOfWeek.Sunday);
            if (DaysOfWeek.Monday)
                DayOfWeekList.Add(DayOfWeek.Monday);
            if (DaysOfWeek.Tuesday)
                DayOfWeekList.Add(DayOfWeek.Tuesday);
            if (DaysOfWeek.Wednesday)
                DayOfWeekList.Add(DayOfWeek.Wednesday);
            if (DaysOfWeek.Thursday)
                DayOfWeekList.Add(DayOfWeek.Thursday);
            if (DaysOfWeek.Friday)
                DayOfWeekList.Add(DayOfWeek.Friday);
            if (DaysOfWeek.Saturday)
                DayOfWeekList.Add(DayOfWeek.Saturday);
        }

        /// <summary>
        /// Reads every value from the INI section, using a default for each key that is missing or
        /// does not parse.
        /// </summary>
        public void LoadSetting()
        {
            // Use auto backup
            int isUse;
            if (!int.TryParse(autoBackupIni.IniReadValue(AutoBackupSection, "UseAutoBackup"), out isUse))
                isUse = 0;
            IsUse = (isUse == 1);
            // Seven characters, Sunday first, where '1' enables the day; the default "0111110"
            // enables Monday to Friday.
            string daysOfWeekString = "0111110";
            var strDaysOfWeekString = autoBackupIni.IniReadValue(AutoBackupSection, "DaysOfWeek");
            if (!string.IsNullOrEmpty(strDaysOfWeekString))
                daysOfWeekString = strDaysOfWeekString;
            DaysOfWeek = new MyDaysOfWeek();
            DaysOfWeek.Sunday = daysOfWeekString[0] == '1';
            DaysOfWeek.Monday = daysOfWeekString[1] == '1';
            DaysOfWeek.Tuesday = daysOfWeekString[2] == '1';
            DaysOfWeek.Wednesday = daysOfWeekString[3] == '1';
            DaysOfWeek.Thursday = daysOfWeekString[4] == '1';
            DaysOfWeek.Friday = daysOfWeekString[5] == '1';
            DaysOfWeek.Saturday = daysOfWeekString[6] == '1';
            // Default time "020000" in HHmmss is 02:00:00.
            string timeOfDayString = "020000";
            var strTimeOfDayString = autoBackupIni.IniReadValue(AutoBackupSection, "TimeOfDay");
            if (!string.IsNullOrEmpty(strTimeOfDayString))
                timeOfDayString = strTimeOfDayString;
            DateTime dtTimeOfDay;
            // If parsing fails the out value stays DateTime.MinValue, so the time becomes
            // 00:00:00; the null provider means the current culture is used.
            DateTime.TryParseExact(timeOfDayString, TimeFormat, null, DateTimeStyles.None, out dtTimeOfDay);
            TimeOfDay = dtTimeOfDay;
            int maxNumberOfKeepBackup;
            var strMaxNumberOfKeepBackup = autoBackupIni.IniReadValue(AutoBackupSection, "MaxNumberOfKeepBackup");
            if (!int.TryParse(strMaxNumberOfKeepBackup, out maxNumberOfKeepBackup))
                maxNumberOfKeepBackup = 5;
            MaxNumberOfKeepBackup = maxNumberOfKeepBackup;
            BackupFolder = autoBackupIni.IniReadValue(AutoBackupSection, "BackupFolder");
            int isUseDefaultBackupFolder;
            // A missing or non-numeric value means the default folder is used.
            if (!int.TryParse(autoBackupIni.IniReadValue(AutoBackupSection, "UseDefaultBackupFolder"), out isUseDefaultBackupFolder))
                isUseDefaultBackupFolder = 1;
            IsUseDefaultBackupFolder = (isUseDefaultBackupFolder == 1);
        }

        /// <summary>
        /// Writes the same keys LoadSetting reads, with the days in the same Sunday-first order, so
        /// a save followed by a load returns the same values.
        /// </summary>
        public void SaveSetting()
        {
            autoBackupIni.IniWriteValue(AutoBackupSection, "UseAutoBackup", IsUse ? "1" : "0");
            string daysOfWeek = "";
            daysOfWeek += (DaysOfWeek.Sunday ? "1" : "0");
            daysOfWeek += (DaysOfWeek.Monday ? "1" : "0");
            daysOfWeek += (DaysOfWeek.Tuesday ? "1" : "0");
            daysOfWeek += (DaysOfWeek.Wednesday ? "1" : "0");
            daysOfWeek += (DaysOfWeek.Thursday ? "1" : "0");
            daysOfWeek += (DaysOfWeek.Friday ? "1" : "0");
            daysOfWeek += (DaysOfWeek.Saturday ? "1" : "0");
            autoBackupIni.IniWriteValue(AutoBackupSection, "DaysOfWeek", daysOfWeek);
            autoBackupIni.IniWriteValue(AutoBackupSection, "TimeOfDay", TimeOfDay.ToString(TimeFormat));
            autoBackupIni.IniWriteValue(AutoBackupSection, "MaxNumberOfKeepBackup", string.Format("{0}", MaxNumberOfKeepBackup));
            autoBackupIni.IniWriteValue(AutoBackupSection, "BackupFolder", BackupFolder);
            autoBackupIni.IniWriteValue(AutoBackupSection, "UseDefaultBackupFolder", IsUseDefaultBackupFolder ? "1" : "0");
        }

        /// <summary>
        /// Parses TimeOfDayString as "HH:mm:ss" with the invariant culture; a string in any other
        /// form makes ParseExact throw.
        /// </summary>
        public void GenerateTimeOfDay()
        {
            TimeOfDay = DateTime.ParseExact(TimeOfDayString, TIME_OF_DAY_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
        }

        public void GenerateTimeOfDayString()
        {
            TimeOfDayString = TimeOfDay.ToString(TIME_OF_DAY_FORMAT);
        }
    }

    /// <summary>
    /// Seven day flags, sent as JSON and turned into DayOfWeekList for scheduling.
    /// </summary>
    public class MyDaysOfWeek
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "sunday")]
        public bool Sunday { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "monday")]
        public bool Monday { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "tuesday")]
        public bool Tuesday { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "wednesday")]
        public bool Wednesday { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "thursday")]
        public bool Thursday { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "friday")]
        public bool Friday { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "saturday")]
        public bool Saturday { get; set; }
    }



    public class AutoBackupThread
    {

        public AutoBackupThread()
        {

        }
    }
}
