using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Models.Business;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataBusiness.Common;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;
using KICXMLReader;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class PredictionTests
    {
        private const int PEAK = 0, TIME_ABOVE_LIQUIDUS = 1;

        /// <summary>
        /// A recorded profile: two TCs (time constants 30 s and 45 s) through four 20-inch zones at 150, 180, 230
        /// and 260 °C and 30 in/min, sampled every 2 s for 200 s; spec per TC: peak 230..250 °C, time above
        /// 217 °C 45..90 s.
        /// </summary>
        private static Guid ImportRecordedProfile(string product)
        {
            var setpoints = new float[] { 150, 180, 230, 260 };
            var px = new CMainProfileStructure
            {
                ovenName = "Prediction oven", profileStartTime = 1650000000, numberOfProductTCs = 2, numberOfZone = 4, productTCLabels = new[] { "TC1", "TC2" },
                originalConveyorSpeed = 30, zoneSetpointsTop = setpoints, zoneLengths = new float[] { 20, 20, 20, 20 },
                productTimeStampOffset = Enumerable.Range(0, 101).Select(i => 2f * i).ToArray(),
                productTemperature = new[] { 30.0, 45.0 }.Select(tau =>
                {
                    var curve = new float[101];
                    curve[0] = 25;
                    for (int i = 0; i < 100; i++)
                    {
                        float air = i < 80 ? setpoints[i / 20] : 25; // one inch per sample
                        curve[i + 1] = (float)(air + (curve[i] - air) * Math.Exp(-2 / tau));
                    }
                    return curve;
                }).ToArray()
            };
            var window = (CPFProcessWindowSpec)CPFProcessWindowSpec.CreateProcessWindowSpec(2, 1);
            window.processSpecName = "PW Prediction";
            foreach (CPFProcessSpecTC tc in window.processSpecTCForSections[0])
            {
                tc.processSpecEntrys.Add(Entry(eSpecType.ePeakTemperature, 230, 250, 0));
                tc.processSpecEntrys.Add(Entry(eSpecType.eTotalTimeAbove1PlusFallingTime23, 45, 90, 217));
            }
            px.processWindowSpecs = window;

            var xml = new StringWriter();
            new XmlSerializer(typeof(CMainProfileStructure)).Serialize(xml, px);
            MainProfileInterface read = new XMLReader().GetMainProfileStructureFromXML(XElement.Parse(xml.ToString()));
            read.productName = product;
            read.profileName = product + ".kic";
            return BaseApiController.migrateManager.MigrateProfileFromMainProfileInterface(read, new UserInformation(), new ComputerInfor { ComputerID = "pc" }, product, "", 0, true).ProfileHeaderId;
        }

        private static CPFProcessSpecEntry Entry(eSpecType type, float low, float high, float temperature1)
        {
            var entry = new CPFProcessSpecEntry { specType = (int)type, checkedFlag = true };
            entry.SetStatisticInfo("ProcessSpecInputLowLimits", low);
            entry.SetStatisticInfo("ProcessSpecInputHighLimits", high);
            entry.SetStatisticInfo("ProcessSpecKeyTemperature1", temperature1);
            return entry;
        }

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
            return px.processWindowSpecs.GetProcessSpecForTC(0, tc).processSpecEntrys[entry];
        }

        private static float HandPWI(float statistic, float low, float high)
        {
            return Math.Abs((statistic - (low + high) / 2) / ((high - low) / 2) * 100);
        }

        [Fact]
        public void OpenedProfileIsScoredOnItsProcessWindowAndAutoPredictionIsNotWorse()
        {
            var px = Open(ImportRecordedProfile("Prediction board open"));
            Assert.Equal(0, VTCalculation.CalculateMVP(px, null));
            float recordedSettingPWI = px.predictedPWI;

            Assert.Equal(0, VTCalculation.AutoPrediction(px, false, true, new VTCalculation.AutoPredictParameters()));
            float peak1 = px.productTemperature[0].Max(), peak2 = px.productTemperature[1].Max();
            Assert.Equal(peak1, SpecOf(px, 0, PEAK).originalStatisticValue);
            Assert.Equal(px.productTemperature[1].Count(t => t > 217) * 2f, SpecOf(px, 1, TIME_ABOVE_LIQUIDUS).originalStatisticValue);
            float worst = new[] { HandPWI(peak1, 230, 250), HandPWI(peak2, 230, 250),
                HandPWI(SpecOf(px, 0, TIME_ABOVE_LIQUIDUS).originalStatisticValue, 45, 90), HandPWI(SpecOf(px, 1, TIME_ABOVE_LIQUIDUS).originalStatisticValue, 45, 90) }.Max();
            Assert.Equal(worst, px.originalPWI, 3);
            Assert.True(px.predictedPWI <= recordedSettingPWI);
            Assert.True(px.predictedPWI < px.originalPWI);
        }

        [Fact]
        public void ManualPredictionFollowsTheSetpointsAndTheConveyorSpeed()
        {
            var px = Open(ImportRecordedProfile("Prediction board manual"));
            Assert.Equal(0, VTCalculation.CalculateMVP(px, null));
            // the fitted model gives back the recorded curve at the recorded setting
            Assert.Equal(SpecOf(px, 1, PEAK).originalStatisticValue, SpecOf(px, 1, PEAK).predictedStatisticValue, 2);
            float peak = px.processSpecPredictedStatistics[0][PEAK], timeAbove = px.processSpecPredictedStatistics[0][TIME_ABOVE_LIQUIDUS];

            px.predictedZoneSetpointsTop = new float[] { 150, 180, 240, 270 };
            Assert.Equal(0, CPFProfileCalculator.Calculate(px));
            Assert.True(px.processSpecPredictedStatistics[0][PEAK] > peak);

            px.predictedZoneSetpointsTop = new float[] { 150, 180, 230, 260 };
            px.predictedConveyorSpeed = 25;
            Assert.Equal(0, CPFProfileCalculator.Calculate(px));
            Assert.True(px.processSpecPredictedStatistics[0][TIME_ABOVE_LIQUIDUS] > timeAbove);
            Assert.Equal(25f, px.predictedConveyorSpeed);
        }

        [Fact]
        public void OnlyTheUsedTCsCountInThePWI()
        {
            var px = Open(ImportRecordedProfile("Prediction board TCs"));
            Assert.Equal(0, VTCalculation.AutoPrediction(px, false, true, null));
            float both = px.originalPWI;
            var worstOfTC = Enumerable.Range(0, 2).Select(tc => Math.Max(HandPWI(SpecOf(px, tc, PEAK).originalStatisticValue, 230, 250),
                HandPWI(SpecOf(px, tc, TIME_ABOVE_LIQUIDUS).originalStatisticValue, 45, 90))).ToArray();
            Assert.NotEqual(worstOfTC[0], worstOfTC[1], 1);

            px.tcUsed = new[] { 0, 1 };
            Assert.Equal(0, VTCalculation.AutoPrediction(px, true, false, null));
            Assert.Equal(worstOfTC[1], px.originalPWI, 3);
            Assert.Equal(Math.Max(worstOfTC[0], worstOfTC[1]), both, 3);
        }

        [Fact]
        public void AProfileWithoutMeasuredCurvesCannotBePredicted()
        {
            var px = new CMainProfileStructure { numberOfZone = 2, zoneSetpointsTop = new float[] { 100, 200 } };
            Assert.Equal(9, VTCalculation.AutoPrediction(px, false, true, null));
            Assert.False(px.ProfileIsOkToDisplay(9));
        }
    }
}
