/*
 * Tests VirtualProfileModel on production runs stored through VirtualProfileTests.Import.
 * ImportRun wraps the recorded profile from PredictionTests in a VP data file, with every TC spec
 * flagged as checked. Each board comes from an "index:barcode:value:value" entry, and the file
 * adds one alarm event. The tests check what the run report keeps in each board list mode, the
 * XBar and range of the SPC chart against hand-worked numbers, and reading one board's virtual
 * profile by its vpID and board index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GARDANIX.Web.Models.Business;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXDataBusiness.Common;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class VirtualProfileModelTests
    {
        /// <summary>A run on the recorded profile with its TCs checked for the RPI chart; each board is "index:barcode:peak TC1:peak TC2", 60 s apart, time above liquidus 60 s on each TC.</summary>
        private static Guid ImportRun(string vpName, params string[] boards)
        {
            return ImportRun(eSpecType.MaximumPeakTemperature, vpName, boards);
        }

        /// <summary>The same with another spec than the peak temperature checked, its values in the place of the peaks.</summary>
        private static Guid ImportRun(eSpecType checkedSpec, string vpName, params string[] boards)
        {
            var px = XElement.Parse(PredictionTests.RecordedProfileXml("PW RPI", checkedSpec));
            // Every CPFProcessSpecTC gets checkedFlag true, whatever the recorded profile held.
            foreach (var tc in px.Descendants("CPFProcessSpecTC"))
            {
                tc.Element("checkedFlag").Value = "true";
            }
            // Each board string is split on ':' into index, barcode, TC1 value and TC2 value. A
            // board enters the oven 60 s per index after the run start, so index 2 gives
            // 1730000120. Each TC also gets 60 as its second statistic and PWIs of 50 and 33. The
            // run name is repeated in the product name and in the event file, so Import attaches
            // the alarm to this run.
            return VirtualProfileTests.Import("<VPDataHeaderStruct><vpDataName>" + vpName + "</vpDataName><productName>" + vpName + " board</productName><ovenName>VP model oven</ovenName>" +
                "<lotID>LM</lotID><vpStartTime>1730000000</vpStartTime><lastUpdatedTime>1730000600</lastUpdatedTime><pxStructure>" +
                string.Concat(px.Elements()) + "</pxStructure><boardInfoList>" +
                string.Concat(boards.Select(b => b.Split(':')).Select(b => "<BoardInfo><boardIndex>" + b[0] + "</boardIndex><barcode>" + b[1] + "</barcode><timeBoardEnteredOven>" +
                    (1730000000 + 60 * int.Parse(b[0])) + "</timeBoardEnteredOven><displayHighestPWI>50</displayHighestPWI><processSpecPredictedStatistics><ArrayOfFloat><float>" + b[2] +
                    "</float><float>60</float></ArrayOfFloat><ArrayOfFloat><float>" + b[3] + "</float><float>60</float></ArrayOfFloat></processSpecPredictedStatistics>" +
                    "<processSpecPredictedPWIs><ArrayOfFloat><float>50</float><float>33</float></ArrayOfFloat><ArrayOfFloat><float>50</float><float>33</float></ArrayOfFloat></processSpecPredictedPWIs></BoardInfo>")) +
                "</boardInfoList></VPDataHeaderStruct>", false, "<VPEventSummaryInfo><vpDataName>" + vpName + "</vpDataName><eventInfoList><EventInfo><currentTime>1730000100</currentTime>" +
                "<eventType>3</eventType><eventText>Alarm</eventText></EventInfo></eventInfoList></VPEventSummaryInfo>").ProductionRunID;
        }

        [Fact]
        public void ReportKeepsWhatEachModeShows()
        {
            var runID = ImportRun("Model report run", "1:MR-1:240:236", "2:MR-2:244:238").ToString();
            using (var model = new VirtualProfileModel())
            {
                List<EventInfo> events;
                bool unloaded;
                // In PRODUCTION_RUN_REPORT mode the boards come back without their predicted
                // statistics, while the run's events and the unloaded flag come out through the
                // out parameters.
                var report = model.GetProductionRunReport(runID, VirtualProfileModel.BoardListMode.PRODUCTION_RUN_REPORT, out events, out unloaded);
                Assert.Equal(new[] { "MR-1", "MR-2" }, report.boardInfoList.Select(b => b.barcode));
                Assert.All(report.boardInfoList, b => Assert.Null(b.processSpecPredictedStatistics));
                Assert.Equal("Alarm", events.Single().eventText);
                Assert.False(unloaded);

                // SPC_CHART mode keeps the statistics: board MR-2, at list position 1, has 244 as
                // its first TC value, from "2:MR-2:244:238".
                var spc = model.GetProductionRunReport(runID, VirtualProfileModel.BoardListMode.SPC_CHART, out events, out unloaded);
                Assert.Equal(244f, spc.boardInfoList[1].processSpecPredictedStatistics[0][0]);
            }
        }

        [Fact]
        public async Task SPCChartOfARunHasTheHandCalculatedXBarAndRange()
        {
            var runID = ImportRun("Model SPC run", "1:MS-1:240:236", "2:MS-2:244:238", "3:MS-3:238:237").ToString();
            using (var model = new VirtualProfileModel())
            {
                var chart = (await model.GetSPCChart(runID, "vp model user")).SpecForSPCChartList.First(s => s.SpecType == eSpecType.MaximumPeakTemperature).SixSigmaSPCChart;
                // Each subgroup is one board's two TC values: (240+236)/2 = 238, (244+238)/2 = 241
                // and (238+237)/2 = 237.5. The ranges are 4, 6 and 1, and the chart's centre lines
                // are their means, about 238.833 and 3.667.
                Assert.Equal(new[] { 238.0, 241.0, 237.5 }, chart.XBarDatas.Datas.Select(d => Math.Round((double)d, 3)));
                Assert.Equal((238 + 241 + 237.5) / 3, chart.XBarDatas.XBar, 3);
                Assert.Equal((4 + 6 + 1) / 3.0, chart.RangeDatas.XBar, 3);

                // With MinimumCoolingRate checked instead, the two values per board are cooling
                // rates, averaged the same way: (2+3)/2 = 2.5, (4+3)/2 = 3.5 and (1+2)/2 = 1.5.
                var coolingRunID = ImportRun(eSpecType.MinimumCoolingRate, "Model cooling run", "1:MC-1:2:3", "2:MC-2:4:3", "3:MC-3:1:2").ToString();
                var cooling = (await model.GetSPCChart(coolingRunID, "vp model user")).SpecForSPCChartList.Single(s => s.SpecType == eSpecType.MinimumCoolingRate).SixSigmaSPCChart;
                Assert.Equal(new[] { 2.5, 3.5, 1.5 }, cooling.XBarDatas.Datas.Select(d => Math.Round((double)d, 3)));
            }
        }

        [Fact]
        public void OneBoardsVirtualProfileIsPredictedForThatBoard()
        {
            ImportRun("Model VP run", "1:MV-1:240:236", "2:MV-2:244:238");
            int total;
            BoardInfo board;
            using (var manager = new KICVPDataManagers())
            {
                // Barcodesearch, starting at 0 with up to 50 rows, supplies the board's vpID,
                // which GetVPData needs together with the board index.
                board = manager.Barcodesearch("MV-2", 0, 50, null, false, out total).Single();
            }
            using (var model = new VirtualProfileModel())
            {
                // GetVPData narrows the run to the requested board; the conveyor speed of 30 is
                // not set in ImportRun's XML.
                var vp = model.GetVPData(board.vpID.ToString(), 2);
                Assert.Equal("MV-2", vp.boardInfoList.Single().barcode);
                Assert.Equal(30f, vp.pxStructure.predictedConveyorSpeed);
                var returned = Newtonsoft.Json.Linq.JObject.FromObject(model.CreateReturnVPData(vp));
                Assert.Equal("Model VP run", (string)returned["headerData"]["vpDataName"]);
                // A board index the run does not have gives null.
                Assert.Null(model.GetVPData(board.vpID.ToString(), 9));
            }
        }
    }
}
