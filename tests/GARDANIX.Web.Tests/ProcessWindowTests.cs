/*
 * Checks process-window specs: templates built from the solder paste file, a spec stored with an
 * imported profile and read back in the user's units, edits merged from JSON, and translated spec
 * names. The constructor reloads the static paste manager of VTProcessWindowsController from the
 * shipped data file. Template builds a fresh 12-TC, 2-section spec for the paste to fill. Tests
 * that touch the database borrow ProfileTests.ProfileXml and Import and share the Database
 * collection, so xUnit runs them one at a time, not alongside the profile tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DataClasses;
using GARDANIX.Web.Models.Taltatia;
using GARDANIX.Web.Utility;
using GARDANIXDataBusiness.Common;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class ProcessWindowTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this replaces the static manager before
        /// every test and each test starts from the file's contents.
        /// </summary>
        public ProcessWindowTests()
        {
            // as the start does, from the shipped file
            VTProcessWindowsController.solderPasteManager = new SolderPaste(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "DataFile", "Solder Paste Specs for GARDANIX 2000.txt"));
        }

        /// <summary>What getProcessWindowTemplate does for that paste.</summary>
        private static ProcessWindowSpecInterface Template(string solderPasteName)
        {
            // Twelve TCs and two sections; the paste fills only section 0, and the first template
            // test checks that section 1 stays empty.
            ProcessWindowSpecInterface processWindowSpec = CPFProcessWindowSpec.CreateProcessWindowSpec(12, 2);
            // The spec is passed by ref and filled in place; an unknown paste name throws
            // KeyNotFoundException from this call.
            VTProcessWindowsController.solderPasteManager.getProcessWindowTemplate(solderPasteName, ref processWindowSpec);
            return processWindowSpec;
        }

        private static float Limit(ProcessSpecEntryInterface entry, string key)
        {
            // Single throws when the key is missing or appears twice, so a lost limit fails the
            // test instead of reading as a default 0.
            return entry.statisticInformationTable.Single(p => p.Key == key).Value;
        }

        [Fact]
        public void AStoredProcessWindowLoadsByNameInTheUsersUnits()
        {
            var xml = ProfileTests.ProfileXml("PW oven", 1700002000, 50, "PW Loaded") // one TC, solder wave from 235 °C, and an empty wave section
                .Replace("<numberOfSections>1</numberOfSections>", "<numberOfProductTCs>1</numberOfProductTCs><numberOfSections>2</numberOfSections>")
                .Replace("<theTCID>0</theTCID>", "<theTCID>0</theTCID><numberOfSpecEntry>1</numberOfSpecEntry>")
                .Replace("</section></processSpecTCForSections>", "</section><section><CPFProcessSpecTC /></section></processSpecTCForSections>");
            // Stores the profile under product PW board so that the model below can fetch its spec
            // by the name PW Loaded.
            ProfileTests.Import(xml, "PW board", "pw.kic");
            JObject window;
            // With Temperature = 1 the stored low limit of 235 comes back as 455, which is 235 ×
            // 9/5 + 32; the finally block restores a default MeasureUnit so later tests do not run
            // with these units.
            MyStatic.GlobalMeasureUnits = new MeasureUnit { Temperature = 1 };
            try
            {
                using (var model = new ProcessWindowModel())
                {
                    model.InitUserSetting("pw user");
                    // The spec is turned into a JObject first because ConvertProcessWindowUnit
                    // rewrites values inside the JSON tree.
                    window = JObject.FromObject(model.GetProcessWindowSystemStructure("PW Loaded"));
                    model.ConvertProcessWindowUnit(window, false);
                }
            }
            finally
            {
                MyStatic.GlobalMeasureUnits = new MeasureUnit();
            }
            Assert.Equal("PW Loaded", (string)window["processSpecName"]);
            // Section 0, TC 0, first entry: the single entry the edited XML declares for that TC.
            var wave = window["processSpecTCForSections"][0][0]["processSpecEntrys"][0];
            Assert.Equal("455", (string)wave["statisticInformationTable"].First(k => (string)k["Key"] == "ProcessSpecInputLowLimits")["Value"]);
        }

        [Fact]
        public void ANewSpecFromAPasteCarriesThePastesLimitsOnEveryReflowTC()
        {
            // Paste names in file order; the tests below depend on these exact strings.
            Assert.Equal(new[] { "SAC305 (Sn96.5Ag3.0Cu0.5)", "Sn63Pb37", "Sn42Bi58 low temperature" }, VTProcessWindowsController.solderPasteManager.LsSolderPasteName);
            var spec = Template("Sn63Pb37");
            Assert.Equal("Sn63Pb37", spec.solderPasteSpecName);
            // One entry per TC the template was created with, all filled from the same paste.
            Assert.Equal(12, spec.processSpecTCForSections[0].Count);
            foreach (var tc in spec.processSpecTCForSections[0])
            {
                Assert.Equal(4, tc.numberOfSpecEntry);
                var peak = tc.processSpecEntrys.Single(e => e.specType == (int)eSpecType.ePeakTemperature);
                Assert.True(peak.checkedFlag);
                Assert.Equal(205, Limit(peak, "ProcessSpecInputLowLimits"));
                Assert.Equal(225, Limit(peak, "ProcessSpecInputHighLimits"));
                var timeAbove = tc.processSpecEntrys.Single(e => e.specType == (int)eSpecType.eTotalTimeAbove1PlusFallingTime23);
                Assert.Equal(183, Limit(timeAbove, "ProcessSpecKeyTemperature1"));
                Assert.Equal(75, Limit(timeAbove, "ProcessSpecInputHighLimits"));
                var soak = tc.processSpecEntrys.Single(e => e.specType == (int)eSpecType.eTimeBetweenTemperature1AndTemperature2);
                Assert.Equal(150, Limit(soak, "ProcessSpecKeyTemperature2"));
            }
            Assert.All(spec.processSpecTCForSections[1], tc => Assert.Empty(tc.processSpecEntrys));
        }

        [Fact]
        public void ASpecThePasteLeavesEmptyIsNotInTheTemplate()
        {
            var tc = Template("Sn42Bi58 low temperature").processSpecTCForSections[0][0];
            Assert.DoesNotContain(tc.processSpecEntrys, e => e.specType == (int)eSpecType.eMaxRisingSlope);
            Assert.Equal(3, tc.numberOfSpecEntry); // peak, time above 138 °C and soak
        }

        [Fact]
        public void AnUnknownPasteIsAnErrorOfTheAction()
        {
            // getProcessWindowTemplate answers this exception with CreateError, so no spec is returned
            Assert.Throws<KeyNotFoundException>(() => Template("No such paste"));
        }

        [Fact]
        public void EditingTheCachedSpecTakesTheNamesAndFlagsOfTheEditedSpec()
        {
            ProcessWindowSpecInterface spec = Template("Sn63Pb37");
            // The JSON round trip builds a separate JSONProcessWindowSpec, so changing edited does
            // not touch spec before the merge.
            var edited = Newtonsoft.Json.Linq.JObject.FromObject(spec).ToObject<GARDANIX.Web.Models.JSONCore.JSONProcessWindowSpec>();
            edited.processSpecName = "Line 3 lead";
            // Only TC 4's flag is flipped; TC 3 keeps the template flag, so after the merge the
            // two must differ.
            edited.processSpecTCForSections[0][4].checkedFlag = !spec.processSpecTCForSections[0][4].checkedFlag;
            using (var model = new ProcessWindowModel())
            {
                Assert.True(model.PutProcessWindowSpecToProfileFromJSON(ref spec, edited));
            }
            Assert.Equal("Line 3 lead", spec.processSpecName);
            Assert.NotEqual(spec.processSpecTCForSections[0][3].checkedFlag, spec.processSpecTCForSections[0][4].checkedFlag);
            // Entries stay at four, so the merge takes names and flags without dropping the
            // paste's entries.
            Assert.Equal(4, spec.processSpecTCForSections[0][4].numberOfSpecEntry);
        }

        [Fact]
        public void SpecNamesAreInTheConvertersOwnLanguageWhenAnotherLanguageIsLoadedAfterIt()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "DataFile");
            // Builds a fake xx-XX language by prefixing every string of the en-US names file with
            // "xx " and writing it beside the original, where a convertor for xx-XX can load it.
            var texts = JObject.Parse(File.ReadAllText(Path.Combine(folder, "ProcessSpecName-en-US.txt")));
            foreach (var text in texts.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String))
            {
                text.Value = "xx " + text.Value;
            }
            File.WriteAllText(Path.Combine(folder, "ProcessSpecName-xx-XX.txt"), texts.ToString());

            // Each call builds a new Sn63Pb37 template, converts it with the flag true and returns
            // TC 0 of section 0 as text for comparison.
            Func<GARDANIXUnitConvertor, string> names = convertor =>
            {
                var window = JObject.FromObject(Template("Sn63Pb37"));
                convertor.ConvertProcessWindowUnit(window, true);
                return window["processSpecTCForSections"][0][0].ToString();
            };
            var english = names(new GARDANIXUnitConvertor("en-US"));
            // This English convertor exists before the xx-XX one is made; its output must still
            // equal the first English result, so loading a second language must not replace names
            // an earlier convertor already holds.
            var englishConvertor = new GARDANIXUnitConvertor("en-US");
            Assert.Contains("xx ", names(new GARDANIXUnitConvertor("xx-XX")));
            Assert.Equal(english, names(englishConvertor));
        }
    }
}
