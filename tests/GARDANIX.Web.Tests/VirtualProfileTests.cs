/*
 * Tests KICVPDataManagers on stored virtual profile runs. VPXml and EventXml build a VP data file
 * and an event file as strings. Import writes these into a temporary folder, reads them back with
 * XMLReader and stores them through the migrate manager's AddVPData. Runs imports two shared runs
 * once, on first use, and several search tests read them. The other tests import their own runs
 * under distinct names, products and lots, covering duplicate refusal, override, continuation,
 * searches, oven state over a time span and deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using KICXMLReader;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class VirtualProfileTests
    {
        /// <summary>A VP data file; each board is "index:barcode:PWI".</summary>
        internal static string VPXml(string vpName, string product, string lotID, long start, int startBoardIndex, params string[] boards)
        {
            // Only TC1 of the two product TCs is marked valid. Each board enters the oven 60 s per
            // index after the start, so start 1700000000 with index 3 gives 1700000180. A board's
            // PWI string serves as both its displayHighestPWI and its single predicted PWI, and
            // lastUpdatedTime is always the start plus 600.
            return "<VPDataHeaderStruct><vpDataName>" + vpName + "</vpDataName><productName>" + product + "</productName><ovenName>VP oven</ovenName><processSpecName>PW VP</processSpecName>" +
                "<lotID>" + lotID + "</lotID><vpStartTime>" + start + "</vpStartTime><lastUpdatedTime>" + (start + 600) + "</lastUpdatedTime><startBoardIndexForContinuedVP>" + startBoardIndex +
                "</startBoardIndexForContinuedVP><pxStructure><numberOfProductTCs>2</numberOfProductTCs><tcUsed><int>1</int><int>1</int></tcUsed><tcValid><int>1</int><int>0</int></tcValid>" +
                "<productTCLabels><string>TC1</string><string>TC2</string></productTCLabels><processWindowSpecs><processSpecName>PW VP</processSpecName></processWindowSpecs></pxStructure><boardInfoList>" +
                string.Concat(boards.Select(b => b.Split(':')).Select(b => "<BoardInfo><boardIndex>" + b[0] + "</boardIndex><barcode>" + b[1] + "</barcode><timeBoardEnteredOven>" +
                    (start + 60 * int.Parse(b[0])) + "</timeBoardEnteredOven><displayHighestPWI>" + b[2] + "</displayHighestPWI><processSpecPredictedPWIs><ArrayOfFloat><float>" + b[2] +
                    "</float></ArrayOfFloat></processSpecPredictedPWIs></BoardInfo>")) + "</boardInfoList></VPDataHeaderStruct>";
        }

        private static string EventXml(string vpName, long time, string text)
        {
            // Every event has eventType 3; only the run name, time and text vary.
            return "<VPEventSummaryInfo><vpDataName>" + vpName + "</vpDataName><eventInfoList><EventInfo><currentTime>" + time + "</currentTime><eventType>3</eventType><eventText>" + text +
                "</eventText></EventInfo></eventInfoList></VPEventSummaryInfo>";
        }

        /// <summary>What createEventsDictionary then migrateVP do with the posted files.</summary>
        internal static InsertdbReturnValue Import(string vpData, bool allowOverride = false, params string[] eventFiles)
        {
            var reader = new XMLReader();
            // Each import uses its own GUID-named folder under App_Data/tmp, so repeated imports
            // never read each other's files; the folder is removed once both files have been read.
            var tmpFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "tmp", Guid.NewGuid().ToString());
            var eventFolder = Path.Combine(tmpFolder, "eventFolder");
            Directory.CreateDirectory(eventFolder);
            for (int i = 0; i < eventFiles.Length; i++)
            {
                File.WriteAllText(Path.Combine(eventFolder, "event" + i + ".xml"), eventFiles[i]);
            }
            // Event files are read as a set and come back keyed by vpDataName, so each run's
            // events can be looked up by its name.
            var events = reader.GetVPEventSummaryInfosFromPath(eventFolder);
            File.WriteAllText(Path.Combine(tmpFolder, "vp.xml"), vpData);
            var vpHeader = reader.GetVPDataHeaderStructFromPath(Path.Combine(tmpFolder, "vp.xml"), true);
            Directory.Delete(tmpFolder, true);
            // The same computer ID is put on the header and the profile structure, and the lookups
            // by GetProductionRunIDBy below query with it.
            vpHeader.pxStructure.computerID = "tmpComputerID";
            vpHeader.computerID = "tmpComputerID";
            // A run whose name appears in no event file is stored with null events.
            var eventInfos = events.ContainsKey(vpHeader.vpDataName) ? events[vpHeader.vpDataName] : null;
            return BaseApiController.migrateManager.AddVPData(vpHeader, eventInfos, new ComputerInfor { ComputerID = vpHeader.computerID }, "", 0, new UserInformation(), allowOverride);
        }

        /// <summary>Two runs of two products: run A (lot L1, three boards, two events), run B (lot L2, two boards, one event).</summary>
        private static readonly Lazy<Guid[]> Runs = new Lazy<Guid[]>(() => new[]
        {
            Import(VPXml("Run A", "VP board A", "L1", 1700000000, 0, "1:A-0001:35.5", "2:A-0002:80", "3:A-0003:52"), false,
                EventXml("Run A", 1700000300, "Conveyor speed changed"), EventXml("Run A", 1700000100, "Alarm")).ProductionRunID,
            Import(VPXml("Run B", "VP board B", "L2", 1700100000, 0, "1:B-0001:20", "2:B-0002:45"), false, EventXml("Run B", 1700100200, "Alarm")).ProductionRunID
        });

        /// <summary>
        /// Reads a stored run with its events through a short-lived manager; for a deleted run it
        /// gives null and an empty event list.
        /// </summary>
        private static VPDataHeaderStruct Run(Guid runID, out List<EventInfo> events)
        {
            using (var manager = new KICVPDataManagers())
            {
                return manager.GetProductionRun(runID, out events);
            }
        }

        [Fact]
        public void ImportStoresTheRunWithItsBoardsAndEvents()
        {
            // The "Other run" event file checks that only events whose vpDataName matches are
            // stored with Run C.
            var result = Import(VPXml("Run C", "VP board C", "L3", 1700200000, 0, "1:C-0001:10", "2:C-0002:15"), false, EventXml("Run C", 1700200100, "Alarm"), EventXml("Other run", 1, "x"));
            Assert.Equal(2, result.BoardTotalRecordCount);
            List<EventInfo> events;
            var run = Run(result.ProductionRunID, out events);
            Assert.Equal("VP board C", run.productName);
            Assert.Equal(new[] { "C-0001", "C-0002" }, run.boardInfoList.Select(b => b.barcode));
            Assert.Equal("Alarm", events.Single().eventText);
            using (var manager = new KICVPDataManagers())
            {
                // The lookup by name, product and computer ID finds the run with 0 as the last
                // argument but gives Guid.Empty with 1.
                Assert.Equal(result.ProductionRunID, manager.GetProductionRunIDBy("Run C", "VP board C", "tmpComputerID", 0));
                Assert.Equal(Guid.Empty, manager.GetProductionRunIDBy("Run C", "VP board C", "tmpComputerID", 1));
            }
        }

        [Fact]
        public void ImportOfAStoredFileIsRefusedOrOverriddenAndAContinuedFileAddsItsBoards()
        {
            var vp = VPXml("Run D", "VP board D", "L4", 1700300000, 0, "1:D-0001:10", "2:D-0002:15");
            var first = Import(vp, false, EventXml("Run D", 1700300100, "Alarm"));
            // Importing the same file again without allowOverride is refused and flagged
            // IsDuplicatedNotUpdate.
            var again = Import(vp, false);
            Assert.True(again.IsDuplicatedNotUpdate);
            // With allowOverride the run is replaced, so the old board 2 is gone and board 1 now
            // has PWI 12.
            var overridden = Import(VPXml("Run D", "VP board D", "L4", 1700300000, 0, "1:D-0001:12"), true, EventXml("Run D", 1700300100, "Alarm"));
            Assert.True(overridden.IsOverride);
            // The same run name with a startBoardIndexForContinuedVP of 2 continues the stored
            // run: it keeps the first run's ID, creates no oven and adds boards 2 and 3 after
            // board 1.
            var continued = Import(VPXml("Run D", "VP board D", "L4", 1700301000, 2, "2:D-0002:30", "3:D-0003:40"), false);
            Assert.False(continued.IsDuplicatedProfile);
            Assert.Equal(0, continued.OvenCreatedResult);
            Assert.Equal(first.ProductionRunID, continued.ProductionRunID);

            List<EventInfo> events;
            var run = Run(first.ProductionRunID, out events);
            // "1:12" comes from the overriding file, while "2:30" and "3:40" come from the
            // continued file.
            Assert.Equal(new[] { "1:12", "2:30", "3:40" }, run.boardInfoList.Select(b => b.boardIndex + ":" + b.displayHighestPWI));
            // One event remains, although the Alarm was imported with both the first file and the
            // overriding file.
            Assert.Single(events);
            // The run keeps the first file's start and takes the continued file's lastUpdatedTime:
            // 1700301000 + 600 = 1700301600.
            Assert.Equal(1700300000, run.vpStartTime);
            Assert.Equal(1700301600, run.lastUpdatedTime);
        }

        [Fact]
        public void BarcodeSearchFindsExactlyThatBoard()
        {
            // Reading Value makes sure the shared runs are stored before the search.
            _ = Runs.Value;
            int total;
            using (var manager = new KICVPDataManagers())
            {
                var board = manager.Barcodesearch("A-0002", 0, 50, null, false, out total).Single();
                Assert.Equal(2, board.boardIndex);
                Assert.Equal(80f, board.displayHighestPWI);
                Assert.Equal("Run A", manager.GetVPDataForProductionRunByVPID(null, board.vpID.ToString(), board.boardIndex).vpDataName);
                // The prefix "A-000" matches no board, and total is 0, so only the whole barcode
                // finds a board.
                Assert.Empty(manager.Barcodesearch("A-000", 0, 50, null, false, out total));
                Assert.Equal(0, total);
            }
        }

        [Fact]
        public void ProductionRunSearchFindsTheRunsWithTheirPWIRange()
        {
            var runs = Runs.Value;
            using (var manager = new KICVPDataManagers())
            {
                // Searching by product A finds run A alone; its PWI range of 35.5 to 80 is the
                // lowest and highest of its three boards (35.5, 80 and 52). LotIDs still holds L2,
                // so the lot list is not narrowed by the product filter.
                var byProduct = manager.SearchProductionRun(new List<string> { "VP board A" }, null, null, null, null, null, 1, null, true, null, 50, false);
                var runA = byProduct.VPProductionRunHeaderInfos.Single();
                Assert.Equal(runs[0], runA.productionRunID);
                Assert.Equal(new object[] { "L1", 3, 35.5f, 80f }, new object[] { runA.lotID, runA.liveVPBoardCount, runA.minLiveVPPWI, runA.maxLiveVPPWI });
                Assert.Contains("L2", byProduct.LotIDs);

                // With both products, the oven and the "Run" text, ordered by vpStartTime, the
                // runs come back as A then B. The summary range of 20 to 80 spans all five boards.
                var both = manager.SearchProductionRun(new List<string> { "VP board A", "VP board B" }, null, null, null, new List<string> { "VP oven" }, null, 1, "Run", true, "vpStartTime", 50, true);
                Assert.Equal(runs, both.VPProductionRunHeaderInfos.Select(r => r.productionRunID));
                Assert.Equal(new[] { 20f, 80f }, new[] { both.RunSummary.minLiveVPPWI, both.RunSummary.maxLiveVPPWI });
                // Filtering by lot L2 alone finds run B only.
                Assert.Equal("L2", manager.SearchProductionRun(null, null, null, null, null, new List<string> { "L2" }, 1, null, true, null, 50, false).VPProductionRunHeaderInfos.Single().lotID);
            }
        }

        [Fact]
        public void RunsAreGroupedByProductAndLotWithTheirPWISummary()
        {
            var runs = Runs.Value;
            using (var manager = new KICVPDataManagers())
            {
                // Grouping by product gives one row per product: A with 3 boards and PWI 35.5 to
                // 80, B with 2 boards and PWI 20 to 45.
                var products = manager.SearchLotIDStepProduct(new List<string> { "VP board A", "VP board B" }, null, null, null, 1, null, true, "product", 50);
                Assert.Equal(new[] { "VP board A:3:35.5:80", "VP board B:2:20:45" },
                    products.VPProductionRunHeaderInfos.Select(p => p.productName + ":" + p.liveVPBoardCount + ":" + p.minLiveVPPWI + ":" + p.maxLiveVPPWI));
                var lots = manager.SearchLotIDStepLotID(new List<string> { "L2" }, null, null, null, null, 1, null, true, null, 50);
                Assert.Equal("VP board B/L2", lots.VPProductionRunHeaderInfos.Select(l => l.productName + "/" + l.lotID).Single());
                Assert.Equal(1, lots.TotalProfile);

                // A time range of 0 to long.MaxValue takes in run A; a lower bound of 1700000001,
                // one past run A's start, leaves it out.
                var summary = manager.GetSummaryRunSearch("VP board A", "L1", "", 0, long.MaxValue).Single();
                Assert.Equal(new[] { 35.5f, 80f }, new[] { summary.minLiveVPPWI, summary.maxLiveVPPWI });
                Assert.Equal(runs[0], summary.productionRunID);
                Assert.Empty(manager.GetSummaryRunSearch("VP board A", null, "", 1700000001, long.MaxValue));
            }
        }

        [Fact]
        public void OvenStateHasThePWIOfTheBoardsInTheSpanAndTheRunsOverlappingIt()
        {
            var runB = Runs.Value[1];
            using (var manager = new KICVPDataManagers())
            {
                // The span from 1700100100 to 1700100300 holds only run B's board 2, which enters
                // at 1700100000 + 120 and has PWI 45, and the run's alarm at 1700100200.
                var state = manager.GetAllPWIFromBoardByOven(1700100100, 1700100300, "VP oven");
                Assert.Equal(new[] { 45.0 }, state.CPKList);
                Assert.Equal(runB, state.VPProductionRunHeaderInfoList.Single().productionRunID);
                Assert.Equal("Alarm", state.VPProductionRunHeaderInfoList.Single().EvenList.Single().eventText);
                // An oven with no runs in the span gives an empty list.
                Assert.Empty(manager.GetAllPWIFromBoardByOven(1700100100, 1700100300, "Other oven").CPKList);
            }
        }

        [Fact]
        public void ADeletedRunIsGone()
        {
            var runID = Import(VPXml("Run E", "VP board E", "L5", 1700400000, 0, "1:E-0001:10"), false, EventXml("Run E", 1700400100, "Alarm")).ProductionRunID;
            int total;
            using (var manager = new KICVPDataManagers())
            {
                // After DeleteProduction, the barcode search, the run search and the ID lookup all
                // find nothing.
                manager.DeleteProduction(runID);
                Assert.Empty(manager.Barcodesearch("E-0001", 0, 50, null, false, out total));
                Assert.Equal(0, manager.SearchProductionRun(new List<string> { "VP board E" }, null, null, null, null, null, 1, null, true, null, 50, false).TotalProfile);
                Assert.Equal(Guid.Empty, manager.GetProductionRunIDBy("Run E", "VP board E", "tmpComputerID", 0));
            }
            List<EventInfo> events;
            Assert.Null(Run(runID, out events));
            Assert.Empty(events);
        }
    }
}
