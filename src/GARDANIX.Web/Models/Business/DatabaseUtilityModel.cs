/*
 * Wraps the database manager base class for the web layer. It lists database instances with their
 * paths, sizes and version information, deletes databases, and can force SQL Server processes down
 * before a delete. Checks report failure through the shared errorStruct field: CleanError resets
 * it at the start of each check, and GetLastError exposes it afterwards. Callers should therefore
 * read the error right after the check that set it. Unexpected exceptions from history lookups are
 * rethrown as GARDANIXException.
 */
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXDataStructure.Enums;
using GARDANIXErrorManager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;

namespace GARDANIX.Web.Models.Business
{
    public class DatabaseUtilityModel : GARDANIXDatabaseManagers
    {
        protected KICHUBError.SimpleErrorStruct errorStruct;

        public DatabaseUtilityModel()
        {
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #region Database backup and restore


        /// <summary>
        /// Walks the process tree depth first through a WMI query on ParentProcessID, killing
        /// children before their parent. ArgumentException, raised for a process that has already
        /// exited, is ignored so the walk continues.
        /// </summary>
        private static void KillProcessAndChildren(int pid)
        {
            ManagementObjectSearcher processSearcher = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid);
            foreach (ManagementObject mo in processSearcher.Get())
            {
                KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
            }
            try
            {
                Process processById = Process.GetProcessById(pid);
                processById.Kill();
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// Kills every process named sqlservr together with its descendants, which stops all local
        /// SQL Server instances rather than one.
        /// </summary>
        public void KillSQLService()
        {
            Process[] processesByName = Process.GetProcessesByName("sqlservr");
            for (int i = 0; i < processesByName.Length; i++)
            {
                Process process = processesByName[i];
                KillProcessAndChildren(process.Id);
            }
        }

        /// <summary>
        /// Waits one second after the kills before calling DeleteDatabase, giving the processes
        /// time to exit.
        /// </summary>
        public void ForceDeleteDatabase(string databaseName)
        {
            KillSQLService();
            System.Threading.Thread.Sleep(1000);
            DeleteDatabase(databaseName);
        }

        public void DeleteAllKICHUBDBByPrefix()
        {
            DeleteAllO2Database();
        }
        public void DeleteAllKICHUBDBByConfigInSummary()
        {
            DeleteAllO2DatabaseCurrent();
        }

        public object GetAllDatabaseName()
        {
            var lstDbInfo = GetAllDatabaseInstance().ToList();

            // Sorts by a DatabaseName property looked up through reflection on each element.
            lstDbInfo = lstDbInfo.OrderBy(x => x.GetType().GetProperty("DatabaseName").GetValue(x, null)).ToList();
            var currentDBName = "";

            return new
            {
                currentDB = currentDBName,
                databases = lstDbInfo,
            };
        }

        /// <summary>
        /// Builds the summary view: databases sorted by name, a current version label, all versions
        /// and fixed drives. With no databases, versions and fixedDrives stay null, version is
        /// empty and lsDatabase is an empty list.
        /// </summary>
        public object GetAllDatabaseNameInSummaryDB()
        {
            var lstDbInfo = new List<DatabaseInstanceInfo>();
            var currentDBName = "";
            List<VersionInfo> lstVersion = null;
            var lstDatabase = GetAllDatabase();
            List<FixedDrivesInfo> lstFixedDrives = null;

            if (lstDatabase.Any())
            {
                lstDatabase = lstDatabase.OrderBy(x => x.GetType().GetProperty("DBName").GetValue(x, null)).ToList();

                foreach (var item in lstDatabase)
                {
                    lstDbInfo.Add(new DatabaseInstanceInfo { DatabaseName = item.DBName, DatabasePath = item.DBPath, Size = item.Size });
                }

                var ver = GetCurrentDatabaseVersion();
                if (ver != null)
                {
                    // Version 0 with no update date yields an empty label; otherwise the label is
                    // the version followed by its update date in parentheses.
                    if (!ver.updatedDate.HasValue && ver.version == "0")
                    {
                        currentDBName = "";
                    }
                    else
                    {
                        currentDBName = ver.version + " (" + ver.updatedDate.ToString() + ")";
                    }
                }

                lstVersion = GetAllDatabaseVersion();
                lstFixedDrives = GetFixedDrives();
            }

            return new
            {
                versions = lstVersion,
                version = currentDBName,
                lsDatabase = lstDbInfo,
                fixedDrives = lstFixedDrives
            };
        }

        /// <summary>
        /// Same name-sorted mapping as the summary view, without version or drive data; gives an
        /// empty list when there are no databases.
        /// </summary>
        public List<DatabaseInstanceInfo> GetAllVantageDB()
        {
            var lstDbInfo = new List<DatabaseInstanceInfo>();

            var lstDatabase = GetAllDatabase();

            if (lstDatabase.Any())
            {
                lstDatabase = lstDatabase.OrderBy(x => x.GetType().GetProperty("DBName").GetValue(x, null)).ToList();

                foreach (var item in lstDatabase)
                {
                    lstDbInfo.Add(new DatabaseInstanceInfo { DatabaseName = item.DBName, DatabasePath = item.DBPath, Size = item.Size });
                }
            }

            return lstDbInfo;
        }
        protected void CleanError()
        {
            errorStruct = new KICHUBError.SimpleErrorStruct();
        }
        public KICHUBError.SimpleErrorStruct GetLastError()
        {
            return errorStruct;
        }

        /// <summary>
        /// Maps the base class's database status to a result. OLD_VERSION, or a missing database or
        /// service, sets an error code and returns false. VALID and any other status return true
        /// with no error.
        /// </summary>
        public bool IsValidKICHUBDBSet()
        {
            CleanError();

            bool isValidDbSet = false;

            isValidDbSet = true;

            if (isValidDbSet)
            {
                switch (this.GetDBStatus())
                {
                    case DB_STATUS.OLD_VERSION:
                        this.errorStruct.ErrorCode = DatabaseError.OLD_DB_VERSION;
                        isValidDbSet = false;
                        break;
                    case DB_STATUS.NOT_EXIT:
                    case DB_STATUS.MISSION_SERVICE:
                        this.errorStruct.ErrorCode = DatabaseError.MISSING_DATABASE_2;
                        isValidDbSet = false;
                        break;
                    case DB_STATUS.VALID:
                    default:
                        isValidDbSet = true;
                        break;
                }
            }

            return isValidDbSet;
        }

        /// <summary>
        /// Returns the last backup history entry only when it is a Restore that did not reach End,
        /// setting RESTORE_ERROR with a newline parameter. Any other entry gives null and a clean
        /// error state.
        /// </summary>
        private BackupHistory GetRestoreErrorHistory()
        {
            CleanError();

            BackupHistory restoreErrorHistory = null;

            try
            {
                restoreErrorHistory = this.GetLastBackupRestoreAction();
                if (restoreErrorHistory != null && restoreErrorHistory.Action == "Restore" && restoreErrorHistory.Status != "End")
                {
                    errorStruct.ErrorCode = BackupRestoreError.RESTORE_ERROR;
                    errorStruct.Parameters = new string[] { Environment.NewLine };
                }
                else
                {
                    restoreErrorHistory = null;
                }
            }
            catch (GARDANIXException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GARDANIXException(ex);
            }
            return restoreErrorHistory;
        }
        #endregion
    }
}
