using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using GARDANIX.Web.Models.DataClasses;
using GARDANIXErrorManager;
using LiveOutputDll;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace GARDANIX.Web.Models.Business
{
    /// <summary>
    /// LDO - Live Data Output: the per-oven and global settings, and the output files of the boards the oven PCs send.
    /// A setting is a JSON object: outputNetwork (the output folder) and the members of <see cref="LDOSetting"/>.
    /// </summary>
    public class LDOModel : IDisposable
    {
        /// <summary>
        /// The stored key of the single global setting row.
        /// </summary>
        public const string GLOBAL_LDO_SYSTEM_ID = "Global";
        public const int FILE_FORMAT_CSV = 0;
        public const int FILE_FORMAT_TXT = 1;
        private const string TMP_LDO_FOLDER = "App_Data/TmpLDO";
        private const string FILE_NAME_DATE_TIME_FORMAT = "yyyyMMddHHmmss";
        private const string BOARD_TIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        protected GardanixContext _ctx;

        public LDOModel(string connectionString)
        {
            _ctx = new GardanixContext(connectionString);
        }

        /// <summary>
        /// Must be set by the owner before ProcessLDOData is called; it guards
        /// CurrentLDOSettingList, which every call shares.
        /// </summary>
        public object LDOLock { get; set; }

        /// <summary>
        /// Holds at most one entry per PC, lane and oven: the setting and current file of the last
        /// packet handled for that oven.
        /// </summary>
        public List<LDOSetting> CurrentLDOSettingList { get; set; }

        /// <summary>
        /// The ovens an oven PC reports on, one per lane, with their LDO setting when they have one.
        /// </summary>
        public List<LDOSettingForOven> GetAllOfOven()
        {
            // The LEFT JOIN keeps ovens with no saved setting, whose setting columns are then
            // null. The aliases must match the LDOSettingForOven property names.
            return _ctx.Database.SqlQuery<LDOSettingForOven>(
                "SELECT o.ComputerID AS pcID, o.OvenName AS ovenName, o.LaneID AS laneID, s.globalSettingData, s.settingData FROM Oven o " +
                "LEFT JOIN LDOSettingForOven s ON s.pcID = o.ComputerID AND s.ovenName = o.OvenName AND s.laneID = o.LaneID " +
                "WHERE o.ComputerID IS NOT NULL ORDER BY o.OvenName, o.LaneID").ToList();
        }

        public LDOSettingForOven GetLDOSetting(string pcID, int laneID, string ovenName)
        {
            // When nothing is stored, the returned object is new and is not added to the context,
            // so nothing is saved from it.
            return _ctx.LDOSettingsForOven.FirstOrDefault(s => s.pcID == pcID && s.laneID == laneID && s.ovenName == ovenName)
                ?? new LDOSettingForOven { pcID = pcID, laneID = laneID, ovenName = ovenName };
        }

        public LDOSettingForSystem GetGlobalLDOSetting()
        {
            return _ctx.LDOSettingsForSystem.Find(GLOBAL_LDO_SYSTEM_ID) ?? new LDOSettingForSystem { ldoSystemID = GLOBAL_LDO_SYSTEM_ID };
        }

        /// <summary>
        /// Saves the oven's own setting, or with useGlobalDefault makes it follow the global setting (false when there is none).
        /// </summary>
        public async Task<bool> SetLDOSetting(string pcID, int laneID, string ovenName, string settingData, bool useGlobalDefault)
        {
            // An oven follows the global setting by holding its own copy in globalSettingData,
            // while its settingData stays null.
            string globalSettingData = useGlobalDefault ? GetGlobalLDOSetting().settingData : null;
            if (useGlobalDefault && String.IsNullOrEmpty(globalSettingData))
            {
                return false;
            }

            LDOSettingForOven ldoSettingForOven = _ctx.LDOSettingsForOven.FirstOrDefault(s => s.pcID == pcID && s.laneID == laneID && s.ovenName == ovenName);
            if (ldoSettingForOven == null)
            {
                ldoSettingForOven = _ctx.LDOSettingsForOven.Add(new LDOSettingForOven { pcID = pcID, laneID = laneID, ovenName = ovenName });
            }
            ldoSettingForOven.settingData = useGlobalDefault ? null : settingData;
            ldoSettingForOven.globalSettingData = globalSettingData;
            await _ctx.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Saves the global setting; the ovens that follow it take it too.
        /// </summary>
        public async Task<bool> SetGlobalLDOSetting(string settingData)
        {
            LDOSettingForSystem ldoSettingForSystem = _ctx.LDOSettingsForSystem.Find(GLOBAL_LDO_SYSTEM_ID);
            if (ldoSettingForSystem == null)
            {
                ldoSettingForSystem = _ctx.LDOSettingsForSystem.Add(new LDOSettingForSystem { ldoSystemID = GLOBAL_LDO_SYSTEM_ID });
            }
            ldoSettingForSystem.settingData = settingData;
            // Only ovens holding a copy are followers, and they get the new data in the same save.
            // A null global setting clears their copies, so they stop following.
            foreach (LDOSettingForOven ldoSettingForOven in _ctx.LDOSettingsForOven.Where(s => s.globalSettingData != null))
            {
                ldoSettingForOven.globalSettingData = settingData;
            }
            await _ctx.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Writes the board of a packet to the output file of the oven's setting, a new file when the run, the board
        /// (one board per file) or the size limit asks for one, and keeps the oven's current file in <see cref="CurrentLDOSettingList"/>.
        /// Returns an error code, or "" when done; isCurrentFileChanged tells that the current file changed.
        /// </summary>
        public string ProcessLDOData(LDOSetting oldLdoSetting, LiveOutputDataHeaderInfo liveOutputDataHeaderInfo, LiveOutputDataInfo liveOutputDataInfo, string pcID, int laneID, string ovenName, out bool isCurrentFileChanged)
        {
            isCurrentFileChanged = false;
            LDOSettingForOven ldoSettingForOven = GetLDOSetting(pcID, laneID, ovenName);
            // The oven's own setting wins over the copied global one.
            string settingData = String.IsNullOrEmpty(ldoSettingForOven.settingData) ? ldoSettingForOven.globalSettingData : ldoSettingForOven.settingData;
            if (String.IsNullOrEmpty(settingData))
            {
                return LDOError.NO_SETTING;
            }

            LDOSetting ldoSetting = JsonConvert.DeserializeObject<LDOSetting>(settingData);
            ldoSetting.PCID = pcID;
            ldoSetting.LaneID = laneID;
            ldoSetting.OvenName = ovenName;
            ldoSetting.VPStartTime = liveOutputDataHeaderInfo.VPStartTime;
            // Within one run the previous file is kept. Otherwise CurrentFileName is whatever the
            // setting data holds, and File.Exists is false for null or a missing file, so a new
            // file is made below.
            if (oldLdoSetting.VPStartTime == ldoSetting.VPStartTime)
            {
                ldoSetting.CurrentFileName = oldLdoSetting.CurrentFileName; // the same run goes on in the same file
            }

            // With no board data, only the current setting is refreshed.
            if (liveOutputDataInfo != null)
            {
                // Size is checked before appending, so a file can end one line over the limit. A
                // limit of 0 or less means no limit. Example: a limit of 1000000 with the file at
                // 1000000 bytes gives a new file.
                if (ldoSetting.CreateFileMode == LDOSetting.CREATE_FILE_MODE_ONE_BOARD || !File.Exists(ldoSetting.CurrentFileName)
                    || (ldoSetting.MaxFileSizeInByte > 0 && new FileInfo(ldoSetting.CurrentFileName).Length >= ldoSetting.MaxFileSizeInByte))
                {
                    // outputNetwork is read from the raw JSON because it is no member of
                    // LDOSetting. An empty value falls back to App_Data/TmpLDO under the
                    // application base folder.
                    string outputFolder = (string)JObject.Parse(settingData)["outputNetwork"];
                    if (String.IsNullOrEmpty(outputFolder))
                    {
                        outputFolder = AppDomain.CurrentDomain.BaseDirectory + TMP_LDO_FOLDER;
                    }
                    Directory.CreateDirectory(outputFolder);
                    ldoSetting.CurrentFileName = CreateOutputFile(ldoSetting, liveOutputDataHeaderInfo, outputFolder);
                    isCurrentFileChanged = true;
                }
                // Invariant culture keeps '.' as the decimal point, so a value never holds a
                // comma.
                List<string> fields = new List<string> { liveOutputDataInfo.BoardTime.ToString(BOARD_TIME_FORMAT, CultureInfo.InvariantCulture), liveOutputDataInfo.Barcode ?? "" };
                fields.AddRange((liveOutputDataInfo.Values ?? new List<float>()).Select(v => v.ToString(CultureInfo.InvariantCulture)));
                File.AppendAllText(ldoSetting.CurrentFileName, ToLine(fields, ldoSetting.FileFormat));
            }

            lock (LDOLock)
            {
                // Replacing rather than adding keeps one entry per oven.
                CurrentLDOSettingList.RemoveAll(s => s.PCID == pcID && s.LaneID == laneID && s.OvenName == ovenName);
                CurrentLDOSettingList.Add(ldoSetting);
            }
            return "";
        }

        /// <summary>
        /// Creates a file named by the setting's file name format (made unique with _1, _2, ...) with the line of column names.
        /// </summary>
        private static string CreateOutputFile(LDOSetting ldoSetting, LiveOutputDataHeaderInfo liveOutputDataHeaderInfo, string outputFolder)
        {
            LDOFileNameFormat format = ldoSetting.FileNameFormat;
            List<string> parts = new List<string> { format.Prefix };
            if (format.IsHaveProductName)
            {
                parts.Add(liveOutputDataHeaderInfo.ProductName);
            }
            if (format.IsHaveOvenName)
            {
                parts.Add(ldoSetting.OvenName);
            }
            if (format.IsHaveDateTime)
            {
                parts.Add(DateTime.Now.ToString(FILE_NAME_DATE_TIME_FORMAT, CultureInfo.InvariantCulture));
            }
            // Empty or null parts are skipped. Example: prefix "LDO", no product, oven "Oven1", no
            // time and suffix "" give "LDO_Oven1".
            string name = String.Join("_", parts.Where(p => !String.IsNullOrEmpty(p))) + format.Suffix;
            // Each character not allowed in a file name becomes '_': "A/B" gives "A_B".
            name = String.Join("_", name.Split(Path.GetInvalidFileNameChars()));
            string extension = ldoSetting.FileFormat == FILE_FORMAT_TXT ? ".txt" : ".csv";

            string filePath = Path.Combine(outputFolder, name + extension);
            // The first free name wins: name.csv, then name_1.csv, then name_2.csv.
            for (int index = 1; File.Exists(filePath); index++)
            {
                filePath = Path.Combine(outputFolder, name + "_" + index + extension);
            }
            List<string> columns = new List<string> { "Time", "Barcode" };
            columns.AddRange(liveOutputDataHeaderInfo.ColumnNames ?? new List<string>());
            File.WriteAllText(filePath, ToLine(columns, ldoSetting.FileFormat));
            return filePath;
        }

        /// <summary>
        /// A line of comma (CSV) or tab (TXT) separated fields; a field holding the separator or a quote is quoted.
        /// </summary>
        private static string ToLine(IEnumerable<string> fields, int fileFormat)
        {
            string separator = fileFormat == FILE_FORMAT_TXT ? "\t" : ",";
            // Example in CSV: the field a,b is written as "a,b", and the field say "hi" as "say
            // ""hi""".
            return String.Join(separator, fields.Select(f => f.Contains(separator) || f.Contains("\"") ? "\"" + f.Replace("\"", "\"\"") + "\"" : f)) + Environment.NewLine;
        }

        public void Dispose()
        {
            _ctx.Dispose();
        }
    }
}
