using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.Utility;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;
using KICXMLReader;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class ProfileTests
    {
        private static string ProfileXml(string oven, long startTime, float pwi, string processWindow = "PW Lead-free")
        {
            return "<CMainProfileStructure><ovenName>" + oven + "</ovenName><profileStartTime>" + startTime + "</profileStartTime>" +
                "<highestPWI>" + pwi + "</highestPWI><numberOfProductTCs>2</numberOfProductTCs><productTCLabels><string>TC1</string><string>TC2</string></productTCLabels>" +
                "<profileDescription>first run</profileDescription><processWindowSpecs><processSpecName>" + processWindow + "</processSpecName><numberOfSections>1</numberOfSections>" +
                "<processSpecTCForSections><section><CPFProcessSpecTC><theTCID>0</theTCID><processSpecEntrys><processSpecEntry><specType>3</specType><checkedFlag>true</checkedFlag>" +
                "<statisticInformationTable><statisticInfo Key=\"ProcessSpecInputLowLimits\" Value=\"235\" /></statisticInformationTable></processSpecEntry></processSpecEntrys>" +
                "</CPFProcessSpecTC></section></processSpecTCForSections></processWindowSpecs></CMainProfileStructure>";
        }

        /// <summary>What migrateProcess does with the posted XML.</summary>
        internal static InsertdbReturnValue Import(string kicfile, string product, string kicfileName)
        {
            XElement xml;
            using (var reader = XmlReader.Create(new StringReader(kicfile), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true }))
            {
                xml = XElement.Load(reader);
            }
            MainProfileInterface mainprofile = new XMLReader().GetMainProfileStructureFromXML(xml);
            mainprofile.productName = product;
            mainprofile.computerID = "tmpComputerID";
            mainprofile.lastModified = 1700000000;
            mainprofile.profileName = kicfileName;
            return BaseApiController.migrateManager.MigrateProfileFromMainProfileInterface(mainprofile, new UserInformation(), new ComputerInfor { ComputerID = mainprofile.computerID }, mainprofile.productName, "", 0, true);
        }

        private static ProfileSearch Search(List<string> products = null, List<string> ovens = null, string text = null, int pageIndex = 1, int pageSize = 50, string orderBy = "startTime")
        {
            using (var manager = new GARDANIXProfileManagers())
            {
                return manager.SearchProfile(products, null, null, null, null, null, ovens, null, float.MinValue, float.MaxValue, pageIndex, text, true, orderBy, pageSize, true);
            }
        }

        [Fact]
        public void ImportStoresEachProfileWithItsHeaderAndOven()
        {
            var first = Import(ProfileXml("Import oven 1", 1600000000, 42.5f), "Import board A", "run-a.kic");
            var second = Import(ProfileXml("Import oven 2", 1600003600, 80f), "Import board B", "run-b.kic");
            Assert.Equal(1, first.OvenCreatedResult);
            Assert.NotEqual(first.ProfileHeaderId, second.ProfileHeaderId);

            var header = Search(new List<string> { "Import board A" }).ProfileHeaderInfos.Single();
            Assert.Equal(first.ProfileHeaderId, header.profileID);
            Assert.Equal("Import oven 1", header.ovenName);
            Assert.Equal("PW Lead-free", header.processWindowName);
            Assert.Equal("run-a.kic", header.profileName);
            Assert.Equal(42.5f, header.highestPWI);
            Assert.Equal(new DateTime(2020, 9, 13, 12, 26, 40, DateTimeKind.Utc), header.profileStartTime);

            MainProfileInterface profile = new CMainProfileStructure();
            using (var manager = new GARDANIXProfileManagers())
            {
                Assert.True(manager.GetMainProfile(second.ProfileHeaderId, ref profile));
            }
            Assert.Equal("Import board B", profile.productName);
            Assert.Equal(new[] { "TC1", "TC2" }, profile.productTCLabels);
            var entry = profile.processWindowSpecs.GetProcessSpecForTC(0, 0).processSpecEntrys.Single();
            Assert.Equal(235f, entry.statisticInformationTable.Single(p => p.Key == "ProcessSpecInputLowLimits").Value);
        }

        [Fact]
        public void ImportOfTheSameProfileAgainOverridesIt()
        {
            var first = Import(ProfileXml("Override oven", 1600100000, 30f), "Override board", "run.kic");
            var again = Import(ProfileXml("Override oven", 1600100000, 55f), "Override board", "run.kic");
            Assert.False(first.IsOverride);
            Assert.True(again.IsOverride);
            Assert.Equal(0, again.OvenCreatedResult);
            Assert.Equal(first.ProfileHeaderId, again.ProfileHeaderId);
            Assert.Equal(55f, Search(new List<string> { "Override board" }).ProfileHeaderInfos.Single().highestPWI);
        }

        [Fact]
        public void XmlOfAnotherFormIsRefusedAndNothingIsStored()
        {
            Assert.Throws<InvalidOperationException>(() => Import("<Profile><ovenName>Bad oven</ovenName></Profile>", "Bad board", "bad.kic"));
            Assert.Throws<XmlException>(() => Import("<CMainProfileStructure><ovenName>Bad oven", "Bad board", "bad.kic"));
            Assert.Equal(0, Search(new List<string> { "Bad board" }).TotalProfile);
        }
        [Fact]
        public void SearchFindsProfilesByTextProductAndOvenWithPagesAndStatistics()
        {
            Import(ProfileXml("Search oven 1", 1601251200, 20f), "Search board A", "search-1.kic"); // Monday
            Import(ProfileXml("Search oven 2", 1601337600, 90f, "PW Tin-lead"), "Search board A", "search-2.kic"); // Tuesday
            Import(ProfileXml("Search oven 2", 1601424000, 60f), "Search board B", "search-3.kic"); // Wednesday

            var byProduct = Search(new List<string> { "Search board A" });
            Assert.Equal(new[] { "search-1.kic", "search-2.kic" }, byProduct.ProfileHeaderInfos.Select(p => p.profileName));
            Assert.Equal(new[] { "2", "3" }, byProduct.PerDayStatistics.Select(d => d.key));
            Assert.Contains("Search board B", byProduct.ProductNames);
            Assert.Contains("PW Tin-lead", byProduct.ProcessWindowNames);

            var byOven = Search(null, new List<string> { "Search oven 2" });
            Assert.Equal(2, byOven.TotalProfile);
            Assert.Equal(new[] { 60f, 90f }, Search(null, new List<string> { "Search oven 2" }, orderBy: "PWI").ProfileHeaderInfos.Select(p => p.highestPWI));
            var perProduct = (List<ProfileSearchStatistics>)byOven.ProductNameStatistics;
            Assert.Equal(new[] { "Search board A:1", "Search board B:1" }, perProduct.Select(p => p.key + ":" + p.value));
            Assert.Equal("Search oven 2:2", ((List<ProfileSearchStatistics>)byOven.OvenNamesStatistics).Select(p => p.key + ":" + p.value).Single());

            Assert.Equal("search-2.kic", Search(text: "Tin-lead").ProfileHeaderInfos.Single().profileName);

            var secondPage = Search(new List<string> { "Search board A", "Search board B" }, pageIndex: 2, pageSize: 2);
            Assert.Equal("search-3.kic", secondPage.ProfileHeaderInfos.Single().profileName);
            Assert.Equal(2, KICHUBUtility.CalculateTotalPage(secondPage.TotalProfile, 2));
            Assert.Equal(1, KICHUBUtility.CalculateTotalPage(secondPage.TotalProfile));
        }

        [Fact]
        public void DescriptionIsSavedAndReadBack()
        {
            var id = Import(ProfileXml("Description oven", 1600200000, 10f), "Description board", "desc.kic").ProfileHeaderId;
            MainProfileInterface profile = new CMainProfileStructure();
            using (var manager = new GARDANIXProfileManagers())
            {
                Assert.True(manager.UpdateProfileDescription(id, "new paste, zone 5 +5"));
                Assert.False(manager.UpdateProfileDescription(Guid.NewGuid(), "nothing"));
                manager.GetMainProfile(id, ref profile);
            }
            Assert.Equal("new paste, zone 5 +5", profile.profileDescription);
            Assert.Equal("new paste, zone 5 +5", Search(new List<string> { "Description board" }).ProfileHeaderInfos.Single().profileDescription);
        }

        [Fact]
        public void RecentProfilesAreTheNewestFour()
        {
            for (int i = 0; i < 5; i++)
            {
                Import(ProfileXml("Recent oven", 4100000000L + i * 3600, 10f), "Recent board", "recent-" + i + ".kic");
            }
            var profiles = Enumerable.Range(0, 4).Select(i => new DashBoardRecentProfile(new CMainProfileStructure())).ToList();
            using (var manager = new GARDANIXProfileManagers())
            {
                manager.GetTopProfileStructure(ref profiles);
            }
            Assert.Equal(new[] { "recent-4.kic", "recent-3.kic", "recent-2.kic", "recent-1.kic" }, profiles.Select(p => p.mainProfile.profileName));
            Assert.DoesNotContain(Guid.Empty, profiles.Select(p => p.profileID));
        }
    }
}
