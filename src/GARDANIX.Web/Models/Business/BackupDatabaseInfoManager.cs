/*
 * Keeps the backup records for one backup folder in memory and stores them as encrypted JSON in
 * BackupDBInfo.db. Next to it, BackupDBInfo.chk holds the encrypted MD5 hash of that data file.
 * The constructor loads both files through ReadData, and every method that changes the list
 * rewrites both files at once through WriteBackupDatabaseInfoData. When the stored hash does not
 * match the data file, both files are set aside with a .bak suffix and the store starts again
 * empty. An Entity Framework context on a separate connection exposes the older DatabaseHistories
 * table so its rows can be read, copied into the file store and deleted; Dispose releases that
 * context.
 */
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Utility;
using GARDANIXFileIO.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GARDANIX.Web.Models.Business
{
    public class BackupDatabaseInfoManager : IDisposable
    {
        public const string _BACKUP_DB_INFO_FILE = "BackupDBInfo.db";
        public const string _BACKUP_DB_INFO_CHECKSUM_FILE = "BackupDBInfo.chk";

        readonly string BACKUP_DB_FOLDER;
        readonly string BACKUP_DB_INFO_FILE;
        readonly string BACKUP_DB_INFO_CHECKSUM_FILE;
        /// <summary>
        /// Passphrase given to StringCipher when encrypting and decrypting both the data file and
        /// the checksum file.
        /// </summary>
        const string SIMPLE_PASSWORD = @"YOUR_BACKUP_INFO_PASSWORD";

        /// <summary>
        /// Context opened in the constructor and held until Dispose; used only for the
        /// DatabaseHistories table.
        /// </summary>
        private GardanixContext _oldCtx;
        public string OldConnectionString { get; private set; }

        /// <summary>
        /// In-memory list; new records are inserted at index 0. It stays empty when the backup
        /// folder is empty.
        /// </summary>
        private List<BackupDatabaseInfo> backupDatabaseInfoList = new List<BackupDatabaseInfo>();

        #region Contructor
        public BackupDatabaseInfoManager(string backupFolder)
        {
            // Uses the login database connection; the second constructor takes the connection
            // string from the caller instead.
            OldConnectionString = GardanixContext.GetLoginDBConnectionString();
            _oldCtx = new GardanixContext(OldConnectionString);
            // The folder is adjusted by CorrectPath before the file names are appended to it by
            // plain concatenation.
            KICHUBUtility.CorrectPath(ref backupFolder);
            BACKUP_DB_FOLDER = backupFolder;
            BACKUP_DB_INFO_FILE = BACKUP_DB_FOLDER + _BACKUP_DB_INFO_FILE;
            BACKUP_DB_INFO_CHECKSUM_FILE = BACKUP_DB_FOLDER + _BACKUP_DB_INFO_CHECKSUM_FILE;
            // Because loading happens here, constructing the manager may create the folder and
            // both files on disk.
            ReadData();
        }
        public BackupDatabaseInfoManager(string connectionString, string backupFolder)
        {
            OldConnectionString = connectionString;
            _oldCtx = new GardanixContext(OldConnectionString);
            KICHUBUtility.CorrectPath(ref backupFolder);
            BACKUP_DB_FOLDER = backupFolder;
            BACKUP_DB_INFO_FILE = BACKUP_DB_FOLDER + _BACKUP_DB_INFO_FILE;
            BACKUP_DB_INFO_CHECKSUM_FILE = BACKUP_DB_FOLDER + _BACKUP_DB_INFO_CHECKSUM_FILE;
            ReadData();
        }
        #endregion
        #region single user
        private void ReadData()
        {
            //BACKUP_DB_FOLDER is empty > do nothing
            if (string.IsNullOrEmpty(BACKUP_DB_FOLDER))
            {
                // Without a folder nothing is read or created, and the list stays empty.
                return;
            }

            //Step1 : chekc directory exist or not, if not create it
            string dir = BACKUP_DB_FOLDER;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            //step2 : load checksum
            string checkSumPath = BACKUP_DB_INFO_CHECKSUM_FILE;
            bool isFileExist = File.Exists(checkSumPath);
            if (!isFileExist)
            {
                // Creating an empty file lets the decrypt and hash calls below run on a path that
                // exists.
                FileStream fs = File.Create(checkSumPath);
                if (fs != null) fs.Close();
            }
            string checkSum = StringCipher.ReadTextFromFileAndDecrypt(checkSumPath, SIMPLE_PASSWORD);

            // step3 : file path of data (*.db)
            var dataFile = BACKUP_DB_INFO_FILE;
            bool isFileDbExist = File.Exists(dataFile);
            if (!isFileDbExist)
            {
                FileStream fs = File.Create(dataFile);
                if (fs != null) fs.Close();
            }
            // The hash covers the encrypted bytes on disk, which is also how
            // WriteBackupDatabaseInfoData computes it after writing.
            var realCheckSum = Hasher.HashFile(dataFile, HashType.MD5);

            //step4 : Check checksum between checkum file and real file
            if (checkSum == realCheckSum)
            {
                // checksum is corect
                string data = StringCipher.ReadTextFromFileAndDecrypt(dataFile, SIMPLE_PASSWORD);
                backupDatabaseInfoList = JsonConvert.DeserializeObject<List<BackupDatabaseInfo>>(data);
            }
            else
            {
                // On a mismatch, if either file existed before this call, both are kept as .bak
                // copies. When both were just created empty, only a fresh pair is written.
                if (isFileExist || isFileDbExist)
                {
                    //checksum is incorrect > rename file with the .bak extrension
                    File.Delete(checkSumPath + ".bak");
                    // File.Move fails when the target already exists, which is why any earlier
                    // .bak is deleted first; File.Delete does nothing for a missing file.
                    File.Move(checkSumPath, checkSumPath + ".bak");

                    File.Delete(dataFile + ".bak");
                    File.Move(dataFile, dataFile + ".bak");

                    //write new file
                    WriteBackupDatabaseInfoData();
                }
                else
                {
                    //write new file
                    WriteBackupDatabaseInfoData();
                }
            }

        }
        private void WriteBackupDatabaseInfoData()
        {
            // Serializes the whole current list, including entries marked deleted.
            string data = JsonConvert.SerializeObject(backupDatabaseInfoList);
            string checkSumPath = BACKUP_DB_INFO_CHECKSUM_FILE;
            string dataFile = BACKUP_DB_INFO_FILE;

            if (!File.Exists(checkSumPath))
            {
                FileStream fs = File.Create(checkSumPath);
                if (fs != null) fs.Close();
            }

            if (!File.Exists(dataFile))
            {
                FileStream fs = File.Create(dataFile);
                if (fs != null) fs.Close();
            }

            // The data is written first so that the hash taken next covers the new encrypted
            // contents. Writing in the other order would leave a checksum that ReadData rejects on
            // the next load.
            StringCipher.EncryptAndWriteTextToFile(data, dataFile, SIMPLE_PASSWORD);
            StringCipher.EncryptAndWriteTextToFile(Hasher.HashFile(dataFile, HashType.MD5), checkSumPath, SIMPLE_PASSWORD);
        }
        #endregion

        public string connectionString { get; private set; }

        public List<BackupDatabaseInfo> GetAllBackupDatabase()
        {
            try
            {
                // Returns a new list without entries marked deleted, ordered by newest dateCreated
                // first.
                return backupDatabaseInfoList
                                    .Where(x => !x.deleted)
                                    .OrderByDescending(x => x.dateCreated)
                                    .ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public List<BackupDatabaseInfo> GetAllOldBackupDatabase()
        {
            try
            {
                // Entities loaded here are tracked by _oldCtx, which the clean methods rely on
                // when removing them.
                return _oldCtx.DatabaseHistories.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }
        public async Task<bool> CleanAllOldBackupDatabase(List<BackupDatabaseInfo> lsDatabaseHistory)
        {
            bool ret = false;
            try
            {
                foreach (var item in lsDatabaseHistory)
                {
                    // Items are expected to be tracked by this context, for example from
                    // GetAllOldBackupDatabase on the same instance. The method returns true when
                    // at least one row was deleted.
                    _oldCtx.DatabaseHistories.Remove(item);
                }
                ret = await _oldCtx.SaveChangesAsync() > 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
        public async Task<bool> CloneAndCleanAllOldBackupDatabase(List<BackupDatabaseInfo> databaseHistoryList)
        {
            bool ret = false;
            try
            {
                // The input is sorted newest first, then each new record is inserted at index 0,
                // so new records end up oldest first at the front. For example, dates 3, 2, 1 are
                // inserted in that order and leave 1, 2, 3.
                databaseHistoryList = databaseHistoryList.OrderByDescending(x => x.dateCreated).ToList();
                foreach (var databaseHistory in databaseHistoryList)
                {
                    // An existing record with the same backupName receives the six copied fields;
                    // its other fields stay as they were.
                    var DatabaseHistoryIfExist = backupDatabaseInfoList.FirstOrDefault(x => x.backupName == databaseHistory.backupName);
                    if (DatabaseHistoryIfExist != null)
                    {
                        DatabaseHistoryIfExist.dataSetting = databaseHistory.dataSetting;
                        DatabaseHistoryIfExist.dateCreated = databaseHistory.dateCreated;
                        DatabaseHistoryIfExist.dateDeleted = databaseHistory.dateDeleted;
                        DatabaseHistoryIfExist.deleted = databaseHistory.deleted;
                        DatabaseHistoryIfExist.userName = databaseHistory.userName;
                        DatabaseHistoryIfExist.userDeleted = databaseHistory.userDeleted;
                    }
                    else
                    {
                        backupDatabaseInfoList.Insert(0, databaseHistory);
                    }
                    // The table row with the same backupName is marked for deletion; nothing is
                    // committed until SaveChangesAsync.
                    var DatabaseHistory = _oldCtx.DatabaseHistories.FirstOrDefault(x => x.backupName == databaseHistory.backupName);
                    _oldCtx.DatabaseHistories.Remove(DatabaseHistory);
                }
                // The file is rewritten before the database commit, so if SaveChangesAsync throws,
                // the records are in the file while still present in the table.
                WriteBackupDatabaseInfoData();
                ret = (await _oldCtx.SaveChangesAsync() > 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
        public List<BackupDatabaseInfo> GetAllBackupDatabaseWithDeleted()
        {
            try
            {
                // Returns the live internal list, not a copy; changes made to it reach disk only
                // with this manager's next write.
                return backupDatabaseInfoList;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public bool SaveDatabaseBackup(BackupDatabaseInfo dbHistory)
        {
            try
            {
                // Upsert keyed on backupName: an existing record takes the six fields from
                // dbHistory, while a new one is inserted at the front.
                var DatabaseHistoryIfExist = backupDatabaseInfoList.FirstOrDefault(x => x.backupName == dbHistory.backupName);
                if (DatabaseHistoryIfExist != null)
                {
                    DatabaseHistoryIfExist.dataSetting = dbHistory.dataSetting;
                    DatabaseHistoryIfExist.dateCreated = dbHistory.dateCreated;
                    DatabaseHistoryIfExist.dateDeleted = dbHistory.dateDeleted;
                    DatabaseHistoryIfExist.deleted = dbHistory.deleted;
                    DatabaseHistoryIfExist.userName = dbHistory.userName;
                    DatabaseHistoryIfExist.userDeleted = dbHistory.userDeleted;
                }
                else
                {
                    backupDatabaseInfoList.Insert(0, dbHistory);
                }

                WriteBackupDatabaseInfoData();
                // Returns true whenever it returns; failures surface as exceptions.
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public bool DeleteDatabaseBackup(BackupDatabaseInfo dbHistory)
        {
            try
            {
                bool ret = false;

                // Removes the record outright rather than setting its deleted flag. It returns
                // false and leaves the files untouched when no record has that backupName.
                var DatabaseHistoryIfExist = backupDatabaseInfoList.FirstOrDefault(x => x.backupName == dbHistory.backupName);
                if (DatabaseHistoryIfExist != null)
                {
                    backupDatabaseInfoList.Remove(DatabaseHistoryIfExist);
                    WriteBackupDatabaseInfoData();
                    ret = true;
                }

                return ret;
            }
            catch (Exception)
            {
                throw;
            }
        }
        public BackupDatabaseInfo GetBackupDatabaseInfo(string dbBackupName)
        {
            BackupDatabaseInfo dbHistory = null;

            try
            {
                // Searches all records, including those marked deleted; returns null when none
                // matches.
                dbHistory = backupDatabaseInfoList.FirstOrDefault(x => x.backupName == dbBackupName);
            }
            catch (Exception)
            {
                throw;
            }

            return dbHistory;
        }

        public void Dispose()
        {
            // Only the database context is released; the file store needs no flush because every
            // change was already written.
            _oldCtx.Dispose();
        }
    }
}
