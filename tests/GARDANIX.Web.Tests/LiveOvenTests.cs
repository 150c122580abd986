/*
 * Unit tests of the `LiveOvenManager` registry and of how `GARDANIXLiveOven` derives its message
 * and status colour, plus `SupportDualLane`'s per-lane oven storage. The `Report` helper builds a
 * running oven with a PWI and an optional Cpk and alarm, then derives its state. Each test uses
 * its own new `LiveOvenManager`, so no static state or database is involved.
 */
using System.Linq;
using GARDANIXUtility;
using KICARMViewerDll.Data;
using KICARMViewerDll.GARDANIX;
using KICARMViewerDll.LiveOvenManager;
using Xunit;

namespace GARDANIX.Web.Tests
{
    public class LiveOvenTests
    {
        /// <summary>
        /// The default Cpk is the "not enough boards" marker, so without an explicit Cpk the status
        /// comes from PWI and alarm alone; the board count is fixed at 3.
        /// </summary>
        private static GARDANIXLiveOven Report(string pc, string oven, int lane, float pwi, float cpk = ARMDefine.NOT_ENOUGH_BOARDS_TO_CALCULATE_CPK, int alarm = 0)
        {
            var liveOven = new GARDANIXLiveOven(pc, oven, "PC " + pc, "", lane) { isVPRunning = true, currentPWI = pwi, cpk = cpk, alarmID = alarm, boardCount = 3 };
            // Message and status are derived here from the fields set above; a field changed
            // afterwards needs another call, as the idle case does.
            liveOven.CreateMessageAndStatus();
            return liveOven;
        }

        [Fact]
        public void BoardReportsPutEachOvenLaneInTheRegistryOnceWithItsLatestState()
        {
            var manager = new LiveOvenManager();
            manager.AddOven(Report("pc1", "Oven A", 0, 40), 0);
            manager.AddOven(Report("pc1", "Oven B", 1, 50), 0);
            var again = Report("pc1", "Oven A", 0, 97);
            again.boardCount = 4;
            // A second report for pc1, Oven A, lane 0 updates the existing entry: the list keeps
            // two ovens in their first order, with the new count of 4 and the state for PWI 97.
            manager.AddOven(again, 0);

            var ovens = manager.GARDANIXLiveOvenList;
            Assert.Equal(new[] { "Oven A", "Oven B" }, ovens.Select(o => o.ovenIDForDisplay));
            Assert.Equal(4, ovens[0].boardCount);
            Assert.Equal(enLiveOvenStatus.RUNNING, ovens[0].liveOvenStatus);
            Assert.Equal(ARMVPAlarm.eVPAlarmColor.Yellow, ovens[0].status);
            Assert.Equal("IDS_VP_WARNING_5", ovens[0].message);
        }

        [Fact]
        public void StatusComesFromTheAlarmFirstThenFromPWIAndCpk()
        {
            // The alarm wins: PWI 10 alone would not give the equipment colour.
            Assert.Equal(ARMVPAlarm.eVPAlarmColor.EQUIPMENT, Report("pc", "O", 0, 10, alarm: (int)eOvenAlarm.LOST_BOARD_FAILURE).status);
            // PWI 100 gives an alarm message and red, while 97 in the test above gives only a
            // yellow warning.
            Assert.Equal("IDS_VP_ALARM", Report("pc", "O", 0, 100).message);
            Assert.Equal(ARMVPAlarm.eVPAlarmColor.Red, Report("pc", "O", 0, 100).status);
            // The same PWI of 60 warns with Cpk 1.1 and stays green with Cpk 2.
            Assert.Equal("IDS_VP_WARNING_1_2", Report("pc", "O", 0, 60, 1.1f).message);
            Assert.Equal(ARMVPAlarm.eVPAlarmColor.Green, Report("pc", "O", 0, 60, 2f).status);

            // Once the VP is not running, the colour is grey whatever the PWI.
            var idle = Report("pc", "O", 0, 60);
            idle.isVPRunning = false;
            idle.CreateMessageAndStatus();
            Assert.Equal(ARMVPAlarm.eVPAlarmColor.Grey, idle.status);
        }

        [Fact]
        public void AnOvenWhosePCGoesOfflineOrTurnsToAnotherOvenStaysListedOffline()
        {
            var manager = new LiveOvenManager();
            manager.AddOven(Report("pc1", "Oven A", 0, 40), 0);
            manager.AddOven(Report("pc2", "Oven B", 0, 40), 0);
            // pc1 now reports Oven C on the same lane 0, so Oven A goes offline but stays in the
            // list.
            manager.AddOven(Report("pc1", "Oven C", 0, 40), 0);
            // Removing pc2's Oven B marks it offline rather than dropping it; the count stays at
            // 3.
            manager.RemoveOven(new GARDANIXLiveOven("pc2", "Oven B", "", "", 0), 0);

            var ovens = manager.GARDANIXLiveOvenList.ToDictionary(o => o.ovenIDForDisplay);
            Assert.Equal(3, ovens.Count);
            Assert.Equal(enLiveOvenStatus.RUNNING, ovens["Oven C"].liveOvenStatus);
            foreach (var offline in new[] { ovens["Oven A"], ovens["Oven B"] })
            {
                Assert.NotEqual(enLiveOvenStatus.RUNNING, offline.liveOvenStatus);
                Assert.False(offline.isVPRunning);
                Assert.Equal(ARMVPAlarm.eVPAlarmColor.Grey, offline.status);
            }
        }
    }

    /// <summary>
    /// Checks `SupportDualLane`, which stores one oven name per lane of a computer as a JSON array
    /// of strings.
    /// </summary>
    public class SupportDualLaneTests
    {
        [Fact]
        public void EachLaneOfAnOvenPCKeepsItsOvenAndAPlainNameIsTheOvenOfLaneZero()
        {
            // The first argument is the existing info: the plain name "Oven A" is taken as lane
            // 0's oven, and "Oven B" is placed at lane 1.
            var stored = SupportDualLane.CreateCurrentOvenInfoSupportDual("Oven A", "Oven B", 1);
            Assert.Equal("[\"Oven A\",\"Oven B\"]", stored);
            Assert.Equal("Oven B", SupportDualLane.GetOvenIDFromCurrentOvenInfo(stored, 1));
            // Replacing lane 0 keeps lane 1's oven untouched.
            Assert.Equal("[\"Oven C\",\"Oven B\"]", SupportDualLane.CreateCurrentOvenInfoSupportDual(stored, "Oven C", 0));
            // A plain name has no lane 1 entry, so the lookup gives null.
            Assert.Null(SupportDualLane.GetOvenIDFromCurrentOvenInfo("Oven A", 1));
        }
    }
}
