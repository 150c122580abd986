/*
 * Database-backed checks of oven-level data: the Cpk and per-colour state times that
 * `OvenFactoryModel` builds from stored VP boards, listing and deleting ovens' data through
 * `GARDANIXOvenMachineManager`, and location mapping against licences. Each test imports or writes
 * its own oven names and computer IDs, which keeps its assertions apart from data left by other
 * tests in the same collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Models.Business;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXErrorManager;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class OvenDataTests
    {
        [Fact]
        public void OvenCpkOfTheStoredBoardsMatchesTheHandCalculationAndTheStateTimesFillTheSpan()
        {
            const long start = 1701000000;
            // The PWIs are 41 to 60, one per board.
            var pwis = Enumerable.Range(1, 20).Select(i => 40.0 + i).ToList();
            // Board i + 1 gets barcode C-i and the i-th PWI, and the oven element is renamed to
            // "Cpk oven".
            VirtualProfileTests.Import(VirtualProfileTests.VPXml("Cpk run", "Cpk board", "LC", start, 0, pwis.Select((p, i) => (i + 1) + ":C-" + i + ":" + p).ToArray())
                .Replace(">VP oven<", ">Cpk oven<"));
            JObject result, endingMidRun;
            using (var model = new OvenFactoryModel(VTARMViewerController.liveOvenManager))
            {
                // The model is given the read-only ini from its default path before any
                // calculation.
                model.GARDANIX2000ReadOnlyIni = new GARDANIXFileIO.Config.GARDANIX2000ReadOnlyIni(GARDANIXFileIO.Config.GARDANIX2000ReadOnlyIni.GARDANIX2000ReadOnlyDefaultPath());
                // The first span covers start − 600 to start + 1800, which is 2400 s; the second
                // ends 300 s into the run.
                result = JObject.FromObject(model.CreateOvenCpkAndStateTimestamp("Cpk oven", start - 600, start + 1800));
                endingMidRun = JObject.FromObject(model.CreateOvenCpkAndStateTimestamp("Cpk oven", start - 600, start + 300));
            }

            var mean = pwis.Average();
            // This is the population sigma (divided by n). With mean 50.5 and σ = √33.25 ≈ 5.766,
            // Cpk = (100 − 50.5) / 17.30 ≈ 2.861, using only the upper limit 100.
            var sigma = Math.Sqrt(pwis.Sum(p => (p - mean) * (p - mean)) / pwis.Count);
            Assert.Equal((100 - mean) / (3 * sigma), (double)result["cpk"], 4);
            Assert.Equal(20, (int)result["numberOfValidBoards"]);
            // In the 2400 s span, 600 s before the run plus 1200 s after it are grey (1800), and
            // the 600 s run is green. The 900 s span gives 600 grey and 300 green.
            var timer = result["ovenStateTimer"];
            // The run lasts 600 s without events (normal); the rest of the span has no run
            Assert.Equal(new long[] { 1800, 600, 0, 0 }, new[] { "grayTime", "greenTime", "yellowTime", "redTime" }.Select(t => (long)timer[t]));
            // A span that ends 300 s into the run counts those 300 s only
            Assert.Equal(new long[] { 600, 300, 0, 0 }, new[] { "grayTime", "greenTime", "yellowTime", "redTime" }.Select(t => (long)endingMidRun["ovenStateTimer"][t]));
        }

        [Fact]
        public void OvensWithDataAreListedAndDeletingOneOvensDataLeavesTheOthers()
        {
            VirtualProfileTests.Import(VirtualProfileTests.VPXml("Kept run", "Kept board", "LK", 1703000000, 0, "1:K-0001:30").Replace(">VP oven<", ">Kept oven<"));
            VirtualProfileTests.Import(VirtualProfileTests.VPXml("Gone run", "Gone board", "LG", 1703000000, 0, "1:G-0001:30").Replace(">VP oven<", ">Gone oven<"));
            using (var manager = new GARDANIXOvenMachineManager())
            {
                // The list is taken before deleting, to find Gone oven's ID by name and to count
                // afterwards.
                var ovens = manager.GetOvenDataManagements().ToList();
                Assert.Contains("Kept oven", ovens.Select(o => o.OvenName));
                manager.DeleteDatasOfOvens(new List<string> { ovens.Single(o => o.OvenName == "Gone oven").OvenID });

                // Exactly one oven must disappear, leaving Kept oven's entry.
                Assert.Equal(1, ovens.Count - manager.GetOvenDataManagements().Count());
                Assert.DoesNotContain("Gone oven", manager.GetOvenDataManagements().Select(o => o.OvenName));
            }
            using (var vpData = new KICVPDataManagers())
            {
                // Gone oven's board PWIs must be gone for the run's time range, while Kept oven
                // keeps its single board at 30.
                Assert.Empty(vpData.GetAllPWIFromBoardByOven(1703000000, 1703001000, "Gone oven").CPKList);
                Assert.Equal(new[] { 30.0 }, vpData.GetAllPWIFromBoardByOven(1703000000, 1703001000, "Kept oven").CPKList);
            }
        }

        [Fact]
        public void WithoutADongleAMappedLocationIsRefusedAndUnmappedAndDeletingALocationUnmapsIt()
        {
            using (var manager = new GARDANIXAutouploadManagers())
            {
                // Both locations start out mapped, each with one licence.
                manager.UpdateComputerName(new ComputerInfor { ComputerID = "lic-1", ComputerName = "Licence line 1", IsMapPing = true, NumberOfLicence = 1 });
                manager.UpdateComputerName(new ComputerInfor { ComputerID = "lic-2", ComputerName = "Licence line 2", IsMapPing = true, NumberOfLicence = 1 });
            }
            using (var licenses = new VantageLicenses())
            {
                Assert.True(licenses.GetList().Single(c => c.ComputerID == "lic-1").IsMapPing);
                string messageKey = "";
                // Checking lic-1 is expected to refuse with `LOCATION_ARE_REMOVED` and, as a side
                // effect, clear its mapping.
                Assert.False(licenses.CheckLicenseConnect(new ComputerInfor { ComputerID = "lic-1" }, ref messageKey));
                Assert.Equal(LicenseError.LOCATION_ARE_REMOVED, messageKey);
                Assert.False(licenses.GetList().Single(c => c.ComputerID == "lic-1").IsMapPing);

                Assert.True(licenses.UnMappingLicense(new List<string> { "lic-2" }));
                Assert.False(licenses.GetList().Single(c => c.ComputerID == "lic-2").IsMapPing);
                // An unknown location ID makes the unmapping report false.
                Assert.False(licenses.UnMappingLicense(new List<string> { "no such location" }));
            }
        }
    }
}
