/*
 * Tests the profile prediction pipeline on a synthetic recorded profile. `ImportRecordedProfile`
 * serialises a `CMainProfileStructure` from `RecordedProfileXml`, reads it back through
 * `XMLReader` and migrates it into the database; `Open` loads it again for each test.
 * `ProfileModel` then scores the profile against its process window and runs auto, manual and
 * optimised prediction. It also changes the used TCs and the window limits, and results are
 * compared with hand PWIs from `HandPWI`. Further tests cover window unit conversion, chartability
 * of profiles sharing a window, the X-bar/R chart of predicted statistics, and
 * `VTCalculation.AutoPrediction` codes for unpredictable profiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.Serialization;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using GARDANIX.Web.Utility;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataBusiness.Common;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;
using GARDANIXUtility.SPCChart;
using KICXMLReader;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class PredictionTests
    {
        /// <summary>
        /// These are spec entry indices within each TC, matching the order in which `Entry` adds
        /// them in `RecordedProfileXml`: peak first, then time above 217 °C.
        /// </summary>
        private const int PEAK = 0, TIME_ABOVE_LIQUIDUS = 1;
        /// <summary>
        /// This user name is passed to every `ProfileModel` call.
        /// </summary>
        private const string User = "prediction user";

        /// <summary>
        /// A recorded profile: two TCs (time constants 30 s and 45 s) through four 20-inch zones at 150, 180, 230
        /// and 260 °C and 30 in/min, sampled every 2 s for 200 s; spec per TC: peak 230..250 °C, time above
        /// 217 °C 45..90 s.
        /// </summary>
        internal static Guid ImportRecordedProfile(string product, string processWindow = "PW Prediction", eSpecType peak = eSpecType.ePeakTemperature, float lastZone = 260, long start = 1650000000)
        {
            // The profile goes through its XML form and `XMLReader` before migration. Product and
            // profile name are then overwritten, so each call yields a profile named after its
            // product; the returned header ID is what `Open` and the hub tests use.
            MainProfileInterface read = new XMLReader().GetMainProfileStructureFromXML(XElement.Parse(RecordedProfileXml(processWindow, peak, lastZone, start)));
            read.productName = product;
            read.profileName = product + ".kic";
            return BaseApiController.migrateManager.MigrateProfileFromMainProfileInterface(read, new UserInformation(), new ComputerInfor { ComputerID = "pc" }, product, "", 0, true).ProfileHeaderId;
        }

        /// <summary>The XML form of the recorded profile.</summary>
        internal static string RecordedProfileXml(string processWindow = "PW Prediction", eSpecType peak = eSpecType.ePeakTemperature, float lastZone = 260, long start = 1650000000)
        {
            // Top and bottom setpoints share this array, so both sides of every zone match.
            var setpoints = new float[] { 150, 180, 230, lastZone };
            var px = new CMainProfileStructure
            {
                ovenName = "Prediction oven", profileStartTime = start, numberOfProductTCs = 2, numberOfZone = 4, productTCLabels = new[] { "TC1", "TC2" },
                tcUsed = new[] { 1, 1 }, tcValid = new[] { 1, 1 },
                originalConveyorSpeed = 30, zoneSetpointsTop = setpoints, zoneSetpointsBottom = setpoints, zoneSetpoints = new[] { setpoints, setpoints },
                zoneLengths = new float[] { 20, 20, 20, 20 },
                productTimeStampOffset = Enumerable.Range(0, 101).Select(i => 2f * i).ToArray(),
                productTemperature = new[] { 30.0, 45.0 }.Select(tau =>
                {
                    // Each TC follows a first-order lag, T[i+1] = air + (T[i] − air)·e^(−2/τ). For
                    // τ = 30 in the 150 °C zone: 150 − 125·0.9355 ≈ 33.1 °C after the first step.
                    var curve = new float[101];
                    curve[0] = 25;
                    for (int i = 0; i < 100; i++)
                    {
                        // `i / 20` picks the zone: samples 0–19 are zone 0, and so on up to
                        // samples 60–79 in the last zone. From sample 80 the board has passed all
                        // 80 inches and sees 25 °C air.
                        float air = i < 80 ? setpoints[i / 20] : 25; // one inch per sample
                        curve[i + 1] = (float)(air + (curve[i] - air) * Math.Exp(-2 / tau));
                    }
                    return curve;
                }).ToArray()
            };
            var window = (CPFProcessWindowSpec)CPFProcessWindowSpec.CreateProcessWindowSpec(2, 2);
            window.processSpecName = processWindow;
            // Every TC of section 0 gets the same two entries, peak 230..250 °C then time above
            // 217 °C 45..90 s, so entry order matches `PEAK` and `TIME_ABOVE_LIQUIDUS`.
            foreach (CPFProcessSpecTC tc in window.processSpecTCForSections[0])
            {
                Entry(tc, peak, 230, 250, 0);
                Entry(tc, eSpecType.eTotalTimeAbove1PlusFallingTime23, 45, 90, 217);
            }
            px.processWindowSpecs = window;

            var xml = new StringWriter();
            new XmlSerializer(typeof(CMainProfileStructure)).Serialize(xml, px);
            return xml.ToString();
        }

        private static void Entry(CPFProcessSpecTC tc, eSpecType type, float low, float high, float temperature1)
        {
            // The entry is checked so that it counts in scoring; its limits and key temperature go
            // in as named statistic values.
            var entry = tc.Add_A_Spec_Entry((int)type, 0);
            entry.checkedFlag = true;
            entry.SetStatisticInfo("ProcessSpecInputLowLimits", low);
            entry.SetStatisticInfo("ProcessSpecInputHighLimits", high);
            entry.SetStatisticInfo("ProcessSpecKeyTemperature1", temperature1);
        }

        /// <summary>
        /// `GetMainProfile` fills a ref argument, so an empty structure is passed in, and the load
        /// must succeed.
        /// </summary>
        private static CMainProfileStructure Open(Guid id)
        {
            MainProfileInterface profile = new CMainProfileStructure();
            using (var manager = new GARDANIXProfileManagers())
            {
                Assert.True(manager.GetMainProfile(id, ref profile));
            }
            return (CMainProfileStructure)profile;
        }

        private static ProcessSpecEntryInterface SpecOf(CMainProfileStructure px, int tc, int entry)
        {
            // Reads section 0's spec for the given TC.
            return px.processWindowSpecs.GetProcessSpecForTC(0, tc).processSpecEntrys[entry];
        }

        /// <summary>
        /// Gives the distance from the window centre as a percentage of the half-width. In
        /// 230..250, a peak of 245 gives (245 − 240) / 10 · 100 = 50; a statistic at either limit
        /// gives 100.
        /// </summary>
        private static float HandPWI(float statistic, float low, float high)
        {
            return Math.Abs((statistic - (low + high) / 2) / ((high - low) / 2) * 100);
        }

        [Fact]
        public void OpenedProfileIsScoredOnItsProcessWindowAndAutoPredictionIsNotWorse()
        {
            var px = Open(ImportRecordedProfile("Prediction board open"));
            MainProfileInterface profile = px;
            using (var model = new ProfileModel())
            {
                // `CalculateMVP` runs first; its `predictedPWI` is the baseline at the recorded
                // setting that auto prediction must not exceed.
                model.CalculateMVP(User, ref profile);
                float recordedSettingPWI = px.predictedPWI;

                // Auto prediction works on the given profile object and returns it, rather than
                // returning a copy.
                Assert.Same(px, model.RunAutoPrediction(User, ref profile));
                MainProfileInterface unknown = new CMainProfileStructure();
                // Loading an unknown ID fails, yet `ErrorCode` is expected to stay 0.
                Assert.False(model.GetMainProfile(Guid.NewGuid(), ref unknown));
                Assert.Equal(0, model.ErrorCode);
                float peak1 = px.productTemperature[0].Max(), peak2 = px.productTemperature[1].Max();
                Assert.Equal(peak1, SpecOf(px, 0, PEAK).originalStatisticValue);
                // Time above 217 °C is counted as the samples above it times the 2 s interval.
                Assert.Equal(px.productTemperature[1].Count(t => t > 217) * 2f, SpecOf(px, 1, TIME_ABOVE_LIQUIDUS).originalStatisticValue);
                // The original PWI is the worst of both specs over both TCs.
                float worst = new[] { HandPWI(peak1, 230, 250), HandPWI(peak2, 230, 250),
                    HandPWI(SpecOf(px, 0, TIME_ABOVE_LIQUIDUS).originalStatisticValue, 45, 90), HandPWI(SpecOf(px, 1, TIME_ABOVE_LIQUIDUS).originalStatisticValue, 45, 90) }.Max();
                Assert.Equal(worst, px.originalPWI, 3);
                Assert.True(px.predictedPWI <= recordedSettingPWI);
                Assert.True(px.predictedPWI < px.originalPWI);

                // Default units keep the pack's values unconverted, so `originalPWI` compares
                // directly.
                MyStatic.GlobalMeasureUnits = new MeasureUnit();
                var pack = JObject.FromObject(model.CreateReturnProfilePack(px, "token-1"));
                Assert.Equal("token-1", (string)pack["token"]);
                Assert.Equal(px.originalPWI, (float)pack["profile"]["originalPWI"], 3);
            }
        }

        [Fact]
        public void ManualPredictionFollowsTheSetpointsAndTheConveyorSpeed()
        {
            var px = Open(ImportRecordedProfile("Prediction board manual"));
            using (var model = new ProfileModel())
            {
                Assert.True(model.UpdateManualPrediction(User, px, 30, new float[] { 150, 180, 230, 260 }, null));
                // the fitted model gives back the recorded curve at the recorded setting
                Assert.Equal(SpecOf(px, 1, PEAK).originalStatisticValue, SpecOf(px, 1, PEAK).predictedStatisticValue, 2);
                // These values at the recorded setting are the reference for the two changes
                // below.
                float peak = px.processSpecPredictedStatistics[0][PEAK], timeAbove = px.processSpecPredictedStatistics[0][TIME_ABOVE_LIQUIDUS];

                // Hotter last two zones must raise TC1's predicted peak.
                Assert.True(model.UpdateManualPrediction(User, px, 30, new float[] { 150, 180, 240, 270 }, null));
                Assert.True(px.processSpecPredictedStatistics[0][PEAK] > peak);

                // A slower belt of 25 in/min keeps the board in the zones longer, so time above
                // liquidus must grow.
                Assert.True(model.UpdateManualPrediction(User, px, 25, new float[] { 150, 180, 230, 260 }, null));
                Assert.True(px.processSpecPredictedStatistics[0][TIME_ABOVE_LIQUIDUS] > timeAbove);
                Assert.Equal(25f, px.predictedConveyorSpeed);
            }
        }

        [Fact]
        public void OptimisingMovesOnlyWhatTheNavigatorAllowsAndIsNotWorse()
        {
            var px = Open(ImportRecordedProfile("Prediction board optimise"));
            MainProfileInterface profile = px;
            using (var model = new ProfileModel())
            {
                // The manual run with hot zones 3 and 4 sets a poor starting point for the
                // optimiser.
                Assert.True(model.UpdateManualPrediction(User, px, 30, new float[] { 150, 180, 270, 290 }, new float[] { 150, 180, 270, 290 }));
                float manualPWI = px.predictedPWI;
                // Only zones 2 and 3 may move and the conveyor speed is fixed, so the optimiser
                // can improve only through those two setpoints.
                var config = new CPFAutoPredictConfiguration { zonesAllowToChange = new[] { 0, 0, 1, 1 }, allowSetpointsToVary = true, allowConveyorSpeedToVary = false };
                model.OptimizeProfile(User, ref profile, config);
                Assert.Equal(0, model.ErrorCode);
                Assert.True(px.predictedPWI < manualPWI);
                // Fixed zones keep 150 and 180, top and bottom stay equal, and the speed stays at
                // 30.
                Assert.Equal(new float[] { 150, 180 }, px.predictedZoneSetpointsTop.Take(2));
                Assert.Equal(px.predictedZoneSetpointsTop, px.predictedZoneSetpointsBottom);
                Assert.Equal(30f, px.predictedConveyorSpeed);
                Assert.False(px.autoPredictAllowConveyorSpeedToVary);
            }
        }

        [Fact]
        public void OnlyTheUsedTCsCountInThePWI()
        {
            var px = Open(ImportRecordedProfile("Prediction board TCs"));
            MainProfileInterface profile = px;
            using (var model = new ProfileModel())
            {
                model.RunAutoPrediction(User, ref profile);
                float both = px.originalPWI;
                // Gives each TC's worst PWI over its two specs; τ 30 and 45 must make the two TCs
                // differ, or the check below could not tell which TC counts.
                var worstOfTC = Enumerable.Range(0, 2).Select(tc => Math.Max(HandPWI(SpecOf(px, tc, PEAK).originalStatisticValue, 230, 250),
                    HandPWI(SpecOf(px, tc, TIME_ABOVE_LIQUIDUS).originalStatisticValue, 45, 90))).ToArray();
                Assert.NotEqual(worstOfTC[0], worstOfTC[1], 1);

                // With flags 0 and 1, only TC2 counts, so the PWI falls to TC2's worst value.
                model.UpdateTCsUsing(User, ref profile, new[] { 0, 1 });
                Assert.Equal(0, model.ErrorCode);
                Assert.Equal(worstOfTC[1], px.originalPWI, 3);
                // Before the change, the PWI was the worse of the two TCs.
                Assert.Equal(Math.Max(worstOfTC[0], worstOfTC[1]), both, 3);
            }
        }

        [Fact]
        public void ANewProcessWindowRescoresTheProfile()
        {
            var px = Open(ImportRecordedProfile("Prediction board window"));
            MainProfileInterface profile = px;
            MyStatic.GlobalMeasureUnits = new MeasureUnit();
            using (var model = new ProfileModel())
            {
                model.RunAutoPrediction(User, ref profile);
                // The window is edited as JSON: the peak low limit becomes 240 for every TC.
                var window = JObject.FromObject(px.processWindowSpecs);
                foreach (var tc in window["processSpecTCForSections"][0])
                {
                    tc["processSpecEntrys"][PEAK]["statisticInformationTable"].First(k => (string)k["Key"] == "ProcessSpecInputLowLimits")["Value"] = 240;
                }
                Assert.True(model.UpdateProcessWindow(User, ref profile, window));
            }
            // The new window 240..250 has centre 245 and half-width 5, so PWI = (peak − 245) / 5 ·
            // 100.
            Assert.Equal((px.productTemperature[0].Max() - 245) / 5 * 100, SpecOf(px, 0, PEAK).originalPWIValue, 3);

            using (var manager = new GARDANIXProcessWindowManagers())
            {
                // The rescored window is stored under its name and keeps both TCs.
                var stored = manager.GetAllProcessWindows().Single(w => w.ProcessWindowName == "PW Prediction");
                Assert.Equal(2, stored.processSpecTCForSections[0].Count);
            }
        }

        [Fact]
        public void TheProcessWindowIsShownInTheUsersUnits()
        {
            var px = Open(ImportRecordedProfile("Prediction board units"));
            var window = JObject.FromObject(px.processWindowSpecs);
            // Unit 1 is Fahrenheit: 230 × 9/5 + 32 = 446. The time limit of 45 s is not a
            // temperature and stays 45; the `finally` block restores the default units.
            MyStatic.GlobalMeasureUnits = new MeasureUnit { Temperature = 1 };
            try
            {
                using (var model = new ProcessWindowModel())
                {
                    model.ConvertProcessWindowUnit(window, false);
                }
            }
            finally
            {
                MyStatic.GlobalMeasureUnits = new MeasureUnit();
            }
            var peak = window["processSpecTCForSections"][0][0]["processSpecEntrys"][PEAK];
            Assert.Equal("446", (string)peak["statisticInformationTable"].First(k => (string)k["Key"] == "ProcessSpecInputLowLimits")["Value"]); // 230 °C
            Assert.Equal("°F", (string)peak["specUnit"]);
            var timeAbove = window["processSpecTCForSections"][0][0]["processSpecEntrys"][TIME_ABOVE_LIQUIDUS];
            Assert.Equal("45", (string)timeAbove["statisticInformationTable"].First(k => (string)k["Key"] == "ProcessSpecInputLowLimits")["Value"]);
        }

        [Fact]
        public async Task ProfilesOfOneProcessWindowAreChartableTogether()
        {
            // Three profiles share the default window and the fourth uses "PW Other".
            var same = new[] { "SPC board 1", "SPC board 2", "SPC board 3" }.Select(p => new ProfileHeaderInfo { profileID = ImportRecordedProfile(p) }).ToList();
            var other = new ProfileHeaderInfo { profileID = ImportRecordedProfile("SPC board 4", "PW Other") };
            using (var model = new ProfileModel())
            {
                // Three profiles of one window are chartable, a single profile is not, and mixing
                // windows is not.
                Assert.True(await model.CheckIfChartable(new List<string> { "SPC board" }, same, new System.Text.StringBuilder()));
                Assert.False(await model.CheckIfChartable(new List<string> { "SPC board" }, same.Take(1).ToList(), new System.Text.StringBuilder()));
                Assert.False(await model.CheckIfChartable(new List<string> { "SPC board" }, same.Concat(new[] { other }).ToList(), new System.Text.StringBuilder()));
            }
        }

        [Fact]
        public void TheSPCChartOfManualProfilesIsMadeOfTheirStatistics()
        {
            var chart = new SpecForSPCChart(eSpecType.MaximumPeakTemperature, 0, new List<string> { "TC1", "TC2" });
            var peaks = new List<float[]>();
            foreach (var lastZone in new float[] { 250, 260, 275 })
            {
                // Last-zone setpoints of 250, 260 and 275 give three different boards under a
                // window scored on maximum peak temperature.
                MainProfileInterface profile = Open(ImportRecordedProfile("SPC manual board " + lastZone, "PW RPI", eSpecType.MaximumPeakTemperature, lastZone));
                using (var model = new ProfileModel())
                {
                    model.RunAutoPrediction(User, ref profile);
                }
                var board = new BoardInfo();
                // Copies the profile's predicted statistics onto a board; entry 0 of each TC is
                // its peak.
                new ProcessSpecInVPMapping().ConvertSpecOfProfileToSpecOfBoard(profile, 0, 0, board);
                for (int tc = 0; tc < 2; tc++)
                {
                    chart.TCs[tc].BoardList.Add(new BoardForSPCChart { Statistic = board.processSpecPredictedStatistics[tc][0] });
                }
                // The expected values use the recorded peaks, so the predicted peak is expected to
                // equal the recorded one.
                peaks.Add(((CMainProfileStructure)profile).productTemperature.Select(t => t.Max()).ToArray());
            }
            // Each board is a subgroup of its two TCs: X-bar is their mean and the range is their
            // absolute difference.
            chart.SixSigmaSPCChart.CalculateStatisticValues(chart.TCs, 3, false);

            for (int board = 0; board < 3; board++)
            {
                Assert.Equal(peaks[board].Average(), chart.SixSigmaSPCChart.XBarDatas.Datas[board], 3);
            }
            Assert.Equal(peaks.Average(p => p.Average()), chart.SixSigmaSPCChart.XBarDatas.XBar, 3);
            double meanRange = peaks.Average(p => Math.Abs(p[0] - p[1]));
            Assert.Equal(meanRange, chart.SixSigmaSPCChart.RangeDatas.XBar, 3);
            double d2 = 1.128, d3 = 0.853; // of a subgroup of 2: A2 = 3 / (d2·√2) ≈ 1.880, D4 = 1 + 3·d3 / d2 ≈ 3.267
            // The X-bar upper limit is the grand mean plus A2 times the mean range; the range
            // chart's upper limit is D4 times the mean range.
            Assert.Equal(peaks.Average(p => p.Average()) + 3 / (d2 * Math.Sqrt(2)) * meanRange, chart.SixSigmaSPCChart.XBarDatas.UCL, 2);
            Assert.Equal((1 + 3 * d3 / d2) * meanRange, chart.SixSigmaSPCChart.RangeDatas.UCL, 2);
        }

        [Fact]
        public void ProfilesThatCannotBePredicted()
        {
            // A profile with setpoints but no TC data gives code 9 and is not displayable.
            var empty = new CMainProfileStructure { numberOfZone = 2, zoneSetpointsTop = new float[] { 100, 200 } };
            Assert.Equal(9, VTCalculation.AutoPrediction(empty, false, true, null));
            Assert.False(empty.ProfileIsOkToDisplay(9));

            var detached = Open(ImportRecordedProfile("Prediction board detached TC"));
            // TC2 stays flat at 25 °C, giving code 7; marking it invalid lets prediction return 0.
            detached.productTemperature[1] = Enumerable.Repeat(25f, 101).ToArray();
            Assert.Equal(7, VTCalculation.AutoPrediction(detached, false, true, null));
            detached.tcValid = new[] { 1, 0 };
            Assert.Equal(0, VTCalculation.AutoPrediction(detached, false, true, null));
        }
    }
}
