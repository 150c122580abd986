/*
 * Tests live data output through LDOModel. Oven settings are saved first; then packets, handled as
 * setLDOData does, write boards to CSV or tab-separated files named from the setting. One-board
 * mode, a new run or the size limit each start a new file. Each test instance has its own output
 * folder and setting list, since xUnit creates a new instance for each test. Further tests cover
 * an oven with no setting, switching to the global setting, the oven list built from imports, and
 * a site start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;
using KICXMLReader;
using LiveOutputDll;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class LDOModelTests
    {
        /// <summary>
        /// The Guid keeps each test's folder apart; the folder does not exist until output is
        /// written.
        /// </summary>
        private readonly string outputFolder = Path.Combine(Path.GetTempPath(), "gardanix-ldo-" + Guid.NewGuid().ToString("N"));
        private readonly List<LDOSetting> currentLDOSettingList = new List<LDOSetting>();

        /// <summary>
        /// fileNameFormat is inserted as raw JSON, so callers pass an object literal.
        /// </summary>
        private string Setting(int createFileMode, int fileFormat, long maxFileSizeInByte, string fileNameFormat)
        {
            return "{\"outputNetwork\":\"" + outputFolder + "\",\"createFileMode\":" + createFileMode + ",\"fileFormat\":" + fileFormat
                + ",\"maxFileSizeInByte\":" + maxFileSizeInByte + ",\"fileNameFormat\":" + fileNameFormat + "}";
        }

        /// <summary>A packet handled as the setLDOData action does.</summary>
        private string Send(string pcID, string ovenName, long vpStartTime, string barcode, out bool isCurrentFileChanged)
        {
            using (var ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
            {
                // The same list serves as the lock and as the store of current files. This carries
                // state over between the short-lived models in one test.
                ldoModel.LDOLock = currentLDOSettingList;
                ldoModel.CurrentLDOSettingList = currentLDOSettingList;
                // Takes the setting that earlier packets cached for this PC, lane 0 and oven, or
                // an empty one for the first packet.
                var oldLdoSetting = currentLDOSettingList.FirstOrDefault(s => s.PCID == pcID && s.LaneID == 0 && s.OvenName == ovenName) ?? new LDOSetting();
                var header = new LiveOutputDataHeaderInfo { ProductName = "Board A", VPStartTime = vpStartTime, ColumnNames = new List<string> { "Peak", "TAL" } };
                // A null barcode sends a header-only packet with no board. The board time is fixed
                // so the expected lines are exact.
                var data = barcode == null ? null : new LiveOutputDataInfo { BoardTime = new DateTime(2026, 3, 4, 5, 6, 7), Barcode = barcode, Values = new List<float> { 245.5f, 61 } };
                // Returns an error code, or "" when the packet was handled.
                return ldoModel.ProcessLDOData(oldLdoSetting, header, data, pcID, 0, ovenName, out isCurrentFileChanged);
            }
        }

        private static async Task SaveSetting(string pcID, string ovenName, string settingData)
        {
            using (var ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
            {
                Assert.True(await ldoModel.SetLDOSetting(pcID, 0, ovenName, settingData, false));
            }
        }

        [Fact]
        public async Task BoardsOfARunGoToTheFileTheOvenSettingNames()
        {
            await SaveSetting("pc-all", "Oven 1", Setting(LDOSetting.CREATE_FILE_MODE_ALL_BOARD, LDOModel.FILE_FORMAT_CSV, 0,
                "{\"prefix\":\"LDO\",\"isHaveProductName\":true,\"isHaveOvenName\":true,\"isHaveDateTime\":true,\"suffix\":\"-out\"}"));
            bool isCurrentFileChanged;

            // A header-only packet writes nothing, so the current file does not change.
            Assert.Equal("", Send("pc-all", "Oven 1", 100, null, out isCurrentFileChanged));
            Assert.False(isCurrentFileChanged);
            Assert.Equal("", Send("pc-all", "Oven 1", 100, "SN-1", out isCurrentFileChanged));
            Assert.True(isCurrentFileChanged);
            // The comma in "SN,2" makes the barcode come out quoted, as the expected third line
            // shows.
            Assert.Equal("", Send("pc-all", "Oven 1", 100, "SN,2", out isCurrentFileChanged));
            Assert.False(isCurrentFileChanged);

            var file = Assert.Single(Directory.GetFiles(outputFolder));
            // The name is prefix, product, oven and a 14-digit timestamp joined by underscores,
            // with the suffix appended directly.
            Assert.Matches(@"^LDO_Board A_Oven 1_\d{14}-out\.csv$", Path.GetFileName(file));
            Assert.Equal(new[] { "Time,Barcode,Peak,TAL", "2026-03-04 05:06:07,SN-1,245.5,61", "2026-03-04 05:06:07,\"SN,2\",245.5,61" }, File.ReadAllLines(file));
            Assert.Equal(file, Assert.Single(currentLDOSettingList).CurrentFileName);
        }

        [Fact]
        public async Task OneBoardPerFileGetsUniqueNamesInTabSeparatedText()
        {
            // The slash in "Line/3" cannot be part of a file name and comes out as an underscore.
            await SaveSetting("pc-one", "Oven 2", Setting(LDOSetting.CREATE_FILE_MODE_ONE_BOARD, LDOModel.FILE_FORMAT_TXT, 0,
                "{\"prefix\":\"Line/3\",\"isHaveProductName\":false,\"isHaveOvenName\":true,\"isHaveDateTime\":false,\"suffix\":\"\"}"));
            bool isCurrentFileChanged;

            Assert.Equal("", Send("pc-one", "Oven 2", 100, "SN-1", out isCurrentFileChanged));
            Assert.Equal("", Send("pc-one", "Oven 2", 100, "SN-2", out isCurrentFileChanged));

            Assert.True(isCurrentFileChanged);
            // Each board gets its own file, and the name clash adds _1 to the second.
            Assert.Equal(new[] { "Line_3_Oven 2.txt", "Line_3_Oven 2_1.txt" }, Directory.GetFiles(outputFolder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(new[] { "Time\tBarcode\tPeak\tTAL", "2026-03-04 05:06:07\tSN-2\t245.5\t61" }, File.ReadAllLines(Path.Combine(outputFolder, "Line_3_Oven 2_1.txt")));
        }

        [Fact]
        public async Task ANewRunOrTheSizeLimitStartsANewFile()
        {
            // Only the prefix is set, so the first file is LDO.csv. With a 60-byte limit, the
            // header plus the SN-1 row take about 56 bytes, under 60, so SN-2 joins LDO.csv. Two
            // rows pass 60, so SN-3 opens LDO_1.csv.
            await SaveSetting("pc-size", "Oven 3", Setting(LDOSetting.CREATE_FILE_MODE_ALL_BOARD, LDOModel.FILE_FORMAT_CSV, 60, "{\"prefix\":\"LDO\"}"));
            bool isCurrentFileChanged;

            Send("pc-size", "Oven 3", 100, "SN-1", out isCurrentFileChanged);
            Send("pc-size", "Oven 3", 100, "SN-2", out isCurrentFileChanged);
            Assert.False(isCurrentFileChanged);
            Send("pc-size", "Oven 3", 100, "SN-3", out isCurrentFileChanged);
            Assert.True(isCurrentFileChanged);
            // A new VP start time opens LDO_2.csv even though LDO_1.csv holds only one row.
            Send("pc-size", "Oven 3", 200, "SN-4", out isCurrentFileChanged);
            Assert.True(isCurrentFileChanged);

            // The line counts include the header: 3, 2 and 2.
            Assert.Equal(new[] { 3, 2, 2 }, new[] { "LDO.csv", "LDO_1.csv", "LDO_2.csv" }.Select(f => File.ReadAllLines(Path.Combine(outputFolder, f)).Length));
        }

        [Fact]
        public void PacketOfAnOvenWithoutSettingIsRefused()
        {
            bool isCurrentFileChanged;
            // No setting is saved for this oven, so the packet is refused before any setting is
            // cached or any folder is created.
            Assert.Equal("LDO_NO_SETTING", Send("pc-none", "Oven 4", 100, "SN-1", out isCurrentFileChanged));
            Assert.Empty(currentLDOSettingList);
            Assert.False(Directory.Exists(outputFolder));
        }

        [Fact]
        public async Task OvenSettingIsSavedAndReadBackThenSwitchedToTheGlobalOneItFollows()
        {
            using (var ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
            {
                // Uses lane 1 here. The trailing false saves the oven's own data rather than
                // following the global setting.
                Assert.True(await ldoModel.SetLDOSetting("pc-global", 1, "Oven 5", "{\"outputNetwork\":\"own\"}", false));
                Assert.False(await ldoModel.SetLDOSetting("pc-global", 1, "Oven 5", "{}", true)); // no global setting yet
            }
            using (var ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
            {
                var ldoSettingForOven = ldoModel.GetLDOSetting("pc-global", 1, "Oven 5");
                Assert.Equal("{\"outputNetwork\":\"own\"}", ldoSettingForOven.settingData);
                Assert.Null(ldoSettingForOven.globalSettingData);

                Assert.True(await ldoModel.SetGlobalLDOSetting("{\"outputNetwork\":\"global-1\"}"));
                Assert.True(await ldoModel.SetLDOSetting("pc-global", 1, "Oven 5", "{}", true));
                Assert.True(await ldoModel.SetGlobalLDOSetting("{\"outputNetwork\":\"global-2\"}"));
            }
            using (var ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
            {
                var ldoSettingForOven = ldoModel.GetLDOSetting("pc-global", 1, "Oven 5");
                // Following the global setting clears the oven's own data and shows global-2,
                // which was set after the switch.
                Assert.Null(ldoSettingForOven.settingData);
                Assert.Equal("{\"outputNetwork\":\"global-2\"}", ldoSettingForOven.globalSettingData);
                Assert.Equal("{\"outputNetwork\":\"global-2\"}", ldoModel.GetGlobalLDOSetting().settingData);
            }
        }

        [Fact]
        public async Task OvenListHasTheImportedOvenLanesWithTheirOvenPCAndSetting()
        {
            // Only the oven's setting is saved first; the oven record itself comes from the
            // imports below.
            await SaveSetting("pcD1", "LDO oven 1", "{\"prefix\":\"L\"}");
            var profile = new XMLReader().GetMainProfileStructureFromXML(XElement.Parse(PredictionTests.RecordedProfileXml()));
            profile.ovenName = "LDO oven 1";
            BaseApiController.migrateManager.MigrateProfileFromMainProfileInterface(profile, new UserInformation(), new ComputerInfor { ComputerID = "pcD1" }, "LDO board", "", 0, true);
            var vp = new VPDataHeaderStruct { vpDataName = "LDO run", ovenName = "LDO oven 2", pxStructure = new CMainProfileStructure() };
            // Oven 2 is created by the VP import (result 1). The later profile import on the same
            // lane finds it already there (result 0).
            Assert.Equal(1, BaseApiController.migrateManager.AddVPData(vp, null, new ComputerInfor { ComputerID = "pcD2" }, "", 1, new UserInformation(), false).OvenCreatedResult);
            profile.ovenName = "LDO oven 2";
            Assert.Equal(0, BaseApiController.migrateManager.MigrateProfileFromMainProfileInterface(profile, new UserInformation(), new ComputerInfor { ComputerID = "pcD2" }, "LDO board", "", 1, true).OvenCreatedResult);

            using (var ldoModel = new LDOModel(GardanixContext.GetLoginDBConnectionString()))
            {
                // pcD2's oven has no setting, so its entry ends after the lane.
                Assert.Equal(new[] { "pcD1/LDO oven 1/0/{\"prefix\":\"L\"}", "pcD2/LDO oven 2/1/" },
                    ldoModel.GetAllOfOven().Where(o => o.ovenName.StartsWith("LDO oven")).Select(o => o.pcID + "/" + o.ovenName + "/" + o.laneID + "/" + o.settingData));
            }
        }
    }

    [Collection("Site")]
    public class LDOSiteTests
    {
        private readonly SiteHost site;

        public LDOSiteTests(SiteHost site)
        {
            this.site = site;
        }

        [Fact]
        public void StartLoadsTheLDOFileList()
        {
            site.Send("POST", "/api/DashBoard/Ping", "{}");
            // Sends a request to the site and then expects the PrivateLog folder under App_Data in
            // the site root.
            Assert.True(Directory.Exists(Path.Combine(site.Root, "App_Data", "PrivateLog")));
        }
    }
}
